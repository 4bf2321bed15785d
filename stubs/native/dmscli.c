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
    X(int, aaApi_DowngradeProjectToFolder, (int id, int subProjects), (id, subProjects)) \
    X(int, aaApi_DeleteWorkflowByName, (const void *name), (name)) \
    X(int, aaApi_DeleteStateByName, (const void *name), (name)) \
    X(int, aaApi_RemoveStateFromWorkflow, (int workflow, int state), (workflow, state)) \
    X(int, aaApi_CreateTable, (int *id, int type, const void *name, const void *desc), (id, type, name, desc)) \
    X(int, aaApi_CreateEnv, (int *id, int type, const void *tableName, const void *tableDesc, const void *name, const void *desc, int flags, int attrRecId), \
        (id, type, tableName, tableDesc, name, desc, flags, attrRecId)) \
    X(int, aaApi_CreateEnvAttrDef, (const void *definition), (definition)) \
    X(int, aaApi_CreateDatasourceConfigEntry, (const void *parameters), (parameters)) \
    X(int, aaApi_DeleteDocument, (unsigned flags, int project, int document), (flags, project, document)) \
    X(int, aaApi_SelectAllSets, (void), ()) \
    X(int, aaApi_GetSetId, (int i), (i)) \
    X(intptr_t, aaApi_SelectSetDataBuffer, (int set), (set)) \
    X(intptr_t, aaApi_SelectSetMastersDataBuffer, (int project, int document), (project, document)) \
    X(int, aaApi_CodeSerialGenerateInit, (void), ()) \
    X(int, aaApi_GetAuditLoggingSetting, (int recordType, int action), (recordType, action)) \
    X(int, aaApi_CreateProjectResources, (int project, int type, int resource, int flags), (project, type, resource, flags)) \
    X(int, aaApi_DeleteProjectResources, (int project, int type, int resource), (project, type, resource)) \
    X(int, aaOApi_SetAttributeLabel, (intptr_t attribute, int interfaceId, const void *label), (attribute, interfaceId, label)) \
    X(int, aaApi_CodeSerialGenerateFieldAdd, (int table, int column, const void *value), (table, column, value)) \
    X(int, aaApi_CodeSerialGenerate, (int environment, int table, int column, const void *parameters, const int *records, int count, int *serials), \
        (environment, table, column, parameters, records, count, serials))

SHIM_LIBRARY(DMSCLI)
