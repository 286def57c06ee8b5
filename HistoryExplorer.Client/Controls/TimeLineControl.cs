/*
 * Draws each listed file as a row of version blobs on a horizontal time line, with a date header
 * above and a context menu for acting on the selected versions. The visible window runs from
 * mMinShowDate to mMaxShowDate. UpdateVisibleSpan derives it from mZoomInfo and from either the
 * current time or mViewDate. getPositionForDate and getDateForPosition map linearly between that
 * window and pixel x across outerPanel's width. UpdateControl rebuilds innerPanel2 in a fixed
 * order: empty it, add blobs row by row, size it, reapply selection, add header sections, repaint.
 * Menu handlers work on Utils.mainForm.selectedFileEvents, and the constructor publishes the
 * instance as Utils.timeLineControl.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using HistoryExplorer.Client.Forms;
using HistoryExplorer.Client.Logic;
using HistoryExplorer.Client.Model;
using System.Drawing.Drawing2D;

namespace HistoryExplorer.Client.Controls
{
    /// <summary>
    /// Blobs and day, hour or month sections live in innerPanel2, which outerPanel holds. Their x
    /// values are in panel coordinates, so adding innerPanel2.Left converts them to header
    /// coordinates.
    /// </summary>
    public class TimeLineControl : UserControl
    {
        /// <summary>
        /// Left and right edges of the visible time window. Every date-to-pixel conversion scales
        /// between these two values, and UpdateVisibleSpan is the only method that assigns them.
        /// </summary>
        private DateTime mMinShowDate;
        private DateTime mMaxShowDate;
        /// <summary>
        /// Current zoom. Its timeSpan, timeSpanFraction and timeSpanHalf fix the window width, and
        /// its zoomLevel chooses the header builder.
        /// </summary>
        private ZoomInfo mZoomInfo;
        /// <summary>
        /// Null means nothing has been listed yet. In that case UpdateControl only clears the blobs
        /// and marks the panel dirty.
        /// </summary>
        private List<FileWrapper> mFiles = null;
        /// <summary>
        /// Row height. Row i starts at mStartY + i * mLineHeight, so with mStartY 40 and
        /// mLineHeight 20, row 3 starts at y 100.
        /// </summary>
        private int mLineHeight;
        private int mStartY;
        /// <summary>
        /// Bottom edge of the last row added by AddBlobs. UpdateControl uses it to decide how tall
        /// innerPanel2 must be.
        /// </summary>
        private int mRealHeight = 0;
        /// <summary>
        /// Time the window is placed around, but only while mViewDateHasBeenChanged is true.
        /// </summary>
        private DateTime mViewDate;
        /// <summary>
        /// While true, AfterResize skips the rebuild. BeginResize and EndResize set it, so a
        /// drag-resize rebuilds once at the end.
        /// </summary>
        public bool mResizing = false;
        private DoubleBufferedPanel innerPanel2 = null;
        List<TimeSpan> timeSpans;
        /// <summary>
        /// False keeps the window's right edge tied to DateTime.Now. Once any navigation,
        /// zoom-by-click or SetViewDate sets it, the window follows mViewDate instead.
        /// </summary>
        private bool mViewDateHasBeenChanged = false;
        /// <summary>
        /// True while the vertical marker line is drawn on Utils.doubleBufferedPanel.
        /// </summary>
        private bool lineIsVisible = false;
        /// <summary>
        /// Marks a line drawn only because the pointer is over a line-related menu item, so
        /// ShowLineMouseLeave removes it again.
        /// </summary>
        private bool lineOnlyVisibleForMenuItem = false;
        private IContainer components;
        private ImageList imageList16;
        private SaveFileDialog saveFileDialog1;
        private ContextMenuStrip timeLineMenu;
        private TimeLineHeader header;
        private Panel outerPanel;
        /// <summary>
        /// X of the last ShowMenu call, in this control's coordinates. It stays -1 until the menu
        /// has been opened.
        /// </summary>
        private int verticalLinePos = -1;

        /// <summary>
        /// Runs InitializeComponent first, because AddMenuItems needs timeLineMenu and imageList16
        /// to exist. The inner panel is created and added while both layouts are suspended.
        /// </summary>
        public TimeLineControl()
        {

            Utils.LogDebug("tlc3", "1");
            InitializeComponent();
            Utils.LogDebug("tlc3", "2");
            outerPanel.SuspendLayout();
            Utils.LogDebug("tlc3", "3");
            this.SuspendLayout();
            Utils.LogDebug("tlc3", "4");

            innerPanel2 = new DoubleBufferedPanel();
            Utils.LogDebug("tlc3", "5");
            innerPanel2.AutoSize = true;
            Utils.LogDebug("tlc3", "6");
            // The inner panel starts at y 62, below the 32-pixel header that InitializeComponent
            // docks at the top.
            innerPanel2.Location = new System.Drawing.Point(0, 62);
            Utils.LogDebug("tlc3", "7");
            innerPanel2.Name = "innerPanel";
            Utils.LogDebug("tlc3", "8");
            innerPanel2.Size = new System.Drawing.Size(333, 156);
            Utils.LogDebug("tlc3", "9");
            innerPanel2.TabIndex = 0;
            Utils.LogDebug("tlc3", "10");
            // The inner panel is as wide as the whole screen, not as wide as this control.
            innerPanel2.Width = System.Windows.Forms.Screen.FromControl(this).Bounds.Width;
            Utils.LogDebug("tlc3", "11");
            // Mouse movement over the panel feeds UpdateX, which shows the date under the pointer
            // in the main form.
            innerPanel2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TimeLineMouseMove);
            Utils.LogDebug("tlc3", "12");
            this.outerPanel.Controls.Add(innerPanel2);
            this.AddMenuItems();
            outerPanel.ResumeLayout(false);
            outerPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

            timeSpans = new List<TimeSpan>();
            timeSpans.Add(new TimeSpan(1, 0, 0, 0));
            timeSpans.Add(new TimeSpan(7, 0, 0, 0));
            timeSpans.Add(new TimeSpan(31, 0, 0, 0));
            timeSpans.Add(new TimeSpan(92, 0, 0, 0));
            timeSpans.Add(new TimeSpan(365, 0, 0, 0));
            timeSpans.Add(new TimeSpan(4 * 365, 0, 0, 0));
            timeSpans.Add(new TimeSpan(10 * 365, 0, 0, 0));

            // Publishes this instance globally. The scroll menu handlers reach SetViewDate through
            // Utils.timeLineControl.
            Utils.timeLineControl = this;
        }

        /// <summary>
        /// The order in which items are added fixes the indexes ShowMenu uses: 0 show, 1 rewind
        /// file, 2 rewind folder, 3 save as, 4 comment, 5 copy, 6 delete, 7 compare, 8 zoom, 9
        /// scroll back, 10 scroll forward, 11 select along line, 12 open folder copy. Inserting or
        /// reordering items shifts all of these. Images are picked by position in imageList16.
        /// </summary>
        private void AddMenuItems()
        {
            timeLineMenu.Items.Add(new ToolStripMenuItem("Show file", imageList16.Images[0], new EventHandler(OnShowFileMenuClick)));
            // Items[Count - 1] is the item added on the line above, so each tooltip lands on its
            // own entry.
            timeLineMenu.Items[timeLineMenu.Items.Count - 1].ToolTipText = "Show a copy of the file, as it looked at this precis point in time.";
            timeLineMenu.Items.Add(new ToolStripMenuItem("Rewind file to this version", imageList16.Images[1], new EventHandler(OnRewindMenuClick)));
            timeLineMenu.Items[timeLineMenu.Items.Count - 1].ToolTipText = "Copies this old version of the file and copies it to the real folder. Making it the current version.";
            // Both rewind entries share OnRewindMenuClick. RewindSelectedFiles chooses file or
            // folder handling for each selected state.
            timeLineMenu.Items.Add(new ToolStripMenuItem("Rewind folder to this version", imageList16.Images[1], new EventHandler(OnRewindMenuClick)));
            timeLineMenu.Items[timeLineMenu.Items.Count - 1].ToolTipText = "Rewinds all the files in this folder, recursivly. Making this the current version.";
            timeLineMenu.Items.Add(new ToolStripMenuItem("Save As...", imageList16.Images[2], new EventHandler(OnSaveAsMenuClick)));
            timeLineMenu.Items[timeLineMenu.Items.Count - 1].ToolTipText = "Save a copy of the file, as it looked at this precis point in time.";
            timeLineMenu.Items.Add(new ToolStripMenuItem("Edit Comment", imageList16.Images[9], new EventHandler(OnCommentMenuClick)));
            timeLineMenu.Items[timeLineMenu.Items.Count - 1].ToolTipText = "You can add a comment to this specific version of the file, to help you later on.";
            timeLineMenu.Items.Add(new ToolStripMenuItem("Copy", imageList16.Images[3], new EventHandler(OnCopyMenuClick)));
            timeLineMenu.Items[timeLineMenu.Items.Count - 1].ToolTipText = "Copy this version of the file, to the clipboard, so that you can Paste it wherever you want.";
            timeLineMenu.Items.Add(new ToolStripMenuItem("Delete this version", imageList16.Images[10], new EventHandler(OnDeleteVersionMenuClick)));
            timeLineMenu.Items[timeLineMenu.Items.Count - 1].ToolTipText = "Delete this version of the file from the database, to save space.";
            timeLineMenu.Items.Add(new ToolStripMenuItem("Compare versions", imageList16.Images[11], new EventHandler(OnCompareMenuClick)));
            timeLineMenu.Items[timeLineMenu.Items.Count - 1].ToolTipText = "Delete this version of the file from the database, to save space.";

            ToolStripMenuItem zoomMenu = new ToolStripMenuItem("Zoom", imageList16.Images[4]);
            timeLineMenu.Items.Add(zoomMenu);
            // Each zoom entry's text is ZoomInfo.ToString(). OnZoomMenuClick parses that text back
            // with GetZoomInfoFromString, and SetZoomMenuCheck compares against it, so the label
            // must round-trip.
            foreach (ZoomInfo zoomInfo in Utils.ZoomInfos())
            {
                zoomMenu.DropDownItems.Add(zoomInfo.ToString(), null, new EventHandler(OnZoomMenuClick));
            }
            
            timeLineMenu.Items.Add(new ToolStripMenuItem("Scroll to beginning of this version", imageList16.Images[5], new EventHandler(OnScrollBackwardMenuClick)));
            timeLineMenu.Items[timeLineMenu.Items.Count - 1].ToolTipText = "Moves this view so that you can see the time when this version of the file was created.";
            timeLineMenu.Items.Add(new ToolStripMenuItem("Scroll to end of this version", imageList16.Images[6], new EventHandler(OnScrollForwardMenuClick)));
            timeLineMenu.Items[timeLineMenu.Items.Count - 1].ToolTipText = "Moves this view so that you can see the time when this version of the file was changed.";

            timeLineMenu.Items.Add(new ToolStripMenuItem("Select files along the line", imageList16.Images[8], new EventHandler(OnSelectAlongLineMenuClick)));
            timeLineMenu.Items[timeLineMenu.Items.Count - 1].ToolTipText = "Selects all the file versions along the vertical line.";
            // Hovering this item shows the vertical line at the menu's x, and leaving removes it,
            // so the user can see which versions lie along it.
            timeLineMenu.Items[timeLineMenu.Items.Count - 1].MouseEnter += new EventHandler(ShowLineMouseEnter);
            timeLineMenu.Items[timeLineMenu.Items.Count - 1].MouseLeave += new EventHandler(ShowLineMouseLeave);

            timeLineMenu.Items.Add(new ToolStripMenuItem("Open copy of folder from this time", imageList16.Images[7], new EventHandler(OnHistoryFolderMenuClick)));
            timeLineMenu.Items[timeLineMenu.Items.Count - 1].ToolTipText = "Opens a copy of the folder, as it looked at this precis point in time.";
            // Same hover behaviour as the select-along-line item, because this action also uses
            // the time at the click position.
            timeLineMenu.Items[timeLineMenu.Items.Count - 1].MouseEnter += new EventHandler(ShowLineMouseEnter);
            timeLineMenu.Items[timeLineMenu.Items.Count - 1].MouseLeave += new EventHandler(ShowLineMouseLeave);
        }

        /// <summary>
        /// Sets the view-date flag before passing the clicked time to the main form. The new window
        /// is then placed around the time under the last click, not around the current time.
        /// </summary>
        protected void OnZoomMenuClick(object sender, EventArgs e)
        {
            mViewDateHasBeenChanged = true;
            Utils.mainForm.UpdateViewDate(getDateForPosition(innerPanel2.posXForLastMouseClick));
            Utils.mainForm.SetZoomLevel(Utils.GetZoomInfoFromString(((ToolStripMenuItem)sender).Text));
        }

        /// <summary>
        /// Only the first selected version is used, and nothing happens when the selection is
        /// empty. Passing its start date as the view date moves that moment into view.
        /// </summary>
        void OnScrollBackwardMenuClick(object sender, EventArgs e)
        {
            if (Utils.mainForm.selectedFileEvents.Count == 0)
                return;

            Utils.timeLineControl.SetViewDate(Utils.mainForm.selectedFileEvents[0].mStartDate);
        }

        /// <summary>
        /// Mirrors OnScrollBackwardMenuClick, but uses EndDate() of the first selected version.
        /// </summary>
        void OnScrollForwardMenuClick(object sender, EventArgs e)
        {
            if (Utils.mainForm.selectedFileEvents.Count == 0)
                return;

            Utils.timeLineControl.SetViewDate(Utils.mainForm.selectedFileEvents[0].EndDate());
        }

        /// <summary>
        /// The date comes from the x of the last click. Folder.GetHistoryFolder receives the listed
        /// files together with the current path, and the returned path is then opened.
        /// </summary>
        public void OnHistoryFolderMenuClick(object sender, EventArgs e)
        {
            string path = Folder.GetHistoryFolder(Utils.mainForm.GetCurrentPath(), getDateForPosition(innerPanel2.posXForLastMouseClick), mFiles);
            Utils.OpenFolder(path);
        }

        public void OnSelectAlongLineMenuClick(object sender, EventArgs e)
        {
            Utils.doubleBufferedPanel.SelectAllongLine();
        }

        /// <summary>
        /// Every selected version is passed to ShowFile, which skips folders.
        /// </summary>
        private void OnShowFileMenuClick(object sender, EventArgs e)
        {
            foreach (FileState fileState in Utils.mainForm.selectedFileEvents)
                ShowFile(fileState);
        }

        /// <summary>
        /// Only non-folder states are shown. Any exception is caught and replaced by a generic
        /// retry message, so callers never see it.
        /// </summary>
        public void ShowFile(FileState fileState)
        {
            try
            {
                if (!fileState.mFileWrapper.IsFolder())
                    File.ShowHistoryFile(fileState.mFileWrapper, fileState);
            }
            catch
            {
                MessageBox.Show("Please try again.");
            }
        }

        /// <summary>
        /// Acts on the first selected version only, and does nothing if that version is a folder.
        /// </summary>
        protected void OnSaveAsMenuClick(object sender, EventArgs e)
        {
            if (Utils.mainForm.selectedFileEvents.Count == 0)
                return;

            if (!Utils.mainForm.selectedFileEvents[0].mFileWrapper.IsFolder())
                SaveFileVersionAs(Utils.mainForm.selectedFileEvents[0]);
        }

        /// <summary>
        /// The dialog starts with the first selected version's comment. Cancelling, or an empty or
        /// null selection, changes nothing.
        /// </summary>
        public void OnCommentMenuClick(object sender, EventArgs e)
        {
            if (Utils.mainForm.selectedFileEvents == null || Utils.mainForm.selectedFileEvents.Count < 1)
                return;
            DlgEditComment dlgEditComment = new DlgEditComment();
            dlgEditComment.comment = Utils.mainForm.selectedFileEvents[0].mComment;
            if (dlgEditComment.ShowDialog() != DialogResult.OK)
                return;


            // On OK the dialog's comment is written to every selected version, not only the
            // first.
            foreach (FileState fs in Utils.mainForm.selectedFileEvents)
            {
                File.ChangeFileStateComment(fs, dlgEditComment.comment);
            }
            // Reloads data so the edited comments appear on the time line.
            Utils.mainForm.RefreshData();
        }

        /// <summary>
        /// Builds the suggested name as base name + " (version)" + extension, then replaces every
        /// ':' with '.' because Windows file names cannot contain colons. For example, "notes.txt"
        /// at version 3 becomes "notes (3).txt". The dialog opens in the file's own folder and asks
        /// before overwriting.
        /// </summary>
        public void SaveFileVersionAs(FileState fileState)
        {
            FileWrapper fileWrapper = fileState.mFileWrapper;
            saveFileDialog1.InitialDirectory = fileWrapper.Path();
            string fileName = System.IO.Path.GetFileNameWithoutExtension(fileWrapper.RealName());
            fileName = fileName + " (" +fileState.mVersion.ToString()+")"; 
            fileName += System.IO.Path.GetExtension(fileWrapper.RealName());
            fileName = fileName.Replace(':', '.');
            saveFileDialog1.FileName = fileName;
            saveFileDialog1.OverwritePrompt = true;

            if (saveFileDialog1.ShowDialog(Utils.mainForm) == DialogResult.OK)
            {
                try
                {
                    File.SaveHistoryFile(fileWrapper, fileState, saveFileDialog1.FileName);
                }
                catch
                {
                    MessageBox.Show("Please try again.");
                }

                // Runs after the catch as well, so the folder and view refresh even when saving
                // failed.
                Folder.UpdateFolder(fileState.mFileWrapper.Path());
                Utils.mainForm.RefreshData();
            }
        }

        protected void OnRewindMenuClick(object sender, EventArgs e)
        {
            RewindSelectedFiles();
        }

        /// <summary>
        /// Closed file versions (mHasEndDate set) are written over the file's current path. Folders
        /// and the still-open version instead go through Folder.Rewind at one second after the
        /// version's start. Only the first selected state's folder is updated afterwards.
        /// </summary>
        public void RewindSelectedFiles()
        {
            try
            {
                if (Utils.mainForm.selectedFileEvents == null || Utils.mainForm.selectedFileEvents.Count == 0)
                    return;

                foreach (FileState fileState in Utils.mainForm.selectedFileEvents)
                {
                    if (fileState.mHasEndDate && !fileState.mFileWrapper.IsFolder())
                        File.SaveHistoryFile(fileState.mFileWrapper, fileState, fileState.mFileWrapper.FileNameAndPath());
                    else
                        Folder.Rewind(fileState.mFileWrapper.FileNameAndPath(), fileState.mStartDate.AddSeconds(1));
                }
                Folder.UpdateFolder(Utils.mainForm.selectedFileEvents[0].mFileWrapper.Path());
                
                MessageBox.Show("The file has been rewinded. \nIf you regret what you just did, you can always rewind again.");
            }
            catch
            {
                MessageBox.Show("Please try again.");
                // Returning here skips RefreshData, so a failed rewind leaves the view as it was.
                return;
            }

            Utils.mainForm.RefreshData();

        }

        protected void OnCopyMenuClick(object sender, EventArgs e)
        {

            try
            {
                   File.CopySelectedFileVersionsToClipBoard();
            }
            catch
            {
                MessageBox.Show("Please try again.");
            }
        }

        /// <summary>
        /// Only closed file versions are deleted. The open current version and folder states are
        /// skipped without notice. Any exception, including one from RefreshData, ends in the retry
        /// message.
        /// </summary>
        protected void OnDeleteVersionMenuClick(object sender, EventArgs e)
        {

            try
            {
                foreach (FileState fileState in Utils.mainForm.selectedFileEvents)
                    if (fileState.mHasEndDate && !fileState.mFileWrapper.IsFolder())
                        File.DeleteFileVersion(fileState);

                Utils.mainForm.RefreshData();
            }
            catch
            {
                MessageBox.Show("Please try again.");
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one shows the exception's own message.
        /// </summary>
        protected void OnCompareMenuClick(object sender, EventArgs e)
        {

            try
            {
                Utils.CompareFiles();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed: " + ex.Message);
            }
        }
        

        /// <summary>
        /// Loops over every top-level item, but only the Zoom item has drop-down entries. The net
        /// effect is that exactly the entry whose text matches the current zoom is checked. The
        /// casts hold because AddMenuItems adds only ToolStripMenuItem objects.
        /// </summary>
        private void SetZoomMenuCheck()
        {
            foreach (ToolStripMenuItem item in timeLineMenu.Items)
                foreach (ToolStripMenuItem subItem in item.DropDownItems)
                    subItem.Checked = subItem.Text == mZoomInfo.ToString();
        }

        /// <summary>
        /// Converts the pointer's x to a date for the main form's time display on every move.
        /// </summary>
        void TimeLineMouseMove(object sender, MouseEventArgs e)
        {
            UpdateX(e.X);
        }

        /// <summary>
        /// Stores x for the vertical line, then resets visibility on items 0 to 10 because an
        /// earlier call may have hidden some. Items 11 and 12 are never hidden or disabled here.
        /// </summary>
        public void ShowMenu(Control control, int x, int y)
        {
            verticalLinePos = x;

            timeLineMenu.Items[0].Visible = true; //Show file
            timeLineMenu.Items[1].Visible = true; //Rewind file
            timeLineMenu.Items[2].Visible = true; //Folder Rewind
            timeLineMenu.Items[3].Visible = true; //Save as
            timeLineMenu.Items[4].Visible = true; //Edit comment
            timeLineMenu.Items[5].Visible = true; //Copy
            timeLineMenu.Items[6].Visible = true; //Delete version
            timeLineMenu.Items[7].Visible = true; //Compare
            timeLineMenu.Items[8].Visible = true;
            timeLineMenu.Items[9].Visible = true;
            timeLineMenu.Items[10].Visible = true;
            // With no selection, every version-specific action is hidden, leaving delete, compare,
            // zoom, select-along-line and open-folder-copy. The line is drawn at once because
            // those actions use the clicked time.
            if (Utils.mainForm.selectedFileEvents == null || Utils.mainForm.selectedFileEvents.Count == 0)
            {
                timeLineMenu.Items[0].Visible = false;//Show file
                timeLineMenu.Items[1].Visible = false;//Rewind file
                timeLineMenu.Items[2].Visible = false;//Folder Rewind
                timeLineMenu.Items[3].Visible = false;//Save as
                timeLineMenu.Items[4].Visible = false;
                timeLineMenu.Items[5].Visible = false;
                timeLineMenu.Items[8].Visible = false;
                timeLineMenu.Items[9].Visible = false;
                timeLineMenu.Items[10].Visible = false;
                this.DrawVerticalLine();
            }
            else
            {
                // Starts from everything disabled except zoom, select-along-line and
                // open-folder-copy. The loop below enables items state by state.
                timeLineMenu.Items[0].Enabled = false; //Show file
                timeLineMenu.Items[1].Enabled = false; //Rewind file
                timeLineMenu.Items[2].Enabled = false; //Folder Rewind
                timeLineMenu.Items[3].Enabled = false; //Save as
                timeLineMenu.Items[4].Enabled = false;
                timeLineMenu.Items[5].Enabled = false;
                timeLineMenu.Items[6].Enabled = false;
                timeLineMenu.Items[7].Enabled = false;
                timeLineMenu.Items[9].Enabled = false;
                timeLineMenu.Items[10].Enabled = false;

                bool selectionHasFolder = false;
                bool stateIsFolder;
                // selectionHasFolder sticks at true once any folder is seen. Items 1, 2 and 3 are recomputed
                // each pass, so a later state of the other kind can turn them back off.
                foreach (FileState fileState in Utils.mainForm.selectedFileEvents)
                {
                    stateIsFolder = fileState.mFileWrapper.IsFolder();
                    selectionHasFolder = selectionHasFolder || stateIsFolder;
                    // A folder missing from the database, or a file state with no event info or
                    // one not marked inDB, has no stored version to act on. Such a state enables
                    // only the two scroll items.
                    if ((stateIsFolder && !fileState.mFileWrapper.IsInDB()) || (!stateIsFolder && ((fileState.mFileEventInfo == null) || (!fileState.mFileEventInfo.inDB))))
                    {
                        timeLineMenu.Items[9].Enabled = true;
                        timeLineMenu.Items[10].Enabled = true;
                    }
                    else
                    {
                        // Example: two file versions, both stored, the first closed and the second
                        // open. Item 1 is true after the first state and stays true after the
                        // second because it was already enabled. Item 3 stays false because the
                        // count is 2, and item 7 turns on below.
                        timeLineMenu.Items[0].Enabled = !stateIsFolder || timeLineMenu.Items[0].Enabled; //Show file
                        timeLineMenu.Items[1].Enabled = !stateIsFolder && (timeLineMenu.Items[1].Enabled || fileState.mHasEndDate);
                        timeLineMenu.Items[2].Enabled = stateIsFolder && (timeLineMenu.Items[2].Enabled || fileState.mHasEndDate);
                        timeLineMenu.Items[3].Enabled = !stateIsFolder && (Utils.mainForm.selectedFileEvents.Count == 1); //Save as
                        timeLineMenu.Items[4].Enabled = !stateIsFolder || timeLineMenu.Items[4].Enabled;
                        timeLineMenu.Items[5].Enabled = !stateIsFolder || timeLineMenu.Items[5].Enabled;
                        timeLineMenu.Items[6].Enabled = (!stateIsFolder && fileState.mHasEndDate) || timeLineMenu.Items[6].Enabled;
                        timeLineMenu.Items[9].Enabled = true;
                        timeLineMenu.Items[10].Enabled = true;
                    }

                }
                // Comparing needs exactly two selected versions and no folder among them.
                if ((Utils.mainForm.selectedFileEvents.Count == 2) && !selectionHasFolder)
                    timeLineMenu.Items[7].Enabled = true;
                // The folder rewind entry is hidden outright, not just disabled, when the
                // selection holds only files.
                if (!selectionHasFolder)
                    timeLineMenu.Items[2].Visible = false;
            }
            timeLineMenu.Show(control, x, y);
        }

        /// <summary>
        /// Takes focus, updates the time readout for the stored x, and repaints. It then gives the
        /// panel the line position in the panel's own coordinates by subtracting its Left.
        /// </summary>
        private void DrawVerticalLine()
        {
            this.Focus();
            UpdateX(verticalLinePos);
            this.Refresh();
            Utils.doubleBufferedPanel.SetLinePos(verticalLinePos - Utils.doubleBufferedPanel.Left);
            lineIsVisible = true;
        }

        /// <summary>
        /// Draws the line only if it is not already shown, for example after an empty-selection
        /// ShowMenu. It marks the line as temporary so ShowLineMouseLeave knows to remove it.
        /// </summary>
        void ShowLineMouseEnter(object sender, EventArgs e)
        {
            if (!lineIsVisible)
            {
                lineOnlyVisibleForMenuItem = true;
                this.DrawVerticalLine();
            }
        }

        /// <summary>
        /// Removes only a line drawn for hovering. A line drawn by ShowMenu stays until the menu
        /// closes.
        /// </summary>
        void ShowLineMouseLeave(object sender, EventArgs e)
        {
            if (lineOnlyVisibleForMenuItem)
            {
                Utils.doubleBufferedPanel.RemoveLine();
                lineIsVisible = false;
                lineOnlyVisibleForMenuItem = false;
            }
        }

        /// <summary>
        /// Closing the menu always removes the line, whatever drew it.
        /// </summary>
        private void timeLineMenu_VisibleChanged(object sender, EventArgs e)
        {
            if (!timeLineMenu.Visible)
            {
                Utils.doubleBufferedPanel.RemoveLine();
                lineIsVisible = false;
            }
        }

        /// <summary>
        /// Updates the window and the zoom check marks but does not rebuild the panel. Blobs and
        /// header stay as they are until UpdateControl runs, for example through ListFiles,
        /// SetViewDate or a resize. It also leaves mViewDateHasBeenChanged untouched.
        /// </summary>
        public void SetZoomLevel(ZoomInfo zoomInfo, DateTime viewDate)
        {
            mViewDate = viewDate;
            mZoomInfo = zoomInfo;
            UpdateVisibleSpan();
            SetZoomMenuCheck();
        }

        /// <summary>
        /// Switches the window to follow viewDate, then rebuilds. Because mFiles is usually set,
        /// UpdateControl still refreshes the panel even with repaint false.
        /// </summary>
        public void SetViewDate(DateTime viewDate)
        {
            mViewDate = viewDate;
            mViewDateHasBeenChanged = true;
            UpdateVisibleSpan();
            SetZoomMenuCheck();
            UpdateControl(false);
        }

        /// <summary>
        /// The window is timeSpan + 2 * timeSpanFraction wide. Example: with timeSpan 7 days,
        /// fraction 1 day, half 3.5 days and the view date at noon of day 10, max is day 15 00:00
        /// and min is day 6 00:00. When not following a view date, max is Now + fraction, so the
        /// present sits one fraction left of the right edge.
        /// </summary>
        private void UpdateVisibleSpan()
        {
            if (mViewDateHasBeenChanged)
                mMaxShowDate = mViewDate.Add(mZoomInfo.timeSpanFraction).Add(mZoomInfo.timeSpanHalf);
            else
                mMaxShowDate = DateTime.Now.Add(mZoomInfo.timeSpanFraction);

            mMinShowDate = mMaxShowDate.Add(mZoomInfo.timeSpan.Negate()).Add(mZoomInfo.timeSpanFraction.Negate()).Add(mZoomInfo.timeSpanFraction.Negate());
        }

        /// <summary>
        /// x = outerPanel.Width * (time - min) / (max - min), shifted into panel coordinates by
        /// subtracting innerPanel2.Left. Example: a 9-day window 900 pixels wide puts a time 3 days
        /// after min at 300. Times before min give negative x, and a zero-length window or any
        /// exception gives 0.
        /// </summary>
        private int getPositionForDate(DateTime time)
        {
            long totalTicks = mMaxShowDate.Ticks - mMinShowDate.Ticks;
            long position = (time.Ticks - mMinShowDate.Ticks);

            if (totalTicks == 0)
                return 0;
            try
            {
                int intPosition = (int) (outerPanel.Width * position / totalTicks);
                
                return intPosition - innerPanel2.Left;
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Inverse of getPositionForDate. Adding 0.5 maps a pixel to the time at its middle.
        /// Example: 9 days over 900 pixels is 14.4 minutes per pixel, so x 300 maps to 3 days 7.2
        /// minutes after min. A zero outerPanel width returns DateTime.Now.
        /// </summary>
        private DateTime getDateForPosition(int position)
        {
            position += innerPanel2.Left;
            if (outerPanel.Width == 0)
                return DateTime.Now;

            long totalTicks = mMaxShowDate.Ticks - mMinShowDate.Ticks;
            long ticksToAdd = (long)((position + .5) * totalTicks / outerPanel.Width);
            return new DateTime(ticksToAdd + mMinShowDate.Ticks);
        }

        /// <summary>
        /// Each state becomes a blob spanning its start date to EndDate() across the row. Only the
        /// list's last state gets show set. A version that is still open and started under 20
        /// minutes ago is highlighted. mRealHeight is set to the row's bottom even when the file
        /// has no states.
        /// </summary>
        private void AddBlobs(FileWrapper file, int top, int height)
        {
            List<FileState> fileStates = file.GetStates();
            foreach (FileState fileState in fileStates)
            {
                Blob blob = new Blob(fileState);
                Rectangle bounds = new Rectangle();
                bounds.Y = top;
                bounds.Height = height;
                bounds.X = getPositionForDate(fileState.mStartDate);
                bounds.Width = getPositionForDate(fileState.EndDate()) - bounds.X;
                blob.bounds = bounds;
                bool show = fileStates.IndexOf(fileState) == fileStates.Count - 1;
                bool highlight = !fileState.mHasEndDate && DateTime.Now.Subtract(fileState.mStartDate).TotalMinutes < 20;
                innerPanel2.AddBlob(blob, show, highlight); 
            }

            mRealHeight = top + height;
        }

        /// <summary>
        /// Row geometry used by the next UpdateControl. Changing it alone does not move existing
        /// blobs.
        /// </summary>
        public void SetStartPosition(int startY, int lineHeight)
        {
            mStartY = startY;
            mLineHeight = lineHeight;
        }

        /// <summary>
        /// Rebuilds with the new list, then reapplies selection with a refresh, because
        /// UpdateControl's own selection pass runs with refresh false.
        /// </summary>
        public void ListFiles(List<FileWrapper> files)
        {
            mFiles = files;
            UpdateControl(false);
            UpdateSelectedFiles(true);
        }

        public void ClearAllSelection()
        {
            innerPanel2.ClearAllSelection();
            innerPanel2.Refresh();
        }

        public void UpdateSelectedFiles(bool refresh)
        {
            innerPanel2.UpdateSelectedFiles(refresh);
        }

        public void UpdateMarkedFiles()
        {
            innerPanel2.UpdateMarkedFiles();
        }

        /// <summary>
        /// Each step has its own try/catch, so a failing step is logged and the following steps
        /// still run. StopRepaint and ResumeRepaint bracket the rebuild. With files listed, the
        /// method refreshes and returns early, so repaint only matters when mFiles is null.
        /// </summary>
        private void UpdateControl(bool repaint)
        {
            
            {

                try
                {
                    if (mFiles != null)
                    {
                        try
                        {
                            innerPanel2.StopRepaint();
                            Utils.LogDebug("uc_a1", "1");
                        }
                        catch (Exception ex)
                        {
                            Utils.Log("UpdateControl1", ex.Message);
                            Utils.LogDebug("Details", ex.StackTrace);
                            if (ex.InnerException != null)
                            {
                                Utils.LogDebug("Details", ex.InnerException.Message);
                                Utils.LogDebug("Details", ex.InnerException.StackTrace);
                            }

                        }
                        try
                        {
                            innerPanel2.Empty();
                            Utils.LogDebug("uc_a1", "2");
                        }
                        catch (Exception ex)
                        {
                            Utils.Log("UpdateControl2", ex.Message);
                            Utils.LogDebug("Details", ex.StackTrace);
                            if (ex.InnerException != null)
                            {
                                Utils.LogDebug("Details", ex.InnerException.Message);
                                Utils.LogDebug("Details", ex.InnerException.StackTrace);
                            }

                        }
                        try
                        {
                            PositionLeft();
                            Utils.LogDebug("uc_a1", "3");
                        }
                        catch (Exception ex)
                        {
                            Utils.Log("UpdateControl3", ex.Message);
                            Utils.LogDebug("Details", ex.StackTrace);
                            if (ex.InnerException != null)
                            {
                                Utils.LogDebug("Details", ex.InnerException.Message);
                                Utils.LogDebug("Details", ex.InnerException.StackTrace);
                            }

                        }
                        try
                        {
                            for (int i = 0; i < mFiles.Count; i++)
                            {
                                try
                                {
                                    // A file whose blobs fail is logged and skipped, and later
                                    // rows keep their positions because the top comes from the
                                    // loop index.
                                    AddBlobs(mFiles[i], mLineHeight * i + mStartY, mLineHeight);
                                }
                                catch (Exception ex)
                                {
                                    Utils.Log("UpdateControl4", ex.Message);
                                    Utils.LogDebug("Details", ex.StackTrace);
                                    if (ex.InnerException != null)
                                    {
                                        Utils.LogDebug("Details", ex.InnerException.Message);
                                        Utils.LogDebug("Details", ex.InnerException.StackTrace);
                                    }

                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.Log("UpdateControl5", ex.Message);
                            Utils.LogDebug("Details", ex.StackTrace);
                            if (ex.InnerException != null)
                            {
                                Utils.LogDebug("Details", ex.InnerException.Message);
                                Utils.LogDebug("Details", ex.InnerException.StackTrace);
                            }

                        }

                        try
                        {
                            Utils.LogDebug("uc_a1", "5");
                            // The panel is at least as tall as the screen, and taller when the
                            // rows need more room.
                            innerPanel2.Height = Math.Max(mRealHeight, System.Windows.Forms.Screen.FromControl(this).Bounds.Height);
                            Utils.LogDebug("uc_a1", "");
                        }
                        catch (Exception ex)
                        {
                            Utils.Log("UpdateControl6", ex.Message);
                            Utils.LogDebug("Details", ex.StackTrace);
                            if (ex.InnerException != null)
                            {
                                Utils.LogDebug("Details", ex.InnerException.Message);
                                Utils.LogDebug("Details", ex.InnerException.StackTrace);
                            }

                        }

                        try
                        {
                            UpdateSelectedFiles(false);
                            Utils.LogDebug("uc_a1", "6");
                        }
                        catch (Exception ex)
                        {
                            Utils.Log("UpdateControl7", ex.Message);
                            Utils.LogDebug("Details", ex.StackTrace);
                            if (ex.InnerException != null)
                            {
                                Utils.LogDebug("Details", ex.InnerException.Message);
                                Utils.LogDebug("Details", ex.InnerException.StackTrace);
                            }

                        }
                        try
                        {
                            this.AddTimeLineSections();
                            Utils.LogDebug("uc_a1", "7");
                        }
                        catch (Exception ex)
                        {
                            Utils.Log("UpdateControl8", ex.Message);
                            Utils.LogDebug("Details", ex.StackTrace);
                            if (ex.InnerException != null)
                            {
                                Utils.LogDebug("Details", ex.InnerException.Message);
                                Utils.LogDebug("Details", ex.InnerException.StackTrace);
                            }

                        }
                        try
                        {
                            innerPanel2.ResumeRepaint();
                            Utils.LogDebug("uc_a1", "8");
                        }
                        catch (Exception ex)
                        {
                            Utils.Log("UpdateControl9", ex.Message);
                            Utils.LogDebug("Details", ex.StackTrace);
                            if (ex.InnerException != null)
                            {
                                Utils.LogDebug("Details", ex.InnerException.Message);
                                Utils.LogDebug("Details", ex.InnerException.StackTrace);
                            }

                        }
                        try
                        {
                            // Set after ResumeRepaint and just before Refresh, so the refresh
                            // redraws every blob rather than only changed ones.
                            innerPanel2.mRepaintAllBlobs = true;
                            Utils.LogDebug("uc_a1", "9");
                        }
                        catch (Exception ex)
                        {
                            Utils.Log("UpdateControl10", ex.Message);
                            Utils.LogDebug("Details", ex.StackTrace);
                            if (ex.InnerException != null)
                            {
                                Utils.LogDebug("Details", ex.InnerException.Message);
                                Utils.LogDebug("Details", ex.InnerException.StackTrace);
                            }

                        }
                        try
                        {
                            innerPanel2.Refresh();
                            Utils.LogDebug("uc_a1", "10");
                        }
                        catch (Exception ex)
                        {
                            Utils.Log("UpdateControl11", ex.Message);
                            Utils.LogDebug("Details", ex.StackTrace);
                            if (ex.InnerException != null)
                            {
                                Utils.LogDebug("Details", ex.InnerException.Message);
                                Utils.LogDebug("Details", ex.InnerException.StackTrace);
                            }

                        }
                        return;
                    }
                    else
                    {
                        try
                        {
                            Utils.LogDebug("uc_a1", "11");
                            // With no file list, the old blobs are cleared and the panel marked
                            // dirty. It is redrawn only if repaint is true.
                            innerPanel2.EmptyBlobs();
                            Utils.LogDebug("uc_a1", "12");
                        }
                        catch (Exception ex)
                        {
                            Utils.Log("UpdateControl12", ex.Message);
                            Utils.LogDebug("Details", ex.StackTrace);
                            if (ex.InnerException != null)
                            {
                                Utils.LogDebug("Details", ex.InnerException.Message);
                                Utils.LogDebug("Details", ex.InnerException.StackTrace);
                            }

                        }
                        try
                        {
                            innerPanel2.ForceDirty();
                            Utils.LogDebug("uc_a1", "13");
                        }
                        catch (Exception ex)
                        {
                            Utils.Log("UpdateControl13", ex.Message);
                            Utils.LogDebug("Details", ex.StackTrace);
                            if (ex.InnerException != null)
                            {
                                Utils.LogDebug("Details", ex.InnerException.Message);
                                Utils.LogDebug("Details", ex.InnerException.StackTrace);
                            }

                        }
                    }

                    if (repaint)
                    {
                        try
                        {
                            Utils.LogDebug("uc_a1", "14");
                            innerPanel2.Refresh();
                            Utils.LogDebug("uc_a1", "15");
                        }
                        catch (Exception ex)
                        {
                            Utils.Log("UpdateControl14", ex.Message);
                            Utils.LogDebug("Details", ex.StackTrace);
                            if (ex.InnerException != null)
                            {
                                Utils.LogDebug("Details", ex.InnerException.Message);
                                Utils.LogDebug("Details", ex.InnerException.StackTrace);
                            }

                        }
                    }
                    Utils.LogDebug("uc_a1", "16");
                }
                catch (Exception exc)
                {
                    Utils.Log("UpdateControl", exc.Message);
                    Utils.LogDebug("Details", exc.StackTrace);
                    if (exc.InnerException != null)
                    {
                        Utils.LogDebug("Details", exc.InnerException.Message);
                        Utils.LogDebug("Details", exc.InnerException.StackTrace);
                    }

                }
            }
           
        }

        /// <summary>
        /// Clears the header, adds sections for the current zoom level, then paints them. The ifs
        /// test one value, so at most one builder runs. A level not listed here gets no sections.
        /// </summary>
        private void AddTimeLineSections()
        {
            header.ResetHeader();

            if (mZoomInfo.zoomLevel == ZoomLevel.TenYear)
            {
                    Add10YearSections();
            }
            if (mZoomInfo.zoomLevel == ZoomLevel.FourYear)
            {
                Add4YearSections();
            }
            if (mZoomInfo.zoomLevel == ZoomLevel.Year)
            {
                AddYearSections();
            }
            if (mZoomInfo.zoomLevel == ZoomLevel.ThreeMonth)
            {
                Add3MonthSections();
            }
            if (mZoomInfo.zoomLevel == ZoomLevel.Month)
            {
                AddMonthSections();
            }

            if (mZoomInfo.zoomLevel == ZoomLevel.Week)
            {
                AddWeekSections();
            }
            if (mZoomInfo.zoomLevel == ZoomLevel.Day)
            {
                AddDaySections();
            }
            if (mZoomInfo.zoomLevel == ZoomLevel.SixHour)
            {
                Add6HourSections();
            }
            if (mZoomInfo.zoomLevel == ZoomLevel.Hour)
            {
                AddHourSections();
            }
            if (mZoomInfo.zoomLevel == ZoomLevel.TenMinutes)
            {
                Add10MinutesSections();
            }
            header.PaintVisibleHeaders();
            header.Refresh();
        }

        private void Add10YearSections()
        {
            // Each builder gives AddSections an anchor rounded from mMaxShowDate, a step, a count
            // of visible sections and a label format. Most also add a coarser group row above.
            AddSections(Utils.RoundToYear(mMaxShowDate), new TimeSpan(365, 0, 0, 0), 12, "yyyy");
        }
        private void Add4YearSections()
        {
            AddSections(Utils.RoundToYear(mMaxShowDate), new TimeSpan(365, 0, 0, 0), 6, "yyyy");
        }

        private void AddYearSections()
        {
            // The 31-day step tells AddSections to step by calendar months rather than fixed
            // 31-day spans, so months of any length line up.
            AddSections(Utils.RoundToMonth(mMaxShowDate), new TimeSpan(31, 0, 0, 0), 14, "MMM");
            AddGroupSections(Utils.RoundToYear(mMaxShowDate), new TimeSpan(365, 0, 0, 0), "yyyy");
        }

        private void Add3MonthSections()
        {
            AddSections(Utils.RoundToWeek(mMaxShowDate), new TimeSpan(7, 0, 0, 0), 15, "dd");
            AddGroupSections(Utils.RoundToMonth(mMaxShowDate), new TimeSpan(31, 0, 0, 0), "MMMM yyyy");
        }

        private void AddMonthSections()
        {
            // "%d" forces day-of-month. A single-letter format such as "d" alone would be read as
            // the standard short date pattern instead.
            AddSections(Utils.RoundToDay(mMaxShowDate), new TimeSpan(1, 0, 0, 0), 32, "%d");
            AddGroupSections(Utils.RoundToMonth(mMaxShowDate), new TimeSpan(31, 0, 0, 0), "MMMM yyyy");
        }

        private void AddWeekSections()
        {
            // The week view labels days by weekday and then adds one header spanning the week. The
            // week starts at the day-rounded point lying (window width - timeSpan) / 2 past
            // mMinShowDate.
            AddSections(Utils.RoundToDay(mMaxShowDate), new TimeSpan(1, 0, 0, 0), 9, "dddd");
            DateTime roundedMinShowDate = Utils.RoundToDay(mMinShowDate.AddTicks((mMaxShowDate.Subtract(mMinShowDate).Ticks - mZoomInfo.timeSpan.Ticks) / 2));
            DateTime roundedMaxShowDate = Utils.RoundToDay(roundedMinShowDate.Add(mZoomInfo.timeSpan));
            // If the gap left of the week's start is smaller than the gap right of the day after
            // its end, the span moves one day later to balance the margins.
            if (getPositionForDate(roundedMinShowDate) < this.Width - getPositionForDate(roundedMaxShowDate.AddDays(1)))
            {
                roundedMinShowDate = roundedMinShowDate.AddDays(1);
                roundedMaxShowDate = roundedMaxShowDate.AddDays(1);
            }
            int left = getPositionForDate(roundedMinShowDate) + innerPanel2.Left;
            int right = getPositionForDate(Utils.RoundToDay(roundedMaxShowDate)) + innerPanel2.Left;
            // The label runs from the start day to the day before roundedMaxShowDate. Header
            // coordinates add innerPanel2.Left like the other header entries.
            header.AddHeader(0,
                roundedMinShowDate.ToString("dddd " + roundedMinShowDate.ToShortDateString() + "     -->      ") + Utils.RoundToDay(roundedMaxShowDate).AddDays(-1).ToString("dddd yyyy-MM-dd"), left, right, true, false);
        }

        private void AddDaySections()
        {
            // "%H" gives the hour alone, one section per hour, with the day shown in the group
            // row.
            AddSections(Utils.RoundToHour(mMaxShowDate), new TimeSpan(0, 1, 0, 0), 26, "%H");
            AddGroupSections(Utils.RoundToDay(mMaxShowDate), new TimeSpan(1, 0, 0, 0), "dddd yyyy-MM-dd");
        }

        private void Add6HourSections()
        {
            AddSections(Utils.RoundToHour(mMaxShowDate), new TimeSpan(0, 1, 0, 0), 9, "%H:00");
            AddGroupSections(Utils.RoundToDay(mMaxShowDate), new TimeSpan(1, 0, 0, 0), "dddd yyyy-MM-dd");
        }

        private void AddHourSections()
        {
            AddSections(Utils.RoundToHour(mMaxShowDate), new TimeSpan(0, 0, 10, 0), 16, "%H:mm");
            AddGroupSections(Utils.RoundToDay(mMaxShowDate), new TimeSpan(1, 0, 0, 0), "dddd yyyy-MM-dd");
        }

        private void Add10MinutesSections()
        {
            AddSections(Utils.RoundToMinute(mMaxShowDate), new TimeSpan(0, 0, 1, 0), 14, "%H:mm");
            AddGroupSections(Utils.RoundToDay(mMaxShowDate), new TimeSpan(1, 0, 0, 0), "dddd yyyy-MM-dd");
        }
        
        /// <summary>
        /// i runs from -visibleSections to 2 * visibleSections, and each section starts at
        /// lastVisibleDate - i * step. Negative i therefore fall after the anchor and positive i
        /// before it, giving 3 * visibleSections + 1 sections. Example: the Day view's 26 gives 79
        /// hourly sections. isLastSection marks the earliest one, where i equals 2 *
        /// visibleSections.
        /// </summary>
        private void AddSections(DateTime lastVisibleDate, TimeSpan timeSpan, int visibleSections, string dateFormat)
        {
            
            for (int i = -visibleSections; i <= (visibleSections * 2); i++)
            {
                DateTime date, dateEnd;
                // Steps of exactly 31 or 365 days use AddMonths or AddYears. Any other step is
                // added as fixed ticks.
                if (timeSpan == new TimeSpan(31,0,0,0))
                {
                    date = lastVisibleDate.AddMonths(-i);
                    dateEnd = date.AddMonths(1);
                }
                else if (timeSpan == new TimeSpan(365, 0, 0, 0))
                {
                    date = lastVisibleDate.AddYears(-i);
                    dateEnd = date.AddYears(1);
                }
                else
                {
                     date = lastVisibleDate.AddTicks(timeSpan.Ticks * -i);
                     dateEnd = date.Add(timeSpan);
                }
                int left = getPositionForDate(date);
                int right = getPositionForDate(dateEnd);
                AddSection(i, date.ToString(dateFormat), left, right, i == visibleSections * 2);
            }
        }

        /// <summary>
        /// Starts one group after the anchor (i = -1) and walks back one group at a time. It stops
        /// after adding the first group whose start is at or before mMinShowDate, so the group
        /// containing the window's left edge is included. Each group goes to the header only, not
        /// the panel.
        /// </summary>
        private void AddGroupSections(DateTime lastVisibleDate, TimeSpan timeSpan, string dateFormat)
        {

            int i = -1;
            DateTime date;
            do
            {
                DateTime dateEnd;
                if (timeSpan == new TimeSpan(31, 0, 0, 0))
                {
                    date = lastVisibleDate.AddMonths(-i);
                    dateEnd = date.AddMonths(1);
                }
                else if (timeSpan == new TimeSpan(365, 0, 0, 0))
                {
                    date = lastVisibleDate.AddYears(-i);
                    dateEnd = date.AddYears(1);
                }
                else
                {
                    date = lastVisibleDate.AddTicks(timeSpan.Ticks * -i);
                    dateEnd = date.Add(timeSpan);
                }
                int left = getPositionForDate(date) + innerPanel2.Left;
                int right = getPositionForDate(dateEnd) + innerPanel2.Left;
                header.AddHeader(i, date.ToString(dateFormat), left, right, true, false);
                i++;
            }
            while (date > mMinShowDate);
        }

        /// <summary>
        /// The panel receives panel coordinates, and the header receives the same range shifted by
        /// innerPanel2.Left.
        /// </summary>
        private void AddSection(int order, string title, int left, int right, bool isLastSection)
        {
            innerPanel2.AddSection(order, left, right, isLastSection);
            header.AddHeader(order, title, left + innerPanel2.Left, right + innerPanel2.Left, false, false);
        }

        /// <summary>
        /// Moves the view one full timeSpan forward or back. On the first move away from the
        /// now-anchored window, the view date first steps back by timeSpanHalf. The pixel offset
        /// passed to Scroll depends only on timeSpan's share of the window width, for example 7 of
        /// 9 days over 900 pixels gives 700. The window is then recomputed and the panel rebuilt
        /// with repaint.
        /// </summary>
        public void moveViewDate(bool forward)
        {
            int direction = 1;
            if (!forward)
                direction = -1;

            if (!mViewDateHasBeenChanged)
                mViewDate = this.mViewDate.Add(this.mZoomInfo.timeSpanHalf.Negate());
            mViewDate = mViewDate.AddTicks(direction * this.mZoomInfo.timeSpan.Ticks);
            innerPanel2.mRepaintAllBlobs = true;
            int pixelOffset = getPositionForDate(mMinShowDate.Add(mZoomInfo.timeSpan)) - getPositionForDate(mMinShowDate);
            innerPanel2.Scroll(pixelOffset, direction);
            mViewDateHasBeenChanged = true;
            Utils.mainForm.UpdateViewDate(mViewDate);
            UpdateVisibleSpan();
            UpdateControl(true);
            // Reset after the rebuild so later partial updates do not redraw every blob.
            this.innerPanel2.mRepaintAllBlobs = false;
        }

        /// <summary>
        /// Moves the rows vertically by setting the inner panel's Top.
        /// </summary>
        public void SetNewTopPosition(int top)
        {
            innerPanel2.Top = top;
        }

        public void BeginResize()
        {
            mResizing = true;
        }

        /// <summary>
        /// Clears the flag before AfterResize so the single deferred rebuild actually runs.
        /// </summary>
        public void EndResize()
        {
            mResizing = false;
            AfterResize();
        }

        /// <summary>
        /// Resize events rebuild immediately unless a BeginResize/EndResize pair is in progress.
        /// </summary>
        private void TimeLineControlResize(object sender, EventArgs e)
        {
            AfterResize();
        }

        private void AfterResize()
        {
            if (!mResizing)
                UpdateControl(true);
        }

        private void PositionLeft()
        {
        }

        /// <summary>
        /// Maps x to a date, rounds it with the zoom's RoundTime, and passes the text to the main
        /// form.
        /// </summary>
        public void UpdateX (int X)
        {
            DateTime selectedDate = getDateForPosition(X);
            selectedDate = mZoomInfo.RoundTime(selectedDate);
            Utils.mainForm.UpdateTimeInfo(selectedDate.ToString());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds outerPanel filling the control, with the header docked at its top 32 pixels. It
        /// also creates the context menu, whose VisibleChanged event removes the line, the save
        /// dialog, and the image list. The image list's order is what AddMenuItems relies on when
        /// it picks icons by index.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TimeLineControl));
            this.outerPanel = new Panel();
            this.header = new TimeLineHeader();
            this.timeLineMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.imageList16 = new System.Windows.Forms.ImageList(this.components);
            this.outerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // outerPanel
            // 
            this.outerPanel.AutoSize = true;
            this.outerPanel.BackColor = System.Drawing.Color.White;
            this.outerPanel.Controls.Add(this.header);
            this.outerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.outerPanel.Location = new System.Drawing.Point(0, 0);
            this.outerPanel.Name = "outerPanel";
            this.outerPanel.Size = new System.Drawing.Size(341, 322);
            this.outerPanel.TabIndex = 0;
            // 
            // header
            // 
            this.header.BackColor = SystemColors.Control;
            this.header.BackgroundImageLayout = ImageLayout.Stretch;
            this.header.Dock = System.Windows.Forms.DockStyle.Top;
            this.header.Location = new System.Drawing.Point(0, 0);
            this.header.Name = "header";
            this.header.Size = new System.Drawing.Size(341, 32);
            this.header.TabIndex = 1;
            // 
            // timeLineMenu
            // 
            this.timeLineMenu.Name = "timeLineMenu";
            this.timeLineMenu.Size = new System.Drawing.Size(61, 4);
            this.timeLineMenu.VisibleChanged += new System.EventHandler(this.timeLineMenu_VisibleChanged);
            // 
            // imageList16
            // 
            this.imageList16.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList16.ImageStream")));
            this.imageList16.TransparentColor = Color.White;
            this.imageList16.Images.SetKeyName(0, "view.bmp");
            this.imageList16.Images.SetKeyName(1, "replace2.bmp");
            this.imageList16.Images.SetKeyName(2, "save_as.bmp");
            this.imageList16.Images.SetKeyName(3, "copy.bmp");
            this.imageList16.Images.SetKeyName(4, "zoom_in.bmp");
            this.imageList16.Images.SetKeyName(5, "arrow_left_blue.bmp");
            this.imageList16.Images.SetKeyName(6, "arrow_right_blue.bmp");
            this.imageList16.Images.SetKeyName(7, "folder.bmp");
            this.imageList16.Images.SetKeyName(8, "select_down.bmp");
            this.imageList16.Images.SetKeyName(9, "pencil2.bmp");
            this.imageList16.Images.SetKeyName(10, "delete2.bmp");
            this.imageList16.Images.SetKeyName(11, "diff.png");
            // 
            // TimeLineControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.White;
            this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Controls.Add(this.outerPanel);
            this.DoubleBuffered = true;
            this.Name = "TimeLineControl";
            this.Size = new System.Drawing.Size(341, 322);
            this.Resize += new System.EventHandler(this.TimeLineControlResize);
            this.outerPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }

}
