// Stands in for the Shell32 COM interop (shell32.dll, "Microsoft Shell Controls And Automation"):
// the shell namespace answered from the file system. The Desktop holds My Computer, the home folder and
// the desktop directory's entries; My Computer holds the drives; a folder holds its entries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Shell32
{
    public interface Shell
    {
        /// <summary>
        /// Unlike the real Shell, which opens a folder for most CSIDLs and for path strings, this
        /// stub gives null for anything but the three CSIDLs in ShellClass.NameSpace.
        /// </summary>
        Folder NameSpace(object vDir);
    }

    public class ShellClass : Shell
    {
        // vDir is a CSIDL: 0x00 Desktop, 0x10 DesktopDirectory, 0x11 MyComputer; no other is served.
        public Folder NameSpace(object vDir)
        {
            switch (Convert.ToInt32(vDir))
            {
                case 0x00: return new Folder(Folder.DesktopPath);
                case 0x10: return new Folder(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                case 0x11: return new Folder(Folder.MyComputerPath);
                default: return null;
            }
        }
    }

    public class Folder
    {
        internal const string DesktopPath = "";
        internal const string MyComputerPath = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
        private readonly string path;

        internal Folder(string path)
        {
            this.path = path;
        }

        public string Title
        {
            get { return path == DesktopPath ? "Desktop" : FolderItem.NameOf(path); }
        }

        public Folder ParentFolder
        {
            get
            {
                if (path == DesktopPath) return null;
                if (path == MyComputerPath) return new Folder(DesktopPath);
                DirectoryInfo parent = Directory.GetParent(path);
                return new Folder(parent == null ? MyComputerPath : parent.FullName);
            }
        }

        public FolderItems Items()
        {
            List<FolderItem> items = new List<FolderItem>();
            string dir = path;
            if (path == MyComputerPath)
            {
                foreach (DriveInfo d in DriveInfo.GetDrives())
                {
                    // Only these three drive types are listed, so mapped network drives, which the
                    // real My Computer shows, are left out here.
                    if (d.DriveType == DriveType.CDRom || d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable)
                        items.Add(new FolderItem(d.Name, true));
                }
                return new FolderItems(items);
            }
            if (path == DesktopPath)
            {
                // The real Desktop also lists items such as the Recycle Bin and Network; this stub
                // lists only these two and the desktop directory's entries.
                items.Add(new FolderItem(MyComputerPath, true));
                items.Add(new FolderItem(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), true));
                dir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }
            try
            {
                FileSystemInfo[] entries = new DirectoryInfo(dir).GetFileSystemInfos();
                Array.Sort(entries, (a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
                foreach (FileSystemInfo e in entries)
                {
                    // The shell's "show hidden files" is the program's option here.
                    if (HistoryExplorer.DataHandler.UserSettings.IncludeHiddenFolders || (e.Attributes & FileAttributes.Hidden) == 0)
                        items.Add(new FolderItem(e.FullName, e is DirectoryInfo));
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            return new FolderItems(items);
        }
    }

    public class FolderItems : IEnumerable
    {
        private readonly List<FolderItem> items;

        internal FolderItems(List<FolderItem> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class FolderItem
    {
        private readonly string path;
        private readonly bool isFolder;

        internal FolderItem(string path, bool isFolder)
        {
            this.path = path;
            this.isFolder = isFolder;
        }

        internal static string NameOf(string path)
        {
            if (path == Folder.MyComputerPath) return "My Computer";
            string name = System.IO.Path.GetFileName(path);
            return name == "" ? path : name;
        }

        public string Name { get { return NameOf(path); } }
        public string Path { get { return path; } }
        public bool IsFolder { get { return isFolder; } }
        public bool IsFileSystem { get { return !path.StartsWith("::"); } }
        // Only folders that are really files (archives) are browsable; no such folders are served here.
        public bool IsBrowsable { get { return false; } }
        public object GetFolder { get { return isFolder ? new Folder(path) : null; } }
    }
}
