/*
 * The constructor registers the form in Utils, creates the service, builds the layout in code,
 * restores zoom, window size and the last folder, then starts the service. OnLoad then sizes the
 * splitters, runs upkeep and the first RefreshData, and starts a 3-second refresh timer and an
 * hourly upkeep timer. currentPath, selectedFileEvents and markedFileEvents are the shared state:
 * the views fill the lists through the Add methods, SetCurrentPath clears them on a folder change,
 * and RefreshData maps the selection onto the new list. Closing saves the window settings, and
 * StopService does its work once, whether closing or disposing comes first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using HistoryExplorer.Client.Controls;
using HistoryExplorer.Client.Forms;
using HistoryExplorer.Client.Logic;
using HistoryExplorer.Client.Model;
using HistoryExplorer.DataHandler;

namespace HistoryExplorer.Client
{
    /// <summary>
    /// The main window: folder tree, path box, file list and timeline side by side (same top and
    /// height, so their rows line up) and the version list below. It hosts the folder-watching
    /// service and joins the views: selections and marks pass through it to all three.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Filled without duplicates by AddSelectedFileState and cleared on a folder change. Each
        /// RefreshData replaces it with the matching new objects.
        /// </summary>
        public List<FileState> selectedFileEvents = new List<FileState>();
        /// <summary>
        /// Cleared on a folder change, but not remapped by RefreshData.
        /// </summary>
        public List<FileState> markedFileEvents = new List<FileState>();
        /// <summary>
        /// Raised by long work and renames; the timers leave the window alone while it is set.
        /// </summary>
        public bool intenceWorkIsBeingDone = false;

        /// <summary>
        /// Empty until the constructor's SetCurrentPath. It is held with a trailing slash unless it
        /// is My Computer or a virtual folder.
        /// </summary>
        private string currentPath = "";
        /// <summary>
        /// Only handed to the timeline when the zoom changes.
        /// </summary>
        private DateTime viewDate = DateTime.Now;
        /// <summary>
        /// Null until the first RefreshData; SetZoomLevel lists the files again only once it is
        /// set.
        /// </summary>
        private List<FileWrapper> files;
        /// <summary>
        /// Set while SetZoomLevel moves the zoom box, so the box's change handler does not call
        /// SetZoomLevel again.
        /// </summary>
        private bool settingZoom;
        /// <summary>
        /// Lets StopService do its work once, although both OnFormClosed and Dispose call it.
        /// </summary>
        private bool serviceStopped;
        /// <summary>
        /// The last window state other than minimized, which ShowMe restores.
        /// </summary>
        private FormWindowState lastWindowState = FormWindowState.Normal;
        private FileListControl fileList;
        private TimeLineControl timeLine;
        private DetailedFileListControl detailedList;
        private FolderTreeView folderTree;
        private SplitContainer splitTree, splitDetails, splitList;
        private ToolStripCombo pathBox;
        private ToolStripComboBox zoomBox;
        private ToolStripStatusLabel timeLabel;
        private ToolStripMenuItem treeItem, heTreeItem, detailsItem, deletedItem, backupItem;
        private NotifyIcon notifyIcon;
        private System.Windows.Forms.Timer refreshTimer, upkeepTimer;
        private Form notifierFiles, notifierBigFiles;

        public MainForm()
        {
            // Set before InitializeComponent, so Utils.mainForm already points here while the
            // controls are built and the tree is populated.
            Utils.mainForm = this;
            // The service reads its timers from the program's config and loads the user settings.
            Utils.service = new HistoryExplorer.Service.HistoryExplorerService();
            InitializeComponent();
            Utils.detailedFileListControl = detailedList;
            List<ZoomInfo> zoomInfos = Utils.ZoomInfos();
            // Clamps the stored level to the list: 9 with six entries gives index 5, and -1 gives
            // 0. files is still null here, so nothing is listed yet.
            SetZoomLevel(zoomInfos[Math.Max(0, Math.Min(UserSettings.ZoomLevel, zoomInfos.Count - 1))]);
            fileList.SetParent(this);

            // Size is set before maximizing, so it is the restored size; OnFormClosing stores
            // RestoreBounds while maximized, which keeps this size.
            Size = new Size(UserSettings.WindowWidth, UserSettings.WindowHeight);
            if (UserSettings.FullScreen)
                WindowState = FormWindowState.Maximized;
            // Populating also names My Computer and the virtual folders the last folder may be.
            folderTree.Populate(!UserSettings.ShowHETreeView);
            string path = UserSettings.Folder;
            // Falls back to the recent folder, then to My Computer.
            if (String.IsNullOrEmpty(path))
                path = Folder.GetRecentFolder();
            if (String.IsNullOrEmpty(path))
                path = Utils.MyComputerString;
            // No refresh yet: OnLoad runs the first RefreshData after the splitters are sized.
            SetCurrentPath(path, false);

            // Started last, once the window and its path are set.
            Utils.service.SimulateService_OnStart();
        }

        /// <summary>
        /// splitList puts the file list left of the timeline, splitDetails puts that pair above the
        /// version list, and splitTree puts the folder tree left of both. The fixed panels keep the
        /// tree width, the file list width and the version list height when the window is resized.
        /// The tray icon and both timers are created here, but the timers start only in OnLoad.
        /// </summary>
        private void InitializeComponent()
        {
            fileList = new FileListControl();
            timeLine = new TimeLineControl();
            detailedList = new DetailedFileListControl();
            folderTree = new FolderTreeView();
            fileList.Dock = timeLine.Dock = detailedList.Dock = folderTree.Dock = DockStyle.Fill;
            splitList = NewSplit(Orientation.Vertical, fileList, timeLine, FixedPanel.Panel1);
            splitDetails = NewSplit(Orientation.Horizontal, splitList, detailedList, FixedPanel.Panel2);
            splitTree = NewSplit(Orientation.Vertical, folderTree, splitDetails, FixedPanel.Panel1);

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem fileMenu = new ToolStripMenuItem("&File");
            fileMenu.DropDownItems.Add("&Update database", null, UpdateDatabaseClick);
            fileMenu.DropDownItems.Add("&Clean up database", null, delegate { DatabaseUpkeep(true); RefreshData(); });
            fileMenu.DropDownItems.Add(new ToolStripSeparator());
            fileMenu.DropDownItems.Add("E&xit", null, delegate { Close(); });
            ToolStripMenuItem viewMenu = new ToolStripMenuItem("&View");
            treeItem = AddCheckItem(viewMenu, "Folder &tree", UserSettings.ShowTreeView);
            heTreeItem = AddCheckItem(viewMenu, "&History Explorer tree", UserSettings.ShowHETreeView);
            detailsItem = AddCheckItem(viewMenu, "&Detailed view", UserSettings.ShowDetailedView);
            deletedItem = AddCheckItem(viewMenu, "Show d&eleted files", UserSettings.ShowDeletedFiles);
            backupItem = AddCheckItem(viewMenu, "Show &only files with history", UserSettings.ShowOnlyBackupFiles);
            viewMenu.DropDownItems.Add(new ToolStripSeparator());
            ToolStripMenuItem refreshItem = new ToolStripMenuItem("&Refresh", null, delegate { RefreshData(); });
            refreshItem.ShortcutKeys = Keys.F5;
            viewMenu.DropDownItems.Add(refreshItem);
            ToolStripMenuItem toolsMenu = new ToolStripMenuItem("&Tools");
            toolsMenu.DropDownItems.Add("&Options...", null, OptionsClick);
            menu.Items.AddRange(new ToolStripItem[] { fileMenu, viewMenu, toolsMenu });

            ToolStrip toolStrip = new ToolStrip();
            toolStrip.Items.Add("< Back", null, delegate { timeLine.moveViewDate(false); });
            toolStrip.Items.Add("Forward >", null, delegate { timeLine.moveViewDate(true); });
            toolStrip.Items.Add(new ToolStripLabel("Zoom:"));
            zoomBox = new ToolStripComboBox();
            zoomBox.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (ZoomInfo zoomInfo in Utils.ZoomInfos())
                zoomBox.Items.Add(zoomInfo);
            zoomBox.SelectedIndexChanged += delegate { if (!settingZoom) SetZoomLevel((ZoomInfo)zoomBox.SelectedItem); };
            toolStrip.Items.Add(zoomBox);
            toolStrip.Items.Add(new ToolStripSeparator());
            toolStrip.Items.Add(new ToolStripLabel("Folder:"));
            pathBox = new ToolStripCombo();
            pathBox.AutoSize = false;
            pathBox.KeyDown += PathBoxKeyDown;
            pathBox.ComboBox.SelectionChangeCommitted += delegate { if (pathBox.SelectedItem != null) SetCurrentPath(pathBox.SelectedItem.ToString(), true); };
            toolStrip.Items.Add(pathBox);
            // The path box takes the width the other tool items leave.
            toolStrip.Resize += delegate
            {
                int width = toolStrip.DisplayRectangle.Width - 30;
                foreach (ToolStripItem item in toolStrip.Items)
                    if (item != pathBox)
                        width -= item.Width + item.Margin.Horizontal;
                pathBox.Width = Math.Max(100, width);
            };

            StatusStrip statusStrip = new StatusStrip();
            timeLabel = new ToolStripStatusLabel();
            statusStrip.Items.Add(timeLabel);

            notifyIcon = new NotifyIcon();
            notifyIcon.Icon = Icon;
            notifyIcon.Text = "History Explorer";
            notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            notifyIcon.ContextMenuStrip.Items.Add("Open", null, delegate { ShowMe(); });
            notifyIcon.ContextMenuStrip.Items.Add("Exit", null, delegate { Close(); });
            notifyIcon.DoubleClick += delegate { ShowMe(); };
            notifyIcon.Visible = true;

            refreshTimer = new System.Windows.Forms.Timer();
            refreshTimer.Interval = 3000;
            refreshTimer.Tick += RefreshTimerTick;
            upkeepTimer = new System.Windows.Forms.Timer();
            upkeepTimer.Interval = 3600000;
            upkeepTimer.Tick += delegate { DatabaseUpkeep(false); };

            // The control added last is docked first, so the menu ends up on top.
            Controls.Add(splitTree);
            Controls.Add(statusStrip);
            Controls.Add(toolStrip);
            Controls.Add(menu);
            MainMenuStrip = menu;
            Text = "History Explorer";
            StartPosition = FormStartPosition.CenterScreen;
            ResizeBegin += delegate { timeLine.BeginResize(); };
            ResizeEnd += delegate { timeLine.EndResize(); };
            Resize += delegate { if (WindowState != FormWindowState.Minimized) lastWindowState = WindowState; };
        }

        /// <summary>
        /// FixedPanel names the side that keeps its size when the container is resized.
        /// </summary>
        private static SplitContainer NewSplit(Orientation orientation, Control first, Control second, FixedPanel fixedPanel)
        {
            SplitContainer split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            split.Orientation = orientation;
            split.FixedPanel = fixedPanel;
            split.Panel1.Controls.Add(first);
            split.Panel2.Controls.Add(second);
            return split;
        }

        private ToolStripMenuItem AddCheckItem(ToolStripMenuItem menu, string text, bool isChecked)
        {
            // Every check item shares ViewChanged, which rereads all five items, not only the
            // clicked one.
            ToolStripMenuItem item = new ToolStripMenuItem(text, null, ViewChanged);
            item.CheckOnClick = true;
            item.Checked = isChecked;
            menu.DropDownItems.Add(item);
            return item;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The splitters are sized here, once the form has its real size. With a details
            // container 600 high, a stored height of 150 and a 4-pixel splitter, the distance is
            // 446. The file list gets 300 pixels or half the width, whichever is smaller.
            SetSplitterDistance(splitTree, 220);
            SetSplitterDistance(splitList, Math.Min(300, splitList.Width / 2));
            SetSplitterDistance(splitDetails, splitDetails.Height - UserSettings.DetailedViewHeight - splitDetails.SplitterWidth);
            ApplyView();
            DatabaseUpkeep(false);
            RefreshData();
            refreshTimer.Start();
            upkeepTimer.Start();
        }

        /// <summary>
        /// SplitterDistance throws when the value does not fit the container; the error is logged
        /// and the old distance stays.
        /// </summary>
        private static void SetSplitterDistance(SplitContainer split, int distance)
        {
            try
            {
                split.SplitterDistance = distance;
            }
            catch (Exception ex)
            {
                Utils.LogException("SetSplitterDistance", ex);
            }
        }

        private void ApplyView()
        {
            splitTree.Panel1Collapsed = !UserSettings.ShowTreeView;
            splitDetails.Panel2Collapsed = !UserSettings.ShowDetailedView;
        }

        private void ViewChanged(object sender, EventArgs e)
        {
            // Compared before the setting is overwritten. Only a change of tree kind rebuilds the
            // tree; the other items need just ApplyView and RefreshData.
            bool treeChanged = UserSettings.ShowHETreeView != heTreeItem.Checked;
            UserSettings.ShowTreeView = treeItem.Checked;
            UserSettings.ShowHETreeView = heTreeItem.Checked;
            UserSettings.ShowDetailedView = detailsItem.Checked;
            UserSettings.ShowDeletedFiles = deletedItem.Checked;
            UserSettings.ShowOnlyBackupFiles = backupItem.Checked;
            ApplyView();
            if (treeChanged)
                RefreshFolderTree();
            RefreshData();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Handlers run first, and nothing is saved when one of them cancels.
            base.OnFormClosing(e);
            if (e.Cancel)
                return;
            UserSettings.FullScreen = WindowState == FormWindowState.Maximized;
            // When maximized or minimized, Bounds is not the normal window, so RestoreBounds is
            // saved instead.
            Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            UserSettings.WindowWidth = bounds.Width;
            UserSettings.WindowHeight = bounds.Height;
            // A hidden version list keeps its last saved height.
            if (!splitDetails.Panel2Collapsed)
                UserSettings.DetailedViewHeight = splitDetails.Panel2.Height;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            StopService();
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                StopService();
            base.Dispose(disposing);
        }

        private void StopService()
        {
            if (serviceStopped)
                return;
            // Set before the work, so a second call returns even if this one throws.
            serviceStopped = true;
            refreshTimer.Stop();
            upkeepTimer.Stop();
            // Hidden before disposing, so the icon leaves the tray.
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
            Utils.service.SimulateService_OnStop();
        }

        /// <summary>
        /// Brings the window up from the tray or from behind other windows.
        /// </summary>
        public void ShowMe()
        {
            Show();
            if (WindowState == FormWindowState.Minimized)
                WindowState = lastWindowState;
            Activate();
            // Switching TopMost on and off lifts the window above others without keeping it there.
            TopMost = true;
            TopMost = false;
        }

        public string GetCurrentPath()
        {
            return currentPath;
        }

        /// <summary>
        /// path is a folder (with or without trailing slash), My Computer or a virtual folder.
        /// The selection belongs to the folder shown, so it is dropped when the folder changes.
        /// </summary>
        public void SetCurrentPath(string path, bool refresh)
        {
            if (path == null)
                return;
            // Real folders get a trailing slash, so both spellings of a folder compare equal; My
            // Computer and virtual folder names stay as they are.
            if (path != Utils.MyComputerString && !FolderTreeView.virtualFolders.Contains(path))
                path = Utils.IncludeTrailingSlash(path);
            // Only a new path drops selection and marks and is saved. It is also added at the top
            // of the path box list, once per exact string.
            if (path != currentPath)
            {
                selectedFileEvents.Clear();
                markedFileEvents.Clear();
                currentPath = path;
                UserSettings.Folder = path;
                if (!pathBox.Items.Contains(path))
                    pathBox.Items.Insert(0, path);
            }
            // Box text and tree are updated even for the same path, so a typed path shows in its
            // stored form. SelectPath does not call back into SetCurrentPath.
            pathBox.Text = path;
            folderTree.SelectPath(path);
            if (refresh)
                RefreshData();
        }

        private void PathBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
                return;
            // The Enter key is used up here and does not reach the box.
            e.Handled = true;
            e.SuppressKeyPress = true;
            SetCurrentPath(pathBox.Text.Trim(), true);
        }

        /// <summary>
        /// Rebuilds list, timeline and version list for the current folder, synchronously: callers
        /// look up the new list items right after it returns.
        /// </summary>
        public void RefreshData()
        {
            try
            {
                // Read once, so the whole refresh uses one path.
                string path = currentPath;
                List<FileWrapper> newFiles = Logic.File.GetFiles(path, UserSettings.ShowOnlyBackupFiles, false, !UserSettings.ShowDeletedFiles);
                // Virtual folders keep the order the data layer gives.
                if (!FolderTreeView.virtualFolders.Contains(path))
                    newFiles = Logic.File.SortFiles(newFiles);
                files = newFiles;
                // The selection stands for the same versions of the new list, matched as the
                // timeline matches them (version, display name, start date).
                List<FileState> states = files.SelectMany(f => f.GetStates()).ToList();
                // A selected version matches when version number, display name and start date are
                // equal. A selected version whose file no longer appears in the list finds no
                // match and is dropped.
                List<FileState> selected = selectedFileEvents.Select(old => states.Find(s => s.mVersion == old.mVersion && s.mFileWrapper.DisplayName() == old.mFileWrapper.DisplayName() && s.mStartDate == old.mStartDate)).Where(s => s != null).ToList();
                selectedFileEvents.Clear();
                selectedFileEvents.AddRange(selected);
                fileList.ListFiles(path, files);
                // Rows are placed from the list's first row, so this goes between the two ListFiles.
                timeLine.SetStartPosition(fileList.GetFirstYPos(), fileList.GetLineHeight());
                timeLine.ListFiles(files);
                detailedList.UpdateSelectedFiles();
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the views keep what they showed, though files
                // may already hold the new list.
                Utils.LogException("RefreshData", ex);
            }
        }

        public void RefreshFolderTree()
        {
            // Populate rebuilds the nodes, so the current folder has to be selected again.
            folderTree.Populate(!UserSettings.ShowHETreeView);
            folderTree.SelectPath(currentPath);
        }

        public void SetNewTopPosition(int top)
        {
            timeLine.SetNewTopPosition(top);
        }

        /// <summary>
        /// Opens the selected versions: the live file for a current version (a shortcut's
        /// target), a read-only copy for an older one. Folders are skipped.
        /// </summary>
        public void OpenSelectedFiles()
        {
            // Loops over a copy, so changes to selectedFileEvents while files open do not affect
            // the loop.
            foreach (FileState fileState in new List<FileState>(selectedFileEvents))
            {
                FileWrapper file = fileState.mFileWrapper;
                if (file.IsFolder())
                    continue;
                if (!fileState.mHasEndDate && file.FileNameAndPath().EndsWith(".lnk"))
                    Utils.OpenFile(Utils.GetLinkTarget(file.FileNameAndPath()));
                else
                    Logic.File.ShowHistoryFile(file, fileState);
            }
        }

        public void UpdateSelectedFiles()
        {
            fileList.UpdateSelectedFiles();
            timeLine.UpdateSelectedFiles(true);
            detailedList.UpdateSelectedFiles();
        }

        public void UpdateMarkedFiles()
        {
            fileList.UpdateMarkedFiles();
            timeLine.UpdateMarkedFiles();
            // With nothing selected the version list shows the marked file.
            detailedList.UpdateSelectedFiles();
        }

        public void AddSelectedFileState(FileState state)
        {
            // Contains uses Equals, so adding the same state twice keeps one entry.
            if (!selectedFileEvents.Contains(state))
                selectedFileEvents.Add(state);
        }

        public void AddMarkedFileState(FileState state)
        {
            if (!markedFileEvents.Contains(state))
                markedFileEvents.Add(state);
        }

        public void UpdateViewDate(DateTime date)
        {
            // Only stored; the timeline gets it at the next zoom change.
            viewDate = date;
        }

        public void SetZoomLevel(ZoomInfo zoomInfo)
        {
            // Null when the zoom box has no selection.
            if (zoomInfo == null)
                return;
            timeLine.SetZoomLevel(zoomInfo, viewDate);
            UserSettings.ZoomLevel = (int)zoomInfo.zoomLevel;
            settingZoom = true;
            zoomBox.SelectedItem = zoomInfo;
            settingZoom = false;
            // The files are listed again at the new zoom; before the first RefreshData there are
            // none.
            if (files != null)
                timeLine.ListFiles(files);
        }

        public void UpdateTimeInfo(string text)
        {
            timeLabel.Text = text;
        }

        /// <summary>
        /// Keys the version list does not use: Left/Right move the timeline back/forward in time.
        /// </summary>
        public void KeyPressed(Keys key)
        {
            if (key == Keys.Left)
                timeLine.moveViewDate(false);
            else if (key == Keys.Right)
                timeLine.moveViewDate(true);
            else if (key == Keys.F5)
                RefreshData();
        }

        private void OptionsClick(object sender, EventArgs e)
        {
            // The tree and the list are rebuilt whichever button closed the dialog.
            using (DlgToolsSettings dlg = new DlgToolsSettings())
                dlg.ShowDialog(this);
            // The include options change what the tree and the list show.
            RefreshFolderTree();
            RefreshData();
        }

        private void UpdateDatabaseClick(object sender, EventArgs e)
        {
            using (DlgPleaseWait dlg = new DlgPleaseWait())
            {
                dlg.SetModeUpdateDB();
                // Modal, so the refresh below runs only after the update dialog has closed.
                dlg.ShowDialog(this);
            }
            RefreshData();
        }

        /// <summary>
        /// Applies the limits of the settings and thins the stored copies when the database is
        /// too big (or always, when clean is set).
        /// </summary>
        private void DatabaseUpkeep(bool clean)
        {
            // Skipped entirely during long work; the next hourly tick tries again.
            if (intenceWorkIsBeingDone)
                return;
            try
            {
                // The size limit, version limit and age limit run before Clean, which otherwise
                // runs only when asked for or when the database is too big.
                if (UserSettings.UseMaxFileSize)
                    Database.VerifyFileSizes();
                Database.VerifyMaxVersions();
                if (UserSettings.UseMaxDays)
                    Database.VerifyMaxDays();
                if (clean || Database.DataBaseTooBig())
                    Database.Clean();
            }
            catch (Exception ex)
            {
                Utils.LogException("DatabaseUpkeep", ex);
            }
        }

        /// <summary>
        /// The service records versions in this process; a folder it updated that is shown, or a
        /// cleaned database, is shown again. New saved files and files too big to save pop up.
        /// </summary>
        private void RefreshTimerTick(object sender, EventArgs e)
        {
            if (intenceWorkIsBeingDone)
                return;
            try
            {
                // The list is reloaded only when the database was cleaned or the shown folder
                // needs updating, not on every tick.
                if (Database.WasDBCleanedByProcess() || Folder.DoesFolderNeedUpdate(currentPath))
                    RefreshData();
                List<string> recent = Logic.File.GetUnnotifiedRecentFiles();
                // Only one notifier of each kind is shown at a time; while it is open, new names
                // wait in the data layer's list.
                if (notifierFiles == null && recent.Count > 0)
                {
                    // The notifier gets a copy, because the returned list is the one cleared on
                    // close. With notifications off, the names are cleared at once so they are not
                    // offered again.
                    if (UserSettings.ShowNotificationsUpdatedFiles)
                        notifierFiles = ShowNotifier(new DlgTrayNotificationOneFile(new List<string>(recent)), recent);
                    else
                        recent.Clear();
                }
                List<string> big = Logic.File.GetUnnotifiedBigFiles();
                if (notifierBigFiles == null && big.Count > 0)
                {
                    // Files too big to save work the same way, with their own notifier and
                    // setting.
                    if (UserSettings.ShowNotificationsBigFiles)
                        notifierBigFiles = ShowNotifier(new DlgTrayNotificationBigFile(new List<string>(big)), big);
                    else
                        big.Clear();
                }
            }
            catch (Exception ex)
            {
                Utils.LogException("RefreshTimerTick", ex);
            }
        }

        /// <summary>
        /// The data layer keeps the unnotified files until someone clears them: that is done when
        /// their notifier closes.
        /// </summary>
        private Form ShowNotifier(Form notifier, List<string> fileNames)
        {
            notifier.FormClosed += delegate
            {
                // Clearing the list the data layer returned marks these files as notified.
                fileNames.Clear();
                // Resetting the field lets a later tick show a new notifier of this kind.
                if (notifier == notifierFiles)
                    notifierFiles = null;
                else
                    notifierBigFiles = null;
            };
            notifier.Show();
            return notifier;
        }
    }
}
