using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: HistoryExplorer.Tests.PrivateDataFolder]

namespace HistoryExplorer.Tests
{
    /// <summary>Every test starts on the run's private data folder, whatever it touches first.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class PrivateDataFolderAttribute : Xunit.Sdk.BeforeAfterTestAttribute
    {
        public override void Before(System.Reflection.MethodInfo methodUnderTest)
        {
            Directory.CreateDirectory(TestEnv.Root);
        }
    }

    /// <summary>
    /// One private data folder for the whole run (the data layer keeps its paths in statics), and a
    /// fresh folder of files for each test.
    /// </summary>
    public static class TestEnv
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "he-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnv()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        }

        /// <summary>A new folder with the given files, named the way the data layer stores folders.</summary>
        public static string NewFolder(params string[] files)
        {
            string folder = Path.Combine(Root, "files", Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            foreach (string f in files)
                File.WriteAllText(Path.Combine(folder, f), f);
            return folder + Path.DirectorySeparatorChar;
        }
    }
}
