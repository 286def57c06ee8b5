/*
 * Sorts all folders ahead of all files. Entries of the same kind are ordered by real name using
 * the culture-sensitive string.CompareTo.
 */
using System;
using System.Collections.Generic;

namespace HistoryExplorer.Client.Model
{
    public class FileWrapperComparison : Comparer<FileWrapper>
    {
        public override int Compare(FileWrapper x, FileWrapper y)
        {
            if (x.IsFolder() && !y.IsFolder())
                return -1;

            if (!x.IsFolder() && y.IsFolder())
                return 1;

            return x.RealName().CompareTo(y.RealName());
        }
    }
}
