/*
 * Exercises the Data store directly against real folders made by TestEnv. Each test opens a Data,
 * records a folder with AddNewFolder, changes files on disk and then calls UpdateFolder, MoveFile,
 * MoveFolder or a cleanup method. It checks the result through GetFileEvents and through the
 * stored copies that Stored reads back. All tests share one database under UserSettings.DBFolder,
 * so a test that adds filters or settings removes or clears them in a finally block. Change must
 * run before UpdateFolder for each new version, because it moves the file's write time past the
 * last recorded event.
 */
using System;
using System.IO;
using System.Linq;
using HistoryExplorer.DataHandler;
using Xunit;

namespace HistoryExplorer.Tests
{
    public class DataTests
    {
        /// <summary>
        /// Copies the version's stored copy into a fresh folder as out.txt and returns its text.
        /// Asserting on that text proves both that a copy exists and that it holds that version's
        /// content.
        /// </summary>
        static string Stored(Data data, FileEventInfo fe)
        {
            return File.ReadAllText(data.CopyFileVersionToPath(fe, TestEnv.NewFolder(), "out.txt"));
        }

        /// <summary>Writes new content with a write time a minute past the file's last version.</summary>
        static void Change(Data data, string file, string text)
        {
            // Max throws InvalidOperationException on an empty sequence, so the file must already
            // have at least one event. For example, a last event at 10:00 gives the new content a
            // write time of 10:01, which the tests then expect UpdateFolder to record as a new
            // version.
            DateTime last = data.GetFileEvents(file).Max(e => e.eventTime);
            File.WriteAllText(file, text);
            // This must come after WriteAllText, because writing the file sets its write time to
            // now.
            File.SetLastWriteTime(file, last.AddMinutes(1));
        }

        [Fact]
        public void IncludingAFolderRecordsItsTrackedFilesWithStoredCopies()
        {
            // Only a.txt is expected to be recorded. ~c.txt is rejected by its leading tilde, and
            // b.xyz is rejected because no filter lists its ending.
            string folder = TestEnv.NewFolder("a.txt", "b.xyz", "~c.txt");
            using (Data data = new Data(false))
            {
                // Lookups below use the slash-ended name, so this call also checks that a
                // backslash-ended name records the same folder.
                data.AddNewFolder(folder.TrimEnd('/') + "\\", false, true); // named as the client names it
                var names = data.GetFileNames(folder);
                Assert.Equal(new[] { folder + "a.txt" }, names);
                var events = data.GetFileEvents(folder + "a.txt");
                Assert.Equal("Created", Assert.Single(events).eventType);
                Assert.Equal("a.txt", Stored(data, events[0]));
                // Assert.Single with a predicate requires exactly one match. So there must be
                // exactly one stored copy named "0 a.txt" under DBFolder/Files, on a path that
                // contains this folder's name.
                Assert.Single(Directory.GetFiles(Path.Combine(UserSettings.DBFolder, "Files"), "0 a.txt", SearchOption.AllDirectories), f => f.Contains(Path.GetFileName(folder.TrimEnd('/'))));
            }
        }

        [Fact]
        public void FilterRulesExcludeBeatsIncludeBeatsTildeBeatsEndings()
        {
            string folder = TestEnv.NewFolder();
            using (Data data = new Data(false))
            {
                System.Collections.Generic.List<string> a = null, b = null, c = null;
                // The three lists are passed by ref, so they are reset to null before every call.
                // Each check then starts as the first call did, and nothing carries over from the
                // previous name.
                Func<string, bool> track = n => { a = b = c = null; return data.ShouldWeIncludeThisFile(folder, n, ref a, ref b, ref c); };
                // Report.TXT is tracked, so endings are matched without regard to case. The tilde
                // name is rejected, and so is the name that has no ending.
                Assert.True(track("Report.TXT"));
                Assert.False(track("~report.txt"));
                Assert.False(track("noending"));
                // A specific include outranks both the tilde rule and a missing ending filter. The
                // exclusions below then outrank that include for x.xyz and the .txt ending for
                // y.txt.
                data.IncludeSpecificFile(folder, "~report.txt");
                data.IncludeSpecificFile(folder, "x.xyz");
                Assert.True(track("~report.txt"));
                Assert.True(track("x.xyz"));
                data.ExcludeSpecificFile(folder, "x.xyz");
                data.ExcludeSpecificFile(folder, "y.txt");
                Assert.False(track("x.xyz"));
                Assert.False(track("y.txt"));
            }

            // A new type's files are added in folders unchanged since the last update too
            folder = TestEnv.NewFolder("old.abc");
            using (Data data = new Data(false))
            {
                data.AddNewFolder(folder, false, true);
                // Last Update is set a minute ahead of now, so the folder's write time is earlier
                // than the recorded update.
                data.SetSetting("Last Update", DateTime.Now.AddMinutes(1).ToString());
            }
            using (Data data = new Data(false))
            {
                try
                {
                    // old.abc was skipped when the folder was added, because .abc had no filter
                    // yet. Adding the filter and then calling AddFilteredFiles must record it.
                    data.AddFilter(".abc", "Other");
                    data.AddFilteredFiles(".abc");
                    Assert.Equal(new[] { folder + "old.abc" }, data.GetFileNames(folder));
                }
                finally
                {
                    // The filter and the setting are undone in finally, so the shared database
                    // does not keep .abc or a future Last Update for other tests.
                    data.RemoveFilter(".abc");
                    data.SetSetting("Last Update", "");
                }
            }
        }

        [Fact]
        public void UpdateFolderRecordsChangesDeletionsAndUndeletions()
        {
            string folder = TestEnv.NewFolder("a.txt");
            string file = folder + "a.txt";
            using (Data data = new Data(false))
            {
                // The file's history is expected to run Created, Updated, Deleted, Undeleted, with
                // each step recorded by a separate UpdateFolder.
                data.AddNewFolder(folder, false, true);
                Change(data, file, "second");
                data.UpdateFolder(folder, true, false);
                var events = data.GetFileEvents(file);
                Assert.Equal("Updated", events.Last().eventType);
                Assert.Equal("second", Stored(data, events.Last()));

                File.Delete(file);
                data.UpdateFolder(folder, true, false);
                Assert.Equal("Deleted", data.GetFileEvents(file).Last().eventType);

                // No Change call is needed here: after a deletion, the reappearing file is
                // recorded as Undeleted with a stored copy of its new content.
                File.WriteAllText(file, "back");
                data.UpdateFolder(folder, true, false);
                var back = data.GetFileEvents(file).Last();
                Assert.Equal("Undeleted", back.eventType);
                Assert.Equal("back", Stored(data, back));
            }
        }

        [Fact]
        public void AFileNamedWithAnApostropheKeepsItsVersions()
        {
            string folder = TestEnv.NewFolder("a's.txt");
            string file = folder + "a's.txt";
            using (Data data = new Data(false))
            {
                // The apostrophe in the name must survive both the update and the later read of
                // the stored copy.
                data.AddNewFolder(folder, false, true);
                Change(data, file, "second");
                data.UpdateFolder(folder, true, false);
                var second = data.GetFileEvents(file).Last();
                Assert.Equal("second", Stored(data, second));
                // 6 is the byte length of "second" as File.WriteAllText writes it (UTF-8, one byte
                // per character here).
                Assert.Equal(6, second.fileSize);
            }
        }

        [Fact]
        public void MovingAFileAndAFolderKeepsTheirHistory()
        {
            string folder = TestEnv.NewFolder("a.txt");
            string other = TestEnv.NewFolder();
            using (Data data = new Data(false))
            {
                data.AddNewFolder(folder, false, true);
                data.AddNewFolder(other, false, true);
                // MoveFile is called after File.Move, once the file already has its new name on
                // disk. The history then moves to b.txt as Created followed by Renamed.
                File.Move(folder + "a.txt", other + "b.txt");
                data.MoveFile(folder + "a.txt", other + "b.txt", false);
                var events = data.GetFileEvents(other + "b.txt");
                Assert.Equal(new[] { "Created", "Renamed" }, events.Select(e => e.eventType));
                Assert.Equal("a.txt", Stored(data, events[0]));

                // a file whose last version lost its stored copy is moved with a fresh one
                data.DeleteFilesBiggerThan(0);
                File.Move(other + "b.txt", other + "c.txt");
                data.MoveFile(other + "b.txt", other + "c.txt", false);
                events = data.GetFileEvents(other + "c.txt");
                Assert.Equal(new[] { "Created", "Renamed", "Renamed" }, events.Select(e => e.eventType));
                // The new Renamed event still has content "a.txt". After the copies were dropped,
                // the move stored the file again from disk.
                Assert.Equal("a.txt", Stored(data, events.Last()));

                string renamed = other.TrimEnd('/') + "-renamed/";
                Directory.Move(other, renamed);
                // Folder moves follow the same order: Directory.Move first, then MoveFolder. All
                // three events travel with c.txt.
                data.MoveFolder(other, renamed, false);
                Assert.Equal(3, data.GetFileEvents(renamed + "c.txt").Count);
                Assert.Contains(renamed, data.GetAllFolderNames(false));
            }
        }

        [Fact]
        public void LimitsDropStoredCopies()
        {
            string folder = TestEnv.NewFolder("a.txt", "big.txt");
            string file = folder + "a.txt";
            // big.txt is overwritten with 5000 bytes, above the 1000-byte threshold used below.
            File.WriteAllText(folder + "big.txt", new string('x', 5000));
            using (Data data = new Data(false))
            {
                data.AddNewFolder(folder, false, true);
                for (int i = 0; i < 3; i++)
                {
                    Change(data, file, "v" + i);
                    data.UpdateFolder(folder, true, false);
                }
                // 4 = the Created version plus three updates, each with a stored copy.
                Assert.Equal(4, data.GetFileEvents(file).Count(e => e.inDB));

                UserSettings.UseMaxVersions = true;
                UserSettings.MaxVersions = 2;
                // UseMaxVersions is switched back off in finally, so the limit of 2 does not reach
                // later tests.
                try { data.VerifyMaxVerions(); }
                finally { UserSettings.UseMaxVersions = false; }
                var events = data.GetFileEvents(file);
                Assert.Equal(2, events.Count(e => e.inDB));
                Assert.Equal("v2", Stored(data, events.Last()));
                // A cut-off an hour ahead of now lists the latest version among the out-of-date
                // ones.
                Assert.Contains(data.GetFilesOutDated(DateTime.Now.AddHours(1)), e => e.id == events.Last().id);

                // The 1000-byte limit drops big.txt's 5000-byte copy. The two short a.txt copies
                // stay.
                data.DeleteFilesBiggerThan(1000);
                Assert.DoesNotContain(data.GetFileEvents(folder + "big.txt"), e => e.inDB);
                Assert.Equal(2, data.GetFileEvents(file).Count(e => e.inDB));

                // The cut-off is the last version's own time, and one copy survives, so a version
                // at exactly that time is not counted as older.
                data.DeleteFilesOlderThan(events.Last().eventTime);
                Assert.Equal(1, data.GetFileEvents(file).Count(e => e.inDB));

                data.CleanDatabase(true);
                Assert.True(data.HasDataBaseBeenCleaned());
            }
        }

        [Fact]
        public void AFailedCommitOrOpenReachesTheCaller()
        {
            using (Data data = new Data(false))
            using (var reader = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(UserSettings.DBFolder, "HistoryExplorer.db")))
            {
                data.SetSetting("Commit", "before");
                reader.Open();
                using (var read = new System.Data.SQLite.SQLiteCommand("SELECT * FROM Settings", reader).ExecuteReader())
                {
                    read.Read(); // another reader's lock keeps the commit from writing
                    data.BeginTransaction(1);
                    data.SetSetting("Commit", "after");
                    // The failed commit reaches the caller as SQLiteException. The setting then
                    // still reads "before", so the write inside the transaction did not land.
                    Assert.Throws<System.Data.SQLite.SQLiteException>(() => data.EndTransaction());
                }
                Assert.Equal("before", data.GetSetting("Commit"));
            }

            string dbFolder = UserSettings.DBFolder;
            UserSettings.DBFolder = TestEnv.NewFolder("file") + "file/db/"; // a folder that can't be made
            // "file" is a file, not a folder, so the database path under it cannot be created, and
            // the Data constructor must throw.
            try { Assert.ThrowsAny<Exception>(() => new Data(false).Dispose()); }
            finally { UserSettings.DBFolder = dbFolder; }
        }

        [Fact]
        public void SettingsAndListsReadBackWhatWasRecorded()
        {
            string folder = TestEnv.NewFolder("small.txt", "many.txt");
            File.WriteAllText(folder + "big.txt", new string('x', 100000));
            using (Data data = new Data(false))
            {
                data.SetSetting("CompareTool", "one");
                // A second SetSetting on the same key replaces the value and does not add a second
                // one.
                data.SetSetting("CompareTool", "two");
                Assert.Equal("two", data.GetSetting("CompareTool"));

                data.EmptyDatabase(); // the lists span the whole database
                data.AddNewFolder(folder, false, true);
                // many.txt gets a second version, so it is both the most recently changed file and
                // the one with the most versions. big.txt, 100000 bytes, is the biggest.
                Change(data, folder + "many.txt", "again");
                data.UpdateFolder(folder, true, false);
                Assert.Equal(folder + "many.txt", data.GetRecentFiles(1).Single());
                Assert.Equal(folder + "big.txt", data.GetBiggestFiles(1).Single());
                Assert.Equal(folder + "many.txt", data.GetFilesWithMostVersions(1).Single());
            }
        }
    }
}
