// Stand-in for the datasource client API (PWWrapper): the selections that the aaApi_Select*
// calls fill and the aaApi_Get*Property calls read by index, and the SQL path. SQL sent by the
// module runs on the same SQLite store as the API. The stand-in answers the Oracle dialect:
// to_date(text, format) is a function of the connection, and "create view v_X as select * from X"
// makes v_X an alias that later statements write through to X; a row inserted through v_X gets a
// new key.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        /// <summary>Native datasource types; the module takes its to_date (Oracle) SQL for 1, 5 and 20.</summary>
        public enum DatasourceType { DST_MSSql = 1, DST_Oracle = 5, DST_Oracle_12 = 20 }
        public enum EAADataSourceTypes { JET = 1, SQLSERVER = 5, SQL_ANYWHERE = 20 }

        public const int ERR_NOT_FOUND = 50009, ERR_NOT_EMPTY = 50010, ERR_EXISTS = 50011, ERR_NOT_ADMIN = 50012, ERR_INVALID = 50013;

        private static readonly Dictionary<string, DataTable> s_selections = new Dictionary<string, DataTable>();
        private static readonly Dictionary<string, string> s_viewAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The open store of the current session; null, with the last error set, when not logged in.</summary>
        private static SQLiteConnection Db
        {
            get
            {
                if (s_current == null)
                    SetError(ERR_NOT_LOGGED_IN);
                return s_current == null ? null : s_current.Connection;
            }
        }

        /// <summary>Fills the selection of one kind of object; returns the count, or -1 when not logged in.</summary>
        private static int SelectInto(string kind, string sql, params object[] args)
        {
            DataTable table = Db == null ? new DataTable() : Select(Db, sql, args);
            s_selections[kind] = table;
            if (Db == null)
                return -1;
            if (table.Rows.Count == 0)
                SetError(ERR_NOT_FOUND);
            else
                Ok();
            return table.Rows.Count;
        }

        private static object Selected(string kind, string column, int index)
        {
            DataTable table;
            if (!s_selections.TryGetValue(kind, out table) || index < 0 || index >= table.Rows.Count || !table.Columns.Contains(column))
            {
                SetError(ERR_INVALID);
                return null;
            }
            object value = table.Rows[index][column];
            return value == DBNull.Value ? null : value;
        }

        private static int SelectedInt(string kind, string column, int index)
        {
            object value = Selected(kind, column, index);
            int number;
            // A text property read as a number (a version such as "" or "B") gives 0 unless it is a number.
            return value == null || (value is string && !int.TryParse((string)value, out number)) ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        private static string SelectedString(string kind, string column, int index)
        {
            object value = Selected(kind, column, index);
            return value == null ? (index >= 0 && index < SelectedCount(kind) ? string.Empty : null) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static int SelectedCount(string kind)
        {
            DataTable table;
            return s_selections.TryGetValue(kind, out table) ? table.Rows.Count : 0;
        }

        /// <summary>Rows from the active datasource (none when not logged in), for the search library.</summary>
        internal static DataTable Query(string sql, params object[] args)
        {
            return Db == null ? new DataTable() : Select(Db, sql, args);
        }

        /// <summary>One value from the store (first column of the first row), or null.</summary>
        private static object Scalar(string sql, params object[] args)
        {
            if (Db == null)
                return null;
            using (SQLiteCommand command = Command(Db, sql, args))
            {
                object value = command.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }

        private static int ScalarInt(string sql, params object[] args)
        {
            object value = Scalar(sql, args);
            return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        private static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>Oracle's to_date for the formats the module writes; the store keeps dates as ISO text.</summary>
        [SQLiteFunction(Name = "to_date", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class ToDate : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                string format = Convert.ToString(args[1]).Replace("YYYY", "yyyy").Replace("DD", "dd").Replace("HH24", "HH").Replace("MI", "mm").Replace("SS", "ss");
                return DateTime.ParseExact(Convert.ToString(args[0]), format, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Views of the form "create view v as select * from t" become aliases of t that statements write through.</summary>
        private static string Dialect(string sql)
        {
            Match view = Regex.Match(sql, @"^\s*create\s+view\s+(\w+)\s+as\s+select\s+\*\s+from\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (view.Success)
            {
                s_viewAliases[view.Groups[1].Value] = view.Groups[2].Value;
                return null;
            }
            Match drop = Regex.Match(sql, @"^\s*drop\s+view\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (drop.Success && s_viewAliases.Remove(drop.Groups[1].Value))
                return null;
            foreach (KeyValuePair<string, string> alias in s_viewAliases)
            {
                // A row inserted through a view by position gets a new key for its first value,
                // as the datasource gives new rows.
                sql = Regex.Replace(sql, @"^(\s*insert\s+into\s+" + alias.Key + @"\s+values\s*\()[^,]*", "${1}null", RegexOptions.IgnoreCase);
                sql = Regex.Replace(sql, @"\b" + alias.Key + @"\b", alias.Value, RegexOptions.IgnoreCase);
            }
            // A select list's "name = literal" (an alias written the SQL Server way) is "literal as name".
            if (Regex.IsMatch(sql, @"^\s*select\b", RegexOptions.IgnoreCase))
                sql = Regex.Replace(sql, @",\s*(\w+)\s*=\s*('(?:[^']|'')*'|-?\d+)(?=\s*(?:,|from\b))", ", $2 as $1", RegexOptions.IgnoreCase);
            // SQLite keeps no column widths: "alter table t modify (c type(n))" only checks that t has c.
            return Regex.Replace(sql, @"^\s*alter\s+table\s+(\w+)\s+modify\s*\(\s*(\w+)\s[^)]*\)\s*\)\s*$", "select $2 from $1 where 0", RegexOptions.IgnoreCase);
        }

        public static int aaApi_GetActiveDatasourceNativeType()
        {
            return (int)DatasourceType.DST_Oracle;
        }

        /// <summary>Runs a statement that returns no rows on the active datasource.</summary>
        public static bool aaApi_ExecuteSqlStatement(string sql)
        {
            if (Db == null)
                return false;
            try
            {
                sql = Dialect(sql);
                if (sql != null)
                    Execute(Db, sql);
                return Ok();
            }
            catch (SQLiteException e)
            {
                return SetError(ERR_SQL, e.Message);
            }
        }

        public static int aaApi_GetCurrentUserId()
        {
            return s_current == null ? 0 : s_current.UserId;
        }

        public static bool aaApi_IsCurrentUserAdmin()
        {
            return ScalarInt("select o_admin from dms_user where o_userno = @p0", aaApi_GetCurrentUserId()) == 1 || SetError(ERR_NOT_ADMIN);
        }

        /// <summary>The administrator's part of the client is there for the datasource's administrators.</summary>
        public static bool aaApi_HasAdminSetup()
        {
            return aaApi_IsCurrentUserAdmin();
        }

        public static string aaApi_GetLastErrorMessage()
        {
            return aaApi_GetMessageByErrorId(s_lastErrorId);
        }
    }
}
