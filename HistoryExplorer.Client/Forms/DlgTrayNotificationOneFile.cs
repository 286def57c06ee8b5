/*
 * Shows a topmost popup in the bottom-right corner of the primary screen's working area that
 * reports recently saved files. From it the user can open the first file's folder, comment on the
 * last saved version of every listed file, or delete those versions. A polling timer reloads the
 * list from the data layer; when the count changes, it rewrites the texts and restarts the
 * fade-out timer. The fileNamesLocked flag holds the list steady while the comment dialog or the
 * delete loop walks it. Hovering cancels the fade, and leaving restarts it at one second.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

using HistoryExplorer.Client.Logic;

using HistoryExplorer.DataHandler;

namespace HistoryExplorer.Client.Forms
{
	public class DlgTrayNotificationOneFile : DlgFaderBase
	{
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.CheckBox checkBoxShowNotifiers;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelFileName;
		private System.Windows.Forms.Button buttonOpenFolder;
		private System.Windows.Forms.Button buttonComment;
		private System.Windows.Forms.Button buttonDelete;
		private System.Windows.Forms.Timer timerUpdateFileList;

		FileEventInfo fileEventInfo;
		string firstFileName = "";
		List<string> fileNames = new List<string>();
		/// <summary>
		/// True only while the comment or delete handlers iterate fileNames, so that UpdateFileList
		/// keeps the current list instead of replacing it.
		/// </summary>
		bool fileNamesLocked;

		public DlgTrayNotificationOneFile(List<string> fileNames):base(true)
		{
			this.fileNames = fileNames;
			// fileNames must hold at least one entry; an empty list throws here. firstFileName follows
			// the first file when UpdateFileList swaps the list.
			firstFileName = fileNames[0];

			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void Notification_Load(object sender, System.EventArgs e)
		{
			int height, width;

			width = Screen.PrimaryScreen.WorkingArea.Width;
			height = Screen.PrimaryScreen.WorkingArea.Height;

			// Aligning right and bottom edges to the working area puts the popup in the corner
			// without covering the taskbar.
			this.Left = width - this.Width;
			this.Top = height - this.Height;

			timerUpdateFileList.Start();

			UpdateTexts();

			timer1.Enabled=true;
		}

		private void UpdateTexts()
		{
			// With an empty list the previous first file is kept, and the multi-file branch shows
			// "0 files were saved".
			if (fileNames.Count > 0)
				firstFileName = fileNames[0];
			if (fileNames.Count == 1)
			{
				labelTitle.Text = "A file was saved by History Explorer:";

				fileEventInfo = HistoryExplorer.Client.Logic.File.GetLastFileEvent(firstFileName);

				labelFileName.Text = Path.GetFileName(firstFileName);
				// The buttons name the version after the last event, e.g. a last event of version
				// 4 labels them "version 5".
				string nextVersion = (fileEventInfo.version +1).ToString();

				buttonOpenFolder.Text = "Open Folder";
				buttonComment.Text = "Comment (on version " + nextVersion + ")";
				buttonDelete.Text = "Don't save (version " + nextVersion + ")";
			}
			else
			{
				labelTitle.Text = fileNames.Count.ToString() + " files were saved by History Explorer:";

				labelFileName.Text = "";

				buttonOpenFolder.Text = "Open Folder (for the first file)";
				buttonComment.Text = "Comment on all these files";
				buttonDelete.Text = "Don't save these files";
			}
		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			// Fires 3000 ms after load, or 1000 ms after the mouse leaves the form.
			FadeOut(true);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.labelTitle = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.checkBoxShowNotifiers = new System.Windows.Forms.CheckBox();
			this.labelFileName = new System.Windows.Forms.Label();
			this.buttonOpenFolder = new System.Windows.Forms.Button();
			this.buttonComment = new System.Windows.Forms.Button();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.timerUpdateFileList = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			this.labelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelTitle.Location = new System.Drawing.Point(9, 8);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(247, 16);
			this.labelTitle.TabIndex = 0;
			this.labelTitle.Text = "A file was saved by History Explorer:";
			// 
			// timer1
			// 
			this.timer1.Interval = 3000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// checkBoxShowNotifiers
			// 
			this.checkBoxShowNotifiers.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.checkBoxShowNotifiers.AutoSize = true;
			this.checkBoxShowNotifiers.Checked = true;
			this.checkBoxShowNotifiers.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxShowNotifiers.Location = new System.Drawing.Point(12, 137);
			this.checkBoxShowNotifiers.Name = "checkBoxShowNotifiers";
			this.checkBoxShowNotifiers.Size = new System.Drawing.Size(217, 17);
			this.checkBoxShowNotifiers.TabIndex = 3;
			this.checkBoxShowNotifiers.Text = "Show this message when files are saved";
			this.checkBoxShowNotifiers.UseVisualStyleBackColor = true;
			this.checkBoxShowNotifiers.CheckedChanged += new System.EventHandler(this.checkBoxShowNotifiers_CheckedChanged);
			// 
			// labelFileName
			// 
			this.labelFileName.Location = new System.Drawing.Point(9, 24);
			this.labelFileName.Name = "labelFileName";
			this.labelFileName.Size = new System.Drawing.Size(247, 32);
			this.labelFileName.TabIndex = 4;
			this.labelFileName.Text = "testFile.doc";
			// 
			// buttonOpenFolder
			// 
			this.buttonOpenFolder.Location = new System.Drawing.Point(39, 46);
			this.buttonOpenFolder.Name = "buttonOpenFolder";
			this.buttonOpenFolder.Size = new System.Drawing.Size(171, 23);
			this.buttonOpenFolder.TabIndex = 5;
			this.buttonOpenFolder.Text = "Open Folder (for the first file)";
			this.buttonOpenFolder.UseVisualStyleBackColor = true;
			this.buttonOpenFolder.Click += new System.EventHandler(this.buttonOpenFolder_Click);
			// 
			// buttonComment
			// 
			this.buttonComment.Location = new System.Drawing.Point(39, 75);
			this.buttonComment.Name = "buttonComment";
			this.buttonComment.Size = new System.Drawing.Size(171, 23);
			this.buttonComment.TabIndex = 6;
			this.buttonComment.Text = "Comment (On Version 254)";
			this.buttonComment.UseVisualStyleBackColor = true;
			this.buttonComment.Click += new System.EventHandler(this.buttonComment_Click);
			// 
			// buttonDelete
			// 
			this.buttonDelete.Location = new System.Drawing.Point(39, 104);
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Size = new System.Drawing.Size(171, 23);
			this.buttonDelete.TabIndex = 7;
			this.buttonDelete.Text = "Delete (Version 254)";
			this.buttonDelete.UseVisualStyleBackColor = true;
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
			// 
			// timerUpdateFileList
			// 
			this.timerUpdateFileList.Enabled = true;
			this.timerUpdateFileList.Tick += new System.EventHandler(this.timerUpdateFileList_Tick);
			// 
			// DlgTrayNotificationOneFile
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.LightSteelBlue;
			this.ClientSize = new System.Drawing.Size(248, 166);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.buttonComment);
			this.Controls.Add(this.buttonOpenFolder);
			this.Controls.Add(this.labelFileName);
			this.Controls.Add(this.checkBoxShowNotifiers);
			this.Controls.Add(this.labelTitle);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "DlgTrayNotificationOneFile";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Information from History Explorer";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.Notification_Load);
			this.MouseEnter += new System.EventHandler(this.Notification_MouseEnter);
			this.MouseLeave += new System.EventHandler(this.Notification_MouseLeave);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void Notification_MouseEnter(object sender, System.EventArgs e)
		{
			FadeIn();
			timer1.Enabled = false;
		}

		private void Notification_MouseLeave(object sender, System.EventArgs e)
		{
			// Moving onto a child control also raises MouseLeave; both values are in screen
			// coordinates, so a cursor still over the form keeps the fade cancelled.
			if (this.Bounds.Contains(Cursor.Position))
				return;
			
			timer1.Interval=1000;
			timer1.Enabled=true;
		}

		private void buttonOpenFolder_Click(object sender, System.EventArgs e)
		{
			try
			{
				FadeOut(true);

				Utils.mainForm.ShowMe();
				Utils.mainForm.SetCurrentPath(Path.GetDirectoryName(firstFileName), true);
				Utils.mainForm.RefreshData();
			}
			catch(Exception er)
			{
				Utils.Log("subSubMenuOpen_Click", er.Message);
			}
		}

		private void buttonComment_Click(object sender, System.EventArgs e)
		{
			try
			{
				FadeOut(false);

				using (DlgEditComment dlg = new DlgEditComment())
				{
					// The dialog starts from the first file's comment, but OK writes the edited
					// text to every listed file.
					dlg.comment = HistoryExplorer.Client.Logic.File.GetLastFileEvent(firstFileName).comment;
					// The list stays the one shown while the dialog is open
					fileNamesLocked = true;
					try
					{
						if (dlg.ShowDialog() == DialogResult.OK) // only OK writes the comment
						{
							foreach (string fileName in fileNames)
							{
								HistoryExplorer.Client.Logic.File.CommentLastFileEvent(fileName, dlg.comment);
							}
						}
					}
					finally
					{
						fileNamesLocked = false;
					}
				}
				// Refresh and close run whether the dialog returned OK or not.
				Utils.mainForm.RefreshData();

				Close();
			}
			catch(Exception er)
			{
				Utils.Log("subSubMenuDelete_Click", er.Message);
			}
		}

		private void buttonDelete_Click(object sender, System.EventArgs e)
		{
			try
			{
				FadeOut(false);

				fileNamesLocked = true;
				try
				{
					// A failure stops the loop at that file; earlier files are already deleted.
					foreach (string fileName in fileNames)
					{
						HistoryExplorer.Client.Logic.File.DeleteLastFileEvent(fileName);
					}
				}
				catch(Exception er)
				{
					// The versions deleted so far stay deleted, and the list shows them
					Utils.Log("subSubMenuDelete_Click", er.Message);
					MessageBox.Show("Not every version was deleted: " + er.Message);
				}
				finally
				{
					fileNamesLocked = false;
				}

				Utils.mainForm.RefreshData();

				Close();
			}
			catch(Exception er)
			{
				Utils.Log("subSubMenuDelete_Click", er.Message);
			}

		}


		private void timerUpdateFileList_Tick(object sender, System.EventArgs e)
		{
			UpdateFileList();
		}

		private void UpdateFileList()
		{
			// Stopped during the poll and restarted at its end, so the next poll is timed from
			// this one's finish.
			timerUpdateFileList.Stop();

			int oldCount = fileNames.Count;

			if (!fileNamesLocked)
			{
				// A copy: the service adds to the data layer's list while this one is shown
				fileNames = new List<string>(HistoryExplorer.Client.Logic.File.GetUnnotifiedRecentFiles());
			}

			// Only a count change refreshes the texts, e.g. one file becoming two switches to the
			// multi-file wording.
			if (oldCount!=fileNames.Count)
			{
				UpdateTexts();

				// Restarting gives newly added files the full interval on screen before the fade.
				timer1.Stop();
				timer1.Start();
			}

			timerUpdateFileList.Start();
		}

		private void checkBoxShowNotifiers_CheckedChanged(object sender, EventArgs e)
		{
			// The form only writes this setting; it does not read it to decide whether to show
			// itself.
			UserSettings.ShowNotificationsUpdatedFiles = this.checkBoxShowNotifiers.Checked;
		}
	}
}
