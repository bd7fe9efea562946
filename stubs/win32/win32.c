/*
 * Stand-in for the Win32 DLLs user32.dll, advapi32.dll and kernel32.dll, holding only the entry
 * points that PingMonitor's Native class declares. Built into libuser32.so, libadvapi32.so and
 * libkernel32.so beside PingMonitor.exe, where Mono finds them for [DllImport("user32.dll")] etc.
 * Mono's message boxes are no Win32 dialogs, so no hook can be set and no dialog item is found;
 * LogonUser refuses, so the calling thread keeps its own identity.
 */
#include <stdint.h>

typedef void *HANDLE;
typedef int BOOL;
typedef uint16_t WCHAR;

/* user32 */
HANDLE SetWindowsHookExW(int idHook, void *lpfn, HANDLE hmod, uint32_t threadId) { return 0; }
BOOL UnhookWindowsHookEx(HANDLE hhk) { return 0; }
intptr_t CallNextHookEx(HANDLE hhk, int code, intptr_t wParam, intptr_t lParam) { return 0; }
BOOL EnumChildWindows(HANDLE hWndParent, void *lpEnumFunc, intptr_t lParam) { return 0; }
HANDLE GetDlgItem(HANDLE hDlg, int id) { return 0; }
int GetDlgCtrlID(HANDLE hWnd) { return 0; }
BOOL SetWindowTextW(HANDLE hWnd, const WCHAR *text) { return 0; }
BOOL SetForegroundWindow(HANDLE hWnd) { return 0; }

static int empty(WCHAR *buffer, int size)
{
    if (buffer && size > 0)
        buffer[0] = 0;
    return 0;
}

int GetClassNameW(HANDLE hWnd, WCHAR *buffer, int size) { return empty(buffer, size); }
int GetWindowTextW(HANDLE hWnd, WCHAR *buffer, int size) { return empty(buffer, size); }
uint32_t GetDlgItemTextW(HANDLE hDlg, int id, WCHAR *buffer, int size) { return empty(buffer, size); }

/* advapi32 */
BOOL LogonUserW(const WCHAR *user, const WCHAR *domain, const WCHAR *password, uint32_t logonType,
                uint32_t logonProvider, HANDLE *token)
{
    *token = 0;
    return 0;
}

/* kernel32 */
BOOL CloseHandle(HANDLE handle) { return 1; }
