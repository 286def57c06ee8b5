/*
 * Shared static helpers for paths, logging, data and database folders, access rules, folder sizes
 * and listings, hex text and de-duplication. GetDataFolder, GetDBFilesFolder and GetDBFileName
 * create what is missing on first use. They also grant the running account full control through
 * GiveUserAccess, and GetDBFileName copies an empty database file into place. Log appends to
 * log.txt in the data folder, tagging each line as service or client by callerIsService, and
 * swallows failures. LogDebug writes only when debug is set.
 */
using System;
using System.Collections.Generic;

namespace HistoryExplorer.DataHandler
{
    class Utils
    {
        /// <summary>
        /// While false, LogDebug writes nothing, so stack traces and inner exception details never
        /// reach the log.
        /// </summary>
        private static bool debug = false;
        /// <summary>
        /// Makes GetDBFileName log its path only on the first call in a process.
        /// </summary>
        private static bool once = false;
        public static bool callerIsService = false;

        public Utils()
        {

        }
        public static string IncludeTrailingSlash(string folder)
        {
            // On Unix every stored name takes one form: '/' throughout, the trailing one included
            if (System.IO.Path.DirectorySeparatorChar == '/')
                folder = folder.Replace("\\/", "/").Replace('\\', '/');
            if (!folder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                return folder + System.IO.Path.DirectorySeparatorChar;
            }
            return folder;
        }

        /// <summary>
        /// Removes exactly one trailing '\\' or platform separator: "C:\\" becomes "C:", "a\\\\"
        /// becomes "a\\", and empty text is returned unchanged.
        /// </summary>
        public static string ExcludeTrailingSlash(string folder)
        {
            if (!folder.EndsWith("\\") && !folder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                return folder;
            }
            return folder.Substring(0, folder.Length - 1);
        }

        /// <summary>
        /// For example, "C:\\a\\b\\" gives "C:\\a" on Windows; the trailing separator is stripped
        /// first so the last folder is what gets dropped.
        /// </summary>
        public static string GetParentFolder(string path)
        {
            return System.IO.Path.GetDirectoryName(ExcludeTrailingSlash(path));
        }
        public static string GetLastFolderNameFromPath(string path)
        {
            // Paths of three characters or fewer, such as a drive root "C:\\", are returned as
            // they are, so a root keeps its name instead of reducing to empty.
            if (path.Length <= 3)
            {
                return path;
            }
            path = ExcludeTrailingSlash(path);
            return System.IO.Path.GetFileName(path);
        }
        /// <summary>
        /// Doubles each single quote so the text can sit inside a SQL string literal; for example,
        /// "it's" becomes "it''s".
        /// </summary>
        public static string SQLCleanString(string input)
        {
            return input.Replace("'", "''");
        }
        public static void LogDebug(string functionName, string text)
        {

            if (debug)
            {
                Log(functionName, text);
            }
        }
        /// <summary>
        /// The message is always logged; the stack trace and inner exception go only through
        /// LogDebug.
        /// </summary>
        public static void LogException(string functionName, Exception ex)
        {
            Log(functionName, ex.Message);
            LogDebug("\tDetails", ex.StackTrace);
            if (ex.InnerException != null)
            {
                LogDebug("\tDetails", ex.InnerException.Message);
                LogDebug("\tDetails", ex.InnerException.StackTrace);
            }
        }
        public static void Log(string functionName, string text)
        {
            // GetLogFileName is inside the try, so a failure creating the data folder is swallowed
            // as well.
            try
            {
                if (callerIsService)
                {
                    System.IO.File.AppendAllText(GetLogFileName(), DateTime.Now.ToString() + "\t   [SERVICE] " + functionName + "\t    " + text + "\n");
                }
                else
                {
                    System.IO.File.AppendAllText(GetLogFileName(), DateTime.Now.ToString() + "\t   [CLIENT] " + functionName + "\t    " + text + "\n");
                }
            }
            catch
            {
            }
        }
        public static string GetDataFolder()
        {
            // The path is built with backslashes and ends in one.
            string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\History Explorer\\";
            if (System.IO.Directory.Exists(dataFolder) == false)
            {
                System.IO.Directory.CreateDirectory(dataFolder);
                GiveUserAccess(dataFolder);
            }
            return dataFolder;
        }
        public static string GetDBFilesFolder()
        {
            string dataFolder = System.IO.Path.Combine(UserSettings.DBFolder, "Files\\");
            if (System.IO.Directory.Exists(dataFolder) == false)
            {
                System.IO.Directory.CreateDirectory(dataFolder);
                GiveUserAccess(dataFolder);
            }
            return dataFolder;
        }
        /// <summary>
        /// When the database file is missing, "HistoryExplorer (Empty).db" is copied from the
        /// folder holding this assembly. Any failure is logged and empty text is returned, so
        /// callers must handle "".
        /// </summary>
        public static string GetDBFileName()
        {
            try
            {
                string fileName = System.IO.Path.Combine(UserSettings.DBFolder, "HistoryExplorer.db");
                if (once == false)
                {
                    once = true;
                    LogDebug("GetDBFileName", fileName);
                }

                if (System.IO.File.Exists(fileName) == false)
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fileName));
                    GiveUserAccess(System.IO.Path.GetDirectoryName(fileName));
                    string emptyDB = System.IO.Path.GetDirectoryName(typeof(Utils).Assembly.Location) + "\\HistoryExplorer (Empty).db";
                    System.IO.File.Copy(emptyDB, fileName);
                    GiveUserAccess(fileName);
                }
                return fileName;
            }
            catch (Exception ex)
            {
                LogException("GetDBFileName", ex);
                return "";
            }
        }
        public static void GiveUserAccess(string path)
        {
            // The account running this process gets full control, beside the rules the path
            // already has.
            try
            {
                System.Security.AccessControl.FileSecurity fileSecurity = System.IO.File.GetAccessControl(path);
                System.Security.Principal.SecurityIdentifier user = System.Security.Principal.WindowsIdentity.GetCurrent().User;
                fileSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(user, System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
                System.IO.File.SetAccessControl(path, fileSecurity);
            }
            catch (PlatformNotSupportedException) { } // no such ACLs on Unix
        }

        public static string GetLogFileName()
        {
            return System.IO.Path.Combine(GetDataFolder(), "log.txt");
        }
        /// <summary>
        /// Missing or unreadable folders make Directory.GetFiles throw, and nothing here catches
        /// that.
        /// </summary>
        public static long GetFolderSize(string folder, System.IO.SearchOption searchOption)
        {
            long totalSize = 0;
            List<string> files = new List<string>(System.IO.Directory.GetFiles(folder, "*", searchOption));
            foreach (string fileName in files)
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(fileName);
                totalSize += fi.Length;
            }
            return totalSize;
        }
        /// <summary>
        /// Two uppercase hex digits per byte; for example, {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        public static string BytesToHex(byte[] bytes)
        {
            string result = "";
            for (int i = 0; i < bytes.Length; i++)
                result += bytes[i].ToString("X2");
            return result;
        }
        /// <summary>
        /// A folder that cannot be listed yields an empty list instead of an exception, so
        /// unreadable branches are dropped without notice. The immediate children come first,
        /// followed by the descendants of each child in turn.
        /// </summary>
        public static List<string> GetDirectories(string topPath, bool includeSubFolders)
        {
            List<string> directories = new List<string>();
            try
            {
                directories.AddRange(System.IO.Directory.GetDirectories(topPath));
            }
            catch
            {
                return directories;
            }
            if (includeSubFolders)
            {
                List<string> subDirectories = new List<string>();
                foreach (string directory in directories)
                {
                    subDirectories.AddRange(GetDirectories(directory, true));
                }
                directories.AddRange(subDirectories);
            }
            return directories;
        }
        /// <summary>
        /// Keeps the first occurrence and the original order, comparing case-sensitively; for
        /// example, ["a","B","a","b"] gives ["a","B","b"].
        /// </summary>
        internal static List<string> RemoveDuplicates(List<string> inputList)
        {
            Dictionary<string, int> uniqueStore = new Dictionary<string, int>();
            List<string> finalList = new List<string>();
            foreach (string currValue in inputList)
            {
                if (!uniqueStore.ContainsKey(currValue))
                {
                    uniqueStore.Add(currValue, 0);
                    finalList.Add(currValue);
                }
            }
            return finalList;
        }
    }
}
