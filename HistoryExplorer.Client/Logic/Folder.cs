/*
 * Folder-level operations for the client UI. GetHistoryFolder rebuilds a folder as it stood at a
 * given moment by copying matching stored versions into a new directory under the user's temp
 * path. Rewind walks a folder tree and rewinds each file through the application's File helper,
 * which is not System.IO.File because System.IO.File has no GetRecentFiles. Adding, excluding and
 * permanently deleting go through dialogs or the data layer, then ask the service to reload
 * folders and afterwards refresh the main form's tree.
 */
using System;
using System.Collections.Generic;
using HistoryExplorer.Client.Forms;
using System.IO;
using System.Windows.Forms;
using HistoryExplorer.DataHandler;
using HistoryExplorer.Client.Model;

namespace HistoryExplorer.Client.Logic
{
    public class Folder
    {
        /// <summary>
        /// The snapshot folder is named after the last folder name of path plus " (From
        /// &lt;time&gt;)". Colons in the time text become dots because Windows folder names cannot
        /// contain colons. Example: a path ending in Reports gives a temp subfolder such as
        /// "Reports (From … 10.15.30)". CreateDirectory does not fail if the folder already exists,
        /// so a repeated call reuses it.
        /// </summary>
        public static string GetHistoryFolder(string path, DateTime time, List<FileWrapper> files)
        {
            string strHistoryPath = Utils.IncludeTrailingSlash(System.IO.Path.GetTempPath());

            strHistoryPath += Utils.IncludeTrailingSlash(Utils.GetLastFolderNameFromPath(path) + " " + "(From " + time.ToString().Replace(':', '.') + ")");
            Directory.CreateDirectory(strHistoryPath);
            Utils.GiveUserAccess(strHistoryPath);

            foreach (FileWrapper wrapper in files)
            {
                foreach (FileState state in wrapper.GetStates())
                {
                    // Both time bounds are strict, so a state that starts exactly at time is not
                    // chosen. Deleted states and states without event info have nothing to copy.
                    if ((state.mStartDate < time) && (state.EndDate() > time) // Find the state containing this point in time
                        && (state.mEventType != EventType.Deleted) && (state.mFileEventInfo != null))
                    {
                        // A failing copy shows a message and the loop continues, so the returned
                        // folder can lack some files.
                        try
                        {
                            using (Data data = new Data(false))
                            {
                                data.CopyFileVersionToPath(state.mFileEventInfo, strHistoryPath, wrapper.RealName());
                            }
                        }
                        catch
                        {
                            MessageBox.Show("Please try again.");
                        } // if the file is delete or currently being used
                    } // if
                } // foreach
            }//for

            return strHistoryPath;
        }

        public static string[] GetAllFolders(bool onlyTopLevel)
        {
            using (Data data = new Data(false))
            {
                return data.GetAllFolderNames(onlyTopLevel).ToArray();
            }
        }

        public static void UpdateFolder(string folder)
        {
            using (Data data = new Data(false))
            {
                try
                {
                    data.UpdateFolder(folder, true, false);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Information");
                }
            }
        }

        public static void MoveFolder(string oldName, string newName)
        {
            // The folder is moved on disk only when the source exists and the target does not; the
            // database move below runs either way.
            if (Directory.Exists(oldName) && !Directory.Exists(newName))
            {
                Directory.Move(oldName, newName);
                Utils.GiveUserAccess(newName);
            }

            using (Data data = new Data(false))
            {
                data.MoveFolder(oldName, newName, false);
            }
        }

        public static void AddFolder(string folder, bool includeSubFolders, bool initialSetup)
        {
            //Check that we have a real foler
            try
            {
                // Listing subdirectories serves as a probe: a missing or unreadable folder throws
                // here, its message is shown, and nothing is added.
                Directory.GetDirectories(folder);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Information");
                return;
            }

            // Without subfolders, the wait dialog owned by the main form is used. With subfolders,
            // DlgAddFolder is shown with no owner and also receives initialSetup.
            if (!includeSubFolders)
            {
                //Here we will have to wait as we do not have include subfolder 
                DlgPleaseWait dlg = new DlgPleaseWait();
                dlg.SetModeAddingFolder(folder, includeSubFolders);
                dlg.ShowDialog(Utils.mainForm);
            }
            else
            {
                DlgAddFolder dlg = new DlgAddFolder(folder, includeSubFolders, initialSetup);
                dlg.ShowDialog();
            }

            //Now, we must make sure that the service reloads the folders
            Utils.service.ReloadFoldersIfNeeded();

            Utils.mainForm.RefreshFolderTree();
        }

        public static void ExcludeFolder(string folder, bool includeSubFolders)
        {
            DlgPleaseWait dlg = new DlgPleaseWait();
            dlg.SetModeExcludingFolder(folder, includeSubFolders);
            dlg.ShowDialog(Utils.mainForm);

            //Now, we must make sure that the service reloads the folders
            Utils.service.ReloadFoldersIfNeeded();
            Utils.mainForm.RefreshFolderTree();
        }

        public static void DeleteFolderPermenently(string folder, bool includeSubFolders)
        {
            using (Data data = new Data(false))
            {
                data.DeleteFolderPermenently(folder, includeSubFolders);
            }

            //Now, we must make sure that the service reloads the folders
            Utils.service.ReloadFoldersIfNeeded();
            Utils.mainForm.RefreshFolderTree();
        }

        public static bool Exists(string folder)
        {
            using (Data data = new Data(false))
            {
                return data.IsFolderIncludedInDB(folder);
            }//using
        }

        public static void SetIncludedFoldersChanged(bool changed)
        {
            using (Data data = new Data(false))
            {
                data.SetIncludedFoldersChanged(changed);
            }//using
        }

        public static bool DoesFolderNeedUpdate(string folder)
        {
            using (Data data = new Data(false))
            {
                return data.DoesFolderNeedUpdate(folder);
            }
        }

        public static void Undelete(string folder)
        {
            using (Data data = new Data(false))
            {
                data.UndeleteFolder(folder);
            }
        }

        internal static string GetRecentFolder()
        {
            // The result is the directory of the first entry from GetRecentFiles(15); with no
            // entries it is String.Empty.
            List<String> recentFiles = File.GetRecentFiles(15);
            if(recentFiles.Count > 0)
                return Path.GetDirectoryName(recentFiles[0]);
            else
                return String.Empty;
        }

        /// <summary>
        /// The walk is depth-first: subfolders recurse with the same dateTime and files are rewound
        /// one at a time. An exception from any file stops the rest of the walk.
        /// </summary>
        internal static void Rewind(string folderPath, DateTime dateTime)
        {
            List<FileWrapper> files = File.GetFiles(folderPath, false, false, false);
            foreach (FileWrapper file in files)
            {
                if(file.IsFolder())
                    Rewind(file.FileNameAndPath(), dateTime);
                else
                    File.Rewind(file, dateTime);
            }
        }
    }//class
}
