using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Manina.Windows.Forms
{
    /// <summary>
    /// Form that samples a frame of a video at a typed position (hh:mm:ss) through ffmpeg,
    /// previews it and saves it as the item's cached thumbnail. Closing only hides it, so one
    /// instance serves every later item.
    /// </summary>
    public class VideoThumbEditor : Form, IThumbEditor
    {
        private ImageListViewItem mItem;
        private Form mParent;
        private bool mThumbResampled;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private TableLayoutPanel thumbEditor;
        private PictureBox thumbViewer;
        private TextBox ThumbSamplingPosTextBox;

        public VideoThumbEditor(Form parent)
        {
            InitializeComponent();
            this.mParent = parent;
            this.KeyPreview = true;
            this.mThumbResampled = false;
        }

        /// <summary>
        /// Shows the editor modeless over the parent and disables the parent. The preview starts
        /// with the item's cached thumbnail, else empty.
        /// </summary>
        public void EditThumb(ImageListViewItem item)
        {
            if (File.Exists(item.FilePath))
            {
                if (item.ThumbnailCacheState == CacheState.Cached)
                {
                    this.thumbViewer.Image = item.ThumbnailImage;
                }
                else
                {
                    this.thumbViewer.Image = null;
                }
                this.mItem = item;
                this.Text = item.FilePath;
                this.CenterToScreen();
                this.Show(mParent);
                // The parent stays disabled until CloseEditor re-enables it.
                mParent.Enabled = false;
                this.ThumbSamplingPosTextBox.Focus();
            }
            else
            {
                MessageBox.Show("File " + item.FilePath + " does not exists!", "Error");
            }
        }

        /// <summary>
        /// The comparison is case-insensitive, so ".MP4" matches too.
        /// </summary>
        public static bool CheckExtension(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".mp4":
                case ".m4v":
                case ".avi":
                case ".wmv":
                case ".mkv":
                case ".mov":
                case ".mpg":
                case ".mpeg":
                case ".flv":
                case ".webm":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a thumbnail of one representative frame, or null when ffmpeg gives no frame
        /// (not a video, or no ffmpeg).
        /// </summary>
        public static Image GetThumb(string videoPath)
        {
            string tempPath = ExtractFrame(videoPath, "", "-vf thumbnail");
            if (tempPath == null)
            {
                return null;
            }
            // whole is disposed before File.Delete because Image.FromFile keeps the file locked
            // while the image lives.
            Image whole = Image.FromFile(tempPath);
            Image thumb = ThumbUtility.GetThumbnail(whole);
            whole.Dispose();
            File.Delete(tempPath);
            return thumb;
        }

        /// <summary>
        /// Lets ffmpeg write one frame of the video to the temp folder. Returns the frame's path,
        /// or null when no frame was written.
        /// </summary>
        private static string ExtractFrame(string videoPath, string inputOptions, string outputOptions)
        {
            string tempPath = ThumbUtility.GetTempFolderPath(videoPath) + Path.GetFileName(videoPath) + ".jpg";
            try
            {
                var proc = new Process
                {
                    StartInfo =
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        FileName = "ffmpeg",
                        Arguments = "-y -loglevel quiet " + inputOptions + " -i \"" + videoPath + "\" "
                            + outputOptions + " -frames:v 1 \"" + tempPath + "\"",
                    }
                };
                proc.Start();
                proc.WaitForExit();
            }
            catch (Win32Exception) // ffmpeg is not installed
            {
                return null;
            }
            return File.Exists(tempPath) ? tempPath : null;
        }

        /// <summary>
        /// Runs on the Space key. It samples the frame at the typed position into the preview.
        /// </summary>
        private void ReSampleThumb()
        {
            int seconds = GalleryUtility.TimeToSeconds(ThumbSamplingPosTextBox.Text);
            if (seconds < 0)
            {
                MessageBox.Show("Wrong position: " + ThumbSamplingPosTextBox.Text + " (hh:mm:ss)", "Error");
                return;
            }
            string tempPath = ExtractFrame(mItem.FilePath, "-ss " + seconds, "");
            if (tempPath != null)
            {
                // Copying into a new Bitmap keeps the pixels after tempImage is disposed and the
                // temp file deleted.
                using (Image tempImage = Image.FromFile(tempPath))
                {
                    // Only a preview created here is disposed. The item's own ThumbnailImage is
                    // left alone.
                    if (thumbViewer.Image != null && mThumbResampled) { thumbViewer.Image.Dispose(); }
                    thumbViewer.Image = new Bitmap(tempImage);
                    mThumbResampled = true;
                }
                File.Delete(tempPath);
            }
        }

        /// <summary>
        /// Passes the preview to ResizeImage with 200 by 200 and saves it with the item's current
        /// rating, then refreshes the item. The editor closes whether or not saving succeeded.
        /// </summary>
        private void UpdateThumbnail()
        {
            try
            {
                ThumbUtility.SaveThumbnail(
                    Utility.ResizeImage(thumbViewer.Image, 200, 200), mItem.Rating, mItem.FilePath);
                this.mItem.UpdateThumbnail();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message, "Error");
            }
            CloseEditor();
        }

        /// <summary>
        /// Escape closes, Return saves the preview and Space samples the typed position. The keys
        /// are not typed into the position box.
        /// </summary>
        private void VideoThumbEditor_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    CloseEditor();
                    break;
                case Keys.Return:
                    UpdateThumbnail();
                    break;
                case Keys.Space:
                    ReSampleThumb();
                    break;
                default:
                    return;
            }
            e.SuppressKeyPress = true;
        }

        /// <summary>
        /// Re-enables the parent before hiding, so activation can return to it. The preview is
        /// disposed only if ReSampleThumb created it.
        /// </summary>
        private void CloseEditor()
        {
            mParent.Enabled = true;
            mParent.Activate();
            this.Hide();
            if (thumbViewer.Image != null && mThumbResampled)
            {
                Image img = thumbViewer.Image;
                thumbViewer.Image = null;
                img.Dispose();
            }
            mThumbResampled = false;
        }

        /// <summary>
        /// Cancelling keeps the form alive for reuse, so closing the window only hides it.
        /// </summary>
        private void VideoThumbEditor_FormClosing(object sender, FormClosingEventArgs e)
        {
            CloseEditor();
            e.Cancel = true;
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
            this.thumbEditor = new TableLayoutPanel();
            this.thumbViewer = new PictureBox();
            this.ThumbSamplingPosTextBox = new TextBox();
            this.thumbEditor.SuspendLayout();
            ((ISupportInitialize)(this.thumbViewer)).BeginInit();
            this.SuspendLayout();
            // 
            // thumbEditor
            // 
            this.thumbEditor.ColumnCount = 1;
            this.thumbEditor.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.thumbEditor.Controls.Add(this.thumbViewer, 0, 0);
            this.thumbEditor.Controls.Add(this.ThumbSamplingPosTextBox, 0, 1);
            this.thumbEditor.Dock = DockStyle.Fill;
            this.thumbEditor.Location = new Point(0, 0);
            this.thumbEditor.Name = "thumbEditor";
            this.thumbEditor.RowCount = 2;
            this.thumbEditor.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.thumbEditor.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.thumbEditor.Size = new Size(640, 420);
            this.thumbEditor.TabIndex = 0;
            // 
            // thumbViewer
            // 
            this.thumbViewer.Dock = DockStyle.Fill;
            this.thumbViewer.Location = new Point(3, 3);
            this.thumbViewer.Name = "thumbViewer";
            this.thumbViewer.Size = new Size(634, 380);
            this.thumbViewer.SizeMode = PictureBoxSizeMode.Zoom;
            this.thumbViewer.TabIndex = 1;
            this.thumbViewer.TabStop = false;
            // 
            // ThumbSamplingPosTextBox
            // 
            this.ThumbSamplingPosTextBox.Dock = DockStyle.Fill;
            this.ThumbSamplingPosTextBox.Location = new Point(3, 389);
            this.ThumbSamplingPosTextBox.Name = "ThumbSamplingPosTextBox";
            this.ThumbSamplingPosTextBox.Size = new Size(634, 27);
            this.ThumbSamplingPosTextBox.TabIndex = 0;
            this.ThumbSamplingPosTextBox.Text = "00:00:00";
            // 
            // VideoThumbEditor
            // 
            this.ClientSize = new Size(640, 420);
            this.Controls.Add(this.thumbEditor);
            this.Name = "VideoThumbEditor";
            this.FormClosing += new FormClosingEventHandler(this.VideoThumbEditor_FormClosing);
            this.KeyDown += new KeyEventHandler(this.VideoThumbEditor_KeyDown);
            this.thumbEditor.ResumeLayout(false);
            this.thumbEditor.PerformLayout();
            ((ISupportInitialize)(this.thumbViewer)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
