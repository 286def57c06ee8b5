using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace HistoryExplorer.Client.Logic {
    /// <summary>
    /// The values match the Shell32 SHGFI flags for large and small icons.
    /// </summary>
    public enum IconSize:uint { 
        Large = 0x00,
        Small = 0x1
    }

    /// <summary>
    /// Field order and the 260 and 80 character buffers must match the native SHFILEINFO for
    /// marshaling.
    /// </summary>
    struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    /// <summary>
    /// Icons for the file list. There is no shell to ask here, so an icon comes from the Adwaita
    /// theme when it is installed, the file type being looked up in the shared MIME database, and
    /// is drawn otherwise. Every call returns a new Icon that the caller owns; nothing throws.
    /// </summary>
    public class IconHandler
    {
        private const string themeFolder = "/usr/share/icons/Adwaita/";
        private const string mimeFolder = "/usr/share/mime/";
        private static Dictionary<string, string> mimeTypes;
        private static Dictionary<string, string> genericIcons;

        /// <summary>
        /// For a folder missing on disk, the nearest existing parent folder, whose icon it then
        /// shows; "" when the folder exists or no parent does.
        /// </summary>
        public static string GetPreviousIconKey(string path, IconSize size, bool open)
        {
            try
            {
                string parent = path;
                while (!Directory.Exists(parent))
                {
                    parent = Path.GetDirectoryName(parent.TrimEnd('\\', '/'));
                    if (string.IsNullOrEmpty(parent))
                        return "";
                }
                return parent == path ? "" : parent;
            }
            catch
            {
                return "";
            }
        }

        public static Icon IconForFolder(string path, IconSize size, bool open)
        {
            return LoadIcon(size, true, open ? "places/folder-open" : "places/folder");
        }

        /// <summary>
        /// The icon of the link's target, or the symbolic link icon when the target is unknown.
        /// </summary>
        public static Icon IconForLink(string linkPath)
        {
            Icon icon = null;
            try
            {
                string target = Utils.GetLinkTarget(linkPath);
                if (Directory.Exists(target))
                    icon = IconForFolder(target, IconSize.Small, false);
                else if (!string.IsNullOrEmpty(target))
                    icon = IconFromExtension(Path.GetExtension(target), IconSize.Small);
            }
            catch
            {
            }
            return icon ?? LoadIcon(IconSize.Small, false, "mimetypes/inode-symlink");
        }

        /// <summary>
        /// Null for "" (files without an extension keep the stock document image). The theme icon
        /// is the MIME type's own, its generic icon, or that of its media type, in that order.
        /// </summary>
        public static Icon IconFromExtension(string extension, IconSize size)
        {
            if (string.IsNullOrEmpty(extension))
                return null;
            LoadMimeDatabase();
            string mime;
            if (!mimeTypes.TryGetValue(extension.ToLowerInvariant(), out mime))
                return LoadIcon(size, false, "mimetypes/application-x-generic");
            string generic;
            genericIcons.TryGetValue(mime, out generic);
            return LoadIcon(size, false, "mimetypes/" + mime.Replace('/', '-'), generic == null ? null : "mimetypes/" + generic,
                "mimetypes/" + mime.Substring(0, mime.IndexOf('/')) + "-x-generic");
        }

        private static void LoadMimeDatabase()
        {
            if (mimeTypes != null)
                return;
            mimeTypes = new Dictionary<string, string>();
            genericIcons = new Dictionary<string, string>();
            try
            {
                // Lines are "weight:type:glob[:flags]", highest weight first, so the first type
                // found for an extension is kept.
                foreach (string line in System.IO.File.ReadAllLines(mimeFolder + "globs2"))
                {
                    string[] parts = line.Split(':');
                    if (parts.Length >= 3 && parts[2].StartsWith("*.") && parts[1].Contains("/")
                        && !mimeTypes.ContainsKey(parts[2].Substring(1).ToLowerInvariant()))
                        mimeTypes.Add(parts[2].Substring(1).ToLowerInvariant(), parts[1]);
                }
                foreach (string line in System.IO.File.ReadAllLines(mimeFolder + "generic-icons"))
                {
                    string[] parts = line.Split(':');
                    if (parts.Length == 2)
                        genericIcons[parts[0]] = parts[1];
                }
            }
            catch (Exception ex)
            {
                Utils.Log("LoadMimeDatabase", ex.Message);
            }
        }

        /// <summary>
        /// The first of the named theme icons that exists, else a drawn folder or document.
        /// </summary>
        internal static Icon LoadIcon(IconSize size, bool folder, params string[] names)
        {
            int pixels = size == IconSize.Small ? 16 : 32;
            foreach (string name in names)
            {
                string file = themeFolder + pixels + "x" + pixels + "/" + name + ".png";
                try
                {
                    if (name != null && System.IO.File.Exists(file))
                        using (Bitmap bmp = new Bitmap(file))
                            return ToIcon(bmp);
                }
                catch
                {
                }
            }
            try
            {
                using (Bitmap bmp = DrawIcon(pixels, folder))
                    return ToIcon(bmp);
            }
            catch
            {
                return null;
            }
        }

        private static Icon ToIcon(Bitmap bmp)
        {
            using (Icon icon = Icon.FromHandle(bmp.GetHicon()))
                return (Icon)icon.Clone();
        }

        private static Bitmap DrawIcon(int pixels, bool folder)
        {
            Bitmap bmp = new Bitmap(pixels, pixels);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.ScaleTransform(pixels / 16f, pixels / 16f);
                if (folder)
                {
                    g.FillRectangle(Brushes.Goldenrod, 1, 2, 6, 2);
                    g.FillRectangle(Brushes.Gold, 1, 4, 14, 10);
                    g.DrawRectangle(Pens.DarkGoldenrod, 1, 4, 13, 9);
                }
                else
                {
                    g.FillRectangle(Brushes.White, 3, 1, 10, 14);
                    g.DrawRectangle(Pens.Gray, 3, 1, 9, 13);
                    for (int y = 4; y < 13; y += 2)
                        g.DrawLine(Pens.LightGray, 5, y, 10, y);
                }
            }
            return bmp;
        }
    }

    /// <summary>
    /// Images of the folder tree's nodes: the closed folder, or the open one for the selected
    /// image; the My Computer item (a "::" path) gets the computer icon. Never null.
    /// </summary>
    public class ExtractIcons
    {
        public static Icon GetIcon(string path, bool selected, ImageList imageList)
        {
            IconSize size = imageList != null && imageList.ImageSize.Width > 16 ? IconSize.Large : IconSize.Small;
            Icon icon = path != null && path.StartsWith("::")
                ? IconHandler.LoadIcon(size, true, "devices/computer")
                : IconHandler.IconForFolder(path, size, selected);
            return icon ?? SystemIcons.Application;
        }
    }
}
