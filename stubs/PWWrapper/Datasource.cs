// Stand-in for the datasource client API (PWWrapper) that the module calls: datasources, login,
// sessions, errors and SQL. A datasource is one SQLite file, <name>.db, in the folder named by the
// setting DALVERIO_DATASOURCES; schema.sql beside this assembly creates it. The first login to a
// name that has no file yet creates the datasource with that account as its administrator.
// The current datasource, user and session are process-wide, as in the native client.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        public enum DataSourceType { ALL_DATASOURCES = 0 }

        // Error ids of this stand-in and their texts.
        public const int ERR_LOGIN_FAILED = 50001, ERR_NO_DATASOURCE = 50002, ERR_NOT_LOGGED_IN = 50003,
            ERR_NO_DIALOG = 50004, ERR_INVALID_SESSION = 50005, ERR_SQL = 50006, ERR_NO_SERVER = 50007, ERR_DATASOURCE_EXISTS = 50008;

        private static readonly Dictionary<int, string> s_messages = new Dictionary<int, string>
        {
            { 0, "No error." },
            { ERR_LOGIN_FAILED, "Invalid user name or password, or the account is disabled." },
            { ERR_NO_DATASOURCE, "The datasource does not exist." },
            { ERR_NOT_LOGGED_IN, "Not logged in to a datasource." },
            { ERR_NO_DIALOG, "Dialogs are not available; the operation was cancelled." },
            { ERR_INVALID_SESSION, "Invalid session handle." },
            { ERR_SQL, "The SQL statement failed." },
            { ERR_NO_SERVER, "No datasource is configured on that server." },
            { ERR_DATASOURCE_EXISTS, "The datasource exists already." },
            { ERR_NOT_FOUND, "The object was not found." },
            { ERR_NOT_EMPTY, "The folder still holds folders or documents." },
            { ERR_EXISTS, "An object of that name exists already." },
            { ERR_NOT_ADMIN, "The current user is not an administrator." },
            { ERR_INVALID, "Invalid argument." },
        };

        private static int s_lastErrorId;
        private static string s_lastErrorDetail;

        /// <summary>One login: its handle, datasource, account and open store.</summary>
        private class Session
        {
            public IntPtr Handle;
            public string Datasource;
            public int UserId;
            public string UserName;
            public SQLiteConnection Connection;
        }

        private static readonly Dictionary<IntPtr, Session> s_sessions = new Dictionary<IntPtr, Session>();
        private static Session s_current;
        private static long s_nextHandle;
        private static List<string> s_selectedDatasources = new List<string>();

        static PWWrapper()
        {
            Exports.Register();
            SQLiteFunction.RegisterFunction(typeof(ToDate));
        }

        /// <summary>The folder that holds one SQLite file per datasource.</summary>
        public static string DatasourceFolder
        {
            get
            {
                string folder = System.Environment.GetEnvironmentVariable("DALVERIO_DATASOURCES");
                return string.IsNullOrEmpty(folder)
                    ? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "dalverio", "datasources")
                    : folder;
            }
        }

        private static string DatasourceFile(string name)
        {
            return Path.Combine(DatasourceFolder, name + ".db");
        }

        private static bool SetError(int id, string detail = null)
        {
            s_lastErrorId = id;
            s_lastErrorDetail = detail;
            return false;
        }

        private static bool Ok()
        {
            return SetError(0) || true;
        }

        public static int aaApi_GetLastErrorId()
        {
            return s_lastErrorId;
        }

        public static string aaApi_GetMessageByErrorId(int errorId)
        {
            string message;
            if (!s_messages.TryGetValue(errorId, out message))
                message = string.Format("Unknown error {0}.", errorId);
            if (errorId == s_lastErrorId && !string.IsNullOrEmpty(s_lastErrorDetail))
                message += " " + s_lastErrorDetail;
            return message;
        }

        public static bool aaApi_Initialize(uint flags)
        {
            // The flags are ignored here and only the datasource folder is made, while the native
            // client initializes the modules that the flags name.
            Directory.CreateDirectory(DatasourceFolder);
            return Ok();
        }

        public static void aaApi_GetAPIVersion(ref int major, ref int minor, ref int dot, ref int tag)
        {
            // This gives the version of this assembly, not that of a native client API.
            Version version = typeof(PWWrapper).Assembly.GetName().Version;
            major = version.Major;
            minor = version.Minor;
            dot = version.Build;
            tag = version.Revision;
        }

        /// <summary>Selects the datasources of the folder, by name; returns their count.</summary>
        public static int aaApi_SelectDatasources()
        {
            s_selectedDatasources = Directory.Exists(DatasourceFolder)
                ? Directory.GetFiles(DatasourceFolder, "*.db").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList()
                : new List<string>();
            return s_selectedDatasources.Count;
        }

        /// <summary>Selects the datasources whose configuration entry names the given server.</summary>
        public static int SelectDatasourcesByServer(string server)
        {
            aaApi_SelectDatasources();
            s_selectedDatasources = s_selectedDatasources.Where((name, i) => string.Equals(DatasourceSetting(i, GCFG_HOST), server, StringComparison.OrdinalIgnoreCase)).ToList();
            if (s_selectedDatasources.Count == 0)
                SetError(ERR_NO_SERVER, server);
            return s_selectedDatasources.Count;
        }

        public static string aaApi_GetDatasourceName(int index)
        {
            return index >= 0 && index < s_selectedDatasources.Count ? s_selectedDatasources[index] : null;
        }

        public static string aaApi_GetDatasourceFullName(int index)
        {
            string name = aaApi_GetDatasourceName(index);
            return name == null ? null : DatasourceSetting(index, GCFG_HOST) + ":" + name;
        }

        /// <summary>The dialog of the native client is not rebuilt: it answers "cancelled".</summary>
        public static int aaApi_AdminLoginDlg(DataSourceType type, System.Text.StringBuilder datasource, int length, string user, string password)
        {
            SetError(ERR_NO_DIALOG);
            return 0;
        }

        // dms_gcfg parameters: 128 is the datasource GUID that the module reads; the others hold
        // the configuration entry of the datasource.
        public const int GCFG_GUID = 128, GCFG_HOST = 1001, GCFG_DBTYPE = 1002, GCFG_SSO = 1003;
        public const int DB_ORACLE = 1, DB_SQLSERVER = 2;

        private static SQLiteConnection Open(string file)
        {
            SQLiteConnection connection = new SQLiteConnection(string.Format("Data Source={0};Version=3;", file));
            connection.Open();
            return connection;
        }

        /// <summary>Creates a datasource from schema.sql with one account, its administrator.</summary>
        public static bool CreateDatasource(string name, string admin, string password, string host, int dbType, bool sso)
        {
            Directory.CreateDirectory(DatasourceFolder);
            string file = DatasourceFile(name);
            if (File.Exists(file))
                return SetError(ERR_DATASOURCE_EXISTS, name);
            using (SQLiteConnection connection = Open(file))
            {
                Execute(connection, File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(PWWrapper).Assembly.Location), "schema.sql")));
                Execute(connection, "insert into dms_user (o_username, o_passwd, o_type, o_admin) values (@p0, @p1, 'P', 1)", admin, HashPassword(password));
                Execute(connection, "insert into dms_gcfg (o_paramno, o_textval) values (@p0, @p1), (@p2, @p3), (@p4, @p5), (@p6, @p7)",
                    GCFG_GUID, Guid.NewGuid().ToString("B").ToUpperInvariant(), GCFG_HOST, host, GCFG_DBTYPE, dbType, GCFG_SSO, sso ? 1 : 0);
            }
            return Ok();
        }

        /// <summary>A configuration value of a selected datasource, read from its dms_gcfg.</summary>
        public static string DatasourceSetting(int index, int paramno)
        {
            string name = aaApi_GetDatasourceName(index);
            if (name == null)
                return null;
            using (SQLiteConnection connection = Open(DatasourceFile(name)))
            {
                DataTable table = Select(connection, "select o_textval from dms_gcfg where o_paramno = @p0", paramno);
                return table.Rows.Count == 0 ? null : table.Rows[0][0].ToString();
            }
        }

        private static string HashPassword(string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
        }

        /// <summary>
        /// Logs in to a datasource. With no user and password (single sign-on) the account named
        /// after the operating-system user is taken. A datasource that does not exist yet is
        /// created, with the given account as its administrator.
        /// </summary>
        public static bool aaApi_AdminLogin(DataSourceType type, string datasource, string user, string password)
        {
            if (string.IsNullOrEmpty(datasource))
                return SetError(ERR_NO_DATASOURCE);
            string file = DatasourceFile(datasource);
            bool create = !File.Exists(file);
            if (create && (user == null || password == null))
                return SetError(ERR_NO_DATASOURCE, datasource);

            if (create)
                CreateDatasource(datasource, user, password, "localhost", DB_ORACLE, false);
            SQLiteConnection connection = Open(file);

            DataTable account = Select(connection, "select o_userno, o_username, o_passwd from dms_user where lower(o_username) = lower(@p0) and o_disable = 0",
                user ?? System.Environment.UserName);
            if (account.Rows.Count == 0 || (password != null && account.Rows[0]["o_passwd"].ToString() != HashPassword(password)))
            {
                connection.Dispose();
                return SetError(ERR_LOGIN_FAILED, user);
            }

            Session session = new Session
            {
                Handle = new IntPtr(++s_nextHandle),
                Datasource = datasource,
                UserId = Convert.ToInt32(account.Rows[0]["o_userno"]),
                UserName = account.Rows[0]["o_username"].ToString(),
                Connection = connection
            };
            s_sessions[session.Handle] = session;
            s_current = session;
            AddAuditRecord(AuditObjectType.User, session.UserId, null, (int)AuditTrailActionType.PW_LOGIN, null);
            return Ok();
        }

        public static bool aaApi_LogoutByHandle(IntPtr handle)
        {
            Session session;
            if (!s_sessions.TryGetValue(handle, out session))
                return SetError(ERR_INVALID_SESSION);
            s_sessions.Remove(handle);
            session.Connection.Dispose();
            if (s_current == session)
                s_current = null;
            return Ok();
        }

        public static IntPtr aaApi_GetActiveDatasource()
        {
            return s_current == null ? IntPtr.Zero : s_current.Handle;
        }

        public static bool aaApi_GetActiveDatasourceName(System.Text.StringBuilder name, int length)
        {
            if (s_current == null)
                return SetError(ERR_NOT_LOGGED_IN);
            name.Clear().Append(s_current.Datasource.Length < length ? s_current.Datasource : s_current.Datasource.Substring(0, length - 1));
            return Ok();
        }

        public static bool aaApi_GetCurrentSession(ref IntPtr session)
        {
            if (s_current == null)
                return SetError(ERR_NOT_LOGGED_IN);
            session = s_current.Handle;
            return Ok();
        }

        public static bool aaApi_SetCurrentSession(IntPtr session)
        {
            Session found;
            if (!s_sessions.TryGetValue(session, out found))
                return SetError(ERR_INVALID_SESSION);
            s_current = found;
            return Ok();
        }

        /// <summary>The working folder of the logged-in user: DALVERIO_WORKDIR, or one under the temp folder.</summary>
        public static string aaApi_GetWorkingDirectory()
        {
            if (s_current == null)
            {
                SetError(ERR_NOT_LOGGED_IN);
                return null;
            }
            string folder = System.Environment.GetEnvironmentVariable("DALVERIO_WORKDIR");
            return string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "dalverio", s_current.Datasource, s_current.UserName) : folder;
        }

        /// <summary>True when a datasource is open and the user's working folder exists or could be made.</summary>
        public static bool CheckConnectionAndWorkingFolder()
        {
            string folder = aaApi_GetWorkingDirectory();
            if (folder == null)
                return false;
            try
            {
                Directory.CreateDirectory(folder);
                return Ok();
            }
            catch (Exception e)
            {
                return SetError(ERR_NOT_LOGGED_IN, e.Message);
            }
        }

        private static SQLiteCommand Command(SQLiteConnection connection, string sql, object[] args)
        {
            SQLiteCommand command = new SQLiteCommand(sql, connection);
            for (int i = 0; i < args.Length; i++)
                command.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            return command;
        }

        private static int Execute(SQLiteConnection connection, string sql, params object[] args)
        {
            using (SQLiteCommand command = Command(connection, sql, args))
                return command.ExecuteNonQuery();
        }

        private static DataTable Select(SQLiteConnection connection, string sql, params object[] args)
        {
            DataTable table = new DataTable();
            using (SQLiteCommand command = Command(connection, sql, args))
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                adapter.Fill(table);
            return table;
        }

        /// <summary>
        /// SQLite keeps times as text, and an aggregate such as max() of a time column has no declared type;
        /// the server gives such a column as a date-time, so a text column that holds only date-times becomes one.
        /// </summary>
        private static DataTable TypeDateColumns(DataTable table)
        {
            DateTime time;
            foreach (DataColumn column in table.Columns.Cast<DataColumn>().ToList())
            {
                List<object> values = table.Rows.Cast<DataRow>().Select(row => row[column]).ToList();
                if (column.DataType != typeof(string) || !values.Any(v => v is string) || !values.All(v => v == DBNull.Value ||
                    DateTime.TryParseExact((string)v, new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out time)))
                    continue;
                DataColumn typed = table.Columns.Add(column.ColumnName + "\u0001", typeof(DateTime));
                foreach (DataRow row in table.Rows)
                    row[typed] = row[column] == DBNull.Value ? (object)DBNull.Value : DateTime.Parse((string)row[column], CultureInfo.InvariantCulture);
                int ordinal = column.Ordinal;
                table.Columns.Remove(column);
                typed.ColumnName = column.ColumnName;
                typed.SetOrdinal(ordinal);
            }
            return table;
        }

        /// <summary>Runs a select on the active datasource; on failure the table is empty and the last error says why.</summary>
        public static DataTable CreateDataTableFromSQLSelect(string sql, string tableName)
        {
            DataTable table = new DataTable(tableName);
            if (s_current == null)
            {
                SetError(ERR_NOT_LOGGED_IN);
                return table;
            }
            try
            {
                string statement = Dialect(sql);
                if (statement != null)
                    table = TypeDateColumns(Select(s_current.Connection, statement));
                table.TableName = tableName;
                Ok();
            }
            catch (SQLiteException e)
            {
                SetError(ERR_SQL, e.Message);
            }
            return table;
        }
    }
}
