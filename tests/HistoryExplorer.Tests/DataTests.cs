using System.IO;
using System.Linq;
using HistoryExplorer.DataHandler;
using Xunit;

namespace HistoryExplorer.Tests
{
    public class DataTests
    {
        static string Root = TestEnv.Root;

        [Fact]
        public void IncludingAFolderRecordsItsTrackedFilesWithStoredCopies()
        {
            string folder = TestEnv.NewFolder("a.txt", "b.xyz", "~c.txt");
            using (Data data = new Data(false))
            {
                data.AddNewFolder(folder, false, true);
                var names = data.GetFileNames(folder);
                Assert.Contains(folder + "a.txt", names);
                Assert.DoesNotContain(folder + "b.xyz", names);
                var events = data.GetFileEvents(folder + "a.txt");
                Assert.Single(events);
                string copy = data.CopyFileVersionToPath(events[0], TestEnv.NewFolder(), "out.txt");
                Assert.Equal("a.txt", File.ReadAllText(copy));
            }
        }
    }
}
