// Stand-in for the ImageListView control library, which is not served here: its drawing and
// image helpers.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Manina.Windows.Forms
{
    /// <summary>
    /// Image and drawing helpers for ImageListView and its renderers.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Three values kept together, as the details of an item.
        /// </summary>
        public class Tuple<T1, T2, T3>
        {
            public T1 Item1 { get; private set; }
            public T2 Item2 { get; private set; }
            public T3 Item3 { get; private set; }

            public Tuple(T1 item1, T2 item2, T3 item3)
            {
                Item1 = item1;
                Item2 = item2;
                Item3 = item3;
            }
        }

        /// <summary>
        /// Returns a new image that fits into width by height and keeps the aspect ratio of image.
        /// </summary>
        public static Image ResizeImage(Image image, int width, int height)
        {
            float scale = Math.Min((float)width / image.Width, (float)height / image.Height);
            Bitmap result = new Bitmap(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
            using (Graphics g = Graphics.FromImage(result))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, 0, 0, result.Width, result.Height);
            }
            return result;
        }

        /// <summary>
        /// Bounds of image shrunk to fit, never enlarged, and placed in fit at hAlign and vAlign
        /// percent of the free space (0 is left or top, 50 centers).
        /// </summary>
        public static Rectangle GetSizedImageBounds(Image image, Rectangle fit, float hAlign, float vAlign)
        {
            float scale = Math.Min(1f, Math.Min((float)fit.Width / image.Width, (float)fit.Height / image.Height));
            int width = (int)(image.Width * scale);
            int height = (int)(image.Height * scale);
            return new Rectangle(fit.Left + (int)((fit.Width - width) * hAlign / 100f),
                fit.Top + (int)((fit.Height - height) * vAlign / 100f), width, height);
        }

        public static void FillRoundedRectangle(Graphics graphics, Brush brush, Rectangle rect, int radius)
        {
            using (GraphicsPath path = GetRoundedRectanglePath(rect.X, rect.Y, rect.Width, rect.Height, radius))
            {
                graphics.FillPath(brush, path);
            }
        }

        public static void DrawRoundedRectangle(Graphics graphics, Pen pen, int x, int y, int width, int height, int radius)
        {
            using (GraphicsPath path = GetRoundedRectanglePath(x, y, width, height, radius))
            {
                graphics.DrawPath(pen, path);
            }
        }

        private static GraphicsPath GetRoundedRectanglePath(int x, int y, int width, int height, int radius)
        {
            int d = 2 * radius;
            GraphicsPath path = new GraphicsPath();
            path.AddArc(x, y, d, d, 180, 90);
            path.AddArc(x + width - d, y, d, d, 270, 90);
            path.AddArc(x + width - d, y + height - d, d, d, 0, 90);
            path.AddArc(x, y + height - d, d, d, 90, 90);
            path.CloseFigure();
            return path;
        }
    }
}
