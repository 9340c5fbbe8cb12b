// Stand-in for Microsoft.WindowsAPICodePack.Shell (the Windows API Code Pack), which no package
// registry here serves. It holds only the members SystemUtilities calls: ShellObject.FromParsingName
// and Thumbnail.BitmapSource, which gives the shell icon of a file or folder, as Explorer shows it.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject
    {
        private ShellObject(string parsingName)
        {
            Thumbnail = new ShellThumbnail(parsingName);
        }

        public ShellThumbnail Thumbnail { get; }

        public static ShellObject FromParsingName(string parsingName)
        {
            return new ShellObject(parsingName);
        }
    }

    public class ShellThumbnail
    {
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;

        private readonly string parsingName;

        internal ShellThumbnail(string parsingName)
        {
            this.parsingName = parsingName;
        }

        /// <summary>
        /// The shell's large icon for the path, or null when the shell has none for it.
        /// </summary>
        public BitmapSource BitmapSource
        {
            get
            {
                SHFILEINFO info = new SHFILEINFO();
                if (SHGetFileInfo(parsingName, 0, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | SHGFI_LARGEICON) == IntPtr.Zero || info.hIcon == IntPtr.Zero)
                {
                    return null;
                }

                try
                {
                    BitmapSource icon = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    icon.Freeze();
                    return icon;
                }
                finally
                {
                    DestroyIcon(info.hIcon);
                }
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
    }
}
