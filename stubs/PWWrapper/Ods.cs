// Stand-in for the datasource client API (PWWrapper): the classes of rich projects (ods_class).
// A rich project is a folder of type FL_RICH_PROJECT whose class and instance ids point at the row
// o_instanceid of the class's table, one column per project property.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        /// <summary>Finds a class; its handle is its id.</summary>
        public static bool aaOApi_FindClass(ref IntPtr classHandle, int classId)
        {
            if (ScalarInt("select count(*) from ods_class where o_classid = @p0", classId) == 0)
                return SetError(ERR_NOT_FOUND);
            classHandle = new IntPtr(classId);
            return Ok();
        }

        public static bool aaOApi_GetClassProps(IntPtr classHandle, ref int classId, StringBuilder name, ref int isVersion, StringBuilder description,
            ref int systemClass, ref int keyId, ref int classAttrId, StringBuilder tableName, StringBuilder sequenceName, StringBuilder categoryName,
            ref int categoryKeyId, StringBuilder modified)
        {
            DataTable table = Db == null ? new DataTable() : Select(Db, "select * from ods_class where o_classid = @p0", classHandle.ToInt32());
            if (table.Rows.Count == 0)
                return SetError(ERR_NOT_FOUND);
            DataRow row = table.Rows[0];
            classId = Convert.ToInt32(row["o_classid"]);
            name.Clear().Append(row["o_classname"]);
            description.Clear().Append(row["o_classdesc"]);
            tableName.Clear().Append(row["o_tablename"]);
            sequenceName.Clear().Append(row["o_tablename"]).Append("_seq");
            categoryName.Clear().Append(row["o_catname"]);
            modified.Clear().Append(row["o_modtime"]);
            isVersion = systemClass = keyId = classAttrId = categoryKeyId = 0;
            return Ok();
        }

        /// <summary>Makes a rich project a plain folder again, and its rich subprojects with it when asked.</summary>
        public static bool DowngradeProjectToFolder(int projectId, bool subProjects)
        {
            if (Db == null || !ProjectExists(projectId))
                return false;
            foreach (int id in GetBranchProjectNos(projectId, subProjects))
                Execute(Db, "update dms_proj set o_type = 0, o_classid = 0, o_instanceid = 0 where o_projectno = @p0 and o_type = @p1", id, (int)ProjectType.FL_RICH_PROJECT);
            return Ok();
        }

        /// <summary>A rich project's properties: the columns of its row in its class's table.</summary>
        public static SortedList<string, string> GetProjectPropertyValuesInList(int projectId)
        {
            SortedList<string, string> values = new SortedList<string, string>(StringComparer.OrdinalIgnoreCase);
            DataTable project = Db == null ? new DataTable() : Select(Db, "select c.o_tablename, p.o_instanceid from dms_proj p join ods_class c on c.o_classid = p.o_classid where p.o_projectno = @p0", projectId);
            if (project.Rows.Count == 0)
                return values;
            DataTable row = Select(Db, string.Format("select * from \"{0}\" where o_instanceid = @p0", project.Rows[0][0]), project.Rows[0][1]);
            if (row.Rows.Count == 1)
                foreach (DataColumn column in row.Columns)
                    if (column.ColumnName != "o_instanceid")
                        values[column.ColumnName] = Convert.ToString(row.Rows[0][column]);
            return values;
        }
    }
}
