/*
 * Holds one version of a file: the span of time it covers, its event type, version number, size
 * and comment, and links to its wrapper and event info.
 */
using System;
using HistoryExplorer.DataHandler;

namespace HistoryExplorer.Client.Model
{
	/// <summary>
	/// Summary description for FileState.
	/// </summary>
	public class FileState
	{
		public DateTime mStartDate;
		DateTime mEndDate;
		public bool mHasEndDate;
		public EventType mEventType;
		public FileWrapper mFileWrapper;
		public FileEventInfo mFileEventInfo;
		public int mVersion;
		public string mFileSize;
		public string mComment;
		public FileState(DateTime startDate, DateTime endDate, EventType eventType, FileWrapper fileWrapper, FileEventInfo fileEventInfo, int version, string fileSize, string comment)
		{
			mStartDate = startDate;
			mEndDate = endDate;
			// A default DateTime end date marks a version that is still open, and EndDate then
			// returns the current time.
			if (mEndDate == new DateTime())
				mHasEndDate = false;
			else
				mHasEndDate = true;
			
			mEventType = eventType;
			mFileWrapper = fileWrapper;
			mFileEventInfo = fileEventInfo;
			mVersion = version;
			mFileSize = fileSize;
			mComment = comment;
		}
		public DateTime EndDate()
		{
			if (mHasEndDate)
				return mEndDate;
			return DateTime.Now;
		}
	}
}
