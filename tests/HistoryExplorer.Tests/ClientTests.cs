using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HistoryExplorer.Client;
using HistoryExplorer.Client.Controls;
using HistoryExplorer.DataHandler;
using Xunit;

namespace HistoryExplorer.Tests
{
    /// <summary>
    /// The client's jobs, behind the licence check: MainForm is created directly, as the program
    /// creates it once the check has passed.
    /// </summary>
    public class ClientTests
    {
        /// <summary>A private field of one of the program's controls.</summary>
        internal static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        internal static void Pump(int milliseconds = 200)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            do { Application.DoEvents(); System.Threading.Thread.Sleep(10); } while (DateTime.Now < end);
        }

        /// <summary>An included folder with the given files from two days ago, a.txt with a second version a day later.</summary>
        internal static string IncludedFolder(params string[] files)
        {
            string folder = TestEnv.NewFolder(files);
            foreach (string file in files)
                File.SetLastWriteTime(folder + file, DateTime.Now.AddDays(-2));
            using (Data data = new Data(false))
            {
                data.AddNewFolder(folder, false, true);
                if (files.Contains("a.txt"))
                {
                    File.WriteAllText(folder + "a.txt", "second");
                    File.SetLastWriteTime(folder + "a.txt", DateTime.Now.AddDays(-1));
                    data.UpdateFolder(folder, true, false);
                }
            }
            return folder;
        }

        internal static MainForm Open(string folder)
        {
            UserSettings.Folder = folder;
            MainForm form = new MainForm();
            form.Show();
            Pump();
            return form;
        }

        internal static ListView List(MainForm form)
        {
            return Field<ListView>(Field<FileListControl>(form, "fileList"), "listView1");
        }

        internal static List<string> Listed(MainForm form)
        {
            return List(form).Items.Cast<ListViewItem>().Select(i => i.Text).ToList();
        }

        /// <summary>Raises a control's protected event method, as Windows does for a user's input.</summary>
        internal static void Raise(object control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
            Pump(100);
        }

        internal static int Blobs(MainForm form)
        {
            object panel = Field<object>(Field<TimeLineControl>(form, "timeLine"), "innerPanel2");
            return Field<IList>(panel, "mBlobs").Count;
        }

        [Fact]
        public void TheWindowOpensOnTheLastFolderWithItsFilesAndVersions()
        {
            string folder = IncludedFolder("a.txt");
            MainForm form = Open(folder);
            try
            {
                Assert.Equal(folder, form.GetCurrentPath());
                Assert.Contains("a.txt", Listed(form));
                Assert.Equal(2, Blobs(form));
                form.Size = new System.Drawing.Size(1000, 700);
                Pump();
            }
            finally
            {
                form.Close();
            }
            form = Open(folder); // a second start restores what the first saved
            try
            {
                Assert.Equal(1000, form.Width);
            }
            finally
            {
                form.Close();
            }
        }
    }
}
