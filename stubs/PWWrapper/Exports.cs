// Stand-in for the native client libraries (dmscli.dll ...) that 005's files bind with
// [DllImport]: the C# side of stubs/native. Each method here is the export of the same name; the
// gcc-built lib<name>.dll.so forwards to it once Register has handed it the method's pointer.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PWWrapper
{
    internal static class Exports
    {
        [DllImport("dmscli.dll", EntryPoint = "shim_register")]
        private static extern int RegisterDmscli(string name, IntPtr function);

        /// <summary>Hands the native stand-ins a pointer to each of their exports below.</summary>
        internal static void Register()
        {
            foreach (MethodInfo method in typeof(Dmscli).GetMethods(BindingFlags.Static | BindingFlags.Public))
                RegisterDmscli(method.Name, method.MethodHandle.GetFunctionPointer());
            foreach (MethodInfo method in typeof(Dmawin).GetMethods(BindingFlags.Static | BindingFlags.Public))
                RegisterDmawin(method.Name, method.MethodHandle.GetFunctionPointer());
            foreach (MethodInfo method in typeof(Dmsgen).GetMethods(BindingFlags.Static | BindingFlags.Public))
                RegisterDmsgen(method.Name, method.MethodHandle.GetFunctionPointer());
            foreach (MethodInfo method in typeof(Rendsvcapi).GetMethods(BindingFlags.Static | BindingFlags.Public))
                RegisterRendsvcapi(method.Name, method.MethodHandle.GetFunctionPointer());
            foreach (MethodInfo method in typeof(PWSpatialWrapper).GetMethods(BindingFlags.Static | BindingFlags.Public))
                RegisterPWSpatialWrapper(method.Name, method.MethodHandle.GetFunctionPointer());
        }

        [DllImport("dmawin.dll", EntryPoint = "shim_register")]
        private static extern int RegisterDmawin(string name, IntPtr function);

        [DllImport("dmsgen.dll", EntryPoint = "shim_register")]
        private static extern int RegisterDmsgen(string name, IntPtr function);

        [DllImport("rendsvcapi.dll", EntryPoint = "shim_register")]
        private static extern int RegisterRendsvcapi(string name, IntPtr function);

        [DllImport("PWSpatialWrapper.dll", EntryPoint = "shim_register")]
        private static extern int RegisterPWSpatialWrapper(string name, IntPtr function);

        [ModuleInitializer]
        internal static void OnLoad()
        {
            RuntimeHelpers.RunClassConstructor(typeof(PWWrapper).TypeHandle);
        }

        private static readonly Dictionary<string, IntPtr> s_strings = new Dictionary<string, IntPtr>();

        /// <summary>A native copy of a string that stays valid for the life of the process.</summary>
        internal static IntPtr NativeString(string value)
        {
            if (value == null)
                return IntPtr.Zero;
            IntPtr copy;
            lock (s_strings)
            {
                if (!s_strings.TryGetValue(value, out copy))
                    s_strings[value] = copy = Marshal.StringToHGlobalUni(value);
            }
            return copy;
        }

        internal static unsafe string Text(char* value)
        {
            return value == null ? null : new string(value);
        }

        internal static int Bool(bool value)
        {
            return value ? 1 : 0;
        }
    }

    /// <summary>dmscli.dll</summary>
    public static class Dmscli
    {
        [UnmanagedCallersOnly]
        public static IntPtr aaApi_GetDatasourceHostname(int index)
        {
            return Exports.NativeString(PWWrapper.DatasourceSetting(index, PWWrapper.GCFG_HOST));
        }

        [UnmanagedCallersOnly]
        public static IntPtr aaApi_GetDatasourceInternalName(int index)
        {
            return Exports.NativeString(PWWrapper.aaApi_GetDatasourceName(index));
        }

        [UnmanagedCallersOnly]
        public static int aaApi_GetDatasourceType(int index)
        {
            string type = PWWrapper.DatasourceSetting(index, PWWrapper.GCFG_DBTYPE);
            return type == null ? 0 : int.Parse(type);
        }

        /// <summary>Every datasource of the stand-in is reached through the one interface it has, ODBC (1).</summary>
        [UnmanagedCallersOnly]
        public static int aaApi_GetDatasourceInterfaceType(int index)
        {
            return PWWrapper.aaApi_GetDatasourceName(index) == null ? 0 : 1;
        }

        [UnmanagedCallersOnly]
        public static int aaApi_IsDatasourceSSO(int index)
        {
            return Exports.Bool(PWWrapper.DatasourceSetting(index, PWWrapper.GCFG_SSO) == "1");
        }

        /// <summary>No datasource of the stand-in signs in through a token service.</summary>
        [UnmanagedCallersOnly]
        public static int aaApi_IsDatasourceSTS(int index)
        {
            return Exports.Bool(false);
        }

        [UnmanagedCallersOnly]
        public static unsafe int aaApi_SelectDatasourcesByServer2(uint flags, char* server, uint type)
        {
            return PWWrapper.SelectDatasourcesByServer(new string(server));
        }

        [UnmanagedCallersOnly]
        public static unsafe int aaApi_CreateStorage(int id, char* name, char* description, char* node, char* path, char* protocol)
        {
            return Exports.Bool(PWWrapper.CreateStorage(id, Exports.Text(name), Exports.Text(description), Exports.Text(node), Exports.Text(path), Exports.Text(protocol)));
        }

        /// <summary>Fills the caller's structure: its size, user free space, user volume size, total volume size, total file size.</summary>
        [UnmanagedCallersOnly]
        public static unsafe int aaApi_GetStorageAttributes(int id, ulong* attributes)
        {
            return Exports.Bool(PWWrapper.GetStorageAttributes(id, out attributes[1], out attributes[2], out attributes[3], out attributes[4]));
        }

        /// <summary>The create-params structure of a datasource configuration entry, as the caller lays it out.</summary>
        public unsafe struct DatasourceConfigEntry
        {
            public int Size;
            public char* HostName;
            public char* Description;
            public int DbType;
            public char* OdbcName;
            public char* DbUserName;
            public char* DbPassword;
            public int SSO;
        }

        /// <summary>Registers a datasource: it is created, with the database user as its administrator.</summary>
        [UnmanagedCallersOnly]
        public static unsafe int aaApi_CreateDatasourceConfigEntry(DatasourceConfigEntry* entry)
        {
            return Exports.Bool(PWWrapper.CreateDatasource(Exports.Text(entry->Description), Exports.Text(entry->DbUserName), Exports.Text(entry->DbPassword),
                Exports.Text(entry->HostName), entry->DbType, entry->SSO != 0));
        }

        /// <summary>Deletes a document; with the IncludeVersions flag (8) its older versions too.</summary>
        [UnmanagedCallersOnly]
        public static int aaApi_DeleteDocument(uint flags, int projectId, int documentId)
        {
            return Exports.Bool(PWWrapper.aaApi_DeleteDocument((PWWrapper.DocumentDeleteMasks)(flags & (uint)PWWrapper.DocumentDeleteMasks.IncludeVersions), projectId, documentId));
        }

        [UnmanagedCallersOnly]
        public static int aaApi_SelectAllSets()
        {
            return PWWrapper.SelectAllSets();
        }

        [UnmanagedCallersOnly]
        public static int aaApi_GetSetId(int index)
        {
            return PWWrapper.GetSetId(index);
        }

        [UnmanagedCallersOnly]
        public static IntPtr aaApi_SelectSetDataBuffer(int setId)
        {
            return PWWrapper.SelectSetDataBuffer(setId);
        }

        [UnmanagedCallersOnly]
        public static IntPtr aaApi_SelectSetMastersDataBuffer(int projectId, int documentId)
        {
            return PWWrapper.SelectSetMastersDataBuffer(projectId, documentId);
        }

        [UnmanagedCallersOnly]
        public static unsafe int aaOApi_SetAttributeLabel(IntPtr attribute, int interfaceId, char* label)
        {
            return Exports.Bool(PWWrapper.SetAttributeLabel(attribute, interfaceId, Exports.Text(label)));
        }

        [UnmanagedCallersOnly]
        public static int aaApi_CreateProjectResources(int projectId, int resourceType, int resourceId, int flags)
        {
            return Exports.Bool(PWWrapper.CreateProjectResource(projectId, resourceType, resourceId, flags));
        }

        [UnmanagedCallersOnly]
        public static int aaApi_DeleteProjectResources(int projectId, int resourceType, int resourceId)
        {
            return Exports.Bool(PWWrapper.DeleteProjectResources(projectId, resourceType, resourceId));
        }

        [UnmanagedCallersOnly]
        public static int aaApi_GetAuditLoggingSetting(int recordType, int action)
        {
            return PWWrapper.GetAuditLoggingSetting(recordType, action);
        }

        [UnmanagedCallersOnly]
        public static int aaApi_CodeSerialGenerateInit()
        {
            return Exports.Bool(PWWrapper.CodeSerialInit());
        }

        [UnmanagedCallersOnly]
        public static unsafe int aaApi_CodeSerialGenerateFieldAdd(int tableId, int columnId, char* value)
        {
            return Exports.Bool(PWWrapper.CodeSerialFieldAdd(tableId, columnId, Exports.Text(value)));
        }

        /// <summary>The serial-number limits the caller passes: flags, lower and upper limit.</summary>
        public struct SerialLimits
        {
            public uint Flags;
            public int Lower;
            public int Upper;
        }

        [UnmanagedCallersOnly]
        public static unsafe int aaApi_CodeSerialGenerate(int environmentId, int tableId, int columnId, SerialLimits* limits, int* records, int count, int* serials)
        {
            for (int i = 0; i < count; i++)
            {
                int serial = PWWrapper.CodeSerialNext(tableId, columnId, records[i], limits->Lower, limits->Upper);
                if (serial == 0)
                    return 0;
                serials[i] = serial;
            }
            return 1;
        }

        [UnmanagedCallersOnly]
        public static int aaApi_DowngradeProjectToFolder(int id, int subProjects)
        {
            return Exports.Bool(PWWrapper.DowngradeProjectToFolder(id, subProjects != 0));
        }

        [UnmanagedCallersOnly]
        public static unsafe int aaApi_DeleteWorkflowByName(char* name)
        {
            return Exports.Bool(PWWrapper.DeleteWorkflowByName(Exports.Text(name)));
        }

        [UnmanagedCallersOnly]
        public static unsafe int aaApi_DeleteStateByName(char* name)
        {
            return Exports.Bool(PWWrapper.DeleteStateByName(Exports.Text(name)));
        }

        [UnmanagedCallersOnly]
        public static int aaApi_RemoveStateFromWorkflow(int workflowId, int stateId)
        {
            return Exports.Bool(PWWrapper.RemoveStateFromWorkflow(workflowId, stateId));
        }

        /// <summary>The stand-in keeps one kind of table, the attribute table; its description is not kept.</summary>
        [UnmanagedCallersOnly]
        public static unsafe int aaApi_CreateTable(int* id, int type, char* name, char* description)
        {
            return Exports.Bool(PWWrapper.CreateTable(ref *id, Exports.Text(name)));
        }

        /// <summary>The stand-in keeps one kind of environment and neither the table's description nor the flags.</summary>
        [UnmanagedCallersOnly]
        public static unsafe int aaApi_CreateEnv(int* id, int type, char* tableName, char* tableDescription, char* name, char* description, int flags, int attrRecId)
        {
            return Exports.Bool(PWWrapper.CreateEnv(ref *id, Exports.Text(tableName), Exports.Text(name), Exports.Text(description)));
        }

        /// <summary>The caller's attribute definition; the dialog parts (control, font, extras) are not kept.</summary>
        public unsafe struct AttributeDefinition
        {
            public uint Flags;
            public int EnvironmentId, TableId, ColumnId, ControlType;
            public char* EditFont;
            public int EditFontHeight, FieldFlags, DefaultType;
            public char* DefaultValue;
            public int FieldLength;
            public char* FieldFormat;
            public int FieldAccess, ValueListType;
            public char* ValueListSource, Extra1, Extra2, Extra3, Extra4, Extra5;
            public uint VerifyFlags;
        }

        [UnmanagedCallersOnly]
        public static unsafe int aaApi_CreateEnvAttrDef(AttributeDefinition* definition)
        {
            return Exports.Bool(PWWrapper.CreateEnvAttrDef(definition->EnvironmentId, definition->TableId, definition->ColumnId, definition->FieldFlags,
                definition->DefaultType, Exports.Text(definition->DefaultValue), definition->FieldLength, Exports.Text(definition->FieldFormat),
                definition->FieldAccess, definition->ValueListType, Exports.Text(definition->ValueListSource)));
        }
    }

    /// <summary>rendsvcapi.dll: the rendition service client (Renditions.cs).</summary>
    public static class Rendsvcapi
    {
        [UnmanagedCallersOnly]
        public static int aaRendsvc_IsAtLeastOneProfileDefined()
        {
            return Exports.Bool(PWWrapper.RenditionProfileDefined());
        }

        [UnmanagedCallersOnly]
        public static IntPtr aaRendsvc_EnumerateProfiles(uint flags, int projectId)
        {
            return PWWrapper.RenditionProfiles(flags, projectId);
        }

        [UnmanagedCallersOnly]
        public static unsafe IntPtr aaRendsvc_FindProfileByName(char* name)
        {
            return PWWrapper.RenditionProfileByName(Exports.Text(name));
        }

        [UnmanagedCallersOnly]
        public static IntPtr aaRendsvc_FindProfileByID(int profileId)
        {
            return PWWrapper.RenditionProfileById(profileId);
        }

        [UnmanagedCallersOnly]
        public static IntPtr aaRendsvc_GetProfileDefaultPresentationOption(IntPtr profile)
        {
            return PWWrapper.RenditionProfileOption(profile, "o_presentation");
        }

        [UnmanagedCallersOnly]
        public static IntPtr aaRendsvc_GetProfileDefaultRenditionOption(IntPtr profile)
        {
            return PWWrapper.RenditionProfileOption(profile, "o_rendition");
        }

        [UnmanagedCallersOnly]
        public static IntPtr aaRendsvc_GetProfileDefaultFilenameOption(IntPtr profile)
        {
            return PWWrapper.RenditionProfileOption(profile, "o_filename");
        }

        [UnmanagedCallersOnly]
        public static IntPtr aaRendsvc_GetProfileDefaultDestinationOption(IntPtr profile)
        {
            return PWWrapper.RenditionProfileOption(profile, "o_destination");
        }

        [UnmanagedCallersOnly]
        public static unsafe int aaRendsvc_GetAtomName(IntPtr atom, char* value, int length)
        {
            return Exports.Bool(PWSpatialWrapper.Copy(PWWrapper.RenditionAtomName(atom), value, length));
        }

        [UnmanagedCallersOnly]
        public static unsafe int aaRendsvc_GetDefaultProfileForProject(int projectId, int* profileId)
        {
            return Exports.Bool(PWWrapper.GetDefaultRenditionProfile(projectId, out *profileId));
        }

        [UnmanagedCallersOnly]
        public static int aaRendsvc_SetDefaultProfileForProject(int projectId, int profileId)
        {
            return Exports.Bool(PWWrapper.SetDefaultRenditionProfile(projectId, profileId));
        }

        [UnmanagedCallersOnly]
        public static unsafe int aaRendsvc_Submit(int count, Guid* documents, short flags, IntPtr presentation, IntPtr rendition, IntPtr fileName, IntPtr destination, char* pattern)
        {
            return Exports.Bool(PWWrapper.SubmitRendition(new Span<Guid>(documents, count).ToArray(), flags, presentation, rendition, fileName, destination, Exports.Text(pattern)));
        }
    }

    /// <summary>PWSpatialWrapper.dll: locations of folders and documents (Geo.cs).</summary>
    public static class PWSpatialWrapper
    {
        /// <summary>Copies text and its terminating zero into a caller's buffer of length characters; false when it is null or does not fit.</summary>
        internal static unsafe bool Copy(string text, char* buffer, int length)
        {
            if (text == null || text.Length >= length)
                return false;
            text.AsSpan().CopyTo(new Span<char>(buffer, length));
            buffer[text.Length] = '\0';
            return true;
        }

        [UnmanagedCallersOnly]
        public static int AssignLocationToFolder(int projectId, double latitude, double longitude, double size)
        {
            return Exports.Bool(PWWrapper.AssignLocation(projectId, 0, PWWrapper.BoxWkt(latitude, longitude, size)));
        }

        [UnmanagedCallersOnly]
        public static int AssignPointToFolder(int projectId, double latitude, double longitude)
        {
            return Exports.Bool(PWWrapper.AssignLocation(projectId, 0, PWWrapper.PointWkt(latitude, longitude)));
        }

        [UnmanagedCallersOnly]
        public static int AssignLocationToDocument(int projectId, int documentId, double latitude, double longitude, double size)
        {
            return Exports.Bool(PWWrapper.AssignLocation(projectId, documentId, PWWrapper.BoxWkt(latitude, longitude, size)));
        }

        [UnmanagedCallersOnly]
        public static int AssignPointToDocument(int projectId, int documentId, double latitude, double longitude)
        {
            return Exports.Bool(PWWrapper.AssignLocation(projectId, documentId, PWWrapper.PointWkt(latitude, longitude)));
        }

        /// <summary>The number of points is not needed: the text holds them.</summary>
        [UnmanagedCallersOnly]
        public static unsafe int CreateGeoLocationShapeFromWKT(char* wkt, int points, int projectId, int documentId)
        {
            return Exports.Bool(PWWrapper.AssignLocation(projectId, documentId, Exports.Text(wkt)));
        }

        [UnmanagedCallersOnly]
        public static unsafe int GetProjectWKT(int projectId, char* text, int length)
        {
            return Exports.Bool(Copy(PWWrapper.Location(projectId, 0, "WKT"), text, length));
        }

        [UnmanagedCallersOnly]
        public static unsafe int GetProjectKML(int projectId, char* text, int length)
        {
            return Exports.Bool(Copy(PWWrapper.Location(projectId, 0, "KML"), text, length));
        }

        [UnmanagedCallersOnly]
        public static unsafe int GetProjectGeoJSON(int projectId, char* text, int length)
        {
            return Exports.Bool(Copy(PWWrapper.Location(projectId, 0, "GeoJSON"), text, length));
        }

        [UnmanagedCallersOnly]
        public static unsafe int GetDocumentWKT(Guid* documentGuid, char* text, int length)
        {
            return Exports.Bool(Copy(PWWrapper.DocumentLocation(*documentGuid, "WKT"), text, length));
        }

        [UnmanagedCallersOnly]
        public static unsafe int GetDocumentKML(Guid* documentGuid, char* text, int length)
        {
            return Exports.Bool(Copy(PWWrapper.DocumentLocation(*documentGuid, "KML"), text, length));
        }

        [UnmanagedCallersOnly]
        public static unsafe int GetDocumentGeoJSON(Guid* documentGuid, char* text, int length)
        {
            return Exports.Bool(Copy(PWWrapper.DocumentLocation(*documentGuid, "GeoJSON"), text, length));
        }
    }

    /// <summary>dmawin.dll: access control to and from a file.</summary>
    public static class Dmawin
    {
        /// <summary>No spreadsheet program is installed here: the module takes its CSV path.</summary>
        [UnmanagedCallersOnly]
        public static int aaApi_IsExcelInstalled(int minimumVersion)
        {
            return Exports.Bool(false);
        }

        [UnmanagedCallersOnly]
        public static unsafe int aaApi_ExportAccessControl(Guid* root, char* file, int format, int levels, int flags)
        {
            return Exports.Bool(PWWrapper.ExportAccessControl(*root, PWWrapper.LocalPath(Exports.Text(file)), format, levels));
        }

        [UnmanagedCallersOnly]
        public static unsafe int aaApi_ImportAccessControl(Guid* root, char* file, int format, int levels, int flags)
        {
            return PWWrapper.ImportAccessControl(*root, PWWrapper.LocalPath(Exports.Text(file)), format, levels);
        }
    }

    /// <summary>dmsgen.dll</summary>
    public static class Dmsgen
    {
        [UnmanagedCallersOnly]
        public static unsafe int aaApi_CopyFile(char* source, char* target, int overwrite)
        {
            return Exports.Bool(PWWrapper.CopyLocalFile(PWWrapper.LocalPath(Exports.Text(source)), PWWrapper.LocalPath(Exports.Text(target)), overwrite != 0));
        }
    }
}
