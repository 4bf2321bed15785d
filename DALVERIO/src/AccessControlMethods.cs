/*
 * Declares native entry points in dmawin.dll and dmsgen.dll, with strings marshaled as Unicode.
 * The import cmdlet calls aaApi_ImportAccessControl with the target folder's GUID passed by
 * reference, along with the file name, a format code, levels and flags.
 */
using System;
using System.Runtime.InteropServices;

namespace DALVERIO{
    class AccessControlMethods
    {
        [DllImport("dmawin.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaApi_IsExcelInstalled(int iMinimumVersion);

        [DllImport("dmsgen.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaApi_CopyFile(string sSource, string sTarget, bool bOverWrite);
        [DllImport("dmawin.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaApi_ExportAccessControl(ref Guid rootID, string sFileName, int iExportFormat, int iLevels, int iFlags);

        [DllImport("dmawin.dll", CharSet = CharSet.Unicode)]
        public static extern int aaApi_ImportAccessControl(ref Guid rootID, string sFileName, int iImportFormat, int iLevels, int iFlags);

    }
}
