/*
 * Gates operations on the session type in the process environment variable DALVERIO_Session_Type.
 * CheckRights throws an Exception naming the login cmdlet when the variable is unset, when admin
 * is needed without ADMIN, or when read/write is needed without ADMIN or USER_READ_WRITE, and
 * otherwise returns true, never false.
 */
using System;
using System.Management.Automation;

namespace DALVERIO
{
    #region Login Utility Functions
    public static class LoginUtilities
    {
        public static bool CheckRights(bool bNeedsAdmin, bool bNeedsReadWrite)
        {
            string sessionType = System.Environment.GetEnvironmentVariable("DALVERIO_Session_Type", EnvironmentVariableTarget.Process);
            if (string.IsNullOrEmpty(sessionType))
                throw new Exception("Not in controlled session. Operation failed. Use New-PWLogin or New-PWUserLogin");

            if (bNeedsAdmin && sessionType != "ADMIN")
                throw new Exception("Not in admin session. Operation failed. Use New-PWLogin");

            if (bNeedsReadWrite && (sessionType != "ADMIN" && sessionType != "USER_READ_WRITE"))
                throw new Exception("Not in read/write session. Operation failed. Use New-PWLogin");

            return true;
        }
    }
    #endregion
}
