using System;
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
}
