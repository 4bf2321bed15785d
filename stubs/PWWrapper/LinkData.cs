// Stand-in for the datasource client API (PWWrapper): link data, the attribute rows of an
// environment's table that are linked to a document (o_projectno, o_itemno) or to a folder
// (o_projectno, o_itemno 0). A row is keyed by a_attrno. Values for a new row and for an update
// are gathered in two descriptors before the row is written.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        public enum LinkDataProperty { ColumnName = 1, PW_LINKDATA_PROP_COLUMN_NAME = 1, PW_LINKDATA_PROP_COLUMN_ATTR_ROWNO = 2 }

        public enum LinkProperty { PW_LINK_PROP_LINK_TABLE = 1 }

        private static readonly Dictionary<int, string> s_insertDesc = new Dictionary<int, string>();
        private static readonly Dictionary<int, string> s_updateDesc = new Dictionary<int, string>();
        /// <summary>The attribute table of the last link-data selection.</summary>
        private static int s_linkDataTable;

        private static string TableName(int tableId)
        {
            return (string)Scalar("select o_tabname from dms_table where o_tabno = @p0", tableId);
        }

        private static string ColumnName(int tableId, int columnId)
        {
            return (string)Scalar("select o_colname from dms_cols where o_tabno = @p0 and o_colno = @p1", tableId, columnId);
        }

        private static DataTable LinkDataRows
        {
            get
            {
                DataTable rows;
                return s_selections.TryGetValue("linkdata", out rows) ? rows : new DataTable();
            }
        }

        public static string aaApi_GetLinkDataColumnStringProperty(LinkDataProperty property, int columnIndex)
        {
            if (columnIndex < 0 || columnIndex >= LinkDataRows.Columns.Count)
                return null;
            string name = LinkDataRows.Columns[columnIndex].ColumnName;
            return property == LinkDataProperty.ColumnName ? name : aaApi_GetLinkDataColumnNumericProperty(property, columnIndex).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The column id of a selected link-data column.</summary>
        public static int aaApi_GetLinkDataColumnNumericProperty(LinkDataProperty property, int columnIndex)
        {
            return columnIndex < 0 || columnIndex >= LinkDataRows.Columns.Count ? 0
                : ScalarInt("select o_colno from dms_cols where o_tabno = @p0 and lower(o_colname) = lower(@p1)", s_linkDataTable, LinkDataRows.Columns[columnIndex].ColumnName);
        }

        public static string aaApi_GetLinkDataColumnValue(int rowIndex, int columnIndex)
        {
            return rowIndex < 0 || rowIndex >= LinkDataRows.Rows.Count || columnIndex < 0 || columnIndex >= LinkDataRows.Columns.Count ? null
                : Convert.ToString(LinkDataRows.Rows[rowIndex][columnIndex], CultureInfo.InvariantCulture);
        }

        /// <summary>Selects the attribute rows linked to a document, in every environment table it has rows in.</summary>
        public static int aaApi_SelectLinks(int projectId, int documentId)
        {
            string table = Db == null ? null : AttributeTable(projectId);
            return SelectInto("link", table == null ? "select 0 where 0" : string.Format("select '{0}' as o_table, a_attrno from \"{0}\" where o_projectno = @p0 and o_itemno = @p1 order by a_attrno", table), projectId, documentId);
        }

        /// <summary>The key (a_attrno) of a selected link's row.</summary>
        public static string aaApi_GetLinkStringProperty(LinkProperty property, int index)
        {
            return SelectedString("link", "a_attrno", index);
        }

        public static void aaApi_FreeLinkDataInsertDesc()
        {
            s_insertDesc.Clear();
        }

        public static void aaApi_FreeLinkDataUpdateDesc()
        {
            s_updateDesc.Clear();
        }

        public static bool aaApi_SetLinkDataColumnValue(int tableId, int columnId, string value)
        {
            s_insertDesc[columnId] = value;
            return true;
        }

        public static bool aaApi_UpdateLinkDataColumnValue(int tableId, int columnId, string value)
        {
            s_updateDesc[columnId] = value;
            return true;
        }

        private static IDictionary<string, string> Named(int tableId, Dictionary<int, string> values)
        {
            Dictionary<string, string> named = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<int, string> value in values)
            {
                string name = ColumnName(tableId, value.Key);
                if (name != null)
                    named[name] = value.Value;
            }
            return named;
        }

        /// <summary>
        /// Writes a new attribute row for a document from the insert descriptor; its key comes back
        /// as text, and createdId is the key column's id, as aaApi_UpdateLinkData takes it.
        /// </summary>
        public static bool aaApi_CreateLinkDataAndLink(int tableId, int objectType, int projectId, int documentId, out int createdId, StringBuilder keys, int length)
        {
            createdId = 0;
            string table = Db == null ? null : TableName(tableId);
            if (table == null)
                return SetError(ERR_NOT_FOUND);
            int key = ScalarInt(string.Format("select coalesce(max(a_attrno), 0) + 1 from \"{0}\"", table));
            Execute(Db, string.Format("insert into \"{0}\" (o_projectno, o_itemno, a_attrno) values (@p0, @p1, @p2)", table), projectId, documentId, key);
            UpdateRow(table, Named(tableId, s_insertDesc), "a_attrno", key.ToString(CultureInfo.InvariantCulture));
            createdId = ScalarInt("select o_colno from dms_cols where o_tabno = @p0 and o_colname = 'a_attrno'", tableId);
            keys?.Clear().Append(key);
            return Ok();
        }

        /// <summary>Applies the update descriptor to the row of a table whose key column has the given value.</summary>
        public static bool aaApi_UpdateLinkData(int tableId, int keyColumnId, string keyValue)
        {
            string table = Db == null ? null : TableName(tableId);
            if (table == null)
                return SetError(ERR_NOT_FOUND);
            return UpdateRow(table, Named(tableId, s_updateDesc), ColumnName(tableId, keyColumnId) ?? "a_attrno", keyValue) ? Ok() : SetError(ERR_NOT_FOUND);
        }

        private static bool UpdateRow(string table, IDictionary<string, string> values, string keyColumn, string keyValue)
        {
            List<string> names = values.Keys.ToList();
            if (names.Count == 0)
                return ScalarInt(string.Format("select count(*) from \"{0}\" where \"{1}\" = @p0", table, keyColumn), keyValue) > 0;
            return Execute(Db, string.Format("update \"{0}\" set {1} where \"{2}\" = @p{3}", table, string.Join(", ", names.Select((name, i) => string.Format("\"{0}\" = @p{1}", name, i))), keyColumn, names.Count),
                names.Select(name => (object)values[name]).Concat(new object[] { keyValue }).ToArray()) > 0;
        }

        private static readonly Dictionary<int, string> s_serialFields = new Dictionary<int, string>();

        public static bool CodeSerialInit()
        {
            s_serialFields.Clear();
            return true;
        }

        public static bool CodeSerialFieldAdd(int tableId, int columnId, string value)
        {
            s_serialFields[columnId] = value;
            return true;
        }

        /// <summary>
        /// The next serial number of a code: one more than the highest that other rows of the
        /// table with the same code field values hold, within the limits; 0 when none is left.
        /// </summary>
        public static int CodeSerialNext(int tableId, int columnId, int recordId, int lower, int upper)
        {
            string table = Db == null ? null : TableName(tableId);
            string serial = table == null ? null : ColumnName(tableId, columnId);
            if (serial == null)
            {
                SetError(ERR_NOT_FOUND);
                return 0;
            }
            IDictionary<string, string> fields = Named(tableId, s_serialFields);
            List<string> names = fields.Keys.ToList();
            long next = Math.Max((long)lower, ScalarInt(string.Format("select coalesce(max(cast(\"{0}\" as integer)), 0) from \"{1}\" where a_attrno <> @p{2}{3}", serial, table, names.Count,
                string.Concat(names.Select((name, i) => string.Format(" and \"{0}\" = @p{1}", name, i)))),
                names.Select(name => (object)fields[name]).Concat(new object[] { recordId }).ToArray()) + 1L);
            if (next > upper)
                SetError(ERR_INVALID);
            return next > upper ? 0 : (int)next;
        }

        /// <summary>Removes every attribute row of a document.</summary>
        public static bool aaApi_DeleteDocumentAttributes(int projectId, int documentId)
        {
            string table = Db == null ? null : AttributeTable(projectId);
            if (table != null)
                Execute(Db, string.Format("delete from \"{0}\" where o_projectno = @p0 and o_itemno = @p1", table), projectId, documentId);
            return Db != null && Ok();
        }
    }
}
