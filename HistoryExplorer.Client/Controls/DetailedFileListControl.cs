/*
 * Lists every recorded state of one file as rows in a details list, and keeps that list's
 * selection in step with the main form's selected or marked file events. UpdateSelectedFiles
 * refills the rows through FillListView, Clear and AddFileState for the file of the last such
 * event, then reselects the rows whose version matches. The fileStates list runs parallel to the
 * rows, so each handler finds the FileState behind a row by its item.Index. The dontUpdateSelected
 * flag breaks the loop between this control's selection changes and the main form's updates.
 */
#region Using Directives

using HistoryExplorer.Client.Logic;
using HistoryExplorer.Client.Model;
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace HistoryExplorer.Client.Controls
{
	public class DetailedFileListControl : UserControl
	{
		/// <summary>
		/// Entry i backs list row i, because AddFileState appends to both together and Clear
		/// empties both.
		/// </summary>
		private List<FileState> fileStates = new List<FileState>();
		private FileWrapper fileWrapper;
		private ListViewNF listView1;
		/// <summary>
		/// While true, Clear, AddFileState, the selection handler and UpdateSelectedFiles return at
		/// once, so updates pushed back and forth with the main form stop after one round.
		/// </summary>
		private bool dontUpdateSelected = false;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader7;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private ColumnHeader columnHeader6;
		private ColumnHeader columnHeader5;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ToolStripMenuItem scrollToEndOfThisVersionToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem scrollToEndOfThisVersionToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showFile2ToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showFileToolStripMenuItem;
		private System.Windows.Forms.ContextMenuStrip contextMenu;
		private ToolStripMenuItem editCommentToolStripMenuItem;
		private ToolStripMenuItem deleteThisVersionToolStripMenuItem;
		private ToolStripMenuItem compareFilesToolStripMenuItem;

		public DetailedFileListControl()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();

			// The list view is built here after InitializeComponent because it reuses the column
			// headers and context menu that method creates.
			this.listView1 = new ListViewNF();
      // This order fixes the SubItems indexes (0 name, 1 event, 2 version, 3 date, 4 size, 5
      // comment), and the selection matching reads index 2.
      listView1.Columns.AddRange(new ColumnHeader[] {
            this.columnHeader5,
            this.columnHeader6,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader7});
			this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView1.FullRowSelect = true;
			this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
			this.listView1.HideSelection = true;
			this.listView1.Location = new System.Drawing.Point(0, 0);
			this.listView1.MultiSelect = true;
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(1000, 155);
			this.listView1.TabIndex = 2;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.ContextMenuStrip = this.contextMenu;
			this.listView1.SelectedIndexChanged += new System.EventHandler(this.ListView1SelectedIndexChanged);
			this.listView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ListView1KeyDown);
			this.listView1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.ListView1MouseDoubleClick);

			this.columnHeader5.Text = "File name";
			this.columnHeader5.Width = 167;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Event";
			this.columnHeader6.Width = 108;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Version";
			this.columnHeader2.Width = 81;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Date";
			this.columnHeader3.Width = 154;

			this.columnHeader4.Text = "File Size";
			this.columnHeader4.Width = 115;
			// 
			// columnHeader7
			// 
			this.columnHeader7.Text = "Comment";
			this.columnHeader7.Width = 400;



			this.Controls.Add(this.listView1);
		}
		/// <summary>
		/// Rebuilds the rows from the main form's selected events, or from its marked events when
		/// none are selected, and then reselects the matching rows; with neither, it empties the
		/// list.
		/// </summary>
		public void UpdateSelectedFiles()
		{
			try
			{
				if (dontUpdateSelected) return;

				// Raised first so that deselecting rows does not push an empty selection back to
				// the main form.
				this.dontUpdateSelected = true;
				if (listView1 != null && listView1.Items != null)
				{
					foreach (ListViewItem item in listView1.Items) item.Selected = false;
				}

				if (Utils.mainForm.selectedFileEvents != null && Utils.mainForm.selectedFileEvents.Count > 0)
				{
					// Lowered around FillListView because Clear and AddFileState do nothing while
					// the flag is set, then raised again so that selecting rows does not fire
					// back.
					this.dontUpdateSelected = false;
					// The last event in the list decides which file's history is shown.
					this.FillListView(Utils.mainForm.selectedFileEvents[Utils.mainForm.selectedFileEvents.Count - 1].mFileWrapper);
					this.dontUpdateSelected = true;
					foreach (FileState fileState in Utils.mainForm.selectedFileEvents)
					{
						foreach (ListViewItem item in listView1.Items)
						{
							// Matches on the Version column (SubItems[2]) and the listed file's name,
							// so the column order set in the constructor must not change.
							if (item.SubItems[2].Text == fileState.mVersion.ToString() && fileStates[item.Index].mFileWrapper.DisplayName() == fileState.mFileWrapper.DisplayName()) item.Selected = true;
						}
					}
				}
				else
				{
					if (Utils.mainForm.markedFileEvents != null && Utils.mainForm.markedFileEvents.Count > 0)
					{
						this.dontUpdateSelected = false;
						this.FillListView(Utils.mainForm.markedFileEvents[Utils.mainForm.markedFileEvents.Count - 1].mFileWrapper);
						this.dontUpdateSelected = true;
						foreach (FileState fileState in Utils.mainForm.markedFileEvents)
						{
							foreach (ListViewItem item in listView1.Items)
							{
								// Marked events match on version only, not on file name.
								if (item.SubItems[2].Text == fileState.mVersion.ToString()) item.Selected = true;
							}
						}
					}
					else
					{
						listView1.Items.Clear();
					}
				}
				// Repaints only the first row.
				if (this.listView1.Items.Count > 0) this.listView1.RedrawItems(0, 0, false);
				this.dontUpdateSelected = false;
				// Scrolls the first selected row into view once the flag is lowered.
				if (listView1.SelectedItems.Count > 0) this.listView1.SelectedItems[0].EnsureVisible();
			}
			catch (Exception ex)
			{
				// The flag is reset here too; otherwise an exception would leave the control
				// ignoring all later updates.
				Utils.Log("UpdateSelectedFiles", ex.Message);
				this.dontUpdateSelected = false;
			}
		}
		/// <summary>
		/// Delete removes the selected versions, and every other key is passed on to the main form.
		/// </summary>
		[EditorBrowsable]
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Delete)
				this.deleteSelectedFileVersions();
			else
				Utils.mainForm.KeyPressed(e.KeyCode);
		}
		/// <summary>
		/// Loads every state of a file into the list, adding them through the instance held in
		/// Utils.detailedFileListControl; for a folder the list is left empty.
		/// </summary>
		private void FillListView(FileWrapper file)
		{
			Clear();
			this.fileWrapper = file;
			if (!file.IsFolder())
			{
				foreach (FileState fileState in file.GetStates())
				{
					Utils.detailedFileListControl.AddFileState(fileState);
				}
			}
		}
		public void Clear()
		{
			// While the flag is set, nothing is cleared.
			if (dontUpdateSelected) return;
			listView1.Items.Clear();

			fileStates.Clear();
		}
		public void AddFileState(FileState fileState)
		{
			if (dontUpdateSelected)
				return;

			fileStates.Add(fileState);
			ListViewItem item;
			// The name column shows the wrapper's display name when there is no event info, and
			// otherwise the event info's oldFileName.
			if (fileState.mFileEventInfo == null)
				item = listView1.Items.Add(fileState.mFileWrapper.DisplayName());
			else
				item = listView1.Items.Add(fileState.mFileEventInfo.oldFileName);
			item.SubItems.Add(fileState.mEventType.ToString());
			item.SubItems.Add(fileState.mVersion.ToString());
			item.SubItems.Add(fileState.mStartDate.ToString());
			item.SubItems.Add(fileState.mFileSize);
			item.SubItems.Add(fileState.mComment);
		}
		/// <summary>
		/// Rebuilds the main form's selected events from the selected rows, then raises the flag
		/// while the main form updates, so its call back into UpdateSelectedFiles returns at once.
		/// </summary>
		private void ListView1SelectedIndexChanged(object sender, EventArgs e)
		{
			if (dontUpdateSelected)
				return;
			Utils.mainForm.selectedFileEvents.Clear();

			foreach (ListViewItem item in listView1.SelectedItems)
			{
				Utils.mainForm.AddSelectedFileState(fileStates[item.Index]);
			}
			dontUpdateSelected = true;
			Utils.mainForm.UpdateSelectedFiles();
			dontUpdateSelected = false;
		}
		private void OnScrollBackwardMenuClick(object sender, EventArgs e)
		{
			// Takes the first selected row; the menu cannot open without one, because
			// ContextMenuOpening cancels it.
			FileState fileState = fileStates[listView1.SelectedItems[0].Index];
			Utils.timeLineControl.SetViewDate(fileState.mStartDate);
		}
		private void OnScrollForwardMenuClick(object sender, EventArgs e)
		{
			FileState fileState = fileStates[listView1.SelectedItems[0].Index];
			// For a version with no end date, EndDate gives the current time, so the view jumps to
			// now.
			Utils.timeLineControl.SetViewDate(fileState.EndDate());
		}
		private void OnShowFileMenuClick(object sender, EventArgs e)
		{
			try
			{
				// Any failure in opening the version is shown to the user in a message box.
				FileState fileState = fileStates[listView1.SelectedItems[0].Index];
				File.ShowHistoryFile(fileState.mFileWrapper, fileState);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		private void ListView1KeyDown(object sender, KeyEventArgs e)
		{
			// The list has the focus, so its keys go through this control's OnKeyDown
			this.OnKeyDown(e);
		}
		private void ListView1MouseDoubleClick(object sender, MouseEventArgs e)
		{
			Utils.fileList.OpenSelected();
		}
		protected void OnSaveAsMenuClick(object sender, EventArgs e)
		{
			// Only the first selected version is saved, even when several rows are selected.
			Utils.timeLineControl.SaveFileVersionAs(fileStates[listView1.SelectedItems[0].Index]);
		}
		protected void OnRewindMenuClick(object sender, EventArgs e)
		{
			Utils.timeLineControl.RewindSelectedFiles();
		}
		protected void OnCopyMenuClick(object sender, EventArgs e)
		{
			File.CopySelectedFileVersionsToClipBoard();
		}
		/// <summary>
		/// Item indexes follow the AddRange order in InitializeComponent: 0 show, 1 replace, 2 save
		/// as, 3 comment, 4 copy, 5 delete, 6 compare, 7 and 8 scroll; this method never changes
		/// items 7 and 8.
		/// </summary>
		private void ContextMenuOpening(object sender, CancelEventArgs e)
		{
			if (listView1.SelectedItems.Count == 0)
			{
				e.Cancel = true;
				return;
			}
			FileState fileState = fileStates[listView1.SelectedItems[0].Index];
			contextMenu.Items[0].Visible = true;
			contextMenu.Items[1].Visible = true;
			contextMenu.Items[2].Visible = true;
			contextMenu.Items[3].Visible = true;
			contextMenu.Items[4].Visible = true;
			// Visibility is reset for items 0 to 4 each time the menu opens, and then hidden again
			// only when the row has no state.
			if (fileState is null)
			{
				contextMenu.Items[0].Visible = false;
				contextMenu.Items[1].Visible = false;
				contextMenu.Items[2].Visible = false;
				contextMenu.Items[3].Visible = false;
				contextMenu.Items[4].Visible = false;
			}
			else if (fileState.mFileEventInfo is null || !fileState.mFileEventInfo.inDB)
			{
				// A version whose event info is missing or not in the database gets every action
				// from show to delete disabled.
				contextMenu.Items[0].Enabled = false;
				contextMenu.Items[1].Enabled = false;
				contextMenu.Items[2].Enabled = false;
				contextMenu.Items[3].Enabled = false;
				contextMenu.Items[4].Enabled = false;
				contextMenu.Items[5].Enabled = false;
			}
			else
			{
				contextMenu.Items[0].Enabled = true;
				// Replace and delete need a closed version, one with an end date; the current
				// version cannot be replaced from or deleted.
				contextMenu.Items[1].Enabled = fileState.mHasEndDate;
				contextMenu.Items[2].Enabled = true;
				contextMenu.Items[3].Enabled = true;
				contextMenu.Items[4].Enabled = true;
				contextMenu.Items[5].Enabled = fileState.mHasEndDate;

			}

			Database.GetSetting("CompareTool");

			// With several rows selected, single-version actions are disabled and compare is
			// enabled.
			if (listView1.SelectedItems.Count > 1)
			{
				contextMenu.Items[0].Enabled = false;
				contextMenu.Items[1].Enabled = false;
				contextMenu.Items[2].Enabled = false;
				contextMenu.Items[6].Enabled = true;
			}
		}
		private void editCommentToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Utils.timeLineControl.OnCommentMenuClick(sender, e);
		}

		private void deleteThisVersionToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.deleteSelectedFileVersions();
		}
		/// <summary>
		/// Deletes the main form's selected events rather than reading the list rows, skipping any
		/// version without an end date, then selects the row after the first selected one and
		/// refreshes the main form.
		/// </summary>
		private void deleteSelectedFileVersions()
		{
			try
			{
				if (listView1.SelectedItems.Count == 0)
					return;

				// Computed before deleting; for example, a first selection at row 2 gives 3, which
				// is selected only if the list still has more than 3 rows.
				int index = listView1.SelectedItems[0].Index + 1;
				foreach (FileState fileState in Utils.mainForm.selectedFileEvents)
				{
					if (!fileState.mHasEndDate)
						continue;

					File.DeleteFileVersion(fileState);
				}
				if (listView1.Items.Count > index)
				{
					listView1.Items[index].Selected = true;
				}
				Utils.mainForm.RefreshData();
			}
			catch
			{
				// Any failure during deletion or refresh gives only this generic message, with no
				// details.
				MessageBox.Show("Please try again.");
			}
		}

		private void compareFilesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Utils.CompareFiles();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DetailedFileListControl));
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.showFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showFile2ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.editCommentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteThisVersionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.scrollToEndOfThisVersionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.scrollToEndOfThisVersionToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.compareFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "File name";
			this.columnHeader5.Width = 167;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Event";
			this.columnHeader6.Width = 108;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Version";
			this.columnHeader2.Width = 81;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Date";
			this.columnHeader3.Width = 154;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "File Size";
			this.columnHeader4.Width = 115;
			// 
			// columnHeader7
			// 
			this.columnHeader7.Text = "Comment";
			this.columnHeader7.Width = 400;
			// 
			// contextMenu
			// 
			this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showFileToolStripMenuItem,
            this.showFile2ToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.editCommentToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.deleteThisVersionToolStripMenuItem,
            this.compareFilesToolStripMenuItem,
            this.scrollToEndOfThisVersionToolStripMenuItem,
            this.scrollToEndOfThisVersionToolStripMenuItem1});
			this.contextMenu.Name = "contextMenu";
			this.contextMenu.Size = new System.Drawing.Size(244, 224);
			this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenuOpening);
			// 
			// showFileToolStripMenuItem
			// 
			this.showFileToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("showFileToolStripMenuItem.Image")));
			this.showFileToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.White;
			this.showFileToolStripMenuItem.Name = "showFileToolStripMenuItem";
			this.showFileToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
			this.showFileToolStripMenuItem.Text = "Show file";
			this.showFileToolStripMenuItem.Click += new System.EventHandler(this.OnShowFileMenuClick);
			// 
			// showFile2ToolStripMenuItem
			// 
			this.showFile2ToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("showFile2ToolStripMenuItem.Image")));
			this.showFile2ToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.White;
			this.showFile2ToolStripMenuItem.Name = "showFile2ToolStripMenuItem";
			this.showFile2ToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
			this.showFile2ToolStripMenuItem.Text = "Replace file with this version";
			this.showFile2ToolStripMenuItem.Click += new System.EventHandler(this.OnRewindMenuClick);
			// 
			// saveAsToolStripMenuItem
			// 
			this.saveAsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("saveAsToolStripMenuItem.Image")));
			this.saveAsToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.White;
			this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
			this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
			this.saveAsToolStripMenuItem.Text = "Save As...";
			this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.OnSaveAsMenuClick);
			// 
			// editCommentToolStripMenuItem
			// 
			this.editCommentToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("editCommentToolStripMenuItem.Image")));
			this.editCommentToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.White;
			this.editCommentToolStripMenuItem.Name = "editCommentToolStripMenuItem";
			this.editCommentToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
			this.editCommentToolStripMenuItem.Text = "Edit Comment";
			this.editCommentToolStripMenuItem.Click += new System.EventHandler(this.editCommentToolStripMenuItem_Click);
			// 
			// copyToolStripMenuItem
			// 
			this.copyToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("copyToolStripMenuItem.Image")));
			this.copyToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.White;
			this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			this.copyToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
			this.copyToolStripMenuItem.Text = "Copy";
			this.copyToolStripMenuItem.Click += new System.EventHandler(this.OnCopyMenuClick);
			// 
			// deleteThisVersionToolStripMenuItem
			// 
			this.deleteThisVersionToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("deleteThisVersionToolStripMenuItem.Image")));
			this.deleteThisVersionToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.White;
			this.deleteThisVersionToolStripMenuItem.Name = "deleteThisVersionToolStripMenuItem";
			this.deleteThisVersionToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
			this.deleteThisVersionToolStripMenuItem.Text = "Delete this version";
			this.deleteThisVersionToolStripMenuItem.Click += new System.EventHandler(this.deleteThisVersionToolStripMenuItem_Click);
			// 
			// scrollToEndOfThisVersionToolStripMenuItem
			// 
			this.scrollToEndOfThisVersionToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("scrollToEndOfThisVersionToolStripMenuItem.Image")));
			this.scrollToEndOfThisVersionToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.White;
			this.scrollToEndOfThisVersionToolStripMenuItem.Name = "scrollToEndOfThisVersionToolStripMenuItem";
			this.scrollToEndOfThisVersionToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
			this.scrollToEndOfThisVersionToolStripMenuItem.Text = "Scroll to beginning of this version";
			this.scrollToEndOfThisVersionToolStripMenuItem.Click += new System.EventHandler(this.OnScrollBackwardMenuClick);
			// 
			// scrollToEndOfThisVersionToolStripMenuItem1
			// 
			this.scrollToEndOfThisVersionToolStripMenuItem1.Image = ((System.Drawing.Image)(resources.GetObject("scrollToEndOfThisVersionToolStripMenuItem1.Image")));
			this.scrollToEndOfThisVersionToolStripMenuItem1.ImageTransparentColor = System.Drawing.Color.White;
			this.scrollToEndOfThisVersionToolStripMenuItem1.Name = "scrollToEndOfThisVersionToolStripMenuItem1";
			this.scrollToEndOfThisVersionToolStripMenuItem1.Size = new System.Drawing.Size(243, 22);
			this.scrollToEndOfThisVersionToolStripMenuItem1.Text = "Scroll to end of this version";
			this.scrollToEndOfThisVersionToolStripMenuItem1.Click += new System.EventHandler(this.OnScrollForwardMenuClick);
			// 
			// compareFilesToolStripMenuItem
			// 
			this.compareFilesToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("compareFilesToolStripMenuItem.Image")));
			this.compareFilesToolStripMenuItem.Name = "compareFilesToolStripMenuItem";
			this.compareFilesToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
			this.compareFilesToolStripMenuItem.Text = "Compare files";
			this.compareFilesToolStripMenuItem.Click += new System.EventHandler(this.compareFilesToolStripMenuItem_Click);
			// 
			// DetailedFileListControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Name = "DetailedFileListControl";
			this.Size = new System.Drawing.Size(1000, 155);
			this.contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion






	}
}
