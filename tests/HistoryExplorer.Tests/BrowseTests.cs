/*
 * These tests drive the main window and its timeline the way a user would, with clicks, key
 * presses, scrolling and file changes, and check the listed files, the selected tree node, the
 * drawn versions and the chosen file events. They reach private controls and fields by name
 * through helpers brought in from ClientTests with the using static directive. Each test opens its
 * own MainForm and closes it in a finally block. Static settings that a test changes, such as
 * ShowHETreeView and ZoomLevel, are put back there so the next test starts from the state it
 * expects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HistoryExplorer.Client;
using HistoryExplorer.Client.Controls;
using HistoryExplorer.Client.Model;
using HistoryExplorer.DataHandler;
using Xunit;
using static HistoryExplorer.Tests.ClientTests;

namespace HistoryExplorer.Tests
{
    /// <summary>
    /// The main window's browsing and timeline jobs, on an included folder A (a.txt and b.txt with
    /// versions a day apart, c.txt deleted) and a folder B that is not included.
    /// </summary>
    public class BrowseTests
    {
        /// <summary>
        /// The path ends in a separator, so file names are joined to it by plain concatenation. The
        /// rewrite, the back-dated write time and the deletion all happen before the single
        /// UpdateFolder call, so one update records all three changes.
        /// </summary>
        static string FolderA()
        {
            string a = IncludedFolder("a.txt", "b.txt", "c.txt");
            using (Data data = new Data(false))
            {
                File.WriteAllText(a + "b.txt", "b2");
                File.SetLastWriteTime(a + "b.txt", DateTime.Now.AddDays(-1));
                File.Delete(a + "c.txt");
                data.UpdateFolder(a, true, false);
            }
            return a;
        }

        /// <summary>
        /// This is a depth-first search: each item is tested before its children, which are a menu
        /// item's drop-down items or a tree node's nodes. Any other item is searched as an empty
        /// array. A match whose type is not T throws at the cast instead of being skipped; no match
        /// anywhere gives null.
        /// </summary>
        static T Find<T>(IEnumerable items, string text) where T : class
        {
            foreach (object item in items)
            {
                T found = (item as ToolStripItem)?.Text == text || (item as TreeNode)?.Text == text ? (T)item : null;
                found = found ?? Find<T>((item as ToolStripMenuItem)?.DropDownItems ?? (IEnumerable)(item as TreeNode)?.Nodes ?? new object[0], text);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// This is the timeline panel that holds mBlobs and receives the mouse events the tests
        /// raise.
        /// </summary>
        static Control Panel(MainForm form)
        {
            return Field<Control>(Field<TimeLineControl>(form, "timeLine"), "innerPanel2");
        }

        [Fact]
        public void TheTreeLeadsThroughMyComputerToAFolderAndTheHistoryExplorerTreeToTheLists()
        {
            string a = FolderA();
            // The setting is cleared before the form opens, so the tree starts as the shell tree
            // with My Computer in it.
            UserSettings.ShowHETreeView = false;
            MainForm form = Open(Path.GetTempPath());
            TreeView tree = Field<FolderTreeView>(form, "folderTree");
            try
            {
                TreeNode node = Find<TreeNode>(tree.Nodes, "My Computer");
                // For a = "/tmp/x/", trimming and re-prefixing gives "/tmp/x", which splits into
                // "", "tmp" and "x". The empty first part becomes "/", the root drive's name under
                // My Computer. Each node is expanded before the next name is looked up, so its
                // children are filled in.
                foreach (string name in ("/" + a.Trim('/')).Split('/').Select(n => n == "" ? "/" : n))
                {
                    node = node.Nodes.Cast<TreeNode>().First(n => n.Text == name);
                    node.Expand();
                }
                tree.SelectedNode = node;
                Pump();
                Assert.Equal(a, form.GetCurrentPath());
                Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, Listed(form));
                Assert.Equal(6, Blobs(form));

                Field<ToolStripMenuItem>(form, "heTreeItem").PerformClick();
                // GetFilePath gives the folder without its trailing separator, so one is added
                // before comparing with a.
                Assert.Contains(Find<TreeNode>(tree.Nodes, "Included Folders").Nodes.Cast<TreeNode>(), n => ShellOperations.GetFilePath(n) + "/" == a);
                foreach (string list in new[] { "Most recently modified", "Biggest files", "Files with most versions" })
                {
                    tree.SelectedNode = Find<TreeNode>(tree.Nodes, list);
                    Assert.Equal(list, form.GetCurrentPath());
                    Assert.Contains("a.txt", Listed(form));
                }
            }
            finally
            {
                // The setting is put back in case the heTreeItem click left it on for the other
                // tests.
                UserSettings.ShowHETreeView = false;
                form.Close();
            }
        }

        [Fact]
        public void ThePathBoxDoubleClicksAndShortcutsGoToFoldersAndDeletedFilesFollowTheSetting()
        {
            string a = FolderA(), b = TestEnv.NewFolder("p.txt");
            Directory.CreateDirectory(a + "sub");
            // The link is a symbolic link to B, which the WshShell stub resolves to the full path
            // of its target when the link is followed. Running ln requires a Unix-like system.
            System.Diagnostics.Process.Start("ln", "-s " + b + " " + a + "b.lnk").WaitForExit();
            MainForm form = Open(Path.GetTempPath());
            try
            {
                ToolStripCombo pathBox = Field<ToolStripCombo>(form, "pathBox");
                // Ctrl+Alt+Oemplus (AltGr on some keyboards) types the backslash the box puts back, at the caret.
                pathBox.Text = Path.GetDirectoryName(a.TrimEnd('/')) + Path.GetFileName(a.TrimEnd('/'));
                pathBox.SelectionStart = Path.GetDirectoryName(a.TrimEnd('/')).Length;
                typeof(ToolStripCombo).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pathBox, new object[] { new Message(), Keys.Control | Keys.Alt | Keys.Oemplus });
                Raise(pathBox.ComboBox, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                // The expected order puts folders, the link to B included, ahead of files.
                Assert.Equal(new[] { "b.lnk", "sub", "a.txt", "b.txt", "c.txt" }, Listed(form));
                Assert.Equal(a, ShellOperations.GetFilePath(Field<FolderTreeView>(form, "folderTree").SelectedNode) + "/");
                Assert.Equal(8, Blobs(form));

                // The first click hides the deleted c.txt and the second click shows it again.
                Field<ToolStripMenuItem>(form, "deletedItem").PerformClick();
                Assert.DoesNotContain("c.txt", Listed(form));
                Field<ToolStripMenuItem>(form, "deletedItem").PerformClick();
                Assert.Contains("c.txt", Listed(form));

                foreach (string item in new[] { "sub", "b.lnk" })
                {
                    // The path is reset to A on each pass, because following an item leaves the
                    // window in the item's folder.
                    form.SetCurrentPath(a, true);
                    List(form).Items[item].Selected = true;
                    Raise(List(form), "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));
                    Assert.Equal(item == "sub" ? a + "sub/" : b, form.GetCurrentPath());
                }
                // After the last pass the window is in B, which is not included, so its only file
                // has no record in the database.
                Assert.Equal(new[] { "p.txt" }, Listed(form));
                Assert.False(Field<List<FileWrapper>>(form, "files")[0].IsInDB());
            }
            finally
            {
                form.Close();
            }
        }

        /// <summary>
        /// The title field of each entry in the header's mHeaders list is read and the titles are
        /// joined with commas. The result tells apart the sections drawn at each zoom level.
        /// </summary>
        static string Headers(MainForm form)
        {
            IList headers = Field<IList>(Field<TimeLineHeader>(Field<TimeLineControl>(form, "timeLine"), "header"), "mHeaders");
            return string.Join(",", headers.Cast<object>().Select(h => h.GetType().GetField("title").GetValue(h)));
        }

        [Fact]
        public void AWeekRunsFromMondayToSunday()
        {
            // 13 December 2026 is a Sunday, and 15:00 rounds back six days to Monday 7 December at
            // midnight. So a Sunday ends a week rather than starting one.
            DateTime sunday = new DateTime(2026, 12, 13, 15, 0, 0);
            Assert.Equal(new DateTime(2026, 12, 7), HistoryExplorer.Client.Logic.Utils.RoundToWeek(sunday));
            // 2023 begins on a Sunday, week 1; its first Monday begins week 2
            Assert.Equal(1, HistoryExplorer.Client.Logic.Utils.WeekOfYear(new DateTime(2023, 1, 1)));
            Assert.Equal(2, HistoryExplorer.Client.Logic.Utils.WeekOfYear(new DateTime(2023, 1, 2)));
        }

        [Fact]
        public void EachZoomLevelRedrawsTheSectionsAndBackAndForwardMoveTheViewDate()
        {
            MainForm form = Open(FolderA());
            try
            {
                ToolStripComboBox zoomBox = Field<ToolStripComboBox>(form, "zoomBox");
                List<string> sections = new List<string>();
                for (int i = 0; i < zoomBox.Items.Count; i++)
                {
                    zoomBox.SelectedIndex = i;
                    sections.Add(Headers(form));
                }
                // Ten distinct header strings mean that every zoom level draws its own sections.
                Assert.Equal(10, sections.Distinct().Count());
                ContextMenuStrip menu = Field<ContextMenuStrip>(Field<TimeLineControl>(form, "timeLine"), "timeLineMenu");
                Find<ToolStripMenuItem>(menu.Items, "Day").PerformClick();
                Assert.Equal("Day", zoomBox.SelectedItem.ToString());
                // Day is not the last zoom level, so its headers must differ from those of index
                // 9.
                Assert.NotEqual(sections[9], Headers(form));

                ToolStrip toolStrip = Field<ToolStripCombo>(form, "pathBox").Owner;
                DateTime now = Field<DateTime>(Field<TimeLineControl>(form, "timeLine"), "mViewDate");
                Find<ToolStripItem>(toolStrip.Items, "< Back").PerformClick();
                DateTime back = Field<DateTime>(Field<TimeLineControl>(form, "timeLine"), "mViewDate");
                Find<ToolStripItem>(toolStrip.Items, "Forward >").PerformClick();
                // At Day zoom, Back moves the view date one day earlier and Forward moves it back
                // to where it was.
                Assert.Equal(now.AddDays(-1), back);
                Assert.Equal(now, Field<DateTime>(Field<TimeLineControl>(form, "timeLine"), "mViewDate"));
            }
            finally
            {
                form.Close();
                UserSettings.ZoomLevel = 4; // the week the other tests expect
            }
        }

        [Fact]
        public void HoveringMarksTheRowClickingAndTheLineSelectVersionsAndTheVersionListShowsThem()
        {
            MainForm form = Open(FolderA());
            try
            {
                // Index 4 is the same week zoom that the finally block of the zoom test restores.
                Field<ToolStripComboBox>(form, "zoomBox").SelectedIndex = 4; // a week
                ContextMenuStrip menu = Field<ContextMenuStrip>(Field<TimeLineControl>(form, "timeLine"), "timeLineMenu");
                // Two pixels above the panel's bottom edge there is no version, so the menu leaves
                // out Edit Comment. The menu is closed before the later right-click opens it
                // again.
                Raise(Panel(form), "OnMouseClick", new MouseEventArgs(MouseButtons.Right, 1, 1, Panel(form).Height - 2, 0)); // on no version
                Assert.False(Find<ToolStripMenuItem>(menu.Items, "Edit Comment").Available);
                menu.Close();
                Blob blob = Field<List<Blob>>(Panel(form), "mBlobs").First(x => x.fileState.mFileWrapper.RealName() == "a.txt");
                // Pointing two pixels inside the blob's bounds puts the mouse on a.txt's version.
                MouseEventArgs mouse = new MouseEventArgs(MouseButtons.Left, 1, blob.bounds.X + 2, blob.bounds.Y + 2, 0);
                Raise(Panel(form), "OnMouseMove", mouse);
                Assert.Equal(new[] { blob.fileState }, form.markedFileEvents);
                Assert.NotEqual(List(form).BackColor, List(form).Items["a.txt"].BackColor);
                Assert.NotEqual("", Field<ToolStripStatusLabel>(form, "timeLabel").Text);

                Raise(Panel(form), "OnMouseClick", mouse);
                Assert.Equal(new[] { blob.fileState }, form.selectedFileEvents);
                ListView versions = Field<ListView>(Field<DetailedFileListControl>(form, "detailedList"), "listView1");
                // a.txt has two versions, so the version list shows two rows.
                Assert.Equal(new[] { "a.txt", "a.txt" }, versions.Items.Cast<ListViewItem>().Select(i => i.Text));

                Raise(Panel(form), "OnMouseClick", new MouseEventArgs(MouseButtons.Right, 1, mouse.X, mouse.Y, 0));
                Assert.True(Find<ToolStripMenuItem>(menu.Items, "Edit Comment").Available);
                ToolStripMenuItem alongLine = Find<ToolStripMenuItem>(menu.Items, "Select files along the line");
                // The mouse-enter is raised before the click, as a real pointer would raise it.
                Raise(alongLine, "OnMouseEnter", EventArgs.Empty);
                alongLine.PerformClick();
                // The names are sorted before comparing, so the order in which the files are
                // selected along the line does not matter.
                Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, form.selectedFileEvents.Select(f => f.mFileWrapper.RealName()).OrderBy(n => n));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void TheTimelineFollowsTheListWhenItScrolls()
        {
            // Eighty files are more than the list can show, so the scroll bar appears and
            // scrolling can move the list.
            MainForm form = Open(IncludedFolder(Enumerable.Range(0, 80).Select(i => i + ".txt").ToArray()));
            try
            {
                VScrollBar bar = Field<VScrollBar>(Field<FileListControl>(form, "fileList"), "vScrollBar1");
                // The bar must be visible and lie inside its parent's client area, not clipped off
                // the right edge.
                Assert.True(bar.Visible && bar.Right <= bar.Parent.ClientSize.Width);
                int top = List(form).Top;
                bar.Value = bar.Maximum / 2;
                Assert.True(List(form).Top < top);
                // After scrolling, the timeline panel's top matches the list's top, so each
                // version stays level with its file's row.
                Assert.Equal(List(form).Top, Panel(form).Top);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void AFileChangedWhileTheWindowIsOpenGetsItsNewVersion()
        {
            string a = FolderA();
            UserSettings.MinFileDiffTime = 0; // b.txt's last version was recorded just now
            MainForm form = Open(a);
            try
            {
                int blobs = Blobs(form);
                // The service's first poll reloads its watchers for the folder just included.
                for (int i = 0; i < 50; i++)
                {
                    using (Data data = new Data(false))
                        if (!data.HasIncludedFoldersChanged())
                            break;
                    Pump(100);
                }
                Pump(500);
                File.WriteAllText(a + "b.txt", "changed");
                // The loop waits up to 100 × 100 ms = 10 s for the blob count to move. The
                // assertion then requires exactly one new version, not more.
                for (int i = 0; i < 100 && Blobs(form) == blobs; i++)
                    Pump(100);
                Assert.Equal(blobs + 1, Blobs(form));
            }
            finally
            {
                form.Close();
            }
        }
    }
}
