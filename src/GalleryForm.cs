using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Manina.Windows.Forms
{
    /// <summary>
    /// Shows the files of one folder as gallery tiles. A double-click edits an item's thumbnail
    /// and a click on its star row rates it.
    /// </summary>
    public class GalleryForm : Form
    {
        private GalleryAdaptor mAdaptor;
        private GalleryRenderer mRenderer;
        private ThumbEditor mThumbEditor;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private ImageListView imageListView;

        public GalleryForm(string folder)
        {
            InitializeComponent();
            this.Text = folder;
            this.mAdaptor = new GalleryAdaptor();
            this.mRenderer = new GalleryRenderer();
            this.mThumbEditor = new ThumbEditor(this);
            this.imageListView.SetRenderer(mRenderer);
            ThumbUtility.InitializeCache(folder);
            foreach (string file in Directory.GetFiles(folder))
            {
                this.imageListView.Items.Add(file, mAdaptor);
            }
        }

        private void imageListView_ItemDoubleClick(object sender, ItemClickEventArgs e)
        {
            mThumbEditor.EditThumb(e.Item);
        }

        /// <summary>
        /// A click inside the star row sets the rating to the star under the pointer, 1 to 5, and
        /// saves it with the thumbnail.
        /// </summary>
        private void imageListView_ItemClick(object sender, ItemClickEventArgs e)
        {
            RectangleF stars = mRenderer.GetRatingRegionBoundary();
            if (!stars.Contains(e.Location))
            {
                return;
            }
            int rating = (int)((e.Location.X - stars.Left) / imageListView.RatingImage.Width) + 1;
            if (rating > 5)
            {
                return;
            }
            try
            {
                ThumbUtility.SaveThumbnail(e.Item.ThumbnailImage, (ushort)rating, e.Item.FilePath);
                e.Item.UpdateThumbnail();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message, "Error");
            }
        }

        private void GalleryForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            mThumbEditor.Dispose();
            mAdaptor.Dispose();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(GalleryForm));
            this.imageListView = new ImageListView();
            this.SuspendLayout();
            // 
            // imageListView
            // 
            this.imageListView.Dock = DockStyle.Fill;
            this.imageListView.EmptyRatingImage = ((Image)(resources.GetObject("imageListView.EmptyRatingImage")));
            this.imageListView.Location = new Point(0, 0);
            this.imageListView.Name = "imageListView";
            this.imageListView.RatingImage = ((Image)(resources.GetObject("imageListView.RatingImage")));
            this.imageListView.Size = new Size(800, 600);
            this.imageListView.TabIndex = 0;
            this.imageListView.View = View.Thumbnails;
            this.imageListView.ItemClick += new EventHandler<ItemClickEventArgs>(this.imageListView_ItemClick);
            this.imageListView.ItemDoubleClick += new EventHandler<ItemClickEventArgs>(this.imageListView_ItemDoubleClick);
            // 
            // GalleryForm
            // 
            this.ClientSize = new Size(800, 600);
            this.Controls.Add(this.imageListView);
            this.Name = "GalleryForm";
            this.FormClosed += new FormClosedEventHandler(this.GalleryForm_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
