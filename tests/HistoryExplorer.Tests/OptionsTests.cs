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
            Timer timer = new Timer();
            timer.Interval = 200;
            Form seen = null; // acted on a tick after it was first seen, once it has loaded
            timer.Tick += delegate
            {
                Form dlg = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (dlg == null || dlg != seen)
                {
                    seen = dlg;
                    return;
                }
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
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name == "MessageBoxForm").ToList())
                {
                    texts.Add(ClientTests.Field<string>(box, "msgbox_text"));
                    box.Close();
                }
            };
            timer.Start();
            return timer;
        }

        static void Click(MainForm form, string menu, string item)
        {
            ToolStripMenuItem m = form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().First(i => i.Text == menu);
            m.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == item).PerformClick();
        }

        static List<string> TreeChildren(MainForm form)
        {
            TreeNode node = ClientTests.Field<FolderTreeView>(form, "folderTree").SelectedNode;
            node.Expand();
            return node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToList();
        }

        /// <summary>Pumps until a visible form of type T is open, up to 8 s.</summary>
        static T WaitFor<T>() where T : Form
        {
            for (int i = 0; i < 40; i++)
            {
                ClientTests.Pump(200);
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form != null)
                    return form;
            }
            return null;
        }

        /// <summary>Opens the folder and waits for the service's first poll, which reloads its watchers.</summary>
        static MainForm OpenWatched(string folder)
        {
            UserSettings.MinFileDiffTime = 0;
            MainForm form = ClientTests.Open(folder);
            ClientTests.Pump(1000);
            return form;
        }

        static int StoredCopies(string file)
        {
            using (Data data = new Data(false))
                return data.GetFileEvents(file).Count(e => data.CopyFileVersionToPath(e, TestEnv.NewFolder(), "v") != "");
        }

        [Fact]
        public void OptionsAreSavedOnCloseAndAppliedToTheTree()
        {
            string folder = ClientTests.IncludedFolder("a.txt");
            Directory.CreateDirectory(folder + ".hid");
            UserSettings.IncludeHiddenFolders = false;
            List<string> messages = new List<string>();
            Timer boxes = AnswerMessageBoxes(messages);
            MainForm form = ClientTests.Open(folder);
            try
            {
                Assert.DoesNotContain(".hid", TreeChildren(form));
                string fallback = null;
                OnDialog<DlgToolsSettings>(dlg =>
                {
                    ComboBox tool = ClientTests.Field<ComboBox>(dlg, "comboBoxDiff");
                    tool.SelectedItem = "WinMerge"; // not installed here
                    fallback = (string)tool.SelectedItem;
                    tool.SelectedItem = "Other...";
                    ClientTests.Field<TextBox>(dlg, "textBoxOther").Text = "meld %1 %2";
                    ClientTests.Field<CheckBox>(dlg, "checkBoxFileSavedNotifiers").Checked = false;
                    ClientTests.Field<CheckBox>(dlg, "checkShowHidden").Checked = true;
                    ClientTests.Field<Button>(dlg, "btnClose").PerformClick();
                });
                Click(form, "&Tools", "&Options...");
                Assert.Equal("None", fallback);
                Assert.Contains("The software couldn't be found. Please install it and try again.", messages);
                Assert.Contains(".hid", TreeChildren(form));
            }
            finally
            {
                form.Close();
                boxes.Stop();
            }
            // a restart reads them back
            typeof(UserSettings).GetField("includeHiddenFolders", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            UserSettings.Initiate();
            Assert.True(UserSettings.IncludeHiddenFolders);
            Assert.False(UserSettings.ShowNotificationsUpdatedFiles);
            Assert.Equal("Other...", HistoryExplorer.Client.Logic.Database.GetSetting("CompareTool"));
            Assert.Equal("meld %1 %2", HistoryExplorer.Client.Logic.Database.GetSetting("CompareToolCommand"));
            UserSettings.IncludeHiddenFolders = false;
            UserSettings.ShowNotificationsUpdatedFiles = true;
        }

        [Fact]
        public void SavingATrackedFileShowsItsNotificationWhoseButtonsCommentAndDelete()
        {
            string folder = ClientTests.IncludedFolder("a.txt");
            string file = folder + "a.txt";
            MainForm form = OpenWatched(folder);
            try
            {
                File.WriteAllText(file, "third");
                DlgTrayNotificationOneFile n = WaitFor<DlgTrayNotificationOneFile>();
                Assert.Equal("a.txt", ClientTests.Field<Label>(n, "labelFileName").Text);
                OnDialog<DlgEditComment>(dlg =>
                {
                    ClientTests.Field<TextBox>(dlg, "textBoxComment").Text = "from the tray";
                    ClientTests.Field<Button>(dlg, "buttonOk").PerformClick();
                });
                ClientTests.Field<Button>(n, "buttonComment").PerformClick();
                Assert.Equal("from the tray", HistoryExplorer.Client.Logic.File.GetLastFileEvent(file).comment);

                File.WriteAllText(file, "fourth");
                n = WaitFor<DlgTrayNotificationOneFile>();
                Assert.Equal(4, StoredCopies(file));
                ClientTests.Field<Button>(n, "buttonDelete").PerformClick();
                Assert.Equal(3, StoredCopies(file));
                ClientTests.Pump(3500); // the next refresh does not show the same list again
                Assert.Empty(Application.OpenForms.OfType<DlgTrayNotificationOneFile>());
            }
            finally
            {
                form.Close();
            }
        }
    }
}
