/*
 * Exposes the Win32 calls used by the hook and logon code. It also wraps three text readers so
 * that callers get a string back: each wrapper sizes a StringBuilder, lets the API fill it and
 * ignores the returned count, so a failed call yields an empty string and an overlong text comes
 * back cut.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PingMonitor
{
    /// <summary>
    /// Win32 declarations used by MsgBox (message box hook) and Impersonate (logon token).
    /// </summary>
    public static class Native
    {
        /// <summary>
        /// With logon type 9, the token acts under the given credentials only for outgoing network
        /// access, while the local identity stays as it is; Windows accepts this type only with
        /// provider 3.
        /// </summary>
        public const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        public const int LOGON32_PROVIDER_WINNT50 = 3;

        /// <summary>
        /// The caller must keep the delegate passed to SetWindowsHookEx referenced until the hook
        /// is removed, or the garbage collector may free it while Windows still calls it.
        /// </summary>
        public delegate IntPtr LowLevelProc(int code, IntPtr wParam, IntPtr lParam);
        public delegate bool EnumChildProc(IntPtr hWnd, IntPtr lParam);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error give the reason when a zero handle comes
        /// back.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowsHookExW", SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(int idHook, LowLevelProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool EnumChildWindows(IntPtr hWndParent, EnumChildProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem);

        [DllImport("user32.dll")]
        public static extern int GetDlgCtrlID(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "SetWindowTextW", CharSet = CharSet.Unicode)]
        public static extern bool SetWindowText(IntPtr hWnd, string lpString);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetClassNameW", CharSet = CharSet.Unicode)]
        static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", EntryPoint = "GetWindowTextW", CharSet = CharSet.Unicode)]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", EntryPoint = "GetDlgItemTextW", CharSet = CharSet.Unicode)]
        static extern uint GetDlgItemText(IntPtr hDlg, int nIDDlgItem, StringBuilder lpString, int nMaxCount);

        [DllImport("advapi32.dll", EntryPoint = "LogonUserW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        public static string GetClassName(IntPtr hWnd)
        {
            // 256 characters covers the longest window class name that Windows allows.
            StringBuilder sb = new StringBuilder(256);
            GetClassName(hWnd, sb, sb.Capacity);
            return sb.ToString();
        }

        public static string GetWindowText(IntPtr hWnd)
        {
            // The count includes the closing null, so at most 1023 characters are returned.
            StringBuilder sb = new StringBuilder(1024);
            GetWindowText(hWnd, sb, sb.Capacity);
            return sb.ToString();
        }

        /// <summary>
        /// The buffer is large enough for a whole message box text, which MsgBox compares in full.
        /// </summary>
        public static string GetDlgItemText(IntPtr hDlg, int nIDDlgItem)
        {
            // As above, at most 65535 characters come back.
            StringBuilder sb = new StringBuilder(65536);
            GetDlgItemText(hDlg, nIDDlgItem, sb, sb.Capacity);
            return sb.ToString();
        }
    }
}
