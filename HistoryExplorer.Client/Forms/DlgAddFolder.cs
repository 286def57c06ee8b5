/*
 * The constructor opens a transaction on its own Data object, blocks the service and sets the main
 * form's busy flag. The Shown handler starts the worker. The worker passes progress, and sometimes
 * new label text, through ReportProgress to the UI thread. RunWorkerCompleted closes the form, and
 * its FormClosed handler shows the collected warnings and releases all three. bAbort and errorMsg
 * are the only state shared between the Abort button, the worker and the close handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using HistoryExplorer.Client.Logic;
using HistoryExplorer.DataHandler;

namespace HistoryExplorer.Client.Forms
{
    /// <summary>
    /// Adds a folder, and its subfolders when includeSubFolders is set, with all their addable
    /// files, each file getting its first version. Like DlgPleaseWait it holds a transaction and
    /// keeps the service from working while it is open, runs the work in a BackgroundWorker once
    /// shown and closes itself when done. Abort skips the remaining folders and files.
    /// </summary>
    public class DlgAddFolder : Form
    {
        private string folder;
        private bool includeSubFolders;
        /// <summary>
        /// Set by Abort on the UI thread. The worker checks it only between folders and between
        /// file batches, so a call already in progress runs to its end.
        /// </summary>
        private bool bAbort;
        /// <summary>
        /// The worker adds one line per failure, and the text is shown once on close; empty means
        /// nothing failed.
        /// </summary>
        private string errorMsg = "";
        private Data data;
        private BackgroundWorker backgroundWorker1;
        private Label label1;
        private ProgressBar progressBar1;
        private Button btnAbort;

        public DlgAddFolder(string folder, bool includeSubFolders, bool initialSetup)
        {
            this.folder = folder;
            this.includeSubFolders = includeSubFolders;
            InitializeComponent();
            label1.Text = (initialSetup ? "History Explorer is being set up." : "Information is being added to History Explorer.")
                + "\n\n" + folder + "\n\nPlease wait.";
            data = new Data(false);
            // Released in DlgAddFolderFormClosed, as in DlgPleaseWait.
            data.BeginTransaction(5);
            data.ServicePreventWork(true);
            // While this is set, the main form's refresh timer and upkeep do nothing; it is
            // cleared again on close.
            Utils.mainForm.intenceWorkIsBeingDone = true;
        }

        private void DlgAddFolderShown(object sender, EventArgs e)
        {
            // Created only once the form is visible, so the work starts with the dialog already on
            // screen.
            backgroundWorker1 = new BackgroundWorker();
            backgroundWorker1.WorkerReportsProgress = true;
            backgroundWorker1.DoWork += new DoWorkEventHandler(this.BackgroundWorker1DoWork);
            backgroundWorker1.ProgressChanged += new ProgressChangedEventHandler(this.BackgroundWorker1ProgressChanged);
            backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.BackgroundWorker1RunWorkerCompleted);
            backgroundWorker1.RunWorkerAsync();
        }

        /// <summary>
        /// Folders are added one by one (up to 20 %), then the addable files of every folder are
        /// collected with their total size, then added folder by folder (up to 100 %). A failing
        /// folder only adds a line to the warnings shown on close.
        /// </summary>
        private void BackgroundWorker1DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            try
            {
                List<string> folders = data.GetAddableFolders(folder, includeSubFolders);
                for (int i = 0; i < folders.Count && !bAbort; i++)
                {
                    try
                    {
                        // One folder per call, so a failure skips only that folder and the loop
                        // goes on.
                        data.AddNewFolders(new List<string>(new string[] { folders[i] }), includeSubFolders);
                    }
                    catch (Exception ex)
                    {
                        errorMsg += folders[i] + ": " + ex.Message + "\n";
                    }
                    // Integer progress from 0 to 20: with 3 folders it reports 6, 13 and 20.
                    worker.ReportProgress(20 * (i + 1) / folders.Count);
                }

                long fileSizes = 0;
                int fileCount = 0;
                List<List<string>> files = new List<List<string>>();
                foreach (string actFolder in folders)
                {
                    if (bAbort)
                        break;
                    // fileSizes is passed by ref and grows across folders. After an abort, files
                    // holds fewer lists than folders.
                    List<string> addable = data.GetAddableFiles(actFolder, ref fileSizes);
                    files.Add(addable);
                    fileCount += addable.Count;
                }
                // Integer division: 5,000,000 bytes gives 4 MB. The text passed as UserState
                // replaces the label.
                worker.ReportProgress(20, fileCount + " files (" + (fileSizes / 1024 / 1024) + " MB) are being added to History Explorer.\n\nPlease wait.");

                int done = 0;
                foreach (List<string> addable in files)
                {
                    if (bAbort)
                        break;
                    data.AddNewFiles(addable);
                    done += addable.Count;
                    // With 1,000 files and 250 done this reports 20 + 80 * 250 / 1000 = 40; with
                    // no files it jumps straight to 100.
                    worker.ReportProgress(20 + (fileCount == 0 ? 80 : 80 * done / fileCount));
                }
            }
            catch (Exception ex)
            {
                // A failure outside the per-folder catch ends all remaining work and is reported
                // as a warning.
                errorMsg += ex.Message + "\n";
            }
            // Sent also after an abort or a failure, so the bar is full before the form closes.
            worker.ReportProgress(100);
        }

        private void BackgroundWorker1ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread, since the worker was started there.
            progressBar1.Value = e.ProgressPercentage;
            if (e.UserState != null)
                label1.Text = (string)e.UserState;
        }

        private void BackgroundWorker1RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Close();
        }

        private void BtnAbortClick(object sender, EventArgs e)
        {
            bAbort = true;
        }

        private void DlgAddFolderFormClosed(object sender, FormClosedEventArgs e)
        {
            if (errorMsg != "")
                MessageBox.Show(errorMsg, "Warnings");
            Utils.mainForm.intenceWorkIsBeingDone = false;
            // Dispose in the finally runs even when unblocking the service or ending the
            // transaction throws.
            try
            {
                data.ServicePreventWork(false);
                data.EndTransaction();
            }
            finally
            {
                data.Dispose();
            }
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.progressBar1 = new ProgressBar();
            this.btnAbort = new Button();
            this.SuspendLayout();
            this.label1.Location = new Point(12, 9);
            this.label1.Size = new Size(296, 80);
            this.label1.TextAlign = ContentAlignment.MiddleCenter;
            this.progressBar1.Location = new Point(12, 96);
            this.progressBar1.Size = new Size(296, 15);
            this.progressBar1.Style = ProgressBarStyle.Continuous;
            this.btnAbort.Location = new Point(122, 121);
            this.btnAbort.Size = new Size(75, 23);
            this.btnAbort.TabIndex = 0;
            this.btnAbort.Text = "Abort";
            this.btnAbort.Click += new EventHandler(this.BtnAbortClick);
            this.ClientSize = new Size(320, 156);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnAbort);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgAddFolder";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Please Wait...";
            this.Shown += new EventHandler(this.DlgAddFolderShown);
            this.FormClosed += new FormClosedEventHandler(this.DlgAddFolderFormClosed);
            this.ResumeLayout(false);
        }
    }
}
