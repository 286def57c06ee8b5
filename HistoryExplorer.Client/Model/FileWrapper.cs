/*
 * Holds one file or folder entry: its real and display names, its parent path, its folder and
 * database flags, and a list of FileState entries. AddState builds each state with this wrapper as
 * its owner. ChangeName overwrites both names but leaves the path alone. FileNameAndPath joins the
 * path and the real name, except at the Utils.MyComputerString root, where it returns the name
 * alone.
 */
using System;
using System.Collections.Generic;
using HistoryExplorer.Client.Logic;

namespace HistoryExplorer.Client.Model
{
    public class FileWrapper
    {

        //--------------------------- VARIABLES -----------------------------------

        string mRealName, mDisplayName, mPath;
        bool mHasSubFolderInDB;

        /// <summary>
        /// States stay in the order AddState appended them. GetStates hands out this same list, so
        /// a caller's edits change the wrapper's states.
        /// </summary>
        List<FileState> mStates;
        bool mIsFolder, mIsInDB;

        //-------------------------- CONSTRUCTORS ---------------------------------

        public FileWrapper(string path, string realName, string displayName, bool isFolder, bool isInDB, bool hasSubFolderInDB)
        {
            mRealName = realName;
            mDisplayName = displayName;
            mPath = path;
            mIsFolder = isFolder;
            mStates = new List<FileState>();
            mIsInDB = isInDB;
            mHasSubFolderInDB = hasSubFolderInDB;
        }

        //-------------------------- PUBLIC FUNCTIONS -----------------------------

        public void AddState(DateTime startDate, DateTime endDate, EventType eventType, DataHandler.FileEventInfo fileEventInfo, int version, string fileSize, string comment)
        {
            // Passing this gives every new FileState a reference back to the wrapper it belongs
            // to.
            mStates.Add(new FileState(startDate, endDate, eventType, this, fileEventInfo, version, fileSize, comment));
        }

        /// <summary>
        /// Both names receive newName, so any earlier difference between the real and display names
        /// is lost.
        /// </summary>
        public void ChangeName(string newName)
        {
            mRealName = newName;
            mDisplayName = newName;
        }

        //------------------------- ACCESS FUNCTIONS ------------------------------

        public string RealName()
        {
            return mRealName;
        }

        public string DisplayName()
        {
            return mDisplayName;
        }

        public string Path()
        {
            return mPath;
        }

        public string FileNameAndPath()
        {
            // The path is compared without its trailing slash, so the root matches whether or not
            // the slash is present. At the root no path prefix is added.
            if (Utils.ExcludeTrailingSlash(mPath) == Utils.MyComputerString)
                return mRealName;

            return Utils.IncludeTrailingSlash(mPath) + mRealName;
        }

        public bool IsFolder()
        {
            return mIsFolder;
        }

        public bool IsInDB()
        {
            return mIsInDB;
        }

        public bool HasSubFolderInDB()
        {
            return mHasSubFolderInDB;
        }

        public List<FileState> GetStates()
        {
            return mStates;
        }

    }
}
