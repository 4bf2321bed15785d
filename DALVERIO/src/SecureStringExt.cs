using System;
using System.Runtime.InteropServices;
using System.Security;

namespace DALVERIO
{
    /// <summary>
    /// Turns a SecureString parameter back into plain text for the calls that need the password.
    /// </summary>
    public static class SecureStringExt
    {
        public static string ConvertToUnsecureString(this SecureString securePassword)
        {
            if (securePassword == null)
                return null;

            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }
    }
}
