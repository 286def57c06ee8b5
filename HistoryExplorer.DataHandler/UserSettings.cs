/*
 * Keeps the user's view, folder-scan and storage-limit preferences in static fields with defaults.
 * Initiate loads them from userSettings.info in the data folder, and WriteInfo rewrites that whole
 * file whenever a property setter changes a value. The file has one key=value pair per line, split
 * at the first '=' only. Initiate must run before any change is persisted; until then setters
 * change memory only. Getters return the fields directly, except DBFolder, which fills in a folder
 * when none is set.
 */
using System;
using System.Collections.Generic;

namespace HistoryExplorer.DataHandler
{
    public class UserSettings
    {
        /// <summary>
        /// The initializers here are the defaults kept whenever the file is missing or lacks a key.
        /// </summary>
        private static  bool showDeletedFiles = true;
        private static  bool showOnlyBackupFiles = false;
        private static  bool showDetailedView = false;
        private static  bool showTreeView = false;
        private static bool showHETreeView = false;
        private static  bool showNotificationsUpdatedFiles = true;
        private static  bool showNotificationsBigFiles = true;
        private static  int detailedViewHeight = 200;
        private static  int windowHeight = 600;
        private static  int windowWidth = 900;
        private static  bool fullScreen = false;
        private static  int zoomLevel = 4;
        private static  string folder = "";
        private static  bool includeEncryptedFolders = true;
        private static  bool includeSystemFolders = true;
        private static  bool includeHiddenFolders = false;
        private static  bool includeTemporaryFolders = true;
        /// <summary>
        /// Empty means the DBFolder getter picks a folder the first time it is read.
        /// </summary>
        private static  string dbPath = "";
        /// <summary>
        /// These limits and the three use flags after them are stored and saved as given; nothing
        /// in this class checks their range or applies them.
        /// </summary>
        private static long minFileDiffTime = 10;
        private static long maxDBSize = 10000;
        private static long maxFileSize = 100;
        private static long maxDays = 365;
        private static long maxVersions = 300;
        private static bool useMaxFileSize = false;
        private static bool useMaxDays = false;
        private static bool useMaxVersions = false;
        /// <summary>
        /// Gates WriteInfo: a setter called before the file is loaded would otherwise overwrite the
        /// saved settings with these defaults, because WriteInfo always writes every field.
        /// </summary>
        private static bool initiated = false;
        public static void Initiate()
        {
            // ReadInfo assigns the fields directly rather than through the setters, so loading
            // never triggers a write.
            initiated = true;
            ReadInfo();
        }
        /// <summary>
        /// A missing file leaves every default in place, and unknown keys are ignored. When a key
        /// appears twice, the later line wins. One bad value, such as "windowHeight=abc", throws;
        /// the single catch sits outside the loop, so every later line is skipped, while earlier
        /// lines stay applied.
        /// </summary>
        private static void ReadInfo()
        {
            try
            {
                string fileName = System.IO.Path.Combine(Utils.GetDataFolder(), "userSettings.info");
                if (System.IO.File.Exists(fileName) == false)
                {
                    return;
                }
                List<string> lines = new List<string>(System.IO.File.ReadAllLines(fileName));
                foreach (string line in lines)
                {
                    List<string> parts = new List<string>(line.Split(new char[] { '=' }, 2)); // a path may hold '='
                    // A line with no '=' gives one part and is skipped. "key=" gives an empty
                    // value, which the numeric and boolean conversions reject by throwing, while
                    // folder and dbPath accept it.
                    if (parts.Count == 2)
                    {
                        if (parts[0] == "showDeletedFiles")
                        {
                            // Convert.ToBoolean accepts "True" and "False" in any letter case,
                            // which matches what bool.ToString writes in WriteInfo.
                            showDeletedFiles = Convert.ToBoolean(parts[1]);
                        }
                        if (parts[0] == "showOnlyBackupFiles")
                        {
                            showOnlyBackupFiles = Convert.ToBoolean(parts[1]);
                        }
                        if (parts[0] == "showDetailedView")
                        {
                            showDetailedView = Convert.ToBoolean(parts[1]);
                        }
                        if (parts[0] == "detailedViewHeight")
                        {
                            detailedViewHeight = Convert.ToInt32(parts[1]);
                        }
                        if (parts[0] == "windowHeight")
                        {
                            windowHeight = Convert.ToInt32(parts[1]);
                        }
                        if (parts[0] == "windowWidth")
                        {
                            windowWidth = Convert.ToInt32(parts[1]);
                        }
                        if (parts[0] == "fullScreen")
                        {
                            fullScreen = Convert.ToBoolean(parts[1]);
                        }
                        if (parts[0] == "zoomLevel")
                        {
                            zoomLevel = Convert.ToInt32(parts[1]);
                        }
                        if (parts[0] == "folder")
                        {
                            folder = parts[1];
                        }
                        if (parts[0] == "includeEncryptedFolders")
                        {
                            includeEncryptedFolders = Convert.ToBoolean(parts[1]);
                        }
                        // This key is spelled "includeSystemFoldes", exactly as WriteInfo writes
                        // it; both spellings must change together or the value stops being
                        // restored.
                        if (parts[0] == "includeSystemFoldes")
                        {
                            includeSystemFolders = Convert.ToBoolean(parts[1]);
                        }
                        if (parts[0] == "includeHiddenFolders")
                        {
                            includeHiddenFolders = Convert.ToBoolean(parts[1]);
                        }
                        if (parts[0] == "includeTemporaryFolders")
                        {
                            includeTemporaryFolders = Convert.ToBoolean(parts[1]);
                        }
                        if (parts[0] == "dbPath")
                        {
                            dbPath = parts[1];
                        }
                        if (parts[0] == "showTreeView")
                        {
                            showTreeView = Convert.ToBoolean(parts[1]);
                        }
                        if (parts[0] == "showHETreeView")
                        {
                            showHETreeView = Convert.ToBoolean(parts[1]);
                        }
                        if (parts[0] == "showNotificationsUpdatedFiles")
                        {
                            showNotificationsUpdatedFiles = Convert.ToBoolean(parts[1]);
                        }
                        if (parts[0] == "showNotificationsBigFiles")
                        {
                            showNotificationsBigFiles = Convert.ToBoolean(parts[1]);
                        }
                        if (parts[0] == "minFileDiffTime")
                        {
                            minFileDiffTime = Convert.ToInt64(parts[1]);
                        }
                        if (parts[0] == "maxDBSize")
                        {
                            maxDBSize = Convert.ToInt64(parts[1]);
                        }
                        if (parts[0] == "maxFileSize")
                        {
                            maxFileSize = Convert.ToInt64(parts[1]);
                        }
                        if (parts[0] == "maxVersions")
                        {
                            maxVersions = Convert.ToInt64(parts[1]);
                        }
                        if (parts[0] == "maxDays")
                        {
                            maxDays = Convert.ToInt64(parts[1]);
                        }
                        if (parts[0] == "useMaxFileSize")
                        {
                            useMaxFileSize = Convert.ToBoolean(parts[1]);
                        }
                        if (parts[0] == "useMaxVersions")
                        {
                            useMaxVersions = Convert.ToBoolean(parts[1]);
                        }
                        if (parts[0] == "useMaxDays")
                        {
                            useMaxDays = Convert.ToBoolean(parts[1]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.LogException("ReadInfo", e);
            }
        }
        /// <summary>
        /// Rebuilds the whole file on every call with "\n" line endings, which ReadAllLines splits
        /// correctly. Write failures are not caught here and reach the setter's caller, with the
        /// field already changed in memory.
        /// </summary>
        private static void WriteInfo()
        {
            if (initiated == false)
            {
                return;
            }
            string fileName = System.IO.Path.Combine(Utils.GetDataFolder(), "userSettings.info");
            string content = "";
            content += "showDeletedFiles=" + showDeletedFiles.ToString() + "\n";
            content += "showOnlyBackupFiles=" + showOnlyBackupFiles.ToString() + "\n";
            content += "showDetailedView=" + showDetailedView.ToString() + "\n";
            content += "detailedViewHeight=" + detailedViewHeight.ToString() + "\n";
            content += "windowHeight=" + windowHeight.ToString() + "\n";
            content += "windowWidth=" + windowWidth.ToString() + "\n";
            content += "fullScreen=" + fullScreen.ToString() + "\n";
            content += "zoomLevel=" + zoomLevel.ToString() + "\n";
            // folder and dbPath are written raw; a '=' inside them survives, because ReadInfo
            // splits only once, but a line break would split the value into separate lines.
            content += "folder=" + folder + "\n";
            content += "includeEncryptedFolders=" + includeEncryptedFolders.ToString() + "\n";
            content += "includeSystemFoldes=" + includeSystemFolders.ToString() + "\n";
            content += "includeHiddenFolders=" + includeHiddenFolders.ToString() + "\n";
            content += "includeTemporaryFolders=" + includeTemporaryFolders.ToString() + "\n";
            content += "dbPath=" + dbPath.ToString() + "\n";
            content += "showTreeView=" + showTreeView.ToString() + "\n";
            content += "showHETreeView=" + showHETreeView.ToString() + "\n";
            content += "showNotificationsUpdatedFiles=" + showNotificationsUpdatedFiles.ToString() + "\n";
            content += "showNotificationsBigFiles=" + showNotificationsBigFiles.ToString() + "\n";

            content += "minFileDiffTime=" + minFileDiffTime.ToString() + "\n";
            content += "maxDBSize=" + maxDBSize.ToString() + "\n";
            content += "maxFileSize=" + maxFileSize.ToString() + "\n";
            content += "maxVersions=" + maxVersions.ToString() + "\n";
            content += "maxDays=" + maxDays.ToString() + "\n";
            content += "useMaxFileSize=" + useMaxFileSize.ToString() + "\n";
            content += "useMaxVersions=" + useMaxVersions.ToString() + "\n";
            content += "useMaxDays=" + useMaxDays.ToString() + "\n";

            System.IO.File.WriteAllText(fileName, content);
        }

        /// <summary>
        /// The setter returns early when the value is unchanged, so the file is only rewritten on a
        /// real change; every property below follows the same pattern.
        /// </summary>
        public static bool ShowDeletedFiles
        {
            set
            {
                if (showDeletedFiles == value)
                {
                    return;
                }
                showDeletedFiles = value;
                WriteInfo();
            }
            get
            {
                return showDeletedFiles;
            }

        }
        /// <summary>
        /// Stored and saved without regard to ShowDeletedFiles; nothing in this class makes the two
        /// flags exclusive.
        /// </summary>
        public static bool ShowOnlyBackupFiles
        {
            set
            {
                if (showOnlyBackupFiles == value)
                {
                    return;
                }
                showOnlyBackupFiles = value;
                WriteInfo();
            }
            get
            {
                return showOnlyBackupFiles;
            }
        }
        public static bool ShowDetailedView
        {
            set
            {
                if (showDetailedView == value)
                {
                    return;
                }
                showDetailedView = value;
                WriteInfo();
            }
            get
            {
                return showDetailedView;
            }
        }
        /// <summary>
        /// No range check: any int, zero or negative included, is stored and saved.
        /// </summary>
        public static int DetailedViewHeight
        {

            set
            {
                if (detailedViewHeight == value)
                {
                    return;
                }
                detailedViewHeight = value;
                WriteInfo();
            }
            get
            {
                return detailedViewHeight;
            }

        }
        /// <summary>
        /// Each size change rewrites the file, so a resize that sets WindowHeight and WindowWidth
        /// writes twice.
        /// </summary>
        public static int WindowHeight
        {

            set
            {
                if (windowHeight == value)
                {
                    return;
                }
                windowHeight = value;
                WriteInfo();
            }
            get
            {
                return windowHeight;
            }

        }
        public static int WindowWidth
        {

            set
            {
                if (windowWidth == value)
                {
                    return;
                }
                windowWidth = value;
                WriteInfo();
            }
            get
            {
                return windowWidth;
            }

        }
        public static bool FullScreen
        {
            set
            {
                if (fullScreen == value)
                {
                    return;
                }
                fullScreen = value;
                WriteInfo();
            }
            get
            {
                return fullScreen;
            }


        }
        /// <summary>
        /// The default is 4, and no bounds are applied here.
        /// </summary>
        public static int ZoomLevel
        {
            set
            {
                if (zoomLevel == value)
                {
                    return;
                }
                zoomLevel = value;
                WriteInfo();
            }
            get
            {
                return zoomLevel;
            }

        }
        /// <summary>
        /// string == compares text, so assigning equal text from a different string instance does
        /// not trigger a write.
        /// </summary>
        public static string Folder
        {
            set
            {
                if (folder == value)
                {
                    return;
                }
                folder = value;
                WriteInfo();
            }
            get
            {
                return folder;
            }

        }
        public static bool IncludeEncryptedFolders
        {
            set
            {
                if (includeEncryptedFolders == value)
                {
                    return;
                }
                includeEncryptedFolders = value;
                WriteInfo();
            }
            get
            {
                return includeEncryptedFolders;
            }

        }
        /// <summary>
        /// This property stores under the key spelled "includeSystemFoldes" in the file.
        /// </summary>
        public static bool IncludeSystemFolders
        {
            set
            {
                if (includeSystemFolders == value)
                {
                    return;
                }
                includeSystemFolders = value;
                WriteInfo();
            }
            get
            {
                return includeSystemFolders;
            }

        }
        public static bool IncludeHiddenFolders
        {
            set
            {
                if (includeHiddenFolders == value)
                {
                    return;
                }
                includeHiddenFolders = value;
                WriteInfo();
            }
            get
            {
                return includeHiddenFolders;
            }
        }
        public static bool IncludeTemporaryFolders
        {
            set
            {
                if (includeTemporaryFolders == value)
                {
                    return;
                }
                includeTemporaryFolders = value;
                WriteInfo();
            }
            get
            {
                return includeTemporaryFolders;
            }
        }
        /// <summary>
        /// Returns the common application data folder's "History Explorer" subfolder, with a
        /// trailing backslash, when that folder exists, and empty text otherwise.
        /// </summary>
        private static string dbFromVersion1()
        {
            string oldVersionFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\History Explorer\\";
            if (System.IO.Directory.Exists(oldVersionFolder) == false)
            {
                return "";
            }
            else
            {
                return oldVersionFolder;
            }
        }
        /// <summary>
        /// Assigning a path that differs from the stored text only by a trailing separator still
        /// counts as a change and rewrites the file.
        /// </summary>
        public static string DBFolder
        {
            set
            {
                if (dbPath == value)
                {
                    return;
                }
                dbPath = value;
                WriteInfo();
            }
            get
            {
                // When no path is set, the existing common folder is preferred and the per-user
                // data folder is the fallback. The choice lands in dbPath without WriteInfo, so it
                // reaches the file only with the next save that any setter triggers.
                if (string.IsNullOrEmpty(dbPath))
                {
                    dbPath = dbFromVersion1();
                    if (dbFromVersion1() == "")
                    {
                        dbPath = Utils.GetDataFolder();
                    }
                }
                // The result always ends with the platform separator, even when the stored path
                // does not.
                return Utils.IncludeTrailingSlash(dbPath);
            }
        }
        public static bool ShowNotificationsUpdatedFiles
        {
            set
            {
                if (showNotificationsUpdatedFiles == value)
                {
                    return;
                }
                showNotificationsUpdatedFiles = value;
                WriteInfo();
            }
            get
            {
                return showNotificationsUpdatedFiles;
            }
        }
        /// <summary>
        /// Saved independently of ShowNotificationsUpdatedFiles; each flag round-trips through its
        /// own key.
        /// </summary>
        public static bool ShowNotificationsBigFiles
        {
            set
            {
                if (showNotificationsBigFiles == value)
                {
                    return;
                }
                showNotificationsBigFiles = value;
                WriteInfo();
            }
            get
            {
                return showNotificationsBigFiles;
            }

        }

        /// <summary>
        /// Kept separate from ShowHETreeView; both have their own key and default false.
        /// </summary>
        public static bool ShowTreeView
        {
            set
            {
                if (showTreeView == value)
                {
                    return;
                }
                showTreeView = value;
                WriteInfo();
            }
            get
            {
                return showTreeView;
            }

        }
        public static bool ShowHETreeView
        {
            set
            {
                if (showHETreeView == value)
                {
                    return;
                }
                showHETreeView = value;
                WriteInfo();
            }
            get
            {
                return showHETreeView;
            }

        }
        /// <summary>
        /// The default is 10, and zero or negative values are stored unchanged.
        /// </summary>
        public static long MinFileDiffTime
        {
            set
            {
                if (minFileDiffTime == value)
                {
                    return;
                }
                minFileDiffTime = value;
                WriteInfo();
            }
            get
            {
                return minFileDiffTime;
            }
        }
        /// <summary>
        /// The default is 10000; the value is saved as a long and read back with Convert.ToInt64.
        /// </summary>
        public static long MaxDBSize
        {
            set
            {
                if (maxDBSize == value)
                {
                    return;
                }
                maxDBSize = value;
                WriteInfo();
            }
            get
            {
                return maxDBSize;
            }
        }
        public static long MaxFileSize
        {
            set
            {
                if (maxFileSize == value)
                {
                    return;
                }
                maxFileSize = value;
                WriteInfo();
            }
            get
            {
                return maxFileSize;
            }
        }
        /// <summary>
        /// The default is 300; UseMaxVersions is a separate flag and is not changed by setting
        /// this.
        /// </summary>
        public static long MaxVersions
        {
            set
            {
                if (maxVersions == value)
                {
                    return;
                }
                maxVersions = value;
                WriteInfo();
            }
            get
            {
                return maxVersions;
            }
        }
        public static long MaxDays
        {
            set
            {
                if (maxDays == value)
                {
                    return;
                }
                maxDays = value;
                WriteInfo();
            }
            get
            {
                return maxDays;
            }
        }
        /// <summary>
        /// Turning a use flag off keeps its limit value, so switching it back on restores the
        /// earlier limit.
        /// </summary>
        public static bool UseMaxFileSize
        {
            set
            {
                if (useMaxFileSize == value)
                {
                    return;
                }
                useMaxFileSize = value;
                WriteInfo();
            }
            get
            {
                return useMaxFileSize;
            }
        }
        public static bool UseMaxVersions
        {
            set
            {
                if (useMaxVersions == value)
                {
                    return;
                }
                useMaxVersions = value;
                WriteInfo();
            }
            get
            {
                return useMaxVersions;
            }
        }
        public static bool UseMaxDays
        {
            set
            {
                if (useMaxDays == value)
                {
                    return;
                }
                useMaxDays = value;
                WriteInfo();
            }
            get
            {
                return useMaxDays;
            }
        }

    }
}
