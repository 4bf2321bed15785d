// Stand-in for the datasource client API (PWWrapper): sets (dms_setm) and departments (dms_dept).
// A set is a set document with its member documents, one row of dms_setm per member: a flat set
// (o_settype 1) is an abstract document of its own that lists documents; a reference set
// (o_settype 2) nests the documents that a master document references under it, and a reference
// can have references of its own. A set's id is the id of its set document. A document's
// o_settype (DocumentProperty.SDO) tells its part in sets: 1 set document, 2 member, 3 both.
// The set selection, the set buffers and the reference buffers have the columns of s_setColumns.
using System;
using System.Collections.Generic;
using System.Data;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        private const int FLAT_SET = 1, REFERENCE_SET = 2;

        /// <summary>The value is the index of the column in s_setColumns (4 and 6 are the ids that reference-buffer reads use).</summary>
        public enum SetProperty
        {
            SetID = 1, SetNumber = 1, SetParentDocumentID = 1,
            Id = 2,
            SetParentProjectID = 3,
            SetMemberProjectID = 5, ProjectId = 5,
            SetMemberDocumentID = 7, DocumentId = 7,
            SetNumMembers = 9,
        }

        private static readonly string[] s_setColumns =
        {
            null, "o_parentno", "o_memberno", "o_parentprojno", "o_cdocguid", "o_childprojno", "o_settype", "o_childno", "o_pdocguid", "o_nummembers", "o_flags"
        };

        /// <summary>Set types as bits, for selections by type.</summary>
        [Flags]
        public enum TypeMask : uint { FlatSet = FLAT_SET, ReferenceSet = REFERENCE_SET }

        /// <summary>What the nested-reference selections follow: with eRlEntireTree the references of references too.</summary>
        [Flags]
        public enum ReferenceListFlags
        {
            eRlDocument = 1, RETURN_DOCUMENT_GUIDS = 1,
            eRlEntireTree = 2, REFERENCES_OUT_RECURSIVE = 2,
            PDM_REFERENCETYPE = 4,
        }

        public enum DepartmentProperty { DEPARTMENT_ID = 1, DEPARTMENT_NAME = 2, Name = 2, DEPARTMENT_DESC = 3 }

        private static readonly string[] s_departmentColumns = { null, "o_deptno", "o_deptname", "o_deptdesc" };

        private const string SetSelect = "select m.*, (select count(*) from dms_setm c where c.o_parentno = m.o_parentno) as o_nummembers from dms_setm m";

        /// <summary>The members of a set.</summary>
        public static int aaApi_SelectSet(int setId)
        {
            return SelectInto("set", SetSelect + " where m.o_parentno = @p0 order by m.o_memberno", setId);
        }

        public static int aaApi_GetSetNumericProperty(SetProperty property, int index)
        {
            return SelectedInt("set", s_setColumns[(int)property], index);
        }

        /// <summary>The members of every set (dmscli's aaApi_SelectAllSets).</summary>
        internal static int SelectAllSets()
        {
            return SelectInto("set", SetSelect + " order by m.o_parentno, m.o_memberno");
        }

        internal static int GetSetId(int index)
        {
            return SelectedInt("set", "o_parentno", index);
        }

        internal static IntPtr SelectSetDataBuffer(int setId)
        {
            return NewBuffer(aaApi_SelectSet(setId), "set", s_setColumns);
        }

        /// <summary>The rows of the sets that have a document as a member.</summary>
        internal static IntPtr SelectSetMastersDataBuffer(int projectId, int documentId)
        {
            return NewBuffer(SelectInto("set", SetSelect + " where m.o_childprojno = @p0 and m.o_childno = @p1 order by m.o_parentno", projectId, documentId), "set", s_setColumns);
        }

        /// <summary>Sets a document's o_settype from the sets it is in.</summary>
        private static void MarkSetRoles(params object[] documentIds)
        {
            foreach (object id in documentIds)
                Execute(Db, "update dms_doc set o_settype = exists (select 1 from dms_setm where o_parentno = @p0) + 2 * exists (select 1 from dms_setm where o_childno = @p0) " +
                    "where o_itemno = @p0", id);
        }

        /// <summary>Adds a document to the set of a set document; a document is a member of a set once.</summary>
        private static bool AddSetMember(int setType, int setProjectId, int setDocumentId, int projectId, int documentId, bool checkOut)
        {
            DataRow set = Db == null ? null : DocumentRow(setProjectId, setDocumentId);
            DataRow member = set == null ? null : DocumentRow(projectId, documentId);
            if (member == null)
                return false;
            if (ScalarInt("select count(*) from dms_setm where o_parentno = @p0 and o_childno = @p1", setDocumentId, documentId) > 0)
                return SetError(ERR_EXISTS, member["o_itemname"].ToString());
            Execute(Db, "insert into dms_setm (o_settype, o_parentprojno, o_parentno, o_pdocguid, o_childprojno, o_childno, o_cdocguid, o_flags) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                setType, setProjectId, setDocumentId, set["o_docguid"], projectId, documentId, member["o_docguid"], checkOut ? 1 : 0);
            MarkSetRoles(setDocumentId, documentId);
            return Ok();
        }

        /// <summary>
        /// Makes a flat set: an abstract document in the folder, of the department given (-1: none),
        /// with one member. Its document id and set id come back.
        /// </summary>
        public static bool aaApi_CreateFlatSet(int projectId, ref int documentId, ref int setId, int departmentId, string name, string description,
            int memberProjectId, int memberDocumentId, bool checkOut)
        {
            if (Db == null || DocumentRow(memberProjectId, memberDocumentId) == null)
                return false;
            int document = 0, attribute = 0;
            if (!aaApi_CreateDocument(ref document, projectId, 0, 0, DocumentType.Abstract, 0, departmentId, 0, null, null, name, description, null, false,
                DocumentCreationFlag.NONE, null, 0, ref attribute))
                return false;
            Execute(Db, "update dms_doc set o_deptno = @p0 where o_itemno = @p1", Math.Max(departmentId, 0), document);
            documentId = setId = document;
            return AddSetMember(FLAT_SET, projectId, document, memberProjectId, memberDocumentId, checkOut);
        }

        public static bool aaApi_AddFlatSetMember(int setId, int projectId, int documentId, bool checkOut)
        {
            return AddSetMember(FLAT_SET, ScalarInt("select o_projectno from dms_doc where o_itemno = @p0", setId), setId, projectId, documentId, checkOut);
        }

        /// <summary>Removes a member (by its id in the set and its document) from the set of a set document in a folder.</summary>
        public static bool aaApi_DeleteSetMember(int setId, int memberId, int projectId, int setProjectId, int memberDocumentId, int memberProjectId)
        {
            if (Db == null)
                return false;
            if (Execute(Db, "delete from dms_setm where o_parentno = @p0 and o_memberno = @p1 and o_parentprojno = @p2 and o_childno = @p3 and o_childprojno = @p4",
                setId, memberId, setProjectId, memberDocumentId, memberProjectId) == 0)
                return SetError(ERR_NOT_FOUND);
            MarkSetRoles(setId, memberDocumentId);
            return Ok();
        }

        /// <summary>
        /// Deletes the set of a set document: its members leave it, and a set document that is only
        /// the set (an abstract flat set document) is deleted too.
        /// </summary>
        public static bool aaApi_DeleteSet(int projectId, int setProjectId, int setDocumentId)
        {
            DataRow set = Db == null ? null : DocumentRow(setProjectId, setDocumentId);
            if (set == null)
                return false;
            DataTable members = Select(Db, "select o_childno from dms_setm where o_parentno = @p0", setDocumentId);
            Execute(Db, "delete from dms_setm where o_parentno = @p0", setDocumentId);
            foreach (DataRow member in members.Rows)
                MarkSetRoles(member[0]);
            MarkSetRoles(setDocumentId);
            return Convert.ToInt32(set["o_itemtype"]) != (int)DocumentType.Abstract || aaApi_DeleteDocument(DocumentDeleteMasks.DeleteDatabase, setProjectId, setDocumentId);
        }

        /// <summary>
        /// The references of a document as rows of its reference set, followed by the rows of its
        /// references' own sets with eRlEntireTree, down to depth levels (all when depth is below 1).
        /// </summary>
        private static int SelectNestedReferences(Guid documentGuid, ReferenceListFlags flags, int depth)
        {
            DataTable rows = null;
            HashSet<string> seen = new HashSet<string> { documentGuid.ToString() };
            List<string> level = new List<string> { documentGuid.ToString() };
            for (int i = 0; level.Count > 0 && (depth < 1 || i < depth) && (i == 0 || (flags & ReferenceListFlags.eRlEntireTree) != 0); i++)
            {
                List<string> next = new List<string>();
                foreach (string parent in level)
                {
                    DataTable found = Db == null ? new DataTable() : Select(Db, SetSelect + " where lower(m.o_pdocguid) = lower(@p0) and m.o_settype = @p1 order by m.o_memberno", parent, REFERENCE_SET);
                    if (rows == null)
                        rows = found.Clone();
                    foreach (DataRow row in found.Rows)
                    {
                        rows.ImportRow(row);
                        if (seen.Add(row["o_cdocguid"].ToString().ToLowerInvariant()))
                            next.Add(row["o_cdocguid"].ToString());
                    }
                }
                level = next;
            }
            s_selections["reference"] = rows ?? new DataTable();
            return Db == null ? -1 : s_selections["reference"].Rows.Count;
        }

        public static IntPtr aaApi_GUIDSelectNestedReferencesDataBuffer(ref Guid documentGuid, ReferenceListFlags flags, int depth)
        {
            return NewBuffer(SelectNestedReferences(documentGuid, flags, depth), "reference", s_setColumns);
        }

        /// <summary>The GUIDs of a document's references: a reference buffer read by its GUID column.</summary>
        public static IntPtr aaApi_GUIDSelectNestedReferencesList(ref Guid documentGuid, int flags, int depth)
        {
            return aaApi_GUIDSelectNestedReferencesDataBuffer(ref documentGuid, (ReferenceListFlags)flags, depth);
        }

        public static int aaApi_GuidListGetSize(IntPtr list)
        {
            return Math.Max(aaApi_DmsDataBufferGetCount(list), 0);
        }

        public static Guid aaApi_GuidListGetAt(IntPtr list, int index)
        {
            return aaApi_DmsDataBufferGetGuidProperty(list, Array.IndexOf(s_setColumns, "o_cdocguid"), index);
        }

        public static void aaApi_GuidListDestroy(IntPtr list)
        {
            aaApi_DmsDataBufferFree(list);
        }

        public static Guid aaApi_DmsDataBufferGetGuidProperty(IntPtr buffer, int property, int index)
        {
            Guid guid;
            return Guid.TryParse(Convert.ToString(BufferValue(buffer, property, index)), out guid) ? guid : Guid.Empty;
        }

        public static int aaApi_SelectAllDepartments()
        {
            return SelectInto("department", "select * from dms_dept order by o_deptname");
        }

        public static int aaApi_GetDepartmentId(int index)
        {
            return SelectedInt("department", "o_deptno", index);
        }

        public static string aaApi_GetDepartmentStringProperty(DepartmentProperty property, int index)
        {
            return SelectedString("department", s_departmentColumns[(int)property], index);
        }
    }
}
