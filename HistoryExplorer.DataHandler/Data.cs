/*
 * Keeps a version history of files in watched folders by comparing the file system against a
 * DataSQL store. It records Created, Updated, Deleted and Renamed events, copies file versions
 * into the DB files folder, and prunes those copies by size, age, version count or CleanDatabase.
 * UpdateDatabase runs a fixed sequence of folder and file passes and then saves its start time as
 * the "Last Update" setting, which the constructor reads into mLastUpdate so later runs skip
 * folders whose last-write time is older. Long operations raise and lower the static isWorking
 * counter behind IsWorking. When the caller is the service, loops stop as soon as a client lock
 * file exists or the store reports a recent lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SQLite;
using System.Threading;


namespace HistoryExplorer.DataHandler
{	
	/// <summary>
	/// Owns one DataSQL store for its whole lifetime; Dispose releases only that store.
	/// </summary>
	public class Data : IDisposable
	{	
		#region THREAD SAFE DATA MANAGEMENT
				
		/// <summary>
		/// Every read and write of folders, files, events, filters and settings goes through this
		/// store. It is created in the constructor and disposed in Dispose, so no method works
		/// before construction succeeds or after Dispose.
		/// </summary>
		private DataSQL db;
		
		#region lists for filters
		/// <summary>
		/// Arrays for Including/Excluding Folders and Files
		/// </summary>
		private List<string> alreadyDeniedFolders = new List<string>();
		#endregion
		/// <summary>
		/// Folders whose directory last-write time is not later than this are skipped by the
		/// all-folder add and deletion passes. It is loaded once in the constructor and reset only
		/// by AddFilteredFiles; UpdateDatabase saves a new value to the setting but does not change
		/// this field.
		/// </summary>
		private DateTime mLastUpdate;
		
		#endregion		
		
		
		#region Singleton		
		/// <summary>
		/// When true, the all-folder loops and UpdateDatabase stop between steps once
		/// IsClientRunning or the store's recent-lock check returns true.
		/// </summary>
		private bool callerIsService;		
		public delegate void SimpleDelegate();    
		/// <summary>
		/// Static, so one callback is shared by every instance; UpdateFolder invokes it first
		/// whenever it is set.
		/// </summary>
		public static SimpleDelegate CallBackFunctionWhenWorking;

		/// <summary>
		/// True only when BeginTransaction opened the transaction itself. EndTransaction ends the
		/// store's transaction only in that case, so a transaction that was already open before
		/// BeginTransaction is left running.
		/// </summary>
		bool inExternalTransaction;

		/// <summary>
		/// Creates the shared instance on the first call only. Later calls return that same object
		/// and ignore their callerIsService argument, so the first caller decides whether the
		/// instance behaves as the service.
		/// </summary>
		public static Data Instance(bool callerIsService)
		{
			if (mData == null)
				mData = new Data(callerIsService);

			return mData;
		}
		
		public void Dispose()
		{
			this.db.Dispose();
		}
		
		public void SetCallback(SimpleDelegate callBackFunctionWhenWorking)
		{
			// A null argument is ignored, so this method cannot clear a callback once one is set.
			if (callBackFunctionWhenWorking != null)
			{
				Data.CallBackFunctionWhenWorking = callBackFunctionWhenWorking;
			}
		}
		/// <summary>
		/// Shared instance handed out by Instance; the public constructor can still build separate
		/// instances.
		/// </summary>
		static Data mData;
		#region Transaction GUI -> DB
		public void BeginTransaction(int secondsTimout)
		{
			// If the store already has a transaction open, nothing is started and the flag is left
			// as it was.
			if (!this.db.InTransaction())
			{
				this.db.BeginTransaction(secondsTimout);
				this.inExternalTransaction = true;
			}
		}
		
		public void EndTransaction()
		{
			if (this.inExternalTransaction)
			{
				this.db.EndTransaction();
			}
			// Reset in every case, so a second EndTransaction call does nothing.
			this.inExternalTransaction = false;
		}
		#endregion
		#endregion

		/// <summary>
		/// Paths added by AddRecentFile when notify is true. The list is static and is returned as
		/// is by GetUnnotifiedRecentFiles, so callers see, and can change, the same list; nothing
		/// in this class clears it.
		/// </summary>
		static List<String> recentFilesUnnotified = new List<String>();
		/// <summary>
		/// Paths of files found over the size limit; each path is added at most once because every
		/// add is guarded by Contains.
		/// </summary>
		static List<String> recentBigFilesUnnotified = new List<String>();
		
		#region Init
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="callerIsService">true if the constructor is called by the service</param>
		public Data(bool callerIsService)
		{
			try
			{
				UserSettings.Initiate();
							
				this.callerIsService = callerIsService;
				// Also copied into the static Utils flag, so it is shared with Utils and with
				// every other instance.
				Utils.callerIsService = callerIsService;
				this.db = new DataSQL();
				// UpdateDatabase writes this as start.ToString(). A null or empty value means no
				// update has finished, and 100 years back makes every folder count as changed.
				string lastUpdate = this.GetSetting("Last Update");
				if (lastUpdate == null || lastUpdate == "")
                    this.mLastUpdate = DateTime.Now.AddYears(-100);
                else
                    this.mLastUpdate = Convert.ToDateTime(lastUpdate);
			}
			catch (Exception ex)
			{
				// A failure after the store exists, such as a "Last Update" value that cannot be
				// parsed, is logged and swallowed, leaving mLastUpdate at default(DateTime), which
				// is DateTime.MinValue. Only failures before the store was created are rethrown.
				Utils.LogException("Data()", ex);
				if (this.db == null)
					throw;
			}
		}
		#endregion

		#region Basic Tasks
		#region Information About Files and Folders
		/// <summary>
		/// Get all Folders that are saved in the DB
		/// </summary>
		/// <param name="onlyTopLevel">Only Top Level Folder</param>
		/// <returns>List with folder names</returns>
		public List<string> GetAllFolderNames(bool onlyTopLevel)
		{
			try
			{
				List<string> strList = new List<string>();
				List<FolderInfo> folderList = GetFolders();
				foreach (FolderInfo folderInfo in folderList)
				{
					// A parentID of "0" is what the top-level filter keeps; with onlyTopLevel
					// false every folder the store returns passes.
					if (!onlyTopLevel || (folderInfo.parentID == "0"))
						strList.Add(folderInfo.name);
				}
				
				return strList;
			}
			catch (Exception ex)
			{
				Utils.Log("GetAllFolderNames", ex.Message);
				throw;
			}
		}

		public List<FolderInfo> GetAllFolders(bool onlyTopLevel)
		{
			try
			{
				// Same filter as GetAllFolderNames, but it returns the FolderInfo objects instead
				// of their names.
				List<FolderInfo> result = new List<FolderInfo>();
				List<FolderInfo> folders = this.GetFolders();
				foreach (FolderInfo folderInfo in folders)
				{
					if (!onlyTopLevel || (folderInfo.parentID == "0"))
						result.Add(folderInfo);
				}

				return result;
			}
			catch (Exception ex)
			{
				Utils.Log("GetAllFolders", ex.Message);
				throw;
			}
		}

		public List<FolderInfo> GetIncludedFolders()
		{
			try
			{
				List<FolderInfo> result = new List<FolderInfo>();
				List<FolderInfo> folders = this.db.GetFolders();
				foreach (FolderInfo folderInfo in folders)
				{
					// Folders the store knows but has not flagged includeThisFolder are left out.
					if (folderInfo.includeThisFolder)
						result.Add(folderInfo);
				}
				return result;
			}
			catch (Exception ex)
			{
				Utils.Log("GetIncludedFolderNames", ex.Message);
				throw;
			}
		}
		
		public List<FolderInfo> GetIncludedSubFolders(string parentFolder)
		{
			try
			{
				List<FolderInfo> result = new List<FolderInfo>();
				// Same includeThisFolder filter, applied to the subfolders the store returns for
				// parentFolder.
				List<FolderInfo> folders = this.db.GetSubFolders(parentFolder);
				foreach (FolderInfo folderInfo in folders)
				{
					if (folderInfo.includeThisFolder)
						result.Add(folderInfo);
				}
				return result;
			}
			catch (Exception ex)
			{
				Utils.Log("GetIncludedFolderNames", ex.Message);
				throw;
			}
		}


		/// <summary>
		/// Get all Files in Folder
		/// </summary>
		/// <param name="folder">Folder</param>
		/// <returns>List of File names (incl Path)</returns>
		public List<string> GetFileNames(string folder)
		{
			try
			{
				List<string> fileNames = new List<string>();

				FolderInfo folderInfo = this.db.GetFolder(folder);
				// A folder unknown to the store gives an empty list rather than an exception.
				if (folderInfo == null)
					return fileNames;
				List<FileInfoInternal> fileInfos = this.db.GetFiles(folderInfo);

				foreach (FileInfoInternal fi in fileInfos)
				{
					// FileNameAndPath gives the full path, so callers get complete paths, not bare
					// names.
					fileNames.Add(fi.FileNameAndPath());
				}

				// Only the source list is dropped; the names were already copied into fileNames.
				fileInfos.Clear();
				fileInfos = null;
				return fileNames;
			}
			catch (Exception ex)
			{
				Utils.Log("GetFileNames", ex.Message);
				throw;
			}
		}

		public List<string> GetAllFileNames()
		{
			try
			{
				List<string> fileNames = new List<string>();

				// Full paths of every file record in the store, with no folder or filter
				// restriction.
				List<FileInfoInternal> fileInfos = this.db.GetAllFiles();

				foreach (FileInfoInternal fi in fileInfos)
				{
					fileNames.Add(fi.FileNameAndPath());
				}

				fileInfos.Clear();
				fileInfos = null;
				return fileNames;
			}
			catch (Exception ex)
			{
				Utils.Log("GetAllFileNames", ex.Message);
				throw;
			}
		}

		public List<string> GetFileNamesByFilter(string filter)
		{
			try
			{
				List<string> fileNames = new List<string>();
				// The matching is done by the store's GetFilesByFilter; this only turns the
				// records into full paths.
				List<FileInfoInternal> fileInfos = this.db.GetFilesByFilter(filter);

				foreach (FileInfoInternal fi in fileInfos)
				{
					fileNames.Add(fi.FileNameAndPath());
				}

				fileInfos.Clear();
				fileInfos = null;
				return fileNames;
			}
			catch (Exception ex)
			{
				Utils.Log("GetFileNamesByFilter", ex.Message);
				throw;
			}
		}

		public List<FileEventInfo> GetFileEvents(string fileName)
		{
			try
			{

				// The name is looked up as given and the result is passed to the store without a
				// null check.
				FileInfoInternal parentFileInfo = this.db.GetFile(fileName);

				List<FileEventInfoInternal> fileEvents = this.db.GetFileEvents(parentFileInfo);
				List<FileEventInfo> fileEventsExternal = new List<FileEventInfo>();

				foreach(FileEventInfoInternal fei in fileEvents)
				{
					// Each internal event is converted to the public type through Add; an element
					// whose Add throws is skipped, so the call still returns the rest.
					try{fileEventsExternal.Add(fei);} catch { }
				}
				return fileEventsExternal;
			}
			catch (Exception ex)
			{
				Utils.Log("GetFileEvents", ex.Message);
				throw;
			}
		}

		public List<FileEventInfo> GetSubFileEvents(string folderName)
		{
			try
			{
				// Events for files under folderName as the store returns them, converted one by
				// one with the same skip-on-failure rule as GetFileEvents.
				List<FileEventInfoInternal> fileEvents = this.db.GetSubFileEvents(folderName);
				List<FileEventInfo> fileEventsExternal = new List<FileEventInfo>();

				foreach (FileEventInfoInternal fei in fileEvents)
				{
					try
					{
						fileEventsExternal.Add(fei);
					}
					catch { }
				}
				return fileEventsExternal;
			}
			catch (Exception ex)
			{
				Utils.Log("GetSubFileEvents", ex.Message);
				throw;
			}
		}
		#endregion

		#region Add
		public void DeleteUnFilteredFiles(string filter)
		{
			try
			{
				// Every record the store returns for this filter is removed; a failure on one file
				// is ignored and the loop goes on with the next.
				List<FileInfoInternal> fileInfos = this.db.GetFilesByFilter(filter);

				foreach (FileInfoInternal fi in fileInfos)
				{
					try
					{
						this.db.RemoveFileFromDB(fi);
					}
					catch { }
				}
				fileInfos.Clear();
				fileInfos = null;
			}
			catch (Exception ex)
			{
				Utils.Log("DeleteUnFilteredFiles", ex.Message);
				throw;
			}
		}

		public void AddFilteredFiles(string filter)
		{
			try
			{
				// Raised for the whole scan so IsWorking reports true; the finally block lowers it
				// even when the scan throws.
				isWorking++;

				// A new filter can match files in any folder, changed since the last update or not.
				this.mLastUpdate = DateTime.MinValue;
				// Because mLastUpdate stays at MinValue afterwards, later folder passes on this
				// instance also treat every folder as changed.
				this.AddNewFilesToAllFolders();
			}
			catch (Exception ex)
			{
				Utils.Log("AddFilteredFiles", ex.Message);
				throw;
			}
			finally
			{
				isWorking--;
			}
		}
		#endregion

		#region DeleAll
		public void DeleteFilePermenently(string fileName)
		{
			try
			{
				FileInfoInternal fileInfo = this.db.GetFile(fileName);
				// An unknown file name is a no-op.
				if (fileInfo == null)
					return;
				this.db.RemoveFileFromDB(fileInfo);
			}
			catch
			{
				throw;
			}
		}

		public void DeleteFolderPermenently(string folder, bool includeSubFolders)
		{
			try
			{
				FolderInfo folderInfo = this.db.GetFolder(folder);
				if (folderInfo == null)
					return;

				if (includeSubFolders)
				{
					// Subfolders are removed depth-first before their parent; each recursive call
					// looks its subfolder up again by name.
					List<FolderInfo> folderList = this.db.GetSubFolders(folderInfo);
					foreach (FolderInfo subFolderInfo in folderList)
					{
						DeleteFolderPermenently(subFolderInfo.name, true);
					}
				}
				
				this.db.RemoveFolderFromDB(folderInfo);
			}
			catch
			{
				throw;
			}
		}
		#endregion

		#region Update Including Files and Folders
		public void UpdateFilesFromIncludes(bool copyFilesToDB)
		{
			try
			{
				isWorking++;
				// Only individually included files are checked here. updatedByService is false for
				// each one, so these changes never go on the notification list.
				List<FileInfoInternal> fileInfos = this.db.GetFileInfoIncludes();
				foreach (FileInfoInternal fileInfo in fileInfos)
				{
					try
					{
						// A failure on one file is ignored. The method has no catch of its own, so
						// an error from GetFileInfoIncludes reaches the caller after isWorking is
						// lowered.
						this.UpdateFileInfo(fileInfo, copyFilesToDB, false);
					}
					catch { }
				}
				fileInfos.Clear();
				fileInfos = null;
            }
            finally
            {
                isWorking--;
			}
		}

        public void UpdateFilesInAllFolders()
        {
            try
            {
                isWorking++;
				// Unlike the add and deletion passes, this one does not consult mLastUpdate: the
				// files of every known folder are checked.
				List<FolderInfo> folders = this.GetFolders();				
				foreach (FolderInfo folderInfo in folders)
				{
					try
					{
                        // copyFilesToDB is true and updatedByService false here, so new versions
                        // are stored but not added to the notification list.
                        this.UpdateFilesInFolder(folderInfo.name, true, false);
					}
					catch(Exception ex)
					{
						Utils.Log("UpdateFilesInAllFolders", ex.Message);
					}
					// Checked after every folder, so the service gives way within one folder's
					// worth of work; the method then ends without an error.
					if (this.callerIsService && (this.IsClientRunning() || this.db.HasDBBeenLockedRecently()))
						break;
				}
			}
			catch(Exception ex)
			{
				Utils.Log("UpdateFilesInAllFolders", ex.Message);
			}
			finally
			{
                isWorking--;
			}
		}

		private void UpdateFileInfo(FileInfoInternal fileInfo, bool copyFilesToDB, bool updatedByService)
		{
			try
			{
                // A file missing on disk is left alone here; CheckForDeletedFilesInFolder and
                // CheckForDeletedFilesFromIncludes record deletions.
                if (!File.Exists(fileInfo.FileNameAndPath()))
                    return;

				FileEventInfoInternal fileEvent = this.db.GetLastFileEvent(fileInfo);

				// A record with no events at all is dropped and rebuilt through AddNewFile, so it
				// gets fresh Created or Updated events.
				if (fileEvent == null)
				{
					this.db.RemoveFileFromDB(fileInfo);
					this.AddNewFile(fileInfo.folder, fileInfo.name, copyFilesToDB, updatedByService);
				}
				else
				{
					string comment = "";
                    // IsFileToBig returns -1 when the file is over the limit or cannot be read,
                    // otherwise its length in bytes.
                    long newFileSize = this.IsFileToBig(fileInfo.folder, fileInfo.name);
					bool toBig = false;
					if (newFileSize < 0)
						toBig = true;

					//Skip file if size is 0 and marked as created
					if (newFileSize == 0 && fileEvent.eventType == "Created")
						return;

					// For example, a write time of 10:00:05.734 comes back from the string round
					// trip as 10:00:05, matching the stored event times.
					DateTime modDate = File.GetLastWriteTime(fileInfo.FileNameAndPath());
					//Make sure both have same file resolution
					modDate = Convert.ToDateTime(modDate.ToString());

					// The first branch refreshes the last event instead of adding one. It is taken
					// when the write falls within MinFileDiffTime seconds after that event, or
					// when the event's stored copy exists but is empty. With MinFileDiffTime 60
					// and a last event at 10:00:00, a write at 10:00:30 refreshes it, while a
					// write at 10:01:30 takes the next branch. An event with an empty fileInDB
					// resolves to the DB files folder itself, which File.Exists reports as false.
					if (   ((modDate < fileEvent.eventTime.AddSeconds(UserSettings.MinFileDiffTime)) && (modDate > fileEvent.eventTime))
						|| (File.Exists(Path.Combine(Utils.GetDBFilesFolder(), fileEvent.fileInDB))
						    && new FileInfo(Path.Combine(Utils.GetDBFilesFolder(), fileEvent.fileInDB)).Length == 0 ))
					{
						// The too-big note is set on the event only once; an event that already
						// carries it keeps it, and the path is not re-added to the list.
						if (toBig && fileEvent.comment != "Not saved! File size too big.")
						{
							if (!recentBigFilesUnnotified.Contains(fileInfo.FileNameAndPath()))
								recentBigFilesUnnotified.Add(fileInfo.FileNameAndPath());

							comment = "Not saved! File size too big.";
							fileEvent.comment = comment;
						}

						//Making sure that file was saved correctly
						if (!toBig)
						{
							// The old stored copy is overwritten with the current file, and its
							// size and time are refreshed. After this the stored copy is tested
							// for zero length again, and only a copy that is still empty reports
							// the file as recent.
							File.Copy(fileInfo.FileNameAndPath(), Path.Combine(Utils.GetDBFilesFolder(), fileEvent.fileInDB), true);
							fileEvent.fileSize = new FileInfo(fileInfo.FileNameAndPath()).Length;
							fileEvent.eventTime = DateTime.Now;
							this.db.UpdateFileEvent(fileEvent);
						}
						
						//Double saved a file but it was not written to the DB
						if (File.Exists(Path.Combine(Utils.GetDBFilesFolder(), fileEvent.fileInDB)) && new FileInfo(Path.Combine(Utils.GetDBFilesFolder(), fileEvent.fileInDB)).Length == 0)
							this.AddRecentFile(fileInfo.FileNameAndPath(), !toBig && updatedByService);

						this.CheckIfTooManyVersions(fileInfo);
					}
					else if (modDate > fileEvent.eventTime || fileEvent.eventType == "Deleted")
					{
						if (toBig)
						{
							if (!recentBigFilesUnnotified.Contains(fileInfo.FileNameAndPath()))
								recentBigFilesUnnotified.Add(fileInfo.FileNameAndPath());

							comment = "Not saved! File size too big.";
							fileEvent.comment = comment;
						}

						// A file that reappears after a "Deleted" event is undeleted through the
						// store rather than getting an "Updated" event.
						if (fileEvent.eventType == "Deleted")
							//Undelete
                            this.db.UnDeleteFile(fileInfo, DateTime.Now, true);
						else
							this.db.AddFileEvent(fileInfo, modDate, "Updated", comment, (copyFilesToDB && !toBig));
                        
						this.AddRecentFile(fileInfo.FileNameAndPath(), !toBig && updatedByService);

						this.CheckIfTooManyVersions(fileInfo);
					}
				}
			}
			catch (Exception ex)
			{
				// Logged and rethrown; UpdateFilesInFolder and UpdateFilesFromIncludes catch it
				// per file so one bad file does not stop the rest.
				Utils.Log("UpdateFileInfo", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Trims at most one stored copy per call: the first event in the store's list. With
		/// MaxVersions 5 and six events that have copies, that one copy is deleted; with eight,
		/// only one is still removed now. The event row stays, with an empty fileInDB.
		/// </summary>
		private void CheckIfTooManyVersions(FileInfoInternal fileInfo)
		{
			if (!UserSettings.UseMaxVersions)
				return;

			long maxVersions = UserSettings.MaxVersions;

			List<FileEventInfoInternal> fileEventsWithSavedFile = db.GetFileEventsWithSavedFiles(fileInfo);

			// Only stored copies count, so events whose copy was already cleared do not push a
			// file over the limit.
			if (fileEventsWithSavedFile.Count > maxVersions)
			{
				//If there is still a file in the DBFilesFolder
				if (File.Exists(Utils.GetDBFilesFolder() + fileEventsWithSavedFile[0].fileInDB))
					File.Delete(Utils.GetDBFilesFolder() + fileEventsWithSavedFile[0].fileInDB);

				fileEventsWithSavedFile[0].fileInDB = "";
				db.UpdateFileEvent(fileEventsWithSavedFile[0]);
			}
		}

		public List<FileEventInfo> GetFilesOutVersioned(int maxVersions)
		{
			List<FileEventInfo> external = new List<FileEventInfo>();
			try
			{
				// Errors are logged rather than rethrown, so a failure gives an empty or partial
				// list instead of an exception.
				List<FileEventInfoInternal> fileEventsWithSavedFile = db.GetFileEventsOutVersioned(maxVersions);
				
				foreach (FileEventInfoInternal fi in fileEventsWithSavedFile)
				{
					try
					{
						external.Add(fi);
					}
					catch { }
				}
			}
			catch (Exception ex)
			{
				Utils.Log("GetFilesOutVersioned", ex.Message);
			}

			return external;
		}

		public List<FileEventInfo> GetFilesOutDated(DateTime minDate)
		{
			List<FileEventInfo> external = new List<FileEventInfo>();
			try
			{
				// The selection is done by the store; as in GetFilesOutVersioned, each event is
				// converted with skip-on-failure and errors leave an empty list.
				List<FileEventInfoInternal> fileEventsOlder = db.GetFileEventsOutDated(minDate);

				foreach (FileEventInfoInternal fi in fileEventsOlder)
				{
					try
					{
						external.Add(fi);
					}
					catch { }
				}
			}
			catch (Exception ex)
			{
				Utils.Log("GetFilesOutVersioned", ex.Message);
			}

			return external;
		}

		public void VerifyMaxVerions()
		{
			if (!UserSettings.UseMaxVersions)
				return;
			
			// Unlike CheckIfTooManyVersions, this clears the stored copy of every event the store
			// reports beyond MaxVersions, across all files.
			List<FileEventInfoInternal> fileEventsOutVersioned = db.GetFileEventsOutVersioned(UserSettings.MaxVersions);
			
			foreach (FileEventInfoInternal fileEvent in fileEventsOutVersioned)
			{
				//If there is still a file in the DBFilesFolder
				if (File.Exists(Utils.GetDBFilesFolder() + fileEvent.fileInDB))
					File.Delete(Utils.GetDBFilesFolder() + fileEvent.fileInDB);
				
				fileEvent.fileInDB = "";
				db.UpdateFileEvent(fileEvent);
			}
		}

		public void ChangeFileStateComment(FileEventInfo fileEventInfo, string comment)
		{
			try
			{
				// The cast only succeeds when the object is a FileEventInfoInternal at runtime;
				// any other type throws InvalidCastException, which is logged and rethrown.
				FileEventInfoInternal fileEvent = (FileEventInfoInternal)fileEventInfo;
				fileEvent.comment = comment;
				db.UpdateFileEventComment(fileEvent);
            }
			catch (Exception ex)
			{
				Utils.Log("ChangeFileStateComment", ex.Message);
				throw;
			}
		}

		

		public void UpdateFilesInFolder(string folder, bool copyFilesToDB, bool updatedByService)
		{
			try
			{
				isWorking++;
				// Errors here and per file are logged under separate tags and never rethrown, so
				// callers cannot tell whether the folder was updated.
				List<FileInfoInternal> fis = this.db.GetFiles(folder);

				foreach (FileInfoInternal fi in fis)
				{
					try
					{
						this.UpdateFileInfo(fi, copyFilesToDB, updatedByService);
					}
					catch (Exception ex)
					{
						Utils.Log("UpdateFilesInFolder1", ex.Message);
					}
				}
				fis.Clear();
				fis = null;
			}
			catch (Exception ex)
			{
				Utils.Log("UpdateFilesInFolder2", ex.Message);
			}
			finally
			{
                isWorking--;
			}
		}
		
		public void UpdateFile(string fileName, bool copyFilesToDB)
		{
			try
			{
				//file-extensions
				List<string> includedFiles = null;
				List<string> includedEnds = null;
				List<string> excludedFiles = null;
				// The three filter lists start null and are filled by ShouldWeIncludeThisFile on
				// first use. The file must already be in the store; an unknown one is skipped.
				if (this.ShouldWeIncludeThisFile(Utils.GetParentFolder(fileName), Path.GetFileName(fileName), ref includedEnds, ref excludedFiles, ref includedFiles))
				{
					FileInfoInternal fi = this.db.GetFile(fileName);
					if (fi != null)
						this.UpdateFileInfo(fi, copyFilesToDB, false);
				}
			}
			catch (Exception ex)
			{
				Utils.Log("UpdateFile", ex.Message);
				throw;
			}
		}

		public void AddNewFilesToAllFolders()
		{
			try
			{	
				isWorking++;
				
				List<FolderInfo> folders = this.GetFolders();
					
				foreach (FolderInfo folderInfo in folders)
				{
					try
					{
						// Only folders flagged includeThisFolder whose directory changed after
						// mLastUpdate are scanned; per-folder errors are swallowed without a log.
						if (folderInfo.includeThisFolder)
						{
							DateTime changedDate = Directory.GetLastWriteTime(folderInfo.name);
							if (changedDate > this.mLastUpdate)
							{
								this.AddNewFilesToFolder(folderInfo.name, true, false);
							}
						}
					}
					catch{}
					// The service check runs after every folder, including those skipped as
					// unchanged.
					if (this.callerIsService && (this.IsClientRunning() || this.db.HasDBBeenLockedRecently()))
						break;
				}
			}
			catch(Exception ex)
			{
				Utils.Log("AddNewFilesToAllFolders", ex.Message);
			}
			finally
			{
				isWorking--;
			}
		}

		public void AddNewFilesToFolder(string folder, bool copyFilesToDB, bool updatedByService)
		{
			try
			{
				if (!Directory.Exists(folder))
					return;

				// Known names are compared as bare file names against the store's list for this
				// folder, so a file is added only when its name is not already recorded.
				List<string> foundFiles = this.db.GetFileNames(folder);
				// Passed by reference, so the filter lists are loaded on the first file and reused
				// for the rest of the folder.
				List<string> includedFiles = null;
				List<string> includedEnds = null;
				List<string> excludedFiles = null;
				string fileName;

				string[] files = Directory.GetFiles(folder);
				foreach (string file in files)
				{
					try
					{
						fileName = Path.GetFileName(file);
						if (!foundFiles.Contains(fileName) && this.ShouldWeIncludeThisFile(folder, fileName, ref includedEnds, ref excludedFiles, ref includedFiles))
						{
							AddNewFile(folder, fileName, copyFilesToDB, updatedByService);				 
						}
					}
					catch (Exception ex)
					{
						Utils.Log("AddNewFilesToFolder", ex.Message);
					}
				}

			}
			catch (Exception ex)
			{
				Utils.Log("AddNewFilesToFolder", ex.Message);
				throw;
			}
		}

        public void AddNewFilesFromIncludes(bool copyFilesToDB)
        {
            try
            {
                isWorking++;
                // Each included path that exists on disk is handed to AddNewFile, which returns
                // early for a record already in the store, undeleting it if it is marked deleted.
                List<string> includedFiles = this.db.GetFileIncludes();

                foreach (string file in includedFiles)
                {
                    try
                    {
                        if (File.Exists(file))
                            AddNewFile(Path.GetDirectoryName(file), Path.GetFileName(file), copyFilesToDB, false);
                    }
                    catch (Exception ex)
                    {
                        Utils.Log("AddNewFilesFromIncludes", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Log("AddNewFilesFromIncludes", ex.Message);
                throw;
            }
            finally
            {
                isWorking--;
            }
        }
		#endregion
				
		public bool IsFileExcluded(string folder, string fileName, ref List<string> excludedFiles)
		{
			try
			{
				// The store may fill excludedFiles, letting the caller reuse it on later calls.
				return this.db.InExcludedFiles(folder, fileName, ref excludedFiles);
			}
			catch (Exception ex)
			{
				Utils.Log("IsFileFiltered", ex.Message);
				throw;
			}
		}

		public bool IsFilterGroupActive(string groupName)
		{
			try
			{
				return this.db.IsFilterGroupActive(groupName);
			}
			catch (Exception ex)
			{
				Utils.Log("IsFilterGroupActive", ex.Message);
			}
			// Errors count as an inactive group.
			return false;
		}

		public void SetFilterGroupActive(string groupName, bool active)
		{
			try
			{
				// Errors are logged only, so the caller is not told when the change did not
				// happen.
				this.db.SetFilterGroupActive(groupName, active);
			}
			catch (Exception ex)
			{
				Utils.Log("SetFilterGroupActive", ex.Message);
			}
		}
		
		/// <summary>
		/// Explicit excludes win over explicit includes, and both win over the name rules. After
		/// that the name is lowercased, names starting with "~" are refused, and the extension, dot
		/// included, must be in the ending list. For example "Report.DOCX" passes if ".docx" is
		/// listed, and "README" with no dot is refused.
		/// </summary>
		public bool ShouldWeIncludeThisFile(string folder, string fileName, ref List<string> endings, ref List<string> excludedFiles, ref List<string> includedFiles)
		{
			try
			{
				if (this.db.InExcludedFiles(folder, fileName, ref excludedFiles))
				{
					return false;
				}

				if (this.db.InIncludedFiles(folder, fileName, ref includedFiles))
				{
					return true;
				}

				// List.Contains compares strings exactly, so only lowercase list entries with a
				// leading dot can ever match the lowercased extension.
				fileName = fileName.ToLower();

				if (fileName.StartsWith("~"))
					return false;


				//Valid Files
				if (endings == null)
					endings = this.GetFileEndingFilters("");

				int dotIndex = fileName.LastIndexOf(".");
				if (dotIndex > -1 && endings.Contains(fileName.Substring(dotIndex)))
				{
					return true;
				}

			}
			catch (Exception ex)
			{
				Utils.Log("ShouldWeIncludeThisFile", ex.Message);
				// Any exception counts as "include", so a failing lookup lets the file through.
				return true;
			}
			return false;
		}

		public void VerifyFileSizes()
		{
			try
			{
				// MaxFileSize is in megabytes; the long literals keep the product in 64 bits. For
				// example, 10 becomes 10,485,760 bytes.
				this.DeleteFilesBiggerThan(UserSettings.MaxFileSize * 1024L * 1024L);
			}
			catch (Exception ex)
			{
				Utils.Log("DeleteTooBigFiles", ex.Message);
			}
		}

		public List<FileEventInfo> GetFilesBiggerThan(long sizeInBytes)
		{
			List<FileEventInfo> external = new List<FileEventInfo>();
			try
			{
				// The store does the size selection; each event is converted with skip-on-failure,
				// and errors leave an empty list.
				List<FileEventInfoInternal> fileEventsBiggerThan = db.GetFileEventsTooBig(sizeInBytes);
				
				foreach (FileEventInfoInternal fi in fileEventsBiggerThan)
				{
					try
					{
						external.Add(fi);
					}
					catch { }
				}
			}
			catch (Exception ex)
			{
				Utils.Log("GetFilesBiggerThan", ex.Message);
			}

			return external;
		}

		public void DeleteFilesBiggerThan(long sizeInBytes)
		{
			try
			{
				List<FileInfoInternal> fileInfos = this.db.GetAllFiles();

				string path = Utils.GetDBFilesFolder();

				foreach (FileInfoInternal fi in fileInfos)
				{
					List<FileEventInfoInternal> fileEvents = this.db.GetFileEvents(fi);

					// Every event with a stored copy is checked; a copy exactly at the limit is
					// kept because only lengths above sizeInBytes are deleted.
					foreach (FileEventInfoInternal fei in fileEvents)
					{
						if (fei.fileInDB == "")
							continue;
						
						string fullFileName = Path.Combine(path, fei.fileInDB);
						if (!File.Exists(fullFileName))
						{
							//something wrong here
							fei.fileInDB = "";
							// A missing copy has its fileInDB cleared so later passes no longer
							// treat the event as having a stored file.
							this.db.UpdateFileEvent(fei);
							continue;
						}
						FileInfo file = new FileInfo(Path.Combine(path, fei.fileInDB));
						if (file.Length <= sizeInBytes)
							continue;
						
						// Only the stored copy goes; the event row stays with an empty fileInDB.
						DeleteFileEvent(fei);				
					}
				}
				fileInfos.Clear();
				fileInfos = null;
			}
			catch (Exception ex)
			{
				Utils.Log("DeleteFilesBiggerThan", ex.Message);
			}

		}
		
		public void DeleteFilesOlderThan(DateTime olderThan)
		{
			try
			{
				List<FileInfoInternal> fileInfos = this.db.GetAllFiles();
				string path = Utils.GetDBFilesFolder();

				foreach (FileInfoInternal fi in fileInfos)
				{
					List<FileEventInfoInternal> fileEvents = this.db.GetFileEvents(fi);

					foreach (FileEventInfoInternal fei in fileEvents)
					{
						if (fei.fileInDB == "")
							continue;
						
						string fullFileName = Path.Combine(path, fei.fileInDB);
						if (!File.Exists(fullFileName))
						{
						 //something wrong here
							fei.fileInDB = "";
							this.db.UpdateFileEvent(fei);
							continue;
						}
						// Events at or after olderThan are kept; only strictly earlier ones lose
						// their copy.
						if (fei.eventTime.CompareTo(olderThan)>=0)
							continue;

						DeleteFileEvent(fei);
					}
				}
				fileInfos.Clear();
				fileInfos = null;
			}
			catch (Exception ex)
			{
				Utils.Log("DeleteFilesOlderThan", ex.Message);
			}
		}

		public void DeleteFileEvent(FileEventInfo fileEvent)
		{
			// The event is read again by id, so the caller's object can be a public or stale copy.
			FileEventInfoInternal fileEventInternal = this.db.GetFileEvent(fileEvent.id);
			string dbFile = Utils.GetDBFilesFolder() + fileEventInternal.fileInDB;
			if (File.Exists(dbFile))
			{
				// Attributes are reset to Normal first so a read-only copy can still be deleted.
				File.SetAttributes(dbFile, FileAttributes.Normal);
				File.Delete(dbFile);
			}

			// The event row is kept as history; only its link to a stored copy is cleared.
			fileEventInternal.fileInDB = "";
			this.db.UpdateFileEvent(fileEventInternal);
		}
        
        public long IsFileToBig(string folder, string fileName)
		{
            try
            {
                FileInfo fi = new FileInfo(Path.Combine(folder,fileName));
                // Integer division rounds down to whole megabytes. With a limit of 10, a 10.9 MB
                // file gives 10 and passes, while an 11.0 MB file gives 11 and returns -1.
                long sizeMB = fi.Length / 1024 / 1024;
                if (!UserSettings.UseMaxFileSize)
                    return fi.Length;
                if (sizeMB > UserSettings.MaxFileSize)
                    return -1;

                return fi.Length;
            }
            catch (Exception ex)
            {
                Utils.Log("IsFileToBig", ex.Message);
                // An unreadable or missing file also returns -1, so callers treat it as too big.
                return -1;
            }
		}
		
		public void IncludeSpecificFile(string folder, string fileName)
		{
			try
            {
                folder = Utils.IncludeTrailingSlash(folder);

                // The exclude is removed first because ShouldWeIncludeThisFile lets an exclude win
                // over an include. Errors are logged only.
                this.db.RemoveFileExclude(folder, fileName);
                // A known folder keeps its flags; AddFolder would turn an included one off.
                if (this.db.GetFolder(folder) == null)
                    this.db.AddFolder(folder, false, false);
                this.db.AddFileInclude(folder, fileName);
            }
            catch (Exception ex)
            {
                Utils.Log("IncludeSpecificFile", ex.Message);
			}
		}

        public void ExcludeSpecificFile(string folder, string fileName)
        {
            try
            {
                folder = Utils.IncludeTrailingSlash(folder);

                // The include is removed first so only the exclude remains; unlike
                // IncludeSpecificFile, no folder record is created.
                this.db.RemoveFileInclude(folder, fileName);
                this.db.AddFileExclude(folder, fileName);
            }
            catch (Exception ex)
            {
                Utils.Log("ExcludeSpecificFile", ex.Message);
            }
        }
				
		public void AddNewFile(string folder, string fileName, bool copyFileToDB, bool updatedByService)
		{
			try
			{

                // An existing record is never given new events here: a deleted one is undeleted,
                // and any other is left as it is.
                FileInfoInternal fi = this.db.GetFile("", folder, fileName);
                if (fi != null)
                {
					if (fi.deleted)
                        this.db.UnDeleteFile(fi, DateTime.Now, copyFileToDB);
                    return;
                }
				
				string comment = "";
				bool toBig = false;

                fi = this.db.AddFile(folder, fileName);

				DateTime creationDate = File.GetCreationTime(fi.FileNameAndPath());
				DateTime modDate = File.GetLastWriteTime(fi.FileNameAndPath());


				if (this.IsFileToBig(folder, fileName) < 0)
				{
					toBig = true;
					if (!recentBigFilesUnnotified.Contains(fi.FileNameAndPath()))
						recentBigFilesUnnotified.Add(fi.FileNameAndPath());

					comment = "Not saved! File size too big.";
				}
				
				// A write more than 15 seconds after creation gives two events: "Created" without
				// a copy and "Updated" with the copy and any too-big note. Created at 09:00:00 and
				// written at 09:00:10 gives one "Created" event; written at 09:01:00 gives both.
				if (modDate > creationDate.AddSeconds(15))
				{
					this.db.AddFileEvent(fi, creationDate, "Created", "", false);
					this.db.AddFileEvent(fi, modDate, "Updated", comment, (copyFileToDB && !toBig));					
				}
				else
				{					
					this.db.AddFileEvent(fi, creationDate, "Created", comment, (copyFileToDB && !toBig));
				}

				// Only files that were stored in full and that came from the service go on the
				// notification list.
				this.AddRecentFile(fi.FileNameAndPath(), !toBig && updatedByService);
			}
			catch (Exception ex)
			{
				Utils.Log("AddNewFile", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Differs from AddNewFile: there is no size check, any positive gap between creation and
		/// last write splits the events, a copy is always requested, and nothing goes on the
		/// notification list. One try wraps the whole loop, so the first failure skips the
		/// remaining paths.
		/// </summary>
		public void AddNewFiles(List<string> files)
		{
            try
            {
                isWorking++;
                foreach (string file in files)
                {
                    string folder = Path.GetDirectoryName(file);
                    string fileName = Path.GetFileName(file);

                    FileInfoInternal fi = this.db.GetFile("", folder, fileName);
                    if (fi != null)
                    {
						if (fi.deleted)
                            this.db.UnDeleteFile(fi, DateTime.Now, true);
                        continue;
                    }

                    fi = this.db.AddFile(folder, fileName);

                    DateTime creationDate = File.GetCreationTime(fi.FileNameAndPath());
                    DateTime modDate = File.GetLastWriteTime(fi.FileNameAndPath());


                    if (modDate > creationDate)
                    {
                        this.db.AddFileEvent(fi, creationDate, "Created", "", false);
                        this.db.AddFileEvent(fi, modDate, "Updated", "", true);        
                    }
                    else
                    {
                        this.db.AddFileEvent(fi, creationDate, "Created", "", true);
					}
                }
            }
            catch (Exception ex)
            {
                Utils.Log("AddNewFiles", ex.Message);
            }
            finally
            {
                isWorking--;
            }
		}

        public void AddNewFoldersToAllFolders()
        {
            try
            {
                isWorking++;
                //read subFolder that have been included but not the subFolders
                List<FolderInfo> folders = this.GetIncludedFolders();
                // The folder name list and the excluded-folder list are read once and shared by
                // every folder in the loop.
                List<string> foundFolders = this.db.GetFolderNames();
				List<string> excludedFolders = null;
                    
                foreach (FolderInfo folderInfo in folders)
                {
                    try
                    {
                        // Only included folders that also include their subfolders, and whose
                        // directory changed after mLastUpdate, are scanned for new subfolders.
                        if (folderInfo.includeSubfolders)
                        {
                            DateTime changedDate = Directory.GetLastWriteTime(folderInfo.name);
                            if (changedDate > this.mLastUpdate)
                            {
                                this.AddNewFoldersToFolder(folderInfo, foundFolders, true, false, ref excludedFolders);
                            }
                            // This service check sits inside the includeSubfolders block, so
                            // folders without that flag never trigger it.
                            if (this.callerIsService && (this.IsClientRunning() || this.db.HasDBBeenLockedRecently()))
                                break;
                        }

                    }
                    catch (Exception ex)
                    {
                        Utils.Log("AddNewFoldersToAllFolders", ex.Message);
                    }

                }
            }
            catch (Exception ex)
            {
                Utils.Log("AddNewFoldersToAllFolders", ex.Message);
                throw;
            }
            finally
            {
                isWorking--;
            }
        }
        
		private bool AddNewFoldersToFolder(FolderInfo parentFolderInfo, List<String> foldersInDB, bool recursive, bool update, ref List<string> excludedFolders)
		{
			try
			{
				// A null or non-recursive parent adds nothing and reports false.
				if (parentFolderInfo == null || ! parentFolderInfo.includeSubfolders)
                    return false;

                if (foldersInDB == null)
                    foldersInDB = this.db.GetFolderNames();

				bool foundNew = false;
				
				string[] directories = Directory.GetDirectories(parentFolderInfo.name);
				foreach (string directory in directories)
				{
					try
					{
                        // A subdirectory is added only when its slash-terminated path is not in
                        // foldersInDB, it is not excluded, and CheckIfFolderIsOk accepts it.
                        // foldersInDB is not extended with the new folders.
                        if (!foldersInDB.Contains(Utils.IncludeTrailingSlash(directory))
                            && (!this.db.InExcludedFolders(directory, ref excludedFolders)) 
                            && this.CheckIfFolderIsOk(directory) )
						{
							foundNew = true;
							// The new folder is added with includeSubFolders true, and update
							// decides whether its files are scanned at once.
							this.AddNewFolder(directory, true, update);
							// Recursion goes through the public overload by path, which looks the
							// new folder up again before scanning it.
							if (recursive)
								this.AddNewFoldersToFolder(directory, foldersInDB, true, update);
						}
					}
					catch (Exception ex)
					{
						Utils.Log("AddNewFoldersToFolder", ex.Message);
					}

				}
				// True when this level added at least one folder; additions made only by the
				// recursive calls are not counted.
				return foundNew;
			}
			catch (Exception ex)
			{
				Utils.Log("AddNewFoldersToFolder", ex.Message);
				throw;
			}
		}

		

        public bool IsFolderIncludedInDB(string folder)
        {
            try
            {
				FolderInfo fi = this.db.GetFolder(folder);
				// A folder unknown to the store counts as not included.
				if (fi == null)
					return false;

				return fi.includeThisFolder;
			}
            catch (Exception ex)
            {
                Utils.Log("IsFolderIncludedInDB", ex.Message);
                throw;
            }
        }

        public bool IsFileIncludedInDB(string file)
        {
            try
            {
				return true;
            }
            catch (Exception ex)
            {
                Utils.Log("IsFileIncludedInDB", ex.Message);
                throw;
            }
        }

        public bool HasSubfolderIncludedInDB(string folder)
        {
            try
            {
                return this.db.TreeContainsIncludedFolderOrFile(folder);
            }
            catch (Exception ex)
            {
                Utils.Log("HasSubfolderIncludedInDB", ex.Message);
                // Errors are treated as no included folder or file below.
                return false;
            }
        }

        /// <summary>
        /// Scanns a Folder and adds all subfolders to the parentFolder
        /// </summary>
        /// <param name="parentFolder">Parent Folder</param>
        /// <param name="foldersInDB">List of Folders in the DB or null to avoid overhead of getting this folders</param>
        /// <param name="recursive">false, to avoid updating subfolders too</param>
        /// <param name="update">false, to avoid updating files in subfolders too</param>
        public bool AddNewFoldersToFolder(string parentFolder, List<String> foldersInDB, bool recursive, bool update)
        {
            try
            {
                isWorking++;
                FolderInfo folderInfo;
                try
                {					
                    // An unknown parentFolder gives a null FolderInfo, for which the private
                    // overload returns false.
                    folderInfo = this.db.GetFolder(parentFolder);
                }
                catch (Exception ex)
                {
                    Utils.Log("AddNewFoldersToFolder", ex.Message);
                    throw;
                }

				List<string> excludedFolders = null;
                // A fresh excluded-folder list is loaded by the store and shared across the whole
                // recursive scan.
                return this.AddNewFoldersToFolder(folderInfo, foldersInDB, recursive, update, ref excludedFolders);
            }
            finally
            {
                isWorking--;
            }
        }

		public void AddNewFolder(string folder, bool includeSubFolders, bool update)
		{			
			try
			{
                isWorking++;
                try
                {
                    //Check if I have access
                    Directory.GetDirectories(folder);
                }
                catch
                {
                    return;
                }

				// Folders inside the DB folder are refused, so the store's own copies are not
				// tracked.
				if (folder.StartsWith(UserSettings.DBFolder))
					return;
				
                    try
                    {
                        // The "Included" event is dated with the directory's creation time, not
                        // the time it was added.
                        FolderInfo folderInfo = this.db.AddFolder(folder, includeSubFolders, true);

						//Add file event (creation)
                        DateTime creationDate = Directory.GetCreationTime(folderInfo.name);

                        this.db.AddFolderEvent(folderInfo, creationDate, "Included", "Added to History Explorer");
                    }
                    catch (Exception ex)
                    {
                        Utils.Log("AddNewFolder", ex.Message);
                        throw;
                    }
                if (update)
                {
                    // Files are stored with copies but marked as not from the service, so none go
                    // on the notification list.
                    this.AddNewFilesToFolder(folder, true, false);
                }
            }
            finally
            {
                isWorking--;            
            }
		}

        public void AddNewFolders(List<string> folders, bool includeSubFolders)
        {
            try
            {
                // No isWorking change and no file scan here; the first failure stops the remaining
                // folders and is rethrown.
                foreach (string folder in folders)
                {
					if (this.CheckIfFolderIsOk(folder))
					{
						FolderInfo folderInfo = this.db.AddFolder(folder, includeSubFolders, true);

						//Add file event (creation)						
						DateTime creationDate = Directory.GetCreationTime(folderInfo.name);
						this.db.AddFolderEvent(folderInfo, creationDate, "Included", "Added to History Explorer");
					}
                }
            }
            catch (Exception ex)
            {
                Utils.Log("AddNewFolders", ex.Message);
                throw;
            }
        }

        public List<string> GetAddableFolders(string folder, bool includeSubFolders)
        {
            try
            {
                List<string> result = new List<string>();
                // The folder itself comes first, followed by the subdirectories
                // Utils.GetDirectories returns; nothing is filtered here.
                result.Add(folder);

                if (includeSubFolders)
                {
                    result.AddRange(Utils.GetDirectories(folder, true));
                }
                return result;
            }
            catch (Exception ex)
            {
                Utils.Log("GetAddableFolders", ex.Message);
                throw;
            }
        }

		private bool CheckIfFolderIsOk(string folder)
		{
			bool isDenied = false;

			// If the parent was denied earlier, this folder is denied without an access check. A
			// denied folder is cached with a trailing slash, so each level of a denied subtree is
			// refused in turn; the cache is never cleared here.
			isDenied = alreadyDeniedFolders.Contains(Utils.IncludeTrailingSlash(Utils.GetParentFolder(folder)));
			if (!isDenied)
			{
				//Check if I have access
				try
				{
					Directory.GetDirectories(folder);
				}
				catch
				{
					isDenied = true;
				}
			}

			// Folders under the DB folder are always denied.
			isDenied = (isDenied || folder.StartsWith(UserSettings.DBFolder));

			DirectoryInfo di = new DirectoryInfo(folder);
			// The conditional operator binds last, so the result is "allowed" only when nothing
			// above denied it and each set attribute (encrypted, hidden, system, temporary) has
			// its include setting turned on. A hidden folder with IncludeHiddenFolders off is
			// denied.
			isDenied = !isDenied
				&& ((UserSettings.IncludeEncryptedFolders || ((di.Attributes & FileAttributes.Encrypted) == 0))
				   && ((UserSettings.IncludeHiddenFolders || ((di.Attributes & FileAttributes.Hidden) == 0))
				   && ((UserSettings.IncludeSystemFolders || ((di.Attributes & FileAttributes.System) == 0))
				   && (UserSettings.IncludeTemporaryFolders || ((di.Attributes & FileAttributes.Temporary) == 0))))) ? false : true;

			if (isDenied)
			{
				alreadyDeniedFolders.Add(Utils.IncludeTrailingSlash(folder));
				Utils.Log("CheckIfFolderIsOk", "Folder Denied: " + folder);
			}

			return !isDenied;
		}

        public List<string> GetAddableFiles(string folder, ref long fileSizes)
        {
            List<string> addableFiles = new List<string>();

			// A denied folder gives an empty list and leaves fileSizes unchanged.
			if (!this.CheckIfFolderIsOk(folder))
				return addableFiles; 

			try
			{
				//file-extensions
				List<string> endings = null;
				List<string> includedFiles = null;
				List<string> excludedFiles = null;

				string[] files = Directory.GetFiles(folder);
				string fileName;
				long newFileSize;
				bool show;
				foreach (string file in files)
				{
					try
					{
						fileName = Path.GetFileName(file);
						newFileSize = this.IsFileToBig(folder, fileName);

						//file-extensions
						show = this.ShouldWeIncludeThisFile(folder, fileName, ref endings, ref excludedFiles, ref includedFiles);
						// Too-big or unreadable files (-1) are left out. fileSizes is added to and
						// never reset, so a caller can total several folders with one variable.
						if (show && newFileSize >= 0)
						{
							addableFiles.Add(file);
							fileSizes += newFileSize;
						}
					}
					catch (Exception ex)
					{
						Utils.Log("GetAddableFiles", ex.Message);
					}
				}
			}
			catch (Exception ex)
			{
				Utils.Log("GetAddableFiles", ex.Message);
			}
			return addableFiles;
		}
		#endregion
        #region Update
		#region Check For Deletions
		/// <summary>
		/// Mean as UpdateAllFilesForDeletions
		/// </summary>
        public void CheckForDeletedFilesFromIncludes()
        {
            try
            {
                List<FileInfoInternal> fileInfos = this.db.GetFileInfoIncludes();

                
                foreach (FileInfoInternal fi in fileInfos)
                {
					// Records already marked deleted are skipped, so repeated passes do not add a
					// second deletion.
					if (!fi.deleted && !File.Exists(fi.FileNameAndPath()))
                        db.AddDeleteFileInfo(fi, DateTime.Now);
                }
                fileInfos.Clear();
                fileInfos = null;
            }
            catch (Exception ex)
            {
                Utils.Log("CheckForDeletedFilesFromIncludes", ex.Message);
                throw;
            }
        }

        public void CheckForDeletedFilesInAllFolders()
        {				
            try
            {
					// Every known folder is considered, included or not, but those whose
					// last-write time is not after mLastUpdate are skipped.
					List<FolderInfo> folders = this.GetFolders();
					foreach (FolderInfo folderInfo in folders)
					{
						try
						{
							DateTime changedDate = Directory.GetLastWriteTime(folderInfo.name);
							if (changedDate > this.mLastUpdate)
                            {
								this.CheckForDeletedFilesInFolder(folderInfo.name);
                            }
						}
						catch (Exception ex)
						{
							Utils.Log("CheckForDeletedFilesInAllFolders", ex.Message);
						}
						if (this.callerIsService && (this.IsClientRunning() || this.db.HasDBBeenLockedRecently()))
							break;
					}
            }
            catch (Exception ex)
            {
                Utils.Log("CheckForDeletedFilesInAllFolders", ex.Message);
                throw;
            }
        }

        public void CheckForDeletedFilesInFolder(string folder)
        {
            try
            {
                List<FileInfoInternal> fileInfos = this.db.GetFiles(folder);

                //file-extensions
                List<string> includedFiles = null;
                List<string> includedEnds = null;
                List<string> excludedFiles = null;
                string fileName;

                foreach (FileInfoInternal fi in fileInfos)
                {
                    try
                    {
						// Files already marked deleted are left as they are.
						if (fi.deleted)
							continue;

                        if (!File.Exists(fi.FileNameAndPath()))
                        {
                            this.db.AddDeleteFileInfo(fi, DateTime.Now);
                        }
                        else
                        {
                            //file-extensions
                            fileName = fi.FileNameAndPath();
                            // A file that still exists but no longer passes the filters is removed
                            // permanently with its whole history, not marked deleted.
                            if (!this.ShouldWeIncludeThisFile(Utils.GetParentFolder(fileName), Path.GetFileName(fileName), ref includedEnds, ref excludedFiles, ref includedFiles))
                                this.DeleteFilePermenently(fileName);
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.Log("CheckForDeletedFilesInAllFolders", ex.Message);
                    }
                }
                fileInfos.Clear();
                fileInfos = null;
            }
            catch (Exception ex)
            {
                Utils.Log("CheckForDeletedFilesInFolder", ex.Message);
                throw;
            }
        }
        #endregion

        #region Check For Included Folders 
        public void CheckForDeletedFoldersInAllFolders()
        {
            try
            {
                List<FolderInfo> folders = this.GetFolders();

                foreach (FolderInfo folderInfo in folders)
                {
                    try
                    {
						// Only included folders are checked for deletion; the service check still
						// runs after every folder.
						if (folderInfo.includeThisFolder)
						{
							this.CheckIfFolderDeleted(folderInfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.Log("CheckForDeletedFoldersInAllFolders", ex.Message);
                    }
                    if (this.callerIsService && (this.IsClientRunning() || this.db.HasDBBeenLockedRecently()))
                        break;
                }
            }
            catch (Exception ex)
            {
                Utils.Log("CheckForDeletedFoldersInAllFolders", ex.Message);
                throw;
            }
        }

		private List<FolderInfo> GetFolders()
		{
				try
			{
					return this.db.GetFolders();
			}
			catch (Exception ex)
			{
				Utils.Log("GetFolders", ex.Message);
				throw;
			}
		}

		public bool CheckForDeletedFoldersInFolder(string folder)
		{
			try
			{
				bool foundDeletion = false;

				List<FolderInfo> folders = this.db.GetSubFolders(folder);

				foreach (FolderInfo folderInfo in folders)
				{
                    try
                    {
						if (folderInfo.includeThisFolder)
						{
							// The check is called before the OR so every subfolder is still
							// checked after a deletion was found; putting foundDeletion first
							// would short-circuit the rest.
							foundDeletion = this.CheckIfFolderDeleted(folderInfo) || foundDeletion;
						}
                    }
                    catch (Exception ex)
                    {
                        Utils.Log("CheckForDeletedFoldersInFolder1", ex.Message);
                    }
				}
				return foundDeletion;
			}
			catch (Exception ex)
			{
				Utils.Log("CheckForDeletedFoldersInFolder", ex.Message);
				throw;
			}

		}

		private bool CheckIfFolderDeleted(FolderInfo folderInfo)
		{
				try
			{
				// A folder already marked deleted is not reported again.
				if (folderInfo.deleted)
					return false;

					if (!Directory.Exists(folderInfo.name))
					{
						// A "Deleted" event is written, then the flag is saved, so the next pass
						// skips the folder.
						db.AddFolderEvent(folderInfo, DateTime.Now, "Deleted", "");
						folderInfo.deleted = true;
						db.UpdateFolderInfo(folderInfo);
						return true;
					}
			}
			catch (Exception ex)
			{
				Utils.Log("CheckIfFolderDeleted", ex.Message);
				throw;
			}

			return false;
		}		
		#endregion
        #endregion
       
        #region File Hits		
		#region Copy From or To DB
		public string CopyFileVersionToTmpPath(FileEventInfo fileEventObj, string fileName)
		{
			try
			{
				// The version is copied under fileName into the system temp folder.
				return this.CopyFileVersionToPath(fileEventObj, Path.GetTempPath(), fileName);
			}
			catch (Exception ex)
			{
				Utils.Log("CopyFileVersionToTmpPath", ex.Message);
				throw;
			}
		}
		
		public string CopyFileVersionToPath(FileEventInfo fileEventObj, string path, string fileName)		
		{			
			try
			{
				FileEventInfoInternal fileEvent = this.db.GetFileEvent(fileEventObj.id);
				// An event without a stored copy gives "" and copies nothing.
				if (fileEvent.fileInDB == "")
					return "";

				string srcPath = Utils.GetDBFilesFolder() + fileEvent.fileInDB; 
				string destFile = Utils.IncludeTrailingSlash(path) + fileName;

				if (File.Exists(destFile))
				{
					try
					{
						File.Delete(destFile);
					}
					catch
					{
						// If an existing destination file cannot be deleted, its path is returned
						// without copying, so the caller gets whatever file was already there.
						return destFile;
					}
				}
				File.Copy(srcPath, destFile, true);
				// Access is granted on the copy only after it succeeds.
				Utils.GiveUserAccess(destFile);
				return destFile;
			}
			catch (Exception ex)
			{
				Utils.Log("CopyFileVersionToPath", ex.Message);
				throw;
			}
		}
		#endregion

        #region CalculateDBSize
        public bool DataBaseTooBig()
        {
            long dbSize = this.CalculateDBSize();
            long maxDBSize = UserSettings.MaxDBSize;

            // Both sides are in whole megabytes. GetAllSizes of 524,800,000 bytes gives 500, which
            // is not too big for a MaxDBSize of 500 because the comparison is strict.
            return dbSize > maxDBSize;
        }

        public long CalculateDBSize()
        {
            // Integer division rounds down to whole megabytes.
            return (this.db.GetAllSizes() / 1024 / 1024);            
        }
        #endregion

        #region Setting
		public string GetSetting(string key)
		{
			try
			{
                return this.db.GetSetting(key);
			}
			catch (Exception ex)
			{
				Utils.Log("GetSetting", ex.Message);
				throw;
			}
		}

        public void SetSetting(string key, string val)
        {
            try
            {
                this.db.SetSetting(key, val);
            }
            catch (Exception ex)
            {
                Utils.Log("GetSetting", ex.Message);
                throw;
            }
        }
        #endregion

		private bool IsClientRunning()
		{
            try
			{
                // A client is taken as running whenever this lock file exists in the data folder;
                // any error counts as not running.
                string lockFile = Path.Combine(Utils.GetDataFolder(), "LockFile.tmp");
				return File.Exists(lockFile);
			}
			catch { }
			return false;
		}

		public void UpdateDatabase()
		{
            // With pauseMilliseconds at zero, the sleeps between steps only yield the thread.
            int pauseMilliseconds = 0;

            // The service does nothing at all while a client runs or the store was locked
            // recently.
            if (this.callerIsService && (this.IsClientRunning() || this.db.HasDBBeenLockedRecently()))
                return;
			try
			{				
				isWorking++;
					
				// The start time, not the end time, is saved, so changes made during the run still
				// count as newer on the next run.
				DateTime start = DateTime.Now;
                try
                {
                    // Each pass has its own try so one failing pass does not stop the later ones.
                    // Folder passes run first, so folders they add are already in the store when
                    // the file passes read the folder list.
                    this.CheckForDeletedFoldersInAllFolders();
                }
                catch (Exception ex)
                {
                    Utils.Log("UpdateDatabase", ex.Message);
                }
				
                Thread.Sleep(pauseMilliseconds);
                if (this.callerIsService && (this.IsClientRunning() || this.db.HasDBBeenLockedRecently()))
                    return;
                try
                {
                    this.AddNewFoldersToAllFolders();
                }
                catch (Exception ex)
                {
                    Utils.Log("UpdateDatabase", ex.Message);
                }

                Thread.Sleep(pauseMilliseconds);
                if (this.callerIsService && (this.IsClientRunning() || this.db.HasDBBeenLockedRecently()))
                    return;
                try
                {
                    this.CheckForDeletedFilesInAllFolders();
                }
                catch (Exception ex)
                {
                    Utils.Log("UpdateDatabase", ex.Message);
                }

                Thread.Sleep(pauseMilliseconds);
                if (this.callerIsService && (this.IsClientRunning() || this.db.HasDBBeenLockedRecently()))
                    return;
                try
                {
                    this.AddNewFilesToAllFolders();
                }
                catch (Exception ex)
                {
                    Utils.Log("UpdateDatabase", ex.Message);
                }

                Thread.Sleep(pauseMilliseconds);
                if (this.callerIsService && (this.IsClientRunning() || this.db.HasDBBeenLockedRecently()))
                    return;
                try
                {
                    this.UpdateFilesInAllFolders();
                }
                catch (Exception ex)
                {
                    Utils.Log("UpdateDatabase", ex.Message);
                }

                Thread.Sleep(pauseMilliseconds);
                if (this.callerIsService && (this.IsClientRunning() || this.db.HasDBBeenLockedRecently()))
                    return;
                try
                {
                    this.CheckForDeletedFilesFromIncludes();
                }
                catch (Exception ex)
                {
                    Utils.Log("UpdateDatabase", ex.Message);
                }

                Thread.Sleep(pauseMilliseconds);
                if (this.callerIsService && (this.IsClientRunning() || this.db.HasDBBeenLockedRecently()))
                    return;
                try
                {
                    this.AddNewFilesFromIncludes(true);
                }
                catch (Exception ex)
                {
                    Utils.Log("UpdateDatabase", ex.Message);
                }

                Thread.Sleep(pauseMilliseconds);
                if (this.callerIsService && (this.IsClientRunning() || this.db.HasDBBeenLockedRecently()))
                    return;
                try
                {
                    this.UpdateFilesFromIncludes(true);
                }
                catch (Exception ex)
                {
                    Utils.Log("UpdateDatabase", ex.Message);
                }

                Thread.Sleep(pauseMilliseconds);
                if (this.callerIsService && (this.IsClientRunning() || this.db.HasDBBeenLockedRecently()))
                    return;

				// The setting is written only when no service check stopped the run early;
				// mLastUpdate in memory is left unchanged.
				this.SetSetting("Last Update", start.ToString());
			}
			catch (Exception ex)
			{
				Utils.Log("UpdateDatabase", ex.Message);
				throw;
			}
			finally
			{
                isWorking--;
			}
		}

        private List<FileEventInfoInternal> GetFileEventsWithFiles()
        {
            List<FileEventInfoInternal> fileEventsWithFiles = new List<FileEventInfoInternal>();

            List<FileInfoInternal> fileInfos = this.db.GetAllFiles();

            string path = Utils.GetDBFilesFolder();

            foreach (FileInfoInternal fi in fileInfos)
            {
                // Events are collected per file in the store's order, so one file's events sit
                // next to each other; CleanDatabase relies on this when it compares neighbours.
                List<FileEventInfoInternal> fileEvents = this.db.GetFileEvents(fi);

                foreach (FileEventInfoInternal fei in fileEvents)
                {
                    if (fei.fileInDB == "")
                        continue;
                    
                    string fullFileName = Path.Combine(path, fei.fileInDB);
                    if (!File.Exists(fullFileName))
                    {
						//something wrong here
						fei.fileInDB = "";
						// A missing copy has its fileInDB cleared and the event is left out of the
						// result.
						this.db.UpdateFileEvent(fei);
						continue;
					}

                    fileEventsWithFiles.Add(fei);
                }
            }
            fileInfos.Clear();
            fileInfos = null;

            return fileEventsWithFiles;
        }

		public void CleanDatabase(bool calledByService)
		{
			try
			{
                isWorking++;
				long maxSize = 0;
				DateTime minTime = DateTime.Now;
				// Starts at the current tick count as a very large value, so the first real
				// spacing found replaces it.
				long minSpacing = DateTime.Now.Ticks;
                string path = Utils.GetDBFilesFolder();

                List<FileEventInfoInternal> fileEventsWithFiles = this.GetFileEventsWithFiles();
                foreach (FileEventInfoInternal fei in fileEventsWithFiles)
                {
                    FileInfo file = new FileInfo(Path.Combine(path, fei.fileInDB));
                    if (file.Length > maxSize)
                        maxSize = file.Length;

                    if (fei.eventTime < minTime)
                        minTime = fei.eventTime;

                    // Spacing is only measured between two neighbouring events of the same file.
                    int iFe = fileEventsWithFiles.IndexOf(fei);
                    if (iFe < fileEventsWithFiles.Count - 1 && fileEventsWithFiles[iFe].fileID == fileEventsWithFiles[iFe+1].fileID)
                    {
						TimeSpan ts = fileEventsWithFiles[iFe + 1].eventTime.Subtract(fei.eventTime);
                        // The gap to the next version is divided by one plus the earlier version's
                        // age in days, so old close pairs count as closer. Two versions 2 hours
                        // apart, the earlier 3 days old, give a spacing of 30 minutes in ticks.
                        long spacing = ts.Ticks / (1 + DateTime.Now.Subtract(fei.eventTime).Days);

                        if (spacing < minSpacing)
                            minSpacing = spacing;
                    }

                }

                // At most a tenth of the copies, plus one, are deleted per call: 25 copies give 25
                // / 10 + 1 = 3.
                int eventCountToDel = fileEventsWithFiles.Count / 10 + 1;
				
                foreach (FileEventInfoInternal fei in fileEventsWithFiles)
                {
                    if (eventCountToDel <= 0)
                        break;

                    bool delete = false;

                    FileInfo file = new FileInfo(Path.Combine(path, fei.fileInDB));
                    // Copies larger than 95% of the largest stored copy qualify.
                    if (file.Length > maxSize * 0.95)
                        delete = true;

                    // Events before the earliest time plus 90% of the span to now qualify. With
                    // the earliest event 100 days ago, every copy older than 10 days qualifies.
                    if (fei.eventTime < minTime.AddDays(DateTime.Now.Subtract(minTime).Days * 0.9))
                        delete = true;

                    int iFe = fileEventsWithFiles.IndexOf(fei);
					if (iFe < fileEventsWithFiles.Count - 1 && fileEventsWithFiles[iFe].fileID == fileEventsWithFiles[iFe + 1].fileID)
                    {
						TimeSpan ts = fileEventsWithFiles[iFe + 1].eventTime.Subtract(fei.eventTime);
                        long spacing = ts.Ticks / (1 + DateTime.Now.Subtract(fei.eventTime).Days);
                        // Copies whose spacing is within 1.2 times the smallest spacing found also
                        // qualify.
                        if (spacing < minSpacing * 1.2)
							delete = true;
                    }
                    if (delete)
                    {
                        // The list is walked in order and qualifying copies are deleted until the
                        // quota runs out; event rows stay with an empty fileInDB.
                        DeleteFileEvent(fei);
                        eventCountToDel--;
                    }
                }
				if (calledByService)
				{
					// The store's cleaned flag is set only when the service ran the cleanup.
					this.db.SetDataBaseWasCleaned(true);
				}
			}
			catch (Exception ex)
			{
				Utils.Log("CleanDatabase", ex.Message);
				throw;
			}
			finally
			{
                isWorking--;
			}
        }
        #region UpdateFolder
        public void UpdateFolder(string folder, bool copyFilesToDB, bool updatedByService)
        {
            try
            {
                isWorking++;
                // The callback is optional: it is called only when one was set.
                if (Data.CallBackFunctionWhenWorking != null)
                    Data.CallBackFunctionWhenWorking();

                // A missing or unknown folder ends the call here, after the callback and before
                // any service mark.
                if (!Directory.Exists(folder))
                    return;

                FolderInfo folderInfo = this.db.GetFolder(folder);
                if (folderInfo == null)
                    return;

                // An included folder gets the full sequence: subfolder deletions and additions
                // (only with includeSubfolders), then deleted, new and changed files. Each step
                // swallows its own errors without a log.
                if (folderInfo.includeThisFolder)
                {
                    if (folderInfo.includeSubfolders)
                    {
                        try
                        {
                            this.CheckForDeletedFoldersInFolder(folder);
                        }
                        catch { }

                        try
                        {
                            this.AddNewFoldersToFolder(folder, null, true, false);
                        }
                        catch { }
                    }
                    try
                    {
                        this.CheckForDeletedFilesInFolder(folder);
                    }
                    catch { }

                    try
                    {
                        this.AddNewFilesToFolder(folder, copyFilesToDB, updatedByService);
                    }
                    catch { }


                    try
                    {
                        this.UpdateFilesInFolder(folder, copyFilesToDB, updatedByService);
                    }
                    catch { }
                }                
                else
                {
                    try
                    {
                        this.CheckForDeletedFilesInFolder(folder);
                    }
                    catch { }

                    try
                    {
                        this.UpdateFilesInFolder(folder, copyFilesToDB, updatedByService);
                    }
                    catch { }
                }
				if (updatedByService)
					this.db.UpdatedByService(folder);

            }
            catch (Exception ex)
            {
                Utils.Log("UpdateFolder", ex.Message);
                throw;
            }
            finally
            {
                isWorking--;
            }
        }

        public bool UpdateSubFolders(string folder, bool copyFilesToDB, bool updatedByService)
        {
            try
            {
                isWorking++;

                if (!Directory.Exists(folder))
                    return false;

                FolderInfo folderInfo = this.db.GetFolder(folder);
                bool changesMade = false;
				// New subfolders are looked for only in included folders that include subfolders;
				// deleted subfolders are checked in every case.
				if (folderInfo != null && folderInfo.includeThisFolder)
                {
                    if (folderInfo.includeSubfolders)
                    {
							changesMade = this.AddNewFoldersToFolder(folder, null, true, false);
                    }
                }
				// The check is called before the OR so it runs even after additions were found.
				changesMade = this.CheckForDeletedFoldersInFolder(folder) || changesMade;

				if (updatedByService)
				{
					// The service mark is set only when something changed.
					if (changesMade)
						this.FolderUpdatedByService(folder);
				}
				return changesMade;
            }
            catch (Exception ex)
            {
                Utils.Log("UpdateSubFolder", ex.Message);
                throw;
            }
            finally
            {
                isWorking--;
            }
        }
		
		public void FolderUpdatedByService(string folder)
		{
			db.UpdatedByService(folder);
		}

		public bool DoesFolderNeedUpdate(string folder)
		{
			bool doesNeedUpdate = false;
			try
			{
				List<string> folders = db.GetFoldersUpdatedByService();
				foreach (string f in folders)
				{
					// A prefix match: asking for "A\" matches a mark "A\B\". Only the first match
					// is handled, and it is cleared through SetFolderDoesNotNeedUpdate, so this
					// call consumes the mark rather than just reading it.
					if (f.StartsWith(folder))
					{
						doesNeedUpdate = true;
						this.SetFolderDoesNotNeedUpdate(f);
						break;
					}
				}

                return doesNeedUpdate;
			}
			catch (Exception ex)
			{
				// Errors count as no update needed.
				Utils.Log("DoesFolderNeedUpdate", ex.Message);
			}

			return doesNeedUpdate;
		}

		public void ServicePreventWork(bool stop)
		{
			try
			{
				db.ServicePreventWork(stop);
			}
			catch (Exception ex)
			{
				Utils.Log("ServiceDontWork", ex.Message);
			}
		}

		public bool ServiceWorkPrevented()
		{
			try
			{
				return db.ServiceWorkPrevented();
			}
			catch (Exception ex)
			{
				Utils.Log("ServiceWorkPrevented", ex.Message);
			}
			// Errors count as work not prevented.
			return false;
		}

        public void SetFolderDoesNotNeedUpdate(string folder)
        {
            try
            {
                List<string> folders = db.GetFoldersUpdatedByService();
                if (folders != null && folders.Count > 0)
                {
                    // With marks "A\", "A\B\" and "C\" and folder "A\", every mark is cleared and
                    // only "C\" is added back.
                    db.ClearUpdatedByService();
                    // Only this folder and its subfolders are done; the other folders stay marked.
                    foreach (string f in folders)
                        if (!f.StartsWith(folder))
                            db.UpdatedByService(f);
                }
            }
            catch (Exception ex)
            {
                Utils.Log("SetFolderDoesNotNeedUpdate", ex.Message);
            }
		}
		#endregion
		
		#region Basic Tasks
		public void EmptyDatabase()
        {
            try
            {
					// The list includes subfolders as well, so each folder is removed on its own
					// iteration without recursion; one failure is logged and the others continue.
					List<string> folders = this.GetAllFolderNames(false);
					foreach (string folder in folders)
					{
						try
						{
							this.DeleteFolderPermenently(folder, false);
						}
						catch (Exception ex)
						{
							Utils.Log("EmptyDatabase", ex.Message);
						}
					}
            }
            catch (Exception ex)
            {
                Utils.Log("EmptyDatabase", ex.Message);
                throw;
            }
        }

		public List<string> GetFileEndingFilters(string groupName)
		{
			try
			{
				// ShouldWeIncludeThisFile asks for the group "".
				return this.db.GetFileEndingFilters(groupName);
			}
			catch (Exception ex)
			{
				Utils.Log("GetFileEndingFilters", ex.Message);
				throw;
			}
		}
		
		public void AddFilter(string filter, string group)
		{
			try
			{
				// Unlike the filter-group setters, the filter edits below log and rethrow.
				this.db.AddFilter(filter, group);
			}
			catch (Exception ex)
			{
				Utils.Log("AddFilter", ex.Message);
                throw;
			}
		}
		
		public void RemoveFilter(string filter)
		{
			try
			{
				this.db.RemoveFilter(filter);
			}
			catch (Exception ex)
			{
				Utils.Log("RemoveFilter", ex.Message);
                throw;
			}
		}
		
		public void ClearAllFilters()
		{
			try
			{
				this.db.ClearAllFilters();
			}
			catch (Exception ex)
			{
				Utils.Log("ClearAllFilters", ex.Message);
                throw;
			}
		}
		
		public bool HasIncludedFoldersChanged()
		{
			try
            {
                return this.db.HasIncludedFoldersChanged();
			}
			catch (Exception ex)
			{
				Utils.Log("HasIncludedFoldersChanged", ex.Message);
				throw;
			}
		}

		public bool HasDataBaseBeenCleaned()
		{
			try
			{
                // Errors count as not cleaned.
                return this.db.HasDataBaseBeenCleaned();
			}
			catch (Exception ex)
			{
				Utils.Log("HasDataBaseBeenCleaned", ex.Message);
			}
			return false;
		}

        public void SetIncludedFoldersChanged(bool changed)
        {
            try
            {
                this.db.SetIncludedFoldersChanged(changed);
            }
            catch (Exception ex)
            {
                Utils.Log("SetIncludedFoldersChanged", ex.Message);
                throw;
            }
        }

		public void SetDataBaseWasCleaned(bool cleaned)
		{
			try
			{
				this.db.SetDataBaseWasCleaned(cleaned);
			}
			catch (Exception ex)
			{
				Utils.Log("SetDataBaseWasCleaned", ex.Message);
				throw;
			}
		}

		public void UndeleteFolder(string folder)
		{
			try
			{
				if (!Directory.Exists(folder))
				{
					// A missing directory is recreated and the user is given access before the
					// record is changed.
					Directory.CreateDirectory(folder);
					Utils.GiveUserAccess(folder);
				}

				// Expects the folder to be known to the store; an "Undeleted" event is added only
				// when the record was marked deleted.
				FolderInfo folderInfo = this.db.GetFolder(folder);
				if (folderInfo.deleted)
				{
					folderInfo.deleted = false;
					this.db.UpdateFolderInfo(folderInfo);
					this.db.AddFolderEvent(folderInfo, DateTime.Now, "Undeleted", "");
				}
			}
			catch (Exception ex)
			{
				Utils.Log("UndeleteFolder", ex.Message);
				throw;
			}
		}

		public void MoveFolder(string oldFolder, string newFolder, bool updatedByService)
		{
			try
			{
                isWorking++;
				FolderInfo folderInfo = this.db.GetFolder(oldFolder);
				if (folderInfo != null)
				{
					// The record is renamed in place, so its id and event history stay with the
					// new path.
					folderInfo.name = Utils.IncludeTrailingSlash(newFolder);
                    this.db.UpdateFolderInfo(folderInfo);

					string eventComment;
					// Same parent means a rename, and the comment names only the last path parts;
					// otherwise the comment gives both full paths.
					if (Utils.GetParentFolder(oldFolder) == Utils.GetParentFolder(newFolder))
						eventComment = "Folders name changed from \"" + Utils.GetLastFolderNameFromPath(oldFolder) + "\" to \"" + Utils.GetLastFolderNameFromPath(newFolder) + "\"";
					else
						eventComment = "Folder moved from \"" + oldFolder + "\" to \"" + newFolder + "\"";

					this.db.AddFolderEvent(folderInfo, DateTime.Now, "Renamed", eventComment);
					if (updatedByService)
					{
						// Both parents and both paths are marked for the client as updated by the
						// service.
						db.UpdatedByService(Utils.GetParentFolder(oldFolder));
						db.UpdatedByService(Utils.GetParentFolder(newFolder));

						db.UpdatedByService(oldFolder);
						db.UpdatedByService(newFolder);
					}
				}
			}
			catch (Exception ex)
			{
				Utils.Log("MoveFolder", ex.Message);
				throw;
            }
            finally
            {
                isWorking--;
			}
		}

		public void MoveFile(string oldFile, string newFile, bool updatedByService)
	    { 
			try
			{
				FileInfoInternal fileInfo = this.db.GetFile(oldFile);
				string newFolder = Utils.GetParentFolder(newFile);
				FolderInfo folderInfo = this.db.GetFolder(newFolder);
				
				// If the target is already recorded (a file replaced by copy and paste), the old
				// record gets a deletion and the target is passed to AddNewFile instead of being
				// renamed. If the source or target folder is unknown, nothing happens.
				if (fileInfo != null && folderInfo != null && this.db.GetFile(newFile) != null)
				{
					//File was replaced using copy and paste
                    db.AddDeleteFileInfo(fileInfo, DateTime.Now);
                    AddNewFile(newFolder, Path.GetFileName(newFile), true, updatedByService);
				}
                else if (fileInfo != null && folderInfo != null)
				{
                    // The record is moved in place: name, folder id and folder path change
                    // together so the three stay consistent.
                    fileInfo.name = Path.GetFileName(newFile);
					fileInfo.folderId = folderInfo.id;
					fileInfo.folder = folderInfo.name;
					this.db.UpdateFileInfo(fileInfo);

					FileEventInfoInternal fei = this.db.GetLastFileEvent(fileInfo);
					// A record with no events is rebuilt through AddNewFile, as in UpdateFileInfo.
					if (fei == null)
					{
						this.db.RemoveFileFromDB(fileInfo);
						this.AddNewFile(fileInfo.folder, fileInfo.name, true, updatedByService);
						return;
					}

                    FileInfo file = new FileInfo(Path.Combine(Utils.GetDBFilesFolder(), fei.fileInDB));
					// An empty stored copy from the last event has its recorded file name updated
					// in place instead of getting a "Renamed" event. A last event without a stored
					// copy (an empty fileInDB resolves to the folder itself) gets the "Renamed" event.
					if (!file.Exists || file.Length > 0)
					{
						string eventComment;
						if (Utils.GetParentFolder(oldFile) == Utils.GetParentFolder(newFile))
							eventComment = "File name changed from \"" + Utils.GetLastFolderNameFromPath(oldFile) + "\" to \"" + Utils.GetLastFolderNameFromPath(newFile) + "\"";
						else
							eventComment = "File moved from \"" + oldFile + "\" to \"" + newFile + "\"";
						
                        // The "Renamed" event asks the store for a copy of the file under its new
                        // name.
                        this.db.AddFileEvent(fileInfo, DateTime.Now, "Renamed", eventComment, true);
					}
					else
					{
						fei.oldFileName = Path.GetFileName(newFile);
						this.db.UpdateFileEvent(fei);
					}
					if (updatedByService)
					{
						// Only the two parent folders are marked here, unlike MoveFolder, which
						// also marks the paths themselves.
						db.UpdatedByService(Utils.GetParentFolder(oldFile));
						db.UpdatedByService(Utils.GetParentFolder(newFile));
					}
				}

			}
			catch (Exception ex)
			{
				Utils.Log("MoveFile", ex.Message);
				throw;
			}
		}

        /// <summary>
        /// Static and counter-based, so it reflects work on any instance.
        /// </summary>
        public static bool IsWorking()
        {
            return isWorking > 0;
        }

        /// <summary>
        /// Raised on entry and lowered in finally by long operations. Nested calls stack, for
        /// example UpdateDatabase into AddNewFoldersToAllFolders into AddNewFolder, so the count
        /// returns to zero only when the outermost call ends.
        /// </summary>
        static int isWorking = 0;
		
		
		#endregion
		#endregion
		
		#region Not Notified Files
		public List<string> GetRecentFiles(int count)
		{
			// The selection and the meaning of count are left to the store's loader, as in the
			// three methods below.
			return db.LoadRecentFiles(count);
		}
		
		public List<string> GetMostInactiveFiles(int count)
		{
			return db.LoadInactiveFiles(count);
		}
		
		public List<string> GetBiggestFiles(int count)
		{
			return db.LoadBiggestFiles(count);
		}
		
		public List<string> GetFilesWithMostVersions(int count)
		{
			return db.LoadFilesWithMostVersions(count);
		}
		
		public List<string> GetUnnotifiedRecentFiles()
		{
			// Returns the live static list, not a copy.
			return recentFilesUnnotified;
		}
		
		public List<string> GetUnnotifiedBigFiles()
		{
			// Returns the live static list, not a copy.
			return recentBigFilesUnnotified;
		}

		private void AddRecentFile(string file, bool notify)
		{
			// No duplicate check, unlike the big-files list: a file updated twice is listed twice.
			if (notify)
				recentFilesUnnotified.Add(file);
		}
		#endregion
		
		#region Notification

		public FileEventInfo GetLastFileEvent(string fileName)
		{
            // The file is looked up by its full name, and the store is asked for its most recent
            // event.
            FileInfoInternal fi = this.db.GetFile(fileName);

            return this.db.GetLastFileEvent(fi);
		}
		
		public long CountFileVersions()
		{
			return db.CountFileVersions();
		}
		#endregion
		
	}
}
