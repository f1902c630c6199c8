/*
 * Thumbnails-view renderer for ImageListView that lays out each item as a thumbnail on the left
 * and a text column of width TileWidth on its right. The text column holds the artist, title,
 * description and a five-step rating row. MeasureItem computes the item size and stores the
 * text-block height in mTextHeight, and DrawItem reads that value to place the text beside the
 * thumbnail, so DrawItem relies on MeasureItem having run first. GetRatingRegionBoundary repeats
 * the same arithmetic to locate the rating row inside an item. Every other view falls back to the
 * base renderer.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Manina.Windows.Forms;

namespace Manina.Windows.Forms
{
    class GalleryRenderer : ImageListView.ImageListViewRenderer
    {
        private Font mCaptionFont;
        /// <summary>
        /// Padding used around the thumbnail and between the thumbnail and the text column; width
        /// and height are applied separately.
        /// </summary>
        private Size mItemPadding = new Size(4, 4);
        private int mTileWidth; // Width of the tile containing Title, Artist strings
        private int mTextHeight; // Filled after calling MeasureItem.

        /// <summary>
        /// Feeds both the item width in MeasureItem and the width of every text box in DrawItem.
        /// </summary>
        public int TileWidth
        {
            get { return mTileWidth; }
            set { mTileWidth = value; }
        }

        /// <summary>
        /// Bold copy of the control font, built on first use and then cached, so it keeps the
        /// control font as it was at that moment; Dispose releases it.
        /// </summary>
        private Font CaptionFont
        {
            get
            {
                if (mCaptionFont == null)
                {
                    mCaptionFont = new Font(ImageListView.Font, FontStyle.Bold);
                }
                return mCaptionFont;
            }
        }

        /// <summary>
        /// The text column defaults to 200 wide.
        /// </summary>
        public GalleryRenderer() : this(200) { }
        
        public GalleryRenderer(int tileWidth)
        {
            mTileWidth = tileWidth;
        }

        public override void Dispose()
        {
            if (mCaptionFont != null) mCaptionFont.Dispose();
            base.Dispose ();
        }

        /// <summary>
        /// Returns the rating row in item-local coordinates, with no item bounds offset added. x
        /// skips the thumbnail and two paddings. y is top padding plus free space plus 6.5 caption
        /// heights, the same total DrawItem reaches through its row offsets h2, h1 + 1, 2 and 3.5
        /// captions. It recomputes the text height itself rather than reading mTextHeight, so it
        /// also works before any MeasureItem call.
        /// </summary>
        public RectangleF GetRatingRegionBoundary()
        {
            int captionHeight = CaptionFont.Height;
            int textHeight = (int)(5.8f * captionHeight);
            // Free vertical space left when the thumbnail is taller than the text; the integer
            // division truncates, e.g. (120 - 92) / 2 = 14.
            float freeSpace = (Math.Max(ImageListView.ThumbnailSize.Height, textHeight) - textHeight) / 2;

            return new RectangleF(2 * mItemPadding.Width + ImageListView.ThumbnailSize.Width, 
                mItemPadding.Height + freeSpace + captionHeight * 6.5f, mTileWidth, captionHeight);

        }

        /// <summary>
        /// Width is thumbnail + four paddings + text column; height is the taller of text block and
        /// thumbnail, plus padding above and below. E.g. thumbnail 120x120, caption height 16, tile
        /// 200: text height (int)92.8 = 92, size 336 x 128.
        /// </summary>
        public override Size MeasureItem(View view)
        {
            if (view == View.Thumbnails)
            {
                Size size = new Size();
                mTextHeight = (int)(5.8f * CaptionFont.Height);
                size.Width = ImageListView.ThumbnailSize.Width +
                    4 * mItemPadding.Width + mTileWidth;
                size.Height = Math.Max(mTextHeight, ImageListView.ThumbnailSize.Height) + 2 * mItemPadding.Height;
                return size;
            }

            return base.MeasureItem(view);
        }

        /// <summary>
        /// Paints in layers, each over the last: background, state gradient, hover overlay,
        /// thumbnail and its borders, text rows, rating, outline and state border, focus rectangle.
        /// </summary>
        public override void DrawItem(Graphics g, ImageListViewItem item, ItemState state, Rectangle bounds)
        {
            if (ImageListView.View == View.Thumbnails)
            {
                if (ImageListView.Enabled)
                {
                    using (Brush brush = new SolidBrush(ImageListView.Colors.BackColor))
                        g.FillRectangle(brush, bounds);
                }
                else
                {
                    using (Brush brush = new SolidBrush(ImageListView.Colors.DisabledBackColor))
                        g.FillRectangle(brush, bounds);
                }

                // At most one state gradient is painted. Disabled wins. Selected with focus, or
                // selected and hovered without focus, uses the selected colors. Selected without
                // focus and not hovered uses the unfocused colors.
                if ((state & ItemState.Disabled) != 0)
                {
                    using (Brush brush = new LinearGradientBrush(bounds, ImageListView.Colors.DisabledColor1,
                        ImageListView.Colors.DisabledColor2, LinearGradientMode.Vertical))
                        Utility.FillRoundedRectangle(g, brush, bounds, 4);
                }
                else if ((ImageListView.Focused && (state & ItemState.Selected) != 0) ||
                    (!ImageListView.Focused && (state & ItemState.Selected) != 0 && (state & ItemState.Hovered) != 0))
                {
                    using (Brush brush = new LinearGradientBrush(bounds, ImageListView.Colors.SelectedColor1,
                        ImageListView.Colors.SelectedColor2, LinearGradientMode.Vertical))
                        Utility.FillRoundedRectangle(g, brush, bounds, 4);
                }
                else if (!ImageListView.Focused && (state & ItemState.Selected) != 0)
                {
                    using (Brush brush = new LinearGradientBrush(bounds, ImageListView.Colors.UnFocusedColor1,
                        ImageListView.Colors.UnFocusedColor2, LinearGradientMode.Vertical))
                        Utility.FillRoundedRectangle(g, brush, bounds, 4);
                }

                // The hover gradient goes on top of whatever state fill was painted, disabled or
                // selected included.
                if ((state & ItemState.Hovered) != 0)
                {
                    using (Brush brush = new LinearGradientBrush(bounds, ImageListView.Colors.HoverColor1,
                        ImageListView.Colors.HoverColor2, LinearGradientMode.Vertical))
                        Utility.FillRoundedRectangle(g, brush, bounds, 4);
                }

                // When no cached thumbnail comes back, the image area stays empty but the text is
                // still drawn.
                Image img = item.GetCachedImage(CachedImageType.Thumbnail);
                if (img != null)
                {
                    // The image is fitted into a thumbnail-sized box placed one padding in from
                    // the item's corner.
                    Rectangle imgBounds = Utility.GetSizedImageBounds(img,
                        new Rectangle(bounds.Location + mItemPadding, ImageListView.ThumbnailSize), 0F, 50F);
                    g.DrawImage(img, imgBounds);
                    // Borders appear only when both sides of the fitted image exceed 32, so small
                    // images get none; the inner line sits one pixel inside the outer one.
                    if (Math.Min (imgBounds.Width, imgBounds.Height) > 32)
                    {
                        using (Pen pen = new Pen(ImageListView.Colors.ImageOuterBorderColor))
                            g.DrawRectangle(pen, imgBounds);
                        if (Math.Min (ImageListView.ThumbnailSize.Width, ImageListView.ThumbnailSize.Height) > 32)
                        {
                            using (Pen pen = new Pen(ImageListView.Colors.ImageInnerBorderColor))
                                g.DrawRectangle(pen, Rectangle.Inflate(imgBounds, -1, -1));
                        }
                    }
                }

                int captionHeight = CaptionFont.Height;
                // Uses mTextHeight from the last MeasureItem, which is 0 before one has run. h1,
                // capped at one caption height, goes between artist and title, and h2, the rest,
                // goes above the artist. E.g. caption 16, text 92: thumbnail 200 gives freeSpace
                // 54, h1 16, h2 38; thumbnail 120 gives 14, 14 and 0.
                float freeSpace = (Math.Max(ImageListView.ThumbnailSize.Height, mTextHeight) - mTextHeight) / 2;
                float h1 = Math.Min(freeSpace, captionHeight);
                float h2 = freeSpace - h1;

                using (StringFormat sf = new StringFormat())
                {
                    // The text column starts right of the thumbnail after two paddings and at the
                    // top padding; b is then moved down row by row and serves as each DrawString
                    // box.
                    RectangleF b = new RectangleF(bounds.Left + 2 * mItemPadding.Width + ImageListView.ThumbnailSize.Width, bounds.Top + mItemPadding.Height,
                    mTileWidth, captionHeight);

                    // Left-aligned and vertically centered in each box, with an ellipsis where
                    // text does not fit.
                    sf.Alignment = StringAlignment.Near;
                    sf.LineAlignment = StringAlignment.Center;
                    sf.Trimming = StringTrimming.EllipsisCharacter;

                    Color foreColor = ImageListView.Colors.ForeColor;
                    if ((state & ItemState.Disabled) != 0)
                    {
                        foreColor = ImageListView.Colors.DisabledForeColor;
                    }
                    using (Brush textColor = new SolidBrush(foreColor))
                    {
                        // The artist is drawn in the regular font in a two-line box. The title
                        // follows h1 plus one caption lower, in bold, with room for three lines.
                        b.Offset(0f, h2);
                        b.Height = captionHeight * 2;
                        g.DrawString(item.Artist, ImageListView.Font, textColor, b, sf);

                        b.Offset(0, h1 + captionHeight);
                        b.Height = captionHeight * 3;
                        g.DrawString(item.Title, CaptionFont, textColor, b, sf);
                        b.Height = captionHeight;
                    }

                    using (Brush textColor = new SolidBrush(ImageListView.Colors.PaneLabelColor))
                    {
                        // The description sits two captions below the title, always in
                        // PaneLabelColor even when disabled, in a box up to four lines high.
                        b.Offset(0, captionHeight * 2);
                        b.Height = captionHeight * 4;
                        g.DrawString (item.Description, ImageListView.Font, textColor, b, sf);
                    }

                    // The rating row needs both images. UInt16.MaxValue marks an item whose rating
                    // is not shown, and the row is then skipped.
                    if (ImageListView.RatingImage != null && ImageListView.EmptyRatingImage != null)
                    {
                        ushort rating = item.Rating;
                        if (rating < UInt16.MaxValue)
                        {
                            // Placed 3.5 captions under the description; posY centers the image
                            // vertically in this one-caption row.
                            b.Offset(0, captionHeight * 3.5f);
                            b.Height = captionHeight;

                            int stepWidth = ImageListView.RatingImage.Width;
                            int posY = (int) (b.Top + (b.Height - ImageListView.RatingImage.Height) / 2);
                            // Draws rating filled images, then empty ones up to five, each one
                            // image width apart. E.g. rating 3 gives three filled and two empty,
                            // while a rating above five gives that many filled images and no empty
                            // ones.
                            for (int i = 1; i <= rating; i++)
                            {
                                g.DrawImage(ImageListView.RatingImage, b.Left + (i - 1) * stepWidth, posY);
                            }
                            for (int i = rating + 1; i <= 5; i++)
                            {
                                g.DrawImage(ImageListView.EmptyRatingImage, b.Left + (i - 1) * stepWidth, posY);
                            }
                        }
                    }
                }

                // Faint outline, one pixel inside the item, at half alpha of the control
                // background; it lies under the state border drawn next.
                using (var pen = new Pen(Color.FromArgb(128, ImageListView.Colors.ControlBackColor)))
                    Utility.DrawRoundedRectangle(g, pen, bounds.Left + 1, bounds.Top + 1,
                    bounds.Width - 3, bounds.Height - 3, 4);

                // The state border on the outer edge follows the same order as the fill, but a
                // selected unfocused item gets UnFocusedBorderColor whether hovered or not. An
                // unselected item gets BorderColor.
                if ((state & ItemState.Disabled) != 0)
                {
                    using (Pen pen = new Pen(ImageListView.Colors.DisabledBorderColor))
                        Utility.DrawRoundedRectangle(g, pen, bounds.Left, bounds.Top,
                            bounds.Width - 1, bounds.Height - 1, 4);
                }
                else if (ImageListView.Focused && (state & ItemState.Selected) != 0)
                {
                    using (Pen pen = new Pen(ImageListView.Colors.SelectedBorderColor))
                        Utility.DrawRoundedRectangle(g, pen, bounds.Left, bounds.Top,
                            bounds.Width - 1, bounds.Height - 1, 4);
                }
                else if (!ImageListView.Focused && (state & ItemState.Selected) != 0)
                {
                    using (Pen pen = new Pen(ImageListView.Colors.UnFocusedBorderColor))
                        Utility.DrawRoundedRectangle(g, pen, bounds.Left, bounds.Top,
                            bounds.Width - 1, bounds.Height - 1, 4);
                }
                else if ((state & ItemState.Selected) == 0)
                {
                    using (Pen pen = new Pen(ImageListView.Colors.BorderColor))
                        Utility.DrawRoundedRectangle(g, pen, bounds.Left, bounds.Top,
                            bounds.Width - 1, bounds.Height - 1, 4);
                }

                // The hover border and the focus rectangle appear only while the control itself
                // has focus.
                if (ImageListView.Focused && (state & ItemState.Hovered) != 0)
                {
                    using (Pen pen = new Pen(ImageListView.Colors.HoverBorderColor))
                        Utility.DrawRoundedRectangle(g, pen, bounds.Left, bounds.Top,
                            bounds.Width - 1, bounds.Height - 1, 4);
                }

                if (ImageListView.Focused && (state & ItemState.Focused) != 0)
                {
                    ControlPaint.DrawFocusRectangle(g, bounds);
                }
            }
            else
            {
                // Any view other than Thumbnails uses the base renderer's layout and painting.
                base.DrawItem(g, item, state, bounds);
            }
        }
    }
}
