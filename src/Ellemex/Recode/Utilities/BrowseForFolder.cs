using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Ellemex.Recode.Utilities
{
    /// <summary>
    /// Opens the shell folder picker and preselects a starting folder through the dialog callback.
    /// </summary>
    public class BrowseForFolder
    {
        #region Win32 Callback constants

        const uint BFFM_INITIALIZED = 1;
        const uint BFFM_SELCHANGED = 2;
        const uint BFFM_VALIDATEFAILEDA = 3;   // lParam:szPath     return:0=ok/1=fail
        const uint BFFM_VALIDATEFAILEDW = 4;   // lParam:wzPath     return:0=ok/1=fail
        const uint BFFM_IUNKNOWN = 5;          // lParam:LPIUnknown if BIF_STATUSTEXT: cast to IStatusWindow*

        const uint WM_USER = 0x0400;
        /// <summary>
        /// Sent to the dialog to set the initial selection; a wParam of 1 means lParam holds a path
        /// string rather than an item list.
        /// </summary>
        const uint BFFM_SETSELECTION = (WM_USER + 103);

        #endregion
        #region Win32 Structure

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct BROWSEINFO
        {
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            public IntPtr pszDisplayName;

            /// <summary>
            /// The title is marshalled as an ANSI string regardless of the structure's character
            /// set.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public String lpszTitle;

            public UInt32 ulFlags;
            public BrowseCallbackHandler lpfn;
            public Int32 lParam;
            public IntPtr iImage;
        }

        #endregion
        #region Win32 API imports

        const Int32 CSIDL_DRIVES = 0x0011;

        const uint BIF_RETURNONLYFSDIRS = 0x00000001;   // For finding a folder to start document searching
        const uint BIF_DONTGOBELOWDOMAIN = 0x00000002;   // For starting the Find Computer
        const uint BIF_STATUSTEXT = 0x00000004;
        const uint BIF_RETURNFSANCESTORS = 0x00000008;
        const uint BIF_EDITBOX = 0x00000010;   // Add edit box to the dialog
        const uint BIF_VALIDATE = 0x00000020;   // insist on valid result (or CANCEL)

        const uint BIF_NEWDIALOGSTYLE = 0x00000040;   // Use the new dialog layout with the ability to resize
                                                      // Caller needs to call OleInitialize() before using this API

        const uint BIF_USENEWUI = (BIF_NEWDIALOGSTYLE | BIF_EDITBOX);

        const uint BIF_BROWSEINCLUDEURLS = 0x00000080;   // Allow URLs to be displayed or entered. (Requires BIF_USENEWUI)
        const uint BIF_BROWSEFORCOMPUTER = 0x00001000;  // Browsing for Computers.
        const uint BIF_BROWSEFORPRINTER = 0x00002000;  // Browsing for Printers
        const uint BIF_BROWSEINCLUDEFILES = 0x00004000;  // Browsing for Everything
        const uint BIF_SHAREABLE = 0x00008000;  // sharable resources displayed (remote shares, requires BIF_USENEWUI)

        /// <summary>
        /// The buffer passed to SHGetPathFromIDList must hold at least this many characters.
        /// </summary>
        const int MAX_PATH = 260;

        private delegate Int32 BrowseCallbackHandler(IntPtr hwnd, UInt32 msg, UInt32 lParam, UInt32 dwData);

        [DllImport("Shell32.dll")]
        private static extern IntPtr SHBrowseForFolder(ref BROWSEINFO lpbi);

        [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 SHGetPathFromIDList(IntPtr pidl, StringBuilder path);

        [DllImport("User32.dll")]
        private static extern UInt32 SendMessage(IntPtr hwnd, UInt32 msg, Int32 wParam, [MarshalAs(UnmanagedType.LPWStr)] String lParam);

        public String SelectFolder(String caption, String initialPath, IntPtr parentHandle)
        {
            // Kept on the instance because the callback reads it once the dialog has initialized.
            _initialPath = initialPath; // Save for BFFM_SETSELECTION

            BROWSEINFO bi = new BROWSEINFO();
            bi.hwndOwner = parentHandle;
            bi.lpszTitle = caption;
            // The new dialog style needs OLE initialized on the calling thread, which is usually
            // an STA UI thread.
            bi.ulFlags = BIF_NEWDIALOGSTYLE | BIF_STATUSTEXT | BIF_DONTGOBELOWDOMAIN | BIF_RETURNONLYFSDIRS;
            bi.pidlRoot = IntPtr.Zero;
            // The delegate must stay alive while the dialog is open; it is referenced from bi
            // until the call returns.
            bi.lpfn = new BrowseCallbackHandler(BrowseCallback);

            IntPtr pidl = IntPtr.Zero;
            String result = null;

            try
            {
                pidl = SHBrowseForFolder(ref bi);
                // A zero item list means the user cancelled, so null is returned.
                if (pidl == IntPtr.Zero)
                    return (null); // Cancelled by user

                StringBuilder path = new StringBuilder(MAX_PATH);
                // A zero return means the selection has no file system path, and the result stays
                // null.
                if (SHGetPathFromIDList(pidl, path) != 0)
                    result = path.ToString();
            }
            finally
            {
                // The shell allocates the item list with the COM allocator, so it is freed here on
                // every path; freeing zero does nothing.
                Marshal.FreeCoTaskMem(pidl);
            }

            return (result);
        }

        private Int32 BrowseCallback(IntPtr hwnd, UInt32 msg, UInt32 lParam, UInt32 dwData)
        {
            // The selection is set only once, when the dialog reports it is ready, and only when a
            // start path was given.
            if (msg == BFFM_INITIALIZED && _initialPath != null)
            {
                SendMessage(hwnd, BFFM_SETSELECTION, 1, _initialPath);
            }
            // Returning zero lets the dialog carry on normally for every message.
            return (0);
        }

        #endregion

        private String _initialPath;
    }
}
