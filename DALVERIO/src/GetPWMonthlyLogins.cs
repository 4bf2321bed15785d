/*
 * Counts audit-trail rows with action '3001' per user name for one calendar month and returns one
 * UserLogins object per user, filled in with details from the user list. ProcessRecord builds the
 * date window and picks one of two SQL date syntaxes by the datasource's native type. With
 * IncludeSecondary, it first recreates a view that unions the main audit table with a secondary
 * table, then queries that view. The raw result table can also be saved as XLSX, or as an XML
 * spreadsheet beside it if that fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Management.Automation;
using System.Management.Automation.Host;

using System.IO; //for File class

namespace DALVERIO
{
    /// <summary>
    /// The cmdlet reports the number of logins per user for a given month.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "PWMonthlyLogins")]
    public class GetPWMonthlyLogins : PSCmdlet
    {
        #region Cmdlet Parameters

        [Parameter(Position = 0)]
        public int Month { get; set; }

        [Parameter(Position = 1)]
        public int Year { get; set; }

        [Parameter(Position = 2)]
        public string OutputFileName { get; set; }

        /// <summary>
        /// Backing field for IncludeSecondary; false keeps the query on dms_audt alone.
        /// </summary>
        private bool bIncludeSecondary = false;

        /// <summary>
        /// When included, the audit trail records from the secondary table will be included.
        /// </summary>
        [Parameter(HelpMessage = "When included, the audit trail records from the secondary table will be included.", Mandatory = false, ValueFromPipeline = false)]
        public SwitchParameter IncludeSecondary
        {
            get { return bIncludeSecondary; }
            set { bIncludeSecondary = value; }
        }
        #endregion

        protected override void ProcessRecord()
        {
            // A zero Year or Month, the int default when the parameter is omitted, falls back to
            // the current date's value.
            if (Year == 0)
                Year = DateTime.Now.Year;

            if (Month == 0)
                Month = DateTime.Now.Month;

            // The window is half-open, from the first day of the month up to but not including the
            // first day of the next; AddMonths rolls month 12 into month 1 of the following year.
            // A Month outside 1 to 12 makes this constructor throw before the try block below is
            // reached.
            DateTime monthStart = new DateTime(Year, Month, 1);
            DateTime monthEnd = monthStart.AddMonths(1);

            string sSQL = string.Empty;
            System.Text.StringBuilder dsName = new System.Text.StringBuilder(1024);
            bool result = PWWrapper.aaApi_GetActiveDatasourceName(dsName, dsName.Capacity);
            // Single quotes are doubled so the name can sit inside the SQL string literal that
            // fills the datasource column.
            string sDatasourceName = dsName.ToString().Replace("'", "''");

            bool isAccess = false;
            // These three native types get the to_date form; any other type compares o_acttime
            // with plain date-time strings.
            if (PWWrapper.aaApi_GetActiveDatasourceNativeType() == 5 || PWWrapper.aaApi_GetActiveDatasourceNativeType() == 20 || PWWrapper.aaApi_GetActiveDatasourceNativeType() == 1)
            {
                isAccess = true;
                // Month, year and datasource are echoed back as constant columns, so every result
                // row carries the values the parsing loop reads.
                sSQL = string.Format("select o_username, count(*) as logins, datasource='{2}', login_month={3}, login_year={4} from dms_audt WHERE o_action = '3001' AND o_acttime >= to_date('{0} 00:00:00', 'YYYY-MM-DD HH24:MI:SS') and o_acttime < to_date('{1} 00:00:00', 'YYYY-MM-DD HH24:MI:SS') group by o_username",
                           monthStart.ToString("yyyy-MM-dd"),
                           monthEnd.ToString("yyyy-MM-dd"),
                           sDatasourceName,
                           Month,
                           Year);
            }

            else
            {
                sSQL = string.Format("select o_username, count(*) as logins, datasource='{2}', login_month={3}, login_year={4} from dms_audt WHERE o_action = '3001' AND o_acttime >= '{0} 00:00:00.000' AND o_acttime < '{1} 00:00:00.000' group by o_username",
                          monthStart.ToString("yyyy-MM-dd"),
                          monthEnd.ToString("yyyy-MM-dd"),
                          sDatasourceName,
                          Month,
                          Year);
            }

            if (bIncludeSecondary == true)
            {
                string sSecondaryTable = CommonAuditTrailMethods.getSecondaryTableInfo();
                // The view keeps only '3001' rows from both tables, and union also drops rows that
                // are identical in both.
                string sSQLCreateCombinedView = string.Format("create view v_dms_audt_report as select * from dms_audt where o_action = '3001' union select * from {0}  WHERE o_action = '3001'", sSecondaryTable.ToString());
                // The view is dropped before it is created so that the create does not meet an
                // existing view of the same name.
                PWWrapper.aaApi_ExecuteSqlStatement("drop view v_dms_audt_report");
                PWWrapper.aaApi_ExecuteSqlStatement(sSQLCreateCombinedView);

                // Same two query forms as above, reading the combined view in place of dms_audt.
                if (isAccess == true)
                {
                    //Access format
                    sSQL = string.Format("select o_username, count(*) as logins, datasource='{2}', login_month={3}, login_year={4} from {5} WHERE o_action = '3001' AND o_acttime >= to_date('{0} 00:00:00', 'YYYY-MM-DD HH24:MI:SS') and o_acttime < to_date('{1} 00:00:00', 'YYYY-MM-DD HH24:MI:SS') group by o_username",
                               monthStart.ToString("yyyy-MM-dd"),
                               monthEnd.ToString("yyyy-MM-dd"),
                               sDatasourceName,
                               Month,
                               Year,
                               "v_dms_audt_report");
                }
                else
                {
                    //Generic format
                    sSQL = string.Format("select o_username, count(*) as logins, datasource='{2}', login_month={3}, login_year={4} from {5} WHERE o_action = '3001' AND o_acttime >= '{0} 00:00:00.000' AND o_acttime < '{1} 00:00:00.000' group by o_username",
                               monthStart.ToString("yyyy-MM-dd"),
                               monthEnd.ToString("yyyy-MM-dd"),
                               sDatasourceName,
                               Month,
                               Year,
                               "v_dms_audt_report");
                }
            }

            List<UserLogins> Result = new List<UserLogins>();

            try
            {
                // Each row of the LoginUsers table becomes one UserLogins object below.
                System.Data.DataTable pTable = PWWrapper.CreateDataTableFromSQLSelect(sSQL, "LoginUsers");
                System.Collections.Generic.SortedList<string, PWWrapper.ProjectWiseUser> mySortedList = PWWrapper.GetUsersByName();
                foreach (System.Data.DataRow pRow in pTable.Rows)
                {
                    UserLogins aPWItemVersion = new UserLogins();
                    aPWItemVersion.Datasource = pRow["datasource"].ToString();
                    // int.Parse throws on a value that is not numeric, which ends the loop and
                    // goes to the catch.
                    aPWItemVersion.Logins = int.Parse(pRow["logins"].ToString());
                    aPWItemVersion.UserName = pRow["o_username"].ToString();
                    // Users missing from the name-keyed list keep a null description and email and
                    // an ID of 0.
                    if (mySortedList.ContainsKey(aPWItemVersion.UserName))
                    {
                        aPWItemVersion.UserDescription = mySortedList[aPWItemVersion.UserName].Description;
                        aPWItemVersion.UserEmail = mySortedList[aPWItemVersion.UserName].EMail;
                        aPWItemVersion.UserID = mySortedList[aPWItemVersion.UserName].ID;
                    }

                    aPWItemVersion.Login_Month = int.Parse(pRow["login_month"].ToString());
                    aPWItemVersion.Login_Year = int.Parse(pRow["login_year"].ToString());

                    Result.Add(aPWItemVersion);
                }

                // The saved file holds the raw query table, not the enriched UserLogins objects.
                if (!string.IsNullOrEmpty(OutputFileName))
                {
                    System.Data.DataSet dsExport = new System.Data.DataSet();
                    dsExport.Tables.Add(pTable);

                    // When the XLSX write reports failure, the same DataSet goes to an .xml file
                    // with the same base name in the same folder; if that also fails, nothing is
                    // reported.
                    if (!XLSXDataSetTools.DataSetToXLSXFast(dsExport, OutputFileName))
                    {
                        //Write XML
                        string sXMLPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(OutputFileName), 
                            System.IO.Path.GetFileNameWithoutExtension(OutputFileName) + ".xml");
                        if (XMLSpreadsheetDatasetTools.WriteDatasetToXMLSpreadsheet(dsExport, sXMLPath))
                        {
                            WriteVerbose(string.Format("Wrote " + sXMLPath + ". (Writing XLSX file failed so XML spreadsheet format was used)."));
                        }
                    }
                    else
                    {
                        WriteVerbose(string.Format("Wrote '{0}' OK.", OutputFileName));
                    }
                }

            }
            catch (System.Exception ex)
            {
                // On any failure an error record and a false value are written; rows collected
                // before the failure are still output below.
                WriteError(new ErrorRecord(ex, string.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace), ErrorCategory.NotSpecified, "GetPWMonthlyLogins"));
                WriteObject(false);
            }

            // true enumerates the array, so each UserLogins object reaches the pipeline on its
            // own.
            WriteObject(Result.ToArray(), true);
        }

        /// <summary>
        /// One report row: the query's columns plus the description, email and ID looked up from
        /// the user list by name.
        /// </summary>
        private class UserLogins
        {
            public string UserName { get; set; }
            public string UserDescription { get; set; }
            public string UserEmail { get; set; }
            public int UserID { get; set; }
            public int Logins { get; set; }
            public int Login_Month { get; set; }
            public int Login_Year { get; set; }
            public string Datasource { get; set; }
        }
    }
}
