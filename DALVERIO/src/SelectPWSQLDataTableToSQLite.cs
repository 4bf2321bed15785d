using System;
using System.Data;
using System.IO;
using System.Management.Automation;

namespace DALVERIO
{
    /// <summary>
    /// Select-PWSQLDataTableToSQLite Cmdlet for DALVERIO module. 
    /// <para>Expecting a basic SQL Select statement to be input and outputting a
    ///  populated .NET SQL DataTable with the Select results.</para>
    /// </summary>
    /// <example>
    ///     <para>PS C:\&gt; Select-PWSQLDataTableToSQLite -SQLSelectStatement 'SELECT GUID, FILENAME FROM DMSCONTENTS WHERE TYPE = 3 ORDER BY GUID' 
    ///         -SQLiteFolder "C:\Temp" | Export-Csv -Path "C:\Temp\SQLSelect.csv" -NoTypeInformation</para>
    ///     <para>The commandlet outputs a .NET DataTable object of the result set and writes out the SQL Table to a 
    ///         SQLite database in the C:\Temp folder. The commandlet writes the 
    ///         SQL Select result set to the PowerShell console. let's say they wanted to then output the results to a 
    ///         csv file C:\Temp\SQLSelect.csv.</para>        
    ///     <para>PS C:\&gt; Select-PWSQLDataTableToSQLite -SQLSelectStatement 'SELECT GUID, FILENAME FROM DMSCONTENTS WHERE TYPE = 3 ORDER BY GUID' 
    ///         -SQLiteFolder "C:\Temp" | Out-GridView</para>
    ///     <para>Will show the results in a grid view window for review.</para>
    /// </example>
    [Cmdlet(VerbsCommon.Select, "PWSQLDataTableToSQLite"), OutputType(typeof(DataTable))]
    public class SelectPWSQLDataTableToSQLite : PSCmdlet
    {

        [Parameter(Position = 0, Mandatory = true)]
        public string SQLSelectStatement
        { get; set; }

        [Parameter(Position = 1)]
        public string SQLiteFolder
        { get; set; }


        protected override void ProcessRecord()
        {            
            // Non-administrators, and sessions without admin setup, get no output and no log
            // entry.
            if(!PWWrapper.aaApi_IsCurrentUserAdmin())
            {
                return;
            }

            if(!PWWrapper.aaApi_HasAdminSetup())
            {
                return;
            }

            if (!string.IsNullOrEmpty(SQLSelectStatement))
            {
                DataTable dtContents = PWWrapper.CreateDataTableFromSQLSelect(SQLSelectStatement, "SQLSelect");

                // A result with no columns or no rows writes nothing to the pipeline and no file.
                if (dtContents.Columns.Count > 0)
                {
                    if (dtContents.Rows.Count > 0)
                    {
                        BPSUtilities.WriteLog(string.Format("Returned {0} rows and {1} columns", dtContents.Rows.Count, dtContents.Columns.Count));
                        BPSUtilities.WriteLog("Writing out DataTable object...");
                        // The whole table is written as one object rather than enumerated row by
                        // row.
                        WriteObject(dtContents, false);

                        if (!string.IsNullOrEmpty(SQLiteFolder))
                        {
                            DataSet ds = new DataSet();
                            // The same table instance that was already sent to the pipeline is
                            // placed in this set.
                            ds.Tables.Add(dtContents);

                            // The file name is the local time as "yyyy-MM-dd HH_mm_ss_" plus three
                            // millisecond digits. Two runs within the same millisecond would
                            // therefore target the same file.
                            string outputTableName = Path.Combine(SQLiteFolder, DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss_") + DateTime.Now.Millisecond.ToString("D03") + ".db");
                            SQLiteTools.DataSetToDatabase(ds, outputTableName);
                            BPSUtilities.WriteLog("Wrote '{0}'", outputTableName);
                        }

                    }
                    else
                    {
                        BPSUtilities.WriteLog("No rows in table");
                    }
                    
                }
                else
                {
                    BPSUtilities.WriteLog("No columns in table");
                }
            }
            else
            {
                BPSUtilities.WriteLog("No Select Statement");
            }            
        }
    }
}
