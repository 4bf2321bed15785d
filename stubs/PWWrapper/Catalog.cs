// Stand-in for the datasource client API (PWWrapper): environments (dms_env) and their attribute
// tables (dms_table, dms_cols), attribute definitions (dms_eatd), their labels in each interface
// (dms_gui, dms_eatg), value lists (dms_eatv), triggers (dms_eatt) and document-code parts
// (dms_ecdf); applications (dms_appl), the folders' default views (dms_view, dms_dview) and the
// plain SQL selection. An attribute table is a SQLite table that holds one row (o_projectno,
// o_itemno, a_attrno, then a column per attribute) for each document that has attribute values,
// and one with o_itemno 0 for a folder's own link data; dms_cols lists its columns from a_attrno on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        public enum EnvironmentProperty { ENVIRONMENTID = 1, ID = 1, ENV_NAME = 2, Name = 2, aaAPI_ENV_NAME = 2, EnvDesc = 3, TableId = 4, TableID = 4, TABLENO = 4, EvnTableId = 4, INT_EnvTableId = 4, FieldNo = 4 }
        private static readonly string[] s_envColumns = { null, "o_envno", "o_envname", "o_envdesc", "o_tabno" };

        public enum TableProperty { Name = 1, DmsName = 1, TblName = 1, STR_DatabaseTableName = 1, TABLE_PROPERTY_NAME = 1, Enum_TableProp_EnvTableName = 1 }
        private static readonly string[] s_tableColumns = { null, "o_tabname" };

        public enum ColumnProperty { ID = 1, INT_ColumnId = 1, NAME = 2, STR_ColumnName = 2, Column_AttributeName = 2, Description = 3, Length = 4, Type = 5, INT_SqlDbType = 5 }
        private static readonly string[] s_columnColumns = { null, "o_colno", "o_colname", "o_coldesc", "o_collen", "o_coltype" };

        /// <summary>Column types (o_coltype) of the character columns, whose width can be changed.</summary>
        public enum SQLDBType { SQL_CHAR = 9, SQL_VARCHAR = 10, SQL_NCHAR = 12, SQL_NVARCHAR = 13 }

        /// <summary>o_coltype of the declared types of an attribute table's columns (the first word of the type, before any width).</summary>
        private static readonly Dictionary<string, int> s_columnTypes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "int", 3 }, { "integer", 3 }, { "smallint", 3 }, { "float", 5 }, { "real", 5 }, { "double", 6 }, { "datetime", 17 }, { "date", 17 },
            { "char", 9 }, { "varchar", 10 }, { "text", 10 }, { "nchar", 12 }, { "nvarchar", 13 }, { "uniqueidentifier", 21 },
        };

        /// <summary>
        /// Type is the access (2: read only), Flags the field flags (1 unique, 2 required, 64
        /// multiselect, 128 limit to list), ATTRDEF_TYPE the kind of default value.
        /// </summary>
        public enum AttributeDefinitionProperty
        {
            EnvAttrDef_ColumnNo = 1, ATTRDEF_COLUMNID = 1, ATTRDEF_TABLEID = 2, EnvAttrDef_Expression = 3, DefaultValue = 3, ATTRDEF_DEFAULT = 3,
            EnvAttrDef_DefaultValueType = 4, DefaultValueType = 4, ATTRDEF_TYPE = 4, Flags = 5, ATTRDEF_FLAGS = 5, Type = 6, Length = 7, Format = 8,
            ValueListType = 9, ValueListSource = 10
        }
        private static readonly string[] s_attrDefColumns = { null, "o_colno", "o_tabno", "o_defval", "o_defvaltype", "o_fldflags", "o_fldaccess", "o_fldlength", "o_fldformat", "o_vallisttype", "o_vallistsource" };

        /// <summary>How an attribute's default value is given: a fixed value, or an expression such as $PROJECT#name$.</summary>
        public enum AttributeDefaultValueTypes { None = 0, Fixed = 1, Variable = 2 }

        /// <summary>Where an attribute's value list comes from: its own items (dms_eatv) or an SQL select (the list source).</summary>
        public enum AttributeListType { None = 0, Custom = 1, Database = 2 }

        public enum ValueListProperty { Title = 1 }
        private static readonly string[] s_valueListColumns = { null, "o_title" };

        /// <summary>A trigger: when the source column changes, the column gets the value.</summary>
        public enum EnvTriggerProperty { SourceColumnID = 1, ColumnID = 2, Value = 3 }
        private static readonly string[] s_triggerColumns = { null, "o_srccolno", "o_colno", "o_value" };

        /// <summary>Type 1 is a part of the document code, 2 its place holder; flag 2 marks a part not required.</summary>
        public enum DocumentCodeDefinitionProperty { ColumnID = 1, CODEDEF_COLUMNID = 1, Type = 2, CODEDEF_TYPE = 2, Index = 3, Flags = 4, CODEDEF_FLAGS = 4, Serial = 5, CODEDEF_AUTOTYPE = 5 }
        private static readonly string[] s_codeDefColumns = { null, "o_colno", "o_type", "o_index", "o_flags", "o_serial" };

        /// <summary>A type of 0 or less selects the code definitions of every type.</summary>
        public enum CodeDefinitionType { CODEDEF_UNDEFINED = 0 }

        public enum GuiProperty { Name = 1, NAME = 1, GuiName = 1 }

        public enum EnvAttrGuiProps { GuiTitle = 1 }

        public enum ApplicationProperty { ID = 1, NAME = 2, Name = 2 }
        private static readonly string[] s_applicationColumns = { null, "o_applno", "o_applname" };

        /// <summary>Link data of a folder is its own row (o_itemno 0), of a document the document's rows.</summary>
        public enum ObjectTypeForLinkData { Project = 1, PROJECT = 1, Document = 2, ObjType_Document = 2, PW_OBJTYPE_FORLINK_DOCUMENT = 2 }

        /// <summary>The stand-in keeps no access rights on link data, so every flag selects every row.</summary>
        public enum LinkDataSelectFlags { None = 0, ALL = 0, ReadAccessOnly = 1 }

        public static int aaApi_SelectAllEnvs(bool withAttributes)
        {
            return SelectInto("env", "select * from dms_env order by o_envname");
        }

        public static int aaApi_SelectEnv(int environmentId)
        {
            return SelectInto("env", "select * from dms_env where o_envno = @p0", environmentId);
        }

        public static int aaApi_SelectEnvByProjectId(int projectId)
        {
            return SelectInto("env", "select e.* from dms_env e join dms_proj p on p.o_envno = e.o_envno where p.o_projectno = @p0", projectId);
        }

        public static int aaApi_GetEnvId(int index)
        {
            return SelectedInt("env", "o_envno", index);
        }

        public static int aaApi_GetEnvNumericProperty(EnvironmentProperty property, int index)
        {
            return SelectedInt("env", s_envColumns[(int)property], index);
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

        public static SortedList<string, int> GetEnvironmentsByName()
        {
            return NameIdList("select o_envno, o_envname from dms_env");
        }

        /// <summary>The names of an id-and-name select keyed by name (case ignored).</summary>
        private static SortedList<string, int> NameIdList(string sql)
        {
            SortedList<string, int> list = new SortedList<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<int, string> item in IdNameList(sql))
                list[item.Value] = item.Key;
            return list;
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

        public static int aaApi_SelectTable(int tableId)
        {
            return SelectInto("table", "select * from dms_table where o_tabno = @p0", tableId);
        }

        public static string aaApi_GetTableStringProperty(TableProperty property, int index)
        {
            return SelectedString("table", s_tableColumns[(int)property], index);
        }

        /// <summary>The attribute definitions of an environment's table (one table and column, or all for -1).</summary>
        public static int aaApi_SelectEnvAttrDefs(int environmentId, int tableId, int columnId)
        {
            return SelectInto("attrdef", "select * from dms_eatd where o_envno = @p0 and (@p1 = -1 or o_tabno = @p1) and (@p2 = -1 or o_colno = @p2) order by o_colno", environmentId, tableId, columnId);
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

        public static int aaApi_SelectColumnsByTable(int tableId)
        {
            return SelectInto("column", "select * from dms_cols where o_tabno = @p0 order by o_colno", tableId);
        }

        public static int aaApi_GetColumnNumericProperty(ColumnProperty property, int index)
        {
            return SelectedInt("column", s_columnColumns[(int)property], index);
        }

        public static string aaApi_GetColumnStringProperty(ColumnProperty property, int index)
        {
            return SelectedString("column", s_columnColumns[(int)property], index);
        }

        /// <summary>The column names of a table keyed by column id.</summary>
        public static Hashtable GetColumnNamesKeyedByIdFromTable(int tableId)
        {
            Hashtable names = new Hashtable();
            if (Db != null)
                foreach (DataRow row in Select(Db, "select o_colno, o_colname from dms_cols where o_tabno = @p0", tableId).Rows)
                    names[Convert.ToInt32(row[0])] = row[1].ToString();
            return names;
        }

        /// <summary>The column ids of an environment's attribute table keyed by lower-case column name.</summary>
        public static Hashtable GetAttributeColumnNamesFromEnvironment(int environmentId)
        {
            Hashtable ids = new Hashtable();
            foreach (DictionaryEntry column in GetAttributeColumnIdsFromEnvironment(environmentId))
                ids[column.Value.ToString().ToLowerInvariant()] = column.Key;
            return ids;
        }

        /// <summary>The column names of an environment's attribute table keyed by column id.</summary>
        public static Hashtable GetAttributeColumnIdsFromEnvironment(int environmentId)
        {
            return GetColumnNamesKeyedByIdFromTable(ScalarInt("select o_tabno from dms_env where o_envno = @p0", environmentId));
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

        /// <summary>The attribute columns of a table (from dms_cols, in their order), or none when the table is unknown.</summary>
        private static DataTable AttributeColumnList(int tableId, IEnumerable<int> columnIds)
        {
            DataTable columns = Select(Db, "select o_colno, o_colname from dms_cols where o_tabno = @p0 order by o_colno", tableId);
            if (columnIds != null)
                foreach (DataRow row in columns.Select().Where(r => !columnIds.Contains(Convert.ToInt32(r[0]))))
                    columns.Rows.Remove(row);
            return columns;
        }

        /// <summary>
        /// Selects the link data of a folder (its own row) or of a document (its rows; every
        /// document of the folder for document id 0) in an attribute table, narrowed by an SQL
        /// condition when one is given; the count of columns comes back in columnCount.
        /// </summary>
        public static int aaApi_SelectLinkDataByObject(int tableId, ObjectTypeForLinkData objectType, int id1, int id2, string where, ref int columnCount,
            int[] columnIds, LinkDataSelectFlags flags = LinkDataSelectFlags.None)
        {
            string table = Db == null ? null : (string)Scalar("select o_tabname from dms_table where o_tabno = @p0", tableId);
            if (table == null)
            {
                SetError(Db == null ? ERR_NOT_LOGGED_IN : ERR_NOT_FOUND);
                return -1;
            }
            DataTable columns = AttributeColumnList(tableId, columnIds);
            columnCount = columns.Rows.Count;
            s_linkDataTable = tableId;
            return SelectInto("linkdata", string.Format("select {0} from \"{1}\" where o_projectno = @p0 and {2}{3} order by a_attrno",
                string.Join(", ", columns.Rows.Cast<DataRow>().Select(r => "\"" + r[1] + "\"")), table,
                objectType == ObjectTypeForLinkData.Project ? "o_itemno = 0" : "o_itemno > 0 and (@p1 = 0 or o_itemno = @p1)",
                string.IsNullOrEmpty(where) ? "" : " and (" + where + ")"), id1, id2);
        }

        public static int aaApi_SelectAllGuis()
        {
            return SelectInto("gui", "select * from dms_gui order by o_guiname");
        }

        public static int aaApi_GetGuiId(int index)
        {
            return SelectedInt("gui", "o_guino", index);
        }

        public static string aaApi_GetGuiStringProperty(GuiProperty property, int index)
        {
            return SelectedString("gui", "o_guiname", index);
        }

        /// <summary>The labels of an attribute in one interface (every one for -1); the stand-in keeps no dialog pages, so the last argument narrows nothing.</summary>
        public static int aaApi_SelectEnvAttrGuiDefs(int environmentId, int tableId, int columnId, int guiId, int page)
        {
            return SelectInto("attrgui", "select * from dms_eatg where o_envno = @p0 and o_tabno = @p1 and o_colno = @p2 and (@p3 = -1 or o_guino = @p3) order by o_guino",
                environmentId, tableId, columnId, guiId);
        }

        public static string aaApi_GetEnvAttrGuiDefStringProperty(EnvAttrGuiProps property, int index)
        {
            return SelectedString("attrgui", "o_label", index);
        }

        /// <summary>The items of an attribute's value list (one item by its number, or all for -1).</summary>
        public static int aaApi_SelectEnvValListItems(int environmentId, int tableId, int columnId, int itemId)
        {
            return SelectInto("valuelist", "select rowid, * from dms_eatv where o_envno = @p0 and o_tabno = @p1 and o_colno = @p2 and (@p3 = -1 or rowid = @p3) order by rowid",
                environmentId, tableId, columnId, itemId);
        }

        public static string aaApi_GetEnvValListStringProperty(ValueListProperty property, int index)
        {
            return SelectedString("valuelist", s_valueListColumns[(int)property], index);
        }

        /// <summary>The triggers of an environment's table from a source column to a column (-1: any).</summary>
        public static int aaApi_SelectEnvTriggerDefs(int environmentId, int tableId, int sourceColumnId, int columnId)
        {
            return SelectInto("trigger", "select * from dms_eatt where o_envno = @p0 and o_tabno = @p1 and (@p2 = -1 or o_srccolno = @p2) and (@p3 = -1 or o_colno = @p3)",
                environmentId, tableId, sourceColumnId, columnId);
        }

        public static int aaApi_GetEnvTriggerDefNumericProperty(EnvTriggerProperty property, int index)
        {
            return SelectedInt("trigger", s_triggerColumns[(int)property], index);
        }

        public static string aaApi_GetEnvTriggerDefStringProperty(EnvTriggerProperty property, int index)
        {
            return SelectedString("trigger", s_triggerColumns[(int)property], index);
        }

        /// <summary>The document-code definitions of an environment (table and column -1: any).</summary>
        public static int aaApi_SelectEnvCodeDefs(int environmentId, int tableId, int columnId, CodeDefinitionType type)
        {
            return SelectInto("codedef", "select * from dms_ecdf where o_envno = @p0 and (@p1 = -1 or o_tabno = @p1) and (@p2 = -1 or o_colno = @p2) and (@p3 <= 0 or o_type = @p3) order by o_index",
                environmentId, tableId, columnId, (int)type);
        }

        public static int aaApi_GetEnvCodeDefNumericProperty(DocumentCodeDefinitionProperty property, int index)
        {
            return SelectedInt("codedef", s_codeDefColumns[(int)property], index);
        }

        public static int aaApi_SelectAllApplications()
        {
            return SelectInto("application", "select * from dms_appl order by o_applname");
        }

        /// <summary>Where an environment's column shows in an interface, and its label there.</summary>
        public struct AADMSEATRGUIDEF
        {
            public int lEnvironmentId, lTableId, lColumnId, lGuiId, lPageNo, lTabOrder, lGuiFlags;
            public int lEditX, lEditY, lEditWidth, lEditHeight, lLabelX, lLabelY, lLabelWidth, lLabelHeight, lLabelFontH;
            public string lpctstrLabel;
            public uint ulFlags;
        }

        /// <summary>Creates an interface (GUI) of a name not yet taken; its id comes back in guiId.</summary>
        public static bool aaApi_CreateGui(ref int guiId, string name, string description)
        {
            if (Db == null)
                return false;
            if (ScalarInt("select count(*) from dms_gui where lower(o_guiname) = lower(@p0)", name) > 0)
                return SetError(ERR_EXISTS, name);
            Execute(Db, "insert into dms_gui (o_guiname) values (@p0)", name);
            guiId = ScalarInt("select last_insert_rowid()");
            return Ok();
        }

        /// <summary>Shows an environment's column in an interface under a label.</summary>
        public static bool aaApi_CreateEnvAttrGuiDef(ref AADMSEATRGUIDEF definition)
        {
            if (Db == null)
                return false;
            if (ScalarInt("select count(*) from dms_cols where o_tabno = @p0 and o_colno = @p1", definition.lTableId, definition.lColumnId) == 0)
                return SetError(ERR_NOT_FOUND);
            Execute(Db, "insert into dms_eatg (o_envno, o_tabno, o_colno, o_guino, o_label) values (@p0, @p1, @p2, @p3, @p4)",
                definition.lEnvironmentId, definition.lTableId, definition.lColumnId, definition.lGuiId, definition.lpctstrLabel);
            return Ok();
        }

        public static int aaApi_GetApplicationId(int index)
        {
            return SelectedInt("application", "o_applno", index);
        }

        private static readonly string[] s_viewColumns = { null, "o_viewno", "o_viewtype", "o_userno", "o_name" };

        /// <summary>A buffer with the views of a type (1: id, 4: name).</summary>
        public static IntPtr aaApi_SelectAllViews(ref Guid viewType)
        {
            return NewBuffer(SelectInto("view", "select * from dms_view where lower(o_viewtype) = @p0 order by o_name", viewType.ToString()), "view", s_viewColumns);
        }

        public static int aaApi_GetApplicationNumericProperty(ApplicationProperty property, int index)
        {
            return SelectedInt("application", s_applicationColumns[(int)property], index);
        }

        public static string aaApi_GetApplicationStringProperty(ApplicationProperty property, int index)
        {
            return SelectedString("application", s_applicationColumns[(int)property], index);
        }

        /// <summary>Makes a view of a type the default view of a folder for a user (0: everyone); the owner type is not kept.</summary>
        public static bool aaApi_SetDefaultView(int userId, ref Guid ownerType, int projectId, ref Guid viewType, int viewId)
        {
            if (Db == null || !ProjectExists(projectId))
                return false;
            if (ScalarInt("select count(*) from dms_view where o_viewno = @p0 and lower(o_viewtype) = @p1", viewId, viewType.ToString()) == 0)
                return SetError(ERR_NOT_FOUND);
            Execute(Db, "delete from dms_dview where o_userno = @p0 and o_projectno = @p1 and o_viewtype = @p2; " +
                "insert into dms_dview (o_userno, o_projectno, o_viewtype, o_viewno) values (@p0, @p1, @p2, @p3)", userId, projectId, viewType.ToString(), viewId);
            return Ok();
        }

        /// <summary>Runs a select; its values are read with aaApi_SqlSelectGetData. Returns the count of rows, or -1.</summary>
        public static int aaApi_SqlSelect(string sql, IntPtr bindings, ref int columnCount)
        {
            DataTable rows = CreateDataTableFromSQLSelect(sql, "sql");
            s_selections["sql"] = rows;
            columnCount = rows.Columns.Count;
            return aaApi_GetLastErrorId() == 0 ? rows.Rows.Count : -1;
        }

        public static string aaApi_SqlSelectGetData(int row, int column)
        {
            DataTable rows = s_selections.TryGetValue("sql", out rows) ? rows : null;
            return rows == null || row >= rows.Rows.Count || column >= rows.Columns.Count ? null : Convert.ToString(rows.Rows[row][column]);
        }

        /// <summary>
        /// Makes a table of the store an attribute table: creates it when missing, gives it the
        /// link columns it lacks, and lists in dms_cols the columns not listed yet. Returns its id.
        /// </summary>
        private static int RegisterTable(string name)
        {
            if (!Regex.IsMatch(name ?? "", @"^\w+$"))
            {
                SetError(ERR_INVALID, name);
                return 0;
            }
            Execute(Db, string.Format("create table if not exists \"{0}\" (o_projectno integer not null default 0, o_itemno integer not null default 0, a_attrno integer)", name));
            DataTable columns = Select(Db, string.Format("select name, type from pragma_table_info('{0}') order by cid", name));
            foreach (string link in new[] { "o_projectno", "o_itemno", "a_attrno" }.Where(c => !columns.Rows.Cast<DataRow>().Any(r => string.Equals(r[0].ToString(), c, StringComparison.OrdinalIgnoreCase))))
                Execute(Db, string.Format("alter table \"{0}\" add column {1} integer{2}", name, link, link == "a_attrno" ? "" : " not null default 0"));
            int tableId = ScalarInt("select o_tabno from dms_table where lower(o_tabname) = lower(@p0)", name);
            if (tableId == 0)
            {
                Execute(Db, "insert into dms_table (o_tabname) values (@p0)", name);
                tableId = ScalarInt("select last_insert_rowid()");
            }
            foreach (DataRow column in Select(Db, string.Format("select name, type from pragma_table_info('{0}') where name not in ('o_projectno', 'o_itemno') order by name <> 'a_attrno', cid", name)).Rows)
            {
                string colName = column[0].ToString();
                if (ScalarInt("select count(*) from dms_cols where o_tabno = @p0 and lower(o_colname) = lower(@p1)", tableId, colName) > 0)
                    continue;
                Match type = Regex.Match(column[1].ToString(), @"^\s*(\w+)\s*(?:\(\s*(\d+)\s*\))?");
                int typeCode, width = type.Groups[2].Success ? int.Parse(type.Groups[2].Value) : 0;
                if (!s_columnTypes.TryGetValue(type.Groups[1].Value, out typeCode))
                    typeCode = s_columnTypes["varchar"];
                Execute(Db, "insert into dms_cols (o_tabno, o_colno, o_colname, o_coldesc, o_collen, o_precision, o_coltype) " +
                    "values (@p0, (select coalesce(max(o_colno), 0) + 1 from dms_cols where o_tabno = @p0), @p1, @p1, @p2, @p3, @p4)",
                    tableId, colName, width > 0 ? (width + 1) * 2 : 0, width, typeCode);
            }
            return tableId;
        }

        /// <summary>Creates an attribute table of a name not yet registered; its id comes back in tableId.</summary>
        public static bool CreateTable(ref int tableId, string name)
        {
            if (Db == null)
                return false;
            if (ScalarInt("select count(*) from dms_table where lower(o_tabname) = lower(@p0)", name) > 0)
                return SetError(ERR_EXISTS, name);
            int id = RegisterTable(name);
            if (id > 0)
                tableId = id;
            return id > 0 && Ok();
        }

        /// <summary>
        /// Creates an environment of a name not yet taken on an attribute table (made or completed
        /// as RegisterTable says); its id comes back in environmentId.
        /// </summary>
        public static bool CreateEnv(ref int environmentId, string tableName, string name, string description)
        {
            if (Db == null)
                return false;
            if (string.IsNullOrEmpty(name) || GetEnvironmentId(name) > 0)
                return SetError(string.IsNullOrEmpty(name) ? ERR_INVALID : ERR_EXISTS, name);
            int tableId = RegisterTable(tableName);
            if (tableId == 0)
                return false;
            Execute(Db, "insert into dms_env (o_envname, o_envdesc, o_tabno) values (@p0, @p1, @p2)", name, description ?? "", tableId);
            environmentId = ScalarInt("select last_insert_rowid()");
            return Ok();
        }

        /// <summary>Defines an attribute of a column of an environment's table (one definition per column).</summary>
        public static bool CreateEnvAttrDef(int environmentId, int tableId, int columnId, int fieldFlags, int defaultType, string defaultValue, int fieldLength,
            string format, int fieldAccess, int valueListType, string valueListSource)
        {
            if (Db == null)
                return false;
            if (ScalarInt("select count(*) from dms_env e join dms_cols c on c.o_tabno = e.o_tabno where e.o_envno = @p0 and e.o_tabno = @p1 and c.o_colno = @p2", environmentId, tableId, columnId) == 0)
                return SetError(ERR_NOT_FOUND);
            if (ScalarInt("select count(*) from dms_eatd where o_envno = @p0 and o_tabno = @p1 and o_colno = @p2", environmentId, tableId, columnId) > 0)
                return SetError(ERR_EXISTS);
            Execute(Db, "insert into dms_eatd (o_envno, o_tabno, o_colno, o_fldflags, o_defvaltype, o_defval, o_fldlength, o_fldformat, o_fldaccess, o_vallisttype, o_vallistsource) " +
                "values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                environmentId, tableId, columnId, fieldFlags, defaultType, defaultValue, fieldLength, format, fieldAccess, valueListType, valueListSource);
            return Ok();
        }
    }
}
