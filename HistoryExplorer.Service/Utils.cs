/*
 * Shared helpers for the service: trailing-slash handling for paths, the text log and the Windows
 * event log, the process-wide queue of change jobs, and the data, database and files folders.
 * FileWatcher adds jobs with AddQuedFile. The service's dequeue tick takes them with
 * GetFirstQuedFile and prunes them with RemoveFilesFromQueueInFolder. Every queue access locks the
 * list's SyncRoot, because those callers run on different threads. Folders and the database file
 * are created on first use and granted full control for the running account.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;

namespace HistoryExplorer.Service {
    
        /// <summary>
        /// One queued change job. fileName is also its queue key, newFileName is filled only for
        /// renames, and a tryCount above 4 makes the dequeue tick drop the job.
        /// </summary>
        internal class QuedFile {
            public string fileName;
            public string newFileName;
            public WatcherChangeTypes changeType;
            public bool isFolder;
            public int tryCount;
            public QuedFile(string fileName, string newFileName, WatcherChangeTypes changeType, bool isFolder,int tryCount){
                this.fileName = fileName;
                this.newFileName = newFileName;
                this.changeType = changeType;
                this.isFolder = isFolder;
                this.tryCount = tryCount;
            }
        }
        
        internal class Utils {

            public Utils() {
            }

            /// <summary>
            /// Appends the platform separator when it is missing, e.g. C:\a becomes C:\a\ on
            /// Windows.
            /// </summary>
            public static string IncludeTrailingSlash(string folder) {
                if(folder.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
                    return folder + Path.DirectorySeparatorChar;
                return folder;
            }
            
            /// <summary>
            /// Strips one trailing backslash or platform separator, e.g. C:\a\ gives C:\a; only the
            /// last character goes.
            /// </summary>
            public static string ExcludeTrailingSlash(string folder) {
                if(folder.EndsWith("\\") == false && folder.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
                    return folder;
                return folder.Substring(0,folder.Length - 1);
            }

            /// <summary>
            /// The trailing slash is removed first because GetDirectoryName of C:\a\b\ is C:\a\b,
            /// whereas for C:\a\b it is C:\a, the real parent.
            /// </summary>
            public static string GetParentFolder(string path) {
                path = ExcludeTrailingSlash(path);
                return Path.GetDirectoryName(path);
            }

            public static string SQLCleanString(string input) {
                return input.Replace("'", "''");
            }

            static System.Random rnd = new System.Random();
            static Dictionary<string, long> times;
            static readonly object timesLock = new object();

            /// <summary>
            /// Entries made through this overload are written whether or not intenceLogging is on.
            /// </summary>
            public static void Log(string functionName, string text){
              Log(functionName, text, false);
            }

            public static bool intenceLogging = false;
            
            public static void Log(string functionName, string text, bool forDebug){
                try{
                    
                    // watcher and worker threads log at once
                    if(intenceLogging) lock (timesLock) {
                        long debugStart = DateTime.Now.Ticks;

                        if (times == null) {
                            times = new Dictionary<string, long>();
                        }

                        if (!times.ContainsKey(functionName)) {
                            times.Add(functionName, debugStart);
                        }

                        long debugTime = debugStart - times[functionName];
                        debugTime /= TimeSpan.TicksPerMillisecond;
                        times[functionName] = debugStart;
                    }
                    
                    // A line is written when the entry is not marked for debug or when debug
                    // logging is on. Each call reopens log.txt in the data folder and appends to
                    // it, and any failure is swallowed, so logging never throws to its caller.
                    if (forDebug == false || intenceLogging) {                    
                        string fileName = GetLogFileName();
                        File.AppendAllText(fileName, (DateTime.Now).ToString() + "\t   [SERVICE] " + 
                            functionName + "\t    " + text + "\n");
                        }
                    }
                catch{
                }
            }

            /// <summary>
            /// Kept in arrival order; keys are full paths, found only by a linear scan under the
            /// lock.
            /// </summary>
            public static List<KeyValuePair<string,QuedFile>> quedFiles = new List<KeyValuePair<string, QuedFile>>();
            public static void AddQuedFile(string fileName, string newFileName, WatcherChangeTypes changeType, bool isFolder,int tryCount) {
                try{
                    lock (((System.Collections.ICollection)quedFiles).SyncRoot) {
                        // A path already queued keeps its place, isFolder, newFileName and
                        // tryCount and only takes the newer change type; e.g. Created then Changed
                        // for a.txt leaves one job marked Changed.
                        foreach (KeyValuePair<string, QuedFile> kvp in quedFiles) {
                            if(kvp.Key == fileName){
                                kvp.Value.changeType = changeType;
                                return;
                            }
                        }
                        quedFiles.Add(new KeyValuePair<string, QuedFile>(fileName, new QuedFile(fileName, newFileName, changeType,isFolder, tryCount)));
                    }

                }
                catch{
                }
            }

            /// <summary>
            /// Removes every job whose direct parent equals folder exactly, and none in its
            /// subfolders: for C:\a it takes C:\a\x.txt but leaves C:\a\b\y.txt. The index steps
            /// back after each removal because RemoveAt shifts the next entry into slot i.
            /// </summary>
            public static void RemoveFilesFromQueueInFolder(string folder) {
                try{
                    lock (((System.Collections.ICollection)quedFiles).SyncRoot) {
                        for (int i = 0; i < quedFiles.Count; i++) {
                            string directory = Path.GetDirectoryName(quedFiles[i].Key);
                            if (directory == folder) {
                                quedFiles.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                }
                catch{
                }
            }

            public static void RemoveFoldersFromQueue(string folder) {
            }

            /// <summary>
            /// Removes and returns the oldest job; it returns null when the queue is empty or the
            /// removal fails, which ends the dequeue loop.
            /// </summary>
            public static QuedFile GetFirstQuedFile() {
                try{
                    lock (((System.Collections.ICollection)quedFiles).SyncRoot) {
                        if (quedFiles.Count == 0)
                            return null;
                        QuedFile first = quedFiles[0].Value;
                        quedFiles.RemoveAt(0);
                        return first;
                    }
                }
                catch{
                }
                return null;
            }

            public static string GetDataFolder() {
                try {
                    // ApplicationData resolves for the account the service runs as; the folder
                    // gets its access rule only when this call creates it.
                    string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\History Explorer\\";
                    if (Directory.Exists(dataFolder) == false) {
                        Directory.CreateDirectory(dataFolder);
                        GiveUserAccess(dataFolder);
                    }

                    return dataFolder;
                }
                catch (Exception ex) {
                    // Not Log: it writes into this folder and would come back here
                    WindowsEventLog("GetAppDataFolder: " + ex.Message, EventLogEntryType.Error);
                    // Rethrown so that callers such as GetLogFileName fail rather than go on with
                    // a missing folder; Log in turn swallows it.
                    throw;
                }
            }

            public static string GetDBFilesFolder() {
                string filesFolder = Path.Combine(DataHandler.UserSettings.DBFolder,"Files\\");
                if (Directory.Exists(filesFolder) == false) {
                    Directory.CreateDirectory(filesFolder);
                    GiveUserAccess(filesFolder);
                }
                return filesFolder;
            }

            public static string GetDBFileName() {
                string fileName = Path.Combine(DataHandler.UserSettings.DBFolder,"HistoryExplorer.db");
                // A missing database is made by copying the empty template database kept beside
                // the executable; if that template is absent, File.Copy throws to the caller.
                if (File.Exists(fileName) == false) {
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    GiveUserAccess(Path.GetDirectoryName(fileName));
                    string from = Path.GetDirectoryName(Application.ExecutablePath) + "\\HistoryExplorer (Empty).db";
                    File.Copy(from, fileName);
                    GiveUserAccess(fileName);
                }
                return fileName;
            }

            public static void GiveUserAccess(string path) {
                // The account running the service gets full control, beside the rules the path
                // already has.
                try {
                    FileSecurity fileSecurity = File.GetAccessControl(path);
                    SecurityIdentifier userIdentity = WindowsIdentity.GetCurrent().User;
                    fileSecurity.AddAccessRule(
                        new FileSystemAccessRule(userIdentity, FileSystemRights.FullControl, AccessControlType.Allow));
                    File.SetAccessControl(path, fileSecurity);
                }
                catch (PlatformNotSupportedException) { } // no such ACLs on Unix
            }

            public static string GetLogFileName() {
                return Path.Combine(GetDataFolder(), "log.txt");
            }

            public static bool IsLogFile(string fileName) {
                // An exact, case-sensitive comparison with the full log path, so the same file
                // reached through a differently cased path is not matched.
                return fileName == GetLogFileName();
            }

            public static void WindowsEventLog(string message, EventLogEntryType type) {
                try{
                    string sourceName = "History Explorer Service";
                    // The source is registered under the Program log on first use. If registration
                    // fails, the write is still tried, and every failure is swallowed.
                    if (!EventLog.SourceExists(sourceName, Environment.MachineName)) {
                        try{
                            EventSourceCreationData sourceData = new EventSourceCreationData(sourceName, "Program");
                            EventLog.CreateEventSource(sourceData);
                        }
                        catch{
                        }
                    }
                    EventLog.WriteEntry(sourceName, message, type);
                }
                catch{
                }
            }
        }
}
