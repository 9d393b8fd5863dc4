/*
 * Holds the P/Invoke declarations for shell file info, icon release, debug output and dynamic
 * library loading. Strings are marshalled as ANSI wherever a charset is given.
 */
using System;
using System.Runtime.InteropServices;

namespace Ellemex.Recode.Utilities
{
    /// <summary>
    /// kernel32, shell32 and user32 calls used by Utils and DynamicDllLoader.
    /// </summary>
    internal static class NativeMethods
    {
        public const int MAX_PATH = 260;

        /// <summary>
        /// The native call writes into this layout by position, so the field order and the fixed
        /// string lengths must stay as they are.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [Flags]
        public enum SHGFI : uint
        {
            Icon = 0x000000100,
            UseFileAttributes = 0x000000010,
        }

        [DllImport("shell32.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        /// <summary>
        /// Releases an icon handle, such as the one SHGetFileInfo places in hIcon.
        /// </summary>
        [DllImport("User32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern void OutputDebugString(string lpOutputString);

        /// <summary>
        /// LoadLibrary, GetProcAddress and FreeLibrary work as a set: the module handle from
        /// LoadLibrary is what the other two take. GetProcAddress returns IntPtr.Zero for an
        /// unknown export.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FreeLibrary(IntPtr hModule);
    }
}
