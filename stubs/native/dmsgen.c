/* Stand-in for dmsgen.dll, the native datasource client's general library that 005's files bind
   with [DllImport]: each export forwards to the C# implementation of the same name in
   stubs/PWWrapper/Exports.cs. */
#include "shim.h"

#define DMSGEN(X) \
    X(int, aaApi_CopyFile, (const void *source, const void *target, int overwrite), (source, target, overwrite))

SHIM_LIBRARY(DMSGEN)
