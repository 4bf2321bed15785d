// Stand-in for the datasource client API (PWWrapper): environments with their attribute tables
// (dms_env, dms_table, dms_cols, dms_eatd), workflows (dms_workflow) and states (dms_state).
// An environment's id is also the id of its attribute table, a SQLite table that holds one row
// (o_projectno, o_itemno, a_attrno, then a column per attribute) for each document that has
// attribute values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        public enum EnvironmentProperty { ENVIRONMENTID = 1, ID = 1, ENV_NAME = 2, Name = 2, aaAPI_ENV_NAME = 2, EnvDesc = 3, TableId = 4, TableID = 4, TABLENO = 4, EvnTableId = 4, INT_EnvTableId = 4 }
        private static readonly string[] s_envColumns = { null, "o_envno", "o_envname", "o_envdesc", "o_tabno" };

        public enum ColumnProperty { ID = 1, INT_ColumnId = 1, NAME = 2, STR_ColumnName = 2, Column_AttributeName = 2, Description = 3, Length = 4, Type = 5, INT_SqlDbType = 5 }
        private static readonly string[] s_columnColumns = { null, "o_colno", "o_colname", "o_coldesc", "o_collen", "o_coltype" };

        public enum AttributeDefinitionProperty { EnvAttrDef_ColumnNo = 1, ATTRDEF_COLUMNID = 1, ATTRDEF_TABLEID = 2, EnvAttrDef_Expression = 3, DefaultValue = 3, ATTRDEF_DEFAULT = 3, EnvAttrDef_DefaultValueType = 4, DefaultValueType = 4 }
        private static readonly string[] s_attrDefColumns = { null, "o_colno", "o_tabno", "o_defval", "o_defvaltype" };

        /// <summary>How an attribute's default value is given: a fixed value, or an expression such as $PROJECT#name$.</summary>
        public enum AttributeDefaultValueTypes { None = 0, Fixed = 1, Variable = 2 }

        public enum WorkflowProperty { Name = 2, WF_NAME = 2, WF_WORKFLOW_NAME = 2, WORKFLOW_Name = 2, aaAPI_WF_NAME = 2, Description = 3 }
        private static readonly string[] s_workflowColumns = { "o_workflowno", "o_workflowno", "o_wfname", "o_wfdesc" };

        public enum StateProperty { Name = 2, STATE_Name = 2, StateName = 2, State_Name = 2, aaAPI_ST_NAME = 2, Description = 3 }
        private static readonly string[] s_stateColumns = { "o_stateno", "o_stateno", "o_statename", "o_statedesc" };

        public static int aaApi_SelectAllEnvs(bool withAttributes)
        {
            return SelectInto("env", "select * from dms_env order by o_envname");
        }

        public static int aaApi_SelectEnvByProjectId(int projectId)
        {
            return SelectInto("env", "select e.* from dms_env e join dms_proj p on p.o_envno = e.o_envno where p.o_projectno = @p0", projectId);
        }

        public static int aaApi_GetEnvId(int index)
        {
            return SelectedInt("env", "o_envno", index);
        }

        public static string aaApi_GetEnvStringProperty(EnvironmentProperty property, int index)
        {
            return SelectedString("env", s_envColumns[(int)property], index);
        }

        public static int GetEnvironmentId(string name)
        {
            return ScalarInt("select o_envno from dms_env where lower(o_envname) = lower(@p0)", name);
        }

        public static SortedList<int, string> GetEnvironmentsById()
        {
            return IdNameList("select o_envno, o_envname from dms_env");
        }

        /// <summary>The environment of a folder, its attribute table and the table's id column.</summary>
        public static bool aaApi_GetEnvTableInfoByProject(int projectId, ref int environmentId, ref int tableId, ref int idColumnId)
        {
            int env = ScalarInt("select o_envno from dms_proj where o_projectno = @p0", projectId);
            if (env == 0)
                return SetError(ERR_NOT_FOUND);
            environmentId = env;
            tableId = ScalarInt("select o_tabno from dms_env where o_envno = @p0", env);
            idColumnId = ScalarInt("select o_colno from dms_cols where o_tabno = @p0 and o_colname = 'a_attrno'", tableId);
            return Ok();
        }

        /// <summary>The attribute definitions of an environment's table (one column, or all for -1).</summary>
        public static int aaApi_SelectEnvAttrDefs(int environmentId, int tableId, int columnId)
        {
            return SelectInto("attrdef", "select * from dms_eatd where o_envno = @p0 and o_tabno = @p1 and (@p2 = -1 or o_colno = @p2) order by o_colno", environmentId, tableId, columnId);
        }

        public static int aaApi_GetEnvAttrDefNumericProperty(AttributeDefinitionProperty property, int index)
        {
            return SelectedInt("attrdef", s_attrDefColumns[(int)property], index);
        }

        public static string aaApi_GetEnvAttrDefStringProperty(AttributeDefinitionProperty property, int index)
        {
            return SelectedString("attrdef", s_attrDefColumns[(int)property], index);
        }

        public static int aaApi_SelectColumn(int tableId, int columnId)
        {
            return SelectInto("column", "select * from dms_cols where o_tabno = @p0 and o_colno = @p1", tableId, columnId);
        }

        public static string aaApi_GetColumnStringProperty(ColumnProperty property, int index)
        {
            return SelectedString("column", s_columnColumns[(int)property], index);
        }

        /// <summary>The name of the attribute table of a document's folder, or null.</summary>
        private static string AttributeTable(int projectId)
        {
            return (string)Scalar("select t.o_tabname from dms_proj p join dms_env e on e.o_envno = p.o_envno join dms_table t on t.o_tabno = e.o_tabno where p.o_projectno = @p0", projectId);
        }

        private static HashSet<string> AttributeColumns(string table)
        {
            return new HashSet<string>(Select(Db, "select o_colname from dms_cols c join dms_table t on t.o_tabno = c.o_tabno where t.o_tabname = @p0", table)
                .Rows.Cast<DataRow>().Select(r => r[0].ToString()), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Every attribute row of a document, each as column name and value.</summary>
        public static List<SortedList<string, string>> GetAllAttributesAndAllColumnValuesInList(int projectId, int documentId)
        {
            List<SortedList<string, string>> rows = new List<SortedList<string, string>>();
            string table = Db == null ? null : AttributeTable(projectId);
            if (table == null)
                return rows;
            foreach (DataRow row in Select(Db, string.Format("select * from \"{0}\" where o_projectno = @p0 and o_itemno = @p1 order by a_attrno", table), projectId, documentId).Rows)
            {
                SortedList<string, string> values = new SortedList<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (DataColumn column in row.Table.Columns)
                    values[column.ColumnName] = Convert.ToString(row[column]);
                rows.Add(values);
            }
            return rows;
        }

        /// <summary>
        /// Writes attribute values of a document into its folder's attribute table, making its row
        /// when it has none; names that are no column of the table make it fail.
        /// </summary>
        public static bool SetAttributesValues(int projectId, int documentId, IDictionary<string, string> values, bool rowExists)
        {
            string table = Db == null ? null : AttributeTable(projectId);
            if (table == null)
                return SetError(ERR_NOT_FOUND);
            HashSet<string> columns = AttributeColumns(table);
            if (values.Keys.Any(name => !columns.Contains(name)))
                return SetError(ERR_INVALID, string.Join(", ", values.Keys.Where(name => !columns.Contains(name))));
            if (ScalarInt(string.Format("select count(*) from \"{0}\" where o_projectno = @p0 and o_itemno = @p1", table), projectId, documentId) == 0)
                Execute(Db, string.Format("insert into \"{0}\" (o_projectno, o_itemno, a_attrno) values (@p0, @p1, (select coalesce(max(a_attrno), 0) + 1 from \"{0}\"))", table), projectId, documentId);
            List<string> names = values.Keys.ToList();
            if (names.Count > 0)
                Execute(Db, string.Format("update \"{0}\" set {1} where o_projectno = @p{2} and o_itemno = @p{3}", table,
                    string.Join(", ", names.Select((name, i) => string.Format("\"{0}\" = @p{1}", name, i))), names.Count, names.Count + 1),
                    names.Select(name => (object)values[name]).Concat(new object[] { projectId, documentId }).ToArray());
            return Ok();
        }

        public static int aaApi_SelectWorkflow(int workflowId)
        {
            return SelectInto("workflow", "select * from dms_workflow where o_workflowno = @p0", workflowId);
        }

        public static int aaApi_SelectAllWorkflows()
        {
            return SelectInto("workflow", "select * from dms_workflow order by o_wfname");
        }

        public static int aaApi_GetWorkflowId(int index)
        {
            return SelectedInt("workflow", "o_workflowno", index);
        }

        public static string aaApi_GetWorkflowStringProperty(WorkflowProperty property, int index)
        {
            return SelectedString("workflow", s_workflowColumns[(int)property], index);
        }

        public static int GetWorkflowId(string name)
        {
            return ScalarInt("select o_workflowno from dms_workflow where lower(o_wfname) = lower(@p0)", name);
        }

        public static string GetWorkflowName(int workflowId)
        {
            return Convert.ToString(Scalar("select o_wfname from dms_workflow where o_workflowno = @p0", workflowId));
        }

        public static SortedList<int, string> GetWorkflowsById()
        {
            return IdNameList("select o_workflowno, o_wfname from dms_workflow");
        }

        public static int aaApi_SelectState(int stateId)
        {
            return SelectInto("state", "select * from dms_state where o_stateno = @p0", stateId);
        }

        public static string aaApi_GetStateStringProperty(StateProperty property, int index)
        {
            return SelectedString("state", s_stateColumns[(int)property], index);
        }
    }
}
