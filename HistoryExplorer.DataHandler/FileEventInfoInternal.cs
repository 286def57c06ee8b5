/*
 * Extends the file event record with fileInDB, the name under which the file's content is stored,
 * and derives inDB from it: a null or empty name means there is no stored copy.
 */
using System;

namespace HistoryExplorer.DataHandler
{
    class FileEventInfoInternal : FileEventInfo
    {
        public string fileInDB;
        public FileEventInfoInternal(int id_,
            string eventType_,
            DateTime eventTime_,
            int fileID_,
            int version_,
            string fileInDB_,
            long fileSize_,
            string oldFileName_,
            string _comment)
        {
            id = id_;
            eventType = eventType_;
            eventTime = eventTime_;
            fileID = fileID_;
            version = version_;
            fileInDB = fileInDB_;
            fileSize = fileSize_;
            oldFileName = oldFileName_;
            comment = _comment;
            // inDB is fixed here at construction; assigning fileInDB later does not update it.
            if (string.IsNullOrEmpty(fileInDB))
            {
                inDB = false;
            }
            else
            {
                inDB = true;
            }
        }
    }
}
