/* Stand-in for PWSpatialWrapper.dll, the native spatial client library that 004's and 005's files
   bind with [DllImport]: each export forwards to the C# implementation of the same name in
   stubs/PWWrapper/Exports.cs (class PWSpatialWrapper). */
#include "shim.h"

#define PWSPATIALWRAPPER(X) \
    X(int, AssignLocationToFolder, (int project, double latitude, double longitude, double size), (project, latitude, longitude, size)) \
    X(int, AssignPointToFolder, (int project, double latitude, double longitude), (project, latitude, longitude)) \
    X(int, AssignLocationToDocument, (int project, int document, double latitude, double longitude, double size), (project, document, latitude, longitude, size)) \
    X(int, AssignPointToDocument, (int project, int document, double latitude, double longitude), (project, document, latitude, longitude)) \
    X(int, CreateGeoLocationShapeFromWKT, (const void *wkt, int points, int project, int document), (wkt, points, project, document)) \
    X(int, GetProjectWKT, (int project, void *text, int length), (project, text, length)) \
    X(int, GetProjectKML, (int project, void *text, int length), (project, text, length)) \
    X(int, GetProjectGeoJSON, (int project, void *text, int length), (project, text, length)) \
    X(int, GetDocumentWKT, (const void *guid, void *text, int length), (guid, text, length)) \
    X(int, GetDocumentKML, (const void *guid, void *text, int length), (guid, text, length)) \
    X(int, GetDocumentGeoJSON, (const void *guid, void *text, int length), (guid, text, length))

SHIM_LIBRARY(PWSPATIALWRAPPER)
