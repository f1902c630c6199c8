/*
 * Lets the user preview images inside a zip, rar or 7z archive and save one as that archive's
 * cached thumbnail. EditThumb shows the form over a disabled parent and fills the entry list
 * through a progress dialog running ListArchiveContent, which leaves the opened archive in
 * mArchive. Clicking an entry or pressing Space calls ReSampleThumb to preview it. Return or a
 * double-click calls UpdateThumbnail to save the preview, and a double-click also fires Click
 * first, so the entry under the cursor is previewed before saving. CloseEditor clears the per-item
 * state so the same instance serves the next item, while static GetThumb builds a thumbnail with
 * no form at all.
 */
using Manina.Windows.Forms;
using SharpCompress;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SharpCompress.Common.Zip;
using SharpCompress.Compressors.Deflate;
using SharpCompress.Readers;
using SharpCompress.Readers.Rar;
using SharpCompress.Readers.Zip;
using SharpCompress.Writers.Zip;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Manina.Windows.Forms
{
    /// <summary>
    /// One instance is reused for many items: EditThumb fills mItem, mArchive and the list, and
    /// CloseEditor clears them, since closing the window only hides it.
    /// </summary>
    public class ArchiveThumbEditor : Form, IThumbEditor
    {
        private ImageListViewItem mItem;
        /// <summary>
        /// Opened on the worker by ListArchiveContent and reused by ReSampleThumb, which reopens it
        /// when null; CloseEditor disposes it.
        /// </summary>
        private IArchive mArchive;
        private IReader mArchiveReader;
        private Form mParent;
        /// <summary>
        /// Files larger than this many bytes need the user's confirmation before listing.
        /// </summary>
        private long mLargeFileThreshold;
        /// <summary>
        /// True only while the preview is a Bitmap made by ReSampleThumb; the image taken from
        /// item.ThumbnailImage is never disposed here.
        /// </summary>
        private bool mThumbResampled;
        /// <summary>
        /// GetThumb tries these entry-name encodings in this order and stops at the first one that
        /// yields a thumbnail.
        /// </summary>
        private static Encoding[] encodings = { Encoding.GetEncoding(932), Encoding.UTF8, Encoding.Unicode };
        /// <summary>
        /// Overwrite lets an extraction replace a temp file of the same name left from an earlier
        /// one.
        /// </summary>
        internal static ExtractionOptions extractionOptions = new ExtractionOptions() { Overwrite = true };
        /// <summary>
        /// Every archive is opened with these options, so the entry-name encoding that GetThumb
        /// sets last stays in force for later opens.
        /// </summary>
        internal static ReaderOptions readerOptions = new ReaderOptions();

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private TableLayoutPanel thumbEditor;
        private ListBox archiveViewer;
        private PictureBox thumbViewer;
        private TableLayoutPanel thumbEditorPanel;
        private BackgroundWorker backgroundWorker1;

        public ArchiveThumbEditor(Form parent)
        {
            InitializeComponent();
            this.mParent = parent;
            this.mArchive = null;
            this.KeyPreview = true;
            this.mThumbResampled = false;
            // 1024 * 1024 * 1024 = 1,073,741,824 bytes.
            this.mLargeFileThreshold = 1024L * 1024 * 1024;
        }

        public void EditThumb(ImageListViewItem item)
        {
            if (File.Exists(item.FilePath))
            {
                long fileSize = (new FileInfo(item.FilePath)).Length;
                // The size shown is whole gigabytes by integer division, so a file of
                // 2,040,109,466 bytes is reported as "1GB".
                if (fileSize > mLargeFileThreshold)
                {
                    // confirm if the size is over threshold
                    if (MessageBox.Show("This is a large file ("
                        + (fileSize/1024/1024/1024).ToString() + "GB)"
                        + " and takes time to be decompressed."
                        + " Continue?",
                        "Confirm going on",
                        MessageBoxButtons.YesNo)
                        == DialogResult.No)
                    {
                        return;
                    }
                }
                // The existing thumbnail stays in view until an entry is previewed.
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
                // Disabling the parent makes the modeless editor act modal; every CloseEditor call
                // re-enables it.
                mParent.Enabled = false;
                // ShowDialog blocks until ListArchiveContent finishes, and its e.Result is either
                // the array of entry keys or an exception.
                ProgressDialog progress = new ProgressDialog("Extracting files...", ListArchiveContent);
                progress.ShowDialog();
                object result = progress.GetResult();
                if (result != null && result is string[])
                {
                    string[] pathList = result as string[];
                    // The list box is Sorted, so keys appear in sorted order whatever the
                    // archive's own order.
                    archiveViewer.Items.AddRange(pathList);
                }
                else
                {
                    MessageBox.Show(result is Exception ? (result as Exception).Message : result.ToString(),
                        "Error");
                    // An unreadable or solid archive hides the editor at once and returns control
                    // to the parent.
                    CloseEditor();
                }
                progress.Dispose();
            }
            else
            {
                MessageBox.Show("File " + item.FilePath + " does not exists!", "Error");
            }
        }

        /// <summary>
        /// Runs as the worker's DoWork handler and reports failure by putting the exception in
        /// e.Result instead of throwing it.
        /// </summary>
        private void ListArchiveContent(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            try
            {
                mArchive = ArchiveFactory.Open(mItem.FilePath, readerOptions);
                // In the solid case mArchive stays open until the following CloseEditor disposes
                // it.
                if (mArchive.IsSolid)
                {
                    e.Result = new IOException("Cannot create thumbnail for a SOLID archive.");
                    return;
                }
                int total = mArchive.Entries.Count();
                Queue<string> que = new Queue<string>(total);
                int i = 0;
                foreach (IArchiveEntry entry in mArchive.Entries)
                {
                    if (!entry.IsDirectory)
                    {
                        que.Enqueue(entry.Key);
                        // The count in the text is taken before incrementing: with total 4, the
                        // first file reports "Extracting 0 of 4" and 25 percent.
                        string progressText = "Extracting " + i++ + " of " + total + " files...";
                        worker.ReportProgress(i*100/total, progressText);
                    }
                }
                e.Result = que.ToArray();
            }
            catch (Exception exp)
            {
                e.Result = exp;
            }
        }

        public static bool CheckExtension(string fileName)
        {
            string type = Path.GetExtension(fileName).ToLowerInvariant();
            return type == ".zip" || type == ".rar" || type == ".7z";
        }

        /// <summary>
        /// Returns a thumbnail from the first image in key order and also descends into nested
        /// archives. It returns null for a solid archive or when no entry gives one. Each encoding
        /// is set in the shared readerOptions, and that setting stays in force for later opens.
        /// </summary>
        public static Image GetThumb(string archivePath)
        {
            Image thumb = null;
            foreach (Encoding encoding in encodings)
            {
                readerOptions.ArchiveEncoding.Default = encoding;
                IArchive archive = ArchiveFactory.Open(archivePath, readerOptions);
                // A solid archive returns null at once, without trying the remaining encodings.
                if (archive.IsSolid)
                {
                    archive.Dispose();
                    return null;
                }

                Queue<IArchiveEntry> que = new Queue<IArchiveEntry>(archive.Entries.Count());
                foreach (IArchiveEntry entry in archive.Entries)
                {
                    if (!entry.IsDirectory)
                    {
                        que.Enqueue(entry);
                    }
                }
                IArchiveEntry[] entries = que.ToArray();
                // Keys are compared with the culture-sensitive string CompareTo, so "p10.jpg"
                // sorts before "p2.jpg" and the first image found follows this order.
                Array.Sort(entries, (e1, e2) => { return e1.Key.CompareTo(e2.Key); });

                // An ArgumentException ends the scan under this encoding, after which the archive
                // is disposed and the next encoding is tried.
                try
                {
                    string fileName = Path.GetFileName(archivePath);
                    foreach (IArchiveEntry entry in entries)
                    {
                        string key = entry.Key;
                        if (ThumbUtility.IsImageFile(key))
                        {
                            // extract an image
                            string tempPath = ThumbUtility.GetTempFolderPath(archivePath)
                                + fileName + " - " + Path.GetFileName(key);
                            // For C:\pics\a.zip and entry img/01.jpg the file is
                            // C:\pics\.gallery\tmp\a.zip - 01.jpg; the archive-name prefix keeps
                            // entries of different archives apart.
                            entry.WriteToFile(tempPath, extractionOptions);
                            if (File.Exists(tempPath))
                            {
                                Image whole;
                                try
                                {
                                    whole = Image.FromFile(tempPath);
                                }
                                catch (OutOfMemoryException)
                                {
                                    // GDI+ throws this for an entry that is not a readable image,
                                    // which gives no thumbnail, so the next entry is tried.
                                    File.Delete(tempPath);
                                    continue;
                                }
                                thumb = ThumbUtility.GetThumbnail(whole);
                                // The source image is disposed before deleting, because
                                // Image.FromFile keeps its file locked until then.
                                whole.Dispose();
                                File.Delete(tempPath);
                                if (thumb != null)
                                {
                                    break;
                                }
                            }
                        }
                        // A nested archive is searched recursively with the full encoding loop,
                        // which resets the encoding of readerOptions again.
                        if (CheckExtension(key))
                        {
                            // extract an archive
                            string tempPath = ThumbUtility.GetTempFolderPath(archivePath)
                                + Path.GetFileName(key);
                            // The nested archive sits in the temp folder, so GetTempFolderPath
                            // keeps extracting its entries into that same folder.
                            entry.WriteToFile(tempPath, extractionOptions);
                            if (File.Exists(tempPath))
                            {
                                thumb = GetThumb(tempPath);
                                File.Delete(tempPath);
                                if (thumb != null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (ArgumentException)
                {
                }
                archive.Dispose();
                // Without a thumbnail, the loop reopens the archive under the next encoding.
                if (thumb != null)
                {
                    break;
                }
            }
            // Null when every encoding ran without producing a thumbnail.
            return thumb;
        }

        /// <summary>
        /// Runs on a list click or the Space key. It extracts the selected image entry to a temp
        /// file and previews a copy of it. Without a selection it does nothing. Any exception
        /// closes the editor.
        /// </summary>
        private void ReSampleThumb(object sender, EventArgs e)
        {
            if (this.mItem != null)
            {
                try
                {
                    // A click beside the entries or Space selects nothing, so nothing is previewed.
                    if (this.archiveViewer.SelectedItem == null) { return; }
                    string entryKey = this.archiveViewer.SelectedItem.ToString();
                    // Built the same way as in GetThumb: temp folder, archive name, " - ", and the
                    // entry's file name.
                    string tempPath = ThumbUtility.GetTempFolderPath(mItem.FilePath) + mItem.FileName + " - "
                        + Path.GetFileName(entryKey);

                    if (!ThumbUtility.IsImageFile(entryKey))
                    {
                        MessageBox.Show(entryKey + " is not an image.", "Error");
                        return;
                    }

                    // The archive is reopened here only if CloseEditor or an earlier failure left
                    // it null.
                    if (this.mArchive == null) { this.mArchive = ArchiveFactory.Open(mItem.FilePath, readerOptions); }
                    foreach (IArchiveEntry entry in mArchive.Entries)
                    {
                        // Only the first non-directory entry with an equal key is extracted; when
                        // none matches, no file appears and the preview is left unchanged.
                        if (!entry.IsDirectory && entry.Key == entryKey)
                        {
                            entry.WriteToFile(tempPath, extractionOptions);
                            break;
                        }
                    }
                    if (File.Exists(tempPath))
                    {
                        using (Image tempImage = Image.FromFile(tempPath))
                        {
                            // Only a previous preview made here is disposed, never the item's own
                            // thumbnail.
                            if (thumbViewer.Image != null && mThumbResampled) { thumbViewer.Image.Dispose(); }
                            // A Bitmap copy is shown so the temp file is released and can be
                            // deleted right after.
                            thumbViewer.Image = new Bitmap(tempImage);
                            mThumbResampled = true;
                        }
                        File.Delete(tempPath);
                    }
                }
                catch (Exception exp)
                {
                    MessageBox.Show(exp.Message, "Error");
                    CloseEditor();
                }
            }
            else
            {
                MessageBox.Show("Please select an archive first.", "Message");
                CloseEditor();
            }
        }

        /// <summary>
        /// Saves whatever the preview holds, resized to 200x200 and tagged with the item's current
        /// rating, then has the item reload it; the editor closes whether or not saving succeeded.
        /// </summary>
        private void UpdateThumbnail()
        {
            if (this.mItem != null)
            {
                try
                {
                    ThumbUtility.SaveThumbnail(
                        Utility.ResizeImage(thumbViewer.Image, 200, 200), mItem.Rating, mItem.FilePath);
                    this.mItem.UpdateThumbnail();
                }
                catch(Exception exp)
                {
                    MessageBox.Show(exp.Message, "Error");
                }
                CloseEditor();
            }
        }

        private void ThumbSamplingPosTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if(this.mItem == null)
            {
                MessageBox.Show("Please select an archive first.", "Message");
                CloseEditor();
            }
        }

        /// <summary>
        /// KeyPreview, set in the constructor, routes these keys to the form even while the list
        /// box has focus.
        /// </summary>
        private void ArchiveThumbEditor_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    CloseEditor();
                    return;
                case Keys.Return:
                    UpdateThumbnail();
                    return;
                case Keys.Space:
                    // Null arguments are accepted because ReSampleThumb reads neither.
                    ReSampleThumb(null, null);
                    return;
            }
        }

        /// <summary>
        /// Re-enables the parent before hiding, so activation can return to it. The preview is
        /// disposed only if ReSampleThumb created it, and the next item starts unresampled.
        /// </summary>
        private void CloseEditor()
        {
            mParent.Enabled = true;
            mParent.Activate();
            this.Hide();
            // Clearing the list keeps the next EditThumb from appending to this item's entries.
            archiveViewer.Items.Clear();
            if(thumbViewer.Image != null && mThumbResampled)
            {
                Image img = thumbViewer.Image;
                thumbViewer.Image = null;
                img.Dispose();
            }
            mThumbResampled = false;
            if(mArchive != null)
            {
                mArchive.Dispose();
                mArchive = null;
            }
            if(mArchiveReader != null)
            {
                mArchiveReader.Cancel();
                mArchiveReader.Dispose();
            }
        }

        private void ArchiveThumbEditor_FormClosing(object sender, FormClosingEventArgs e)
        {
            CloseEditor();
            // Cancelling the close keeps the form alive for reuse, so closing the window only
            // hides it.
            e.Cancel = true;
        }

        private void archiveViewer_DoubleClick(object sender, EventArgs e)
        {
            UpdateThumbnail();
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
            this.thumbEditorPanel = new TableLayoutPanel();
            this.archiveViewer = new ListBox();
            this.thumbViewer = new PictureBox();
            this.backgroundWorker1 = new BackgroundWorker();
            this.thumbEditor.SuspendLayout();
            this.thumbEditorPanel.SuspendLayout();
            ((ISupportInitialize)(this.thumbViewer)).BeginInit();
            this.SuspendLayout();
            // 
            // thumbEditor
            // 
            this.thumbEditor.ColumnCount = 1;
            this.thumbEditor.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.thumbEditor.Controls.Add(this.thumbEditorPanel, 0, 0);
            this.thumbEditor.Dock = DockStyle.Fill;
            this.thumbEditor.Font = new Font("Meiryo UI", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.thumbEditor.Location = new Point(0, 0);
            this.thumbEditor.Margin = new Padding(4, 7, 4, 7);
            this.thumbEditor.Name = "thumbEditor";
            this.thumbEditor.RowCount = 1;
            this.thumbEditor.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.thumbEditor.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.thumbEditor.Size = new Size(769, 503);
            this.thumbEditor.TabIndex = 2;
            // 
            // thumbEditorPanel
            // 
            this.thumbEditorPanel.ColumnCount = 2;
            this.thumbEditorPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40F));
            this.thumbEditorPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60F));
            this.thumbEditorPanel.Controls.Add(this.archiveViewer, 1, 0);
            this.thumbEditorPanel.Controls.Add(this.thumbViewer, 0, 0);
            this.thumbEditorPanel.Dock = DockStyle.Fill;
            this.thumbEditorPanel.Location = new Point(4, 5);
            this.thumbEditorPanel.Margin = new Padding(4, 5, 4, 5);
            this.thumbEditorPanel.Name = "thumbEditorPanel";
            this.thumbEditorPanel.RowCount = 1;
            this.thumbEditorPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.thumbEditorPanel.Size = new Size(761, 493);
            this.thumbEditorPanel.TabIndex = 3;
            // 
            // archiveViewer
            // 
            this.archiveViewer.Dock = DockStyle.Fill;
            this.archiveViewer.Font = new Font("Meiryo UI", 9F);
            this.archiveViewer.FormattingEnabled = true;
            this.archiveViewer.HorizontalScrollbar = true;
            this.archiveViewer.ItemHeight = 15;
            this.archiveViewer.Location = new Point(308, 5);
            this.archiveViewer.Margin = new Padding(4, 5, 4, 5);
            this.archiveViewer.Name = "archiveViewer";
            this.archiveViewer.Size = new Size(449, 483);
            this.archiveViewer.Sorted = true;
            this.archiveViewer.TabIndex = 1;
            this.archiveViewer.Click += new EventHandler(this.ReSampleThumb);
            this.archiveViewer.DoubleClick += new EventHandler(this.archiveViewer_DoubleClick);
            // 
            // thumbViewer
            // 
            this.thumbViewer.Dock = DockStyle.Fill;
            this.thumbViewer.Location = new Point(4, 7);
            this.thumbViewer.Margin = new Padding(4, 7, 4, 7);
            this.thumbViewer.Name = "thumbViewer";
            this.thumbViewer.Size = new Size(296, 479);
            this.thumbViewer.SizeMode = PictureBoxSizeMode.Zoom;
            this.thumbViewer.TabIndex = 0;
            this.thumbViewer.TabStop = false;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            // 
            // ArchiveThumbEditor
            // 
            this.AutoScaleDimensions = new SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(769, 503);
            this.Controls.Add(this.thumbEditor);
            this.Font = new Font("メイリオ", 10F);
            this.Margin = new Padding(4, 5, 4, 5);
            this.Name = "ArchiveThumbEditor";
            this.FormClosing += new FormClosingEventHandler(this.ArchiveThumbEditor_FormClosing);
            this.KeyDown += new KeyEventHandler(this.ArchiveThumbEditor_KeyDown);
            this.thumbEditor.ResumeLayout(false);
            this.thumbEditorPanel.ResumeLayout(false);
            ((ISupportInitialize)(this.thumbViewer)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
