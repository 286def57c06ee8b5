-- The empty database: the build runs this through sqlite3 into "HistoryExplorer (Empty).db",
-- which GetDBFileName copies into the data folder on first use.
-- Flags are 'True'/'False' text; ParentID and FileSize are INTEGER so that the '' the code
-- writes for "none" reads back as 0.
CREATE TABLE Folders (ID INTEGER PRIMARY KEY AUTOINCREMENT, FolderName TEXT, IncludeSubFolders TEXT, IncludeThisFolder TEXT, Deleted TEXT, ParentID INTEGER);
CREATE TABLE Files (ID INTEGER PRIMARY KEY AUTOINCREMENT, FolderID INTEGER, FileName TEXT, Deleted TEXT);
CREATE TABLE FileEvents (ID INTEGER PRIMARY KEY AUTOINCREMENT, EventTime TEXT, EventType TEXT, FileID INTEGER, FileInDB TEXT, Version INTEGER, FileSize INTEGER, Comment TEXT, FileName TEXT);
CREATE TABLE FolderEvents (ID INTEGER PRIMARY KEY AUTOINCREMENT, EventTime TEXT, EventType TEXT, FolderID INTEGER, Comment TEXT);
CREATE TABLE Filters (Filter TEXT, GroupName TEXT);
CREATE TABLE FilterGroups (GroupName TEXT, Active TEXT);
CREATE TABLE ExcludedFiles (Folder TEXT, FileName TEXT);
CREATE TABLE ExcludedFolders (Folder TEXT);
CREATE TABLE IncludedFiles (Folder TEXT, FileName TEXT);
CREATE TABLE RealTimeInfo (Name_ TEXT, Value_ TEXT);
CREATE TABLE Settings (Name TEXT, Value TEXT);

INSERT INTO FilterGroups (GroupName, Active) VALUES ('Other', 'True');
INSERT INTO Filters (Filter, GroupName) VALUES
  ('.txt', 'Other'), ('.rtf', 'Other'), ('.doc', 'Other'), ('.docx', 'Other'), ('.odt', 'Other'),
  ('.xls', 'Other'), ('.xlsx', 'Other'), ('.ods', 'Other'), ('.ppt', 'Other'), ('.pptx', 'Other'),
  ('.odp', 'Other'), ('.pdf', 'Other'), ('.csv', 'Other'), ('.htm', 'Other'), ('.html', 'Other'),
  ('.xml', 'Other');
