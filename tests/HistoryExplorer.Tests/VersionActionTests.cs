/*
 * Checks each version action of the timeline's context menu and of the version list on a.txt, by
 * calling the timeline panel's private click handler and clicking menu items. The constructor
 * writes a third version, opens the main form and starts a timer that collects every new visible
 * modal form into dialogs; each form is passed to answer and closed when answer returns false, so
 * an unplanned dialog closes by itself and the test goes on. Tests set answer before the click
 * that opens a dialog and read dialogs afterwards to see which boxes appeared. xUnit makes a new
 * instance for each test, and Dispose stops the timer and closes the form.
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
using HistoryExplorer.Client.Forms;
using HistoryExplorer.Client.Model;
using HistoryExplorer.DataHandler;
using Xunit;

namespace HistoryExplorer.Tests
{
    /// <summary>
    /// The version jobs of the timeline's and the version list's menus, on a.txt with three versions
    /// ("a.txt", "second", "third"), modal dialogs answered from a timer as a user would.
    /// </summary>
    public class VersionActionTests : IDisposable
    {
        readonly Timer timer = new Timer { Interval = 200 };
        MainForm form;
        readonly string folder;
        /// <summary>
        /// Forms already handled, so each modal form is answered once even if it stays open over
        /// several ticks.
        /// </summary>
        readonly List<Form> dialogs = new List<Form>();
        /// <summary>
        /// The default answer declines, so every dialog is closed without input.
        /// </summary>
        Func<Form, bool> answer = f => false;

        public VersionActionTests()
        {
            folder = ClientTests.IncludedFolder("a.txt");
            // Writing "third" and updating the folder gives the three versions the tests expect.
            File.WriteAllText(folder + "a.txt", "third");
            using (Data data = new Data(false))
                data.UpdateFolder(folder, true, false);
            form = ClientTests.Open(folder);
            timer.Tick += delegate
            {
                // ToList takes a snapshot, because answer or Close can change
                // Application.OpenForms.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal && !dialogs.Contains(f)).ToList())
                {
                    dialogs.Add(f);
                    if (!answer(f)) f.Close();
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            // Disposed before the form closes, so no more dialogs are answered.
            timer.Dispose();
            form.Close();
        }

        Blob Version(int version)
        {
            object panel = ClientTests.Field<object>(ClientTests.Field<TimeLineControl>(form, "timeLine"), "innerPanel2");
            // Finds the blob the timeline draws for the given version through private fields;
            // First throws if that version isn't shown.
            return ClientTests.Field<IList>(panel, "mBlobs").Cast<Blob>().First(b => b.fileState.mVersion == version);
        }

        /// <summary>Clicks the version on the timeline, right-clicks it and clicks the menu item.</summary>
        void Menu(int version, string item)
        {
            object panel = ClientTests.Field<object>(ClientTests.Field<TimeLineControl>(form, "timeLine"), "innerPanel2");
            MethodInfo click = panel.GetType().GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance);
            // A left click and then a right click, at the blob's horizontal middle and 2 px below
            // its top (for bounds at X 100 with Width 40, x is 120); the bounds are read again for
            // each click.
            foreach (MouseButtons button in new[] { MouseButtons.Left, MouseButtons.Right })
            {
                System.Drawing.Rectangle bounds = Version(version).bounds;
                click.Invoke(panel, new object[] { new MouseEventArgs(button, 1, bounds.X + bounds.Width / 2, bounds.Y + 2, 0) });
            }
            ContextMenuStrip menu = ClientTests.Field<ContextMenuStrip>(ClientTests.Field<TimeLineControl>(form, "timeLine"), "timeLineMenu");
            menu.Items.Cast<ToolStripItem>().First(i => i.Text == item).PerformClick();
            // Pumps for 600 ms, so the action and any dialog it opens can run.
            ClientTests.Pump(600);
        }

        static T Find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                // Searches the child controls depth first and returns the first match; the parent
                // itself is never tested.
                T found = c is T && match((T)c) ? (T)c : Find(c, match);
                if (found != null) return found;
            }
            return null;
        }

        static string Message(Form messageBox)
        {
            return ClientTests.Field<string>(messageBox, "msgbox_text");
        }

        [Fact]
        public void OpenGivesATemporaryFileWithTheVersionsText()
        {
            Menu(1, "Show file");
            // Show file writes "<version> <name>" into the temp folder, here "1 a.txt", with the
            // first version's text "a.txt".
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(Path.GetTempPath(), "1 a.txt")));
            Assert.Empty(dialogs); // no "Please try again."
        }

        [Fact]
        public void SaveAsWritesTheVersionToTheChosenName()
        {
            // The save dialog's file name box starts as "a (2).txt" for version 2; it is found by
            // that text and replaced with a full path.
            answer = f => { Find<ComboBox>(f, c => c.Text == "a (2).txt").Text = folder + "saved.txt"; Find<Button>(f, b => b.Text == "Save").PerformClick(); return true; };
            Menu(2, "Save As...");
            Assert.Equal("second", File.ReadAllText(folder + "saved.txt"));
        }

        [Fact]
        public void CopyPutsTheVersionOnTheClipboardAsAFile()
        {
            // Cleared so that the assert can only read what Copy put there.
            Clipboard.Clear();
            Menu(2, "Copy");
            // The clipboard holds a file list with one path, and that file has version 2's text.
            Assert.Equal("second", File.ReadAllText(Clipboard.GetFileDropList().Cast<string>().Single()));
        }

        [Fact]
        public void ATypedCommentStaysAfterARestartAndACancelledEditLeavesIt()
        {
            // The comment dialog's first TextBox takes the note, and AcceptButton commits it.
            answer = f => { Find<TextBox>(f, t => true).Text = "my note"; ((DlgEditComment)f).AcceptButton.PerformClick(); return true; };
            Menu(2, "Edit Comment");
            form.Close();
            // Opening the form again reads the comments back from the database.
            form = ClientTests.Open(folder); // a restart
            Assert.Equal("my note", Version(2).fileState.mComment);
            string shown = null;
            // This time the dialog's starting text is kept, then the text is changed and the edit
            // cancelled.
            answer = f => { shown = Find<TextBox>(f, t => true).Text; Find<TextBox>(f, t => true).Text = "other"; ((DlgEditComment)f).CancelButton.PerformClick(); return true; };
            Menu(2, "Edit Comment");
            Assert.Equal("my note", shown);
            Assert.Equal("my note", Version(2).fileState.mComment);
        }

        /// <summary>Fills the version list with a.txt's versions and clicks its Edit Comment.</summary>
        ListView EditCommentInTheVersionList(params int[] rows)
        {
            Menu(1, "Scroll to beginning of this version"); // the version list shows all three
            DetailedFileListControl detailed = ClientTests.Field<DetailedFileListControl>(form, "detailedList");
            ListView list = ClientTests.Field<ListView>(detailed, "listView1");
            foreach (ListViewItem item in list.Items)
                item.Selected = rows.Contains(item.Index);
            ClientTests.Field<ToolStripMenuItem>(detailed, "editCommentToolStripMenuItem").PerformClick();
            ClientTests.Pump(600);
            return list;
        }

        [Fact]
        public void TheVersionListShowsACommentOnceItIsWritten()
        {
            answer = f => { Find<TextBox>(f, t => true).Text = "second draft"; ((DlgEditComment)f).AcceptButton.PerformClick(); return true; };
            ListView list = EditCommentInTheVersionList(1);
            // Sub-item 5 of the row holds the comment.
            Assert.Equal("second draft", list.Items[1].SubItems[5].Text);
        }

        [Fact]
        public void CancelOnTwoSelectedVersionsLeavesBothComments()
        {
            using (Data data = new Data(false))
            {
                var events = data.GetFileEvents(folder + "a.txt");
                // Comments are written straight through the data layer, and RefreshData makes the
                // list show them before the edit.
                data.ChangeFileStateComment(events[1], "second draft");
                data.ChangeFileStateComment(events[2], "third draft");
            }
            form.RefreshData();
            answer = f => { ((DlgEditComment)f).CancelButton.PerformClick(); return true; };
            // Cancelling with rows 1 and 2 selected must write nothing, leaving "", "second draft"
            // and "third draft".
            EditCommentInTheVersionList(1, 2);
            using (Data data = new Data(false))
                Assert.Equal(new[] { "", "second draft", "third draft" }, data.GetFileEvents(folder + "a.txt").Select(e => e.comment));
        }

        [Fact]
        public void DeletingAVersionRemovesItsStoredCopyAndItNoLongerOpens()
        {
            FileEventInfo info = Version(2).fileState.mFileEventInfo;
            // The stored copy lies in DBFolder/Files under the event's fileInDB field, which is
            // read by reflection.
            string stored = Path.Combine(UserSettings.DBFolder, "Files", (string)info.GetType().GetField("fileInDB").GetValue(info));
            Assert.True(File.Exists(stored));
            Menu(2, "Delete this version");
            Assert.False(File.Exists(stored));
            // Clears any "2 a.txt" left in the temp folder, so the check below can only see a copy
            // made now.
            File.Delete(Path.Combine(Path.GetTempPath(), "2 a.txt"));
            Menu(2, "Show file");
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "2 a.txt")));

            // the Delete key in the version list deletes the selected version
            Menu(1, "Scroll to beginning of this version");
            ListView list = ClientTests.Field<ListView>(ClientTests.Field<DetailedFileListControl>(form, "detailedList"), "listView1");
            foreach (ListViewItem item in list.Items)
                item.Selected = item.Index == 0;
            // The key handler is raised directly with Delete while row 0, version 1, is the only
            // selected row.
            ClientTests.Raise(list, "OnKeyDown", new KeyEventArgs(Keys.Delete));
            using (Data data = new Data(false))
                Assert.False(data.GetFileEvents(folder + "a.txt")[0].inDB);
        }

        [Fact]
        public void RewindingTheFileMakesItsContentTheFirstVersions()
        {
            Menu(1, "Rewind file to this version");
            Assert.Equal("a.txt", File.ReadAllText(folder + "a.txt"));
            // The rewind confirmation is the only modal form, and the default answer closed it.
            Assert.StartsWith("The file has been rewinded.", Message(dialogs.Single()));
        }

        [Fact]
        public void CompareAsksForTwoVersionsAndRunsTheOtherCommandOnThem()
        {
            // A unique file under the run's root, which the compare command writes.
            string output = Path.Combine(TestEnv.Root, Guid.NewGuid().ToString("N"));
            answer = f =>
            {
                Find<ComboBox>(f, c => c.Name == "comboBoxDiff").SelectedItem = "Other...";
                // The shell gets the two compared files as $0 and $1 through %1 and %2, and writes
                // their concatenated text to output.
                Find<TextBox>(f, t => t.Name == "textBoxOther").Text = "sh -c 'cat \"$0\" \"$1\" > " + output + "' %1 %2";
                Find<Button>(f, b => b.Name == "btnClose").PerformClick();
                return true;
            };
            ((ToolStripMenuItem)form.Controls.OfType<MenuStrip>().Single().Items[2]).DropDownItems[0].PerformClick();
            answer = f => false;
            Menu(1, "Scroll to beginning of this version"); // selects version 1, the version list shows all three
            DetailedFileListControl detailed = ClientTests.Field<DetailedFileListControl>(form, "detailedList");
            ToolStripMenuItem compare = ClientTests.Field<ToolStripMenuItem>(detailed, "compareFilesToolStripMenuItem");
            // Cleared so that Single sees only the compare warning.
            dialogs.Clear();
            compare.PerformClick();
            ClientTests.Pump(600);
            // With only row 0 selected, Compare refuses and asks for two files.
            Assert.Equal("Please select 2 files.", Message(dialogs.Single()));
            // Adding row 2 selects versions 1 and 3.
            ClientTests.Field<ListView>(detailed, "listView1").Items[2].Selected = true;
            compare.PerformClick();
            // Waits up to 50 rounds of 100 ms for output to reach 10 characters: "a.txt" and
            // "third" are 5 each.
            for (int i = 0; i < 50 && !(File.Exists(output) && File.ReadAllText(output).Length == 10); i++) ClientTests.Pump(100);
            Assert.Equal("a.txtthird", File.ReadAllText(output));
        }

        [Fact]
        public void TheHistoryFolderBetweenVersionsOneAndTwoHoldsVersionOne()
        {
            Menu(1, "Open copy of folder from this time");
            // The folder's own name, without the trailing "/".
            string name = Path.GetFileName(folder.TrimEnd('/'));
            string[] copies = Directory.GetDirectories(Path.GetTempPath(), name + " (From*");
            Assert.Equal("a.txt", File.ReadAllText(copies.SelectMany(d => Directory.GetFiles(d, "a.txt", SearchOption.AllDirectories)).Single()));
            // Removes the copy, so a later run's search matches only its own folder.
            Directory.Delete(copies.Single(), true);
        }
    }
}
