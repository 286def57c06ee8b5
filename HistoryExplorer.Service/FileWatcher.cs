/*
 * Wraps one FileSystemWatcher over a folder and turns its created, changed, deleted and renamed
 * events into jobs on the shared queue through Utils.AddQuedFile, which the service's dequeue
 * timer drains later. Each handler runs on the watcher's event thread. It skips the service's own
 * log file and paths outside the watched root, logs, then queues the path with isFolder false and
 * tryCount 0. Stop must be the last call, since it disposes the watcher and clears the field the
 * handlers read.
 */
using System;
using System.IO;

namespace HistoryExplorer.Service
{
    public class FileWatcher {
        FileSystemWatcher watch;
        string filter;
        bool includeSubFolders;

        /// <summary>
        /// The trailing separator is stripped so that watch.Path matches the prefix test in each
        /// handler; an exception from a bad or missing path escapes to the caller, which in
        /// CreateWatchers logs it and moves on to the next folder.
        /// </summary>
        public FileWatcher(string path_, string filter_, bool includeSubFolders_) {
            Utils.Log("Adding File Watch:",path_,true);
            filter = filter_;
            includeSubFolders = includeSubFolders_;

            watch = new System.IO.FileSystemWatcher();
            watch.Path = Utils.ExcludeTrailingSlash(path_);
            watch.Filter = filter;
            watch.IncludeSubdirectories = includeSubFolders;
            watch.EnableRaisingEvents = true;
            // Only name, last-write and creation-time changes raise events, so attribute or
            // security changes queue nothing.
            watch.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime;

            watch.Deleted += new FileSystemEventHandler(watch_Deleted);
            watch.Renamed += new RenamedEventHandler(watch_Renamed);
            watch.Created += new FileSystemEventHandler(watch_Created);
            watch.Changed += new FileSystemEventHandler(watch_Changed);
        }

        public void Stop() {
            watch.EnableRaisingEvents = false;
            watch.Dispose();
            watch = null;
        }

        void watch_Created(object sender, FileSystemEventArgs e) {
            try {
                // The log file sits in the data folder; if that folder is watched, each log write
                // would raise an event whose own log line raises another, so the log file is
                // dropped before anything is logged.
                if (Utils.IsLogFile(e.FullPath)) {
                    return;
                }
                if (!e.FullPath.StartsWith(watch.Path)) { 
                    Utils.Log("watch_Created (Don't watch):", e.FullPath + " watching:" + watch.Path, true);
                    return;
                }
                // Directories raise events too; only paths that exist as files are queued here,
                // and a file that is gone again before this check is skipped.
                if (!File.Exists(e.FullPath)) {
                    Utils.Log("watch_Created skipped (not a file):", e.FullPath + " watching:" + watch.Path, true);
                    return;
                }
                Utils.Log("watch_Created", e.FullPath,true);
                Utils.AddQuedFile(e.FullPath, "", System.IO.WatcherChangeTypes.Created, false, 0);
            }
            catch (Exception ex) {
                Utils.Log("watch_Created(File)", ex.Message);
            }
        }

        void watch_Changed(object sender, FileSystemEventArgs e) {
            try {
                if (Utils.IsLogFile(e.FullPath)) {
                    return;
                }
                if (!e.FullPath.StartsWith(watch.Path)) { Utils.Log("watch_Changed (Don't watch):", e.FullPath + " watching:" + watch.Path, true);
                    return;
                }
                if (!File.Exists(e.FullPath)) {
                    Utils.Log("watch_Changed skipped (not a file):", e.FullPath + " watching:" + watch.Path, true);
                    return;
                }
                Utils.Log("watch_Changed", e.FullPath + " watching:" + watch.Path, true);
                Utils.AddQuedFile(e.FullPath, "", System.IO.WatcherChangeTypes.Changed, false, 0);
            }
            catch (Exception ex) {
                Utils.Log("watch_Changed(File)", ex.Message);
            }
        }

        /// <summary>
        /// There is no existence check here, since a deleted path no longer exists; a deleted
        /// directory that passes the tests above is therefore queued like a file.
        /// </summary>
        void watch_Deleted(object sender, FileSystemEventArgs e) {
            try {
                if (Utils.IsLogFile(e.FullPath)) {
                    return;
                }
                if (!e.FullPath.StartsWith(watch.Path)) { Utils.Log("watch_Deleted (Don't watch):", e.FullPath + " watching:" + watch.Path, true);
                    return;
                }
                Utils.Log("watch_Deleted", e.FullPath + " watching:" + watch.Path, true);
                Utils.AddQuedFile(e.FullPath, "", System.IO.WatcherChangeTypes.Deleted, false, 0);
            }
            catch (Exception ex) {
                Utils.Log("watch_Deleted(File)", ex.Message);
            }
        }

        void watch_Renamed(object sender, RenamedEventArgs e) {
            try {
                if (Utils.IsLogFile(e.FullPath)) {
                    return;
                }
                if (!e.FullPath.StartsWith(watch.Path)) {
                    Utils.Log("watch_Renamed (Don't watch):", e.FullPath + " watching:" + watch.Path, true);
                    return;
                }
                if (!File.Exists(e.FullPath)) {
                    Utils.Log("watch_Renamed skipped (not a file):", e.FullPath + " watching:" + watch.Path, true);
                    return;
                }
                Utils.Log("watch_Renamed", e.FullPath + " watching:" + watch.Path, true);
                // The job is keyed on the old path and carries the new path as newFileName, which
                // the dequeue tick compares to spot a rename to .doc; the existence test above was
                // made on the new path.
                Utils.AddQuedFile(e.OldFullPath, e.FullPath, System.IO.WatcherChangeTypes.Renamed, false, 0);
            }
            catch (Exception ex) {
                Utils.Log("watch_Renamed(File)", ex.Message);
            }
        }
    }
}
