/* Stand-in for dmscli.dll, the native datasource client library that 005's files bind with
   [DllImport]: each export forwards to the C# implementation of the same name in
   stubs/PWWrapper/Exports.cs. */
#include "shim.h"

#define DMSCLI(X) \
    X(intptr_t, aaApi_GetDatasourceHostname, (int i), (i)) \
    X(intptr_t, aaApi_GetDatasourceInternalName, (int i), (i)) \
    X(int, aaApi_GetDatasourceType, (int i), (i)) \
    X(int, aaApi_GetDatasourceInterfaceType, (int i), (i)) \
    X(int, aaApi_IsDatasourceSSO, (int i), (i)) \
    X(int, aaApi_IsDatasourceSTS, (int i), (i)) \
    X(int, aaApi_SelectDatasourcesByServer2, (unsigned flags, const void *server, unsigned type), (flags, server, type)) \
    X(int, aaApi_CreateStorage, (int id, const void *name, const void *desc, const void *node, const void *path, const void *protocol), (id, name, desc, node, path, protocol)) \
    X(int, aaApi_GetStorageAttributes, (int id, void *attributes), (id, attributes)) \
    X(int, aaApi_DowngradeProjectToFolder, (int id, int subProjects), (id, subProjects))

SHIM_LIBRARY(DMSCLI)
