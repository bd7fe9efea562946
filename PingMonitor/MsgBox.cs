/*
 * Shows a standard message box whose button captions can be replaced. Show installs a hook on the
 * current thread, then blocks in MessageBox.Show. HookCallback spots the dialog with the requested
 * title and text, has MessageBoxEnumProc relabel its buttons from the static caption strings,
 * removes the hook and brings the dialog forward. All state sits in static fields shared by these
 * methods.
 */
using System;
using System.Windows.Forms;

namespace PingMonitor
{
    public class MsgBox
    {
        /// <summary>
        /// Kept in static fields so the delegates stay reachable by the garbage collector while
        /// native code may call them.
        /// </summary>
        private static Native.LowLevelProc _hookProcDelegate;
        private static Native.EnumChildProc _enumChildDelegate;
        private static IntPtr _hHook;
        private static string _title;
        private static string _msg;
        private const int MBOK = 1;
        private const int MBCancel = 2;
        private const int MBAbort = 3;
        private const int MBRetry = 4;
        private const int MBIgnore = 5;
        private const int MBYes = 6;
        private const int MBNo = 7;
        /// <summary>
        /// Count of Button children found by the latest enumeration; it is reset to 0 before each
        /// one.
        /// </summary>
        static int nButton = 0;

        /// <summary>
        /// Caption overrides read by MessageBoxEnumProc, where null keeps the system caption; Yes
        /// and No are set per call by Show, and the others persist until the caller changes them.
        /// </summary>
        public static string OK;
        public static string Cancel;
        public static string Abort;
        public static string Retry;
        public static string Ignore;
        public static string Yes;
        public static string No;

        public static DialogResult Show(string msg, string title)
        {
            return Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, null, null);
        }

        public static DialogResult Show(string msg, string title, MessageBoxButtons btns, MessageBoxIcon icon)
        {
            return Show(msg, title, btns, icon, MessageBoxDefaultButton.Button1, null, null);
        }

        public static DialogResult Show(string msg, string title, MessageBoxButtons btns, MessageBoxIcon icon, MessageBoxDefaultButton defaultbtn, string txtbutyes = null, string txtbutno = null)
        {
            _hookProcDelegate = new Native.LowLevelProc(HookCallback);
            _enumChildDelegate = new Native.EnumChildProc(MessageBoxEnumProc);

            _msg = msg;
            _title = title;
            // The hook is bound to the current thread's id, the thread that creates the dialog
            // inside MessageBox.Show.
            _hHook = Native.SetWindowsHookEx(5, _hookProcDelegate, IntPtr.Zero, (uint)AppDomain.GetCurrentThreadId());

            Yes = txtbutyes;
            No = txtbutno;

            var result = MessageBox.Show(msg, title, btns, icon, defaultbtn);
            // Clearing Yes and No after the dialog closes stops one call's custom captions from
            // reaching the next call.
            Yes = null;
            No = null;

            Unhook();

            return result;
        }

        private static void Unhook()
        {
            Native.UnhookWindowsHookEx(_hHook);
            _hHook = IntPtr.Zero;
            _hookProcDelegate = null;
            _enumChildDelegate = null;
            _msg = null;
            _title = null;
        }

        private static IntPtr HookCallback(int code, IntPtr wParam, IntPtr lParam)
        {
            // Copied before Unhook clears _hHook below, so the chain call still receives the
            // original handle.
            IntPtr hHook = _hHook;
            if (code == 5 && Native.GetClassName(wParam) == "#32770")
            {
                string title = Native.GetWindowText(wParam);
                string msg = Native.GetDlgItemText(wParam, 0xFFFF);

                // Matching both title and message text picks out the dialog Show opened rather
                // than some other dialog-class window on the thread.
                if ((title == _title) && (msg == _msg))
                {
                    nButton = 0;
                    Native.EnumChildWindows(wParam, _enumChildDelegate, IntPtr.Zero);
                    // If enumeration found exactly one button, the control with the Cancel id,
                    // when present, takes the OK caption.
                    if (nButton == 1)
                    {
                        IntPtr button_cancel_handle = Native.GetDlgItem(wParam, MBCancel);
                        if ((button_cancel_handle != IntPtr.Zero) && (OK != null))
                            Native.SetWindowText(button_cancel_handle, OK);
                    }
                    // Removing the hook after the first match leaves later windows on the thread
                    // untouched.
                    Unhook();
                    Native.SetForegroundWindow(wParam);
                }
            }
            return Native.CallNextHookEx(hHook, code, wParam, lParam);
        }

        private static bool MessageBoxEnumProc(IntPtr hWnd, IntPtr lParam)
        {
            if (Native.GetClassName(hWnd) == "Button")
            {
                // Example: YesNo buttons with txtbutyes "Ja" and no txtbutno relabel id 6 to "Ja",
                // leave id 7 as it was, and end with nButton at 2.
                switch (Native.GetDlgCtrlID(hWnd))
                {
                    case MBOK:
                        if (OK != null)
                            Native.SetWindowText(hWnd, OK);
                        break;
                    case MBCancel:
                        if (Cancel != null)
                            Native.SetWindowText(hWnd, Cancel);
                        break;
                    case MBAbort:
                        if (Abort != null)
                            Native.SetWindowText(hWnd, Abort);
                        break;
                    case MBRetry:
                        if (Retry != null)
                            Native.SetWindowText(hWnd, Retry);
                        break;
                    case MBIgnore:
                        if (Ignore != null)
                            Native.SetWindowText(hWnd, Ignore);
                        break;
                    case MBYes:
                        if (Yes != null)
                            Native.SetWindowText(hWnd, Yes);
                        break;
                    case MBNo:
                        if (No != null)
                            Native.SetWindowText(hWnd, No);
                        break;
                }//switch
                nButton++;
            }
            // Returning true keeps the enumeration going through every child window.
            return true;
        }//proc
    }
}
