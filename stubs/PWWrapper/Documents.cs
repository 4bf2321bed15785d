// Stand-in for the datasource client API (PWWrapper): documents (dms_doc). A document's file is
// kept in <storage path>/<folder code>/<document id>/<file name> of its storage area. The active
// version of a document has o_original 0; each older version is a row of its own whose
// o_original is the active document's id. Check-out and copy-out put the file in the user's
// working folder, <working folder>/<folder code>/<file name>.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        /// <summary>The value is the index of the column in s_documentColumns (1 and 20 are the ids that buffer reads use; the copy by project reads 21 as the file name).</summary>
        public enum DocumentProperty
        {
            aaAPI_DOC_ID = 1, DocumentID = 1, DocumentId = 1, lDocumentId = 1, Enum_DocProp_Id = 1, ITEMNO = 1, DOCUMENT_DOC_NO = 1,
            aaAPI_DOC_PROJECT_ID = 2, ProjectId = 2, PARENTPROJNO = 2, WSdProjectId = 2,
            aaAPI_DOC_FILENAME = 3, FileName = 3, Filename = 3, DOCUMENT_FILENAME = 3, IDENTIFY = 3,
            aaAPI_DOC_DESCR = 4, Description = 4, PW_DOC_PROP_DESCR = 4,
            aaAPI_DOC_WORKFLOW = 5, WorkflowId = 5, Workflow = 5, PW_DOC_PROP_WORKFLOW = 5, WSdWorkflowId = 5,
            aaAPI_DOC_STATE = 6, StateId = 6, State = 6, PW_DOC_PROP_STATE = 6, WSdStateId = 6,
            aaAPI_DOC_VERSION = 7, Version = 7, VERSION = 7, VersionString = 7, PW_DOC_PROP_VERSION_STRING = 7, DisplayVersion = 7,
            aaAPI_DOC_VERSION_SEQUENCE = 8, VersionSequence = 8, VersSequence = 8, VERSIONSEQ = 8, PW_DOC_PROP_VERSION_SEQUENCE = 8, lMaxVersionNo = 8, Enum_DocProp_Version = 8, WSdVersionNumber = 8,
            aaAPI_DOC_ORIGINAL_NUMBER = 9, OriginalNumber = 9, Ver = 9,
            aaAPI_DOC_STATUS = 10,
            PW_DOC_PROP_IS_OLD_VERSION = 11, WSdIsNotCurrentVersion = 11,
            PW_DOC_PROP_ACTIVE_VERSION = 12, LatestVers = 12,
            CreateTime = 13, PW_DOC_PROP_CREATE_TIME = 13,
            UpdateTime = 14, PW_DOC_PROP_UPDATE_TIME = 14, LastUpdated = 14, WSdLastModifyDate = 14,
            FileUpdateTime = 15, FILEUPDATETIME = 15, PW_DOC_PROP_FILE_UPDATE_TIME = 15, FileLastwriteTime = 15,
            Creator = 16, PW_DOC_PROP_CREATE_USER = 16,
            Updater = 17, PW_DOC_PROP_UPDATE_USER = 17, PW_DOC_PROP_UPDATE_USER_NO_FILE_TOUCH = 17,
            FileUpdater = 18,
            lDocType = 19,
            aaAPI_DOC_NAME = 20, Name = 20, NAME = 20, DocumentName = 20, PW_DOC_PROP_DOCUMENT_NAME = 20, PW_DOC_PROP_ITEMNAME = 20, WSdName = 20,
            lDoccheckoutStatus = 22,
            PW_DOC_PROP_LOCK_DATE = 23,
            SDO = 24,
            Enum_DocProp_IsDeleted = 25,
            Enum_DocProp_WSId = 26,
            Enum_DocProp_WSRev = 27,
            IsFinal = 28, FINAL_flag = 28,
            SetID = 1, SetNumber = 24, WSdSavedSet = 14,
        }

        private static readonly string[] s_documentColumns =
        {
            null, "o_itemno", "o_projectno", "o_filename", "o_itemdesc", "o_workflowno", "o_stateno", "o_version", "o_versionseq", "o_original", "o_status",
            "o_isold", "o_activeno", "o_credatetime", "o_updatetime", "o_fupdatetime", "o_creatorno", "o_updaterno", "o_fupdaterno", "o_itemtype", "o_itemname",
            "o_filename", "o_isout", "o_lockdate", "o_settype", "o_deleted", "o_wsid", "o_wsrev", "o_final"
        };

        public enum DocumentType { PW_DOCTYPE_EMPTY = 0, Document = 1, DT_PROJECTWISE = 1, DT_PROJECTWISE_DOCUMENT = 1, PW_DOCTYPE_PRIME = 1, MicroStation = 1, Abstract = 15 }

        [Flags]
        public enum DocumentCreationFlag : uint { NONE = 0, aaGuiFileOpenForCreate = 1, PW_CREATE_TO_ONLINE = 2, CVF_EXTERN_AFTER_CKIN = 4 }

        [Flags]
        public enum NewVersionCreationFlags : uint { AUTOINCREMENT = 1, CONVCURRTOOLD = 2, NEW_VERSION_REPLACE_FILE = 4, PW_NEW_VERSION_CF_COPY_PROPERTIES = 8, PW_NEW_VERSION_CF_NEW_ITEM_VERSION_NO = 16 }

        [Flags]
        public enum DocumentCopyFlags : uint { Deep = 1, Fetch = 2, COPYAREAS = 4, COPYCONNECTORFILE = 8, aaCopy_KeepVersion = 16 }

        [Flags]
        public enum CreateVersionsFromSourceFlags : uint { Enum_VsFlags_BumpState = 16, Both = 32 }

        [Flags]
        public enum FetchDocumentFlags : uint
        {
            Lock = 1, CheckOutAsReadOnly = 2, FETCHDOC_READONLY = 2, PW_FETCH_AS_READONLY = 2, CopiedOutFilename = 4, DontSynchronize = 8,
            OmitGuiQuery = 16, FETCHDOC_NO_REFERENCES = 32
        }

        /// <summary>A document by folder and id, as the document commands take it.</summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        public struct AaDocItem
        {
            public int lProjectId;
            public int lDocumentId;
        }

        /// <summary>What aaApi_ModifyDocument2 changes: the fields whose bit is in ulMask.</summary>
        public struct DocumentParameters
        {
            public uint ulMask;
            public int ProjectId;
            public int DocumentId;
            public string FileName;
            public string Name;
            public string Description;
            public string MimeType;
            public string Revision;
            public string Version;
            public Guid GuidDoc;
        }

        private const uint MASK_FILENAME = 16, MASK_DESCRIPTION = 32, MASK_NAME = 16384, MASK_VERSION = 32768;

        [Flags]
        public enum DocumentDeleteMasks { None = 0, DeleteDatabase = 1, PW_DOCDEL_DELETE_ITEM = 1, DeletePermanent = 2, Local = 4, IncludeVersions = 8, ALLVERSIONS = 8 }

        private const string DocumentSelect = "select d.*, (d.o_original <> 0) as o_isold, (case d.o_original when 0 then d.o_itemno else d.o_original end) as o_activeno, (d.o_status <> 'I') as o_isout from dms_doc d";

        private static int SelectDocuments(string where, params object[] args)
        {
            return SelectInto("document", DocumentSelect + " where " + where + " order by d.o_itemname, d.o_versionseq", args);
        }

        public static int aaApi_SelectDocument(int projectId, int documentId)
        {
            return SelectDocuments("d.o_projectno = @p0 and d.o_itemno = @p1", projectId, documentId);
        }

        public static int aaApi_SelectDocumentsByProjectId(int projectId)
        {
            return SelectDocuments("d.o_projectno = @p0", projectId);
        }

        public static int aaApi_GUIDSelectDocument(ref Guid documentGuid)
        {
            return SelectDocuments("lower(d.o_docguid) = @p0", documentGuid.ToString());
        }

        private const string ByNameProp = "d.o_projectno = @p0 and (@p1 is null or d.o_filename like @p1) and (@p2 is null or d.o_itemname like @p2) and (@p3 is null or d.o_itemdesc like @p3) and (@p4 is null or d.o_version like @p4)";

        /// <summary>A folder's documents whose file name, name, description and version match (null: any); * is a wildcard.</summary>
        public static int aaApi_SelectDocumentsByNameProp(int projectId, string fileName, string name, string description, string version)
        {
            return SelectDocuments(ByNameProp, projectId, LikeOrNull(fileName), LikeOrNull(name), LikeOrNull(description), LikeOrNull(version));
        }

        private static string LikeOrNull(string pattern)
        {
            return string.IsNullOrEmpty(pattern) ? null : Like(pattern);
        }

        public static int aaApi_SelectDocumentsByProp(int projectId, int documentId, int fileType, int itemType, int applicationId, int departmentId, string fileName, string name,
            string description, string version, int creatorId, int updaterId, int workflowId, int stateId, string comment, int setId, int flags)
        {
            // In this stub only the folder, file name, name, description and version narrow the
            // selection. The document id, file and item types, application, department, workspace
            // profile, creator, updater, workflow, state, comment, set and flags are all ignored.
            // The library's select by properties also matches on those values.
            return aaApi_SelectDocumentsByNameProp(projectId, fileName, name, description, version);
        }

        /// <summary>The versions of a document: the active one and its older versions.</summary>
        public static int aaApi_SelectDocumentVersions(int projectId, int documentId)
        {
            return SelectDocuments("d.o_projectno = @p0 and (d.o_itemno = @p1 or d.o_original = @p1)", projectId, ActiveDocument(projectId, documentId));
        }

        private static int ActiveDocument(int projectId, int documentId)
        {
            int original = ScalarInt("select o_original from dms_doc where o_projectno = @p0 and o_itemno = @p1", projectId, documentId);
            return original == 0 ? documentId : original;
        }

        public static int aaApi_GetDocumentId(int index)
        {
            return SelectedInt("document", "o_itemno", index);
        }

        public static int aaApi_GetDocumentNumericProperty(DocumentProperty property, int index)
        {
            return SelectedInt("document", s_documentColumns[(int)property], index);
        }

        public static string aaApi_GetDocumentStringProperty(DocumentProperty property, int index)
        {
            return SelectedString("document", s_documentColumns[(int)property], index);
        }

        public static string GetGuidStringFromIds(int projectId, int documentId)
        {
            return Convert.ToString(Scalar("select o_docguid from dms_doc where o_projectno = @p0 and o_itemno = @p1", projectId, documentId));
        }

        /// <summary>A document's moniker: datasource and GUID.</summary>
        public static string GetMonikerStringFromDocumentIds(int projectId, int documentId)
        {
            string guid = GetGuidStringFromIds(projectId, documentId);
            return string.IsNullOrEmpty(guid) ? string.Empty : string.Format("pw://{0}/Documents/D{{{1}}}", s_current.Datasource, guid);
        }

        public static string GetMonikerStringFromDocumentGuid(Guid documentGuid)
        {
            DataRow document = DocumentRow(documentGuid);
            return document == null ? string.Empty : GetMonikerStringFromDocumentIds(Convert.ToInt32(document["o_projectno"]), Convert.ToInt32(document["o_itemno"]));
        }

        public static string GetDocumentURL(int projectId, int documentId)
        {
            return GetMonikerStringFromDocumentIds(projectId, documentId);
        }

        public static string GetDocumentURL(int projectId, int documentId, string datasource)
        {
            string guid = GetGuidStringFromIds(projectId, documentId);
            return string.IsNullOrEmpty(guid) ? string.Empty : string.Format("pw://{0}/Documents/D{{{1}}}", datasource, guid);
        }

        /// <summary>Folder path and document name: A\B\name.</summary>
        public static string GetDocumentNamePath(int projectId, int documentId)
        {
            string name = Convert.ToString(Scalar("select o_itemname from dms_doc where o_projectno = @p0 and o_itemno = @p1", projectId, documentId));
            return GetProjectNamePath2(projectId) + "\\" + name;
        }

        public static string GetDocumentNamePath(Guid documentGuid)
        {
            DataRow document = DocumentRow(documentGuid);
            return document == null ? string.Empty : GetDocumentNamePath(Convert.ToInt32(document["o_projectno"]), Convert.ToInt32(document["o_itemno"]));
        }

        private static DataRow DocumentRow(int projectId, int documentId)
        {
            DataTable table = Db == null ? new DataTable() : Select(Db, "select * from dms_doc where o_projectno = @p0 and o_itemno = @p1", projectId, documentId);
            if (table.Rows.Count == 0)
                SetError(ERR_NOT_FOUND);
            return table.Rows.Count == 0 ? null : table.Rows[0];
        }

        private static DataRow DocumentRow(Guid documentGuid)
        {
            DataTable table = Db == null ? new DataTable() : Select(Db, "select * from dms_doc where lower(o_docguid) = @p0", documentGuid.ToString());
            if (table.Rows.Count == 0)
                SetError(ERR_NOT_FOUND);
            return table.Rows.Count == 0 ? null : table.Rows[0];
        }

        /// <summary>The file of a document in its storage area, or null when it has none.</summary>
        private static string DocumentFile(DataRow document)
        {
            DataTable row = Select(Db, "select s.o_path, p.o_code from dms_proj p, dms_stor s where p.o_projectno = @p0 and s.o_storno = @p1", document["o_projectno"], document["o_storno"]);
            return row.Rows.Count == 0 || string.IsNullOrEmpty(document["o_filename"].ToString()) ? null
                : Path.Combine(row.Rows[0][0].ToString(), row.Rows[0][1].ToString(), document["o_itemno"].ToString(), document["o_filename"].ToString());
        }

        /// <summary>Where check-out and copy-out put a document's file.</summary>
        private static string WorkingFile(DataRow document)
        {
            return Path.Combine(aaApi_GetWorkingDirectory(), Convert.ToString(Scalar("select o_code from dms_proj where o_projectno = @p0", document["o_projectno"])),
                document["o_filename"].ToString());
        }

        /// <summary>Copies a file into a document's place in its storage area and records its size and time.</summary>
        private static void StoreFile(int documentId, string sourceFile)
        {
            DataRow document = Select(Db, "select * from dms_doc where o_itemno = @p0", documentId).Rows[0];
            string file = DocumentFile(document);
            if (file == null)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            if (sourceFile != null && File.Exists(sourceFile))
                File.Copy(sourceFile, file, true);
            else if (!File.Exists(file))
                File.WriteAllBytes(file, new byte[0]);
            Execute(Db, "update dms_doc set o_size = @p0, o_fupdatetime = @p1, o_fupdaterno = @p2 where o_itemno = @p3", new FileInfo(file).Length, Now(), aaApi_GetCurrentUserId(), documentId);
        }

        /// <summary>
        /// Creates a document in a folder (with the folder's storage area, workflow and state unless
        /// given), its file copied from the source file; an abstract document has no file.
        /// </summary>
        public static bool aaApi_CreateDocument(ref int documentId, int projectId, int storageId, int fileType, DocumentType itemType, int applicationId, int departmentId,
            int workspaceProfileId, string sourceFile, string fileName, string name, string description, string version, bool leaveOut, DocumentCreationFlag flags,
            StringBuilder workingFile, int bufferSize, ref int attributeId)
        {
            if (Db == null || !ProjectExists(projectId))
                return false;
            if (!string.IsNullOrEmpty(sourceFile) && !File.Exists(sourceFile) && itemType != DocumentType.Abstract)
                return SetError(ERR_NOT_FOUND, sourceFile);
            fileName = itemType == DocumentType.Abstract ? "" : (string.IsNullOrEmpty(fileName) ? Path.GetFileName(sourceFile ?? "") : fileName);
            name = string.IsNullOrEmpty(name) ? fileName : name;
            if (ScalarInt("select count(*) from dms_doc where o_projectno = @p0 and o_original = 0 and (lower(o_itemname) = lower(@p1) or (@p2 <> '' and lower(o_filename) = lower(@p2)))", projectId, name, fileName) > 0)
                return SetError(ERR_EXISTS, name);
            DataRow project = Select(Db, "select * from dms_proj where o_projectno = @p0", projectId).Rows[0];
            Execute(Db, "insert into dms_doc (o_projectno, o_itemname, o_itemdesc, o_version, o_filename, o_applno, o_itemtype, o_workflowno, o_stateno, o_storno, " +
                "o_creatorno, o_updaterno, o_fupdaterno, o_credatetime, o_updatetime, o_fupdatetime, o_docguid) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p10, @p10, @p11, @p11, @p11, @p12)",
                projectId, name, description ?? "", version ?? "", fileName, applicationId, (int)itemType, project["o_workflowno"], project["o_stateno"],
                storageId > 0 ? storageId : project["o_defaultstor"], aaApi_GetCurrentUserId(), Now(), Guid.NewGuid().ToString());
            documentId = ScalarInt("select last_insert_rowid()");
            AddAuditRecord(AuditObjectType.Document, documentId, null, (int)AuditTrailActionType.CREATE, null);
            if (itemType != DocumentType.Abstract)
                StoreFile(documentId, sourceFile);
            return Ok();
        }

        /// <summary>
        /// Makes a new version of a document: its current state is kept as an older version, and
        /// the document goes on under the given version text (the next number when it is empty).
        /// </summary>
        public static bool aaApi_NewDocumentVersion(NewVersionCreationFlags flags, int projectId, int documentId, string version, string comment, ref int newDocumentId)
        {
            DataRow document = Db == null ? null : DocumentRow(projectId, ActiveDocument(projectId, documentId));
            if (document == null)
                return false;
            int active = Convert.ToInt32(document["o_itemno"]);
            newDocumentId = CopyDocumentRow(document, projectId, Convert.ToInt32(document["o_storno"]), null, null, null, document["o_docguid"].ToString() == "" ? null : Guid.NewGuid().ToString());
            Execute(Db, "update dms_doc set o_original = @p0 where o_itemno = @p1", active, newDocumentId);
            int sequence = Convert.ToInt32(document["o_versionseq"]) + 1;
            if (string.IsNullOrEmpty(version))
                version = sequence.ToString(CultureInfo.InvariantCulture);
            Execute(Db, "update dms_doc set o_versionseq = @p0, o_version = @p1, o_updaterno = @p2, o_updatetime = @p3 where o_itemno = @p4", sequence, version, aaApi_GetCurrentUserId(), Now(), active);
            AddAuditRecord(AuditObjectType.Document, active, null, (int)AuditTrailActionType.VERSION, comment);
            return Ok();
        }

        /// <summary>Inserts a copy of a document row (file included) into a folder; returns the new id.</summary>
        private static int CopyDocumentRow(DataRow document, int projectId, int storageId, string fileName, string name, string description, string guid)
        {
            Execute(Db, "insert into dms_doc (o_projectno, o_original, o_itemname, o_itemdesc, o_version, o_versionseq, o_filename, o_size, o_applno, o_itemtype, " +
                "o_workflowno, o_stateno, o_storno, o_status, o_creatorno, o_updaterno, o_fupdaterno, o_credatetime, o_updatetime, o_fupdatetime, o_docguid) " +
                "select @p0, 0, coalesce(@p1, o_itemname), coalesce(@p2, o_itemdesc), o_version, o_versionseq, coalesce(@p3, o_filename), o_size, o_applno, o_itemtype, o_workflowno, o_stateno, " +
                "@p4, 'I', o_creatorno, @p5, o_fupdaterno, o_credatetime, @p6, o_fupdatetime, @p7 from dms_doc where o_itemno = @p8",
                projectId, name, description, fileName, storageId, aaApi_GetCurrentUserId(), Now(), guid ?? Guid.NewGuid().ToString(), document["o_itemno"]);
            int copy = ScalarInt("select last_insert_rowid()");
            string from = DocumentFile(document);
            if (from != null && File.Exists(from))
                StoreFile(copy, from);
            CopyAttributes(Convert.ToInt32(document["o_projectno"]), Convert.ToInt32(document["o_itemno"]), projectId, copy);
            return copy;
        }

        public static int aaApi_GetEnvIdByProject(int projectId)
        {
            return ScalarInt("select o_envno from dms_proj where o_projectno = @p0", projectId);
        }

        /// <summary>A document's first attribute row, as column name and value.</summary>
        public static SortedList<string, string> GetAllAttributeColumnValuesInList(int projectId, int documentId)
        {
            List<SortedList<string, string>> rows = GetAllAttributesAndAllColumnValuesInList(projectId, documentId);
            return rows.Count == 0 ? new SortedList<string, string>(StringComparer.OrdinalIgnoreCase) : rows[0];
        }

        /// <summary>Copies a document's attribute rows to another document when both folders share the attribute table.</summary>
        private static void CopyAttributes(int fromProjectId, int fromDocumentId, int toProjectId, int toDocumentId)
        {
            string table = AttributeTable(fromProjectId);
            if (table == null || table != AttributeTable(toProjectId))
                return;
            foreach (SortedList<string, string> row in GetAllAttributesAndAllColumnValuesInList(fromProjectId, fromDocumentId))
            {
                foreach (string key in new[] { "o_projectno", "o_itemno", "a_attrno" })
                    row.Remove(key);
                SetAttributesValues(toProjectId, toDocumentId, row, false);
            }
        }

        /// <summary>Copies a document to a folder; file name, name and description replace the source's when given.</summary>
        public static bool aaApi_CopyDocument(int projectId, int documentId, int targetProjectId, ref int newDocumentId, string workingDirectory, string fileName, string name,
            string description, DocumentCopyFlags flags)
        {
            DataRow document = Db == null ? null : DocumentRow(projectId, documentId);
            if (document == null || !ProjectExists(targetProjectId))
                return false;
            string newName = name ?? document["o_itemname"].ToString(), newFile = fileName ?? document["o_filename"].ToString();
            if (ScalarInt("select count(*) from dms_doc where o_projectno = @p0 and o_original = 0 and (lower(o_itemname) = lower(@p1) or (@p2 <> '' and lower(o_filename) = lower(@p2)))", targetProjectId, newName, newFile) > 0)
                return SetError(ERR_EXISTS, newName);
            newDocumentId = CopyDocumentRow(document, targetProjectId, ScalarInt("select o_defaultstor from dms_proj where o_projectno = @p0", targetProjectId), fileName, name, description, null);
            if ((flags & DocumentCopyFlags.aaCopy_KeepVersion) == 0)
                Execute(Db, "update dms_doc set o_version = '', o_versionseq = 0 where o_itemno = @p0", newDocumentId);
            AddAuditRecord(AuditObjectType.Document, newDocumentId, null, (int)AuditTrailActionType.COPY, null);
            return Ok();
        }

        /// <summary>For each pair, a new version of the target document whose file and properties come from the source document.</summary>
        public static bool aaApi_CreateDocumentVersionsFromSource(IntPtr targetContext, AaDocItem[] targets, IntPtr sourceContext, AaDocItem[] sources, int count, string message,
            CreateVersionsFromSourceFlags flags, IntPtr reserved, int stateId)
        {
            for (int i = 0; i < count; i++)
            {
                DataRow source = Db == null ? null : DocumentRow(sources[i].lProjectId, sources[i].lDocumentId);
                int newVersion = 0;
                if (source == null || !aaApi_NewDocumentVersion(NewVersionCreationFlags.AUTOINCREMENT, targets[i].lProjectId, targets[i].lDocumentId, null, message, ref newVersion))
                    return false;
                int target = ActiveDocument(targets[i].lProjectId, targets[i].lDocumentId);
                Execute(Db, "update dms_doc set o_itemdesc = @p0, o_filename = @p1 where o_itemno = @p2", source["o_itemdesc"], source["o_filename"], target);
                StoreFile(target, DocumentFile(source));
            }
            return Ok();
        }

        /// <summary>
        /// Moves a document (with its older versions, files and attribute rows) to another folder;
        /// attribute rows go only where the folder has the same attribute table.
        /// </summary>
        public static bool aaApi_MoveDocument(int projectId, int documentId, int targetProjectId, ref int newDocumentId, string workingDirectory, string fileName, string name,
            string description, DocumentCopyFlags flags)
        {
            DataRow document = Db == null ? null : DocumentRow(projectId, documentId);
            if (document == null || !ProjectExists(targetProjectId))
                return false;
            int storage = ScalarInt("select o_defaultstor from dms_proj where o_projectno = @p0", targetProjectId);
            string fromTable = AttributeTable(projectId), toTable = AttributeTable(targetProjectId);
            if (fromTable != null)
                Execute(Db, string.Format(fromTable == toTable ? "update \"{0}\" set o_projectno = @p2 where o_projectno = @p0 and o_itemno in (select o_itemno from dms_doc where o_itemno = @p1 or o_original = @p1)"
                    : "delete from \"{0}\" where o_projectno = @p0 and o_itemno in (select o_itemno from dms_doc where o_itemno = @p1 or o_original = @p1)", fromTable), projectId, documentId, targetProjectId);
            foreach (DataRow version in Select(Db, "select * from dms_doc where o_itemno = @p0 or o_original = @p0", documentId).Rows)
            {
                string from = DocumentFile(version);
                Execute(Db, "update dms_doc set o_projectno = @p0, o_storno = @p1, o_itemname = coalesce(@p2, o_itemname), o_filename = coalesce(@p3, o_filename), o_itemdesc = coalesce(@p4, o_itemdesc) where o_itemno = @p5",
                    targetProjectId, storage, name, fileName, description, version["o_itemno"]);
                if (from != null && File.Exists(from))
                {
                    StoreFile(Convert.ToInt32(version["o_itemno"]), from);
                    File.Delete(from);
                }
            }
            newDocumentId = documentId;
            AddAuditRecord(AuditObjectType.Document, documentId, null, (int)AuditTrailActionType.MOVED, null);
            return Ok();
        }

        private static bool ModifyDocument(DataRow document, string fileName, string name, string description, string version)
        {
            if (document == null)
                return false;
            string from = DocumentFile(document);
            Execute(Db, "update dms_doc set o_filename = coalesce(@p0, o_filename), o_itemname = coalesce(@p1, o_itemname), o_itemdesc = coalesce(@p2, o_itemdesc), " +
                "o_version = coalesce(@p3, o_version), o_updaterno = @p4, o_updatetime = @p5 where o_itemno = @p6",
                string.IsNullOrEmpty(fileName) ? null : fileName, string.IsNullOrEmpty(name) ? null : name, description, version, aaApi_GetCurrentUserId(), Now(), document["o_itemno"]);
            AddAuditRecord(AuditObjectType.Document, Convert.ToInt32(document["o_itemno"]), null, (int)AuditTrailActionType.MODIFY, null);
            if (!string.IsNullOrEmpty(fileName) && from != null && File.Exists(from))
            {
                StoreFile(Convert.ToInt32(document["o_itemno"]), from);
                if (!string.Equals(from, DocumentFile(Select(Db, "select * from dms_doc where o_itemno = @p0", document["o_itemno"]).Rows[0]), StringComparison.Ordinal))
                    File.Delete(from);
            }
            return Ok();
        }

        /// <summary>Changes a document's file name, name and description (null or empty: unchanged) and its application (0: unchanged).</summary>
        public static bool aaApi_ModifyDocument(int projectId, int documentId, int fileType, int itemType, int applicationId, int departmentId, int workspaceProfileId,
            string fileName, string name, string description)
        {
            DataRow document = Db == null ? null : DocumentRow(projectId, documentId);
            if (document != null && applicationId > 0)
                Execute(Db, "update dms_doc set o_applno = @p0 where o_itemno = @p1", applicationId, document["o_itemno"]);
            return ModifyDocument(document, fileName, name, description, null);
        }

        public static bool aaApi_GUIDModifyDocument(ref Guid documentGuid, int fileType, int itemType, int applicationId, int departmentId, int workspaceProfileId,
            string fileName, string name, string description)
        {
            return Db != null && ModifyDocument(DocumentRow(documentGuid), fileName, name, description, null);
        }

        public static bool aaApi_ModifyDocument2(ref DocumentParameters parameters)
        {
            return Db != null && ModifyDocument(DocumentRow(parameters.ProjectId, parameters.DocumentId),
                (parameters.ulMask & MASK_FILENAME) != 0 ? parameters.FileName : null, (parameters.ulMask & MASK_NAME) != 0 ? parameters.Name : null,
                (parameters.ulMask & MASK_DESCRIPTION) != 0 ? parameters.Description : null, (parameters.ulMask & MASK_VERSION) != 0 ? parameters.Version : null);
        }

        /// <summary>Replaces a document's file with another file, under a new file name when one is given.</summary>
        public static bool aaApi_ChangeDocumentFile4(int projectId, int documentId, uint timeStampOption, string newFile, string newFileName, string reserved)
        {
            DataRow document = Db == null ? null : DocumentRow(projectId, documentId);
            if (document == null)
                return false;
            if (!File.Exists(newFile))
                return SetError(ERR_NOT_FOUND, newFile);
            string old = DocumentFile(document);
            if (!string.IsNullOrEmpty(newFileName))
                Execute(Db, "update dms_doc set o_filename = @p0 where o_itemno = @p1", newFileName, documentId);
            StoreFile(documentId, newFile);
            if (old != null && File.Exists(old) && old != DocumentFile(DocumentRow(projectId, documentId)))
                File.Delete(old);
            return Ok();
        }

        public static bool aaApi_ChangeDocumentFile(int projectId, int documentId, string newFile)
        {
            return aaApi_ChangeDocumentFile4(projectId, documentId, 0, newFile, null, null);
        }

        /// <summary>Copies a document's file to the working folder (or a given folder) and returns where.</summary>
        private static string CopyOut(DataRow document, string folder)
        {
            string from = DocumentFile(document);
            if (from == null || !File.Exists(from))
            {
                SetError(ERR_NOT_FOUND, from);
                return null;
            }
            string to = folder == null ? WorkingFile(document) : Path.Combine(folder, document["o_filename"].ToString());
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(from, to, true);
            return to;
        }

        /// <summary>
        /// The overwrite flag and the fetch flags are ignored in this stub. The file is always
        /// copied with overwrite on, and nothing is locked or marked as read-only, unlike the
        /// library, where these arguments change how the file is fetched.
        /// </summary>
        public static bool CopyOutDocument(int projectId, int documentId, bool overwrite, FetchDocumentFlags flags, ref string path)
        {
            DataRow document = Db == null ? null : DocumentRow(projectId, documentId);
            string copy = document == null ? null : CopyOut(document, null);
            if (copy == null)
                return false;
            path = copy;
            return Ok();
        }

        public static bool CopyOutDocument(Guid documentGuid, bool overwrite, FetchDocumentFlags flags, ref string path)
        {
            DataRow document = Db == null ? null : DocumentRow(documentGuid);
            return document != null && CopyOutDocument(Convert.ToInt32(document["o_projectno"]), Convert.ToInt32(document["o_itemno"]), overwrite, flags, ref path);
        }

        /// <summary>
        /// The workingDirectory argument is ignored in this stub, so the file always goes to the
        /// user's working folder under the folder's code. The library copies it to the given
        /// directory when one is passed. The length argument is ignored too, and path receives the
        /// full path whatever its size.
        /// </summary>
        public static bool aaApi_CopyOutDocument(int projectId, int documentId, string workingDirectory, StringBuilder path, int length)
        {
            string copy = null;
            if (!CopyOutDocument(projectId, documentId, true, FetchDocumentFlags.CopiedOutFilename, ref copy))
                return false;
            if (path != null)
                path.Clear().Append(copy);
            return true;
        }

        /// <summary>Checks a document out to the working folder: it stays locked until it is checked in or freed.</summary>
        public static bool aaApi_CheckOutDocument(int projectId, int documentId, string workingDirectory, StringBuilder path, int length)
        {
            DataRow document = Db == null ? null : DocumentRow(projectId, documentId);
            if (document == null)
                return false;
            if (document["o_status"].ToString() != "I")
                return SetError(ERR_INVALID, "The document is not checked in.");
            string copy = CopyOut(document, workingDirectory);
            if (copy == null)
                return false;
            Execute(Db, "update dms_doc set o_status = 'O', o_lockedby = @p0, o_lockdate = @p1 where o_itemno = @p2", aaApi_GetCurrentUserId(), Now(), documentId);
            AddAuditRecord(AuditObjectType.Document, documentId, null, (int)AuditTrailActionType.CHECK_OUT, null);
            path?.Clear().Append(copy);
            return Ok();
        }

        /// <summary>Exports a document's file to a folder: the document is marked exported until it is freed.</summary>
        public static bool aaApi_ExportDocument(int projectId, int documentId, string folder, StringBuilder path, int length)
        {
            DataRow document = Db == null ? null : DocumentRow(projectId, documentId);
            string copy = document == null ? null : CopyOut(document, folder);
            if (copy == null)
                return false;
            Execute(Db, "update dms_doc set o_status = 'OX', o_lockedby = @p0, o_lockdate = @p1 where o_itemno = @p2", aaApi_GetCurrentUserId(), Now(), documentId);
            path?.Clear().Append(copy);
            return Ok();
        }

        public static bool aaApi_IsDocumentCheckedIn(int projectId, int documentId)
        {
            DataRow document = Db == null ? null : DocumentRow(projectId, documentId);
            return document != null && document["o_status"].ToString() == "I";
        }

        /// <summary>The working-folder path of a document's file.</summary>
        public static bool aaApi_GetDocumentFileName(int projectId, int documentId, StringBuilder path, int length)
        {
            DataRow document = Db == null ? null : DocumentRow(projectId, documentId);
            if (document == null)
                return false;
            path.Clear().Append(WorkingFile(document));
            return Ok();
        }

        public static bool aaApi_GetDocumentFileSize64(int projectId, int documentId, ref ulong size)
        {
            DataRow document = Db == null ? null : DocumentRow(projectId, documentId);
            if (document == null)
                return false;
            string file = DocumentFile(document);
            if (file != null && !File.Exists(file))
                return SetError(ERR_NOT_FOUND, file);
            size = Convert.ToUInt64(document["o_size"]);
            return Ok();
        }

        /// <summary>Checks a checked-out document in: its working copy goes back into the storage area.</summary>
        public static bool aaApi_CheckInDocument(int projectId, int documentId)
        {
            DataRow document = Db == null ? null : DocumentRow(projectId, documentId);
            if (document == null)
                return false;
            if (document["o_status"].ToString() != "O")
                return SetError(ERR_INVALID, "The document is not checked out.");
            string copy = WorkingFile(document);
            if (File.Exists(copy))
            {
                StoreFile(documentId, copy);
                File.Delete(copy);
            }
            Execute(Db, "update dms_doc set o_status = 'I', o_lockedby = null, o_updaterno = @p0, o_updatetime = @p1 where o_itemno = @p2", aaApi_GetCurrentUserId(), Now(), documentId);
            AddAuditRecord(AuditObjectType.Document, documentId, null, (int)AuditTrailActionType.CHECK_IN, null);
            return Ok();
        }

        /// <summary>Frees a document that is checked out or exported: it is checked in as it stands.</summary>
        public static bool aaApi_FreeDocument(int projectId, int documentId, int userId)
        {
            return Db != null && (Execute(Db, "update dms_doc set o_status = 'I', o_lockedby = null where o_projectno = @p0 and o_itemno = @p1", projectId, documentId) == 1 ? Ok() : SetError(ERR_NOT_FOUND));
        }

        /// <summary>Removes the user's local copy of a document's file.</summary>
        public static void aaApi_PurgeDocumentCopy(int projectId, int documentId, int userId)
        {
            DataRow document = Db == null ? null : DocumentRow(projectId, documentId);
            if (document != null && File.Exists(WorkingFile(document)))
                File.Delete(WorkingFile(document));
        }

        public static void aaApi_SetDocumentFinalStatus(int projectId, int documentId, bool final, string comment)
        {
            if (Db != null && Execute(Db, "update dms_doc set o_final = @p2 where o_projectno = @p0 and o_itemno = @p1", projectId, documentId, final ? 1 : 0) == 0)
                SetError(ERR_NOT_FOUND);
        }

        /// <summary>Deletes a document (with its versions when the mask says so), its attribute rows and its files.</summary>
        public static bool aaApi_DeleteDocument(DocumentDeleteMasks mask, int projectId, int documentId)
        {
            if (Db == null)
                return false;
            DataTable documents = Select(Db, "select * from dms_doc where o_projectno = @p0 and (o_itemno = @p1 or (@p2 = 1 and o_original = @p1))",
                projectId, documentId, (mask & DocumentDeleteMasks.IncludeVersions) != 0 ? 1 : 0);
            if (documents.Rows.Count == 0)
                return SetError(ERR_NOT_FOUND);
            string table = AttributeTable(projectId);
            foreach (DataRow document in documents.Rows)
            {
                string file = DocumentFile(document);
                if (file != null && File.Exists(file))
                    Directory.Delete(Path.GetDirectoryName(file), true);
                if (table != null)
                    Execute(Db, string.Format("delete from \"{0}\" where o_projectno = @p0 and o_itemno = @p1", table), projectId, document["o_itemno"]);
                AddAuditRecord(AuditObjectType.Document, Convert.ToInt32(document["o_itemno"]), null, (int)AuditTrailActionType.DELETE, null);
                Execute(Db, "delete from dms_doc where o_itemno = @p0", document["o_itemno"]);
            }
            return Ok();
        }

        /// <summary>Puts a document into a state of a workflow.</summary>
        public static bool aaApi_SetDocumentState(uint flags, int projectId, int documentId, int workflowId, int stateId, string comment)
        {
            return Db != null && (Execute(Db, "update dms_doc set o_workflowno = @p0, o_stateno = @p1, o_updaterno = @p2, o_updatetime = @p3 where o_projectno = @p4 and o_itemno = @p5",
                workflowId, stateId, aaApi_GetCurrentUserId(), Now(), projectId, documentId) == 1 ? Ok() : SetError(ERR_NOT_FOUND));
        }

        /// <summary>The application that the file-type associations give to a file extension, or 0.</summary>
        public static int aaApi_GetFExtensionApplication(string extension)
        {
            return ScalarInt("select o_applno from dms_ftypeassoc where lower(o_extensionfrom) = lower(@p0)", (extension ?? "").TrimStart('.'));
        }

        /// <summary>Writes a document's attribute values from a table of column names and values.</summary>
        public static bool SetAttributesValues(int projectId, int documentId, System.Collections.Hashtable values)
        {
            Dictionary<string, string> named = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (System.Collections.DictionaryEntry value in values)
                named[value.Key.ToString()] = Convert.ToString(value.Value, CultureInfo.InvariantCulture);
            return SetAttributesValues(projectId, documentId, named, false);
        }

        public static bool SetAttributeValue(int projectId, int documentId, string column, string value)
        {
            return SetAttributesValues(projectId, documentId, new Dictionary<string, string> { { column, value } }, true);
        }

        public static string GetAttributeColumnValue(int projectId, int documentId, string column)
        {
            string value;
            return GetAllAttributeColumnValuesInList(projectId, documentId).TryGetValue(column, out value) ? value : null;
        }

        /// <summary>A name for a new document in a folder that no document there has yet: the name, else name_1, name_2 ...</summary>
        public static string GetUniqueDocumentName(int projectId, string name)
        {
            return Unique(name, candidate => ScalarInt("select count(*) from dms_doc where o_projectno = @p0 and lower(o_itemname) = lower(@p1)", projectId, candidate) == 0);
        }

        public static string GetUniqueFileName(int projectId, string fileName)
        {
            return Unique(fileName, candidate => ScalarInt("select count(*) from dms_doc where o_projectno = @p0 and lower(o_filename) = lower(@p1)", projectId, candidate) == 0);
        }

        private static string Unique(string name, Func<string, bool> free)
        {
            string candidate = name;
            for (int i = 1; !free(candidate); i++)
                candidate = Path.GetFileNameWithoutExtension(name) + "_" + i + Path.GetExtension(name);
            return candidate;
        }

        /// <summary>Copies a folder's documents, their attribute rows and files into another folder.</summary>
        private static void CopyDocuments(int fromProjectId, int toProjectId)
        {
            int storage = ScalarInt("select o_defaultstor from dms_proj where o_projectno = @p0", toProjectId);
            foreach (DataRow document in Select(Db, "select * from dms_doc where o_projectno = @p0 and o_original = 0 order by o_itemno", fromProjectId).Rows)
                CopyDocumentRow(document, toProjectId, storage, null, null, null, null);
        }
    }
}
