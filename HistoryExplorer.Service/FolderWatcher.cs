using System;
using HistoryExplorer.DataHandler;
using System.Collections.Generic;
using System.IO;

namespace HistoryExplorer.Service
{
    /// <summary>
    /// Watches the parent of one chosen folder so that renaming or deleting the chosen folder
    /// itself still raises events; events outside that folder are filtered out by prefix.
    /// </summary>
    public class FolderWatcher
    {
        FileSystemWatcher watch;
        private List<string> allFolderNames;
        private string originalfolder = "";
        
        public FolderWatcher(string path_, List<string> allFolderNames, bool includeSubfolders)
        {
            //Remove trailing backslash in foldernames:
            string folder = Utils.ExcludeTrailingSlash(path_);
            this.allFolderNames = allFolderNames;
            // Example: for C:\Inetpub the parent is C:\, which becomes the watcher path, while
            // originalfolder stays C:\Inetpub.
            string parentFolder = Path.GetDirectoryName(folder);                                //C:\\          
            originalfolder = Utils.ExcludeTrailingSlash(path_);                      //C:\\Inetpub
            Utils.Log("Adding Folder Watch:", parentFolder, true);
            watch = new FileSystemWatcher();

            watch.Path = parentFolder;                                                        //Every new folder...
            watch.EnableRaisingEvents = true;
            watch.IncludeSubdirectories = includeSubfolders;
            // Only directory names, last write and creation time are watched; file-name changes
            // alone raise no event here.
            watch.NotifyFilter = NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.CreationTime;

            watch.Renamed += new RenamedEventHandler(watch_Renamed);
            watch.Changed += new FileSystemEventHandler(watch_Changed);
            watch.Deleted += new FileSystemEventHandler(watch_Deleted);
            watch.Created += new FileSystemEventHandler(watch_Created);
        }

        // The watched folder itself or a path inside it; a sibling such as C:\Inetpub2 is not.
        bool Watches(string path)
        {
            return Utils.IncludeTrailingSlash(path).StartsWith(Utils.IncludeTrailingSlash(originalfolder));
        }

        public void Stop()
        {
            // Disposing closes the watch: on Linux each watcher holds one of the few inotify instances.
            watch.EnableRaisingEvents = false;
            watch.Dispose();
            watch = null;
        }

        void watch_Renamed(object sender, RenamedEventArgs e)
        {
            try
            {
                // Log files are skipped so the service's own logging doesn't trigger endless
                // change events.
                if (Utils.IsLogFile(e.FullPath))
                    return;

                // A rename of the watched folder itself counts through its old name.
                if(Watches(e.FullPath) == false && Watches(e.OldFullPath) == false)
                {
                    Utils.Log("folder watch_Renamed (Don't watch):", e.FullPath + " watching:" + originalfolder, true);
                    return; //This foldername should not be watched ever
                }
                if(Directory.Exists(e.FullPath) == false)
                {
                    Utils.Log("folder watch_Renamed skipped (not a folder):", e.FullPath + " watching:" + originalfolder, true);
                    return; //This foldername should not be watched ever
                }
                Utils.Log("folder watch_Renamed skipped:", e.FullPath + " watching:" + watch.Path, true);

                // Events aren't handled on the watcher thread; they go into the retry queue with
                // tryCount 0 and are processed later.
                Utils.AddQuedFile(e.OldFullPath, e.FullPath, System.IO.WatcherChangeTypes.Renamed, true, 0);   //Move the memory History to ..

            }
            catch (Exception exc)
            {
                Utils.Log("watch_Renamed(Folder)", exc.Message, false);
            }
        }

        void watch_Created(object sender, System.IO.FileSystemEventArgs e)
        {
            try
            {
                if (Utils.IsLogFile(e.FullPath))
                    return;

                if(Watches(e.FullPath) == false)
                {
                    Utils.Log("folder watch_Created (Don't watch):", e.FullPath + " watching:" + originalfolder, true);
                    return; //This foldername should not be watched ever
                }
                if(Directory.Exists(e.FullPath) == false)
                {
                    Utils.Log("folder watch_Created skipped (not a folder):", e.FullPath + " watching:" + originalfolder, true);
                    return; //This foldername should not be watched ever
                }
                Utils.Log("folder watch_Created", e.FullPath + " watching:" + watch.Path, true);  

                //Only force a folder addition. We are then 100% sure that all prev old names are included. In the renaming case we move it only
                //which means that prev files are not included
                Utils.AddQuedFile(e.FullPath, "", System.IO.WatcherChangeTypes.Created, true, 0);

            }
            catch (Exception exc)
            {
                Utils.Log("watch_Created(Folder)", exc.Message, false);
            }
        }

        void watch_Changed(object sender, FileSystemEventArgs e)
        {
            try
            {
                // Each step has its own try so a failure in one check is logged with a distinct
                // tag and stops processing for that event only.
                try
                {
                    if (Utils.IsLogFile(e.FullPath))
                        return;
                }
                catch (Exception exc)
                {
                    Utils.Log("watch_Changed(Folder)1", exc.Message, false);
                    return;
                }

                try
                {
                    if(Watches(e.FullPath) == false)
                    {
                        Utils.Log("folder watch_Changed (Don't watch):", e.FullPath + " watching:" + originalfolder, true);
                        return; //This foldername should not be watched ever
                    }
                }
                catch (Exception exc)
                {
                    Utils.Log("watch_Changed(Folder)2", exc.Message, false);
                    return;
                }

                try
                {
                    if(Directory.Exists(e.FullPath) == false)
                    {
                        Utils.Log("folder watch_Changed skipped (not a folder):", e.FullPath + " watching:" + originalfolder, true);
                        return; //This foldername should not be watched ever
                    }
                }
                catch (Exception exc)
                {
                    Utils.Log("watch_Changed(Folder)3", exc.Message, false);
                    return;
                }
                Utils.Log("folder watch_Changed", e.FullPath + " watching:" + watch.Path, true);

                try
                {
                    Utils.AddQuedFile(e.FullPath, "", System.IO.WatcherChangeTypes.Changed, true, 0);
                }
                catch (Exception exc)
                {
                    Utils.Log("watch_Changed(Folder)4", exc.Message, false);
                    return;
                }
            }
            catch (Exception exc)
            {
                Utils.Log("watch_Changed(Folder)", exc.Message, false);
            }
        }

        void watch_Deleted(object sender, System.IO.FileSystemEventArgs e)
        {
            try
            {
                if (Utils.IsLogFile(e.FullPath))
                    return;


                if(Watches(e.FullPath) == false)
                {
                    Utils.Log("folder watch_Deleted (Don't watch):", e.FullPath + " watching:" + originalfolder, true);
                    return; //This foldername should not be watched ever
                }
                
                // Only folders already known in allFolderNames are treated as deleted; names are
                // compared with a trailing slash, so the list must store them that way.
                if(allFolderNames.Contains(Utils.IncludeTrailingSlash(e.FullPath)) == false)
                {
                    //Can the folder have been "deleted" by the renaming?
                    Utils.Log("folder watch_Deleted skipped:", e.FullPath + " watching:" + originalfolder, true);
                    // A folder renamed away also shows up as a delete of the old name; skipping
                    // unknown names avoids erasing history that the rename handler moves.
                    return; //The folder was "deleted" by the renmaing ( because the events here are fired in the end of the renaming)
                }
                Utils.Log("folder watch_Deleted", e.FullPath + " watching:" + watch.Path, true);
                Utils.AddQuedFile(e.FullPath, "", System.IO.WatcherChangeTypes.Deleted, true, 0);
            }
            catch (Exception exc)
            {
                Utils.Log("watch_Deleted(Folder)", exc.Message, false);
            }
        }


    }
}
