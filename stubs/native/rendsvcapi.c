/* Stand-in for rendsvcapi.dll, the native client of the rendition service that 005's files bind
   with [DllImport]: each export forwards to the C# implementation of the same name in
   stubs/PWWrapper/Exports.cs (class Rendsvcapi). */
#include "shim.h"

#define RENDSVCAPI(X) \
    X(int, aaRendsvc_IsAtLeastOneProfileDefined, (void), ()) \
    X(intptr_t, aaRendsvc_EnumerateProfiles, (unsigned flags, int project), (flags, project)) \
    X(intptr_t, aaRendsvc_FindProfileByName, (const void *name), (name)) \
    X(intptr_t, aaRendsvc_FindProfileByID, (int id), (id)) \
    X(intptr_t, aaRendsvc_GetProfileDefaultPresentationOption, (intptr_t profile), (profile)) \
    X(intptr_t, aaRendsvc_GetProfileDefaultRenditionOption, (intptr_t profile), (profile)) \
    X(intptr_t, aaRendsvc_GetProfileDefaultFilenameOption, (intptr_t profile), (profile)) \
    X(intptr_t, aaRendsvc_GetProfileDefaultDestinationOption, (intptr_t profile), (profile)) \
    X(int, aaRendsvc_GetAtomName, (intptr_t atom, void *value, int length), (atom, value, length)) \
    X(int, aaRendsvc_GetDefaultProfileForProject, (int project, int *profile), (project, profile)) \
    X(int, aaRendsvc_SetDefaultProfileForProject, (int project, int profile), (project, profile)) \
    X(int, aaRendsvc_Submit, (int count, const void *guids, short flags, intptr_t presentation, intptr_t rendition, intptr_t filename, intptr_t destination, const void *pattern), \
        (count, guids, flags, presentation, rendition, filename, destination, pattern))

SHIM_LIBRARY(RENDSVCAPI)
