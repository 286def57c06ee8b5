/*
 * Shows the contents of one folder in a list, with each entry's backup state and icon, and runs
 * the context-menu, rename, delete and drag-and-drop actions on the selected entries. listView1
 * does not scroll itself: the control moves its Top under panel1 and keeps vScrollBar1 in step,
 * and each move is passed to mParent.SetNewTopPosition, so SetParent has to run before the list is
 * first scrolled. ListFiles fills both listView1.Items and mFiles from one list, so an item's
 * Index always finds its FileWrapper. Selection and marking are exchanged with Utils.mainForm in
 * both directions, and re-entrancy flags stop those exchanges from calling each other in a loop.
 * Every action that changes files or history ends by calling Utils.mainForm.RefreshData.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using HistoryExplorer.Client.Controls;
using HistoryExplorer.Client.Forms;
using HistoryExplorer.Client.Logic;
using HistoryExplorer.Client.Model;

using System.Threading;
using System.IO;

using File = HistoryExplorer.Client.Logic.File;

namespace HistoryExplorer.Client.Controls
{
    /// <summary>
    /// This class is the FileListControl or View.
    /// This control is used to represent the file system on screen.
    /// Provides check boxes for setting files to Active,Sub or Off.
    /// Only updates its own UI i.e. screen people are looking at.
    /// </summary>
    public partial class FileListControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// This list runs in parallel to listView1.Items: item i belongs to mFiles[i]. Every
        /// handler relies on that to turn item.Index into a wrapper. It is replaced as a whole on
        /// each ListFiles call.
        /// </summary>
        private List<FileWrapper> mFiles;  //The list provided by the database of the files to show - used for interaction. 
        /// <summary>
        /// Created in the constructor before InitializeComponent and set up by hand after it. It is
        /// added to Controls last, so it sits behind panel1 and vScrollBar1, and any part of it
        /// moved above mListTop is hidden under the header panel.
        /// </summary>
        private ListViewNF listView1; //Needed to use a subclass of ListView to catch the key strokes
        private MainForm mParent;

        /// <summary>
        /// This also matches the height of panel1 and the top of vScrollBar1. listView1.Top ranges
        /// from mListTop, when scrolled fully up, down to negative values when it is scrolled
        /// further.
        /// </summary>
        private int mListTop = 32;   //How close our list can go to the top of the form before needing to scroll to see other items.
        /// <summary>
        /// Set only by UpdateSizes, as ClientSize.Height minus mListTop. It stays 0 until the first
        /// UpdateSizes call.
        /// </summary>
        private int visibleHeight;   //height of the area in which the list can be seen
        /// <summary>
        /// Every mouse press sets this, whatever the button. ListView1MouseMove uses it, together
        /// with the button, to decide whether a drag may start.
        /// </summary>
        bool mouseIsDown = false;      //Is the mouse down

        /// <summary>
        /// Taken from Folder.Exists in ListFiles. "Include Files Of This Type" is offered only
        /// while it is true.
        /// </summary>
        bool mCurrentFolderIsIncluded;
        /// <summary>
        /// The Y of the last press in list coordinates. A drag starts only after a vertical move of
        /// more than 20 pixels from it, so for a press at Y=100 the drag starts below 80 or above
        /// 120.
        /// </summary>
        int startDragY;
        /// <summary>
        /// The folder last passed to ListFiles. A change of it resets the scroll position to the
        /// top. It also gates New Folder and Undelete, and it is the folder refreshed after a
        /// folder is deleted from disk.
        /// </summary>
        string mCurrentFolder;

        /// <summary>
        /// UpdateSizes changes listView1's size, which raises listView1.Resize and so calls
        /// UpdateSizes again. This flag makes that nested call return at once.
        /// </summary>
        bool inUpdateSizes = false;

        public FileListControl()
        {
            // Created before InitializeComponent, but configured only after it, because the setup
            // uses columnHeader1 and fileIcons, which InitializeComponent creates.
            listView1 = new ListViewNF();

            Utils.LogDebug("flc_1", "");

            InitializeComponent();

            Utils.LogDebug("flc_2", "");

            Utils.LogDebug("flc_3", "");
            listView1.BorderStyle = System.Windows.Forms.BorderStyle.None; //The borders just weren't looking right
            Utils.LogDebug("flc_3", "a");
            // One column with its header hidden. UpdateSizes keeps its width near the control's
            // width, so each row reads as a single line.
            listView1.Columns.AddRange(new[] { columnHeader1 });
            listView1.HeaderStyle = ColumnHeaderStyle.None;
            // All three image lists share fileIcons. StateImageIndex values 4, 5 and 6 in
            // SetupListViewItem therefore pick entries of that same list, and the icons added per
            // key land there too.
            listView1.LargeImageList = fileIcons;
            listView1.Location = new System.Drawing.Point(0, 32);
            listView1.Name = "listView1";
            // With scrolling off, listView1 is made as tall as its last item, and scrolling means
            // moving its Top (see UpdateScrollBar and SetListPositionFromScrollValue).
            listView1.Scrollable = false;
            listView1.Size = new System.Drawing.Size(166, 186);
            listView1.SmallImageList = fileIcons;
            listView1.StateImageList = fileIcons;
            listView1.TabIndex = 1;
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.View = System.Windows.Forms.View.Details;

            listView1.FullRowSelect = true;

            listView1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.ListView1MouseDoubleClick);
            listView1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.ListView1MouseClick);
            listView1.MouseDown += new MouseEventHandler(this.ListView1MouseDown);
            listView1.MouseUp += new MouseEventHandler(this.ListView1MouseUp);
            listView1.KeyUp += new KeyEventHandler(this.ListView1KeyUp);

            // ListView1MouseDown turns this off for a press on an item missing on disk, and
            // ListView1MouseUp turns it back on.
            listView1.LabelEdit = true;
            Utils.LogDebug("flc_4", "");
            listView1.BeforeLabelEdit += new LabelEditEventHandler(this.LabelEditBefore);
            listView1.AfterLabelEdit += new LabelEditEventHandler(this.LabelEditAfter);

            listView1.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.ItemSelectionChanged);

            listView1.Resize += new System.EventHandler(this.ListView1Resize);

            listView1.AllowDrop = true;
            // listView1.MouseDown has two handlers: ListView1MouseDown and RecordDragStart, which records
            // the drag start.
            listView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.RecordDragStart);
            listView1.DragDrop += new System.Windows.Forms.DragEventHandler(this.ListView1DragDrop);
            listView1.DragEnter += new System.Windows.Forms.DragEventHandler(this.ListView1DragEnter);
            listView1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ListView1MouseMove);
            listView1.DragOver += new System.Windows.Forms.DragEventHandler(this.ListView1DragOver);

            Utils.LogDebug("flc_5", "");
            Utils.LogDebug("flc_6", "");
            // Added after panel1 and vScrollBar1, so it stays below them in z-order.
            Controls.Add(listView1);
            Utils.LogDebug("flc_7", "");
            // Registers this instance in Utils.fileList. A second instance would replace the first
            // there.
            Utils.fileList = this;
            Utils.LogDebug("flc_8", "");
        }

        /// <summary>
        /// Runs after LabelEditBefore has set intenceWorkIsBeingDone, and clears it on every path.
        /// An edit that ends with no new label (cancelled or unchanged) renames nothing and keeps
        /// the list as it is; otherwise the finally block refreshes the list from the data.
        /// </summary>
        private void LabelEditAfter(Object sender, LabelEditEventArgs e)
        {
            if (e.Label == null)
            {
                Utils.mainForm.intenceWorkIsBeingDone = false;
                return;
            }
            try
            {
                // e.Item is an index into listView1.Items, and through the same index into mFiles.
                ListViewItem item = listView1.Items[e.Item];
                if (item.Index == -1)
                    return;

                FileWrapper fw = mFiles[item.Index];

                string old_name = fw.FileNameAndPath();
                // The new path keeps the item in the folder currently shown by the main form; only
                // the name changes, to the typed label.
                string new_name = Utils.IncludeTrailingSlash(Utils.mainForm.GetCurrentPath()) + e.Label;

                if (!fw.IsFolder())
                {
                    try
                    {
                        // A file move that throws cancels the edit without a message, unlike the
                        // folder branch below. In both cases the finally block still clears the
                        // flag and refreshes.
                        File.MoveFile(old_name, new_name);
                    }
                    catch
                    {
                        e.CancelEdit = true;
                        return;
                    }
                }
                else
                {
                    try
                    {
                        Folder.MoveFolder(old_name, new_name);
                    }
                    catch (Exception ex)
                    {
                        e.CancelEdit = true;
                        MessageBox.Show("Couldn't rename: " + ex.Message);
                        return;
                    }
                }

                // The wrapper and Tag get the new name, because the drag code builds paths from
                // item.Tag. The RefreshData call in finally then rebuilds the list anyway.
                fw.ChangeName(e.Label);
                item.Tag = e.Label;
                e.CancelEdit = false;
            }
            finally
            {
                Utils.mainForm.intenceWorkIsBeingDone = false;
                Utils.mainForm.RefreshData();
            }

        }
        /// <summary>
        /// Editing is refused for items missing on disk. The flag set at the end for an edit that
        /// starts is cleared in LabelEditAfter.
        /// </summary>
        private void LabelEditBefore(Object sender, LabelEditEventArgs e)
        {
            // The same item-to-mFiles index mapping as in LabelEditAfter.
            ListViewItem item = listView1.Items[e.Item];
            FileWrapper fw = mFiles[item.Index];

            string fullPath = fw.FileNameAndPath();

            if (fw.IsFolder())
            {
                if (!Directory.Exists(fullPath))
                {
                    e.CancelEdit = true;
                }
            }
            else
            {
                if (!System.IO.File.Exists(fullPath))
                {
                    e.CancelEdit = true;
                }
            }

            // intenceWorkIsBeingDone is set only when the edit really starts, so a refused edit
            // leaves nothing for LabelEditAfter to clear.
            if (!e.CancelEdit)
                Utils.mainForm.intenceWorkIsBeingDone = true;
        }
        /// <summary>
        /// DragOver sets no effect unless FileDrop data is present, so a drop arrives here only
        /// with a string[] of paths. They may come from this list or from another program.
        /// </summary>
        private void ListView1DragDrop(object sender, DragEventArgs e)
        {
            mouseIsDown = false;
            // Clearing mouseIsDown here ends the drag state that RecordDragStart set, so further
            // mouse moves start no new drag.
            List<string> fileList = new List<string>((string[])e.Data.GetData(DataFormats.FileDrop));

            foreach (string sfile in fileList)
            {
                string parentFolder = Utils.IncludeTrailingSlash(Utils.mainForm.GetCurrentPath());

                // This relies on ListView1DragOver having left the item under the cursor selected. A folder
                // there becomes the destination; otherwise files go into the current folder.
                if ((listView1.SelectedItems.Count > 0) && (Directory.Exists(parentFolder + listView1.SelectedItems[0].Text)))
                    parentFolder += listView1.SelectedItems[0].Text + "\\";

                // The source's file name is kept. Dropping "D:\x\a.txt" onto folder "Pics" while
                // "C:\Docs\" is shown gives "C:\Docs\Pics\a.txt"; dropped elsewhere, it gives
                // "C:\Docs\a.txt".
                string dest_file = parentFolder + Path.GetFileName(sfile);
                // The move takes the history along. A move that fails, such as onto a name that
                // exists, is shown and the other files are still moved.
                try
                {
                    if (Directory.Exists(sfile))
                        Folder.MoveFolder(sfile, dest_file);
                    else
                        File.MoveFile(sfile, dest_file);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Couldn't move " + Path.GetFileName(sfile) + ": " + ex.Message, "Move");
                }
            }

            // A single refresh covers all the moved files, including any that failed.
            Utils.mainForm.RefreshData();
        }
        /// <summary>
        /// No effect is set here; ListView1DragOver sets the effect on every move.
        /// </summary>
        private void ListView1DragEnter(object sender, DragEventArgs e)
        {
        }
        private void ListView1MouseMove(object sender, MouseEventArgs e)
        {
            // mouseIsDown is set in RecordDragStart and cleared in ListView1DragDrop. Right-button moves never
            // start a drag.
            if (!mouseIsDown || e.Button == MouseButtons.Right || e.Button == MouseButtons.None)
                return;
			
            // do we have any thing selected
            if ((Math.Abs(startDragY - e.Location.Y) > 20) && (listView1.SelectedItems.Count > 0))
            {
                // Paths are built from the current folder plus item.Tag, the real name, not the
                // displayed text.
                List<string> fileList = new List<string>();

                foreach (ListViewItem item in listView1.SelectedItems)
                {
                    var path = Utils.IncludeTrailingSlash(Utils.mainForm.GetCurrentPath());
                    string filename = path + item.Tag;
                    fileList.Add(filename);
                }
                DataObject dragData = new DataObject(DataFormats.FileDrop, fileList.ToArray());
                // Besides the list of files, the first path is also offered as plain text.
                dragData.SetData(DataFormats.StringFormat, fileList[0]);

                // DoDragDrop blocks until the drop ends or is cancelled. A drop back onto this
                // list runs ListView1DragOver and ListView1DragDrop during that call.
                listView1.DoDragDrop(dragData, DragDropEffects.Copy | DragDropEffects.Move);    
            }
        }
        /// <summary>
        /// This is the second MouseDown handler on listView1; it runs after ListView1MouseDown.
        /// </summary>
        private void RecordDragStart(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            startDragY = e.Location.Y;
            mouseIsDown = true;
        }
        private void ListView1DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.None;
            else
            {
                List<string> fileList = new List<string>((string[])e.Data.GetData(DataFormats.FileDrop));
                // The source folder is taken from the first dragged path only; the check below
                // compares the target against it.
                string source_dir = Utils.IncludeTrailingSlash(Path.GetDirectoryName(fileList[0]));

                Point p = new Point(0, 0);
                p.X = e.X;
                p.Y = e.Y;

                // DragEventArgs X and Y are screen coordinates. They are turned into listView1
                // client coordinates for GetItemAt.
                p = listView1.PointToClient(p);
                // The selection is cleared and only the item under the cursor is reselected, so
                // ListView1DragDrop can read SelectedItems[0] as the drop target. Changing the selection
                // also runs ItemSelectionChanged, which scrolls the item into view.
                listView1.SelectedItems.Clear();
                ListViewItem item = listView1.GetItemAt(p.X, p.Y);
                if (item == null)
                    return;

                // The target is the item under the cursor. If it is not a folder, its parent,
                // which is the shown folder, becomes the target instead.
                string dest_file_path = Utils.IncludeTrailingSlash(Utils.mainForm.GetCurrentPath()) + item.Tag;

                if (!Directory.Exists(dest_file_path))
                    dest_file_path = Utils.IncludeTrailingSlash(Path.GetDirectoryName(dest_file_path));

                // The drop is refused when the target folder is the folder the files came from.
                // For example, dragging "C:\Docs\a.txt" over "b.txt" in "C:\Docs" shows no drop
                // effect.
                if ((item == null) || (dest_file_path == source_dir))
                    e.Effect = DragDropEffects.None;
                else
                {
                    e.Effect = DragDropEffects.All;

                    item.Selected = true;

                    // This turns p.Y from list coordinates into coordinates measured from the top
                    // of the visible area. With Top=-68 and mListTop=32, an item point at list Y
                    // 110 becomes 110-100=10, that is 10 pixels below the header.
                    p.Y += listView1.Top - mListTop;


                    // Auto-scroll while dragging: within one font height of the top or bottom
                    // edge of a list that can still move that way, the list moves 16 pixels,
                    // clamped to the same limits as the scroll bar. The 200 ms sleep on the UI
                    // thread paces this to at most about five steps (about 80 pixels) per second.
                    // DoEvents repaints the moved list first.
                    if (p.Y <= (Font.Height) && listView1.Top < mListTop)
                    {
                        SetNewTopPosition(Math.Min(mListTop, listView1.Top + 16));
                        Application.DoEvents();
                        Thread.Sleep(200);
                    }
                    else if (p.Y >= (visibleHeight - Font.Height) && listView1.Top > visibleHeight + mListTop - listView1.Height)
                    {
                        SetNewTopPosition(Math.Max(visibleHeight + mListTop - listView1.Height, listView1.Top - 16));
                        Application.DoEvents();
                        Thread.Sleep(200);
                    }
                }
            }
        }

        /// <summary>
        /// Passes the current Top at once, so the parent lines up with the list before any
        /// scrolling.
        /// </summary>
        public void SetParent(MainForm parent)
        {
            mParent = parent;
            mParent.SetNewTopPosition(listView1.Top);
        }
        public void ListFiles(string parentFolder, List<FileWrapper> files)
        {
            // Only a change of folder resets the scroll position. Relisting the same folder keeps
            // it through the save and restore below.
            if (mCurrentFolder != parentFolder)
            {
                vScrollBar1.Value = 0;   //Reset the scroll position.
            }

            mCurrentFolder = parentFolder;

            // Recorded per listing. ListView1MouseClick reads it to decide on "Include Files Of
            // This Type".
            mCurrentFolderIsIncluded = Folder.Exists(mCurrentFolder);

            lblCurrentFolder.Text = Utils.GetLastFolderNameFromPath(parentFolder);
            lblCurrentFolder.Refresh();

            listView1.BeginUpdate();
            listView1.Items.Clear();
            // mFiles is swapped inside BeginUpdate, after Items.Clear, so the list and the
            // wrappers change together.
            mFiles = files;

            for (int i = 0; i < files.Count; i++)
            {
                string path = files[i].FileNameAndPath();

                // The item key and text are both DisplayName; NewFolderToolStripMenuItemClick
                // finds an item through that key. Tag holds RealName for building paths.
                ListViewItem item = listView1.Items.Add(files[i].DisplayName(), files[i].DisplayName(), 0);
                item.Tag = files[i].RealName();

                SetupListViewItem(listView1.Items[listView1.Items.Count - 1], files[i], path);
            }
            // Mono lays the items out (their Bounds, which UpdateSizes reads) only after EndUpdate.
            listView1.EndUpdate();

            // Selection is reapplied from the main form before sizing. The scroll value is saved
            // around UpdateSizes because UpdateScrollBar sets it to 0, and it is clamped to the
            // new Maximum when restored; setting it moves the list through
            // VScrollBar1ValueChanged.
            UpdateSelectedFiles();

            //Save the scroll position 
            int saveScroll = vScrollBar1.Value;

            //Update size in case the size of the form has changed
            UpdateSizes();

            //Restore the scroll position 
            vScrollBar1.Value = Math.Min(saveScroll, vScrollBar1.Maximum);
        }

        /// <summary>
        /// The state image comes from fileIcons: 4 for an entry in the database, 6 for a folder
        /// with a subfolder in it, and 5 for an entry missing on disk, which overrides the other
        /// two. ImageIndex 0 or 1 is the fallback icon until an ImageKey is set below.
        /// </summary>
        private void SetupListViewItem(ListViewItem item, FileWrapper file, string fullFileName)
        {
            if (file.IsInDB())
            {
                item.StateImageIndex = 4;
                item.Checked = true;
            }
            else if (file.HasSubFolderInDB())
            {
                item.StateImageIndex = 6;
                item.Checked = true;
            }

            string key = "";

            Icon ico = null;

            if (file.IsFolder())
            {
                item.ImageIndex = 0;

                key = file.FileNameAndPath();

                // For a folder, the icon key is the folder path, or the key GetPreviousIconKey
                // returns when that is not empty.
                string k = IconHandler.GetPreviousIconKey(key, IconSize.Small, false);//get their parent folder's icon if their's doesn't exsist.
                if (!string.IsNullOrEmpty(k))
                    key = k;

                ico = IconHandler.IconForFolder(key, IconSize.Small, false);

                if (!Directory.Exists(fullFileName))
                {
                    item.StateImageIndex = 5;
                    item.Checked = true;
                }
            }
            else
            {
                item.ImageIndex = 1;

                // Files are keyed by extension, so all ".txt" files share one image list entry.
                // Links are keyed by full path instead, since each link gets its own icon.
                key = Path.GetExtension(fullFileName);

                //I include lnk's and they haave their own icon handler
                if (key == ".lnk")
                {
                    ico = IconHandler.IconForLink(fullFileName);
                    key = fullFileName;
                }
                else
                {
                    ico = IconHandler.IconFromExtension(key, IconSize.Small);
                }

                if (!System.IO.File.Exists(fullFileName))
                {
                    item.StateImageIndex = 5;
                    item.Checked = true;
                }

            }

            if (ico != null)
            {
                // Each key is added once, and an icon for a key that is already there is disposed.
                // Entries stay in fileIcons across ListFiles calls, so later listings reuse them.
                if (!fileIcons.Images.ContainsKey(key))
                {
                    fileIcons.Images.Add(key, ico);
                }
                else
                {
                    ico.Dispose();
                }

                item.ImageKey = key;
            }

        }

        /// <summary>
        /// The first item's Y position inside listView1, or 0 for an empty list.
        /// </summary>
        public int GetFirstYPos()
        {
            if (listView1.Items.Count == 0)
                return 0;

            return listView1.Items[0].Position.Y;
        }
        /// <summary>
        /// The height of the first item's bounds, or 0 for an empty list.
        /// </summary>
        public int GetLineHeight()
        {
            if (listView1.Items.Count == 0)
                return 0;

            return listView1.Items[0].Bounds.Height;
        }
        private void ListView1MouseDoubleClick(object sender, MouseEventArgs e)
        {
            OpenSelected();
        }
        /// <summary>
        /// This acts only when exactly one item is selected. A ".lnk" is first turned into its
        /// target path, so a link to a folder navigates like a folder, and anything else is opened
        /// through mParent. Any exception is only logged.
        /// </summary>
        public void OpenSelected()
        {
            try
            {
                if (listView1.SelectedItems.Count == 1)
                {
                    string path = mFiles[listView1.SelectedItems[0].Index].FileNameAndPath();
                    if (path.EndsWith(".lnk"))
                    {
                        path = Utils.GetLinkTarget(path);
                    }
                    if (mFiles[listView1.SelectedItems[0].Index].IsFolder() || Directory.Exists(path))
                    {
                        mParent.SetCurrentPath(Utils.IncludeTrailingSlash(path), true);
                    }
                    else
                    {
                        mParent.OpenSelectedFiles();
                    }
                }
            }
            catch (Exception e)
            {
                Utils.Log("OpenSelected", e.Message);
            }
        }
        /// <summary>
        /// After every release the selection is sent to the main form, so clicks, Ctrl-clicks and
        /// Shift-clicks all update it.
        /// </summary>
        private void ListView1MouseUp(object sender, MouseEventArgs e)
        {
            listView1.LabelEdit = true; // F2 and the menu rename again (see ListView1MouseDown)
            SelectionChanged();
        }
        /// <summary>
        /// Among the keys, only Up and Down resend the selection. F2 renames only when a single
        /// item is selected, and LabelEditBefore may still refuse the edit.
        /// </summary>
        private void ListView1KeyUp(object sender, KeyEventArgs e)
        {
            //Keep history selection up to date with the keyboards moves.
            if ((Keys.Up == e.KeyCode) || (Keys.Down == e.KeyCode))
                SelectionChanged();

            if ((Keys.F2 == e.KeyCode) && (listView1.SelectedItems.Count == 1))
                listView1.SelectedItems[0].BeginEdit();
        }
        /// <summary>
        /// A press on blank space clears the selection and runs the same menu logic, so a
        /// right-click there offers New Folder. Mono's ListView starts a rename inside a press on
        /// a selected item and fails after LabelEditBefore refuses it there, so a press on an item
        /// missing on disk starts none.
        /// </summary>
        private void ListView1MouseDown(object sender, MouseEventArgs e)
        {
            ListViewItem item = listView1.GetItemAt(e.X, e.Y);
            // The path is looked up only when the press hit an item. A press on blank space keeps
            // LabelEdit on.
            string path = item == null ? null : mFiles[item.Index].FileNameAndPath();
            listView1.LabelEdit = item == null || Directory.Exists(path) || System.IO.File.Exists(path);

            if (item == null)
            {
                listView1.SelectedItems.Clear();
                ListView1MouseClick(sender, e);
            }
        }
         //In order to do multiple selects I need to handle the mouse myself
        private void ListView1MouseClick(object sender, MouseEventArgs e)
        { 
            // Only the right button does anything here. The counts decide which menu items are
            // shown: missingItemCount counts missing files and folders, and missingFileCount
            // counts missing files only.
            if (e.Button == MouseButtons.Right)
            {
                bool hasFolderInDB = false;
                bool hasFolderNotInDB = false;
                bool hasFileInDB = false;
                bool hasFileNotInDB = false;

                int fileCount = 0;
                int folderCount = 0;
                int missingItemCount = 0;
                int missingFileCount = 0;

                foreach (ListViewItem item in listView1.SelectedItems)
                {
                    FileWrapper file = mFiles[item.Index];
                    if (file.IsFolder())
                    {
                        folderCount++;
                        hasFolderInDB = hasFolderInDB || file.IsInDB();
                        hasFolderNotInDB = hasFolderNotInDB || !file.IsInDB();
                        if (!Directory.Exists(file.FileNameAndPath()))
                        {
                            missingItemCount++;
                        }
                    }
                    else
                    {
                        fileCount++;
                        hasFileInDB = hasFileInDB || file.IsInDB();
                        hasFileNotInDB = hasFileNotInDB || !file.IsInDB();
                        if (!System.IO.File.Exists(file.FileNameAndPath()))
                        {
                            missingItemCount++;
                            missingFileCount++;
                        }
                    }
                }

                // fileWrapper is the first selected item. The folder include, exclude and rename
                // checks below test whether it exists on disk, whichever kind of item it is.
                FileWrapper fileWrapper = null;
                if (listView1.SelectedItems.Count > 0)
                    fileWrapper = mFiles[listView1.SelectedItems[0].Index];

                // Every item is hidden first and then shown only by the rules below, so nothing
                // stays visible from an earlier menu.
                openToolStripMenuItem.Visible = false;
                exploreToolStripMenuItem.Visible = false;
                includeFolderToHistoryExplorerToolStripMenuItem.Visible = false;
                excludeFolderFromHistoryExplorerToolStripMenuItem.Visible = false;
                includeFileInBackupToolStripMenuItem.Visible = false;
                includeFilesOfThisTypeToolStripMenuItem.Visible = false;
                excludeAllFilesOfThisTypeToolStripMenuItem.Visible = false;
                excludeFileFromBackupToolStripMenuItem.Visible = false;
                renameToolStripMenuItem.Visible = false;
                deleteToolStripMenuItem.Visible = false;
                deletePermenantlyToolStripMenuItem.Visible = false;
                undeleteToolStripMenuItem.Visible = false;
                newFolderToolStripMenuItem.Visible = false;
                if (folderCount > 0)
                {
                    // Explore is shown only when a single folder and nothing else is selected.
                    exploreToolStripMenuItem.Visible = (folderCount == 1 && fileCount == 0);
                    deleteToolStripMenuItem.Visible = true;
                    if (hasFolderInDB)
                    {
                        if (Directory.Exists(fileWrapper.FileNameAndPath()))
                            excludeFolderFromHistoryExplorerToolStripMenuItem.Visible = true;
                    }
                    if (hasFolderNotInDB)
                    {
                        if (Directory.Exists(fileWrapper.FileNameAndPath()))
                            includeFolderToHistoryExplorerToolStripMenuItem.Visible = true;
                    }
                    if (folderCount == 1 && fileCount == 0 && Directory.Exists(fileWrapper.FileNameAndPath()))
                    {
                        renameToolStripMenuItem.Visible = true;
                    }
                }
                if (fileCount > 0)
                {
                    // Every selected file is gone from disk. Then only Delete Permanently is
                    // offered, since open, delete, include and exclude need the file.
                    if (fileCount == missingFileCount)
                    {
                        deletePermenantlyToolStripMenuItem.Visible = true;
                    }
                    else
                    {
                        openToolStripMenuItem.Visible = true;

                        deleteToolStripMenuItem.Visible = true;

                        if (hasFileNotInDB)
                        {
                            includeFileInBackupToolStripMenuItem.Visible = true;
                            // Including a whole file type needs a single selected file and a
                            // current folder that is in the backup.
                            if (mCurrentFolderIsIncluded && fileCount == 1 && folderCount == 0)
                            {
                                includeFilesOfThisTypeToolStripMenuItem.Visible = true;
                            }
                        }
                        if (hasFileInDB)
                        {
                            excludeFileFromBackupToolStripMenuItem.Visible = true;
                            if (fileCount == 1 && folderCount == 0)
                            {
                                excludeAllFilesOfThisTypeToolStripMenuItem.Visible = true;
                            }
                        }

                        if (fileCount == 1 && folderCount == 0)
                        {
                            renameToolStripMenuItem.Visible = true;
                        }
                    }
                }

                // New Folder appears only for a press on empty space, and only when the shown
                // folder exists on disk.
                if ((fileCount == 0) && (folderCount == 0) && Directory.Exists(mCurrentFolder))
                {
                    newFolderToolStripMenuItem.Visible = true;
                }

                // Undelete appears whenever at least one selected item is missing on disk, next to
                // the other items.
                if ((missingItemCount > 0) && Directory.Exists(mCurrentFolder))
                {
                    undeleteToolStripMenuItem.Visible = true;
                }

                // The menu opens at the click point of whichever control raised the click, either
                // listView1 or this control through FileListControlMouseClick. It opens even when
                // every item is hidden.
                FileListMenu.Show(((Control)sender), e.Location);
            }
        }
        private void ListView1Resize(object sender, EventArgs e)
        {
            UpdateSizes();
        }
        
        void VScrollBar1ValueChanged(object sender, EventArgs e)
        {
            SetListPositionFromScrollValue();
        }

        /// <summary>
        /// Worked example: with Maximum 500, visibleHeight and LargeChange both 300, toplimit is 32
        /// minus Value. At Value 0 Top becomes 33. At Value 200, toplimit is -168, which equals
        /// bottomlimit2 (300+32-500), so the last item's bottom meets the bottom of the visible
        /// area.
        /// </summary>
        private void SetListPositionFromScrollValue()
        {
            //0 value is all way up
            //maximum is hiding everything
            //therefore, the higher the scroll value the higher up the screen the list should be
            //This equation calculates the list offset from the top of the form (toplimit) with the use of a 
            //linear equation. 
            //I have to scale to fit the values between largest and smallest.
            if (listView1.Items.Count == 0)
                return;

            int toplimit = mListTop - (vScrollBar1.Maximum - visibleHeight) * vScrollBar1.Value / (vScrollBar1.Maximum - vScrollBar1.LargeChange);
            int bottomlimit = listView1.Items[listView1.Items.Count -1].Bounds.Bottom;
            int bottomlimit2 = visibleHeight + mListTop - bottomlimit;
            toplimit = Math.Max( bottomlimit2,toplimit);
            toplimit = Math.Min(toplimit, mListTop);
            listView1.Top = toplimit + 1;
            mParent.SetNewTopPosition(listView1.Top); //Make sure everyone else is up to date
        }
        /// <summary>
        /// This is re-entered through the Resize events it causes; inUpdateSizes blocks that.
        /// </summary>
        private void UpdateSizes()
        {
            if (inUpdateSizes)
                return;

            inUpdateSizes = true;

            //Make the width of the list the width of this control
            listView1.Width = Width;
            listView1.Left = 0;
            //Calculate the area available that the list can be seen
            visibleHeight = ClientSize.Height - mListTop;
            if (listView1.Height < visibleHeight) //If the size of the list is smaller than what's available to see, make the list take the whole window
                listView1.Height = visibleHeight;
            // 20 pixels are kept free for the 16-pixel scroll bar. With a client width of 252 the
            // column is 232 wide.
            columnHeader1.Width = this.ClientSize.Width - 20;
            // Mono does not move an anchored control while it is hidden, so the bar is placed here.
            vScrollBar1.SetBounds(ClientSize.Width - vScrollBar1.Width, mListTop, vScrollBar1.Width, visibleHeight);

            //Update the scroll bar to be the correct size
            UpdateScrollBar();

            inUpdateSizes = false;
        }
        /// <summary>
        /// The list's Height is set to the last item's bottom, which overrides the minimum that
        /// UpdateSizes set just before.
        /// </summary>
        private void UpdateScrollBar()
        {
            if (listView1.Items.Count > 0)
            {
                /*Have to work out the bottom of the list 
                 * This works for small and large.  I have no
                 * clue why it works for small. @:)
                 * */
                int last_item_heigh = listView1.Items[listView1.Items.Count - 1].Bounds.Bottom;



                /*I need to resize the list, because I add 
                 * one or more new items, the list's location has not been updated,
                 * to resize, otherewise the next item down hangs below the bottom of the list.
                 */
                listView1.Height = last_item_heigh;

                //This list is longer than the visable area, need to use a scroll bar.
                if (last_item_heigh > visibleHeight)
                {
                    // Maximum is the full list height and LargeChange is the visible height. With
                    // a list bottom of 500 and 300 visible, SmallChange is 30 and the reachable
                    // values run from 0 to 201. SetListPositionFromScrollValue is called directly
                    // because setting Value to 0 raises no ValueChanged if it was 0 already.
                    vScrollBar1.Visible = true;
                    vScrollBar1.Maximum = last_item_heigh;
                    vScrollBar1.Value = 0;
                    vScrollBar1.SmallChange = visibleHeight / 10;
                    vScrollBar1.LargeChange = visibleHeight;

                    SetListPositionFromScrollValue();
                }
                else
                {
                    // A list that fits is shown from the top with the bar hidden. Its Top is not
                    // changed here.
                    vScrollBar1.Value = 0;
                    vScrollBar1.Visible = false;
                }
            }
            else
            {
                vScrollBar1.Value = 0;
                vScrollBar1.Visible = false;
            }
        }

        private void FileListControlResize(object sender, EventArgs e)
        {
            UpdateSizes();
        }

        private void Panel1DoubleClick(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// The dialog asks whether subfolders are included. Each selected folder is added on its
        /// own, so one failure shows a message and the loop goes on; a single RefreshData follows.
        /// </summary>
        private void AddFolderToHistoryExplorerToolStripMenuItemClick(object sender, EventArgs e)
        {
            DlgIncludeFolder f = new DlgIncludeFolder();
            if(DialogResult.OK == f.ShowDialog())
            {
                Utils.mainForm.Refresh();
                foreach (ListViewItem item in listView1.SelectedItems)
                {
                    string path = mFiles[item.Index].FileNameAndPath();
 
                    try
                    {
                        Folder.AddFolder(path, f.includeSubfolders, false);
                    }
                    catch
                    {
                        MessageBox.Show("Failed to add folder. Please try again.");
                    }

                }
                Utils.mainForm.RefreshData();
            }
        }
        /// <summary>
        /// Same flow as the include handler, but with Folder.ExcludeFolder.
        /// </summary>
        private void RemoveFolderFromHistoryExplorerToolStripMenuItemClick(object sender, EventArgs e)
        {
            DlgExcludeFolder f = new DlgExcludeFolder();
            if (DialogResult.OK == f.ShowDialog())
            {
                Utils.mainForm.Refresh();
                foreach (ListViewItem item in listView1.SelectedItems)
                {
                    string path = mFiles[item.Index].FileNameAndPath();
                    
                    try
                    {
                        Folder.ExcludeFolder(path, f.includeSubfolders);
                    }
                    catch
                    {
                        MessageBox.Show("Failed to delete folder. Please try again.");
                    }
                }
                Utils.mainForm.RefreshData();
            }
        }

        void OpenToolStripMenuItemClick(object sender, EventArgs e)
        {
            OpenSelectedFiles();
        }
        private void OpenSelectedFiles()
        {
            mParent.OpenSelectedFiles();
        }

        /// <summary>
        /// Every item whose trimmed text equals the name is marked, so equal display names all get
        /// marked.
        /// </summary>
        public void SetMarkedFile(string fileName)
        {
            foreach (ListViewItem item in listView1.Items)
            {
                if (item.Text.Trim() == fileName)
                {
                    SetMarkedItem(item);
                }
            }
        }
        private void SetMarkedItem(ListViewItem item)
        {
            listView1.SetMarkedItem(item);
        }

        /// <summary>
        /// Static, so it is shared by all instances. While SelectionChanged runs, it makes
        /// UpdateSelectedFiles and UpdateMarkedFiles return at once, so a call back from the main
        /// form changes nothing.
        /// </summary>
        static bool inSelectedListItemChanged = false;

        bool inUpdateSelectedFiles = false;
        bool inUpdateMarkedFiles = false;


        /// <summary>
        /// Selection is rebuilt from Utils.mainForm.selectedFileEvents by matching trimmed item
        /// text to DisplayName. The flag stops SelectionChanged from sending this selection back,
        /// and setting Selected runs ItemSelectionChanged, which scrolls the item into view.
        /// </summary>
        public void UpdateSelectedFiles()
        {
            if (inSelectedListItemChanged)
                return;

            if (inUpdateSelectedFiles || inUpdateMarkedFiles)
                return;

            inUpdateSelectedFiles = true;

            foreach (ListViewItem item in listView1.Items)
            {
                item.Selected = false;
            }

            if (Utils.mainForm.selectedFileEvents != null)
            {
                foreach (FileState fe in Utils.mainForm.selectedFileEvents)
                {
                    foreach (ListViewItem item in listView1.Items)
                    {
                        if (item.Text.Trim() == fe.mFileWrapper.DisplayName())
                        {
                            item.Selected = true;
                        }
                    }
                }
            }
            // Called while inUpdateSelectedFiles is still set, so UpdateMarkedFiles skips its own
            // redraw and the one below runs instead.
            UpdateMarkedFiles();
            if (listView1.Items.Count > 0)
            {
                listView1.RedrawItems(0, 0, false);
            }

            inUpdateSelectedFiles = false;
        }

        /// <summary>
        /// A null markedFileEvents list leaves the marks as they are, while an empty one clears
        /// them. Each matching item is marked through SetMarkedFile, which scans all items again by
        /// name.
        /// </summary>
        public void UpdateMarkedFiles()
        {
            if (inSelectedListItemChanged)
                return;

            if (inUpdateMarkedFiles)
                return;

            if (Utils.mainForm.markedFileEvents == null)
                return;

            inUpdateMarkedFiles = true;

            if (Utils.mainForm.markedFileEvents.Count == 0)
            {
                listView1.ClearMarkedItem();
            }
            foreach (FileState fe in Utils.mainForm.markedFileEvents)
            {
                foreach (ListViewItem item in listView1.Items)
                {
                    if (item.Text.Trim() == fe.mFileWrapper.DisplayName())
                    {
                        SetMarkedFile(item.Text.Trim());
                    }
                }
            }
            if (listView1.Items.Count > 0)
            {
                if (!inUpdateSelectedFiles)
                {
                    listView1.RedrawItems(0, 0, false);
                }
            }

            inUpdateMarkedFiles = false;
        }

        /// <summary>
        /// Unless exactly Control or exactly Shift is held, the main form's selection is cleared
        /// first; otherwise new states are added to it. Each selected item adds the last entry of
        /// its GetStates list, and items with no states add nothing.
        /// </summary>
        private void SelectionChanged()
        {
            if (inSelectedListItemChanged || inUpdateSelectedFiles)
                return;

            inSelectedListItemChanged = true;
            if (Control.ModifierKeys != Keys.Control && Control.ModifierKeys != Keys.Shift)
                Utils.mainForm.selectedFileEvents.Clear();

            if (listView1.SelectedItems.Count > 0)
            {
                foreach (ListViewItem item in listView1.SelectedItems)
                {
                    List<FileState> states = mFiles[item.Index].GetStates();
                    if (states != null && states.Count > 0)
                    {
                        FileState fileState = states[states.Count - 1];
                        Utils.mainForm.AddSelectedFileState(fileState);
                    }
                }
            }
            Utils.mainForm.UpdateSelectedFiles();

            inSelectedListItemChanged = false;
        }

        /// <summary>
        /// Only items that become selected are handled. The visible part of the list, in list
        /// coordinates, runs from mListTop-Top to visibleHeight+mListTop-Top.
        /// </summary>
        private void ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            if (!e.IsSelected)
                return;

            /*If scrolled off to the top then bring it down a bit, if scrolled off the bottom, 
             * then bring it up.
             * the MaxMin is just to make sure the items don't go off the top or bottom of the screen
            */


            Rectangle bounds = e.Item.Bounds;
            if (bounds.Top < (mListTop - listView1.Top))
            {
                // This aligns the item's top with the bottom of the header. With Top=-68 the
                // visible part starts at 100, so an item at 80 gives a new Top of 32-80 = -48.
                SetNewTopPosition(listView1.Top + mListTop - listView1.Top - e.Item.Bounds.Top);
            }
            else
            { 
                bounds = e.Item.Bounds;
                // This aligns the item's bottom with the bottom of the visible area. With
                // visibleHeight 300 and Top 32, an item whose bottom is at 340 gives a new Top of
                // 32-340+300 = -8.
                if (bounds.Bottom > (visibleHeight + mListTop - listView1.Top))
                    SetNewTopPosition(listView1.Top - e.Item.Bounds.Bottom + (visibleHeight + mListTop - listView1.Top));
                
            }
            
        }

        /// <summary>
        /// This is the inverse of SetListPositionFromScrollValue. With Maximum 500 and 300 visible,
        /// the value is 32 minus Top, so Top -48 gives 80, clamped to the bar's range. Setting
        /// Value raises ValueChanged, so SetListPositionFromScrollValue then recomputes and clamps
        /// Top from that value.
        /// </summary>
        private void SetNewTopPosition(int newTop)
        {
            if (newTop > mListTop)
                newTop = 0;

            listView1.Top = newTop;
            int newvalue = (mListTop - listView1.Top) * (vScrollBar1.Maximum - vScrollBar1.LargeChange) / (vScrollBar1.Maximum - visibleHeight);
            newvalue = Math.Max(newvalue, vScrollBar1.Minimum);
            newvalue = Math.Min(newvalue, vScrollBar1.Maximum);
            vScrollBar1.Value = newvalue;
            mParent.SetNewTopPosition(listView1.Top); //Make sure everyone else is up to date

        }

        /// <summary>
        /// Uses the first selected item; the menu offers Explore only when a single folder is
        /// selected.
        /// </summary>
        void ExploreToolStripMenuItemClick(object sender, EventArgs e)
        {
            mParent.SetCurrentPath(Utils.IncludeTrailingSlash(mFiles[listView1.SelectedItems[0].Index].FileNameAndPath()), true);
        }
        /// <summary>
        /// After confirmation, each selected file first has its history deleted and is then
        /// recorded as excluded by folder and real name. The try encloses the whole loop, so the
        /// first failure skips the rest, and RefreshData runs either way.
        /// </summary>
        void ExcludeFileFromBackupToolStripMenuItemClick(object sender, EventArgs e)
        {
            if (DialogResult.OK == (MessageBox.Show("This file will no longer be backuped by History Explorer.\nAll the history information for this file will be deleted from History Explorer.\nThe file will not be deleted from your hard drive.", "Exclude file", MessageBoxButtons.OKCancel)))
            {
                try
                {
                    Utils.mainForm.Refresh();
                    foreach (ListViewItem item in listView1.SelectedItems)
                    {
                        string path = mFiles[item.Index].FileNameAndPath();
                        File.DeleteFilePermenently(path);
                        File.ExcludeSpecificFile(mFiles[item.Index].Path(), mFiles[item.Index].RealName());
                    }
                }
                catch
                {
                    MessageBox.Show("Please try again");
                }
                Utils.mainForm.RefreshData();
            }

        }
        /// <summary>
        /// The filter is removed by lower-cased extension. The menu offers this only for a single
        /// selected file, so the loop normally runs once.
        /// </summary>
        void ExcludeAllFilesOfThisTypeToolStripMenuItemClick(object sender, EventArgs e)
        {
            if (DialogResult.OK != (MessageBox.Show("Files of this type will no longer be saved by History Explorer.\nAll the history information for these files will be deleted from History Explorer.\nThe current versions of the files will not be deleted from your hard drive.", "Exclude file", MessageBoxButtons.OKCancel)))
                return;

            foreach (ListViewItem item in listView1.SelectedItems)
            {
                string ext = Path.GetExtension(mFiles[item.Index].RealName()).ToLower(); // filters are matched in lower case
                Utils.mainForm.Refresh();
                Filter.RemoveFilter(ext, true);
            }
            Utils.mainForm.RefreshData();
        }
        /// <summary>
        /// DoEvents lets the screen repaint after the menu closes before the wait cursor shows.
        /// Each file is marked as included and then added; the first exception stops the loop, and
        /// RefreshData runs inside the using so the cursor stays until the reload ends.
        /// </summary>
        void IncludeFileInBackupToolStripMenuItemClick(object sender, EventArgs e)
        {
            Application.DoEvents();
            using (new WaitCursor())
            {
                try
                {
                    foreach (ListViewItem item in listView1.SelectedItems)
                    {
                        string path = mFiles[item.Index].FileNameAndPath();
                        File.IncludeSpecificFile(mFiles[item.Index].Path(), mFiles[item.Index].RealName());
                        File.AddNewFile(mFiles[item.Index].Path(), mFiles[item.Index].RealName());

                    }
                }
                catch
                {
                    MessageBox.Show("Please try again.");
                }
                Utils.mainForm.RefreshData();
            }
        }
        /// <summary>
        /// Adds a filter for the lower-cased extension with the category "Other". No exception is
        /// caught here.
        /// </summary>
        void IncludeFilesOfThisTypeToolStripMenuItemClick(object sender, EventArgs e)
        {
            Application.DoEvents();
            using (new WaitCursor())
            {
                foreach (ListViewItem item in listView1.SelectedItems)
                {
                    string ext = Path.GetExtension(mFiles[item.Index].RealName()).ToLower(); // filters are matched in lower case
                    Utils.mainForm.Refresh();
                    Filter.AddFilter(ext, "Other", true);
                }
                Utils.mainForm.RefreshData();
            }
        }

        void DeleteToolStripMenuItemClick(object sender, EventArgs e)
        {
            DeleteSelected();
        }

        /// <summary>
        /// Two paths: if any selected item has history (in the database itself or through a
        /// subfolder), DlgDeleteFile chooses whether history, the item on disk, or both are
        /// deleted, and errors are collected into one message. Otherwise a plain Yes/No
        /// confirmation deletes from disk and shows each error. Both paths end with the folder
        /// refresh below, even after a cancel.
        /// </summary>
        public void DeleteSelected()
        {
            bool containsHistoryItem = false;
            int fileCount = 0;
            int folderCount = 0;

            if (listView1 == null)
                return;

            if (listView1.SelectedItems.Count == 0)
                return;

            foreach (ListViewItem item in listView1.SelectedItems)
            {
                FileWrapper fw = mFiles[item.Index];

                // For a folder, a subfolder in the database is enough to need the history dialog.
                containsHistoryItem = containsHistoryItem || fw.IsInDB() || fw.HasSubFolderInDB();

                if (fw.IsFolder())
                {
                    folderCount++;
                }
                else
                {
                    fileCount++;
                }
            }

            if (containsHistoryItem)
            {
                DlgDeleteFile f = new DlgDeleteFile(fileCount, folderCount);

                if (DialogResult.OK == f.ShowDialog())
                {
                    using (new WaitCursor())
                    {
                        bool hadAnError = false;

                        foreach (ListViewItem item in listView1.SelectedItems)
                        {
                            FileWrapper fw = mFiles[item.Index];
                            string path = fw.FileNameAndPath();

                            // History is deleted before the disk item, and each step fails on its
                            // own without stopping the other items.
                            if (f.deleteHistory)
                            {
                                try
                                {
                                    if (fw.IsFolder())
                                    {
                                        Folder.DeleteFolderPermenently(path, true);
                                    }
                                    else
                                    {
                                        File.DeleteFilePermenently(path);
                                    }
                                }
                                catch
                                {
                                    hadAnError = true;
                                }
                            }
                            if (f.deleteWindowsFile)
                            {
                                try
                                {
                                    if (fw.IsFolder())
                                    {
                                        Directory.Delete(path, true);

                                        // Folder.UpdateFolder on the shown folder runs after each
                                        // folder deleted from disk.
                                        Folder.UpdateFolder(mCurrentFolder);
                                    }
                                    else
                                    {
                                        System.IO.File.Delete(path);
                                    }
                                }
                                catch
                                {
                                    hadAnError = true;
                                }
                            }
                        }
                        if (hadAnError)
                            MessageBox.Show("One or more items were not deleted. Please try again.");
                    }
                }
            }
            else
            {
                /*This is for messing with a basic install. Only people that install with this
                 * application will be able to add folders.
                 * If they do they will get a proper dialog that asks about delete history this is
                 * is available to all to make sure that it can be properly managed.
                */
                string sConfirm = "Are you sure you want to delete these " + listView1.SelectedItems.Count.ToString() + " items?";

                // For three items the message reads "Are you sure you want to delete these 3
                // items?"; a single item gets the singular wording.
                if (listView1.SelectedItems.Count == 1)
                    sConfirm = "Are you sure you want to delete this item?";

                if (DialogResult.Yes == (MessageBox.Show(sConfirm, "Delete", MessageBoxButtons.YesNo)))
                {
                    using (new WaitCursor())
                    {
                        foreach (ListViewItem item in listView1.SelectedItems)
                        {
                            FileWrapper fw = mFiles[item.Index];
                            string path = fw.FileNameAndPath();

                            try
                            {
                                if (fw.IsFolder())
                                {
                                    System.IO.Directory.Delete(path, true);
                                }
                                else
                                {
                                    System.IO.File.Delete(path);
                                }
                            }
                            catch (Exception Ex)
                            {
                                MessageBox.Show(Ex.Message, "Error");
                            }
                        }
                    }
                }
            }
            // Runs after every path, including a cancelled dialog. Errors from UpdateFolder are
            // ignored so that the list still reloads.
            using (new WaitCursor())
            {
                try
                {
                    Folder.UpdateFolder(Utils.mainForm.GetCurrentPath());
                }
                catch
                {

                }
                Utils.mainForm.RefreshData();
            }
        }

        /// <summary>
        /// Only history is deleted, nothing on disk. The menu offers this when every selected file
        /// is missing. Here UpdateFolder is not wrapped in a try.
        /// </summary>
        void DeletePermenantlyToolStripMenuItemClick(object sender, EventArgs e)
        {
            string strConfirmation = "Are you sure you want to delete these " + listView1.SelectedItems.Count.ToString() + " items?";

            if (listView1.SelectedItems.Count == 1)
                strConfirmation = "Are you sure you want to delete this item?";

            if (DialogResult.Yes == (MessageBox.Show(strConfirmation, "Delete", MessageBoxButtons.YesNo)))
            {
                bool hadAnError = false;

                foreach (ListViewItem item in listView1.SelectedItems)
                {
                    FileWrapper fw = mFiles[item.Index];
                    string path = fw.FileNameAndPath();

                    try
                    {
                        if (fw.IsFolder())
                        {
                            Folder.DeleteFolderPermenently(path, true); 
                        }
                        else
                        {
                            File.DeleteFilePermenently(path);
                        }
                    }
                    catch
                    {
                        hadAnError = true;
                    }
                }
                if (hadAnError)
                    MessageBox.Show("One or more items were not deleted. Please try again.");


                Folder.UpdateFolder(Utils.mainForm.GetCurrentPath());
                Utils.mainForm.RefreshData();
            }

        }
        /// <summary>
        /// Each item is undeleted on its own, and failures are ignored. A folder is then updated by
        /// its own path, and the shown folder is updated last.
        /// </summary>
        void UndeleteToolStripMenuItemClick(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listView1.SelectedItems)
            {
                try
                {
                    FileWrapper fw = mFiles[item.Index];
                    string path = fw.FileNameAndPath();
                    if (fw.IsFolder())
                    {
                        Folder.Undelete(path);
                        Folder.UpdateFolder(path);
                    }
                    else
                    {
                        File.Undelete(fw);
                    }
                }
                catch
                {
                }
            }
            try
            {
                Folder.UpdateFolder(Utils.mainForm.GetCurrentPath());
            }
            catch
            {
            }
            Utils.mainForm.RefreshData();
        }
        /// <summary>
        /// Needs at least one selected item. BeginEdit runs LabelEditBefore, which can still refuse
        /// the rename.
        /// </summary>
        void RenameToolStripMenuItemClick(object sender, EventArgs e)
        {
            listView1.SelectedItems[0].BeginEdit();
        }

        /// <summary>
        /// A click on the control outside listView1 clears the selection and runs the menu logic.
        /// With nothing selected, a right-click there offers only New Folder.
        /// </summary>
        void FileListControlMouseClick(object sender, MouseEventArgs e)
        {
            listView1.SelectedItems.Clear();
            ListView1MouseClick(sender, e);
        }

        /// <summary>
        /// The first free name is taken: "New Folder", then "New Folder(1)", "New Folder(2)" and so
        /// on. If the first two exist, the loop tries "(1)", then "(2)", and creates "New
        /// Folder(2)".
        /// </summary>
        void NewFolderToolStripMenuItemClick(object sender, EventArgs e)
        {
            string folder = Utils.IncludeTrailingSlash(Utils.mainForm.GetCurrentPath()) + "New Folder";
            string additional = "";
            int count = 1;
            while (Directory.Exists(folder + additional))
            {
                additional = "(" + count.ToString() + ")";
                count++;
            }
            Directory.CreateDirectory(folder + additional);
            Utils.GiveUserAccess(folder + additional);

            listView1.SelectedItems.Clear();

            Utils.mainForm.RefreshData();

            // After RefreshData the new folder is found through the item key, which ListFiles sets
            // to DisplayName. It is selected so that the rename below edits it.
            listView1.Items[Utils.GetLastFolderNameFromPath(folder + additional)].Selected = true;

            RenameToolStripMenuItemClick(sender, e);

        }
        
        private void FileListControlKeyDown(object sender, KeyEventArgs e)
        {
        }

    }
}
