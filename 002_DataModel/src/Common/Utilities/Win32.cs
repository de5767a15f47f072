/*
 * Collects P/Invoke declarations and constants for Win32 window, dialog, shell and strong-name
 * calls; the class keeps no state. Most members map directly onto exports of user32, kernel32,
 * shell32, comdlg32 and mscoree. SetWindowLong is the one method with managed logic: it picks the
 * native export that matches the process's pointer size. OpenFileName is the marshalled structure
 * for the common open and save dialogs, and it is filled using the OFN_ flag constants.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Fdi.Ui.Common.Utilities
{
    public static class Win32
    {
        [DllImport("mscoree.dll", CharSet = CharSet.Unicode)]
        public static extern bool StrongNameSignatureVerificationEx(string assemblyPath, bool forceVerifcation, out bool wasVerified);


        /// <summary>
        /// Index for SetWindowLong that changes a window's owner window.
        /// </summary>
        public const int GWL_HWNDPARENT = -8;
        [DllImport("user32.dll")]
        public static extern IntPtr GetTopWindow(IntPtr hWnd);

        /// <summary>
        /// HandleRef keeps the managed owner of the handle alive for the whole native call.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool IsWindow(HandleRef hWnd);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetCurrentThreadId();

        /// <summary>
        /// SetLastError lets callers read Marshal.GetLastWin32Error afterwards; EnableWindow's
        /// return value tells whether the window was previously disabled, not whether the call
        /// succeeded.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool EnableWindow(IntPtr hwnd, bool enable);

        /// <summary>
        /// Return true to keep enumerating and false to stop; pass GetCurrentThreadId's value to
        /// EnumThreadWindows to walk the calling thread's windows.
        /// </summary>
        public delegate bool EnumThreadWindowsCallback(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool EnumThreadWindows(int dwThreadId,
            EnumThreadWindowsCallback lpfn, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool IsWindowVisible(HandleRef hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool IsWindowEnabled(HandleRef hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int GetWindowLong(System.IntPtr hWnd, int nIndex);

        /// <summary>
        /// SetWindowLongPtr is a 64-bit wrapper, not available on 32-bit platforms
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLong", CharSet = CharSet.Auto)]
        private static extern int SetWindowLongPtr32(HandleRef hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// SetWindowLongPtr is a 64-bit wrapper, not available on 32-bit platforms
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", CharSet = CharSet.Auto)]
        private static extern IntPtr SetWindowLongPtr64(HandleRef hWnd, int nIndex, IntPtr dwNewLong);

        public static IntPtr SetWindowLong(HandleRef hWnd, int nIndex, IntPtr dwNewLong)
        {
            // SetWindowLongPtr is exported only by 64-bit user32, so a pointer size of 8 selects
            // it; on 32-bit the value is narrowed with ToInt32, which fits because IntPtr is 4
            // bytes there.
            if (IntPtr.Size == 8)
                return SetWindowLongPtr64(hWnd, nIndex, dwNewLong);
            else
                return new IntPtr(SetWindowLongPtr32(hWnd, nIndex, dwNewLong.ToInt32()));
        }

        /// <summary>
        /// Window style bit, tested with a bitwise AND against a window's style value.
        /// </summary>
        public const int WS_DISABLED = 0x8000000;
        public const uint WM_CLOSE = 0x0010;
        public const int WM_INITDIALOG = 0x0110;

        /// <summary>
        /// uCmd values for GetWindow: the next window in Z order, and the owner window.
        /// </summary>
        public const uint GW_HWNDNEXT = 2;
        public const uint GW_OWNER = 4;

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("User32")]
        public static extern IntPtr GetActiveWindow();


        /// <summary>
        /// GetWindowLong/SetWindowLong index for extended window styles.
        /// </summary>
        public const int GWL_EXSTYLE = -20;


        [DllImport("shell32.dll")]
        public static extern int SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string appId);

        public const int MAXFILEPATHSIZE = 256;


        public delegate IntPtr HookProc(IntPtr hWnd, int code, IntPtr wParam,
            IntPtr lParam);

        #region GetOpenFileName

        /// <summary>
        /// Declared as a class so the marshaller passes it by reference; the field order must match
        /// the native OPENFILENAME layout, and StructSize must be set to Marshal.SizeOf of this
        /// type before calling GetOpenFileName or GetSaveFileName.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class OpenFileName
        {
            public int StructSize = 0;
            public IntPtr Owner = IntPtr.Zero;
            public IntPtr HInstance = IntPtr.Zero;
            public string Filter = null;
            public string CustomFilter = null;
            public int MaxSizeOfCustomFilter = 0;
            public int FilterIndex = 0;
            public string FileName = null;
            public int MaxSizeOfFileName = 0;
            public string FileTitle = null;
            public int MaxSizeOfFileTitle = 0;
            public string InitialDir = null;
            public string Title = null;
            public int Flags = 0;
            public short FileTitleOffset = 0;
            public short FileExtenssionOffset = 0;
            public string DefaultExtenssion = null;
            public IntPtr CustomData = IntPtr.Zero;//lCustData
            /// <summary>
            /// Used only when Flags includes OFN_ENABLEHOOK; this object holds the delegate, so it
            /// stays alive while the dialog runs.
            /// </summary>
            public HookProc Hook = null;
            public string TemplateName = null;
            public IntPtr ReservedPtr = IntPtr.Zero;
            public int ReservedInt = 0;
            public int FlagsEx = 0;
        }

        [DllImport("Comdlg32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetOpenFileName([In, Out] OpenFileName ofn);

        [DllImport("Comdlg32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetSaveFileName([In, Out] OpenFileName ofn);
        #endregion GetOpenFileName


        #region GetParent
        [DllImport("user32.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern IntPtr GetParent(IntPtr hWnd);
        #endregion GetParent

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Values for OpenFileName.Flags, combined with bitwise OR.
        /// </summary>
        public const int OFN_CREATEPROMPT = 0x00002000;
        public const int OFN_ENABLEHOOK = 0x00000020;
        public const int OFN_ENABLESIZING = 0x00800000;
        public const int OFN_EXPLORER = 0x00080000;
        public const int OFN_FILEMUSTEXIST = 0x00001000;
        public const int OFN_PATHMUSTEXIST = 0x00000800;
        public const int OFN_HIDEREADONLY = 0x00000004;
        public const int OFN_OVERWRITEPROMPT = 0x00000002;
        public const int OFN_NOTESTFILECREATE = 0x00010000;
    }
}
