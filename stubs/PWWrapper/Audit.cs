// Stand-in for the datasource client API (PWWrapper): the audit trail. The datasource appends a
// row to dms_audt when a folder or document changes and at login, unless the audit setting of
// that record type and action (dms_auditcfg; none: on) is off. Record types and actions are the
// numbers the module's audit-trail code uses: folders 1 (create 1, modify 2, delete 4),
// documents 2 (1001 create ... 1020 delete), users 6 (3001 login, 3002 logout).
using System;
using System.Data;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        public enum AuditObjectType { Project = 1, Document = 2, Set = 3, User = 6, Group = 7, UserList = 8 }

        public enum ProjectAuditAction { Create = 1, Modify = 2, WorkflowChange = 3, Delete = 4, StateChange = 5 }

        public enum AuditTrailActionType
        {
            CREATE = 1001, MODIFY = 1002, ATTR_UPDATE = 1003, ADD_FILE = 1004, REMOVE_FILE = 1005, REPLACE_FILE = 1006, CHECK_IN = 1007,
            VIEW = 1008, CHECK_OUT = 1009, COPY_OUT = 1010, CHANGE_STATE = 1012, SET_FINAL = 1013, CLR_FINAL = 1014, VERSION = 1015,
            MOVED = 1016, COPY = 1017, CHANGE_RIGHTS = 1018, REDLINE = 1019, DELETE = 1020, EXPORT = 1021, FREE = 1022, EXTRACT = 1023,
            PW_LOGIN = 3001, PW_LOGOUT = 3002,
        }

        /// <summary>1 when the audit trail logs an action of a record type, else 0.</summary>
        public static int GetAuditLoggingSetting(int recordType, int action)
        {
            object enabled = Scalar("select o_enabled from dms_auditcfg where o_rectype = @p0 and o_action = @p1", recordType, action);
            return enabled == null ? 1 : Convert.ToInt32(enabled);
        }

        /// <summary>
        /// Appends an audit record by the current user: for a folder or document its GUID (when
        /// none is given), name, description and parent folder's GUID come from the store.
        /// </summary>
        public static void AddAuditRecord(AuditObjectType objectType, int objectId, string guid, int action, string comment)
        {
            if (Db == null || GetAuditLoggingSetting((int)objectType, action) == 0)
                return;
            DataTable item = objectType == AuditObjectType.Document
                ? Select(Db, "select d.o_itemname as name, d.o_itemdesc as descr, p.o_projguid as parent, d.o_docguid as guid from dms_doc d left join dms_proj p on p.o_projectno = d.o_projectno where d.o_itemno = @p0", objectId)
                : objectType == AuditObjectType.Project
                ? Select(Db, "select p.o_projectname as name, p.o_projectdesc as descr, p.o_pprjguid as parent, p.o_projguid as guid from dms_proj p where p.o_projectno = @p0", objectId)
                : Select(Db, "select u.o_username as name, u.o_userdesc as descr, null as parent, null as guid from dms_user u where u.o_userno = @p0", objectId);
            object[] row = item.Rows.Count == 0 ? new object[4] : item.Rows[0].ItemArray;
            Execute(Db, "insert into dms_audt (o_objtype, o_objguid, o_objno, o_action, o_userno, o_acttime, o_comments, o_username, o_userdesc, o_itemname, o_itemdesc, o_parentguid) " +
                "select @p0, @p1, @p2, @p3, o_userno, @p4, @p5, o_username, o_userdesc, @p6, @p7, @p8 from dms_user where o_userno = @p9",
                (int)objectType, guid ?? row[3], objectId, action, Now(), comment, row[0], row[1], row[2], aaApi_GetCurrentUserId());
        }
    }
}
