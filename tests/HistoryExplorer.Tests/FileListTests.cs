/*
 * Drives the client's file list the way a user would. ClientTests.Open shows MainForm on a folder,
 * Select marks rows, Menu clicks the FileListControl's private menu items, and ClientTests.Raise
 * calls the list's protected event methods. Dialogs block the click that opens them, so each
 * Answer timer must be started before the Menu or Raise call that shows its dialog. Results are
 * checked on disk, through version counts read from a fresh Data, and through the list's rows.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HistoryExplorer.Client;
using HistoryExplorer.Client.Controls;
using HistoryExplorer.DataHandler;
using Xunit;

namespace HistoryExplorer.Tests
{
    /// <summary>
    /// Including and excluding folders and the file list's own actions, through its menu and its
    /// list's events, behind the licence check.
    /// </summary>
    public class FileListTests
    {
        static ListViewItem Item(MainForm form, string name)
        {
            // First throws if no row carries that text, so a missing row fails the test at this
            // point.
            return ClientTests.List(form).Items.Cast<ListViewItem>().First(i => i.Text == name);
        }

        static void Select(MainForm form, string name)
        {
            // Every row's Selected is set, so at most the named row stays selected. A null name
            // clears the selection.
            foreach (ListViewItem item in ClientTests.List(form).Items)
                item.Selected = item.Text == name;
        }

        /// <summary>Clicks an item of the file list's menu with name selected.</summary>
        static void Menu(MainForm form, string name, string menuItem)
        {
            Select(form, name);
            // PerformClick runs the menu handler synchronously, including any modal dialog it
            // opens. The pump then lets the list and form redraw and reload.
            ClientTests.Field<ToolStripMenuItem>(ClientTests.Field<FileListControl>(form, "fileList"), menuItem).PerformClick();
            ClientTests.Pump();
        }

        /// <summary>
        /// When the dialog named (or titled) name opens, sets the check boxes or radio buttons whose
        /// text starts with check, then clicks button. The timer stops once it has answered.
        /// </summary>
        static Timer Answer(string name, string button, string check = null, bool tick = true)
        {
            // A Windows Forms timer ticks through the message loop, so it still fires while a
            // modal dialog runs its own loop inside the click.
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                // Dialogs are matched by their Name or by their caption, such as "Information".
                // Only a visible form counts, so the timer keeps waiting until the dialog is
                // actually shown.
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => (f.Name == name || f.Text == name) && f.Visible);
                if (form == null)
                    return;
                timer.Stop();
                // Only the form's top-level controls are scanned. Checked is set by reflection, so
                // check boxes and radio buttons are handled alike, and tick false clears them.
                foreach (Control c in form.Controls)
                    if (check != null && c.Text.StartsWith(check))
                        c.GetType().GetProperty("Checked").SetValue(c, tick);
                // When no button has that text, setting DialogResult closes the modal form: Yes
                // for "Yes", and OK for any other text.
                Button b = form.Controls.OfType<Button>().FirstOrDefault(c => c.Text == button);
                if (b != null)
                    b.PerformClick();
                else
                    form.DialogResult = button == "Yes" ? DialogResult.Yes : DialogResult.OK;
            };
            timer.Start();
            return timer;
        }

        static int Versions(string file)
        {
            // A new Data is opened per count, so the count reads what has been committed. A file
            // that has no events gives 0.
            using (Data data = new Data(false))
                return data.GetFileEvents(file).Count;
        }

        static void WaitFor(Func<bool> check)
        {
            // Polls for up to 20 seconds while pumping messages. The final assert then turns a
            // timeout into a failure.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!check() && DateTime.Now < end)
                ClientTests.Pump(100);
            Assert.True(check());
        }

        static bool TreeLists(MainForm form, string folder)
        {
            Func<TreeNodeCollection, bool> find = null;
            // The lambda calls itself through find, so find must be declared before it is
            // assigned. Node paths carry no trailing slash, so it is trimmed from folder for the
            // comparison.
            find = nodes => nodes.Cast<TreeNode>().Any(n => ShellOperations.GetFilePath(n) == folder.TrimEnd('/') || find(n.Nodes));
            return find(ClientTests.Field<TreeView>(form, "folderTree").Nodes);
        }

        [Fact]
        public void IncludingAFolderWithSubfoldersRecordsItsFilesAndTheServiceWatchesIt()
        {
            string parent = TestEnv.NewFolder();
            string x = parent + "inc/";
            Directory.CreateDirectory(x + "sub");
            foreach (string f in new[] { "a.txt", "b.txt", "sub/c.txt" })
                File.WriteAllText(x + f, f);
            UserSettings.MinFileDiffTime = 0;
            UserSettings.ShowHETreeView = true;
            MainForm form = ClientTests.Open(parent);
            try
            {
                // Include subfolders is ticked, so a.txt, b.txt and sub/c.txt each get one
                // version.
                Answer("DlgIncludeFolder", "OK", "Include subfolders");
                Menu(form, "inc", "includeFolderToHistoryExplorerToolStripMenuItem");
                Assert.Equal(new[] { 1, 1, 1 }, new[] { "a.txt", "b.txt", "sub/c.txt" }.Select(f => Versions(x + f)));
                Assert.True(TreeLists(form, x));

                // The pause puts the next write's time more than a second after the first
                // version's.
                System.Threading.Thread.Sleep(1100);
                File.WriteAllText(x + "a.txt", "changed");
                // No UpdateFolder is called here: the second version has to come from the watching
                // side reacting to the write.
                WaitFor(() => Versions(x + "a.txt") == 2);

                form.SetCurrentPath(x, true);
                Assert.True(ClientTests.List(form).Height >= ClientTests.List(form).Items.Cast<ListViewItem>().Max(i => i.Bounds.Bottom)); // every row shows
                Answer("DlgExcludeFolder", "OK", "Exclude subfolders");
                // Excluding sub with its subfolders drops c.txt's history. A later write stays
                // unrecorded, while a.txt keeps its two versions.
                Menu(form, "sub", "excludeFolderFromHistoryExplorerToolStripMenuItem");
                Assert.Equal(0, Versions(x + "sub/c.txt"));
                File.WriteAllText(x + "sub/c.txt", "changed");
                ClientTests.Pump(1500);
                Assert.Equal(0, Versions(x + "sub/c.txt"));
                Assert.Equal(2, Versions(x + "a.txt"));
            }
            finally
            {
                UserSettings.ShowHETreeView = false;
                form.Close();
            }
        }

        [Fact]
        public void WithoutSubfoldersOnlyTheFolderIsAddedAndAFolderThatCannotBeReadAddsNothing()
        {
            string parent = TestEnv.NewFolder();
            Directory.CreateDirectory(parent + "one/sub");
            File.WriteAllText(parent + "one/a.txt", "a");
            File.WriteAllText(parent + "one/sub/c.txt", "c");
            Directory.CreateDirectory(parent + "gone");
            MainForm form = ClientTests.Open(parent);
            try
            {
                // tick is false, so Include subfolders is cleared, and only one/a.txt is recorded.
                Answer("DlgIncludeFolder", "OK", "Include subfolders", false);
                Menu(form, "one", "includeFolderToHistoryExplorerToolStripMenuItem");
                Assert.Equal(1, Versions(parent + "one/a.txt"));
                Assert.Equal(0, Versions(parent + "one/sub/c.txt"));

                Directory.Delete(parent + "gone"); // listed, then gone before the user includes it
                Answer("DlgIncludeFolder", "OK");
                // The timer stops itself once it finds the dialog, so Enabled being false
                // afterwards shows the message appeared.
                Timer message = Answer("Information", "OK");
                Menu(form, "gone", "includeFolderToHistoryExplorerToolStripMenuItem");
                Assert.False(message.Enabled); // the message was shown and answered
                using (Data data = new Data(false))
                    Assert.DoesNotContain(parent + "gone/", data.GetAllFolderNames(false));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void RenamingAndDraggingOntoAFolderKeepTheVersions()
        {
            string x = TestEnv.NewFolder("a.txt", "b.txt", "c.txt", "d.txt");
            Directory.CreateDirectory(x + "dest");
            Directory.CreateDirectory(x + "sub");
            File.WriteAllText(x + "dest/c.txt", "theirs");
            using (Data data = new Data(false))
            {
                // The folder is added with its first flag set. The UpdateFolder call then brings
                // in dest and sub as well.
                data.AddNewFolder(x, true, true);
                data.UpdateFolder(x, true, false); // adds the subfolder
            }
            MainForm form = ClientTests.Open(x);
            try
            {
                Select(form, "a.txt");
                int index = Item(form, "a.txt").Index;
                ClientTests.Raise(ClientTests.List(form), "OnBeforeLabelEdit", new LabelEditEventArgs(index, "a.txt"));
                // Raising the before and after edits with the new label r.txt renames the file on
                // disk and moves its history with it.
                ClientTests.Raise(ClientTests.List(form), "OnAfterLabelEdit", new LabelEditEventArgs(index, "r.txt"));
                Assert.True(File.Exists(x + "r.txt"));
                Assert.Equal(0, Versions(x + "a.txt"));
                Assert.True(Versions(x + "r.txt") >= 1);

                ListViewItem dest = Item(form, "dest");
                // DragEventArgs carries screen coordinates, so the point 20 pixels into the dest
                // row, at half its height, is converted from list coordinates.
                System.Drawing.Point p = ClientTests.List(form).PointToScreen(new System.Drawing.Point(dest.Bounds.X + 20, dest.Bounds.Y + dest.Bounds.Height / 2));
                // Effect starts as None, so the assert below shows that OnDragOver accepted the
                // drop onto dest.
                DragEventArgs drag = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { x + "b.txt" }), 0, p.X, p.Y, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None);
                ClientTests.Raise(ClientTests.List(form), "OnDragOver", drag);
                Assert.NotEqual(DragDropEffects.None, drag.Effect);
                ClientTests.Raise(ClientTests.List(form), "OnDragDrop", drag);
                Assert.False(File.Exists(x + "b.txt"));
                Assert.Equal("b.txt", File.ReadAllText(x + "dest/b.txt"));
                Assert.True(Versions(x + "dest/b.txt") >= 1);
                Assert.Equal(0, Versions(x + "b.txt"));

                // a name that is there already is told and left; the others, a folder too, move
                Answer("Move", "OK");
                // dest already holds c.txt, so the drop reports it in the Move message and leaves
                // it. d.txt and the folder sub move into dest.
                drag = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { x + "c.txt", x + "d.txt", x + "sub" }), 0, p.X, p.Y, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None);
                ClientTests.Raise(ClientTests.List(form), "OnDragOver", drag);
                ClientTests.Raise(ClientTests.List(form), "OnDragDrop", drag);
                Assert.Equal("theirs", File.ReadAllText(x + "dest/c.txt"));
                Assert.True(File.Exists(x + "c.txt"));
                Assert.Equal("d.txt", File.ReadAllText(x + "dest/d.txt"));
                Assert.True(Directory.Exists(x + "dest/sub"));
                // After the drop, only dest and the two files that stayed are listed, in this
                // order.
                Assert.Equal(new[] { "dest", "c.txt", "r.txt" }, ClientTests.Listed(form));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void ARenameEndedWithoutANewNameMovesNothing()
        {
            string x = TestEnv.NewFolder("a.txt");
            Directory.CreateDirectory(x + "docs");
            File.WriteAllText(x + "docs/d.txt", "d");
            using (Data data = new Data(false))
            {
                data.AddNewFolder(x, true, true);
                data.UpdateFolder(x, true, false); // adds the subfolder
                data.UpdateFolder(x + "docs/", true, false);
            }
            MainForm form = ClientTests.Open(x);
            try
            {
                foreach (string name in new[] { "docs", "a.txt" })
                {
                    Select(form, name);
                    int index = Item(form, name).Index;
                    // LabelEditEventArgs without a label has a null Label, as when the edit ends
                    // with no new name.
                    ClientTests.Raise(ClientTests.List(form), "OnBeforeLabelEdit", new LabelEditEventArgs(index));
                    ClientTests.Raise(ClientTests.List(form), "OnAfterLabelEdit", new LabelEditEventArgs(index)); // Esc, or focus taken away
                }
                Assert.Equal(1, Versions(x + "a.txt"));
                Assert.Equal(1, Versions(x + "docs/d.txt"));
                Assert.Equal(new[] { "docs", "a.txt" }, ClientTests.Listed(form));

                // a file missing on disk is not renamed, and the window goes on with its work
                UserSettings.ShowDeletedFiles = true;
                File.Delete(x + "a.txt");
                form.RefreshData();
                LabelEditEventArgs edit = new LabelEditEventArgs(Item(form, "a.txt").Index);
                ClientTests.Raise(ClientTests.List(form), "OnBeforeLabelEdit", edit);
                // The edit is cancelled, and the form's busy flag is left false.
                Assert.True(edit.CancelEdit);
                Assert.False(form.intenceWorkIsBeingDone);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void DeletingTheHistoryOrTheFileAndUndeleting()
        {
            // IncludedFolder gives a.txt two versions, and c.txt and d.txt one each.
            string x = ClientTests.IncludedFolder("a.txt", "c.txt", "d.txt");
            UserSettings.ShowDeletedFiles = true;
            MainForm form = ClientTests.Open(x);
            try
            {
                // "The history only" keeps the file on disk with its last content, "second".
                Answer("DlgDeleteFile", "Delete", "The history only");
                Menu(form, "a.txt", "deleteToolStripMenuItem");
                Assert.Equal("second", File.ReadAllText(x + "a.txt"));
                Assert.True(Versions(x + "a.txt") < 2); // the folder is still included: at most a fresh first version

                // "The items on disk only" removes c.txt from disk but keeps its history, so the
                // row stays listed.
                Answer("DlgDeleteFile", "Delete", "The items on disk only");
                Menu(form, "c.txt", "deleteToolStripMenuItem");
                Assert.False(File.Exists(x + "c.txt"));
                Assert.Equal(5, Item(form, "c.txt").StateImageIndex); // shown deleted

                // Undelete writes c.txt back from its stored copy, so the file's original text
                // returns.
                Menu(form, "c.txt", "undeleteToolStripMenuItem");
                Assert.Equal("c.txt", File.ReadAllText(x + "c.txt"));

                File.Delete(x + "d.txt");
                form.RefreshData();
                // d.txt is already gone on disk. Deleting it permanently after answering Yes
                // removes both its history and its row.
                Answer("Delete", "Yes");
                Menu(form, "d.txt", "deletePermenantlyToolStripMenuItem");
                Assert.Equal(0, Versions(x + "d.txt"));
                Assert.DoesNotContain("d.txt", ClientTests.Listed(form));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void ExcludingAndIncludingAFileOrItsType()
        {
            string x = ClientTests.IncludedFolder("a.txt", "B.TXT", "d.txt");
            MainForm form = ClientTests.Open(x);
            try
            {
                // Excluding the file drops its one version, and including it again records a fresh
                // one.
                Answer("Exclude file", "OK");
                Menu(form, "d.txt", "excludeFileFromBackupToolStripMenuItem");
                Assert.Equal(0, Versions(x + "d.txt"));
                Menu(form, "d.txt", "includeFileInBackupToolStripMenuItem");
                Assert.Equal(1, Versions(x + "d.txt"));

                // through an upper-case name: filters are matched in lower case
                Answer("Exclude file", "OK");
                Menu(form, "B.TXT", "excludeAllFilesOfThisTypeToolStripMenuItem");
                Assert.Equal(new[] { 0, 0 }, new[] { "a.txt", "B.TXT" }.Select(f => Versions(x + f)));
                // After the type is excluded, a new write to a.txt stays unrecorded.
                File.WriteAllText(x + "a.txt", "third");
                ClientTests.Pump(1500);
                Assert.Equal(0, Versions(x + "a.txt"));

                // Including the type again records one version each for a.txt and B.TXT.
                Menu(form, "B.TXT", "includeFilesOfThisTypeToolStripMenuItem");
                Assert.Equal(new[] { 1, 1 }, new[] { "a.txt", "B.TXT" }.Select(f => Versions(x + f)));

                // The client's Filter class writes to the same database, so the new ending shows
                // up under Office. It is removed again before the test ends.
                HistoryExplorer.Client.Logic.Filter.AddFilter(".qqq", "Office", true);
                using (Data data = new Data(false))
                    Assert.Contains(".qqq", data.GetFileEndingFilters("Office"));
                HistoryExplorer.Client.Logic.Filter.RemoveFilter(".qqq", true);
            }
            finally
            {
                using (Data data = new Data(false)) // the database is shared with the other tests
                    if (!data.GetFileEndingFilters("").Contains(".txt"))
                        data.AddFilter(".txt", "Other");
                form.Close();
            }
        }

        [Fact]
        public void OpenExploreAndNewFolder()
        {
            // A stand-in xdg-open records what the program asks to open.
            string bin = TestEnv.NewFolder();
            // The script writes its arguments to the file "opened". chmod makes it executable, and
            // putting bin first on PATH makes it the xdg-open that is found. PATH is restored in
            // finally.
            File.WriteAllText(bin + "xdg-open", "#!/bin/sh\necho \"$@\" > " + bin + "opened\n");
            System.Diagnostics.Process.Start("chmod", "+x " + bin + "xdg-open").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            string x = ClientTests.IncludedFolder("a.txt");
            Directory.CreateDirectory(x + "sub");
            MainForm form = ClientTests.Open(x);
            try
            {
                Select(form, "a.txt");
                ClientTests.Raise(ClientTests.List(form), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)); // the selection reaches the main form
                // The double click opens the selected file through xdg-open. WaitFor then polls
                // until the recorded argument, trimmed, equals a.txt's full path.
                ClientTests.Raise(ClientTests.List(form), "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));
                WaitFor(() => File.Exists(bin + "opened") && File.ReadAllText(bin + "opened").Trim() == x + "a.txt");

                // Explore moves the window into sub, and the current path ends with a slash.
                Menu(form, "sub", "exploreToolStripMenuItem");
                Assert.Equal(x + "sub/", form.GetCurrentPath());

                // The null name clears the selection, so the new folder is made in the current
                // folder, sub.
                Menu(form, null, "newFolderToolStripMenuItem");
                Assert.True(Directory.Exists(x + "sub/New Folder"));
                Assert.Contains("New Folder", ClientTests.Listed(form));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                form.Close();
            }
        }
    }
}
