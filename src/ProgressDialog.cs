/*
 * Runs the handler passed to the constructor on a background worker once the dialog is shown, then
 * shows its progress and keeps its outcome. Progress and completion events arrive on the UI
 * thread, because the worker is started from the Shown handler. Completion stores the error or the
 * result and closes the form, so GetResult is read after the dialog has closed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Manina.Windows.Forms
{
    /// <summary>
    /// Modal dialog that runs a work on a background worker, shows the percent and text it
    /// reports, and closes itself when the work completes.
    /// </summary>
    public class ProgressDialog : Form
    {
        /// <summary>
        /// Stays null until the worker completes.
        /// </summary>
        private object mResult;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private ProgressBar progressBar;
        private Label progressLabel;
        private BackgroundWorker backgroundWorker;

        public ProgressDialog(string caption, DoWorkEventHandler work)
        {
            InitializeComponent();
            this.Text = caption;
            this.backgroundWorker.DoWork += work;
        }

        /// <summary>
        /// The work's e.Result, or the exception it threw.
        /// </summary>
        public object GetResult()
        {
            return mResult;
        }

        private void ProgressDialog_Shown(object sender, EventArgs e)
        {
            // Starting in Shown makes the dialog visible before the work begins.
            backgroundWorker.RunWorkerAsync();
        }

        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The bar keeps its default range of 0 to 100, so a reported percent outside it
            // throws.
            progressBar.Value = e.ProgressPercentage;
            // A UserState that is not a string clears the label.
            progressLabel.Text = e.UserState as string;
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The error is checked first, because reading e.Result throws when the work failed.
            mResult = e.Error != null ? e.Error : e.Result;
            Close();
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
            this.progressBar = new ProgressBar();
            this.progressLabel = new Label();
            this.backgroundWorker = new BackgroundWorker();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Location = new Point(12, 40);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(360, 23);
            this.progressBar.TabIndex = 0;
            // 
            // progressLabel
            // 
            this.progressLabel.AutoEllipsis = true;
            this.progressLabel.Location = new Point(12, 12);
            this.progressLabel.Name = "progressLabel";
            this.progressLabel.Size = new Size(360, 20);
            this.progressLabel.TabIndex = 1;
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
            this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            // 
            // ProgressDialog
            // 
            this.ClientSize = new Size(384, 76);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.progressLabel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "ProgressDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Shown += new EventHandler(this.ProgressDialog_Shown);
            this.ResumeLayout(false);
        }
    }
}
