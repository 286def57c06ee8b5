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
            timer.Tick += delegate
            {
                Form dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == type);
                if (dlg == null)
                    return;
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
    }
}
