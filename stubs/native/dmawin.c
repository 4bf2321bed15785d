/* Stand-in for dmawin.dll, the native datasource client's window library that 005's files bind
   with [DllImport]: each export forwards to the C# implementation of the same name in
   stubs/PWWrapper/Exports.cs. */
#include "shim.h"

#define DMAWIN(X) \
    X(int, aaApi_IsExcelInstalled, (int minimumVersion), (minimumVersion)) \
    X(int, aaApi_ExportAccessControl, (void *root, const void *file, int format, int levels, int flags), (root, file, format, levels, flags)) \
    X(int, aaApi_ImportAccessControl, (void *root, const void *file, int format, int levels, int flags), (root, file, format, levels, flags))

SHIM_LIBRARY(DMAWIN)
