/*
 * Holds a set of viewer and folder settings in static fields with built-in defaults, persisted as
 * key=value lines in userSettings.info under the data folder. Initiate marks the class ready and
 * loads the file. Each property setter stores a changed value and rewrites the whole file, while
 * setting an equal value writes nothing. Assignments made before Initiate change only memory, so
 * defaults are not written over a file that has not been read yet. DBFolder also picks a database
 * location when none is stored.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace HistoryExplorer.Service {

    public class UserSettingsNotUsed {
        static bool showDeletedFiles = true;
        static bool showOnlyBackupFiles =false;
        static bool showDetailedView = false;
        static int detailedViewHeight = 200;
        static int windowHeight = 600;
        static int windowWidth = 900;
        static bool fullScreen = false;
        static int zoomLevel = 4;
        static string folder = "";
        static bool includeEncryptedFolders = true;
        static bool includeSystemFolders = true;
        static bool includeHiddenFolders = false;
        static bool includeTemporaryFolders = true;
        static string dbPath = "";
        /// <summary>
        /// Set by Initiate; WriteInfo returns without writing until it is true.
        /// </summary>
        static bool initiated = false;

        /// <summary>
        /// initiated is set before the read, and ReadInfo assigns the fields directly rather than
        /// through the setters, so loading triggers no write.
        /// </summary>
        public static void Initiate(){
            initiated = true;
            ReadInfo();
        }

        static void ReadInfo() {
            string fileName = Path.Combine(Utils.GetDataFolder(), "userSettings.info");
            // With no file, the defaults stay in place.
            if (File.Exists(fileName) == false)
                return;
            List<string> lines = new List<string>(File.ReadAllLines(fileName));
            foreach (string line in lines) {
                // Splitting on '=' means a line is used only when it holds exactly one '='. A
                // value that itself contains '=' leaves the line ignored, as are blank lines and
                // unknown keys.
                string[] parts = line.Split('=');
                if (parts.Length == 2) {
                    // Flags are parsed with Convert.ToBoolean and sizes with Convert.ToInt32. A
                    // malformed value throws out of ReadInfo and Initiate, with the lines before
                    // it already applied. A key that appears twice takes its last value.
                    if (parts[0] == "showDeletedFiles")
                        showDeletedFiles = Convert.ToBoolean(parts[1]);
                    if (parts[0] == "showOnlyBackupFiles")
                        showOnlyBackupFiles = Convert.ToBoolean(parts[1]);
                    if (parts[0] == "showDetailedView")
                        showDetailedView = Convert.ToBoolean(parts[1]);
                    if (parts[0] == "detailedViewHeight")
                        detailedViewHeight = Convert.ToInt32(parts[1]);
                    if (parts[0] == "windowHeight")
                        windowHeight = Convert.ToInt32(parts[1]);
                    if (parts[0] == "windowWidth")
                        windowWidth = Convert.ToInt32(parts[1]);
                    if (parts[0] == "fullScreen")
                        fullScreen = Convert.ToBoolean(parts[1]);
                    if (parts[0] == "zoomLevel")
                        zoomLevel = Convert.ToInt32(parts[1]);
                    if(parts[0] == "folder")
                        folder = parts[1];
                    if(parts[0] == "includeEncryptedFolders")
                        includeEncryptedFolders = Convert.ToBoolean(parts[1]);
                    // This key string must stay identical to the one WriteInfo writes; the
                    // property it feeds is IncludeSystemFolders.
                    if(parts[0] == "includeSystemFoldes")
                        includeSystemFolders = Convert.ToBoolean(parts[1]);
                    if(parts[0] == "includeHiddenFolders")
                        includeHiddenFolders = Convert.ToBoolean(parts[1]);
                    if(parts[0] == "includeTemporaryFolders")
                        includeTemporaryFolders = Convert.ToBoolean(parts[1]);
                    if(parts[0] == "dbPath")
                        dbPath = parts[1];
                }
            }
        }

        static void WriteInfo() {
            if (initiated == false)
                return;
            string fileName = Path.Combine(Utils.GetDataFolder(), "userSettings.info");
            // The file is rebuilt from every field on each call. bool.ToString gives True or
            // False, which Convert.ToBoolean reads back, and each line ends in "\n", which
            // File.ReadAllLines splits on.
            string content = "";
            content+= "showDeletedFiles=" + showDeletedFiles.ToString() + "\n";
            content += "showOnlyBackupFiles=" + showOnlyBackupFiles.ToString() + "\n";
            content += "showDetailedView=" + showDetailedView.ToString() + "\n";
            content += "detailedViewHeight=" + detailedViewHeight.ToString() + "\n";
            content += "windowHeight=" + windowHeight.ToString() + "\n";
            content += "windowWidth=" + windowWidth.ToString() + "\n";
            content += "fullScreen=" + fullScreen.ToString() + "\n";
            content += "zoomLevel=" + zoomLevel.ToString() + "\n";
            content += "folder=" + folder + "\n";
            content += "includeEncryptedFolders=" + includeEncryptedFolders.ToString() + "\n";
            content += "includeSystemFoldes=" + includeSystemFolders.ToString() + "\n";
            content += "includeHiddenFolders=" + includeHiddenFolders.ToString() + "\n";
            content += "includeTemporaryFolders=" + includeTemporaryFolders.ToString() + "\n";
            content += "dbPath=" + dbPath.ToString() + "\n";
            // WriteAllText replaces the file; an I/O error is not caught here and reaches whoever
            // set the property.
            File.WriteAllText(fileName, content);
        }

        public static bool ShowDeletedFiles {
            get { return showDeletedFiles; }
            set {
                // An equal value returns early, so assigning the current setting causes no file
                // write; e.g. ShowDeletedFiles = true on the default does nothing.
                if (showDeletedFiles == value)
                    return;
                showDeletedFiles = value;
                WriteInfo();
            }
        }

        public static bool ShowOnlyBackupFiles {
            get { return showOnlyBackupFiles; }
            set {
                if (showOnlyBackupFiles == value)
                    return;
                showOnlyBackupFiles = value;
                WriteInfo();
            }
        }
        public static bool ShowDetailedView {
            get { return showDetailedView; }
            set {
                if (showDetailedView == value)
                    return;
                showDetailedView = value;
                WriteInfo();
            }
        }

        public static int DetailedViewHeight {
            get { return detailedViewHeight; }
            set {
                if (detailedViewHeight == value)
                    return;
                detailedViewHeight = value;
                WriteInfo();
            }
        }

        public static int WindowHeight {
            get { return windowHeight; }
            set {
                if (windowHeight == value)
                    return;
                windowHeight = value;
                WriteInfo();
            }
        }

        public static int WindowWidth {
            get { return windowWidth; }
            set {
                if (windowWidth == value)
                    return;
                windowWidth = value;
                WriteInfo();
            }
        }

        public static bool FullScreen {
            get { return fullScreen; }
            set {
                if (fullScreen == value)
                    return;
                fullScreen = value;
                WriteInfo();
            }
        }

        /// <summary>
        /// The default is 4; as with every setter, ZoomLevel = 5 stores the value and rewrites all
        /// fourteen lines of the file.
        /// </summary>
        public static int ZoomLevel {
            get { return zoomLevel; }
            set {
                if (zoomLevel == value)
                    return;
                zoomLevel = value;
                WriteInfo();
            }
        }

        public static string Folder {
            get { return folder; }
            set {
                // String == is ordinal, so a path that differs only in letter case counts as a
                // change and is written.
                if (folder == value)
                    return;
                folder = value;
                WriteInfo();
            }
        }

        public static bool IncludeEncryptedFolders {
            get { return includeEncryptedFolders; }
            set {
                if (includeEncryptedFolders == value)
                    return;
                includeEncryptedFolders = value;
                WriteInfo();
            }
        }
        
        public static bool IncludeSystemFolders {
            get { return includeSystemFolders; }
            set {
                if (includeSystemFolders == value)
                    return;
                includeSystemFolders = value;
                WriteInfo();
            }
        }
        
        public static bool IncludeHiddenFolders {
            get { return includeHiddenFolders; }
            set {
                if (includeHiddenFolders == value)
                    return;
                includeHiddenFolders = value;
                WriteInfo();
            }
        }
        
        public static bool IncludeTemporaryFolders {
            get { return includeTemporaryFolders; }
            set {
                if (includeTemporaryFolders == value)
                    return;
                includeTemporaryFolders = value;
                WriteInfo();
            }
        }

        //We have to check if there is a db from version 1 in library
        static string dbFromVersion1() {
            // Returns the folder under CommonApplicationData, with a trailing backslash, when it
            // exists, and an empty string otherwise.
            string oldVersionFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\History Explorer\\";
            if (Directory.Exists(oldVersionFolder) == false) {
                return "";
            }
            return oldVersionFolder;
        }

        public static string DBFolder{
            get {
                // With no stored path, the common folder is used if it exists, else the per-user
                // data folder. The choice is kept in dbPath but not written to the file, so later
                // reads in the same process reuse it without checking again.
                if (string.IsNullOrEmpty(dbPath)) {
                    dbPath = dbFromVersion1();
                    if (dbFromVersion1() == "") {
                        dbPath = Utils.GetDataFolder();
                    }
                }
                // A trailing separator is added so callers can append file names; e.g. a stored
                // C:\db becomes C:\db\.
                return Utils.IncludeTrailingSlash(dbPath);
            }
            set {
                // Setting the current value writes nothing; a new value is persisted and returned
                // by the getter with a separator added.
                if (dbPath == value)
                    return;
                dbPath = value;
                WriteInfo();
            }
        }
    }
}
