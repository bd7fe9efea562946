/*
 * Runs code under other Windows credentials: the constructor logs on with the given domain, user
 * and password and impersonates the resulting token. Dispose undoes that impersonation and closes
 * the token. A failed logon throws nothing, and the caller keeps its own identity.
 */
using System;
using System.Security.Principal;

namespace PingMonitor
{
    public class Impersonate : IDisposable
    {
        public Impersonate(string domain, string username, string password)
        {
            ImpersonatePriv(domain, username, password);
        }

        private WindowsImpersonationContext _WindowsImpersonationContext;
        private IntPtr _TokenHandle = IntPtr.Zero;

        private void ImpersonatePriv(string domain, string username, string password)
        {
            try
            {
                _TokenHandle = IntPtr.Zero;
                if (Native.LogonUser(username, domain, password, Native.LOGON32_LOGON_NEW_CREDENTIALS, Native.LOGON32_PROVIDER_WINNT50, ref _TokenHandle))
                {
                    _WindowsImpersonationContext = new WindowsIdentity(_TokenHandle).Impersonate();
                }
            }
            catch
            {
                // Any exception from logon or impersonation is swallowed here, so the object stays
                // inert and Dispose is still harmless.
                UndoImpersonate();
            }
        }

        private void UndoImpersonate()
        {
            if (_WindowsImpersonationContext != null)
            {
                _WindowsImpersonationContext.Undo();
                if (!_TokenHandle.Equals(IntPtr.Zero))
                {
                    Native.CloseHandle(_TokenHandle);
                }
            }
        }

        public void Dispose()
        {
            UndoImpersonate();
            GC.SuppressFinalize(this);
        }
    }
}
