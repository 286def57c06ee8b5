/*
 * Windows service that keeps one FileWatcher and one FolderWatcher per configured folder and runs
 * up to three timers whose intervals come from app settings. The watchers only queue change jobs.
 * DequeueFiles_Tick drains that queue and hands each job to Logic, while Poll_Tick waits out any
 * block reported by the database and rebuilds the watchers when the stored folder list has
 * changed. Each working tick stops its own timer while it runs, so two runs of the same tick do
 * not overlap.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Timers;

namespace HistoryExplorer.Service
{
	public class HistoryExplorerService : System.ServiceProcess.ServiceBase {
		public const string MyServiceName = "History Explorer Service";
		private System.Timers.Timer timer_DequeueFiles;
		private System.Timers.Timer timer_UpdateDB;
		private System.Timers.Timer timer_Poll;
		private List<FileWatcher> watchers;
		private List<FolderWatcher> folderWatchers;
		
		
		public static HistoryExplorerService singelton;
		private int tickCount;
		
		public HistoryExplorerService() {
			InitializeComponent();
			DataHandler.UserSettings.Initiate();
			singelton = this;
		}
		
		/// <summary>
		/// Runs the start path outside the service control manager, passing a one-element args
		/// array.
		/// </summary>
		public void SimulateService_OnStart() {
			OnStart(new string[1]);
		}

		public void SimulateService_OnStop() {
			OnStop();
		}

		private void InitializeComponent() {
			watchers = new List<FileWatcher>();
			folderWatchers = new List<FolderWatcher>();
			this.ServiceName = MyServiceName;
			this.CanPauseAndContinue = true;
			string updateInterval = ConfigurationSettings.AppSettings["updateInterval"];
			string dequeueInterval = ConfigurationSettings.AppSettings["dequeueInterval"];
			string pollInterval = ConfigurationSettings.AppSettings["pollInterval"];
			
			double updateInterval_ = 0;
			try{
				updateInterval_ = Convert.ToDouble(updateInterval);
			}
			catch(Exception){
			}
			double dequeueInterval_ = 1000 * 60;
			try{
				dequeueInterval_ = Convert.ToDouble(dequeueInterval);
			}
			catch(Exception){
			}

			if(dequeueInterval_ == 0){
				dequeueInterval_ = 3000;
			}

			double pollInterval_ = 1000 * 60;
			try{
				if (pollInterval != null)
					pollInterval_ = Convert.ToDouble(pollInterval);
			}
			catch(Exception){
			}

			if (updateInterval_ > 0) {
				this.timer_UpdateDB = new System.Timers.Timer(updateInterval_);
				this.timer_UpdateDB.Elapsed += new System.Timers.ElapsedEventHandler(this.UpdateDB_Tick);
			}
			if(dequeueInterval_ > 0){
				this.timer_DequeueFiles = new System.Timers.Timer(dequeueInterval_);
				this.timer_DequeueFiles.Elapsed += new System.Timers.ElapsedEventHandler(this.DequeueFiles_Tick);
			}
			if(pollInterval_ > 0){
				this.timer_Poll = new System.Timers.Timer(pollInterval_);
				this.timer_Poll.Elapsed += new System.Timers.ElapsedEventHandler(this.Poll_Tick);
			}
			updateIntenceLoggingVariable();
		}

		/// <summary>
		/// Debug-level logging is on only when the log setting is exactly "1"; any other value, or
		/// none, turns it off.
		/// </summary>
		void updateIntenceLoggingVariable() {
			Utils.intenceLogging = System.Configuration.ConfigurationSettings.AppSettings["log"] == "1";
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// The timers start before the watchers are built, and CreateWatchers can hold OnStart for
		/// as long as the folder list cannot be read; errors go to the Windows event log rather
		/// than failing the start.
		/// </summary>
		protected override void OnStart(string[] args) {
			try {
				Utils.WindowsEventLog("Service Started, HistoryExplorer Explorer", System.Diagnostics.EventLogEntryType.Information);
				
				if (this.timer_UpdateDB != null) {
					this.timer_UpdateDB.AutoReset = true;
					this.timer_UpdateDB.Enabled = true;
					this.timer_UpdateDB.Start();
				}
				if(this.timer_DequeueFiles != null){
					this.timer_DequeueFiles.AutoReset = true;
					this.timer_DequeueFiles.Enabled = true;
					this.timer_DequeueFiles.Start();
				}
				if(this.timer_Poll != null){
					this.timer_Poll.AutoReset = true;
					this.timer_Poll.Enabled = true;
					this.timer_Poll.Start();
				}
				CreateWatchers();
				
			}
			catch (Exception ex) {
				Utils.WindowsEventLog(ex.Message, System.Diagnostics.EventLogEntryType.Error);
			}
		}

		//Create watchers the get callbacks when files are changes
		public void CreateWatchers(){
			// Retries every 10 seconds until folders is filled, so a start or reload waits on the
			// database instead of running with no watchers.
			List<DataHandler.FolderInfo> folders = null;
			List<string> folderNames = null;
			using(DataHandler.Data data = new DataHandler.Data(true)){
				while(folders == null){
					try{
						folders = data.GetAllFolders(true);
						folderNames = data.GetAllFolderNames(false);
					}
					catch{
						System.Threading.Thread.Sleep(10000);
					}
				}
			}

			foreach (DataHandler.FolderInfo folder in folders) {
				try {
					// A folder whose watchers fail to build is logged and skipped while the rest
					// still get theirs; if the FileWatcher is added but the FolderWatcher throws,
					// the file watcher stays in the list.
					watchers.Add(new FileWatcher(folder.name, "*.*", folder.includeSubfolders));
					folderWatchers.Add(new FolderWatcher(folder.name, folderNames,folder.includeSubfolders));
				}
				catch (Exception ex) {
					Utils.WindowsEventLog(ex.Message, System.Diagnostics.EventLogEntryType.Error);
				}
			}
		}
		
		protected override void OnStop() {
			try {
				Utils.WindowsEventLog("Service Stopped, HistoryExplorer Explorer", System.Diagnostics.EventLogEntryType.Information);
				if (this.timer_UpdateDB != null) {
					this.timer_UpdateDB.AutoReset = false;
					this.timer_UpdateDB.Enabled = false;
				}
				if (this.timer_DequeueFiles != null) {
					this.timer_DequeueFiles.AutoReset = false;
					this.timer_DequeueFiles.Enabled = false;
				}
				if(this.timer_Poll != null){
					this.timer_Poll.AutoReset = false;
					this.timer_Poll.Enabled = false;
				}
				RemoveWatchers();
			}
			catch (Exception ex) {
				Utils.WindowsEventLog(ex.Message, System.Diagnostics.EventLogEntryType.Error);
			}
		}

		//Remove watchers
		void RemoveWatchers() {
			// Every watcher is stopped before the lists are cleared, so none of the dropped
			// watchers keeps raising events.
			foreach (FileWatcher f in watchers) {
				f.Stop();
			}
			watchers.Clear();
			foreach (FolderWatcher f in folderWatchers) {
				f.Stop();
			}
			folderWatchers.Clear();
		}

		//Stop the timers; a tick running now restarts none (it checks AutoReset)
		protected override void OnPause() {
			if(this.timer_UpdateDB != null)
				this.timer_UpdateDB.Stop();
			if(this.timer_Poll != null) {
				this.timer_Poll.AutoReset = false;
				this.timer_Poll.Stop();
			}
			if (this.timer_DequeueFiles != null) {
				this.timer_DequeueFiles.AutoReset = false;
				this.timer_DequeueFiles.Stop();
			}
		}

		//Start the timers
		protected override void OnContinue() {
			if(this.timer_UpdateDB != null)
				this.timer_UpdateDB.Start();
			if (this.timer_Poll != null) {
				this.timer_Poll.AutoReset = true;
				this.timer_Poll.Start();
			}
			if(this.timer_DequeueFiles != null) {
				this.timer_DequeueFiles.AutoReset = true;
				this.timer_DequeueFiles.Start();
			}
		}

		//Update DB, not used
		private void UpdateDB_Tick(object sender, ElapsedEventArgs e) {
		}

		//Dequeue Jobs
		private void DequeueFiles_Tick(object sender, ElapsedEventArgs e) {
			updateIntenceLoggingVariable();
			Utils.Log("DequeueFiles_Tick", Utils.quedFiles.Count.ToString(),true);
			try {
				//stop Timer
				timer_DequeueFiles.Stop();


				//Optimize search
				//ex. if we have a rule that says not include everything in the c:\ drive then we can early abort the dequeuing of such files
				List<string> foldersToNotInclude = null;
				// These three lists start null on every tick and are passed by ref, so whatever
				// ShouldWeIncludeThisFile keeps in them carries over from file to file within one
				// drain.
				List<string> foldersToNotIncludeFiles = null;
				List<string> filesToNotInclude = null;
				QuedFile quedFile;
				// Loops until the queue is empty, so jobs that watchers add during the drain are
				// handled in the same tick.
				while ((quedFile = Utils.GetFirstQuedFile()) != null) {
					//Is it a folder?
					Utils.Log("DequeueFiles_Tick","file="+quedFile.fileName + "; isFolder=" + quedFile.isFolder.ToString() + "; tryCount=" + quedFile.tryCount.ToString(),true);
					// The job is already dequeued, so skipping it when its tryCount is above 4
					// drops it for good.
					if (quedFile.tryCount > 4)
						continue;
					// For a folder that was not renamed, GetDirectoryName gives its parent; every
					// job sitting directly in that parent is removed before CheckThisFolder. For
					// example, for C:\a\b the jobs for files directly in C:\a go.
					if(quedFile.isFolder){
						if(quedFile.changeType == System.IO.WatcherChangeTypes.Renamed) //rename
							Logic.FolderRenamed(quedFile);
						else{
							//Removing all other jobs in this folder that might have been queued
							//this will speed things up some
							Utils.RemoveFilesFromQueueInFolder(System.IO.Path.GetDirectoryName(quedFile.fileName));
							Logic.CheckThisFolder(quedFile);
						}
					}
					else{
						// Files that the include rules reject are dropped with no further work.
						if(Logic.ShouldWeIncludeThisFile(Utils.GetParentFolder(quedFile.fileName),System.IO.Path.GetFileName(quedFile.fileName),
								ref foldersToNotInclude,ref foldersToNotIncludeFiles,ref filesToNotInclude)) {
							// Only a rename from an extension other than exactly ".doc" to exactly
							// ".doc" goes to FileRenamed, e.g. a.tmp to a.doc. A rename from a.doc
							// to b.doc, or from a.txt to a.log, takes the else branch. The
							// comparison is case-sensitive.
							if(quedFile.changeType == System.IO.WatcherChangeTypes.Renamed && System.IO.Path.GetExtension(quedFile.fileName) != ".doc" && System.IO.Path.GetExtension(quedFile.newFileName) == ".doc")
								Logic.FileRenamed(quedFile);
							else{
								//Removing all other jobs in this folder that might have been queued
								//this will speed things up some
								Utils.RemoveFilesFromQueueInFolder(System.IO.Path.GetDirectoryName(quedFile.fileName));
								// One folder check stands in for every sibling job removed just
								// above.
								Logic.CheckThisFilesFolder(quedFile);
							}
						}
					}
				}
			}
			catch (Exception ex) {
				Utils.WindowsEventLog(ex.Message, System.Diagnostics.EventLogEntryType.Error);
			}
			finally {
				//Restart Timer, unless OnStop came meanwhile (it clears AutoReset)
				if (this.timer_DequeueFiles.AutoReset)
					this.timer_DequeueFiles.Start();
			}
		}
		//Poll folders and check if they have changed
		private void Poll_Tick(object sender, ElapsedEventArgs e) {
			try{			
				updateIntenceLoggingVariable();
				Utils.Log("Poll_Tick", "Poll",true);
				timer_Poll.Stop();

				using (DataHandler.Data data = new DataHandler.Data(true)) {
					// Holds this tick in 10-second sleeps for as long as the database reports
					// service work as prevented.
					while(data.ServiceWorkPrevented()){
						Utils.Log("ReloadFolders","Sleep 10 seconds",true);
						System.Threading.Thread.Sleep(10000);
					}
				}

				ReloadFoldersIfNeeded();
			}
			catch(Exception ex) {
				Utils.WindowsEventLog(ex.Message, System.Diagnostics.EventLogEntryType.Error);
			}
			// This sits outside any finally, but the catch above swallows every exception, so it
			// is reached after a failure in the try as well.
			if (timer_Poll.AutoReset)
				timer_Poll.Start();
		}

		//Check if folders has changed and in such case reload watchers
		public void ReloadFoldersIfNeeded() {
			Utils.Log("ReloadFoldersIfNeeded","Reload",true);
			try {
				using(DataHandler.Data data = new DataHandler.Data(true)){
					if (data.HasIncludedFoldersChanged()) {
						ReloadFolders();
					}
				}
			}
			catch(Exception ex) {
				Utils.WindowsEventLog(ex.Message, System.Diagnostics.EventLogEntryType.Error);
			}
		}

		//Reload folder settings and recreate watchers
		public void ReloadFolders() {
			Utils.Log("ReloadFolders","Reload",true);
			try {
				using(DataHandler.Data data = new DataHandler.Data(true)){
					// The flag is cleared before the rebuild, so the next poll skips reloading
					// unless something sets it again.
					data.SetIncludedFoldersChanged(false);
				}
				RemoveWatchers();
				CreateWatchers();
			}
			catch (Exception ex) {
				Utils.WindowsEventLog(ex.Message, System.Diagnostics.EventLogEntryType.Error);
			}
		}
	}
}
