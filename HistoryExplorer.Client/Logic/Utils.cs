/*
 * Static helpers shared across the client. They keep references to the main UI parts, round dates
 * down to the boundaries the timeline's zoom levels use, and format paths and file sizes. They
 * also append log lines to a file in the per-user data folder and open files or folders with the
 * system handler. Compare tools are resolved through registry lookups, and the two selected file
 * versions are written to temp files and handed to the chosen tool. Several lists are built lazily
 * on first use and then shared, so later callers get the same instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using HistoryExplorer.DataHandler;
using HistoryExplorer.Client.Controls;
using HistoryExplorer.Client.Forms;
using HistoryExplorer.Client.Model;
using IWshRuntimeLibrary;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;
using HistoryExplorer.Service;
using Microsoft.Win32;

namespace HistoryExplorer.Client.Logic {
    public class Utils {
        /// <summary>
        /// These shared references stay null until something assigns them, so the helpers that use
        /// them, such as CompareFiles with mainForm, need that done first.
        /// </summary>
        public static TimeLineControl timeLineControl;
        public static MainForm mainForm;
        public static FileListControl fileList;
        public static DoubleBufferedPanel doubleBufferedPanel;
        public static DetailedFileListControl detailedFileListControl;
        public static HistoryExplorerService service;
        /// <summary>
        /// Built by ZoomInfos() on first call. GetZoomInfoFromString reads this field directly, so
        /// ZoomInfos() must have run before it.
        /// </summary>
        private static List<ZoomInfo> zoomInfos;
        /// <summary>
        /// While this is false, LogDebug writes nothing, so stack traces and inner exceptions never
        /// reach the log.
        /// </summary>
        private static bool debug = false;
        private static string myComputer = "My Computer";
        /// <summary>
        /// Each entry is a list of three strings: the name shown to the user, the registry subkey
        /// path, and the value name that holds the tool's command or executable.
        /// </summary>
        private static List<List<string>> compareTools;


        /// <summary>
        /// Built once, then the same mutable list is returned on every call. GetCompareToolExe
        /// looks entries up by their first element.
        /// </summary>
        public static List<List<string>> GetCompareTools() {
            if (compareTools == null) {
                compareTools = new List<List<string>>();
                compareTools.Add(new List<string>(new string[] { "WinMerge", @"Software\Thingamahoochie\WinMerge", "Executable" }));
                compareTools.Add(new List<string>(new string[] { "KDiff", @"Software\KDiff3\diff-ext", "diffcommand" }));
                compareTools.Add(new List<string>(new string[] { "DiffMerge", @"Software\SourceGear\SourceGear DiffMerge", "Location" }));
                compareTools.Add(new List<string>(new string[] { "Beyond Compare", @"Software\Scooter Software\Beyond Compare 3", "ExePath" }));
                compareTools.Add(new List<string>(new string[] { "ExamDiff Pro", @"Software\PrestoSoft\ExamDiff Pro", "ExePath" }));
            }
            return compareTools;
        }

        /// <summary>
        /// A negative odd number leaves a remainder of -1, which is still nonzero, so -3 counts as
        /// odd.
        /// </summary>
        public static bool IsOdd(int nr) {
            int remainder;
            Math.DivRem(nr, 2, out remainder);
            if (remainder != 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The remainder takes the sign of nr, so DivRem(-7, 3) is -1. A div of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public static int DivRem(int nr, int div) {
            int remainder;
            Math.DivRem(nr, div, out remainder);
            return remainder;
        }

        /// <summary>
        /// Counting starts at the week holding 1 January rather than following ISO weeks, so late
        /// December can give 53. For example, with 1 January on a Monday, 31 December gives (365 +
        /// 1 - 2) / 7 + 1 = 53.
        /// </summary>
        public static int WeekOfYear(DateTime date) {
            // This is the weekday of 1 January, Monday 1 to Sunday 7.
            var firstDayOfYearWeekday = ((int)date.AddDays((-1 * date.DayOfYear) + 1).DayOfWeek + 6) % 7 + 1;
            // Weeks start on Monday, and the partial week holding 1 January is week 1. With 1
            // January on a Monday, 8 January gives (8 + 1 - 2) / 7 + 1 = 2. With 1 January on a
            // Sunday, Monday 2 January gives (2 + 7 - 2) / 7 + 1 = 2.
            return ((date.DayOfYear + firstDayOfYearWeekday - 2) / 7) + 1;
        }

        /// <summary>
        /// This steps back to 1 January, and the chain of RoundTo calls then clears the day, hour,
        /// minute and second in turn. Only whole seconds are removed, so any fraction of a second
        /// stays in the result.
        /// </summary>
        public static DateTime RoundToYear(DateTime date) {
            DateTime newDate = date.AddDays(-1 * (date.DayOfYear - 1));
            return RoundToMonth(newDate);
        }

        /// <summary>
        /// For example, 17 March 14:25:30 becomes 1 March 14:25:30 here and then 1 March 00:00:00
        /// through RoundToDay.
        /// </summary>
        public static DateTime RoundToMonth(DateTime date) {
            DateTime newDate = date.AddDays(-1 * (date.Day - 1));
            return RoundToDay(newDate);
        }

        /// <summary>
        /// Monday is DayOfWeek 1 and maps to itself. A Wednesday (3) moves back 2 days and a
        /// Sunday (0) 6 days before the time is cleared.
        /// </summary>
        public static DateTime RoundToWeek(DateTime date) {
            DateTime newDate = date.AddDays(-1 * (((int)date.DayOfWeek + 6) % 7));
            return RoundToDay(newDate);
        }

        /// <summary>
        /// Each of these rounders removes its own unit and then hands off to the next smaller one,
        /// so the result is cleared all the way down to whole seconds.
        /// </summary>
        public static DateTime RoundToDay(DateTime date) {
            DateTime newDate = date.AddHours(-1 * date.Hour);
            return RoundToHour(newDate);
        }

        public static DateTime RoundToHour(DateTime date) {
            DateTime newDate = date.AddMinutes(-1 * date.Minute);
            return RoundToMinute(newDate);
        }

        public static DateTime RoundToMinute(DateTime date) {
            return date.AddSeconds(-1 * date.Second);
        }

        /// <summary>
        /// For example, 14:37:45 has a minute remainder of 7, which gives 14:30:45, and
        /// RoundToMinute then gives 14:30:00.
        /// </summary>
        public static DateTime RoundTo10Minute(DateTime date) {
            int remainder;
            Math.DivRem(date.Minute, 10, out remainder);
            DateTime newDate = date.AddMinutes(-1 * remainder);
            return RoundToMinute(newDate);
        }

        /// <summary>
        /// The entries are ordered from the finest zoom to the coarsest. The spans are fixed
        /// approximations: a month is 31 days, three months are 92 days, and a year is 365 days
        /// without leap days.
        /// </summary>
        public static List<ZoomInfo> ZoomInfos() {
            if (zoomInfos == null) {
                zoomInfos = new List<ZoomInfo>();
                zoomInfos.Add(new ZoomInfo(ZoomLevel.TenMinutes, "10 Minutes", new TimeSpan(0, 10, 0)));
                zoomInfos.Add(new ZoomInfo(ZoomLevel.Hour, "Hour", new TimeSpan(0, 1, 0, 0)));
                zoomInfos.Add(new ZoomInfo(ZoomLevel.SixHour, "6 Hours", new TimeSpan(0, 6, 0, 0)));
                zoomInfos.Add(new ZoomInfo(ZoomLevel.Day, "Day", new TimeSpan(1, 0, 0, 0)));
                zoomInfos.Add(new ZoomInfo(ZoomLevel.Week, "Week", new TimeSpan(7, 0, 0, 0)));
                zoomInfos.Add(new ZoomInfo(ZoomLevel.Month, "Month", new TimeSpan(31, 0, 0, 0)));
                zoomInfos.Add(new ZoomInfo(ZoomLevel.ThreeMonth, "3 Months", new TimeSpan(92, 0, 0, 0)));
                zoomInfos.Add(new ZoomInfo(ZoomLevel.Year, "Year", new TimeSpan(365, 0, 0, 0)));
                zoomInfos.Add(new ZoomInfo(ZoomLevel.FourYear, "4 Years", new TimeSpan(365 * 4, 0, 0, 0)));
                zoomInfos.Add(new ZoomInfo(ZoomLevel.TenYear, "10 Years", new TimeSpan(365 * 10, 0, 0, 0)));

            }
            return zoomInfos;
        }

        /// <summary>
        /// This compares name against each entry's ToString() and returns the first match, or null
        /// when nothing matches.
        /// </summary>
        public static ZoomInfo GetZoomInfoFromString(string name) {
            foreach (ZoomInfo zoomInfo in zoomInfos) {
                if (zoomInfo.ToString() == name) {
                    return zoomInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// A path of three characters or fewer, such as a drive root like "C:\", is returned
        /// unchanged. Otherwise one trailing separator is dropped, so "C:\Docs\Work\" gives "Work".
        /// </summary>
        public static string GetLastFolderNameFromPath(string path) {
            if (path.Length <= 3) {
                return path;
            }
            path = ExcludeTrailingSlash(path);
            return Path.GetFileName(path);
        }

        /// <summary>
        /// For example, "C:\A\B\" becomes "C:\A\B", then "C:\A\" once its last character is cut,
        /// then "C:\A" from GetDirectoryName, and finally "A".
        /// </summary>
        public static string GetSecondLastFolderNameFromPath(string path) {
            path = ExcludeTrailingSlash(path);
            path = path.Substring(0, path.Length - 1);
            path = Path.GetDirectoryName(path);
            if (path.Length <= 3) {
                return path;
            }

            path = ExcludeTrailingSlash(path);
            return Path.GetFileName(path);
        }

        /// <summary>
        /// Null or empty input gives "", not a lone separator.
        /// </summary>
        public static string IncludeTrailingSlash(string folder) {
            if (String.IsNullOrEmpty(folder)) return "";
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                return folder + Path.DirectorySeparatorChar;
            }
            return folder;
        }

        /// <summary>
        /// This removes at most one trailing backslash or platform separator. Null input throws.
        /// </summary>
        public static string ExcludeTrailingSlash(string folder) {
            if (!folder.EndsWith(@"\") && !folder.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                return folder;
            }
            return folder.Substring(0, folder.Length - 1);
        }

        /// <summary>
        /// A missing file is ignored without any message. Only shell failures with this one error
        /// code fall back to the system "Open With" dialog started through rundll32. Other Win32
        /// errors are caught and dropped.
        /// </summary>
        public static void OpenFile(String filename) {
            if (!System.IO.File.Exists(filename)) {
                return;
            }
            try {
                OpenWithShell(filename);
            } catch (System.ComponentModel.Win32Exception ex) {
                if (ex.ErrorCode == -2147467259) {
                    String p = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    p = Utils.IncludeTrailingSlash(p);

                    ProcessStartInfo startInfo = new ProcessStartInfo(p + @"rundll32.exe");
                    startInfo.Arguments = p + "shell32.dll, OpenAs_RunDLL " + filename;
                    Process.Start(startInfo);
                }
            }
        }

        /// <summary>
        /// A folder that does not exist is ignored.
        /// </summary>
        public static void OpenFolder(String foldername) {
            if (Directory.Exists(foldername)) {
                OpenWithShell(foldername);
            }
        }

        /// <summary>
        /// Opens a file, folder or web address with the system's handler: Mono's shell start opens
        /// none on Unix, xdg-open (xdg-utils) does.
        /// </summary>
        internal static void OpenWithShell(String target) {
            try {
                Process.Start(target);
            } catch (System.ComponentModel.Win32Exception) when (Environment.OSVersion.Platform == PlatformID.Unix) {
                // The quotes keep a target with spaces as a single argument, and with
                // UseShellExecute off, xdg-open is started directly.
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + target + "\"") { UseShellExecute = false });
            }
        }

        /// <summary>
        /// FileInfo.Length throws FileNotFoundException when the file does not exist.
        /// </summary>
        public static string GetFileSizeString(string filePath) {
            return ConvertFileSizeToString(new FileInfo(filePath).Length);
        }

        /// <summary>
        /// The unit changes once a size passes 900 of the current unit, so values show as fractions
        /// of the next unit instead of reaching 1024. For example, 950 bytes gives "0.93 KB" and
        /// 1,000,000 bytes gives "0.95 MB", while exactly 900 stays "900 bytes". The number is
        /// formatted with the current culture, so the decimal separator can differ.
        /// </summary>
        public static string ConvertFileSizeToString(Int64 fileSizeInt) {
            double fileSizeDouble = Convert.ToDouble(fileSizeInt);
            string fileSize = fileSizeInt.ToString() + " bytes";
            if (fileSizeInt > (900 * 1024 * 1024)) { //900 MB
                fileSizeDouble = fileSizeDouble / (1024 * 1024 * 1024);
                double gb = Math.Round(fileSizeDouble, 2);
                fileSize = gb.ToString() + " GB";
            } else if (fileSizeInt > 900 * 1024) { //900 KB
                fileSizeDouble = fileSizeDouble / (1024 * 1024);
                double mb = Math.Round(fileSizeDouble, 2);
                fileSize = mb.ToString() + " MB";
            } else if (fileSizeInt > 900) { // 900 Bytes
                fileSizeDouble = fileSizeDouble / (1024);
                double kb = Math.Round(fileSizeDouble, 2);
                fileSize = kb.ToString() + " KB";
            }
            return fileSize;
        }

        public static void LogDebug(string functionName, string text) {
            if (debug) {
                Utils.Log(functionName, text);
            }
        }

        /// <summary>
        /// The message is always logged, but the stack trace and inner exception go through
        /// LogDebug, so they appear only in debug mode.
        /// </summary>
        public static void LogException(string functionName, Exception ex) {
            Utils.Log(functionName, ex.Message);
            Utils.LogDebug("\tDetails", ex.StackTrace);
            if (ex.InnerException != null) {
                Utils.LogDebug("\tDetails", ex.InnerException.Message);
                Utils.LogDebug("\tDetails", ex.InnerException.StackTrace);
            }
        }

        /// <summary>
        /// Each call appends one tab-separated line stamped with local time. It calls GetDataFolder
        /// every time, so the folder is created if it is missing. File errors are not caught here
        /// and pass to the caller.
        /// </summary>
        public static void Log(string functionName, string text) {
            string fileName = GetLogFileName();
            System.IO.File.AppendAllText(fileName, DateTime.Now.ToString() +
                 "\t   [CLIENT] " +
                 functionName + "\t    " +
                 text + "\n");
        }

        /// <summary>
        /// Lives under the roaming application data folder. The trailing backslash lets callers
        /// append file names directly. When the folder is first created, its user gets a
        /// full-control rule.
        /// </summary>
        public static string GetDataFolder() {
            String environmentProgramDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\History Explorer\";
            if (!Directory.Exists(environmentProgramDataFolder)) {
                Directory.CreateDirectory(environmentProgramDataFolder);
                // The access rule is added only when the folder is first created, not on later
                // calls.
                Utils.GiveUserAccess(environmentProgramDataFolder);
            }
            return environmentProgramDataFolder;
        }

        public static string GetLogFileName() {
            return Utils.GetDataFolder() + "log.txt";
        }

        /// <summary>
        /// Each byte becomes two upper-case hex digits, so { 0x0A, 0xFF } gives "0AFF". An empty
        /// array gives "".
        /// </summary>
        public static string BytesToHex(byte[] bytes) {
            string result = "";
            for (int i = 0; i < bytes.Length; i++) {
                result += bytes[i].ToString("X2");
            }
            return result;
        }

        /// <summary>
        /// Holds the display label for the computer root, which is "My Computer" until it is set.
        /// </summary>
        public static string MyComputerString {
            get {
                return myComputer;
            }
            set {
                myComputer = value;
            }
        }

        /// <summary>
        /// The target is read through a Windows Script Host shortcut object. "" is returned when no
        /// shortcut object comes back.
        /// </summary>
        public static string GetLinkTarget(string path) {
            var shell = new WshShell();
            var link = (IWshShortcut)shell.CreateShortcut(path);
            if (link == null) {
                return "";
            }
            return link.TargetPath;
        }

        /// <summary>
        /// The user running the program gets full control, beside the rules the path already has.
        /// </summary>
        public static void GiveUserAccess(string path) {
            try {
                FileSecurity fileSecurity = System.IO.File.GetAccessControl(path);
                SecurityIdentifier user = WindowsIdentity.GetCurrent().User;
                fileSecurity.AddAccessRule(new FileSystemAccessRule(user, FileSystemRights.FullControl, AccessControlType.Allow));
                System.IO.File.SetAccessControl(path, fileSecurity);
            }
            catch (PlatformNotSupportedException) { } // no such ACLs on Unix
        }

        /// <summary>
        /// The immediate children come first, then each child's whole subtree in turn. For folders
        /// A and B, the order is A, B, then A's descendants, then B's. A folder that cannot be
        /// listed contributes nothing and does not stop the walk.
        /// </summary>
        public static List<string> GetDirectories(string topPath, bool includeSubFolders) {
            List<string> directories = new List<string>();
            try {
                directories.AddRange(Directory.GetDirectories(topPath));
            } catch {
                return directories;
            }
            if (includeSubFolders) {
                List<string> subFolders = new List<string>();
                foreach (string dir in directories) {
                    subFolders.AddRange(GetDirectories(dir, true));
                }
                directories.AddRange(subFolders);
            }
            return directories;
        }

        /// <summary>
        /// This times the creation of a temp file, 1000 overwrites of a short line, and the
        /// deletion. Stopwatch ticks depend on Stopwatch.Frequency, so the scale of the result
        /// varies from machine to machine.
        /// </summary>
        public static long Benchmark() {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            string tempFileName = Path.GetTempFileName();

            for (int i = 0; i < 1000; i++) {
                System.IO.File.WriteAllText(tempFileName, "number " + i.ToString() + "\n");
            }
            System.IO.File.Delete(tempFileName);
            sw.Stop();
            return sw.ElapsedTicks / 400;
        }

        /// <summary>
        /// File.Delete does not throw when the log file is missing.
        /// </summary>
        internal static void ClearLog() {
            System.IO.File.Delete(GetLogFileName());
        }

        /// <summary>
        /// The local machine hive is checked before the current user hive. A missing subkey or
        /// value, or any other failure, moves on to the next hive, and "" is returned when neither
        /// has a value.
        /// </summary>
        public static string GetRegistryValue(string path, string key) {
            try {
                RegistryKey rk = Registry.LocalMachine;
                rk = rk.OpenSubKey(path);
                object o = rk.GetValue(key);
                if (o != null) {
                    return o.ToString();
                }
            } catch {

            }
            try {
                RegistryKey rk = Registry.CurrentUser;
                rk = rk.OpenSubKey(path);
                object o = rk.GetValue(key);
                if (o != null) {
                    return o.ToString();
                }
            } catch {

            }
            return "";
        }


        /// <summary>
        /// At least two selected events are required, and only the first two are compared. Unless
        /// the setting is "Other...", the stored command is replaced by the registry path of the
        /// chosen tool followed by the placeholders %1 and %2. Each placeholder becomes a quoted
        /// temp file path holding one version.
        /// </summary>
        internal static void CompareFiles() {
            if (mainForm.selectedFileEvents.Count < 2) {
                MessageBox.Show("Please select 2 files.");
                return;
            }
            string compareTool = Database.GetSetting("CompareTool");
            string compareToolCommand = Database.GetSetting("CompareToolCommand");
            if (String.IsNullOrEmpty(compareTool) || compareTool == "None") {
                MessageBox.Show("Please select a compare files tool from the Setting dialog.");
                return;
            }
            else if(compareTool != "Other...") {
                string compareToolExe = GetCompareToolExe();
                compareToolCommand = "\"" + compareToolExe + "\" %1 %2";
            }
            string tempFile1 = Path.GetTempFileName();
            string tempFile2 = Path.GetTempFileName();

            HistoryExplorer.Client.Logic.File.SaveHistoryFile(mainForm.selectedFileEvents[0].mFileWrapper, mainForm.selectedFileEvents[0], tempFile1);
            HistoryExplorer.Client.Logic.File.SaveHistoryFile(mainForm.selectedFileEvents[0].mFileWrapper, mainForm.selectedFileEvents[1], tempFile2);

            compareToolCommand = compareToolCommand.Replace("%1", "\"" + tempFile1 + "\"");
            compareToolCommand = compareToolCommand.Replace("%2", "\"" + tempFile2 + "\"");
            // The first word, quoted or not, is the program; the rest are its arguments.
            var command = System.Text.RegularExpressions.Regex.Match(compareToolCommand.Trim(), "^(\"[^\"]*\"|\\S+)(.*)$");
            // For example, "\"C:\T\d.exe\" \"a\" \"b\"" gives the program C:\T\d.exe and the
            // argument string " \"a\" \"b\"". The outer quotes are trimmed from the program only.
            ProcessStartInfo startInfo = new ProcessStartInfo(command.Groups[1].Value.Trim('"'), command.Groups[2].Value);
            startInfo.UseShellExecute = false;
            Process.Start(startInfo);
        }

        /// <summary>
        /// This matches the tool's display name and then reads the path from the registry. It gives
        /// "" for an unknown name or a missing registry value.
        /// </summary>
        internal static string GetCompareToolExe(string compareTool) {
            foreach (List<string> tool in Utils.GetCompareTools()) {
                if (tool[0] == compareTool) {
                    return GetRegistryValue(tool[1], tool[2]);
                }
            }
            return "";
        }

        /// <summary>
        /// This uses whatever tool is currently stored in the "CompareTool" setting.
        /// </summary>
        internal static string GetCompareToolExe() {
            return GetCompareToolExe(Database.GetSetting("CompareTool"));
        }

        /// <summary>
        /// This returns a purchase page address as a string and opens nothing itself.
        /// </summary>
        internal static string GetBuyNowAddress() {
            try {
                return "http://www.vendor.example/software-buy-now.html";
            } catch {

            }
            try {
                RegistryKey rk = Registry.CurrentUser;
                rk = rk.OpenSubKey("Software", true);
                rk = rk.CreateSubKey("Digital River");
                rk = rk.CreateSubKey("SoftwarePassport");
                rk = rk.CreateSubKey("Calbevio");
                rk = rk.CreateSubKey("History Explorer");
                rk = rk.CreateSubKey("0");
                object o = rk.GetValue("BuyURL");
                if (o != null) {
                    return o.ToString();
                }
            } catch {

            }
            return "http://www.regnow.com/softsell/nph-softsell.cgi?item=20175-1";
        }

        /// <summary>
        /// This and the helpers after it each return a fixed web page address as a string.
        /// </summary>
        internal static string GetViewDemoAddress() {
            return "http://www.vendor.example/software-view-demo.html";
        }

        internal static string GetVisitWebAddress() {
            return "http://www.vendor.example/software-visit-web.html";
        }

        internal static string Get30DaysFree() {
            return "http://www.vendor.example/software-extend-30-days.html";
        }

        internal static string GetTrialEndedAddress() {
            return "http://www.vendor.example/software-trial-ended.html";
        }
    }
}
