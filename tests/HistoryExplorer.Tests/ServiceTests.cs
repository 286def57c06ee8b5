/*
 * Runs the file-watching service in process through its simulated start and stop calls, and checks
 * what it records by polling the database with short-lived Data objects. WaitFor retries a check
 * every 100 ms and then asserts it one last time, so a timeout fails with the check itself.
 * Reloaded must follow every change to the included folders, including folders the service adds by
 * itself, before the next file or folder event, or that event can be missed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using HistoryExplorer.DataHandler;
using HistoryExplorer.Service;
using Xunit;

namespace HistoryExplorer.Tests
{
    public class ServiceTests
    {
        /// <summary>Waits up to 30 s for the service to record what the check looks for.</summary>
        static void WaitFor(Func<Data, bool> check)
        {
            // 300 rounds with a 100 ms sleep each give about 30 s; each round opens a new Data to
            // read the database again.
            for (int i = 0; i < 300; i++)
            {
                using (Data data = new Data(false))
                    if (check(data))
                        return;
                Thread.Sleep(100);
            }
            // The check is repeated under Assert.True, so a timeout fails the test.
            using (Data data = new Data(false))
                Assert.True(check(data));
        }

        /// <summary>
        /// Waits for the poll that reloads the watchers once the included folders changed: an
        /// event while they are recreated is not seen.
        /// </summary>
        static void Reloaded()
        {
            // Waits until the database no longer reports changed included folders, then half a
            // second more while the watchers are recreated.
            WaitFor(d => !d.HasIncludedFoldersChanged());
            Thread.Sleep(500);
        }

        static string[] Events(Data data, string file)
        {
            return data.GetFileEvents(file).Select(e => e.eventType).ToArray();
        }

        [Fact]
        public void TheServiceRecordsFilesAndFoldersOfTheIncludedFolders()
        {
            string x = TestEnv.NewFolder();
            Directory.CreateDirectory(x + "sub");
            using (Data data = new Data(false))
            {
                data.EmptyDatabase(); // X alone is watched: each watcher holds one of Linux's few inotify instances
                data.AddNewFolder(x, true, true);
            }
            UserSettings.MinFileDiffTime = 0; // a change a second later is a new version
            HistoryExplorerService service = new HistoryExplorerService();
            service.SimulateService_OnStart();
            Reloaded();
            try
            {
                string file = x + "a.txt";
                File.WriteAllText(file, "one");
                WaitFor(d => Events(d, file).SequenceEqual(new[] { "Created" }));

                Thread.Sleep(1100); // a new write time
                File.WriteAllText(file, "two");
                WaitFor(d => Events(d, file).Last() == "Updated");
                using (Data data = new Data(false))
                {
                    string copy = data.CopyFileVersionToPath(data.GetFileEvents(file).Last(), TestEnv.NewFolder(), "out.txt");
                    Assert.Equal("two", File.ReadAllText(copy));
                }

                File.Delete(file);
                WaitFor(d => Events(d, file).Last() == "Deleted");

                Directory.CreateDirectory(x + "new");
                // Folders are stored with a trailing "/", as TestEnv.NewFolder builds them, so the
                // new folder is looked up as x + "new/".
                WaitFor(d => d.GetAllFolderNames(false).Contains(x + "new/"));
                // A new sub-folder changes the included folders, so the watchers are reloaded
                // before the rename.
                Reloaded();
                Directory.Move(x + "new", x + "renamed");
                WaitFor(d => d.GetAllFolderNames(false).Contains(x + "renamed/"));
                Reloaded();
                Directory.Delete(x + "renamed");
                // A deleted folder stays in the list, marked deleted, so Single still finds it.
                WaitFor(d => d.GetAllFolders(false).Single(f => f.name == x + "renamed/").deleted);

                string y = TestEnv.NewFolder();
                using (Data data = new Data(false))
                    data.AddNewFolder(y, false, true);
                Reloaded();
                File.WriteAllText(y + "b.txt", "b");
                WaitFor(d => Events(d, y + "b.txt").Length == 1);
            }
            finally
            {
                service.SimulateService_OnStop();
            }
            // After the stop, a write in x must leave no event, even after a second.
            File.WriteAllText(x + "after.txt", "stopped");
            Thread.Sleep(1000);
            using (Data data = new Data(false))
                Assert.Empty(data.GetFileEvents(x + "after.txt"));
        }
    }
}
