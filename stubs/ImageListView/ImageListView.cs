// Stand-in for the ImageListView control library, which is not served here: the control, its
// renderer and item adaptor base classes, its colours and its item collection.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Manina.Windows.Forms
{
    /// <summary>
    /// A double-buffered, scrolling control that lays its items out in rows at the size its
    /// renderer measures and paints each visible item through the renderer.
    /// </summary>
    public class ImageListView : Control
    {
        private ImageListViewRenderer mRenderer;
        private ImageListViewItemCollection mItems;
        private VScrollBar mScrollBar;
        private ImageListViewItem mHoveredItem;
        private ImageListViewItem mSelectedItem;

        public ImageListView()
        {
            // The stub keeps one hovered and one selected item and handles no keys, unlike the
            // library, which can select several items with Ctrl and Shift when MultiSelect is set
            // and moves between items with the arrow keys.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            View = View.Thumbnails;
            ThumbnailSize = new Size(120, 120);
            Colors = new ImageListViewColor();
            mItems = new ImageListViewItemCollection(this);
            mScrollBar = new VScrollBar();
            mScrollBar.Dock = DockStyle.Right;
            mScrollBar.ValueChanged += delegate { Invalidate(); };
            Controls.Add(mScrollBar);
            SetRenderer(new ImageListViewRenderer());
        }

        public View View { get; set; }
        public Size ThumbnailSize { get; set; }
        public ImageListViewColor Colors { get; set; }
        public Image RatingImage { get; set; }
        public Image EmptyRatingImage { get; set; }

        public ImageListViewItemCollection Items
        {
            get { return mItems; }
        }

        /// <summary>
        /// Raised when an item is clicked; the location is relative to the item's bounds.
        /// </summary>
        public event EventHandler<ItemClickEventArgs> ItemClick;

        /// <summary>
        /// Raised when an item is double-clicked; the location is relative to the item's bounds.
        /// </summary>
        public event EventHandler<ItemClickEventArgs> ItemDoubleClick;

        public void SetRenderer(ImageListViewRenderer renderer)
        {
            if (mRenderer != null)
            {
                mRenderer.Dispose();
            }
            mRenderer = renderer;
            mRenderer.ImageListView = this;
            UpdateLayout();
        }

        /// <summary>
        /// Sets the scroll range to the rows of items and repaints.
        /// </summary>
        internal void UpdateLayout()
        {
            Size itemSize = mRenderer.MeasureItem(View);
            int columns = GetColumns(itemSize);
            int rows = (mItems.Count + columns - 1) / columns;
            mScrollBar.LargeChange = Math.Max(1, ClientSize.Height);
            mScrollBar.SmallChange = itemSize.Height;
            mScrollBar.Maximum = Math.Max(0, rows * itemSize.Height - 1);
            ScrollTo(mScrollBar.Value);
            Invalidate();
        }

        /// <summary>
        /// Scrolls to value, kept within the scroll range.
        /// </summary>
        private void ScrollTo(int value)
        {
            mScrollBar.Value = Math.Max(0, Math.Min(value, mScrollBar.Maximum - mScrollBar.LargeChange + 1));
        }

        private int GetColumns(Size itemSize)
        {
            return Math.Max(1, (ClientSize.Width - mScrollBar.Width) / itemSize.Width);
        }

        private Rectangle GetItemBounds(int index, Size itemSize)
        {
            int columns = GetColumns(itemSize);
            return new Rectangle(index % columns * itemSize.Width, index / columns * itemSize.Height - mScrollBar.Value,
                itemSize.Width, itemSize.Height);
        }

        /// <summary>
        /// The item under location, or null; bounds receives its bounds.
        /// </summary>
        private ImageListViewItem HitTest(Point location, out Rectangle bounds)
        {
            Size itemSize = mRenderer.MeasureItem(View);
            int column = location.X / itemSize.Width;
            int index = (location.Y + mScrollBar.Value) / itemSize.Height * GetColumns(itemSize) + column;
            bounds = GetItemBounds(index, itemSize);
            if (location.X < 0 || location.Y < 0 || column >= GetColumns(itemSize) || index >= mItems.Count)
            {
                return null;
            }
            return mItems[index];
        }

        private ItemState GetItemState(ImageListViewItem item)
        {
            ItemState state = ItemState.None;
            if (item == mHoveredItem) { state |= ItemState.Hovered; }
            if (item == mSelectedItem) { state |= ItemState.Selected | ItemState.Focused; }
            if (!Enabled) { state |= ItemState.Disabled; }
            return state;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Colors.ControlBackColor);
            Size itemSize = mRenderer.MeasureItem(View);
            for (int i = 0; i < mItems.Count; i++)
            {
                Rectangle bounds = GetItemBounds(i, itemSize);
                if (bounds.IntersectsWith(e.ClipRectangle))
                {
                    mRenderer.DrawItem(e.Graphics, mItems[i], GetItemState(mItems[i]), bounds);
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateLayout();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Rectangle bounds;
            ImageListViewItem item = HitTest(e.Location, out bounds);
            if (item != mHoveredItem)
            {
                mHoveredItem = item;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            mHoveredItem = null;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            Rectangle bounds;
            // A press replaces the selection with the item under the pointer, or with nothing on
            // empty space; the library can add to or extend the selection with Ctrl and Shift.
            mSelectedItem = HitTest(e.Location, out bounds);
            Invalidate();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            RaiseItemEvent(ItemClick, e.Location);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            RaiseItemEvent(ItemDoubleClick, e.Location);
        }

        private void RaiseItemEvent(EventHandler<ItemClickEventArgs> handler, Point location)
        {
            Rectangle bounds;
            ImageListViewItem item = HitTest(location, out bounds);
            if (item != null && handler != null)
            {
                handler(this, new ItemClickEventArgs(item, new Point(location.X - bounds.X, location.Y - bounds.Y)));
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            ScrollTo(mScrollBar.Value - e.Delta);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        /// <summary>
        /// Measures and draws items. The plain default draws the thumbnail with the file name
        /// below it.
        /// </summary>
        public class ImageListViewRenderer : IDisposable
        {
            public ImageListView ImageListView { get; internal set; }

            /// <summary>
            /// The view argument is ignored here, so every view measures as a thumbnail tile of
            /// ThumbnailSize plus one text line and 8 pixels of padding; the library's renderer
            /// measures items differently for each view, such as the rows of the Details view.
            /// </summary>
            public virtual Size MeasureItem(View view)
            {
                return new Size(ImageListView.ThumbnailSize.Width + 8,
                    ImageListView.ThumbnailSize.Height + ImageListView.Font.Height + 8);
            }

            /// <summary>
            /// The state argument is ignored, so hovered, selected and focused items look the same
            /// as the others, with no border or shading; the library's default renderer highlights
            /// them with the hover and selection colours of Colors.
            /// </summary>
            public virtual void DrawItem(Graphics g, ImageListViewItem item, ItemState state, Rectangle bounds)
            {
                Image img = item.GetCachedImage(CachedImageType.Thumbnail);
                if (img != null)
                {
                    g.DrawImage(img, Utility.GetSizedImageBounds(img,
                        new Rectangle(bounds.Location + new Size(4, 4), ImageListView.ThumbnailSize), 50F, 50F));
                }
                using (Brush brush = new SolidBrush(ImageListView.Colors.ForeColor))
                {
                    g.DrawString(item.FileName, ImageListView.Font, brush,
                        new RectangleF(bounds.Left + 4, bounds.Bottom - 4 - ImageListView.Font.Height, bounds.Width - 8, ImageListView.Font.Height));
                }
            }

            public virtual void Dispose()
            {
            }
        }

        /// <summary>
        /// Supplies the thumbnail and the details of an item from its key.
        /// </summary>
        public abstract class ImageListViewItemAdaptor : IDisposable
        {
            public abstract Image GetThumbnail(object key, Size size, UseEmbeddedThumbnails useEmbeddedThumbnails, bool useExifOrientation, bool useWIC);
            public abstract string GetUniqueIdentifier(object key, Size size, UseEmbeddedThumbnails useEmbeddedThumbnails, bool useExifOrientation, bool useWIC);
            public abstract string GetSourceImage(object key);
            public abstract Utility.Tuple<ColumnType, string, object>[] GetDetails(object key, bool useWIC);
            public abstract void Dispose();
        }

        /// <summary>
        /// The items of the view, in display order.
        /// </summary>
        public class ImageListViewItemCollection : Collection<ImageListViewItem>
        {
            private ImageListView mOwner;

            internal ImageListViewItemCollection(ImageListView owner)
            {
                mOwner = owner;
            }

            public void Add(string filePath, ImageListViewItemAdaptor adaptor)
            {
                Add(new ImageListViewItem(mOwner, filePath, adaptor));
                mOwner.UpdateLayout();
            }
        }
    }

    /// <summary>
    /// The item that was clicked and the click point relative to the item's bounds.
    /// </summary>
    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(ImageListViewItem item, Point location)
        {
            Item = item;
            Location = location;
        }

        public ImageListViewItem Item { get; private set; }
        public Point Location { get; private set; }
    }

    /// <summary>
    /// The colours a renderer paints with.
    /// </summary>
    public class ImageListViewColor
    {
        public Color ControlBackColor { get; set; } = SystemColors.Window;
        public Color BackColor { get; set; } = SystemColors.Window;
        public Color ForeColor { get; set; } = SystemColors.WindowText;
        public Color BorderColor { get; set; } = Color.FromArgb(64, SystemColors.GrayText);
        public Color PaneLabelColor { get; set; } = SystemColors.GrayText;
        public Color ImageOuterBorderColor { get; set; } = Color.FromArgb(128, Color.Gray);
        public Color ImageInnerBorderColor { get; set; } = Color.FromArgb(128, Color.White);
        public Color HoverColor1 { get; set; } = Color.FromArgb(8, SystemColors.Highlight);
        public Color HoverColor2 { get; set; } = Color.FromArgb(64, SystemColors.Highlight);
        public Color HoverBorderColor { get; set; } = Color.FromArgb(64, SystemColors.Highlight);
        public Color SelectedColor1 { get; set; } = Color.FromArgb(16, SystemColors.Highlight);
        public Color SelectedColor2 { get; set; } = Color.FromArgb(128, SystemColors.Highlight);
        public Color SelectedBorderColor { get; set; } = Color.FromArgb(128, SystemColors.Highlight);
        public Color UnFocusedColor1 { get; set; } = Color.FromArgb(16, SystemColors.GrayText);
        public Color UnFocusedColor2 { get; set; } = Color.FromArgb(64, SystemColors.GrayText);
        public Color UnFocusedBorderColor { get; set; } = Color.FromArgb(128, SystemColors.GrayText);
        public Color DisabledBackColor { get; set; } = SystemColors.Control;
        public Color DisabledForeColor { get; set; } = SystemColors.GrayText;
        public Color DisabledColor1 { get; set; } = Color.FromArgb(16, SystemColors.GrayText);
        public Color DisabledColor2 { get; set; } = Color.FromArgb(64, SystemColors.GrayText);
        public Color DisabledBorderColor { get; set; } = SystemColors.GrayText;
    }
}
