/*
 * A modal wait dialog that runs one long database operation on a BackgroundWorker and closes
 * itself when the work ends. The caller picks the operation by calling one SetMode method before
 * showing the form. The Shown event then starts the worker, which branches on the mode, reports
 * percentages to the progress bar and gathers per-item errors. The constructor opens a Data
 * object, begins a transaction and asks the service to hold off work; the FormClosed handler
 * reverses these steps and shows any gathered warnings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Threading;
using HistoryExplorer.Client.Logic;
using System.IO;
using HistoryExplorer.DataHandler;

namespace HistoryExplorer.Client.Forms
{
	public class DlgPleaseWait : Form
	{
		/// <summary>
		/// Selects which branch of backgroundWorker1_DoWork runs; set only by the SetMode methods.
		/// </summary>
		enum Modes { AddFolder, ExcludeFolder, AddFilter, RemoveFilter, UpdateDB, UpdateIncludedFiles, DeletingVersions};
		
		private String folder;
		private String fileExtension;
		private String group;
		private bool includeSubFolders;
		private Modes mode;
		/// <summary>
		/// Filled by FillFolders with the root folder first, followed by its subfolders when
		/// includeSubFolders is set.
		/// </summary>
		private StringCollection folders = new StringCollection();
		/// <summary>
		/// Set on the UI thread by the Abort button and read between steps on the worker thread;
		/// the delete-versions and filter branches never check it.
		/// </summary>
		private bool bAbort;
		/// <summary>
		/// Gathers warnings from the worker; it is shown only when the dialog closes and the text
		/// is not empty.
		/// </summary>
		private String errorMsg = "";
		private List<FileEventInfo> fileVersions;
		private Data data;
		private BackgroundWorker backgroundWorker1;
		private IContainer components;
		private Panel panelBottom;
		private Button btnAbort;
		private ProgressBar progressBar1;
		private Label label1;
		
		public DlgPleaseWait()
		{
        // Stays true for the dialog's whole life and is cleared again in DlgPleaseWaitFormClosed.
        Utils.mainForm.intenceWorkIsBeingDone = true;
        InitializeComponent();
        data = new Data(false);
        // The transaction stays open until EndTransaction in DlgPleaseWaitFormClosed, so all work
        // done by the dialog runs inside it.
        data.BeginTransaction(5);
        data.ServicePreventWork(true);
        }
		

	    
	    public void SetModeUpdateDB()
	    {
	    	mode = Modes.UpdateDB;
	    	progressBar1.Visible = true;
	    	label1.Text = "History Explorers information is being updated.\n\nPlease wait.";
	    }
	    
		public void SetModeDeletingVersions(List<FileEventInfo> fileVersions)
	    {
	    	mode = Modes.DeletingVersions;
	    	this.fileVersions = fileVersions;
	    	progressBar1.Visible = true;
	    	label1.Text = "Old versions of your files are being deleted.\n\nPlease wait.";
	    }
	    
	    public void SetModeUpdateIncludedFiles()
	    {
	    	mode = Modes.UpdateIncludedFiles;
	    	progressBar1.Visible = true;
	    	label1.Text = "History Explorers information is being updated.\n\nPlease wait.";
	    }
	    
		public void SetModeAddingFolder(String folder_, Boolean includeSubFolders_ )
		{
	    	mode = Modes.AddFolder;
	    	progressBar1.Visible = true;
	    	label1.Text = "Information is beeing added to History Explorer.\n\nPlease wait.";

	    	folder = folder_;
	    	includeSubFolders = includeSubFolders_;
	    	FillFolders();
		}
		
		public void SetModeExcludingFolder(String folder_, Boolean includeSubFolders_ )
		{
	    	mode = Modes.ExcludeFolder;
	    	progressBar1.Visible = true;
	    	label1.Text = "Information is beeing removed from History Explorer.\n\nPlease wait.";

	    	folder = folder_;
	    	includeSubFolders = includeSubFolders_;
	    	FillFolders();
		}
		
		public void SetModeAddingFilter(String fileExtension_, String group_ )
		{
	    	mode = Modes.AddFilter;
	    	progressBar1.Visible = false;
	    	fileExtension = fileExtension_;
	    	group = group_;
	    	label1.Text = "Information is beeing added to History Explorer.\n\nPlease wait.";
		}

		public void SetModeRemovingFilter(String fileExtension_ )
		{
	    	mode = Modes.RemoveFilter;
	    	progressBar1.Visible = false;
	    	fileExtension = fileExtension_;
	    	label1.Text = "Information is beeing removed from History Explorer.\n\nPlease wait.";
		}

		/// <summary>
		/// If listing the subfolders throws, the error is shown and the list keeps only the root.
		/// The bottom panel holds both the progress bar and the Abort button. It appears only for
		/// more than two folders, so a root with one subfolder (count 2) shows neither.
		/// </summary>
		private void FillFolders()
		{
			folders.Clear();
			folders.Add(folder);
			if (includeSubFolders)
			{
				try 
				{
					folders.AddRange(Utils.GetDirectories(folder, true).ToArray());
				}
				catch	(Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
			}		
			
			if (folders.Count > 2)
			{
				panelBottom.Visible = true;
			}
			else
			{
				panelBottom.Visible = false;
			}
		}
		
		/// <summary>
		/// The worker is created here, not in the constructor, so the dialog is already on screen
		/// before the work starts.
		/// </summary>
		void DlgPleaseWaitShown(object sender, EventArgs e)
		{
			   	backgroundWorker1  = new System.ComponentModel.BackgroundWorker();
				backgroundWorker1.WorkerReportsProgress = true; 
				
				backgroundWorker1.DoWork += new DoWorkEventHandler (backgroundWorker1_DoWork);
				backgroundWorker1.ProgressChanged += new ProgressChangedEventHandler (backgroundWorker1_ProgressChanged);
				backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler (backgroundWorker1_RunWorkerCompleted);
				backgroundWorker1.RunWorkerAsync ();
				this.Refresh();
		}
			

		void backgroundWorker1_DoWork(object sender, DoWorkEventArgs ev)
    	{	
    		BackgroundWorker worker = sender as BackgroundWorker;
	    	try 
	    	{    
		    	if (mode == Modes.AddFolder)
		    	{
		    		foreach (String actFolder in folders)
		    		{
		    			try
		    			{
			    			DirectoryInfo dirInfo = new DirectoryInfo(actFolder);
							// A folder whose attributes the user settings exclude is skipped. Once
							// bAbort is set, every remaining folder is skipped through continue
							// instead of leaving the loop.
							if (	(!UserSettings.IncludeEncryptedFolders && (dirInfo.Attributes & FileAttributes.Encrypted) == FileAttributes.Encrypted) ||	
									(!UserSettings.IncludeHiddenFolders && (dirInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) ||
									(!UserSettings.IncludeSystemFolders && (dirInfo.Attributes & FileAttributes.System) == FileAttributes.System) || 
									(!UserSettings.IncludeTemporaryFolders && (dirInfo.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary) ||
									bAbort)
									continue;

							data.AddNewFolder(actFolder, includeSubFolders, true);
		    				// Progress comes from the folder's position in the list; with 4
		    				// folders, the one at index 2 reports 200/4 = 50.
		    				int actStatus = 100 * folders.IndexOf(actFolder);
		    				worker.ReportProgress(actStatus/folders.Count);
			   				Thread.Sleep(10);
							Application.DoEvents();
		    			}	
		    			catch (Exception initEx)
		    			{
		    				// Each failure adds one line, and the loop goes on with the next
		    				// folder.
		    				errorMsg = errorMsg + initEx.Message + "\n";
		    			}
		    		}
		    	}
		    	else if (mode == Modes.DeletingVersions)
		    	{
		    		Int32 i = 0;
		    		foreach (FileEventInfo actFileVersion in fileVersions)
		    		{
		    			try
		    			{
		    				data.DeleteFileEvent(actFileVersion);
		    				// i also counts versions whose delete failed, so the bar still
		    				// advances; with 3 versions, the second (i = 1) reports 100/3 = 33.
		    				int actStatus = 100 * i;
			    			worker.ReportProgress(actStatus/fileVersions.Count);
			   				Application.DoEvents();
		    			}
		    			catch	(Exception ex)
		    			{
		    				errorMsg = errorMsg + ex.Message + "\n";
		    			}
		    			i++;
		    			
		    		}
		    	}
		    	
		    	else if (mode == Modes.ExcludeFolder)
		    	{
		    		foreach (String actFolder in folders)
		    		{
		    			try
		    			{
		    				// Unlike AddFolder, an abort here leaves the loop at once.
		    				if (bAbort) break;
		    				data.DeleteFolderPermenently(actFolder, false);
		    				int actStatus = 100 * folders.IndexOf(actFolder);
			    			worker.ReportProgress(actStatus/folders.Count);
			   				Thread.Sleep(10);
							Application.DoEvents();
		    			}
		    			catch
		    			{
		    				// The message is replaced, not appended, so any number of failures
		    				// yields this one line.
		    				errorMsg = "Not all the information could be added. Please try again.";
		    			}
		    		}
		    	}
		    	
		    	else if (mode == Modes.AddFilter)
		    	{
		    		// The filter modes report no progress until the final 100 and cannot be
		    		// aborted part way.
		    		data.AddFilter(fileExtension, group);
		    		data.AddFilteredFiles(fileExtension);
		    	}
		    	else if (mode == Modes.RemoveFilter)
		    	{
		    		data.RemoveFilter(fileExtension);
		    		data.DeleteUnFilteredFiles(fileExtension);
		    	}
		    	else if (mode == Modes.UpdateDB)
		    	{	
		    		try
		    		{
		    			// Fixed milestones go between the steps; after an abort, each later step
		    			// is skipped but the percentages are still reported.
		    			worker.ReportProgress(5);
		    			if (!bAbort) data.CheckForDeletedFoldersInAllFolders();
		    			worker.ReportProgress(15);
		    			if (!bAbort) data.AddNewFoldersToAllFolders();
		    			worker.ReportProgress(30);
		    			if (!bAbort) data.CheckForDeletedFilesInAllFolders();
		    			worker.ReportProgress(55);
		    			if (!bAbort) data.AddNewFilesToAllFolders();
		    			worker.ReportProgress(75);
		    			if (!bAbort) data.UpdateFilesInAllFolders();
		    			worker.ReportProgress(85);
		    			if (!bAbort) data.CheckForDeletedFilesFromIncludes();
		    			worker.ReportProgress(90);
		    			if (!bAbort) data.AddNewFilesFromIncludes(true);
		    			worker.ReportProgress(94);
		    			if (!bAbort) data.UpdateFilesFromIncludes(true);
		    			worker.ReportProgress(96);
		    		}
		    		catch	(Exception scanEx) 
		    		{
						// The error is logged and rethrown to the outer catch, which shows it to
						// the user.
						Utils.Log("UpdateDatabase", scanEx.Message);
                		throw;
					}
		    	}
		    	else if (mode == Modes.UpdateIncludedFiles)
		    	{	
		    		try
		    		{
		    			worker.ReportProgress(35);
		    			if (!bAbort) data.CheckForDeletedFilesInAllFolders();
		    			worker.ReportProgress(70);
		    			if (!bAbort) data.AddNewFilesToAllFolders();
		    			worker.ReportProgress(95);
		    		}
		    		catch	(Exception scanEx) 
		    		{
						Utils.Log("UpdateIncludedFiles", scanEx.Message);
                		throw;
					}
		    	}
	    	}
	    	catch(Exception ex)
	    	{
	    		// Any error that escapes a mode ends up here, so the worker still reports 100 and
	    		// completes normally.
	    		MessageBox.Show(ex.Message);
	    	}
	    	
	    	worker.ReportProgress(100);
	    	ev.Result = 1;
    	}
		
		/// <summary>
		/// Closing the form triggers DlgPleaseWaitFormClosed, which releases the transaction and
		/// the Data object.
		/// </summary>
		void backgroundWorker1_RunWorkerCompleted (object sender, RunWorkerCompletedEventArgs e)
		{
			Close();
		}
		
		void backgroundWorker1_ProgressChanged (object sender, ProgressChangedEventArgs e)
		{
			// Runs on the UI thread, so the progress bar can be set here directly.
			progressBar1.Value = e.ProgressPercentage;
			this.Refresh();
		}

		void BtnAbortClick(object sender, EventArgs e)
		{
			bAbort = true;
		}
		
		void DlgPleaseWaitFormClosed(object sender, FormClosedEventArgs e)
		{
			// Warnings are shown before the busy flag is cleared and before the data cleanup.
			if (errorMsg != "")
			{
				MessageBox.Show(Utils.mainForm, errorMsg, "Warnings");
			}
			Utils.mainForm.intenceWorkIsBeingDone = false;
			// The finally block disposes the Data object even if restarting the service work or
			// ending the transaction throws.
			try
			{
				data.ServicePreventWork(false);
				data.EndTransaction();
			}
			finally
			{
				data.Dispose ();
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// The label fills the area above the bottom panel, which is docked to the bottom and holds
		/// the progress bar and the Abort button. Shown starts the work and FormClosed runs the
		/// cleanup.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelBottom = new Panel();
			this.btnAbort = new Button();
			this.progressBar1 = new ProgressBar();
			this.label1 = new Label();
			this.panelBottom.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelBottom
			// 
			this.panelBottom.Controls.Add(this.btnAbort);
			this.panelBottom.Controls.Add(this.progressBar1);
			this.panelBottom.Dock = DockStyle.Bottom;
			this.panelBottom.Location = new Point(0, 66);
			this.panelBottom.Name = "panelBottom";
			this.panelBottom.Size = new Size(270, 52);
			this.panelBottom.TabIndex = 3;
			// 
			// btnAbort
			// 
			this.btnAbort.Location = new Point(98, 21);
			this.btnAbort.Name = "btnAbort";
			this.btnAbort.Size = new Size(75, 23);
			this.btnAbort.TabIndex = 2;
			this.btnAbort.Text = "Abort";
			this.btnAbort.UseVisualStyleBackColor = true;
			this.btnAbort.Click += new EventHandler(this.BtnAbortClick);
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.progressBar1.Location = new Point(12, 0);
			this.progressBar1.MarqueeAnimationSpeed = 300;
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new Size(245, 15);
			this.progressBar1.Step = 1;
			this.progressBar1.Style = ProgressBarStyle.Continuous;
			this.progressBar1.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.Dock = DockStyle.Fill;
			this.label1.Location = new Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new Size(270, 66);
			this.label1.TabIndex = 4;
			this.label1.Text = "Information is beeing added to History Explorer.\r\n\r\nPlease wait.";
			this.label1.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// DlgPleaseWait
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(270, 118);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.panelBottom);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DlgPleaseWait";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Please Wait...";
			this.Shown += new EventHandler(this.DlgPleaseWaitShown);
			this.FormClosed += new FormClosedEventHandler(this.DlgPleaseWaitFormClosed);
			this.panelBottom.ResumeLayout(false);
			this.ResumeLayout(false);
		}
}
}
