/*
 * Holds three unrelated pieces: a plain record of one file event, a static timer for nested
 * intervals that appends totals to a log file, and a folder record. The event record stores its
 * type, time, file id, version, size, earlier name and comment. TimeAnalyzer keeps static state
 * shared across all callers. StartTime must come before the matching EndTime for the same name,
 * and PrintResults writes every finished interval and then clears all of it. FolderInfo only keeps
 * its constructor arguments and shows its name when turned into a string.
 */
using System;
using System.Collections.Generic;
namespace HistoryExplorer.DataHandler
{
    public class FileEventInfo
    {
        public string eventType;
        public DateTime eventTime;
        public int fileID;
        public int version;
        public int id;
        /// <summary>
        /// Neither constructor here sets inDB, so it starts false; FileEventInfoInternal derives it
        /// from its stored-file name.
        /// </summary>
        public bool inDB;
        public long fileSize;
        public string oldFileName;
        public string comment;
        public FileEventInfo()
        {
        }
        public FileEventInfo(int id_, string eventType_, DateTime eventTime_, int fileID_, int version_, long fileSize_, string oldFileName_ , string _comment)
        {
            id = id_;
            eventType = eventType_;
            eventTime = eventTime_;
            fileID = fileID_;
            version = version_;
            fileSize = fileSize_;
            oldFileName = oldFileName_;
            comment = _comment;
        }
    }

    public class TimeAnalyzer
    {
        /// <summary>
        /// Maps each name still being timed to its full call path and its start time in ticks.
        /// </summary>
        static Dictionary<string, KeyValuePair<string, long>> activeTimes;
        /// <summary>
        /// Maps a full call path to every duration measured for it, in ticks; a list exists only
        /// once at least one duration is added.
        /// </summary>
        static Dictionary<string, List<long>> finnishedTimes;
        public static void Clear()
        {
            if (activeTimes != null)
            {
                activeTimes.Clear();
            }
            if (finnishedTimes != null)
            {
                finnishedTimes.Clear();
            }
        }
        /// <summary>
        /// The path joins every name still open, in the dictionary's enumeration order, with
        /// "-&gt;" and then appends this name. For example, with "Load" open, StartTime("Parse")
        /// records "Load-&gt;Parse". Starting a name that is already open overwrites its start
        /// ticks, and its own name also appears in the new path, as in "Parse-&gt;Parse".
        /// </summary>
        public static void StartTime(string functionName)
        {
            if (activeTimes == null)
            {
                activeTimes = new Dictionary<string, KeyValuePair<string, long>>();
            }
            long ticks = DateTime.Now.Ticks;

            string parent = "";
            foreach (string k in activeTimes.Keys)
            {
                parent = parent + k + "->";
            }
            parent += functionName;
            activeTimes[functionName] = new KeyValuePair<string, long>(parent, ticks);
        }
        /// <summary>
        /// Throws if no StartTime for this name is open, and nothing here catches it. The duration
        /// is filed under the full path, not the bare name, so one method reached through different
        /// chains gets separate rows. Removing the entry keeps the name out of later paths.
        /// </summary>
        public static void EndTime(string functionName)
        {
            long end = DateTime.Now.Ticks;
            KeyValuePair<string, long> data = activeTimes[functionName];
            long ticks = data.Value;

            if (finnishedTimes == null)
            {
                finnishedTimes = new Dictionary<string, List<long>>();
            }
            if (finnishedTimes.ContainsKey(activeTimes[functionName].Key) == false)
            {
                finnishedTimes.Add(activeTimes[functionName].Key, new List<long>());
            }
            finnishedTimes[activeTimes[functionName].Key].Add(end - ticks);
            activeTimes.Remove(functionName);
        }
        /// <summary>
        /// Writes to the log file name with "2" appended, not to the main log. Dividing by 10000
        /// turns 100 ns ticks into milliseconds, truncating. For example, durations of 25000 and
        /// 15000 ticks give sum 40000, which prints as 4, and average 20000, which prints as 2.
        /// Count is never zero, because EndTime creates each list and adds to it in the same call.
        /// </summary>
        public static void PrintResults(string owner)
        {
            System.IO.File.AppendAllText(Utils.GetLogFileName() + "2",  "\n*****************  TimeAnalyzer for " + owner + " ********\n");
            // When EndTime has never run, only the header and footer lines are written.
            foreach (KeyValuePair<string, List<long>> kv in finnishedTimes ?? new Dictionary<string, List<long>>())
            {
                long sum = 0;
                foreach (long time in kv.Value)
                {
                    sum += time;
                }
                long average = sum / kv.Value.Count;
                sum = sum / 10000;
                average = average / 10000;
                System.IO.File.AppendAllText(Utils.GetLogFileName() + "2", kv.Key + "\t\t  sum=" + sum.ToString() + "  count=" + kv.Value.Count.ToString() + "  Average=" + average.ToString() + "\n");
            }
            System.IO.File.AppendAllText(Utils.GetLogFileName() + "2",  "******************************************\n\n");
            Clear();
        }
    }

    public class FolderInfo
    {
        public string name;
        public long id;
        public bool deleted;
        public bool includeSubfolders;
        public string parentID;
        public bool includeThisFolder;
        /// <summary>
        /// The argument order differs from the field order: includeSubFolders comes before
        /// includeThisFolder, and parentID is last.
        /// </summary>
        public FolderInfo(long id_, string name_, bool deleted_,bool includeSubFolders_, bool includeThisFolder_, string parentID_)
        {
            id = id_;
            name = name_;
            deleted = deleted_;
            includeSubfolders = includeSubFolders_;
            parentID = parentID_;
            includeThisFolder = includeThisFolder_;
        }
        public override string ToString()
        {
            return name;
        }
    }
}
