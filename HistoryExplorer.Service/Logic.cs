/*
 * Applies queued file and folder changes to the stored history. Each handler receives its queued
 * item as an object, casts it to QuedFile, opens a Data handler and does its work while holding
 * one static lock, so only one handler touches the data at a time. When any step throws, including
 * when the data handler reports that service work is prevented, the item is put back on the queue
 * with its tryCount raised by one. The checks that return early do not re-queue.
 */
using System;
using HistoryExplorer.DataHandler;
using System.Collections.Generic;
using System.IO;

namespace HistoryExplorer.Service
{
    public class Logic
    {
        /// <summary>
        /// Static, so the lock is shared by every caller of these static methods, not held per
        /// instance.
        /// </summary>
        private static object lockObject = new object();
        public Logic()
        {
        }

        /// <summary>
        /// Refreshes the folder that holds the queued file. A failure re-queues the path as a
        /// Deleted change with the false flag.
        /// </summary>
        public static void CheckThisFilesFolder(object quedFile)
        {
            QuedFile file = (QuedFile)quedFile;
            try
            {
                string folder = Path.GetDirectoryName(file.fileName);

                if (file.fileName == folder)          //The added path is a root folder
                    return;

                lock (lockObject)
                {
                    using (Data datahandler = new Data(true))
                    {
                        // Throwing here rather than returning sends the item through the catch, so
                        // a busy service leads to a retry instead of a lost update.
                        if (datahandler.ServiceWorkPrevented())
                            throw new Exception("Service is busy.");
                        datahandler.UpdateFolder(folder, true, true);
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.AddQuedFile(file.fileName, "", System.IO.WatcherChangeTypes.Deleted, false, file.tryCount + 1);
            }
        }

        public static bool ShouldWeIncludeThisFile(string folder, string fileName, ref List<string> endings, ref List<string> excludedFiles, ref List<string> includedFiles)
        {
            try
            {
                using (Data datahandler = new Data(true))
                  return datahandler.ShouldWeIncludeThisFile(folder, fileName, ref endings, ref excludedFiles, ref includedFiles);
            }
            catch
            {
                // Any failure in the lookup, including the data handler failing to open, errs
                // toward including the file.
                return true;
            }
        }

        public static void FileRenamed(object quedFile)
        {
            QuedFile file = (QuedFile)quedFile;
            try
            {
                // A missing target ends the work without re-queueing, so this item is dropped.
                if (File.Exists(file.newFileName) == false)
                    return;   //Error, double renamed events? In that case const firstFile = oldName, secondFile = Preexisting file

                lock (lockObject)
                {                	
                    using (Data datahandler = new Data(true))
                    {
                        if (datahandler.ServiceWorkPrevented())
                            throw new Exception("Service is busy.");
                        datahandler.MoveFile(file.fileName, file.newFileName, true);
                        // Runs after MoveFile and names the folder the file now sits in, which is
                        // the new path's parent.
                        datahandler.FolderUpdatedByService(Path.GetDirectoryName(file.newFileName));
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.AddQuedFile(file.fileName, file.newFileName, System.IO.WatcherChangeTypes.Renamed, false, file.tryCount + 1);
            }
        }

        public static void FolderRenamed(object quedFile)
        {
            QuedFile file = (QuedFile)quedFile;
            try
            {
                if (Directory.Exists(file.newFileName) == false)
                    return;   //Error, double renamed events? In that case const firstFile = oldName, secondFile = Preexisting file

                lock (lockObject)
                {
                    using (Data datahandler = new Data(true))
                    {
                        if (datahandler.ServiceWorkPrevented())
                            throw new Exception("Service is busy.");
                        datahandler.MoveFolder(file.fileName, file.newFileName, true);
                    }
                }
            }
            catch (Exception exc)
            {
                // Unlike the retry in FileRenamed, this one passes true as the fourth argument.
                Utils.AddQuedFile(file.fileName, file.newFileName, WatcherChangeTypes.Renamed, true, file.tryCount + 1);
            }
        }


        public static void CheckThisFolder(object quedFile)
        {
            QuedFile file = (QuedFile)quedFile;
            try
            {
                // A deleted folder is recorded through its parent, whose subfolders are refreshed.
                if (Directory.Exists(Utils.GetParentFolder(file.fileName)) == false)
                {
                    return;
                }
                lock (lockObject)
                {
                    using (Data datahandler = new Data(true))
                    {
                        if (datahandler.ServiceWorkPrevented())
                            throw new Exception("Service is busy.");
                        // The parent's subfolder update runs inside a transaction opened with 1.
                        // If the update throws, EndTransaction is skipped and the item goes to the
                        // catch.
                        datahandler.BeginTransaction(1);
                        datahandler.UpdateSubFolders(Utils.GetParentFolder(file.fileName), true, true);
                        datahandler.EndTransaction();
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.AddQuedFile(file.fileName, "", WatcherChangeTypes.Changed, true, file.tryCount + 1);
            }
        }


    }
}
