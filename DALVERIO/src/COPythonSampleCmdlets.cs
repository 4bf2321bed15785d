/*
 * Three PowerShell cmdlets change attribute columns of a ProjectWise environment, and a separate
 * class only holds check results. Each cmdlet takes the same path: it resolves the environment
 * name to an id and selects that environment through PWWrapper. It then reads the environment's
 * table id, selects that table and reads its database table name. It finds the column ids, builds
 * SQL text and runs it with aaApi_ExecuteSqlStatement. Property reads by index depend on the
 * select call made just before them, so the order of select and then get matters throughout.
 */
using System;
using System.Management.Automation;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace DALVERIO
{
    /// <summary>
    /// Plain holder of one set of datasource check results; every member is an auto-property with
    /// no validation, so unset numbers stay 0, flags false, strings null and StartTime at
    /// DateTime.MinValue.
    /// </summary>
    public class PWDatasourceStatistics2
    {
        #region Public Properties
        public string MonitorSet { get; set; }
        public string DatasourceName { get; set; }
        public string SourceMachine { get; set; }
        public bool CanPing { get; set; }
        public double LoginTimeSeconds { get; set; }
        public int StorageAreas { get; set; }
        public double FileCreationSeconds { get; set; }
        public int FileSizeBytes { get; set; }
        public string LastError { get; set; }
        public bool LoggedInOK { get; set; }
        public bool FilesCreatedOK { get; set; }
        public int FolderCount { get; set; }
        public int DocumentCount { get; set; }
        public int AuditTrailCount { get; set; }
        public string PWVersion { get; set; }
        public string Address { get; set; }
        public int ConnectedUserCount { get; set; }
        public string ConnectedUsers { get; set; }
        public bool IsEB { get; set; }
        public bool Latest { get; set; }
        public DateTime StartTime { get; set; }
        public double MinimumStorageAreaPercentFree { get; set; }
        public double MaximumCopyOutSeconds { get; set; }
        public double MinimumCopyOutSeconds { get; set; }
        #endregion
    }

    /// <summary>
    /// Copies each row's value of one attribute column into another in the environment's database
    /// table; it reports only through BPSUtilities.WriteLog and writes no pipeline object, so
    /// callers cannot test success from output.
    /// </summary>
    [Cmdlet(VerbsData.Update, "PWEnvironmentCopyData")]
    public class UpdatePWEnvironmentCopyData : PSCmdlet
    {
        [Parameter(Position = 0, Mandatory = true)]
        public string Environment { get; set; }

        [Parameter(Position = 1, Mandatory = true)]
        public string Column { get; set; }

        [Parameter(Position = 2, Mandatory = true)]
        public string TargetColumn { get; set; }

        protected override void ProcessRecord()
        {
            // An id below 1 means the name did not resolve, and the method stops before any native
            // select is attempted.
            int environmentId = PWWrapper.GetEnvironmentId(Environment);
            if (environmentId < 1)
            {
                BPSUtilities.WriteLog("Environment '{0}' not found.", Environment);
                return;
            }
            var cols = PWWrapper.GetAttributeColumnNamesFromEnvironment(environmentId);
            // Both names are lowered before lookup, so -Column Title and -Column TITLE find the
            // same entry; the loops below run only when both names are present.
            if (!cols.ContainsKey(Column.ToLower()))
            {
                BPSUtilities.WriteLog("Column '{1}' not found in environment '{0}'.", Environment, Column);
                return;
            }
            if (!cols.ContainsKey(TargetColumn.ToLower()))
            {
                BPSUtilities.WriteLog("Column '{1}' not found in environment '{0}'.", Environment, TargetColumn);
                return;
            }
            // -1 remains if no catalogue entry matches the lowered name. The select below then
            // gets -1. The map is keyed by the lowered name and holds the column id.
            int columnNumber = -1;
            // Walks the whole map rather than indexing it; Convert.ToInt32 turns the stored value
            // into the column id that aaApi_SelectColumn is given.
            foreach (DictionaryEntry dict in cols)
            {
                if (dict.Key.Equals(Column.ToLower()))
                {
                    columnNumber = Convert.ToInt32(dict.Value);
                }
            }
            int targetColumnNumber = -1;
            foreach (DictionaryEntry dict in cols)
            {
                if (dict.Key.Equals(TargetColumn.ToLower()))
                {
                    targetColumnNumber = Convert.ToInt32(dict.Value);
                }
            }
            // Each native call counts as successful only when it returns 1; with the nested ifs,
            // any other result at any level ends the method with no log line.
            if (1 == PWWrapper.aaApi_SelectEnv(environmentId))
            {
                // Index 0 reads the property of the environment just selected, so this call must
                // follow aaApi_SelectEnv.
                int tableId = PWWrapper.aaApi_GetEnvNumericProperty(PWWrapper.EnvironmentProperty.INT_EnvTableId, 0);
                if (tableId > 0)
                {
                    if (1 == PWWrapper.aaApi_SelectTable(tableId))
                    {
                        // The SQL needs the database table name, not the environment name.
                        string tableName = PWWrapper.aaApi_GetTableStringProperty(PWWrapper.TableProperty.STR_DatabaseTableName, 0);
                        // Selecting each column by id checks that it exists in that table before
                        // the update runs; nothing is read from these selects.
                        if (1 == PWWrapper.aaApi_SelectColumn(tableId, columnNumber))
                        {
                            if (1 == PWWrapper.aaApi_SelectColumn(tableId, targetColumnNumber))
                            {
                                // There is no WHERE clause, so every row gets its target set to
                                // the source value; with Column Title, TargetColumn Desc and table
                                // env_1 the text is UPDATE env_1 SET Desc=Title, using the names
                                // as typed.
                                string sql = string.Format("UPDATE {0} SET {1}={2}",tableName, TargetColumn, Column);
                                // A false return is logged with the full SQL text and stops the
                                // method; on success a confirmation is logged instead.
                                if (!PWWrapper.aaApi_ExecuteSqlStatement(sql))
                                {
                                    BPSUtilities.WriteLog("'{0}' failed.", sql);
                                    return;
                                }
                                BPSUtilities.WriteLog("Column values in '{0}' updated to column values in '{1}' OK.", TargetColumn, Column);
                            }
                        }
                    }
                }
            }

        }
    }
    /// <summary>
    /// Renames an attribute column both in the physical database table and in the column catalogue;
    /// it writes false to the pipeline on each reported failure and only a verbose message on
    /// success.
    /// </summary>
    [Cmdlet(VerbsData.Update, "PWEnvironmentColumnName")]
    public class UpdatePWEnvironmentColumnName : PSCmdlet
    {
        [Parameter(Position = 0, Mandatory = true)]
        public string EnvironmentName { get; set; }

        [Parameter(Position = 1, Mandatory = true)]
        public string ColumnName { get; set; }

        [Parameter(Position = 2, Mandatory = true)]
        public string NewName { get; set; }

        protected override void ProcessRecord()
        {
            // A 256-character buffer receives the active datasource name; a false return means no
            // session, which is reported and ends the cmdlet before any environment lookup.
            var connectedDSName = new StringBuilder(256);
            if (PWWrapper.aaApi_GetActiveDatasourceName(connectedDSName, 256))
            {
                WriteVerbose(string.Format("Logged into {0} datasource.", connectedDSName.ToString()));
            }
            else
            {
                var ex = new Exception("Not logged into a ProjectWise datasource.");
                WriteError(new ErrorRecord(ex, "Not logged into a ProjectWise datasource.", ErrorCategory.NotSpecified, "PWLogin"));
                WriteObject(false);
                return;
            }

            int environmentId = PWWrapper.GetEnvironmentId(EnvironmentName);
            if (environmentId < 1)
            {
                var ex = new Exception(string.Format("Environment '{0}' not found.", EnvironmentName));
                WriteError(new ErrorRecord(ex, string.Format("Environment '{0}' not found.", EnvironmentName), ErrorCategory.NotSpecified, EnvironmentName));
                WriteObject(false);
                return;
            }

            // Selecting the environment first lets the table id be read at index 0; this return
            // value is not checked, and the same select is repeated and checked further down.
            var res = PWWrapper.aaApi_SelectEnv(environmentId);
            var tableID = PWWrapper.aaApi_GetEnvNumericProperty(PWWrapper.EnvironmentProperty.INT_EnvTableId, 0);

            int columnId = -1;

            try
            {
                // The count of columns loaded for the table bounds the index loop; names compare
                // case-insensitively and the first match wins. If none matches, columnId stays -1
                // and is not rejected here, so the later aaApi_SelectColumn decides whether
                // anything happens.
                int n = PWWrapper.aaApi_SelectColumnsByTable(tableID);
                for (int i = 0; i < n; i++)
                {
                    string col = PWWrapper.aaApi_GetColumnStringProperty(PWWrapper.ColumnProperty.STR_ColumnName, i);
                    if (col.ToLower().Equals(ColumnName.ToLower()))
                    {
                        columnId = PWWrapper.aaApi_GetColumnNumericProperty(PWWrapper.ColumnProperty.INT_ColumnId, i);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the native column calls becomes an error record and a false
                // result.
                WriteError(new ErrorRecord(ex, "Error obtaining column id.", ErrorCategory.NotSpecified, ColumnName));
                WriteObject(false);
                return;
            }

            if (1 == PWWrapper.aaApi_SelectEnv(environmentId))
            {
                int tableId = PWWrapper.aaApi_GetEnvNumericProperty(PWWrapper.EnvironmentProperty.INT_EnvTableId, 0);
                if (tableId > 0)
                {
                    bool isMssql = false;
                    // The native type is fetched up to three times; the flag is true for either
                    // Oracle type or for MSSql.
                    if (PWWrapper.aaApi_GetActiveDatasourceNativeType() == (int)PWWrapper.DatasourceType.DST_Oracle || PWWrapper.aaApi_GetActiveDatasourceNativeType() == (int)PWWrapper.DatasourceType.DST_Oracle_12 || PWWrapper.aaApi_GetActiveDatasourceNativeType() == (int)PWWrapper.DatasourceType.DST_MSSql)
                    {
                        isMssql = true;
                    }

                    if (1 == PWWrapper.aaApi_SelectTable(tableId))
                    {
                        string tableName = PWWrapper.aaApi_GetTableStringProperty(PWWrapper.TableProperty.STR_DatabaseTableName, 0);
                        if (1 == PWWrapper.aaApi_SelectColumn(tableId, columnId))
                        {
                            // NewName must start with a letter or underscore and hold only
                            // letters, digits and underscores, so Part_No2 passes, while 2Part or
                            // Part-No is rejected before any SQL is built.
                            if (NewName == null || !Regex.IsMatch(NewName, "^[A-Za-z_][A-Za-z0-9_]*$"))
                            {
                                var ex = new Exception(string.Format("'{0}' is not a valid column name.", NewName));
                                WriteError(new ErrorRecord(ex, string.Format("'{0}' is not a valid column name.", NewName), ErrorCategory.NotSpecified, NewName));
                                WriteObject(false);
                                return;
                            }
                            // With the flag true the ALTER TABLE ... RENAME COLUMN text is kept;
                            // with it false the sp_rename form replaces it, e.g. EXEC sp_rename
                            // 'env_1.Title', 'DocTitle', 'COLUMN'.
                            string sql = string.Format("ALTER TABLE {0} RENAME COLUMN {1} TO {2}", tableName, ColumnName, NewName);
                            if (!isMssql)
                            {
                                sql = string.Format("EXEC sp_rename '{0}.{1}', '{2}', 'COLUMN'", tableName, ColumnName, NewName);
                            }
                            // The physical rename runs before the catalogue update, so if the next
                            // update fails the table column already carries the new name.
                            if (!PWWrapper.aaApi_ExecuteSqlStatement(sql))
                            {
                                var ex = new Exception(string.Format("'{0}' failed.", sql));
                                WriteError(new ErrorRecord(ex, string.Format("'{0}' failed.", sql), ErrorCategory.NotSpecified, sql));
                                WriteObject(false);
                                return;
                            }
                            // The result of creating the view is not checked; only the following
                            // update through v_dms_cols decides success, and its row is matched by
                            // both column id and table id.
                            PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_cols as select * from dms_cols");
                            sql = string.Format("Update v_dms_cols set o_colname='{0}' where o_colno={1} and o_tabno={2}", NewName, columnId, tableId);
                            if (!PWWrapper.aaApi_ExecuteSqlStatement(sql))
                            {
                                var ex = new Exception(string.Format("'{0}' failed.", sql));
                                WriteError(new ErrorRecord(ex, string.Format("'{0}' failed.", sql), ErrorCategory.NotSpecified, sql));
                                WriteObject(false);
                                return;
                            }
                            // Success goes to the verbose stream only; no object is written.
                            WriteVerbose(string.Format("Updated column name '{0}' to '{1}' OK. Start a new session of ProjectWise Administrator to see the changes.", ColumnName, NewName));
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Changes the declared width of a character attribute column in the physical table and in two
    /// catalogue tables; it writes false on failure and a message string on success.
    /// </summary>
    [Cmdlet(VerbsData.Update, "PWEnvironmentColumnWidth")]
    public class UpdatePWEnvironmentColumnWidth : PSCmdlet
    {
        [Parameter(Position = 0, Mandatory = true)]
        public string EnvironmentName { get; set; }

        [Parameter(Position = 1, Mandatory = true)]
        public string ColumnName { get; set; }

        [Parameter(Position = 2, Mandatory = true)]
        public int NewWidth { get; set; }

        protected override void ProcessRecord()
        {
            var connectedDSName = new StringBuilder(256);
            // Same session check as the rename cmdlet: no active datasource name means an error
            // record and false.
            if (PWWrapper.aaApi_GetActiveDatasourceName(connectedDSName, 256))
            {
                WriteVerbose(string.Format("Logged into {0} datasource.", connectedDSName.ToString()));
            }
            else
            {
                var ex = new Exception("Not logged into a ProjectWise datasource.");
                WriteError(new ErrorRecord(ex, "Not logged into a ProjectWise datasource.", ErrorCategory.NotSpecified, "PWLogin"));
                WriteObject(false);
                return;
            }

            int environmentId = PWWrapper.GetEnvironmentId(EnvironmentName);
            if (environmentId < 1)
            {
                var ex = new Exception(string.Format("Environment '{0}' not found.", EnvironmentName));
                WriteError(new ErrorRecord(ex, string.Format("Environment '{0}' not found.", EnvironmentName), ErrorCategory.NotSpecified, EnvironmentName));
                WriteObject(false);
                return;
            }

            // The column lookup works as in the rename cmdlet: case-insensitive, first match wins,
            // and -1 when the column is absent.
            var res = PWWrapper.aaApi_SelectEnv(environmentId);
            var tableID = PWWrapper.aaApi_GetEnvNumericProperty(PWWrapper.EnvironmentProperty.INT_EnvTableId, 0);

            int columnId = -1;

            try
            {
                int n = PWWrapper.aaApi_SelectColumnsByTable(tableID);
                for (int i = 0; i < n; i++)
                {
                    string col = PWWrapper.aaApi_GetColumnStringProperty(PWWrapper.ColumnProperty.STR_ColumnName, i);
                    if (col.ToLower().Equals(ColumnName.ToLower()))
                    {
                        columnId = PWWrapper.aaApi_GetColumnNumericProperty(PWWrapper.ColumnProperty.INT_ColumnId, i);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteError(new ErrorRecord(ex, "Error obtaining column id.", ErrorCategory.NotSpecified, ColumnName));
                WriteObject(false);
                return;
            }

            // Unlike the rename path, a missing column is rejected here, before any table or
            // column select.
            if (columnId == -1)
            {
                var ex = new Exception("Error updating environment column width");
                WriteError(new ErrorRecord(ex, "Failed to update column width. Column was not found for specified environment.", ErrorCategory.NotSpecified, ColumnName));
                WriteObject(false);
                return;
            }

            if (1 == PWWrapper.aaApi_SelectEnv(environmentId))
            {
                int tableId = PWWrapper.aaApi_GetEnvNumericProperty(PWWrapper.EnvironmentProperty.INT_EnvTableId, 0);
                if (tableId > 0)
                {
                    bool isMssql = false;
                    // A true flag, set for either Oracle type or MSSql, picks the MODIFY form
                    // below.
                    if (PWWrapper.aaApi_GetActiveDatasourceNativeType() == (int)PWWrapper.DatasourceType.DST_Oracle || PWWrapper.aaApi_GetActiveDatasourceNativeType() == (int)PWWrapper.DatasourceType.DST_Oracle_12 || PWWrapper.aaApi_GetActiveDatasourceNativeType() == (int)PWWrapper.DatasourceType.DST_MSSql)
                    {
                        isMssql = true;
                    }

                    if (1 == PWWrapper.aaApi_SelectTable(tableId))
                    {
                        string tableName = PWWrapper.aaApi_GetTableStringProperty(PWWrapper.TableProperty.STR_DatabaseTableName, 0);
                        if (1 == PWWrapper.aaApi_SelectColumn(tableId, columnId))
                        {
                            // Index 0 reads the type of the single column just selected; only the
                            // four character types map to a keyword, and any other type stops with
                            // an error and false.
                            int SqlDbType = PWWrapper.aaApi_GetColumnNumericProperty(PWWrapper.ColumnProperty.INT_SqlDbType, 0);
                            string paramType = string.Empty;
                            if (SqlDbType == (int)PWWrapper.SQLDBType.SQL_CHAR)
                                paramType = "CHAR";
                            else if (SqlDbType == (int)PWWrapper.SQLDBType.SQL_VARCHAR)
                                paramType = "VARCHAR";
                            else if (SqlDbType == (int)PWWrapper.SQLDBType.SQL_NVARCHAR)
                                paramType = "NVARCHAR";
                            else if (SqlDbType == (int)PWWrapper.SQLDBType.SQL_NCHAR)
                                paramType = "NCHAR";
                            else
                            {
                                var ex = new Exception("Only works for character column types.");
                                WriteError(new ErrorRecord(ex, "Only works for character column types.", ErrorCategory.NotSpecified, ColumnName));
                                WriteObject(false);
                                return;
                            }
                            // With the flag true the MODIFY form is kept, e.g. ALTER TABLE env_1
                            // MODIFY (Title VARCHAR(80)); with it false the ALTER COLUMN form is
                            // used, e.g. ALTER TABLE env_1 ALTER COLUMN Title VARCHAR(80).
                            // NewWidth is not range-checked.
                            string sql = string.Format("ALTER TABLE {0} MODIFY ({1} {2}({3}))", new object[] { tableName, ColumnName, paramType, NewWidth });
                            if (!isMssql)
                            {
                                sql = string.Format("ALTER TABLE {0} ALTER COLUMN {1} {2}({3})", new object[] { tableName, ColumnName, paramType, NewWidth });
                            }
                            if (!PWWrapper.aaApi_ExecuteSqlStatement(sql))
                            {
                                var ex = new Exception(string.Format("'{0}' failed.", sql));
                                WriteError(new ErrorRecord(ex, string.Format("'{0}' failed.", sql), ErrorCategory.NotSpecified, sql));
                                WriteObject(false);
                                return;
                            }
                            PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_cols as select * from dms_cols");
                            // Catalogue precision gets NewWidth and length gets (NewWidth + 1) *
                            // 2, so a width of 50 stores o_precision=50 and o_collen=102.
                            sql = string.Format("Update v_dms_cols set o_precision={0}, o_collen={1} where o_colno={2} and o_tabno={3}", NewWidth, (NewWidth + 1) * 2, columnId, tableId);
                            if (!PWWrapper.aaApi_ExecuteSqlStatement(sql))
                            {
                                var ex = new Exception(string.Format("'{0}' failed.", sql));
                                WriteError(new ErrorRecord(ex, string.Format("'{0}' failed.", sql), ErrorCategory.NotSpecified, sql));
                                WriteObject(false);
                                return;
                            }
                            // The third step sets the field length in v_dms_eatd for the same
                            // column and table; each step runs only after the one before it
                            // succeeded, and earlier steps are not undone if a later one fails.
                            PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_eatd as select * from dms_eatd");
                            sql = string.Format("update v_dms_eatd set o_fldlength={0} where o_colno={1} and o_tabno={2}", NewWidth, columnId, tableId);
                            if (!PWWrapper.aaApi_ExecuteSqlStatement(sql))
                            {
                                var ex = new Exception(string.Format("'{0}' failed.", sql));
                                WriteError(new ErrorRecord(ex, string.Format("'{0}' failed.", sql), ErrorCategory.NotSpecified, sql));
                                WriteObject(false);
                                return;
                            }
                            // Success writes a message string as the output object, so callers get
                            // either this string or false.
                            WriteObject(string.Format("Updated column '{0}' to width {1} OK. Start a new session of ProjectWise Administrator to see the changes.", ColumnName, NewWidth));
                        }
                    }
                }
            }
        }
    }
}
