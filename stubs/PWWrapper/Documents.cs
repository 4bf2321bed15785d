// Stand-in for the datasource client API (PWWrapper): documents (dms_doc). A document's file is
// kept in <storage path>/<folder code>/<file name> of its storage area.
using System;
using System.Data;
using System.IO;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        /// <summary>The value is the index of the column in s_documentColumns.</summary>
        public enum DocumentProperty
        {
            aaAPI_DOC_ID = 1, DocumentID = 1, DocumentId = 1,
            aaAPI_DOC_PROJECT_ID = 2, ProjectId = 2,
            aaAPI_DOC_FILENAME = 3, FileName = 3, Filename = 3,
            aaAPI_DOC_DESCR = 4, Description = 4,
            aaAPI_DOC_WORKFLOW = 5, WorkflowId = 5,
            aaAPI_DOC_STATE = 6, StateId = 6,
            aaAPI_DOC_VERSION = 7, Version = 7,
            aaAPI_DOC_VERSION_SEQUENCE = 8, VersionSequence = 8,
            aaAPI_DOC_ORIGINAL_NUMBER = 9, OriginalNumber = 9,
            aaAPI_DOC_STATUS = 10,
            aaAPI_DOC_NAME = 20, Name = 20,
        }

        private static readonly string[] s_documentColumns =
        {
            null, "o_itemno", "o_projectno", "o_filename", "o_itemdesc", "o_workflowno", "o_stateno", "o_version", "o_versionseq", "o_original", "o_status",
            null, null, null, null, null, null, null, null, null, "o_itemname"
        };

        [Flags]
        public enum DocumentDeleteMasks { None = 0, DeleteDatabase = 1, PW_DOCDEL_DELETE_ITEM = 1, DeletePermanent = 2, Local = 4, IncludeVersions = 8, ALLVERSIONS = 8 }

        private static int SelectDocuments(string where, params object[] args)
        {
            return SelectInto("document", "select * from dms_doc where " + where + " order by o_itemname, o_versionseq", args);
        }

        public static int aaApi_SelectDocument(int projectId, int documentId)
        {
            return SelectDocuments("o_projectno = @p0 and o_itemno = @p1", projectId, documentId);
        }

        public static int aaApi_SelectDocumentsByProjectId(int projectId)
        {
            return SelectDocuments("o_projectno = @p0", projectId);
        }

        public static int aaApi_GUIDSelectDocument(ref Guid documentGuid)
        {
            return SelectDocuments("lower(o_docguid) = @p0", documentGuid.ToString());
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

        /// <summary>Folder path and document name: A\B\name.</summary>
        public static string GetDocumentNamePath(int projectId, int documentId)
        {
            string name = Convert.ToString(Scalar("select o_itemname from dms_doc where o_projectno = @p0 and o_itemno = @p1", projectId, documentId));
            return GetProjectNamePath2(projectId) + "\\" + name;
        }

        public static string GetDocumentNamePath(Guid documentGuid)
        {
            DataTable row = Db == null ? new DataTable() : Select(Db, "select o_projectno, o_itemno from dms_doc where lower(o_docguid) = @p0", documentGuid.ToString());
            return row.Rows.Count == 0 ? string.Empty : GetDocumentNamePath(Convert.ToInt32(row.Rows[0][0]), Convert.ToInt32(row.Rows[0][1]));
        }

        /// <summary>The folder in its storage area that holds a folder's document files.</summary>
        private static string DocumentFolder(int projectId, int storageId)
        {
            DataTable row = Select(Db, "select s.o_path, p.o_code from dms_proj p, dms_stor s where p.o_projectno = @p0 and s.o_storno = @p1", projectId, storageId);
            return row.Rows.Count == 0 ? null : Path.Combine(row.Rows[0][0].ToString(), row.Rows[0][1].ToString());
        }

        private static string DocumentFile(DataRow document)
        {
            string folder = DocumentFolder(Convert.ToInt32(document["o_projectno"]), Convert.ToInt32(document["o_storno"]));
            return folder == null || string.IsNullOrEmpty(document["o_filename"].ToString()) ? null : Path.Combine(folder, document["o_filename"].ToString());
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
                    File.Delete(file);
                if (table != null)
                    Execute(Db, string.Format("delete from \"{0}\" where o_projectno = @p0 and o_itemno = @p1", table), projectId, document["o_itemno"]);
                Execute(Db, "delete from dms_doc where o_projectno = @p0 and o_itemno = @p1", projectId, document["o_itemno"]);
            }
            return Ok();
        }

        /// <summary>Frees a document that is checked out or exported: it is checked in as it stands.</summary>
        public static bool aaApi_FreeDocument(int projectId, int documentId, int userId)
        {
            return Db != null && (Execute(Db, "update dms_doc set o_status = 'I' where o_projectno = @p0 and o_itemno = @p1", projectId, documentId) == 1 ? Ok() : SetError(ERR_NOT_FOUND));
        }

        public static void aaApi_SetDocumentFinalStatus(int projectId, int documentId, bool final, string comment)
        {
            if (Db != null && Execute(Db, "update dms_doc set o_final = @p2 where o_projectno = @p0 and o_itemno = @p1", projectId, documentId, final ? 1 : 0) == 0)
                SetError(ERR_NOT_FOUND);
        }

        /// <summary>Copies a folder's documents, their attribute rows and files into another folder.</summary>
        private static void CopyDocuments(int fromProjectId, int toProjectId)
        {
            string fromTable = AttributeTable(fromProjectId), toTable = AttributeTable(toProjectId);
            foreach (DataRow document in Select(Db, "select * from dms_doc where o_projectno = @p0 order by o_itemno", fromProjectId).Rows)
            {
                Execute(Db, "insert into dms_doc (o_projectno, o_original, o_itemname, o_itemdesc, o_version, o_versionseq, o_filename, o_size, o_applno, o_itemtype, " +
                    "o_workflowno, o_stateno, o_storno, o_status, o_final, o_creatorno, o_updaterno, o_fupdaterno, o_credatetime, o_updatetime, o_fupdatetime, o_docguid) " +
                    "select @p0, o_original, o_itemname, o_itemdesc, o_version, o_versionseq, o_filename, o_size, o_applno, o_itemtype, o_workflowno, o_stateno, " +
                    "(select o_defaultstor from dms_proj where o_projectno = @p0), 'I', 0, @p1, @p1, o_fupdaterno, @p2, @p2, o_fupdatetime, @p3 from dms_doc where o_projectno = @p4 and o_itemno = @p5",
                    toProjectId, aaApi_GetCurrentUserId(), Now(), Guid.NewGuid().ToString(), fromProjectId, document["o_itemno"]);
                int copy = ScalarInt("select last_insert_rowid()");
                DataRow target = Select(Db, "select * from dms_doc where o_itemno = @p0", copy).Rows[0];
                string from = DocumentFile(document), to = DocumentFile(target);
                if (from != null && to != null && File.Exists(from))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.Copy(from, to, true);
                }
                if (fromTable != null && fromTable == toTable)
                    Execute(Db, string.Format("insert into \"{0}\" select * from \"{0}\" where 0", fromTable));
            }
        }
    }
}
