/*
 * Acts as a static layer between the user interface and the Data database class. Each method opens
 * its own Data(false) in a using block, so the connection is disposed before the method returns.
 * GetFiles builds what a folder view shows. It merges database-tracked subfolders, drives or
 * on-disk subfolders, database files and on-disk files into one list keyed by RealName, so the
 * first source to add a name wins and the result comes back ordered by that key. Recorded events
 * become consecutive FileState spans, each ending where the next begins, while untracked items get
 * spans faked from creation and last-write timestamps. The remaining methods open, save, restore,
 * rewind, delete or comment stored versions, and a few act on the selection held by
 * Utils.mainForm.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using HistoryExplorer.DataHandler;
using System.IO;
using HistoryExplorer.Client.Controls;
using Shell32;
using HistoryExplorer.Client.Model;
using System.Windows.Forms;


namespace HistoryExplorer.Client.Logic
{
    public class File
    {
        /// <summary>
        /// The class has no fields and every other member is static, so instances carry nothing.
        /// </summary>
        public File()
        {
        }

        /// <summary>
        /// The Data instance exists only for this call, so the database work ends and is disposed
        /// before the method returns.
        /// </summary>
        public static void AddNewFile(string folder, string fileName) 
        {
            using (var data = new Data(false))
            {
                data.AddNewFile(folder, fileName, true, false);
            }
        }

        /// <summary>
        /// onlyDBFiles limits on-disk entries to those the database knows, noDBFiles skips the
        /// database subfolders and files, and hideDeleted drops database files no longer found on
        /// disk; except for virtual folders, the result is sorted by RealName.
        /// </summary>
        public static List<FileWrapper> GetFiles(string folder, bool onlyDBFiles, bool noDBFiles, bool hideDeleted)
        {
            // SortedList.Add throws on a duplicate key, so most sources check ContainsKey first;
            // the others rely on their surrounding try/catch to log and skip the duplicate.
            SortedList<String, FileWrapper> files = new SortedList<String, FileWrapper>();
            // A vanished folder can only be shown from the database; forcing onlyDBFiles also
            // keeps Directory.GetFiles further down, which is outside any try block, from running
            // on a missing path.
            if (!Directory.Exists(folder))
            {
                onlyDBFiles = true;
            }

            using (var data = new Data(false))
            {
                // Virtual folders are fixed names in FolderTreeView.virtualFolders; they return
                // early with query results and never touch the disk listing or the sorted list.
                bool virtualFolder = FolderTreeView.virtualFolders.Contains(folder);
                if (virtualFolder)
                {
                    List<FileWrapper> fileList = new List<FileWrapper>();
                    List<String> fileNameList = new List<String>();

                    // Each known name runs one 50-entry query; a virtual folder matching none of
                    // the four names leaves the list empty, so an empty result is returned.
                    if (folder == "Most recently modified")
                    {
                        fileNameList = GetRecentFiles(50);
                    }
                    if (folder == "Biggest files")
                    {
                        fileNameList = GetBiggestFiles(50);
                    }
                    if (folder == "Files with most versions")
                    {
                        fileNameList = GetFilesWithMostVersions(50);
                    }
                    if (folder == "Most inactive files")
                    {
                        fileNameList = GetMostInactiveFiles(50);
                    }

                    // Query results are full paths, so each is split into directory and name, and
                    // the wrapper is built with the same flag values as database files further
                    // down.
                    foreach (String fileName in fileNameList)
                    {
                        String name = Path.GetFileName(fileName);
                        String directory = Path.GetDirectoryName(fileName);
                        FileWrapper fileWrapper = new FileWrapper(directory, name, name, false, true, false);
                        AddFileEventsToFileWrapper(data, fileName, fileWrapper);
                        fileList.Add(fileWrapper);
                    }
                    // This list keeps the order the query returned, such as newest first, because
                    // it never passes through the SortedList.
                    return fileList;
                }

                // Get the included folders first
                if (!noDBFiles)
                {
                    // These folders come from the database even if they are absent from disk, so
                    // they are listed before the directory scan.
                    List<FolderInfo> includedSubFolders = data.GetIncludedSubFolders(folder);
                    foreach (FolderInfo subFolder in includedSubFolders)
                    {

                        try
                        {
                            // Stored names end with a separator, which is cut off so GetFileName
                            // yields the last segment, e.g. "C:\Docs\Work\" becomes "C:\Docs\Work"
                            // and then "Work"; an empty name makes Substring throw and is logged.
                            String name = Path.GetFileName(subFolder.name.Substring(0, subFolder.name.Length - 1)); //remove trailing /
                            FileWrapper fileWrapper = new FileWrapper(folder, name, name, true, subFolder.includeThisFolder, true);

                            // Because these are added first, an on-disk folder with the same name
                            // is skipped by the check in the directory scan and keeps this entry's
                            // flags and states.
                            if (!files.ContainsKey(fileWrapper.RealName()))
                            {
                                AddStatesToFolder(data, subFolder.name, fileWrapper);
                                files.Add(fileWrapper.RealName(), fileWrapper);
                            }
                        }
                        catch
                        {
                            Utils.Log("GetFiles()", "Error adding " + subFolder.name);
                        }
                    }
                }

                // The "My Computer" pseudo-folder lists drives instead of directories; the
                // trailing separator is stripped first so both spellings match.
                if (Utils.ExcludeTrailingSlash(folder) == Utils.MyComputerString)
                {
                    DriveInfo[] drives = DriveInfo.GetDrives();

                    for (int i = 0; i < drives.Length; i++)
                    {
                        try
                        {
                            // Only CD-ROM, fixed and removable drives are shown; network, RAM and
                            // other drive types are skipped.
                            if (drives[i].DriveType != DriveType.CDRom && drives[i].DriveType != DriveType.Fixed && drives[i].DriveType != DriveType.Removable)
                            {
                                continue;
                            }

                            String root = Utils.ExcludeTrailingSlash(drives[i].Name);
                            bool existInDB = data.HasSubfolderIncludedInDB(root);
                            String volumeLabel;

                            // VolumeLabel is read only when the drive is ready, as reading it on a
                            // not-ready drive such as an empty CD tray throws; e.g. "Data (D:)"
                            // or, without a label, "CDRom (E:)" using the DriveType name.
                            if (drives[i].IsReady && !string.IsNullOrEmpty(drives[i].VolumeLabel))
                            {
                                volumeLabel = drives[i].VolumeLabel + " (" + root + ")";
                            }
                            else
                            {
                                volumeLabel = drives[i].DriveType + " (" + root + ")";
                            }

                            FileWrapper driveWrapper = new FileWrapper(folder,
                                                                    drives[i].Name,
                                                                    volumeLabel,
                                                                    true,
                                                                    false,
                                                                    existInDB);
                            // No ContainsKey check here; a name clash throws and lands in the
                            // catch below, which logs and drops that drive.
                            files.Add(driveWrapper.RealName(), driveWrapper);
                        }
                        catch
                        {
                            Utils.Log("GetFiles()", "Error adding drive.");
                        }
                    }
                }
                else
                {
                    if (Directory.Exists(folder))
                    {
                        String[] dirs;
                        try
                        {
                            dirs = Directory.GetDirectories(folder);
                        }
                        catch(Exception)
                        {
                            // If the folder cannot be listed, only its on-disk folders are left
                            // out; included folders and database entries are still shown.
                            dirs = new String[0];
                        }
                        for (int i = 0; i < dirs.Length; i++)
                        {
                            try
                            {
                                DirectoryInfo dirInfo = new DirectoryInfo(dirs[i]);
                                // Each attribute filter drops the folder unless the matching user
                                // setting allows that kind of folder.
                                if ((!UserSettings.IncludeEncryptedFolders) && ((dirInfo.Attributes & FileAttributes.Encrypted)!=0)) //check for encryption
                                    continue;

                                if ((!UserSettings.IncludeHiddenFolders) && ((dirInfo.Attributes & FileAttributes.Hidden) != 0)) //check for hidden
                                    continue;

                                if ((!UserSettings.IncludeSystemFolders) && ((dirInfo.Attributes & FileAttributes.System) != 0)) //check for system
                                    continue;

                                if ((!UserSettings.IncludeTemporaryFolders) && ((dirInfo.Attributes & FileAttributes.Temporary) != 0)) //check for temporary
                                    continue;

                                // Folders already added from the included-subfolder list are
                                // skipped so their database state is kept.
                                if (!files.ContainsKey(Path.GetFileName(dirs[i])))
                                {
                                    bool existInDB = data.HasSubfolderIncludedInDB(dirs[i]);
                                    // With onlyDBFiles set, only folders that
                                    // HasSubfolderIncludedInDB reports are listed; otherwise every
                                    // remaining folder is, with existInDB passed on as a flag.
                                    if (!onlyDBFiles || existInDB)
                                    {
                                        FileWrapper fileWrapper = new FileWrapper(folder,
                                                                               Path.GetFileName(dirs[i]),
                                                                               Path.GetFileName(dirs[i]),
                                                                               true,
                                                                               false,
                                                                               existInDB);
                                        // Folder states come from the folder's own timestamps plus
                                        // the events of files below it.
                                        AddStatesToFolder(data, dirs[i], fileWrapper);
                                        files.Add(fileWrapper.RealName(), fileWrapper);
                                    }
                                }
                            }
                            catch(Exception e)
                            {
                                Utils.Log("GetFiles()", "Error adding folder: " + e.Message);
                            }
                        }
                    }

                    if (!noDBFiles)
                    {
                        // Get the files next
                        List<String> fileNames = data.GetFileNames(folder);
                        // The folder's needs-update mark is cleared as soon as its names are read,
                        // before any single entry can fail below.
                        data.SetFolderDoesNotNeedUpdate(folder);
                        foreach (String name in fileNames)
                        {
                            try
                            {
                                String shortName = Path.GetFileName(name);
                                // Only the display name loses a lowercase ".lnk", e.g.
                                // "Report.lnk" shows as "Report"; the real name keeps it, and
                                // "Report.LNK" is not trimmed.
                                if (shortName.EndsWith(".lnk"))
                                {
                                    shortName = shortName.Substring(0, shortName.Length - 4);
                                }
                                FileWrapper fileWrapper = new FileWrapper(folder,
                                                                       Path.GetFileName(name),
                                                                       shortName,
                                                                       false,
                                                                       true,
                                                                       false);
                                // History is loaded before the hideDeleted test, so events are
                                // read even for files that are then left out; an unknown event
                                // type name makes Enum.Parse throw and the file is logged and
                                // skipped.
                                AddFileEventsToFileWrapper(data, name, fileWrapper);
                                // With hideDeleted false, files removed from disk still appear
                                // with their stored history.
                                if (!hideDeleted || System.IO.File.Exists(name))
                                {
                                    files.Add(fileWrapper.RealName(), fileWrapper);
                                }
                            }
                            catch
                            {
                                Utils.Log("GetFiles()", "Error adding file: " + name);
                            }
                        }
                    }

                    if (!onlyDBFiles)
                    {
                        // Reached only when the folder existed at the start, because otherwise
                        // onlyDBFiles was forced to true.
                        String[] filesInDir = Directory.GetFiles(folder);
                        for (int i = 0; i < filesInDir.Length; i++)
                        {
                            try
                            {
                                FileInfo fileInfo = new FileInfo(filesInDir[i]);
                                if ((!UserSettings.IncludeEncryptedFolders) && ((fileInfo.Attributes & FileAttributes.Directory) != 0)) //check for directory
                                    continue;

                                if ((!UserSettings.IncludeEncryptedFolders) && ((fileInfo.Attributes & FileAttributes.Encrypted) != 0)) //check for encryption
                                    continue;

                                if ((!UserSettings.IncludeHiddenFolders) && ((fileInfo.Attributes & FileAttributes.Hidden) != 0)) //check for hidden
                                    continue;

                                if ((!UserSettings.IncludeSystemFolders) && ((fileInfo.Attributes & FileAttributes.System) != 0)) //check for system
                                    continue;

                                if ((!UserSettings.IncludeTemporaryFolders) && ((fileInfo.Attributes & FileAttributes.Temporary) != 0)) //check for temporary
                                    continue;


                                String shortName = Path.GetFileName(filesInDir[i]);
                                if (shortName.EndsWith(".lnk"))
                                {
                                    shortName = shortName.Substring(0, shortName.Length - 4);
                                }

                                FileWrapper fileWrapper = new FileWrapper(folder,
                                                                   Path.GetFileName(filesInDir[i]),
                                                                   shortName,
                                                                   false,
                                                                   false,
                                                                   false);
                                // A file already listed from the database keeps its recorded
                                // history; the disk scan only adds files the database does not
                                // have.
                                if (!files.ContainsKey(fileWrapper.RealName()))
                                {
                                    // Fake creation/update by using timestamps
                                    DateTime creationTime = System.IO.File.GetCreationTime(filesInDir[i]);
                                    DateTime lastWriteTime = System.IO.File.GetLastWriteTime(filesInDir[i]);

                                    if (fileWrapper.RealName().StartsWith("~"))
                                    {
                                        continue;//Temp files
                                    }

                                    // With more than 10 seconds between creation and last write,
                                    // two states are made; e.g. created 09:00:00 and written
                                    // 09:05:00 gives Created 09:00:00–09:05:00 (version 1, size
                                    // "Unknown") then Updated from 09:05:00 (version 2); written
                                    // 09:00:08 gives a single Updated state from 09:00:00.
                                    if (lastWriteTime > creationTime.AddSeconds(10))
                                    {
                                        fileWrapper.AddState(creationTime,
                                                           lastWriteTime,
                                                           EventType.Created,
                                                           null,
                                                           1, "Unknown", "");
                                        // new DateTime() (the default, minimum value) is passed as
                                        // the end time of the last, still-current state.
                                        fileWrapper.AddState(lastWriteTime,
                                                           new DateTime(),
                                                           EventType.Updated,
                                                           null,
                                                           2, Utils.GetFileSizeString(filesInDir[i]), "");
                                    }
                                    else
                                    {
                                        fileWrapper.AddState(creationTime,
                                                         new DateTime(),
                                                         EventType.Updated,
                                                         null,
                                                         1, Utils.GetFileSizeString(filesInDir[i]), "");
                                    }

                                    files.Add(fileWrapper.RealName(), fileWrapper);
                                }
                            }
                            catch
                            {
                                Utils.Log("GetFiles()", "Error adding file.");
                            }
                        }
                    }
                }
            }
            // Values come out in key order, so the list is sorted by RealName.
            return new List<FileWrapper>(files.Values);
        }

        /// <summary>
        /// Builds a folder's timeline from its creation and last-write times followed by one state
        /// for each event recorded for files beneath the path.
        /// </summary>
        private static void AddStatesToFolder(Data data, String path, FileWrapper file)
        {
            DateTime created = System.IO.File.GetCreationTime(path);
            DateTime modified = System.IO.File.GetLastWriteTime(path);
           
            List<FileEventInfo> fileEvents = data.GetSubFileEvents(path);
            // The opening state ends where the first recorded event starts; with no events it
            // keeps the default end value.
            DateTime computedEndTime = new DateTime();
            if (fileEvents.Count>0)
            { 
               computedEndTime = fileEvents[0].eventTime;
            }
            // The Created/Updated split from timestamps is used only when there are no recorded
            // events; otherwise the folder gets one Updated state from its creation time up to the
            // first event.
            if ((modified > created.AddSeconds(10)) && (fileEvents.Count == 0))
            {
                file.AddState(created, modified, EventType.Created, null, 1, "Unknown", "");
                file.AddState(modified,
                              computedEndTime,
                              EventType.Updated,
                              null,2, "0", "");
            } else {
                file.AddState(created, computedEndTime, EventType.Updated, null, 1, "0", "");
            }
            // Each event spans from its own time to the next event's time, and the last one keeps
            // the default end.
            for (int i = 0; i < fileEvents.Count; i++)
            {
                EventType eventType = (EventType)Enum.Parse(EventType.Created.GetType(), fileEvents[i].eventType);
                computedEndTime = new DateTime();
                if (i < fileEvents.Count-1)
                {
                    computedEndTime = fileEvents[i+1].eventTime;
                }

                // E.g. events at 10:00, 10:00 and 11:00 give states only for the second
                // (10:00–11:00) and third (open), since the first ends at its own start; the last
                // event always passes this test.
                if (computedEndTime != fileEvents[i].eventTime) // this is a file folder that has more than one event at the same time, so we only copy the first
                {
                    file.AddState(fileEvents[i].eventTime,
                              computedEndTime,
                              EventType.Updated, fileEvents[i], file.GetStates().Count, "0", fileEvents[i].comment);
                }
            }
        }

        /// <summary>
        /// Turns each stored event of one file into a state, in the order Data returns them, each
        /// ending at the next event's time.
        /// </summary>
        private static void AddFileEventsToFileWrapper(Data data, String fileName, FileWrapper file)
        {
            List<FileEventInfo> fileEvents = data.GetFileEvents(fileName);
            for (int i = 0; i < fileEvents.Count; i++)
            {
                // Event types are stored by name and parsed back; a name that is not an EventType
                // member throws to the caller.
                EventType eventType = (EventType) Enum.Parse(EventType.Created.GetType(), fileEvents[i].eventType);
                DateTime computedEndTime = new DateTime();
                if (i < fileEvents.Count-1)
                {
                    computedEndTime = fileEvents[i+1].eventTime;
                }
                file.AddState(fileEvents[i].eventTime, 
                              computedEndTime,
                              eventType, fileEvents[i], fileEvents[i].version+1, Utils.ConvertFileSizeToString(fileEvents[i].fileSize), fileEvents[i].comment);
            }
        }

        public static List<String> GetAllFileNames()
        {
            using (var data = new Data(false))
            {
                return data.GetAllFileNames();
            }
        }

        public static List<FileWrapper> SortFiles(List<FileWrapper> unsorted)
        {
            // Sorts in place with FileWrapperComparison and returns the same list object, so the
            // caller's list is changed too.
            unsorted.Sort(new FileWrapperComparison());
            return unsorted;
        }

        /// <summary>
        /// A state with an end date is a past version and is copied out of storage to a temporary
        /// file; an open state shows the live file at its real path.
        /// </summary>
        public static void ShowHistoryFile(FileWrapper file, FileState state)
        {
            string tmpFile;

            if (state.mHasEndDate)
            {
                // Past states built from disk timestamps carry no event info, so there is nothing
                // stored to copy and nothing opens.
                if (state.mFileEventInfo == null)
                {
                    return;
                }
                using (Data data = new Data(false))
                {
                    // The temporary name puts the version first, e.g. version 3 of "plan.docx"
                    // becomes "3 plan.docx".
                    tmpFile = data.CopyFileVersionToTmpPath(state.mFileEventInfo, state.mVersion.ToString() + " " + file.RealName());
                }
                if (System.IO.File.Exists(tmpFile))
                {
                    // The copy is marked read-only so edits cannot be saved into the temporary
                    // version.
                    System.IO.File.SetAttributes(tmpFile, FileAttributes.ReadOnly);
                }
            }
            else
            {
                tmpFile = file.FileNameAndPath();
            }

            // Nothing opens if the copy failed or the live file no longer exists.
            if (System.IO.File.Exists(tmpFile))
            {
                Utils.OpenFile(tmpFile);
            }
        }

        /// <summary>
        /// The disk move happens only when the old file exists, but the database entry is renamed
        /// in either case; File.Move throws if newName already exists, and then the database is
        /// left unchanged.
        /// </summary>
        public static void MoveFile(string oldName, string newName)
        {
            using (Data data = new Data(false))
            {
                if (System.IO.File.Exists(oldName))
                {
                    System.IO.File.Move(oldName, newName);
                    Utils.GiveUserAccess(newName);
                }
                data.MoveFile(oldName, newName, false);
            }
        }

        public static void SaveHistoryFile(FileWrapper file, FileState state, string newFileName)
        {
            string oldFullFile;
            using (Data data = new Data(false))
            {
                // Data copies the stored version into the target folder under the target name and
                // returns the path it wrote.
                oldFullFile = data.CopyFileVersionToPath(state.mFileEventInfo, Path.GetDirectoryName(newFileName), Path.GetFileName(newFileName));
            }

            // If the stored copy ended up at a different path, it is copied over the target,
            // overwriting any existing file.
            if (!String.IsNullOrEmpty(oldFullFile) && oldFullFile != newFileName)
            {
                System.IO.File.Copy(oldFullFile, newFileName, true);
                Utils.GiveUserAccess(newFileName);
            }
            if (System.IO.File.Exists(newFileName))
            {
                //set timestamp
                System.IO.File.SetLastWriteTime(newFileName, DateTime.Now);
            }
        }

        /// <summary>
        /// Copies each selected version of a non-folder item to a temporary file and puts those
        /// paths on the clipboard as a file drop list for pasting in the shell.
        /// </summary>
        public static void CopySelectedFileVersionsToClipBoard()
        {
            // With no selection the clipboard is left untouched.
            if (Utils.mainForm.selectedFileEvents == null || Utils.mainForm.selectedFileEvents.Count==0)
            {
                return;
            }
            StringCollection fileAry = new StringCollection();
            using (Data data = new Data(false))
            {
                foreach (FileState file in Utils.mainForm.selectedFileEvents)
                {
                    if (!file.mFileWrapper.IsFolder())
                    {
                        // Uses the same "version name" temporary naming as ShowHistoryFile.
                        fileAry.Add(data.CopyFileVersionToTmpPath(file.mFileEventInfo, file.mVersion.ToString() + " " + file.mFileWrapper.RealName()));
                    }

                }
            }
            Clipboard.SetFileDropList(fileAry);
        }

        /// <summary>
        /// Deletes the stored event of every selected past version; open states, which have no end
        /// date, are never deleted by this method.
        /// </summary>
        public static void DeleteSelectedFileVersions()
        {
            if (Utils.mainForm.selectedFileEvents == null || Utils.mainForm.selectedFileEvents.Count == 0)
            {
                return;
            }

            FileState previousVersionStateToSelect = null;

            foreach (FileState file in Utils.mainForm.selectedFileEvents)
            {
                if (file.mHasEndDate)
                {
                    List<FileState> states = file.mFileWrapper.GetStates();
                    bool found = false;
                    foreach (FileState state in states)
                    {
                        if (found)
                        {
                            previousVersionStateToSelect = state;
                        }
                        if (file == state)
                        {
                            found = true;
                        }


                    }
                    previousVersionStateToSelect = states[states.Count - 1];

                    // Each selected past state removes its own event from the database through
                    // DeleteFileVersion.
                    DeleteFileVersion(file);
                }

            }

            // The selection is changed only if at least one past version was processed.
            if (previousVersionStateToSelect != null)
            {
                Utils.mainForm.AddSelectedFileState(previousVersionStateToSelect);
            }      
        }

        /// <summary>
        /// Passes the name to Data.DeleteFilePermenently inside its own Data instance.
        /// </summary>
        public static void DeleteFilePermenently(String fileName)
        {
            using (Data data = new Data(false))
            {
                data.DeleteFilePermenently(fileName);
            }
        }

        /// <summary>
        /// The folder and file name go to Data unchanged; IncludeSpecificFile below takes the same
        /// pair.
        /// </summary>
        public static void ExcludeSpecificFile(string folder, string fileName)
        {
            using (Data data = new Data(false))
            {
                data.ExcludeSpecificFile(folder, fileName);
            }
        }

        public static void IncludeSpecificFile(string folder, string fileName)
        {
            using (Data data = new Data(false))
            {
                data.IncludeSpecificFile(folder, fileName);
            }
        }

        /// <summary>
        /// Restores the last non-deleted state to the file's own path, e.g. states Created,
        /// Updated, Deleted restore the Updated version; if every state is Deleted nothing happens.
        /// </summary>
        public static void Undelete(FileWrapper file)
        {
            List<FileState> states = file.GetStates();
            FileState fileState = null;
            foreach (FileState state in states)
            {
                if (state.mEventType != EventType.Deleted)
                {
                    fileState = state;
                }
            }
            if (fileState != null)
            {
                SaveHistoryFile(file, fileState, file.FileNameAndPath());
                using (Data data = new Data(false))
                {
                    // After the restore the database entry for the path is refreshed so it is
                    // tracked again.
                    data.UpdateFile(file.FileNameAndPath(), true);
                }
            }
        }

        internal static void ChangeFileStateComment(FileState fileState, string comment)
        {
            using (Data data = new Data(false))
            {
                // Folder states are skipped, so their comments are never changed here.
                if (!fileState.mFileWrapper.IsFolder())
                {
                    data.ChangeFileStateComment(fileState.mFileEventInfo, comment);
                }
            }

        }
        /// <summary>
        /// Removes the stored event only; the wrapper's in-memory state list is not changed, so
        /// views must reload to reflect it.
        /// </summary>
        internal static void DeleteFileVersion(FileState fileState)
        {
            using (Data data = new Data(false))
            {
                data.DeleteFileEvent(fileState.mFileEventInfo);
            }

        }

        /// <summary>
        /// Opens its own Data, so when GetFiles calls it for a virtual folder two Data instances
        /// are open at once.
        /// </summary>
        internal static List<string> GetRecentFiles(int count)
        {
            using (Data data = new Data(false))
            {
                return data.GetRecentFiles(count);
            }
        }
        internal static List<string> GetMostInactiveFiles(int count)
        {
            using (Data data = new Data(false))
            {
                return data.GetMostInactiveFiles(count);
            }
        }
        internal static List<string> GetBiggestFiles(int count)
        {
            using (Data data = new Data(false))
            {
                return data.GetBiggestFiles(count);
            }
        }
        internal static List<string> GetFilesWithMostVersions(int count)
        {
            using (Data data = new Data(false))
            {
                return data.GetFilesWithMostVersions(count);
            }
        }
        /// <summary>
        /// Returns whatever Data.GetUnnotifiedRecentFiles returns, opening a Data instance just for
        /// this call.
        /// </summary>
        internal static List<string> GetUnnotifiedRecentFiles()
        {
            using (Data data = new Data(false))
            {
                return data.GetUnnotifiedRecentFiles();
            }
        }
        internal static List<string> GetUnnotifiedBigFiles()
        {
            using (Data data = new Data(false))
            {
                return data.GetUnnotifiedBigFiles();
            }
        }

        /// <summary>
        /// The size limit is passed to Data unchanged, and each result is an event record rather
        /// than a path.
        /// </summary>
        internal static List<FileEventInfo> GetFilesBiggerThan(long maxSize)
        {
            using (Data data = new Data(false))
            {
                return data.GetFilesBiggerThan(maxSize);
            }
        }
        /// <summary>
        /// The version limit is passed to Data unchanged.
        /// </summary>
        internal static List<FileEventInfo> GetFilesOutVersioned(int maxVersions)
        {
            using (Data data = new Data(false))
            {
                return data.GetFilesOutVersioned(maxVersions);
            }
        }
        /// <summary>
        /// The date limit is passed to Data unchanged.
        /// </summary>
        internal static List<FileEventInfo> GetFilesOutDated(DateTime minDate)
        {
            using (Data data = new Data(false))
            {
                return data.GetFilesOutDated(minDate);
            }
        }
        public static FileEventInfo GetLastFileEvent(String fileName)
        {
            using (Data data = new Data(false))
            {
                return data.GetLastFileEvent(fileName);
            }
        }
        internal static void DeleteLastFileEvent(String fileName)
        {
            using (Data data = new Data(false))
            {
                // GetLastFileEvent opens a second Data instance while this one is still open.
                data.DeleteFileEvent(GetLastFileEvent(fileName));
            }

        }
        internal static void CommentLastFileEvent(string fileName, string comment)
        {
            using (Data data = new Data(false))
            {
                // The comment goes on the most recent event, found through a second Data instance.
                data.ChangeFileStateComment(GetLastFileEvent(fileName), comment);
            }
        }



        /// <summary>
        /// The count comes from Data.CountFileVersions and is returned as a long.
        /// </summary>
        internal static long CountFileVersions()
        {
            using (Data data = new Data(false))
            {
                return data.CountFileVersions();
            }
        }

        /// <summary>
        /// Rewinds a database-tracked file to how it stood at dateTime by walking its states in
        /// order.
        /// </summary>
        internal static void Rewind(FileWrapper file, DateTime dateTime)
        {
            if (!file.IsInDB())
            { 
                return;
            }
            List<FileState> states = file.GetStates();
            for (int i = 0; i < states.Count; i++)
            {
                // A state starting after dateTime means the file did not exist yet, e.g. rewinding
                // to a time before the first state deletes the live file; File.Delete does not
                // throw if the file is already gone.
                if (states[i].mStartDate > dateTime)
                {
                    System.IO.File.Delete(file.FileNameAndPath());
                } 
                else if (!(states[i].EndDate() < dateTime))
                {
                    // The first state whose end is not before dateTime is the one in effect at
                    // that time, e.g. states Jan 1–Feb 1 and Feb 1 onward with a target of Jan 15
                    // restore the first; the loop stops after restoring it.
                    SaveHistoryFile(file, states[i], file.FileNameAndPath());
                    break;
                }
            }
        }
    }

}
