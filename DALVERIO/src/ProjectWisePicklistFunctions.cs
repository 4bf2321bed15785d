/*
 * Stores named picklists as rows of (PicklistName, PicklistValue) in a CustomPicklists table in
 * the datasource database, and exposes them through cmdlets. CommonPicklistMethods builds the SQL
 * text. Selects go through CreateDataTableFromSQLSelect into a DataTable, while inserts and
 * deletes go through aaApi_ExecuteSqlStatement and return its boolean. The Get, Add and Remove
 * cmdlets call those helpers directly. Export writes query results to an XLSX workbook, and Import
 * reads a workbook, deletes each picklist it names and then inserts its rows again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

using PWWrapper;
using ClosedXML.Excel;

namespace DALVERIO
{
    #region COMMON METHODS CLASS
    /// <summary>
    /// Static helpers shared by the picklist cmdlets. They keep no state between calls.
    /// </summary>
    public class CommonPicklistMethods
    {
        /// <summary>
        /// The composite primary key on (PicklistName, PicklistValue) lets a value appear at most
        /// once per picklist. The CREATE statement is sent through the select helper, and the
        /// result is judged from the returned DataTable's IsInitialized flag.
        /// </summary>
        public static bool CreateDatabaseTable(string sTableName)
        {
            string sqlStmt = string.Format("CREATE TABLE {0}" +
                                            "( PicklistName varchar (100) NOT NULL, " +
                                            "PicklistValue varchar(255) NOT NULL, " +
                                            "CONSTRAINT PK_Picklist "+
							                "PRIMARY KEY (PicklistName, PicklistValue))", sTableName);

            DataTable dt = PWWrapper.CreateDataTableFromSQLSelect(sqlStmt, sTableName);
            if ( dt.IsInitialized)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Every single quote is doubled, so the value it's becomes 'it''s' in the statement and
        /// stays inside the literal. It always inserts into CustomPicklists, whatever table name
        /// CreateDatabaseTable was given, and returns the execute call's boolean.
        /// </summary>
        public static bool AddPicklistItemValue(string sPicklistName, string sPicklistValue)
        {
            string sqlAdd = string.Format("INSERT INTO CustomPicklists(PicklistName, PicklistValue) VALUES ('{0}', '{1}')",
                                            sPicklistName.Replace("'", "''"), sPicklistValue.Replace("'", "''"));

            if (PWWrapper.aaApi_ExecuteSqlStatement(sqlAdd) == false)
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// Deletes only the row that matches both name and value, using the same quote doubling as
        /// inserts.
        /// </summary>
        public static bool DeletePicklistValue(string sPicklistName, string sPicklistValue)
        {
            string sqlDelete = string.Format("DELETE FROM {0} WHERE PicklistName='{1}' AND PicklistValue='{2}'",
                "custompicklists", sPicklistName.Replace("'", "''"), sPicklistValue.Replace("'", "''"));

            if (PWWrapper.aaApi_ExecuteSqlStatement(sqlDelete))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Deletes every row with this PicklistName. A picklist has no separate header row, so this
        /// removes the picklist as a whole.
        /// </summary>
        public static bool DeletePicklist(string sPicklistName)
        {
            string sqlDelete = string.Format("DELETE FROM {0} WHERE PicklistName='{1}'",
                                            "custompicklists", sPicklistName.Replace("'", "''"));

            if (PWWrapper.aaApi_ExecuteSqlStatement(sqlDelete))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// DISTINCT collapses the one-row-per-value layout into one entry per picklist name, sorted
        /// by name. Empty names are skipped while copying.
        /// </summary>
        public static List<string> GetPicklists(string sTableName)
        {
            List<string> picklists = new List<string>();

            string sqlSelect = string.Format("SELECT DISTINCT {0} FROM {1} order by {0}", "PicklistName", sTableName);

            DataTable dt = PWWrapper.CreateDataTableFromSQLSelect(sqlSelect, sTableName);

            foreach (DataRow dr in dt.Rows)
            {
                if (!string.IsNullOrEmpty(dr[0].ToString()))
                     picklists.Add(dr[0].ToString());
            }

            return picklists;
        }

        /// <summary>
        /// Returns one picklist's values sorted by value. A name with no rows gives an empty list.
        /// </summary>
        public static List<string> GetPicklistValues(string sTableName, string sPicklistName)
        {
            List<string> picklistValues = new List<string>();

            string sqlSelect = string.Format("SELECT PicklistValue FROM {0} WHERE PicklistName='{1}' order by PicklistValue", sTableName, sPicklistName.Replace("'", "''"));

            DataTable dt = PWWrapper.CreateDataTableFromSQLSelect(sqlSelect, sTableName);

            foreach (DataRow dr in dt.Rows)
            {
                if (!string.IsNullOrEmpty(dr[0].ToString()))
                    picklistValues.Add(dr[0].ToString());
            }

            return picklistValues;
        }
    }
    #endregion
    
    #region Get-PWPicklist COMMAND
    /// <summary>
    /// Writes each picklist name as its own pipeline object, because the enumerate flag is true, or
    /// a single false when there are none. A failed query writes only an error.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "PWPicklist")]
    public class GetPWPicklist : PSCmdlet
    {
        protected override void ProcessRecord()
        {
            List<string> picklists = new List<string>();

            try
            {
                picklists = CommonPicklistMethods.GetPicklists("CustomPicklists");
            }
            catch (Exception ex)
            {
                WriteError(new ErrorRecord(ex, "Error", ErrorCategory.NotSpecified, "CustomPicklists"));
                return;
            }

            if (picklists.Count > 0)
            {
                WriteObject(picklists, true);
            }
            else
            {
                WriteObject(false);
            }
        }
    }

    #endregion

    #region Export/Import COMMANDS
    /// <summary>
    /// Writes name/value rows from CustomPickLists to an XLSX workbook through XLSXDataSetTools.
    /// </summary>
    [Cmdlet(VerbsData.Export, "PWPicklist")]
    public class ExportPWPicklists : PSCmdlet
    {
        #region PowerShell Parameters

        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, Position = 0, HelpMessage = "Full path to output XLSX file.")]
        public string OutputFile { get; set; }

        [Parameter(Mandatory = false, Position = 1, HelpMessage = "Name of picklist to export.")]
        public string PicklistName { get; set; }

        #endregion
        protected override void ProcessRecord()
        {
            string sqlSelect = string.Empty;
            // Without PicklistName the whole table is exported, ordered by name and then value.
            if (!string.IsNullOrEmpty(this.PicklistName))
                sqlSelect = string.Format("select PicklistName, PicklistValue from CustomPickLists where PicklistName = '{0}' order by PicklistValue", PicklistName.Replace("'", "''"));
            else
                sqlSelect = "select PicklistName, PicklistValue from CustomPickLists order by PicklistName, PicklistValue";

            // use CreateDataTableFromSQLSelect to obtain your data
            DataTable dataTable = PWWrapper.CreateDataTableFromSQLSelect(sqlSelect, "CustomPickLists");
            // create a DataSet and add your table(s) to it
            DataSet dataSet = new DataSet();
            // The workbook helper takes a DataSet, so the single query result is wrapped in one.
            dataSet.Tables.Add(dataTable);

            // write the DataSet to an XLSX file

            if (XLSXDataSetTools.DataSetToXLSXFast(dataSet, OutputFile))
            {
                WriteVerbose(string.Format("Wrote '{0}' OK", OutputFile));
            }
            else
            {
                // Failure is reported only as an error record. Neither path writes a boolean to
                // the pipeline.
                WriteError(new ErrorRecord(new Exception("Error writing workbook"), "Error writing workbook", ErrorCategory.WriteError, null));
            }
        }

    }
    #endregion

    #region Import COMMAND
    /// <summary>
    /// Replaces picklists in the table with those found in a workbook. Each picklist present in the
    /// file is deleted and then re-inserted from the file's rows, and picklists absent from the
    /// file are left alone.
    /// </summary>
    [Cmdlet(VerbsData.Import, "PWPicklist")]
    public class ImportPWPicklists : PSCmdlet
    {
        #region PowerShell Parameters

        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, Position = 0, HelpMessage = "Full path to input XLSX file.")]
        public string InputFile { get; set; }

        [Parameter(Mandatory = false, Position = 1, HelpMessage = "Name of picklist to import.")]
        public string PicklistName { get; set; }


        #endregion

        protected override void ProcessRecord()
        {
            // load the workbook
            DataSet ds = XLSXDataSetTools.DataSetFromXSLX(InputFile);

            //  there should be one worksheet, named 'CustomPicklists'
            if (ds.Tables.Count > 0)
            {
                try
                {

                    // Table creation is attempted on every import, and its returned boolean is not
                    // checked.
                    CommonPicklistMethods.CreateDatabaseTable("CustomPickLists");

                    // Falls back to the first table when none carries the CustomPickLists name.
                    DataTable dt = ds.Tables[0];
                    if ( ds.Tables.Contains("CustomPickLists") )
                        dt = ds.Tables["CustomPickLists"];

                    // With PicklistName set, only that picklist is replaced: its rows are deleted,
                    // then the file's rows with that name are inserted. If the file has no such
                    // rows, the picklist ends up removed. The filter string doubles quotes the
                    // same way as the SQL.
                    if (!string.IsNullOrEmpty(PicklistName))
                    {
                        CommonPicklistMethods.DeletePicklist(PicklistName);
                        DataRow[] drs = dt.Select(string.Format("PickListName='{0}'", PicklistName.Replace("'", "''")));
                        foreach (DataRow dr in drs)
                        {
                            CommonPicklistMethods.AddPicklistItemValue(dr["PickListName"].ToString(), dr["PickListValue"].ToString());
                        }


                    }
                    else
                    {
                        // This case-insensitive list holds each distinct name once, so Colors and
                        // COLORS in the file cause a single delete. All deletes run before any
                        // insert, so no row added from the file is later wiped out by another
                        // row's delete.
                        SortedList<string, string> picklists = new SortedList<string, string>(StringComparer.CurrentCultureIgnoreCase);

                        foreach (DataRow dr in dt.Rows)
                        {
                            if (!picklists.ContainsKey(dr["PickListName"].ToString()))
                                picklists.Add(dr["PickListName"].ToString(), dr["PickListName"].ToString());
                        }

                        foreach (string pl in picklists.Keys)
                            CommonPicklistMethods.DeletePicklist(pl);

                        // The boolean from each insert is ignored, so a rejected row does not stop
                        // the remaining rows.
                        foreach (DataRow dr in dt.Rows)
                        {
                            CommonPicklistMethods.AddPicklistItemValue(dr["PickListName"].ToString(), dr["PickListValue"].ToString());
                        }
                    }
                    WriteVerbose(string.Format("Imported '{0}' OK", InputFile));

                }
                catch (Exception)
                {
                    WriteError(new ErrorRecord(new Exception("Error importing workbook"), "Error importing workbook", ErrorCategory.WriteError, null));
                }

            }
            else
            {
                // An empty dataset from the reader is reported as an unreadable workbook.
                WriteError(new ErrorRecord(new Exception("Error reading workbook"), "Error reading workbook", ErrorCategory.WriteError, null));
            }


        }

    }
    #endregion


    #region Get-PWPicklistItems COMMAND
    /// <summary>
    /// Writes each value of PicklistName as its own pipeline object, or false when the picklist has
    /// no values.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "PWPicklistItems")]
    public class GetPWPicklistItems : PSCmdlet
    {
        #region PowerShell Parameters

        [ValidateNotNullOrEmpty]
        [Parameter(Mandatory = true, Position = 0, HelpMessage = "Picklist to return value(s) for.")]
        public string PicklistName { get; set; }

        #endregion

        protected override void ProcessRecord()
        {
            List<string> picklistValues = new List<string>();

            try
            {
                picklistValues = CommonPicklistMethods.GetPicklistValues("CustomPicklists", PicklistName);
            }
            catch (Exception ex)
            {
                WriteError(new ErrorRecord(ex, "Error", ErrorCategory.NotSpecified, "CustomPicklists"));
                return;
            }

            if (picklistValues.Count > 0)
            {
                WriteObject(picklistValues, true);
            }
            else
            {
                WriteObject(false);
            }
        }
    }

    #endregion

    #region Add-PWPicklist COMMAND
    /// <summary>
    /// Adds each supplied value to PicklistName. A picklist is only its rows, so this both creates
    /// a new picklist and extends an existing one.
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "PWPicklist")]
    public class AddPWPicklist : PSCmdlet
    {
        #region PowerShell Parameters

        [Parameter(Mandatory = true, Position = 0, HelpMessage = "Name of new picklist to add to custom picklists.")]
        public string PicklistName { get; set; }

        private string[] picklistValues;

        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Picklist value(s) to be added to new picklist.")]
        public string[] PicklistValues { get { return picklistValues; } set { picklistValues = value; } }

        #endregion

        protected override void ProcessRecord()
        {
            try
            {
                // Attempted on every call, and its returned boolean is not checked.
                CommonPicklistMethods.CreateDatabaseTable("CustomPicklists");

                for (int i=0; i < picklistValues.Count(); i++)
                {
                    // One insert per value. When an insert returns false, for example on a pair
                    // the table's key rejects, an error is written and the loop moves on to the
                    // next value.
                    if (CommonPicklistMethods.AddPicklistItemValue(PicklistName, picklistValues[i]))
                    {
                        WriteVerbose(String.Format("Successfully added '{0}' to '{1}' picklist.", picklistValues[i], PicklistName));
                    }
                    else
                    {
                        Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        WriteError(new ErrorRecord(ex, String.Format("Failed to create/update '{0}' picklist.", PicklistName), ErrorCategory.NotSpecified, PicklistName));
                    }
                }
            }
            catch (Exception ex)
            {
                WriteError(new ErrorRecord(ex, "Error", ErrorCategory.NotSpecified, "CustomPicklists"));
                return;
            }

            // true marks that the loop ran to the end. Individual insert failures appear only in
            // the error records above.
            WriteObject(true);

        }
    }

    #endregion

    #region Remove-PWPicklistItem COMMAND
    /// <summary>
    /// Deletes each given value from PicklistName with one DELETE per value. A missing PicklistName
    /// makes the quote doubling in DeletePicklistValue throw on null, and the catch reports it
    /// without writing true.
    /// </summary>
    [Cmdlet(VerbsCommon.Remove, "PWPicklistItem")]
    public class RemovePWPicklistItem : PSCmdlet
    {
        #region PowerShell Parameters

        [Parameter(Mandatory = false, Position = 0, HelpMessage = "Picklist to remove value(s) from.")]
        public string PicklistName { get; set; }

        private string[] picklistValues;

        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Picklist value(s) to be removed from picklist.")]
        public string[] PicklistValues { get { return picklistValues; } set { picklistValues = value; } }

        #endregion

        protected override void ProcessRecord()
        {
            try
            {
                for (int i = 0; i < picklistValues.Count(); i++)
                {
                    if (CommonPicklistMethods.DeletePicklistValue(PicklistName, picklistValues[i]))
                    {
                        WriteVerbose(String.Format("Successfully removed '{0}' from '{1}' picklist.", picklistValues[i], PicklistName));
                    }
                    else
                    {
                        Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        WriteError(new ErrorRecord(ex, String.Format("Failed to remove '{0}' from '{1}' picklist.", picklistValues[i], PicklistName), ErrorCategory.NotSpecified, PicklistName));
                    }
                }
            }
            catch (Exception ex)
            {
                WriteError(new ErrorRecord(ex, "Error", ErrorCategory.NotSpecified, "CustomPicklists"));
                return;
            }

            WriteObject(true);

        }
    }

    #endregion

    #region Remove-PWPicklist COMMAND
    /// <summary>
    /// Deletes all rows of one picklist. If PicklistName is omitted, DeletePicklist throws on null,
    /// which the catch turns into an error record with no true written.
    /// </summary>
    [Cmdlet(VerbsCommon.Remove, "PWPicklist")]
    public class RemovePWPicklist : PSCmdlet
    {
        #region PowerShell Parameters

        [Parameter(Mandatory = false, Position = 0, HelpMessage = "Picklist to remove.")]
        public string PicklistName { get; set; }

        #endregion

        protected override void ProcessRecord()
        {
            try
            {
                if (CommonPicklistMethods.DeletePicklist(PicklistName))
                {
                    WriteVerbose(String.Format("Successfully removed '{0}'.", PicklistName));
                }
                else
                {
                    Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                    WriteError(new ErrorRecord(ex, String.Format("Failed to remove '{0}'.", PicklistName), ErrorCategory.NotSpecified, PicklistName));
                }
            }
            catch (Exception ex)
            {
                WriteError(new ErrorRecord(ex, "Error", ErrorCategory.NotSpecified, "CustomPicklists"));
                return;
            }

            WriteObject(true);

        }
    }
    #endregion

}
