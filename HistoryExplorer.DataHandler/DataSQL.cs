/*
 * Stores and reads the history database through one SQLiteWrapper: tracked folders and files,
 * per-file events that record versions and copies of file contents, filter groups, include and
 * exclude lists, settings, and name/value flags in RealTimeInfo. Every query is built as SQL text,
 * run through the wrapper, and returned as rows of strings that the private ResultFrom... and
 * ...FromDataTable helpers turn into FolderInfo, FileInfoInternal, FileEventInfoInternal objects
 * or plain strings. File contents are copied under Utils.GetDBFilesFolder(), and the path stored
 * in FileEvents.FileInDB is relative to that folder. Each BeginTransaction call is meant to be
 * paired with EndTransaction on the same instance, and Dispose releases the wrapper.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;

#endregion

namespace HistoryExplorer.DataHandler {
    internal class DataSQL : IDisposable {
        /// <summary>
        /// The single connection wrapper that every method uses; it is created in the constructor
        /// and released by Dispose.
        /// </summary>
        private readonly SQLiteWrapper sql;

        /// <summary>
        /// If opening the database fails, the error is logged and thrown on to the caller.
        /// </summary>
        public DataSQL() {
            try {
                sql = new SQLiteWrapper(Utils.GetDBFileName());
            } catch (Exception e) {
                Utils.LogException("DataSQL", e);
                throw;
            }
        }

        public void Dispose() {
            sql.Dispose();
        }

        public void BeginTransaction(int timeout) {
            sql.BeginTransaction(timeout);
        }

        public void BeginTransaction() {
            // Passes a timeout of 1 to the wrapper.
            sql.BeginTransaction(1);
        }

        /// <summary>
        /// A failing commit is logged and thrown on, so callers know that it did not happen.
        /// </summary>
        public void EndTransaction() {
            try {
                sql.EndTransaction();
            } catch (Exception e) {
                Utils.Log("EndTransaction", "Should not end up here!!  " + e.Message);
                throw;
            }
        }

        public bool InTransaction() {
            return sql.InTransaction();
        }

        public bool HasDBBeenLockedRecently() {
            // Returns the wrapper's hasBeenLockedOnce flag as it is; nothing in this class resets
            // it.
            return sql.hasBeenLockedOnce;
        }

        public FolderInfo AddFolder(string folder, bool includeSubFolders, bool includeThisFolder) {
            // An empty parentFolderId is written when no parent folder row exists, so top-level
            // folders get an empty ParentID.
            string parentFolderId = "";
            folder = Utils.IncludeTrailingSlash(folder);
            FolderInfo folderInfo = GetFolder(folder);
            if (folderInfo == null) {
                // Drops the last character of the normalized name and takes its directory:
                // "C:\a\b\" becomes "C:\a\b", then "C:\a", which is normalized again before the
                // lookup.
                string parentFolder = Utils.IncludeTrailingSlash(Path.GetDirectoryName(folder.Substring(0, folder.Length - 1)));
                FolderInfo parentFolderInfo = GetFolder(parentFolder);
                if (parentFolderInfo != null)
                    parentFolderId = parentFolderInfo.id.ToString();
                // The bools go in as bool.ToString() text ("True"/"False"), which is what
                // GetIncludedFolderNames and the other readers compare against.
                string command = "INSERT INTO Folders (folderName, includeSubfolders, includeThisFolder, deleted, parentID) VALUES ('" + Utils.SQLCleanString(folder) + "', '" + includeSubFolders + "', '" + includeThisFolder + "', 'false', '" + parentFolderId + "')";
                sql.ExecuteNonQuery(command);
                SetIncludedFoldersChanged(true);
                // The row is read back so that the returned FolderInfo carries the ID the database
                // assigned.
                return GetFolder(folder);
            } else {
                // For a known folder only the two include flags change; UpdateFolderInfo writes
                // the row and also sets IncludedFoldersChanged, so both branches leave that flag
                // set.
                folderInfo.includeSubfolders = includeSubFolders;
                folderInfo.includeThisFolder = includeThisFolder;
                UpdateFolderInfo(folderInfo);
            }
            return folderInfo;
        }

        public void SetIncludedFoldersChanged(bool changed) {
            // The DELETE runs first so that each call leaves no more than one flag row, and with
            // changed false the flag is simply cleared.
            string cmd = "DELETE FROM RealTimeInfo WHERE Name_='IncludedFoldersChanged';";
            if (changed) {
                cmd += "INSERT INTO RealTimeInfo (Name_, Value_) VALUES ('IncludedFoldersChanged', 'true')";
            }
            sql.ExecuteNonQuery(cmd);
        }

        public bool HasIncludedFoldersChanged() {
            string cmd = "SELECT * FROM RealTimeInfo WHERE Name_= 'IncludedFoldersChanged'";
            // Only the presence of a row counts, not its Value_.
            List<string> ret = StringListFromDataTable(sql.ExecuteQuery(cmd));

            return ret.Count > 0;
        }

        public void SetDataBaseWasCleaned(bool changed) {
            // Same delete-then-insert pattern as SetIncludedFoldersChanged, for the 'LastClearDB'
            // flag.
            string cmd = "DELETE FROM RealTimeInfo WHERE Name_='LastClearDB';";
            if (changed) {
                cmd += "INSERT INTO RealTimeInfo (Name_, Value_) VALUES ('LastClearDB', 'true')";
            }
            sql.ExecuteNonQuery(cmd);
        }

        public bool HasDataBaseBeenCleaned() {
            string cmd = "SELECT * FROM RealTimeInfo WHERE Name_= 'LastClearDB'";
            List<string> ret = StringListFromDataTable(sql.ExecuteQuery(cmd));

            return ret.Count > 0;
        }

        public void UpdatedByService(string folder) {
            // The matching row is deleted before the insert, so each folder appears only once
            // among the 'FolderUpdatedByService' rows however often it is reported.
            string command = "DELETE FROM RealTimeInfo WHERE Name_='FolderUpdatedByService' AND Value_='" + Utils.SQLCleanString(Utils.IncludeTrailingSlash(folder)) + "'; INSERT INTO RealTimeInfo (Name_, Value_) VALUES ('FolderUpdatedByService', '" + Utils.SQLCleanString(Utils.IncludeTrailingSlash(folder)) + "')";
            sql.ExecuteNonQuery(command, 1);
        }

        public void ClearUpdatedByService() {
            string command = "DELETE FROM RealTimeInfo WHERE Name_ = 'FolderUpdatedByService'";
            sql.ExecuteNonQuery(command, 0);
        }

        public void ServicePreventWork(bool stop) {
            // Removing the row lifts the block at once; with stop true a new row holds the current
            // time, which starts the lapse window over.
            string command = "DELETE FROM RealTimeInfo WHERE Name_ = 'ServicePrevent'";
            if (stop)
                command += "; INSERT INTO RealTimeInfo (Name_, Value_) VALUES ('ServicePrevent', '" + DateTime.Now + "')";

            sql.ExecuteNonQuery(command, 1);
        }

        public bool ServiceWorkPrevented() {
            // An empty result means no row exists, so nothing is blocked.
            string cmd = "SELECT Value_ FROM RealTimeInfo WHERE Name_ = 'ServicePrevent'";
            string ret = StringFromDataTable(sql.ExecuteQuery(cmd));
            if (ret.Length == 0)
                return false;

            const int preventLapseMinutes = 20;
            // The block expires on its own: stored at 10:00, it still holds at 10:15, while at
            // 10:21 the 10:20 limit has passed, so the row is deleted and false is returned. A
            // read can therefore write to the database.
            if (Convert.ToDateTime(ret).AddMinutes(preventLapseMinutes) < DateTime.Now) {
                ServicePreventWork(false);
                return false;
            }

            return true;
        }

        public List<string> GetFoldersUpdatedByService() {
            string cmd = "SELECT Value_ FROM RealTimeInfo WHERE Name_ = 'FolderUpdatedByService'";
            return StringListFromDataTable(sql.ExecuteQuery(cmd));
        }

        public FileInfoInternal AddFile(string folder, string fileName) {
            folder = Utils.IncludeTrailingSlash(folder);
            // The folder ID comes from a subselect on the normalized folder name, so the folder
            // must already be stored for the new row to link to it.
            string cmd = "INSERT INTO Files (folderID, fileName, deleted) VALUES ((SELECT ID FROM Folders WHERE folderName = '" + Utils.SQLCleanString(folder) + "') , '" + Utils.SQLCleanString(fileName) + "', 'false')";
            // The INSERT is sent as a prefix of the SELECT, so both run in one call, and the new
            // row is returned through the same join GetFile uses; if the folder is missing the
            // join finds nothing and null comes back.
            return GetFile(cmd + "; ", folder, fileName);
        }

        public FolderInfo GetFolder(string folder) {
            folder = Utils.IncludeTrailingSlash(folder);
            string cmd = "SELECT ID, folderName, deleted, includeSubFolders, includeThisFolder, ParentID FROM Folders WHERE folderName = '" + Utils.SQLCleanString(folder) + "'";
            List<FolderInfo> fis = ResultFromFolderQuery(sql.ExecuteQuery(cmd));
            // Only the first matching row is used; null means the folder is not stored.
            if (fis.Count > 0)
                return fis[0];
            return null;
        }

        public List<FolderInfo> GetFolders() {
            string cmd = "SELECT ID, folderName, deleted, includeSubFolders, includeThisFolder, ParentID FROM Folders";
            return ResultFromFolderQuery(sql.ExecuteQuery(cmd));
        }

        public List<FolderInfo> GetSubFolders(FolderInfo parentFolderInfo) {
            // Matches rows by the stored ParentID, unlike the string overload, which works from
            // folder names.
            string cmd = "SELECT ID, folderName, deleted, includeSubFolders, includeThisFolder, ParentID FROM Folders WHERE parentID=" + parentFolderInfo.id;
            return ResultFromFolderQuery(sql.ExecuteQuery(cmd));
        }

        public List<FolderInfo> GetSubFolders(string parentFolder) {
            parentFolder = Utils.IncludeTrailingSlash(parentFolder);
            // The prefix LIKE returns every stored folder at any depth below parentFolder,
            // together with parentFolder itself.
            string cmd = "SELECT ID, folderName, deleted, includeSubFolders, includeThisFolder, ParentID FROM Folders WHERE folderName LIKE '" + Utils.SQLCleanString(parentFolder) + "%'";
            List<FolderInfo> fis = ResultFromFolderQuery(sql.ExecuteQuery(cmd));

            List<FolderInfo> ret = new List<FolderInfo>();
            foreach (FolderInfo fi in fis) {
                // Keeps only direct children. For parent "C:\a\", row "C:\a\b\" yields parent
                // "C:\a" and is kept, "C:\a\b\c\" yields "C:\a\b" and is dropped, and "C:\a\"
                // itself yields "C:\" and is dropped.
                if (!String.IsNullOrEmpty(fi.name) && Utils.IncludeTrailingSlash(parentFolder) == Utils.IncludeTrailingSlash(Path.GetDirectoryName(fi.name.Substring(0, fi.name.Length - 1))))
                    ret.Add(fi);
            }
            return ret;
        }

        public bool TreeContainsIncludedFolderOrFile(string folder) {
            folder = Utils.IncludeTrailingSlash(folder);
            string cmd = "SELECT ID, folderName from FOLDERS where folderName LIKE '" + Utils.SQLCleanString(folder) + "%'";
            List<List<string>> ret = sql.ExecuteQuery(cmd);
            // Any folder row whose name starts with the prefix, the folder itself included, is
            // enough.
            if (ret.Count > 0)
                return true;

            // Otherwise falls back to checking for file rows directly in this folder.
            List<FileInfoInternal> fis = GetFiles(folder);
            bool res = (fis.Count > 0);
            fis.Clear();
            fis = null;
            return res;
        }

        public int CountSubFoldersAnyDepth(string parentFolder) {
            parentFolder = Utils.IncludeTrailingSlash(parentFolder);
            string cmd = "SELECT * FROM Folders WHERE folderName LIKE '" + Utils.SQLCleanString(parentFolder) + "%'";
            List<List<string>> ret = sql.ExecuteQuery(cmd);
            // The count also includes parentFolder itself when it is stored: with "C:\a\" and
            // "C:\a\b\" stored, "C:\a\" gives 2.
            return ret.Count;
        }

        /// <summary>
        /// Columns must arrive in the order ID, folderName, deleted, includeSubFolders,
        /// includeThisFolder, ParentID. Shorter rows are skipped, and Convert.ToBoolean accepts
        /// "True" or "false" in any case but throws on other text.
        /// </summary>
        private List<FolderInfo> ResultFromFolderQuery(List<List<string>> table) {
            List<FolderInfo> ret = new List<FolderInfo>();
            foreach (List<string> row in table) {
                if (row.Count >= 6) {
                    var fi = new FolderInfo(Convert.ToInt64(row[0]), Convert.ToString(row[1]), Convert.ToBoolean(row[2]), Convert.ToBoolean(row[3]), Convert.ToBoolean(row[4]), Convert.ToString(row[5]));
                    ret.Add(fi);
                }
            }
            return ret;
        }

        public List<string> GetIncludedFolderNames() {
            // The exact text 'True' matches what bool.ToString() writes in AddFolder and
            // UpdateFolderInfo.
            string cmd = "SELECT folderName FROM Folders Where IncludeThisFolder='True'";
            return StringListFromDataTable(sql.ExecuteQuery(cmd));
        }

        public List<string> GetFolderNames() {
            string cmd = "SELECT folderName FROM Folders";
            return StringListFromDataTable(sql.ExecuteQuery(cmd));
        }

        public List<FileInfoInternal> GetAllFiles() {
            string cmd = "SELECT Files.ID, Files.folderID, Files.fileName, Files.deleted, Folders.folderName FROM Folders Join Files On Folders.ID = Files.folderID ";
            return ResultFromFileQuery(sql.ExecuteQuery(cmd));
        }

        public List<FileInfoInternal> GetFiles(FolderInfo parentFolder) {
            string cmd = "SELECT Files.ID, Files.folderID, Files.fileName, Files.deleted, Folders.folderName FROM Folders Join Files On Folders.ID = Files.folderID WHERE Folders.ID = '" + parentFolder.id + "'";
            return ResultFromFileQuery(sql.ExecuteQuery(cmd));
        }

        public List<FileInfoInternal> GetFilesByFilter(string filter) {
            // The leading % makes this an ends-with match on the file name: filter ".txt" finds
            // "notes.txt".
            string cmd = "SELECT Files.ID, Files.folderID, Files.fileName, Files.deleted, Folders.folderName FROM Folders Join Files On Folders.ID = Files.folderID WHERE Files.fileName LIKE '%" + Utils.SQLCleanString(filter) + "'";
            return ResultFromFileQuery(sql.ExecuteQuery(cmd));
        }

        public List<FileInfoInternal> GetFiles(string folder) {
            folder = Utils.IncludeTrailingSlash(folder);
            string cmd = "SELECT Files.ID, Files.folderID, Files.fileName, Files.deleted, Folders.folderName FROM Folders Join Files On Folders.ID = Files.folderID WHERE Folders.FolderName = '" + Utils.SQLCleanString(folder) + "'";
            return ResultFromFileQuery(sql.ExecuteQuery(cmd));
        }

        public FileInfoInternal GetFile(string fileName) {
            // Splits a full path into its parent folder and its bare file name, then runs the
            // usual folder-and-name lookup.
            return GetFile("", Utils.GetParentFolder(fileName), Path.GetFileName(fileName));
        }

        /// <summary>
        /// initialCommand is put in front of the SELECT and runs in the same call; AddFile uses it
        /// for its INSERT, and other callers pass "".
        /// </summary>
        public FileInfoInternal GetFile(string initialCommand, string folder, string fileName) {
            folder = Utils.IncludeTrailingSlash(folder);
            string cmd = initialCommand + GetFileCommand(folder, fileName);

            List<FileInfoInternal> fileInfos = ResultFromFileQuery(sql.ExecuteQuery(cmd));

            if (fileInfos.Count == 0)
                return null;
            FileInfoInternal res = fileInfos[0];
            // Only the first row is returned; if the same folder and name are stored more than
            // once, the other rows are ignored.
            fileInfos.Clear();
            fileInfos = null;
            return res;
        }

        private string GetFileCommand(string folder, string fileName) {
            return "SELECT Files.ID, Files.folderID, Files.fileName, Files.deleted, Folders.folderName FROM Folders Join Files On Folders.ID = Files.folderID WHERE Folders.FolderName = '" + Utils.SQLCleanString(folder) + "' AND Files.fileName = '" + Utils.SQLCleanString(fileName) + "'";
        }

        public List<string> GetFileNames(string parentFolder) {
            parentFolder = Utils.IncludeTrailingSlash(parentFolder);
            // Rows whose Deleted text is anything other than 'True', including 'false' and
            // 'False', count as present.
            string cmd = "SELECT Files.fileName FROM Folders Join Files On Folders.ID = Files.folderID WHERE Files.Deleted <> 'True' AND Folders.FolderName = '" + Utils.SQLCleanString(parentFolder) + "'";
            return StringListFromDataTable(sql.ExecuteQuery(cmd));
        }

        /// <summary>
        /// Columns must arrive as ID, folderID, fileName, deleted, folderName; the constructor
        /// takes the folder (row[4]) before the name (row[2]).
        /// </summary>
        private List<FileInfoInternal> ResultFromFileQuery(List<List<string>> table) {
            List<FileInfoInternal> ret = new List<FileInfoInternal>();
            foreach (List<string> row in table) {
                bool deleted = false;
                // Upper-casing first means both 'True' and 'true' mark a file as deleted.
                if (row[3].ToUpper() == "TRUE")
                    deleted = true;

                var fi = new FileInfoInternal(Convert.ToInt64(row[0]), Convert.ToInt64(row[1]), row[4], row[2], deleted);
                ret.Add(fi);
            }
            return ret;
        }

        /// <summary>
        /// Takes the first column of each row; an empty table gives an empty list.
        /// </summary>
        private List<string> StringListFromDataTable(List<List<string>> table) {
            List<string> ret = new List<string>();
            foreach (List<string> row in table) {
                ret.Add(row[0]);
            }
            return ret;
        }

        private List<string> FolderAndFileNameListFromDataTable(List<List<string>> table) {
            List<string> ret = new List<string>();
            foreach (List<string> row in table) {
                // Joins the two columns with no separator, so "C:\a\" and "x.txt" become
                // "C:\a\x.txt" only when the stored folder already ends in a separator.
                ret.Add(row[0] + row[1]);
            }
            return ret;
        }

        /// <summary>
        /// Returns the first cell, or "" when there are no rows or columns; callers treat "" as
        /// absent.
        /// </summary>
        private string StringFromDataTable(List<List<string>> table) {
            if (table.Count > 0 && table[0].Count > 0) {
                return table[0][0];
            }
            return "";
        }

        public void AddDeleteFileInfo(FileInfoInternal fileInfo, DateTime time) {
            string version;
            try {
                // A missing last event makes GetLastFileEvent return null, and the resulting
                // exception is caught so the version falls back to 0; with a last version of 3 the
                // delete event gets version 4.
                version = (GetLastFileEvent(fileInfo).version + 1).ToString();
            } catch {
                version = "0";
            }
            // The file row is kept and only flagged, so its event history stays reachable.
            string command = "UPDATE Files SET Deleted='True' WHERE ID='" + fileInfo.id + "'";
            sql.ExecuteNonQuery(command);

            // A deletion event stores no copy of the content and records FileSize as 0.
            command = "INSERT INTO FileEvents (EventTime, EventType, FileID, Version, FileSize, FileName) VALUES ('" + time.ToString("yyyy-MM-dd HH:mm:ss") + "', 'Deleted', '" + fileInfo.id + "', '" + version + "', '0', '" + Utils.SQLCleanString(fileInfo.name) + "')";
            sql.ExecuteNonQuery(command);
        }

        public void UnDeleteFile(FileInfoInternal fileInfo, DateTime time, bool addFile) {
            string command = "UPDATE Files SET Deleted='False' WHERE ID='" + fileInfo.id + "'";
            sql.ExecuteNonQuery(command);
            // The Undeleted event goes through AddFileEvent, so with addFile true the current
            // content is copied in as a new version.
            AddFileEvent(fileInfo, time, "Undeleted", "", addFile);
        }

        public void UpdateFileInfo(FileInfoInternal fileInfo) {
            // Deleted is written as bool.ToString() text, which matches the 'True' checks in
            // ResultFromFileQuery and GetFileNames.
            string command = "UPDATE Files SET Deleted='" + fileInfo.deleted + "', FileName='" + Utils.SQLCleanString(fileInfo.name) + "', FolderID='" + fileInfo.folderId + "' WHERE ID='" + fileInfo.id + "'";
            sql.ExecuteNonQuery(command);
        }

        public void AddFileEvent(FileInfoInternal fileInfo, DateTime time, string eventType, string comment, bool addFile) {
            string cmd = "";
            string version;
            try {
                // Each new event gets the highest stored version plus one; a file with no events,
                // or a failing lookup, starts at 0.
                FileEventInfoInternal lastFileEvent = GetLastFileEvent(fileInfo);
                if (lastFileEvent == null)
                    version = "0";
                else
                    version = (lastFileEvent.version + 1).ToString();
            } catch {
                version = "0";
            }

            if (addFile) {
                string fileInDB = null;
                try {
                    // A failed copy does not stop the event: addFile is turned off and the event
                    // is recorded without FileInDB.
                    fileInDB = CopyFileIntoDB(fileInfo, version);
                } catch {
                    addFile = false;
                }

                if (addFile) {
                    long fileSize = 0;
                    // The size is read from the stored copy, not from the source file, and stays 0
                    // if the copy cannot be found.
                    if (File.Exists(Utils.GetDBFilesFolder() + fileInDB))
                        fileSize = new FileInfo(Utils.GetDBFilesFolder() + fileInDB).Length;
                    // Version is inserted without quotes so that it is stored as a number, which
                    // MAX(Version) in GetLastFileEvent and the ORDER BY in
                    // LoadFilesWithMostVersions work on.
                    cmd = "INSERT INTO FileEvents (EventTime, EventType, FileID, FileInDB, Version, FileSize, Comment, FileName) VALUES ('" + Utils.SQLCleanString(time.ToString("yyyy-MM-dd HH:mm:ss")) + "', '" + Utils.SQLCleanString(eventType) + "', '" + fileInfo.id + "', '" + Utils.SQLCleanString(fileInDB) + "', " + Utils.SQLCleanString(version) + ", '" + fileSize + "', '" + Utils.SQLCleanString(comment) + "', '" + Utils.SQLCleanString(fileInfo.name) + "')";
                }
            }

            // Without a copy, FileSize is written as 0.
            if (!addFile)
                cmd = "INSERT INTO FileEvents (EventTime, EventType, FileID, Version, FileSize, Comment, FileName) VALUES ('" + time.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + Utils.SQLCleanString(eventType) + "', '" + fileInfo.id + "', " + Utils.SQLCleanString(version) + ", '0', '" + Utils.SQLCleanString(comment) + "','" + Utils.SQLCleanString(fileInfo.name) + "')";

            sql.ExecuteNonQuery(cmd);
        }

        public void UpdateFileEvent(FileEventInfoInternal fileEventInfo) {
            long fileSize = 0;
            // The size is measured again from disk on every update. An empty or dangling FileInDB
            // gives 0, because the bare folder path or a missing file is not an existing file for
            // File.Exists.
            if (File.Exists(Utils.GetDBFilesFolder() + fileEventInfo.fileInDB))
                fileSize = new FileInfo(Utils.GetDBFilesFolder() + fileEventInfo.fileInDB).Length;
            // This rewrites FileInDB, FileName (from oldFileName), EventTime and FileSize
            // together, so each of these fields on the passed object must hold the value to keep.
            string command = "UPDATE FileEvents SET FileInDB='" + Utils.SQLCleanString(fileEventInfo.fileInDB) + "', FileName='" + Utils.SQLCleanString(fileEventInfo.oldFileName) + "', EventTime='" + fileEventInfo.eventTime.ToString("yyyy-MM-dd HH:mm:ss") + "', FileSize='" + fileSize + "' WHERE ID='" + fileEventInfo.id + "'";
            sql.ExecuteNonQuery(command);
        }

        public void UpdateFileEventComment(FileEventInfoInternal fileEventInfo) {
            string command = "UPDATE FileEvents SET Comment='" + Utils.SQLCleanString(fileEventInfo.comment) + "' WHERE ID='" + fileEventInfo.id + "'";
            sql.ExecuteNonQuery(command);
        }

        public void UpdateFolderInfo(FolderInfo folderInfo) {
            string command = "UPDATE Folders SET Deleted='" + folderInfo.deleted + "', IncludeSubFolders='" + folderInfo.includeSubfolders + "', IncludeThisFolder='" + folderInfo.includeThisFolder + "', FolderName='" + Utils.SQLCleanString(folderInfo.name) + "', ParentID='" + Utils.SQLCleanString(folderInfo.parentID) + "' WHERE ID='" + folderInfo.id + "'";
            sql.ExecuteNonQuery(command);
            // Every folder update, including one that leaves the include flags unchanged, raises
            // the IncludedFoldersChanged flag.
            SetIncludedFoldersChanged(true);
        }

        private string CopyFileIntoDB(FileInfoInternal fileInfo, string version) {
            // Copies are grouped per source file: folder "C:\docs\" and name "a.txt" give
            // "C_\docs\Versions of a.txt\", with ':' replaced and leading slashes trimmed so that
            // the result is a relative path.
            string folder = Utils.IncludeTrailingSlash(fileInfo.folder.Replace(':', '_').TrimStart('/', '\\') + "Versions of " + fileInfo.name);
            // The normal copy name is the version, a space and the original name, such as "2
            // a.txt".
            string fileName = version + " " + fileInfo.name;
            string dbFolder = Utils.GetDBFilesFolder() + folder;
            // The length is checked with the longer timestamped name form; beyond 240 characters
            // the copy goes into a shared "LongFilePaths" folder instead.
            if ((dbFolder + (version + " (" + DateTime.Now.ToString("yy-MM-dd HH-mm-ss") + "." + DateTime.Now.Millisecond + ") " + fileInfo.name).Replace(':', '_')).Length > 240) {
                folder = Utils.IncludeTrailingSlash("LongFilePaths");
                dbFolder = Utils.GetDBFilesFolder() + folder;
            }
            // If the name is taken, the name gets a timestamp down to milliseconds, and the loop
            // keeps building names until one is unused.
            while (File.Exists(dbFolder + fileName)) {
                fileName = version + " (" + DateTime.Now.ToString("yy-MM-dd HH-mm-ss") + "." + DateTime.Now.Millisecond + ") " + fileInfo.name;
                fileName = fileName.Replace(':', '_');
            }
            try {
                Directory.CreateDirectory(dbFolder);
            } catch (Exception) {
                // Failures are rethrown as plain exceptions; AddFileEvent catches them and records
                // the event without a copy.
                throw new Exception("Couldn't create folder in DB. " + Utils.GetDBFilesFolder() + folder);
            }

            try {
                string dest = dbFolder + fileName;
                // An existing destination is overwritten, though the loop above has already chosen
                // a name that did not exist.
                File.Copy(fileInfo.FileNameAndPath(), dest, true);
            } catch (Exception e) {
                Utils.Log("CopyFileIntoDB", e.Message);
                throw new Exception("Couldn't copy file to " + Utils.GetDBFilesFolder() + folder + fileName);
            }

            // The stored FileInDB value is relative to Utils.GetDBFilesFolder(). Every reader
            // prepends that folder again; the writers escape it where it goes into SQL.
            return folder + fileName;
        }

        public void CheckThatFolderFilesExistInDB(string folder) {
            // Only files directly in this folder are checked, not those in subfolders.
            List<FileInfoInternal> fileInfos = GetFiles(folder);
            if (fileInfos == null)
                return;

            foreach (FileInfoInternal fileInfo in fileInfos) {
                try {
                    // Failures for one file are logged, and the loop goes on with the rest.
                    CheckFilesCurrentConsistency(fileInfo);
                } catch (Exception e) {
                    Utils.Log("CheckThatFolderFilesExistInDB", e.Message);
                }
            }
            fileInfos.Clear();
            fileInfos = null;
        }

        public void CheckFilesCurrentConsistency(FileInfoInternal fileInfo) {
            FileEventInfoInternal lastFileEvent = GetLastFileEvent(fileInfo);
            // Files without any events are left alone.
            if (lastFileEvent == null)
                return;

            CheckFileEventConsistency(fileInfo, lastFileEvent, true);
        }

        /// <summary>
        /// fileEventInfo must not be null. Deleted events only get their row rewritten, with the
        /// size measured again; the latest other event is given a fresh copy when its copy is
        /// missing; older events with a dangling path have FileInDB cleared.
        /// </summary>
        public void CheckFileEventConsistency(FileInfoInternal fileInfo, FileEventInfoInternal fileEventInfo, bool isLastEvent) {
            if (fileInfo == null)
                return;

            if (fileEventInfo.eventType == "Deleted") {
                if (!String.IsNullOrEmpty(fileEventInfo.fileInDB)) {
                    UpdateFileEvent(fileEventInfo);
                }
            } else if (isLastEvent) {
                if (String.IsNullOrEmpty(fileEventInfo.fileInDB) || !File.Exists(Utils.GetDBFilesFolder() + fileEventInfo.fileInDB)) {
                    // The copy is made from the file's current content but is labelled with the
                    // event's own version number.
                    string fileInDB = CopyFileIntoDB(fileInfo, fileEventInfo.version.ToString());
                    fileEventInfo.fileInDB = fileInDB;
                    UpdateFileEvent(fileEventInfo);
                }
            } else {
                if (!String.IsNullOrEmpty(fileEventInfo.fileInDB) && !File.Exists(Utils.GetDBFilesFolder() + fileEventInfo.fileInDB)) {
                    // Older content cannot be recovered, so the dangling path is dropped, and
                    // UpdateFileEvent then records size 0.
                    fileEventInfo.fileInDB = "";
                    UpdateFileEvent(fileEventInfo);
                }
            }
        }

        public void AddFolderEvent(FolderInfo folderInfo, DateTime time, string eventType, string comment) {
            string command = "INSERT INTO FolderEvents (EventTime, EventType, FolderID, Comment) VALUES ('" + Utils.SQLCleanString(time.ToString("yyyy-MM-dd HH:mm:ss")) + "', '" + Utils.SQLCleanString(eventType) + "', '" + folderInfo.id + "', '" + Utils.SQLCleanString(comment) + "')";
            sql.ExecuteNonQuery(command);
        }

        public FileEventInfoInternal GetLastFileEvent(FileInfoInternal fileInfo) {
            // The subquery picks the highest Version for the file; if several events share it, the
            // first returned row is used, and null is returned when the file has no events.
            string cmd = "Select EventTime, EventType, FileId, Id, Version, FileInDB, FileSize, FileName, Comment From FileEvents Where FileId=" + fileInfo.id + " AND Version IN (Select MAX(Version) From FileEvents Where FileID=" + fileInfo.id + ")";
            List<List<string>> table = sql.ExecuteQuery(cmd);
            if (table.Count == 0)
                return null;
            return ResultFromFileEventQuery(table)[0];
        }

        public List<FileEventInfoInternal> GetFileEvents(FileInfoInternal fileInfo) {
            // A null file gives an empty list rather than an exception.
            if (fileInfo == null)
                return new List<FileEventInfoInternal>();
            string cmd = "Select EventTime, EventType, FileId, Id, Version, FileInDB, FileSize, FileName, Comment From FileEvents Where FileId=" + fileInfo.id;
            return ResultFromFileEventQuery(sql.ExecuteQuery(cmd));
        }

        public List<FileEventInfoInternal> GetSubFileEvents(string folderName) {
            // The prefix LIKE on FolderName takes in events of files in every subfolder. EventTime
            // is ordered as text, which follows time order for the "yyyy-MM-dd HH:mm:ss" form the
            // writers use.
            string cmd = "Select EventTime, EventType, FileId, FileEvents.Id, Version, FileInDB, FileSize, FileEvents.FileName, Comment From FileEvents JOIN Files ON FileId=Files.ID JOIN Folders ON FolderID=Folders.ID Where FolderName LIKE '" + Utils.SQLCleanString(folderName) + "%' ORDER BY EventTime";
            return ResultFromFileEventQuery(sql.ExecuteQuery(cmd));
        }

        internal List<FileEventInfoInternal> GetFileEventsWithSavedFiles(FileInfoInternal fileInfo) {
            if (fileInfo == null)
                return new List<FileEventInfoInternal>();
            // FileInDB > '' leaves out both empty values and NULLs, so only events with a stored
            // copy are returned.
            string cmd = "Select EventTime, EventType, FileId, Id, Version, FileInDB, FileSize, FileName, Comment From FileEvents Where FileId=" + fileInfo.id + " AND FileInDB > ''";
            return ResultFromFileEventQuery(sql.ExecuteQuery(cmd));
        }

        public FileEventInfoInternal GetFileEvent(int id) {
            string cmd = "Select EventTime, EventType, FileId, Id, Version, FileInDB, FileSize, FileName, Comment From FileEvents Where id=" + id;
            List<List<string>> table = sql.ExecuteQuery(cmd);
            if (table.Count == 0)
                return null;
            return ResultFromFileEventQuery(table)[0];
        }

        /// <summary>
        /// Expects the column order EventTime, EventType, FileId, Id, Version, FileInDB, FileSize,
        /// FileName, Comment; any extra trailing column, such as the ID aliased as Z in some
        /// queries, is ignored.
        /// </summary>
        private List<FileEventInfoInternal> ResultFromFileEventQuery(List<List<string>> table) {
            List<FileEventInfoInternal> ret = new List<FileEventInfoInternal>();
            foreach (List<string> row in table) {
                var fi = new FileEventInfoInternal(Convert.ToInt32(row[3]), Convert.ToString(row[1]), Convert.ToDateTime(row[0]), Convert.ToInt32(row[2]), Convert.ToInt32(row[4]), Convert.ToString(row[5]), Convert.ToInt64(row[6]), Convert.ToString(row[7]), Convert.ToString(row[8]));
                ret.Add(fi);
            }
            return ret;
        }

        public void RemoveFolderFromDB(FolderInfo folderInfo) {
            // Files are removed first, each with its events and stored copies, before the folder's
            // copy tree and its flag are handled.
            List<FileInfoInternal> fileInfos = GetFiles(folderInfo);
            if (fileInfos == null)
                return;

            foreach (FileInfoInternal fileInfo in fileInfos) {
                RemoveFileFromDB(fileInfo);
            }
            fileInfos.Clear();
            fileInfos = null;

            // Rebuilds the same relative prefix CopyFileIntoDB uses for this folder, so the
            // "Versions of ..." folders beneath it are deleted recursively; copies in
            // "LongFilePaths" were already removed file by file.
            string folder = Utils.GetDBFilesFolder() + Utils.IncludeTrailingSlash(folderInfo.name.Replace(':', '_').TrimStart('/', '\\'));
            try {
                if (Directory.Exists(folder))
                    Directory.Delete(Utils.GetDBFilesFolder() + Utils.IncludeTrailingSlash(folderInfo.name.Replace(':', '_').TrimStart('/', '\\')), true);
            } catch {
            }

            // The folder row is kept and only marked as not included, so its ID and ParentID links
            // stay valid.
            string command = "UPDATE Folders SET IncludeThisFolder='False' WHERE ID=" + folderInfo.id;
            sql.ExecuteNonQuery(command);
        }

        public void RemoveFileFromDB(FileInfoInternal fileInfo) {
            List<FileEventInfoInternal> fileEvents = GetFileEvents(fileInfo);
            if (fileEvents == null)
                return;

            // Events are removed before the file row, so no event is left pointing at a deleted
            // file.
            foreach (FileEventInfoInternal fileEvent in fileEvents) {
                RemoveFileEventFromDB(fileEvent);
            }

            string command = "DELETE FROM Files WHERE ID=" + fileInfo.id;
            sql.ExecuteNonQuery(command);
        }

        public void RemoveFileEventFromDB(FileEventInfoInternal fileEvent) {
            string dbFileName = Path.Combine(Utils.GetDBFilesFolder(), fileEvent.fileInDB);
            if (File.Exists(dbFileName)) {
                // Attributes are reset first because File.Delete refuses read-only files.
                File.SetAttributes(dbFileName, FileAttributes.Normal);
                File.Delete(dbFileName);
            }
            // The event row is deleted even when no stored copy existed.
            string command = "DELETE FROM FileEvents WHERE ID=" + fileEvent.id;
            sql.ExecuteNonQuery(command);
        }

        public bool IsFilterGroupActive(string groupName) {
            string cmd = "Select Active FROM FilterGroups WHERE GroupName='" + Utils.SQLCleanString(groupName) + "'";
            string res = StringFromDataTable(sql.ExecuteQuery(cmd));
            // Compared case-insensitively; a missing group gives "" and counts as inactive.
            return (res.ToLower() == "true");
        }

        public void SetFilterGroupActive(string groupName, bool active) {
            // Only updates an existing group row; no group is created.
            string command = "Update FilterGroups SET Active ='" + active + "' WHERE GroupName='" + Utils.SQLCleanString(groupName) + "'";
            sql.ExecuteNonQuery(command);
        }

        public List<string> GetFileEndingFilters(string groupName) {
            string cmd;
            // With a group name, all of that group's filters are returned whatever its Active
            // value; without one, only filters of groups whose Active text is exactly 'True', as
            // SetFilterGroupActive writes it.
            if (groupName != null && groupName != "")
                cmd = "SELECT filter FROM Filters Where groupName = '" + Utils.SQLCleanString(groupName) + "'";
            else
                cmd = "SELECT Filters.filter FROM Filters, FilterGroups WHERE Filters.GroupName = FilterGroups.GroupName AND FilterGroups.active='True'";
            return StringListFromDataTable(sql.ExecuteQuery(cmd));
        }

        public void AddFilter(string filter, string group) {
            string command = "INSERT INTO Filters (filter, groupName) VALUES ('" + Utils.SQLCleanString(filter) + "', '" + Utils.SQLCleanString(group) + "')";
            sql.ExecuteNonQuery(command);
        }

        public void RemoveFilter(string filter) {
            // Removes the filter from every group that holds it.
            string command = "DELETE FROM Filters WHERE filter='" + Utils.SQLCleanString(filter) + "'";
            sql.ExecuteNonQuery(command);
        }

        public void ClearAllFilters() {
            string command = "DELETE FROM Filters";
            sql.ExecuteNonQuery(command);
        }

        public void AddFileExclude(string folder, string fileName) {
            string command = "INSERT INTO ExcludedFiles (folder, fileName) VALUES ('" + Utils.SQLCleanString(folder) + "', '" + Utils.SQLCleanString(fileName) + "')";
            sql.ExecuteNonQuery(command);
        }

        public void RemoveFileExclude(string folder, string fileName) {
            string command = "DELETE FROM ExcludedFiles WHERE folder='" + Utils.SQLCleanString(folder) + "' AND  fileName='" + Utils.SQLCleanString(fileName) + "'";
            sql.ExecuteNonQuery(command);
        }

        public List<string> GetFileExcludes() {
            string cmd = "SELECT folder, fileName FROM ExcludedFiles";
            return FolderAndFileNameListFromDataTable(sql.ExecuteQuery(cmd));
        }

        public bool InExcludedFiles(string folder, string fileName, ref List<string> excludedFiles) {
            if (excludedFiles == null) {
                excludedFiles = GetFileExcludes();
            }
            // The list holds the stored text as it was written, so the inputs are compared
            // unchanged. A null list is filled once and handed back through ref, letting callers
            // reuse it across many checks.
            return excludedFiles.Contains(Utils.IncludeTrailingSlash(folder) + fileName);
        }

        public bool InIncludedFiles(string folder, string fileName, ref List<string> includedFiles) {
            if (includedFiles == null) {
                includedFiles = GetFileIncludes();
            }
            return includedFiles.Contains(Utils.IncludeTrailingSlash(folder) + fileName);
        }

        public void AddFolderExclude(string folder) {
            string command = "INSERT INTO ExcludedFolders (folder) VALUES ('" + Utils.SQLCleanString(folder) + "')";
            sql.ExecuteNonQuery(command);
        }

        public void RemoveFolderExclude(string folder) {
            string command = "DELETE FROM ExcludedFolders WHERE folder='" + Utils.SQLCleanString(folder) + "'";
            sql.ExecuteNonQuery(command);
        }

        public List<string> GetFolderExcludes() {
            string cmd = "SELECT folder FROM ExcludedFolders";
            return StringListFromDataTable(sql.ExecuteQuery(cmd));
        }

        public bool InExcludedFolders(string folder, ref List<string> excludedFolders) {
            if (excludedFolders == null) {
                excludedFolders = GetFolderExcludes();
            }
            // An exact text match, without the trailing-slash normalization the file checks apply.
            return excludedFolders.Contains(folder);
        }

        public void AddFileInclude(string folder, string fileName) {
            string command = "INSERT INTO IncludedFiles (folder, fileName) VALUES ('" + Utils.SQLCleanString(folder) + "', '" + Utils.SQLCleanString(fileName) + "')";
            sql.ExecuteNonQuery(command);
        }

        public void RemoveFileInclude(string folder, string fileName) {
            string command = "DELETE FROM IncludedFiles WHERE folder='" + Utils.SQLCleanString(folder) + "' AND  fileName='" + Utils.SQLCleanString(fileName) + "'";
            sql.ExecuteNonQuery(command);
        }

        public List<FileInfoInternal> GetFileInfoIncludes() {
            // Joins on the exact stored folder text and file name, so an include entry only
            // matches a file whose folder was stored in the same form.
            string cmd = "SELECT Files.ID, Files.folderID, Files.fileName, Files.deleted, Folders.folderName FROM Folders Join Files On Folders.ID = Files.folderID Join IncludedFiles On IncludedFiles.folder = Folders.FolderName AND IncludedFiles.fileName = Files.fileName";
            return ResultFromFileQuery(sql.ExecuteQuery(cmd));
        }

        public List<string> GetFileIncludes() {
            string cmd = "SELECT folder, fileName FROM IncludedFiles";
            return FolderAndFileNameListFromDataTable(sql.ExecuteQuery(cmd));
        }

        public bool InIncludedFiles(string folder, string fileName) {
            // Unlike the ref overload, this reads the table on every call and uses folder as
            // given, without normalization.
            List<string> fileIncludes = GetFileIncludes();
            return fileIncludes.Contains(folder + fileName);
        }

        public string GetSetting(string key) {
            string cmd = "SELECT Value from Settings where Name = '" + Utils.SQLCleanString(key) + "'";
            return StringFromDataTable(sql.ExecuteQuery(cmd));
        }

        public void SetSetting(string key, string val) {
            // Delete-then-insert keeps no more than one row per setting name.
            string command = "Delete From Settings Where Name='" + Utils.SQLCleanString(key) + "';";
            // The VALUES list has no column names, so it fills the table's first two columns in
            // their declared order.
            command += "Insert Into Settings Values ('" + Utils.SQLCleanString(key) + "','" + Utils.SQLCleanString(val) + "')";
            sql.ExecuteNonQuery(command);
        }

        internal List<string> LoadRecentFiles(int count) {
            // Fetches five times count rows, newest events first, as folder name joined with the
            // event's file name, since a file with many events would otherwise fill the result;
            // with count 10, 50 rows are read, duplicates are removed, and at most 10 are
            // returned.
            string cmd = "SELECT Folders.FolderName || FileEvents.FileName From Folders Join Files On Folders.ID = Files.FolderID JOIN FileEvents ON Files.ID = FileEvents.FileID Order By FileEvents.ID DESC Limit " + count * 5;
            List<string> before = StringListFromDataTable(sql.ExecuteQuery(cmd));
            List<string> filteredBefore = Utils.RemoveDuplicates(before);
            var total = filteredBefore.Count;
            if (total > count)
                return filteredBefore.GetRange(0, count);
            return filteredBefore;
        }

        internal List<string> LoadInactiveFiles(int count) {
            // Same as LoadRecentFiles but in ascending event ID order, so the oldest events come
            // first.
            string cmd = "SELECT Folders.FolderName || FileEvents.FileName From Folders Join Files On Folders.ID = Files.FolderID JOIN FileEvents ON Files.ID = FileEvents.FileID Order By FileEvents.ID Limit " + count * 5;
            List<string> before = StringListFromDataTable(sql.ExecuteQuery(cmd));
            List<string> filteredBefore = Utils.RemoveDuplicates(before);
            var total = filteredBefore.Count;
            if (total > count)
                return filteredBefore.GetRange(0, count);
            return filteredBefore;
        }

        internal List<string> LoadBiggestFiles(int count) {

            // Rows with FileSize at or above 300000000000 are skipped, and the rest are ordered
            // from largest to smallest before duplicates are removed.
            string cmd = "SELECT Folders.FolderName || FileEvents.FileName From Folders Join Files On Folders.ID = Files.FolderID JOIN FileEvents ON Files.ID = FileEvents.FileID WHERE FileEvents.FileSize < 300000000000 Order By FileEvents.FileSize DESC Limit " + count * 5;
            List<string> before = StringListFromDataTable(sql.ExecuteQuery(cmd));
            List<string> filteredBefore = Utils.RemoveDuplicates(before);
            var total = filteredBefore.Count;
            if (total > count)
                return filteredBefore.GetRange(0, count);
            return filteredBefore;
        }

        internal List<string> LoadFilesWithMostVersions(int count) {
            // Ordered by the Version number of each event, highest first, so a file's newest
            // versions decide its place.
            string cmd = "SELECT Folders.FolderName || FileEvents.FileName From Folders Join Files On Folders.ID = Files.FolderID JOIN FileEvents ON Files.ID = FileEvents.FileID Order By FileEvents.Version DESC Limit " + count * 5;
            List<string> before = StringListFromDataTable(sql.ExecuteQuery(cmd));
            List<string> filteredBefore = Utils.RemoveDuplicates(before);
            var total = filteredBefore.Count;
            if (total > count)
                return filteredBefore.GetRange(0, count);
            return filteredBefore;
        }

        internal List<FileEventInfoInternal> GetFileEventsOutVersioned(long maxVersions) {
            var res = new List<FileEventInfoInternal>();
            // Counts the events with a stored copy per file and keeps only files with at least
            // maxVersions of them.
            string firstCommand = "SELECT FileID, Count(*) FROM FileEvents " + " Where FileInDB <> '' " + " Group By FileID having count(ID) >= " + maxVersions;
            List<List<string>> versionCounts = sql.ExecuteQuery(firstCommand);
            foreach (List<string> row in versionCounts) {
                if (row.Count >= 2) {
                    // The LIMIT is the surplus: with maxVersions 5 and 8 stored copies, 3 events
                    // are returned for that file; exactly 5 gives a limit of 0 and nothing.
                    string cmd = "SELECT EventTime, EventType, FileId, Id, Version, FileInDB, FileSize, FileName, Comment, ID From FileEvents Where fileid = " + row[0] + " and FileInDB <> '' Limit " + (Convert.ToInt32(row[1]) - maxVersions);
                    res.AddRange(ResultFromFileEventQuery(sql.ExecuteQuery(cmd)));
                }
            }
            return res;
        }

        internal List<FileEventInfoInternal> GetFileEventsTooBig(long maxSize) {
            // Only events with a stored copy count, and only when FileSize is strictly above
            // maxSize.
            string cmd = "SELECT EventTime, EventType, FileId, Id, Version, FileInDB, FileSize, FileName, Comment, ID as Z From FileEvents Where FileInDB <> '' AND FileSize > " + maxSize;
            return ResultFromFileEventQuery(sql.ExecuteQuery(cmd));
        }

        internal List<FileEventInfoInternal> GetFileEventsOutDated(DateTime minDate) {
            // minDate is put into the SQL in the form EventTime is written in, which datetime() reads.
            string cmd = "SELECT EventTime, EventType, FileId, Id, Version, FileInDB, FileSize, FileName, Comment, ID as Z From FileEvents Where FileInDB <> '' AND datetime(EventTime) < datetime('" + minDate.ToString("yyyy-MM-dd HH:mm:ss") + "')";
            return ResultFromFileEventQuery(sql.ExecuteQuery(cmd));
        }

        internal long GetAllSizes() {
            try {
                // Sums FileSize over all events, including those without a copy, whose size was
                // written as 0.
                string cmd = "SELECT Sum(FileSize) from FileEvents";
                string ret = StringFromDataTable(sql.ExecuteQuery(cmd));
                // SUM over an empty table gives no value, which is reported as 0.
                if (String.IsNullOrEmpty(ret))
                    return 0;
                return Convert.ToInt64(ret);
            } catch (Exception e) {
                Utils.Log("GetAllSizes", e.Message);
                return 0;
            }
        }

        internal long CountFileVersions() {
            try {
                // Counts only events that still point to a stored copy.
                string cmd = "SELECT Count(ID) from FileEvents Where FileInDB <> ''";
                string ret = StringFromDataTable(sql.ExecuteQuery(cmd));
                if (String.IsNullOrEmpty(ret))
                    return 0;
                return Convert.ToInt64(ret);
            } catch (Exception e) {
                Utils.Log("CountFileVersions", e.Message);
                return 0;
            }
        }
    }
}
