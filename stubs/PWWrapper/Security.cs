// Stand-in for the datasource client API (PWWrapper): groups (dms_group, dms_grpmem), user lists
// (dms_ulist, dms_ulmem) and access control lists (dms_acl: object type, object, second object,
// workflow and state; dms_acce: member type 1 user / 2 group / 3 user list, member and mask).
// A folder holds two lists: its own (type 2) and the one its documents get (type 4, second object
// 0); a document's own list is type 4 with the document as second object. An object with no list
// of its own inherits the nearest one up the folder tree. The owners of a group (type 7) and of a
// user list (type 8) are kept the same way, as entries with the owner mask.
using System;
using System.Collections.Generic;
using System.Data;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        public enum AccessObjectType
        {
            Project = 2, AccessProject = 2, Project_or_Folder = 2, eACCESSOBJ_PROJECT = 2,
            AccessDocumentVersions = 3,
            Document = 4, AccessDocument = 4, Folder = 4, eACCESSOBJ_CATEGORY = 4,
            ODSComponent = 5,
        }

        /// <summary>Inherited entries are selected only with INCLUDEINHERITED (ReadAll); every selection holds all members.</summary>
        [Flags]
        public enum AccessControlSelectionFlags
        {
            eACCESSCTRLSELECT_DIRECT = 1, SFlagImmediateChildOnly = 1,
            eACCESSCTRLSELECT_ALLMEMBERS = 2,
            Standard = 3, Type_and_MemberId = 3,
            eACCESSCTRLSELECT_INCLUDEINHERITED = 4, ReadAll = 4,
            All = 7,
        }

        /// <summary>The stand-in keeps one kind of mask: every flag selects all entries.</summary>
        public enum AccessMaskFlags { Regular = 0, All = 1 }

        /// <summary>The value is the index of the column in s_aclColumns.</summary>
        public enum AccessObjectProperty
        {
            ObjectType = 0, Type = 0, eACCESSOBJPROP_OBJTYPE = 0,
            ObjectId = 1,
            ObjectId2 = 2,
            Workflow = 3, eACCESSOBJPROP_WORKFLOW = 3,
            State = 4, eACCESSOBJPROP_STATE = 4,
            Flags = 5,
            MemberType = 6, eACCESSOBJPROP_MEMBERTYPE = 6,
            MemberId = 7, eACCESSOBJPROP_MEMBERID = 7,
            Mask = 8, AccessMask = 8, eACCESSOBJPROP_ACCESSMASK = 8,
        }

        private static readonly string[] s_aclColumns = { "o_objtype", "o_objno", "o_objno2", "o_workflowno", "o_stateno", "o_flags", "o_memtype", "o_memberno", "o_mask" };

        public const int ACL_GROUP = 7, ACL_USERLIST = 8, MEMBER_USER = 1, MEMBER_GROUP = 2, MEMBER_USERLIST = 3;

        public class ProjectWiseGroup
        {
            public int ID { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
        }

        public class ProjectWiseUserList
        {
            public int ID { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
        }

        /// <summary>The value is the index of the column in s_groupColumns.</summary>
        public enum GroupProperty { Name = 1, GroupName = 1, Description = 2 }

        private static readonly string[] s_groupColumns = { "o_groupno", "o_groupname", "o_groupdesc" };

        /// <summary>The value is the index of the column in s_userListColumns; data buffers of user lists read the same ids.</summary>
        public enum UserListProperty { Name = 2, UserListName = 2, Description = 3, OwnerId = 4 }

        private static readonly string[] s_userListColumns = { null, "o_listno", "o_listname", "o_listdesc", "o_ownerno" };
        private static readonly string[] s_userListMemberColumns = { null, "o_listno", "o_memtype", "o_memberno" };

        private const string UserListSelect = "select l.*, (select min(e.o_memberno) from dms_acl a join dms_acce e on e.o_aclno = a.o_aclno " +
            "where a.o_objtype = 8 and a.o_objno = l.o_listno) as o_ownerno from dms_ulist l";

        // Groups.

        private static int SelectGroups(string where, params object[] args)
        {
            return SelectInto("group", "select * from dms_group where " + where + " order by o_groupname", args);
        }

        public static int aaApi_SelectAllGroups()
        {
            return SelectGroups("1 = 1");
        }

        public static int aaApi_SelectGroup(int groupId)
        {
            return SelectGroups("o_groupno = @p0", groupId);
        }

        public static int aaApi_GetGroupId(int index)
        {
            return SelectedInt("group", "o_groupno", index);
        }

        public static string aaApi_GetGroupStringProperty(GroupProperty property, int index)
        {
            return SelectedString("group", s_groupColumns[(int)property], index);
        }

        /// <summary>Selects the users of a group (a user id above 0: that user only, if a member).</summary>
        public static int aaApi_SelectGroupMembers(int groupId, int userId)
        {
            return SelectUsers("u.o_userno in (select o_userno from dms_grpmem where o_groupno = @p0) and (@p1 <= 0 or u.o_userno = @p1)", groupId, userId);
        }

        public static bool aaApi_AddUserToGroup(int groupId, int userId)
        {
            if (!aaApi_IsCurrentUserAdmin() || !UserExists(userId))
                return false;
            if (ScalarInt("select count(*) from dms_group where o_groupno = @p0", groupId) == 0)
                return SetError(ERR_NOT_FOUND, groupId.ToString());
            if (ScalarInt("select count(*) from dms_grpmem where o_groupno = @p0 and o_userno = @p1", groupId, userId) > 0)
                return SetError(ERR_EXISTS);
            Execute(Db, "insert into dms_grpmem (o_groupno, o_userno) values (@p0, @p1)", groupId, userId);
            return Ok();
        }

        public static SortedList<string, ProjectWiseGroup> GetGroupsByName()
        {
            SortedList<string, ProjectWiseGroup> list = new SortedList<string, ProjectWiseGroup>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0, count = aaApi_SelectAllGroups(); i < count; i++)
                list[aaApi_GetGroupStringProperty(GroupProperty.Name, i)] = new ProjectWiseGroup
                {
                    ID = aaApi_GetGroupId(i), Name = aaApi_GetGroupStringProperty(GroupProperty.Name, i), Description = aaApi_GetGroupStringProperty(GroupProperty.Description, i)
                };
            return list;
        }

        // User lists.

        private static int SelectUserLists(string where, params object[] args)
        {
            return SelectInto("userlist", UserListSelect + " where " + where + " order by l.o_listname", args);
        }

        public static int aaApi_SelectAllUserLists()
        {
            return SelectUserLists("1 = 1");
        }

        public static int aaApi_SelectUserList(int listId)
        {
            return SelectUserLists("l.o_listno = @p0", listId);
        }

        public static int aaApi_GetUserListId(int index)
        {
            return SelectedInt("userlist", "o_listno", index);
        }

        public static string aaApi_GetUserListStringProperty(UserListProperty property, int index)
        {
            return SelectedString("userlist", s_userListColumns[(int)property], index);
        }

        public static int aaApi_GetUserListNumericProperty(UserListProperty property, int index)
        {
            return SelectedInt("userlist", s_userListColumns[(int)property], index);
        }

        public static IntPtr aaApi_SelectUserListDataBuffer()
        {
            return NewBuffer(aaApi_SelectAllUserLists(), "userlist", s_userListColumns);
        }

        /// <summary>User lists by id, type and owner; -1 (or 0) matches any.</summary>
        public static IntPtr aaApi_SelectUserListDataBufferByProp(int listId, int type, int ownerId)
        {
            return NewBuffer(SelectUserLists("(@p0 <= 0 or l.o_listno = @p0) and (@p1 < 0 or l.o_listtype = @p1)", listId, type), "userlist", s_userListColumns);
        }

        /// <summary>Members of a user list, by member type and member; -1 matches any.</summary>
        public static IntPtr aaApi_SelectUserListMemberDataBufferByProp(int listId, int memberType, int memberId)
        {
            return NewBuffer(SelectInto("userlistmember", "select * from dms_ulmem where o_listno = @p0 and (@p1 < 0 or o_memtype = @p1) and (@p2 < 0 or o_memberno = @p2) " +
                "order by o_memtype, o_memberno", listId, memberType, memberId), "userlistmember", s_userListMemberColumns);
        }

        /// <summary>Creates a user list of a type; an owner id above 0 becomes its first owner (a user).</summary>
        public static bool aaApi_CreateUserList(ref int listId, int type, int ownerId, string name, string description)
        {
            if (Db == null)
                return false;
            if (string.IsNullOrEmpty(name))
                return SetError(ERR_INVALID);
            if (ScalarInt("select count(*) from dms_ulist where lower(o_listname) = lower(@p0)", name) > 0)
                return SetError(ERR_EXISTS, name);
            Execute(Db, "insert into dms_ulist (o_listname, o_listdesc, o_listtype) values (@p0, @p1, @p2)", name, description, type);
            listId = ScalarInt("select last_insert_rowid()");
            return ownerId <= 0 || aaApi_AssignAccessList(ACL_USERLIST, listId, 0, 0, 0, MEMBER_USER, ownerId, OWNER_MASK);
        }

        private static bool MemberExists(int memberType, int memberId)
        {
            string table = memberType == MEMBER_USER ? "dms_user where o_userno" : memberType == MEMBER_GROUP ? "dms_group where o_groupno" : "dms_ulist where o_listno";
            return ScalarInt("select count(*) from " + table + " = @p0", memberId) > 0 || SetError(ERR_NOT_FOUND, memberId.ToString());
        }

        public static bool aaApi_AddUserListMember(int listId, int memberType, int memberId)
        {
            if (Db == null || !MemberExists(MEMBER_USERLIST, listId) || !MemberExists(memberType, memberId))
                return false;
            if (ScalarInt("select count(*) from dms_ulmem where o_listno = @p0 and o_memtype = @p1 and o_memberno = @p2", listId, memberType, memberId) > 0)
                return SetError(ERR_EXISTS);
            Execute(Db, "insert into dms_ulmem (o_listno, o_memtype, o_memberno) values (@p0, @p1, @p2)", listId, memberType, memberId);
            return Ok();
        }

        public static bool aaApi_RemoveUserListMember(int listId, int memberType, int memberId)
        {
            if (Db == null)
                return false;
            return Execute(Db, "delete from dms_ulmem where o_listno = @p0 and o_memtype = @p1 and o_memberno = @p2", listId, memberType, memberId) > 0
                ? Ok() : SetError(ERR_NOT_FOUND);
        }

        public static SortedList<string, ProjectWiseUserList> GetUserListsByName()
        {
            SortedList<string, ProjectWiseUserList> list = new SortedList<string, ProjectWiseUserList>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0, count = aaApi_SelectAllUserLists(); i < count; i++)
                list[aaApi_GetUserListStringProperty(UserListProperty.Name, i)] = new ProjectWiseUserList
                {
                    ID = aaApi_GetUserListId(i), Name = aaApi_GetUserListStringProperty(UserListProperty.Name, i), Description = aaApi_GetUserListStringProperty(UserListProperty.Description, i)
                };
            return list;
        }

        // Access control.

        /// <summary>The mask of an owner entry of a group or user list.</summary>
        public const uint OWNER_MASK = 512;

        private const string AclSelect = "select a.o_objtype, a.o_objno, a.o_objno2, a.o_workflowno, a.o_stateno, @p6 as o_flags, e.o_memtype, e.o_memberno, e.o_mask " +
            "from dms_acl a join dms_acce e on e.o_aclno = a.o_aclno where a.o_objtype = @p0 and a.o_objno = @p1 and a.o_objno2 = @p2 " +
            "and a.o_workflowno = @p3 and a.o_stateno = @p4 and (@p5 <= 0 or e.o_memtype = @p5) and (@p7 <= 0 or e.o_memberno = @p7) order by e.o_memtype, e.o_memberno";

        private static int AclId(int objectType, int objectId, int objectId2, int workflowId, int stateId)
        {
            return ScalarInt("select o_aclno from dms_acl where o_objtype = @p0 and o_objno = @p1 and o_objno2 = @p2 and o_workflowno = @p3 and o_stateno = @p4",
                objectType, objectId, objectId2, workflowId, stateId);
        }

        /// <summary>
        /// Selects the entries of one object's list (for a member type and member above 0: only
        /// theirs). With inherited, an object without a list of its own gets the nearest list up
        /// the tree: a document's from its folder's document list, a folder's from its parents.
        /// </summary>
        private static int SelectAccessControl(bool inherited, int objectType, int objectId, int objectId2, int workflowId, int stateId, int memberType, int memberId)
        {
            int count = SelectInto("acl", AclSelect, objectType, objectId, objectId2, workflowId, stateId, memberType, 0, memberId);
            bool folderType = objectType == (int)AccessObjectType.Project || objectType == (int)AccessObjectType.Document || objectType == (int)AccessObjectType.AccessDocumentVersions;
            while (count == 0 && inherited && folderType && Db != null && (objectId2 > 0 || objectId > 0))
            {
                if (objectId2 > 0)
                    objectId2 = 0;
                else
                    objectId = ScalarInt("select o_parentno from dms_proj where o_projectno = @p0", objectId);
                if (objectId > 0 && AclId(objectType, objectId, objectId2, workflowId, stateId) > 0)
                    count = SelectInto("acl", AclSelect, objectType, objectId, objectId2, workflowId, stateId, memberType, 1, memberId);
            }
            return count;
        }

        /// <summary>The entries of an object's list in a data buffer; a zero handle when there are none.</summary>
        public static IntPtr aaApi_SelectAccessControlDataBuffer(AccessControlSelectionFlags flags, AccessObjectType objectType, int objectId, int objectId2,
            int workflowId, int stateId, AccessMaskFlags maskFlags)
        {
            bool inherited = (flags & AccessControlSelectionFlags.eACCESSCTRLSELECT_INCLUDEINHERITED) != 0;
            return NewBuffer(SelectAccessControl(inherited, (int)objectType, objectId, objectId2, workflowId, stateId, 0, 0), "acl", s_aclColumns);
        }

        public static IntPtr aaApi_SelectAccessControlDataBuffer(AccessControlSelectionFlags flags, AccessObjectType objectType, int objectId, int objectId2,
            int workflowId, int stateId, int maskFlags)
        {
            return aaApi_SelectAccessControlDataBuffer(flags, objectType, objectId, objectId2, workflowId, stateId, (AccessMaskFlags)maskFlags);
        }

        /// <summary>Selects an object's own entries, of one member when member type and member are above 0; returns their count.</summary>
        public static int aaApi_SelectAccessControlItems(int objectType, int objectId, int objectId2, int workflowId, int stateId, int memberType, int memberId)
        {
            return SelectAccessControl(false, objectType, objectId, objectId2, workflowId, stateId, memberType, memberId);
        }

        public static int aaApi_GetAccessControlItemNumericProperty(AccessObjectProperty property, int index)
        {
            return SelectedInt("acl", s_aclColumns[(int)property], index);
        }

        /// <summary>Gives a member a mask on an object's list (made when missing); an entry the member has already gets the new mask.</summary>
        public static bool aaApi_AssignAccessList(int objectType, int objectId, int objectId2, int workflowId, int stateId, int memberType, int memberId, uint mask)
        {
            if (!aaApi_IsCurrentUserAdmin() || !MemberExists(memberType, memberId))
                return false;
            int acl = AclId(objectType, objectId, objectId2, workflowId, stateId);
            if (acl == 0)
            {
                Execute(Db, "insert into dms_acl (o_objtype, o_objno, o_objno2, o_workflowno, o_stateno) values (@p0, @p1, @p2, @p3, @p4)",
                    objectType, objectId, objectId2, workflowId, stateId);
                acl = ScalarInt("select last_insert_rowid()");
            }
            Execute(Db, "insert into dms_acce (o_aclno, o_objtype, o_memtype, o_memberno, o_mask) values (@p0, @p1, @p2, @p3, @p4) " +
                "on conflict (o_aclno, o_memtype, o_memberno) do update set o_mask = @p4", acl, objectType, memberType, memberId, (long)mask);
            return Ok();
        }

        public static bool aaApi_AssignAccessList(AccessObjectType objectType, int objectId, int objectId2, int workflowId, int stateId, int memberType, int memberId, uint mask)
        {
            return aaApi_AssignAccessList((int)objectType, objectId, objectId2, workflowId, stateId, memberType, memberId, mask);
        }

        /// <summary>Changes the mask of an entry that exists.</summary>
        public static bool aaApi_ModifyAccessItemMask(int objectType, int objectId, int objectId2, int workflowId, int stateId, int memberType, int memberId, uint mask)
        {
            if (!aaApi_IsCurrentUserAdmin())
                return false;
            return Execute(Db, "update dms_acce set o_mask = @p1 where o_aclno = @p0 and o_memtype = @p2 and o_memberno = @p3",
                AclId(objectType, objectId, objectId2, workflowId, stateId), (long)mask, memberType, memberId) > 0 ? Ok() : SetError(ERR_NOT_FOUND);
        }

        /// <summary>Removes a member's entry; a list left empty goes, so the object inherits again.</summary>
        public static bool aaApi_RemoveAccessList(int objectType, int objectId, int objectId2, int workflowId, int stateId, int memberType, int memberId)
        {
            if (!aaApi_IsCurrentUserAdmin())
                return false;
            int acl = AclId(objectType, objectId, objectId2, workflowId, stateId);
            if (Execute(Db, "delete from dms_acce where o_aclno = @p0 and o_memtype = @p1 and o_memberno = @p2", acl, memberType, memberId) == 0)
                return SetError(ERR_NOT_FOUND);
            Execute(Db, "delete from dms_acl where o_aclno = @p0 and not exists (select 1 from dms_acce where o_aclno = @p0)", acl);
            return Ok();
        }

        public static bool aaApi_RemoveAccessList(AccessObjectType objectType, int objectId, int objectId2, int workflowId, int stateId, int memberType, int memberId)
        {
            return aaApi_RemoveAccessList((int)objectType, objectId, objectId2, workflowId, stateId, memberType, memberId);
        }

        // Access control to and from a file (dmawin, dmsgen).

        /// <summary>
        /// A Windows path as this host has it: backslashes are separators, and a drive (C:\...)
        /// is the folder of that letter under DALVERIO_DRIVES (default: "drives" beside the
        /// datasources). A program's installed file that is not there is the client's: the file of
        /// that name beside this stand-in (the template projectstructure.xlsx).
        /// </summary>
        public static string LocalPath(string path)
        {
            if (path == null)
                return null;
            System.Text.RegularExpressions.Match drive = System.Text.RegularExpressions.Regex.Match(path, @"^([A-Za-z]):[\\/](.*)$");
            if (!drive.Success)
                return path.Replace('\\', '/');
            string root = System.Environment.GetEnvironmentVariable("DALVERIO_DRIVES");
            string local = System.IO.Path.Combine(string.IsNullOrEmpty(root) ? System.IO.Path.Combine(DatasourceFolder, "drives") : root,
                drive.Groups[1].Value.ToLowerInvariant(), drive.Groups[2].Value.Replace('\\', '/'));
            return System.IO.File.Exists(local) || !drive.Groups[2].Value.StartsWith("Program Files", StringComparison.OrdinalIgnoreCase) ? local
                : System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(PWWrapper).Assembly.Location), System.IO.Path.GetFileName(local));
        }

        public static bool CopyLocalFile(string source, string target, bool overwrite)
        {
            if (!System.IO.File.Exists(source))
                return SetError(ERR_NOT_FOUND, source);
            if (System.IO.File.Exists(target) && !overwrite)
                return SetError(ERR_EXISTS, target);
            System.IO.File.Copy(source, target, overwrite);
            return Ok();
        }

        private static readonly string[] s_memberTypes = { null, "User", "Group", "UserList" };

        private static string MemberName(int memberType, int memberId)
        {
            string sql = memberType == MEMBER_USER ? "select o_username from dms_user where o_userno = @p0"
                : memberType == MEMBER_GROUP ? "select o_groupname from dms_group where o_groupno = @p0" : "select o_listname from dms_ulist where o_listno = @p0";
            return Convert.ToString(Scalar(sql, memberId));
        }

        private static string Csv(string value)
        {
            return value.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Writes the folder and document access control of a folder and the folders below it
        /// (levels: how many levels, the folder itself being the first; 0: all) to a CSV file:
        /// folder path below the root, object type, member type and name, workflow, state, mask.
        /// Format 1 (a spreadsheet) needs a spreadsheet program, which is not installed here.
        /// </summary>
        public static bool ExportAccessControl(Guid root, string file, int format, int levels)
        {
            if (aaApi_GUIDSelectProject(ref root) != 1)
                return false;
            if (format != 2)
                return SetError(ERR_INVALID, "Only the CSV format (2) can be written here.");
            int rootId = aaApi_GetProjectId(0);
            string rootPath = GetProjectNamePath2(rootId);
            List<string> lines = new List<string> { "Folder,ObjectType,MemberType,Member,Workflow,State,Mask" };
            foreach (int folder in GetBranchProjectNos(rootId, true))
            {
                string path = GetProjectNamePath2(folder);
                string relative = path.Length > rootPath.Length ? path.Substring(rootPath.Length + 1) : "";
                if (levels > 0 && (relative.Length == 0 ? 1 : relative.Split('\\').Length + 1) > levels)
                    continue;
                foreach (DataRow entry in Select(Db, "select a.o_objtype, e.o_memtype, e.o_memberno, e.o_mask, w.o_wfname, s.o_statename from dms_acl a " +
                    "join dms_acce e on e.o_aclno = a.o_aclno left join dms_workflow w on w.o_workflowno = a.o_workflowno left join dms_state s on s.o_stateno = a.o_stateno " +
                    "where a.o_objno = @p0 and a.o_objno2 = 0 and a.o_objtype in (2, 4) order by a.o_objtype, a.o_workflowno, a.o_stateno, e.o_memtype, e.o_memberno", folder).Rows)
                    lines.Add(string.Join(",", Csv(relative), Convert.ToInt32(entry["o_objtype"]) == (int)AccessObjectType.Project ? "Folder" : "Document",
                        s_memberTypes[Convert.ToInt32(entry["o_memtype"])], Csv(MemberName(Convert.ToInt32(entry["o_memtype"]), Convert.ToInt32(entry["o_memberno"]))),
                        Csv(Convert.ToString(entry["o_wfname"])), Csv(Convert.ToString(entry["o_statename"])), entry["o_mask"]));
            }
            try
            {
                System.IO.File.WriteAllLines(file, lines);
            }
            catch (Exception e)
            {
                return SetError(ERR_INVALID, e.Message);
            }
            return Ok();
        }

        private static List<string> CsvFields(string line)
        {
            List<string> fields = new List<string>();
            System.Text.StringBuilder field = new System.Text.StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
                if (quoted && line[i] == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    field.Append(line[++i]);
                else if (line[i] == '"')
                    quoted = !quoted;
                else if (line[i] == ',' && !quoted)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                    field.Append(line[i]);
            fields.Add(field.ToString());
            return fields;
        }

        /// <summary>
        /// Reads a file that ExportAccessControl wrote onto the folder tree of another root: the
        /// entries whose folder, member, workflow and state exist there become the access control
        /// items that aaApi_GetAccessControlItemNumericProperty reads. Returns their count, or -1.
        /// </summary>
        public static int ImportAccessControl(Guid root, string file, int format, int levels)
        {
            if (aaApi_GUIDSelectProject(ref root) != 1)
                return -1;
            if (format != 2 || !System.IO.File.Exists(file))
            {
                SetError(format != 2 ? ERR_INVALID : ERR_NOT_FOUND, file);
                return -1;
            }
            int rootId = aaApi_GetProjectId(0);
            string rootPath = GetProjectNamePath2(rootId);
            DataTable items = new DataTable();
            foreach (string column in s_aclColumns)
                items.Columns.Add(column, typeof(int));
            string[] lines = System.IO.File.ReadAllLines(file);
            for (int i = 1; i < lines.Length; i++)
            {
                List<string> fields = CsvFields(lines[i]);
                if (fields.Count < 7)
                    continue;
                int folder = fields[0].Length == 0 ? rootId : aaApi_GetProjectIdByNamePath(rootPath + "\\" + fields[0]);
                int memberType = Array.IndexOf(s_memberTypes, fields[2]);
                string sql = memberType == MEMBER_USER ? "select o_userno from dms_user where lower(o_username) = lower(@p0)"
                    : memberType == MEMBER_GROUP ? "select o_groupno from dms_group where lower(o_groupname) = lower(@p0)" : "select o_listno from dms_ulist where lower(o_listname) = lower(@p0)";
                int member = memberType < 1 ? 0 : ScalarInt(sql, fields[3]);
                int workflow = fields[4].Length == 0 ? 0 : ScalarInt("select o_workflowno from dms_workflow where lower(o_wfname) = lower(@p0)", fields[4]);
                int state = fields[5].Length == 0 ? 0 : ScalarInt("select o_stateno from dms_state where lower(o_statename) = lower(@p0)", fields[5]);
                if (folder > 0 && member > 0 && (workflow > 0) == (fields[4].Length > 0) && (state > 0) == (fields[5].Length > 0))
                    items.Rows.Add(fields[1] == "Folder" ? (int)AccessObjectType.Project : (int)AccessObjectType.Document, folder, 0, workflow, state, 0, memberType, member,
                        (int)uint.Parse(fields[6]));
            }
            s_selections["acl"] = items;
            Ok();
            return items.Rows.Count;
        }
    }
}
