// Stands in for the IWshRuntimeLibrary COM interop (Windows Script Host, wshom.ocx): reads the target of
// a shortcut. A Windows .lnk (Shell Link format) gives the local base path from its LinkInfo; a shortcut
// made here, a symbolic link, gives the path it points to. A missing or unreadable shortcut gives "".
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; }
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new Shortcut(pathLink);
        }

        private class Shortcut : IWshShortcut
        {
            private readonly string target;

            internal Shortcut(string path)
            {
                try
                {
                    path = Path.GetFullPath(path);
                    target = (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0 ? ReadSymbolicLink(path) : ReadShellLink(File.ReadAllBytes(path));
                }
                catch (Exception)
                {
                    target = "";
                }
            }

            public string TargetPath { get { return target; } }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buf, int bufsiz);

        private static string ReadSymbolicLink(string path)
        {
            byte[] buf = new byte[4096];
            int n = readlink(path, buf, buf.Length);
            return n <= 0 ? "" : Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), Encoding.UTF8.GetString(buf, 0, n)));
        }

        // Header (0x4C bytes, LinkFlags at 0x14), then the LinkTargetIDList if flag 1, then the LinkInfo
        // if flag 2: local base path plus common path suffix, Unicode when its header is 0x24 bytes or more.
        private static string ReadShellLink(byte[] b)
        {
            if (b.Length < 0x4C || BitConverter.ToInt32(b, 0) != 0x4C) return "";
            int flags = BitConverter.ToInt32(b, 0x14);
            int pos = 0x4C;
            if ((flags & 1) != 0) pos += 2 + BitConverter.ToUInt16(b, pos);
            if ((flags & 2) == 0 || (BitConverter.ToInt32(b, pos + 8) & 1) == 0) return "";
            bool unicode = BitConverter.ToInt32(b, pos + 4) >= 0x24;
            return Text(b, pos, unicode ? 0x1C : 0x10, unicode) + Text(b, pos, unicode ? 0x20 : 0x18, unicode);
        }

        // The NUL-terminated string whose offset (from the LinkInfo start) is in the given field; 0 gives "".
        // The ANSI strings are read as Windows-1252, the Western code page.
        private static string Text(byte[] b, int linkInfo, int field, bool unicode)
        {
            int offset = BitConverter.ToInt32(b, linkInfo + field);
            if (offset == 0) return "";
            offset += linkInfo;
            int end = offset;
            if (unicode)
            {
                while (b[end] != 0 || b[end + 1] != 0) end += 2;
                return Encoding.Unicode.GetString(b, offset, end - offset);
            }
            while (b[end] != 0) end++;
            return Encoding.GetEncoding(1252).GetString(b, offset, end - offset);
        }
    }
}
