/*
 * Drives the main window through its Options, Update database and licence dialogs, its tray
 * notifications and its upkeep at the start, checking both the forms and what the data layer
 * stores. Modal dialogs block the calling test, so OnDialog and AnswerMessageBoxes arm WinForms
 * timers before the click that opens a dialog; their ticks then fire inside the modal loop and act
 * on the open form. WaitFor pumps the message loop in 200 ms steps while the service raises
 * notifications, and StoredCopies counts versions by copying each one out through a new Data. Most
 * settings changed on the static UserSettings are put back, since later tests share them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HistoryExplorer.Client;
using HistoryExplorer.Client.Controls;
using HistoryExplorer.Client.Forms;
using HistoryExplorer.DataHandler;
using Microsoft.Win32;
using Xunit;

namespace HistoryExplorer.Tests
{
    /// <summary>Options, tray notifications, database upkeep and the licence dialogs.</summary>
    public class OptionsTests
    {
        /// <summary>When a dialog of type T has opened, act on it as a user would.</summary>
        static void OnDialog<T>(Action<T> act) where T : Form
        {
            // A WinForms timer ticks on the UI thread, so it keeps firing while ShowDialog runs
            // its own loop; that is why the caller arms it before the click that opens the dialog.
            Timer timer = new Timer();
            timer.Interval = 200;
            Form seen = null; // acted on a tick after it was first seen, once it has loaded
            timer.Tick += delegate
            {
                Form dlg = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                // The first tick that finds a dialog only records it, and a second tick that finds
                // the same form acts on it, so a dialog waits at least one 200 ms interval before
                // it is used; if a different form is found, the count starts again.
                if (dlg == null || dlg != seen)
                {
                    seen = dlg;
                    return;
                }
                // Stopped before act runs, because act may pump messages (one test waits 2.5 s
                // inside it), and a running timer would then call act again on the same dialog.
                timer.Stop();
                act((T)dlg);
            };
            timer.Start();
        }

        /// <summary>Closes every message box (Mono's MessageBoxForm) and keeps its text, until stopped.</summary>
        static Timer AnswerMessageBoxes(List<string> texts)
        {
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                // ToList takes a snapshot first, because Close changes Application.OpenForms
                // during the loop; message boxes are matched by their type name.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name == "MessageBoxForm").ToList())
                {
                    // The private text field is read through ClientTests.Field before the box is
                    // closed.
                    texts.Add(ClientTests.Field<string>(box, "msgbox_text"));
                    box.Close();
                }
            };
            timer.Start();
            // Returned so that the caller can stop it in its finally block; until then it closes
            // every message box that opens, including those of later steps.
            return timer;
        }

        static void Click(MainForm form, string menu, string item)
        {
            // Menus and items are found by their displayed text, ampersand mnemonics included, so
            // a changed menu text breaks the lookup and First throws.
            ToolStripMenuItem m = form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().First(i => i.Text == menu);
            m.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == item).PerformClick();
        }

        static List<string> TreeChildren(MainForm form)
        {
            // Reads the children of the folder tree's selected node after expanding it; the tests
            // expect that node to be the opened folder.
            TreeNode node = ClientTests.Field<FolderTreeView>(form, "folderTree").SelectedNode;
            node.Expand();
            return node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToList();
        }

        /// <summary>Pumps until a visible form of type T is open, up to 8 s.</summary>
        static T WaitFor<T>() where T : Form
        {
            return (T)WaitFor<Form>(f => f is T, 8000);
        }

        static Form WaitFor<T>(Func<Form, bool> match, int milliseconds)
        {
            // Each round pumps for 200 ms and then looks, so 8000 ms gives 40 looks, and a form
            // must be visible at one of them; on timeout it returns null rather than throwing,
            // which the big-file test relies on with Assert.Null.
            for (int waited = 0; waited < milliseconds; waited += 200)
            {
                ClientTests.Pump(200);
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                if (form != null)
                    return form;
            }
            return null;
        }

        /// <summary>Opens the folder and waits for the service's first poll, which reloads its watchers.</summary>
        static MainForm OpenWatched(string folder)
        {
            // A minimum time of zero lets a save that follows the last one closely become a new
            // version.
            UserSettings.MinFileDiffTime = 0;
            MainForm form = ClientTests.Open(folder);
            ClientTests.Pump(1000);
            return form;
        }

        static int StoredCopies(string file)
        {
            // An event counts only when CopyFileVersionToPath returns a non-empty path, so a
            // version whose stored copy was deleted is not counted; each copy goes into a new
            // folder.
            using (Data data = new Data(false))
                return data.GetFileEvents(file).Count(e => data.CopyFileVersionToPath(e, TestEnv.NewFolder(), "v") != "");
        }

        [Fact]
        public void OptionsAreSavedOnCloseAndAppliedToTheTree()
        {
            string folder = ClientTests.IncludedFolder("a.txt", "b.txt");
            // folder ends with a separator, so this makes a sub-folder named .hid inside it, which
            // the tree should leave out while IncludeHiddenFolders is false.
            Directory.CreateDirectory(folder + ".hid");
            File.Delete(folder + "b.txt"); // while nothing watched
            UserSettings.IncludeHiddenFolders = false;
            List<string> messages = new List<string>();
            // Answers the message box that the missing compare tool raises while the options
            // dialog is open.
            Timer boxes = AnswerMessageBoxes(messages);
            MainForm form = ClientTests.Open(folder);
            try
            {
                Assert.DoesNotContain(".hid", TreeChildren(form));
                string fallback = null;
                // Armed before the menu click because the options dialog is modal: Click returns
                // only after btnClose has closed it, so the asserts below run with the dialog
                // gone.
                OnDialog<DlgToolsSettings>(dlg =>
                {
                    ComboBox tool = ClientTests.Field<ComboBox>(dlg, "comboBoxDiff");
                    tool.SelectedItem = "WinMerge"; // not installed here
                    // Choosing a tool that can't be found makes the combo fall back and shows a
                    // message box; the fallback is kept for the assert that expects "None".
                    fallback = (string)tool.SelectedItem;
                    // "Other..." takes a command line from textBoxOther, where %1 and %2 stand for
                    // the two compared files.
                    tool.SelectedItem = "Other...";
                    ClientTests.Field<TextBox>(dlg, "textBoxOther").Text = "meld %1 %2";
                    ClientTests.Field<CheckBox>(dlg, "checkBoxFileSavedNotifiers").Checked = false;
                    ClientTests.Field<CheckBox>(dlg, "checkShowHidden").Checked = true;
                    ClientTests.Field<Button>(dlg, "btnClose").PerformClick();
                });
                Click(form, "&Tools", "&Options...");
                Assert.Equal("None", fallback);
                Assert.Contains("The software couldn't be found. Please install it and try again.", messages);
                // .hid now shows without a restart, so the changed hidden-folder option reached
                // the tree at once.
                Assert.Contains(".hid", TreeChildren(form));
                // a changed folder option rebuilds the included files
                Assert.Equal("Deleted", HistoryExplorer.Client.Logic.File.GetLastFileEvent(folder + "b.txt").eventType);
            }
            finally
            {
                form.Close();
                boxes.Stop();
            }
            // a restart reads them back
            typeof(UserSettings).GetField("includeHiddenFolders", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            // The private static was set to false just above, so only Initiate, reading the saved
            // options, can make IncludeHiddenFolders true again.
            UserSettings.Initiate();
            Assert.True(UserSettings.IncludeHiddenFolders);
            Assert.False(UserSettings.ShowNotificationsUpdatedFiles);
            // The compare tool is kept as a database setting rather than a UserSettings property,
            // so it is read back with GetSetting.
            Assert.Equal("Other...", HistoryExplorer.Client.Logic.Database.GetSetting("CompareTool"));
            Assert.Equal("meld %1 %2", HistoryExplorer.Client.Logic.Database.GetSetting("CompareToolCommand"));
            // Puts back the values the other tests run with.
            UserSettings.IncludeHiddenFolders = false;
            UserSettings.ShowNotificationsUpdatedFiles = true;
        }

        [Fact]
        public void SavingATrackedFileShowsItsNotificationWhoseButtonsCommentDeleteAndOpenTheFolder()
        {
            string folder = ClientTests.IncludedFolder("a.txt", "b.txt");
            string file = folder + "a.txt";
            MainForm form = OpenWatched(folder);
            try
            {
                // A save in the watched folder makes the service record a version, and the client
                // shows the one-file tray notification for it.
                File.WriteAllText(file, "third");
                DlgTrayNotificationOneFile n = WaitFor<DlgTrayNotificationOneFile>();
                Assert.Equal("a.txt", ClientTests.Field<Label>(n, "labelFileName").Text);
                // The comment dialog is modal; b.txt is saved from inside it, so a second version
                // is recorded while the notification is waiting, and the comment must still go to
                // a.txt alone.
                OnDialog<DlgEditComment>(dlg =>
                {
                    File.WriteAllText(folder + "b.txt", "saved while the comment is typed");
                    ClientTests.Pump(2500); // the service records it, the notification's list polls
                    ClientTests.Field<TextBox>(dlg, "textBoxComment").Text = "from the tray";
                    ClientTests.Field<Button>(dlg, "buttonOk").PerformClick();
                });
                ClientTests.Field<Button>(n, "buttonComment").PerformClick();
                Assert.Equal("from the tray", HistoryExplorer.Client.Logic.File.GetLastFileEvent(file).comment);
                // The comment went only to the file named in the notification, not to b.txt, which
                // was saved while the dialog was open.
                Assert.Equal("", HistoryExplorer.Client.Logic.File.GetLastFileEvent(folder + "b.txt").comment);
                Assert.Equal(1, HistoryExplorer.Client.Logic.File.GetLastFileEvent(folder + "b.txt").version); // recorded while the dialog was open
                ClientTests.Pump(3500); // b.txt's own notification comes and goes

                File.WriteAllText(file, "fourth");
                n = WaitFor<DlgTrayNotificationOneFile>();
                // Four stored copies: the two the folder starts with, then "third" and "fourth".
                Assert.Equal(4, StoredCopies(file));
                // The notification's Delete removes one stored version, leaving three.
                ClientTests.Field<Button>(n, "buttonDelete").PerformClick();
                Assert.Equal(3, StoredCopies(file));
                ClientTests.Pump(3500); // the next refresh does not show the same list again
                Assert.Empty(Application.OpenForms.OfType<DlgTrayNotificationOneFile>());
                // Moves the window to the My Computer view and minimizes it, so Open folder must
                // both navigate back to the folder and restore the window.
                form.SetCurrentPath(HistoryExplorer.Client.Logic.Utils.MyComputerString, true);
                form.WindowState = FormWindowState.Minimized;
                File.WriteAllText(file, "fifth");
                n = WaitFor<DlgTrayNotificationOneFile>();
                ClientTests.Field<Button>(n, "buttonOpenFolder").PerformClick();
                ClientTests.Pump(1500);
                Assert.Equal(folder, form.GetCurrentPath());
                Assert.Equal(FormWindowState.Normal, form.WindowState);
                Assert.Contains("a.txt", ClientTests.Listed(form));
            }
            finally
            {
                form.Close();
            }
        }

        /// <summary>A file of 1 MB moved in whole, so the service never sees it half written.</summary>
        static void BigFile(string path)
        {
            string whole = TestEnv.NewFolder() + "whole";
            // 1,100,000 bytes is more than 1 MB, so it exceeds a MaxFileSize of 0 megabytes.
            File.WriteAllBytes(whole, new byte[1100000]);
            File.Move(whole, path);
        }

        [Fact]
        public void AFileOverTheSizeLimitShowsTheBigFileNotificationUnlessNotificationsAreOff()
        {
            string folder = ClientTests.IncludedFolder("a.txt");
            UserSettings.UseMaxFileSize = true;
            UserSettings.MaxFileSize = 0; // megabytes: a file of 1 MB is too big
            MainForm form = OpenWatched(folder);
            try
            {
                // With both notification kinds off, neither the big file nor the ordinary save
                // below may raise a notification.
                UserSettings.ShowNotificationsBigFiles = false;
                UserSettings.ShowNotificationsUpdatedFiles = false;
                BigFile(folder + "off.txt");
                File.WriteAllText(folder + "a.txt", "third");
                // WaitFor makes 25 looks of 200 ms here, so Assert.Null holds only if neither
                // notification appeared within 5 s.
                Assert.Null(WaitFor<Form>(f => f is DlgTrayNotificationBigFile || f is DlgTrayNotificationOneFile, 5000));

                UserSettings.ShowNotificationsBigFiles = true;
                UserSettings.ShowNotificationsUpdatedFiles = true;
                BigFile(folder + "big.txt");
                DlgTrayNotificationBigFile n = (DlgTrayNotificationBigFile)WaitFor<Form>(f => f is DlgTrayNotificationBigFile, 8000);
                // The list holds big.txt alone; off.txt, added while notifications were off, is
                // not carried over.
                Assert.Equal(new[] { "big.txt" }, ClientTests.Field<ListBox>(n, "listBox1").Items.Cast<string>());
            }
            finally
            {
                form.Close();
                UserSettings.UseMaxFileSize = false;
            }
        }

        [Fact]
        public void UpkeepAtTheStartKeepsTheMaximumNumberOfVersions()
        {
            string folder = ClientTests.IncludedFolder("a.txt");
            string file = folder + "a.txt";
            // Two more versions are recorded directly through the data layer, with no service
            // running: day 1 writes "version 3" dated 23 hours ago, and day 2 writes "version 4"
            // dated 22 hours ago.
            using (Data data = new Data(false))
                for (int day = 1; day <= 2; day++)
                {
                    File.WriteAllText(file, "version " + (day + 2));
                    File.SetLastWriteTime(file, DateTime.Now.AddHours(-24 + day));
                    data.UpdateFolder(folder, true, false);
                }
            // Four copies: the two the folder starts with, plus the two just added.
            Assert.Equal(4, StoredCopies(file));
            UserSettings.UseMaxVersions = true;
            UserSettings.MaxVersions = 2;
            // Opening the main form runs the upkeep, which trims the file to MaxVersions, so 4
            // copies become 2.
            MainForm form = ClientTests.Open(folder);
            try
            {
                Assert.Equal(2, StoredCopies(file));
            }
            finally
            {
                form.Close();
                UserSettings.UseMaxVersions = false;
            }
        }

        [Fact]
        public void UpdateDatabaseRecordsAFileAddedWhileNothingWatched()
        {
            string folder = ClientTests.IncludedFolder("a.txt");
            // Added before the form opens and with no service running, so only Update database can
            // record it.
            File.WriteAllText(folder + "new.txt", "added while nothing watched");
            MainForm form = ClientTests.Open(folder);
            try
            {
                Click(form, "&File", "&Update database"); // the wait dialog closes by itself
                Assert.Contains("new.txt", ClientTests.Listed(form));
                // One stored copy, so the update stored the new file's content and did not only
                // list it.
                Assert.Equal(1, StoredCopies(folder + "new.txt"));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void AMadeUpLicenceIsAnsweredWithItsMessageAndTheStartStillRefuses()
        {
            // Keeps the current userName and licenseKey of both hives; index i maps to hive i / 2
            // and name i % 2, so 0 is LocalMachine userName, 1 is LocalMachine licenseKey, 2 is
            // CurrentUser userName and 3 is CurrentUser licenseKey.
            RegistryKey[] hives = { Registry.LocalMachine, Registry.CurrentUser };
            string[] names = { "userName", "licenseKey" };
            object[] stored = new object[4];
            for (int i = 0; i < 4; i++)
                using (RegistryKey key = hives[i / 2].CreateSubKey(@"Software\History Explorer"))
                    stored[i] = key.GetValue(names[i % 2]);
            List<string> messages = new List<string>();
            Timer boxes = AnswerMessageBoxes(messages);
            bool started = false;
            try
            {
                // Armed before ShowDialog, so the timer fills in the name and key and presses OK
                // while the dialog runs.
                OnDialog<DlgLicense>(dlg =>
                {
                    ClientTests.Field<TextBox>(dlg, "txtName").Text = "Jane Doe";
                    ClientTests.Field<TextBox>(dlg, "txtLicense").Text = "ABCD-1234-EFGH";
                    ClientTests.Field<Button>(dlg, "btnOK").PerformClick();
                });
                using (DlgLicense dlg = new DlgLicense())
                    dlg.ShowDialog();
                // The mismatch text is caught by AnswerMessageBoxes.
                Assert.Contains("The name and license don't match. \nPlease check that everything is exactly correct and try again.", messages);
                try
                {
                    // CheckLicense decides whether the program may start; with the made-up licence
                    // it must return false.
                    started = new DlgLicense().CheckLicense();
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // Mono 6.8 cannot open the shop page (Process.Start of a URL); the start is refused all the same
                }
            }
            finally
            {
                boxes.Stop();
                // Puts back each value read at the start, or deletes a value that didn't exist
                // then, using the same i / 2 and i % 2 mapping; DeleteValue with false doesn't
                // throw when the value is missing.
                for (int i = 0; i < 4; i++)
                    using (RegistryKey key = hives[i / 2].CreateSubKey(@"Software\History Explorer"))
                        if (stored[i] == null)
                            key.DeleteValue(names[i % 2], false);
                        else
                            key.SetValue(names[i % 2], stored[i]);
            }
            // Asserted after the registry is put back, and started stays false if CheckLicense
            // threw.
            Assert.False(started);
        }
    }
}
