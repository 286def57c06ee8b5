/*
 * Holds one tracked file's id, folder id, folder path, name and deleted flag. FileNameAndPath
 * joins folder and name with no separator added, so folder must already end with one.
 */
using Microsoft.Win32.SafeHandles;


namespace HistoryExplorer.DataHandler
{
    class FileInfoInternal
    {
        public string name;
        public long id;
        public long folderId;
        public string folder;
        public bool deleted;
        public FileInfoInternal(long id_, long folderId_, string folder_, string name_, bool deleted_)
        {
            id = id_;
            folderId = folderId_;
            folder = folder_;
            name = name_;
            deleted = deleted_;
        }
        public string FileNameAndPath()
        {
            return folder + name;
        }
        public override string ToString()
        {
            return name;
        }
    }
}
