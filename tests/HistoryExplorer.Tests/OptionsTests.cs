using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HistoryExplorer.Client;
using HistoryExplorer.Client.Controls;
using HistoryExplorer.Client.Forms;
using HistoryExplorer.DataHandler;
using Xunit;

namespace HistoryExplorer.Tests
{
    /// <summary>Options, tray notifications, database upkeep and the licence dialogs.</summary>
    public class OptionsTests
    {
        /// <summary>When a dialog of type T opens, act on it as a user would.</summary>
        static void OnDialog<T>(Action<T> act) where T : Form
        {
            OnDialog(typeof(T).Name, f => act((T)f));
        }

        /// <summary>MessageBoxForm is Mono's message box.</summary>
        static void OnDialog(string type, Action<Form> act)
        {
            Timer timer = new Timer();
            timer.Interval = 200;
            Form seen = null; // acted on a tick after it was first seen, once it has loaded
            timer.Tick += delegate
            {
                Form dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == type);
                if (dlg == null || dlg != seen)
                {
                    seen = dlg;
                    return;
                }
                timer.Stop();
                act(dlg);
            };
            timer.Start();
        }

        static void Shot(string name)
        {
            System.Diagnostics.Process.Start("import", "-window root /tmp/i8/" + name + ".png").WaitForExit();
        }

        static void Dump(TreeNodeCollection nodes, string ind)
        {
            foreach (TreeNode n in nodes) { File.AppendAllText("/tmp/i8/tree.txt", ind + n.Text + " | " + ShellOperations.GetFilePath(n) + "\n"); Dump(n.Nodes, ind + "  "); }
        }

        static void Click(MainForm form, string menu, string item)
        {
            ToolStripMenuItem m = form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().First(i => i.Text == menu);
            m.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == item).PerformClick();
        }

        static List<string> TreeChildren(MainForm form)
        {
            FolderTreeView t = ClientTests.Field<FolderTreeView>(form, "folderTree");
            Dump(t.Nodes, "");
            TreeNode node = t.SelectedNode;
            node.Expand();
            return node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToList();
        }

        [Fact]
        public void OptionsAreSavedOnCloseAndShowHiddenFolders()
        {
            string folder = ClientTests.IncludedFolder("a.txt");
            Directory.CreateDirectory(folder + ".hid");
            UserSettings.IncludeHiddenFolders = false;
            MainForm form = ClientTests.Open(folder);
            try
            {
                Assert.DoesNotContain(".hid", TreeChildren(form));
                OnDialog<DlgToolsSettings>(dlg =>
                {
                    Shot("options");
                    OnDialog("MessageBoxForm", box => { Shot("notfound"); box.Close(); });
                    ClientTests.Field<ComboBox>(dlg, "comboBoxDiff").SelectedItem = "WinMerge";
                    ClientTests.Field<CheckBox>(dlg, "checkShowHidden").Checked = true;
                    ClientTests.Field<Button>(dlg, "btnClose").PerformClick();
                });
                Click(form, "&Tools", "&Options...");
                Assert.Contains(".hid", TreeChildren(form));
                Shot("after");
            }
            finally
            {
                form.Close();
            }
        }

        /// <summary>Saves a file of the open window's folder and waits for the one-file notification.</summary>
        static DlgTrayNotificationOneFile SaveAndWait(string file, string text)
        {
            File.WriteAllText(file, text);
            for (int i = 0; i < 40; i++)
            {
                ClientTests.Pump(200);
                DlgTrayNotificationOneFile n = Application.OpenForms.OfType<DlgTrayNotificationOneFile>().FirstOrDefault(f => f.Visible);
                if (n != null)
                    return n;
            }
            File.WriteAllText("/tmp/i8/dbg.txt", DateTime.Now + " log: " + File.ReadAllText(Path.Combine(TestEnv.Root, "config", "History Explorer", "log.txt")));
            return null;
        }

        [Fact]
        public void SavingATrackedFileShowsItsNotificationWhoseButtonsCommentAndDelete()
        {
            string folder = ClientTests.IncludedFolder("a.txt");
            UserSettings.MinFileDiffTime = 0;
            MainForm form = ClientTests.Open(folder);
            ClientTests.Pump(1000); // the service's first poll reloads its watchers with the new folder
            try
            {
                DlgTrayNotificationOneFile n = SaveAndWait(folder + "a.txt", "third");
                ClientTests.Pump(1000);
                Shot("onefile");
                Assert.Equal("a.txt", ClientTests.Field<Label>(n, "labelFileName").Text);
                OnDialog<DlgEditComment>(dlg =>
                {
                    ClientTests.Field<TextBox>(dlg, "textBoxComment").Text = "from the tray";
                    Shot("comment");
                    ClientTests.Field<Button>(dlg, "buttonOk").PerformClick();
                    File.WriteAllText("/tmp/i8/dbg4.txt", "c=" + dlg.comment + " vis=" + dlg.Visible);
                });
                File.WriteAllText("/tmp/i8/dbg3.txt", ClientTests.Field<List<string>>(n, "fileNames").Count + " " + string.Join(",", ClientTests.Field<List<string>>(n, "fileNames")) + " v=" + HistoryExplorer.Client.Logic.File.GetLastFileEvent(folder + "a.txt").version);
                ClientTests.Field<Button>(n, "buttonComment").PerformClick();
                File.WriteAllText("/tmp/i8/dbg2.txt", ClientTests.Field<List<string>>(n, "fileNames").Count + " " + n.IsDisposed + " " + HistoryExplorer.Client.Logic.File.GetLastFileEvent(folder + "a.txt").version);
                Assert.Equal("from the tray", HistoryExplorer.Client.Logic.File.GetLastFileEvent(folder + "a.txt").comment);

                n = SaveAndWait(folder + "a.txt", "fourth");
                Assert.Equal("Don't save (version 4)", ClientTests.Field<Button>(n, "buttonDelete").Text);
                ClientTests.Field<Button>(n, "buttonDelete").PerformClick();
                Assert.Equal(3, ClientTests.Blobs(form));
                Assert.Equal("from the tray", HistoryExplorer.Client.Logic.File.GetLastFileEvent(folder + "a.txt").comment);
                ClientTests.Pump(3500); // the list shown is not shown again
                Assert.Empty(Application.OpenForms.OfType<DlgTrayNotificationOneFile>());
            }
            finally
            {
                form.Close();
                File.Copy(Path.Combine(TestEnv.Root, "config", "History Explorer", "log.txt"), "/tmp/i8/log.txt", true);
            }
        }
    }
}
