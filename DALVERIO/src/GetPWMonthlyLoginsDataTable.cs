/*
 * A PowerShell cmdlet that counts login actions ('3001') per user in the audit trail for one
 * calendar month and returns them as a DataTable. It first resolves the month range and datasource
 * name, then picks one of two SQL date syntaxes from the datasource native type. With
 * IncludeSecondary it rebuilds the v_dms_audt_report view over the primary and secondary tables
 * and queries that view instead. The result rows are then joined in memory to the user list by
 * username. If the query or enrichment throws, the cmdlet writes an error record and then outputs
 * false instead of a table.
 */
namespace DALVERIO
{
    using System;
    using System.Management.Automation;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;

    [Cmdlet(VerbsCommon.Get, "PWMonthlyLoginsDataTable"), OutputType(typeof(DataTable))]
    public class GetPWMonthlyLoginsDataTable : PSCmdlet
    {
        /// <summary>
        /// Zero, the default when omitted, means the current month; a value outside 1 to 12 makes
        /// the DateTime constructor below throw before the try block.
        /// </summary>
        [Parameter(Position = 0)]
        public int Month { get; set; }
        [Parameter(Position = 1)]
        public int Year { get; set; }
        [Parameter(Position = 2)]
        public SwitchParameter ShowColumns { get; set; }

        [Parameter(HelpMessage = "When included, the audit trail records from the secondary table will be included.", Mandatory = false, ValueFromPipeline = false)]
        public SwitchParameter IncludeSecondary
        {
            get { return bIncludeSecondary; }
            set { bIncludeSecondary = value; }
        }

        /// <summary>
        /// Backing field for IncludeSecondary; false unless the switch is given.
        /// </summary>
        private bool bIncludeSecondary = false;

        // CSI-29612, CSI-28929 Update SQL statements to work with v_dms_audt_report (if IncludeSecondary parameter is enabled) instead of dms_audt table
        protected override void ProcessRecord()
        {
            if (Year == 0)
                Year = DateTime.Now.Year;
            if (Month == 0)
                Month = DateTime.Now.Month;

            // The range is half-open, start inclusive and end exclusive, so every time in the
            // month is counted once; for Month 12 AddMonths rolls end to month 1 of Year + 1.
            DateTime start = new DateTime(Year, Month, 1);
            DateTime end = start.AddMonths(1);
            string sQuery = string.Empty;

            StringBuilder sbDatasource = new StringBuilder(1024);
            PWWrapper.aaApi_GetActiveDatasourceName(sbDatasource, sbDatasource.Capacity);
            // Quotes are doubled because the name is placed inside a single-quoted SQL literal for
            // the datasource column.
            string sDatasource = sbDatasource.ToString().Replace("'", "''");

            bool bIsSql = false;
            // True when the native type is 5, 20 or 1; only that case uses to_date comparisons,
            // and every other type compares o_acttime against plain timestamp strings.
            if (!(PWWrapper.aaApi_GetActiveDatasourceNativeType() != 5 &&
                 PWWrapper.aaApi_GetActiveDatasourceNativeType() != 20) ||
                 PWWrapper.aaApi_GetActiveDatasourceNativeType() == 1)
            {
                bIsSql = true;
                sQuery = string.Format("select o_username, count(*) as logins, datasource='{2}', login_month={3}, login_year={4} from dms_audt WHERE o_action = '3001' AND o_acttime >= to_date('{0} 00:00:00', 'YYYY-MM-DD HH24:MI:SS') and o_acttime < to_date('{1} 00:00:00', 'YYYY-MM-DD HH24:MI:SS') group by o_username",
                        start.ToString("yyyy-MM-dd"), end.ToString("yyyy-MM-dd"), sDatasource, Month, Year);
            }
            else
            {
                sQuery = string.Format("select o_username, count(*) as logins, datasource='{2}', login_month={3}, login_year={4} from dms_audt WHERE o_action = '3001' AND o_acttime >= '{0} 00:00:00.000' AND o_acttime < '{1} 00:00:00.000' group by o_username",
                         start.ToString("yyyy-MM-dd"), end.ToString("yyyy-MM-dd"), sDatasource, Month, Year);
            }

            // CSI-29612, CSI-28929
            if (bIncludeSecondary)
            {
                string secondaryTableName = CommonAuditTrailMethods.getSecondaryTableInfo();
                // The view keeps only login rows from both tables, and UNION also drops rows that
                // are identical in both.
                string queryViewStr = string.Format("create view v_dms_audt_report as select * from dms_audt where o_action = '3001' union select * from {0}  WHERE o_action = '3001'", secondaryTableName.ToString());
                // The view is dropped before it is recreated, and neither return value is checked,
                // so a failed drop does not stop the create.
                PWWrapper.aaApi_ExecuteSqlStatement("drop view v_dms_audt_report");
                PWWrapper.aaApi_ExecuteSqlStatement(queryViewStr);

                // The view query repeats the same two date syntaxes as above, with only the table
                // name changed to the view.
                if (bIsSql)
                {
                    sQuery = string.Format("select o_username, count(*) as logins, datasource='{2}', login_month={3}, login_year={4} from {5} WHERE o_action = '3001' AND o_acttime >= to_date('{0} 00:00:00', 'YYYY-MM-DD HH24:MI:SS') and o_acttime < to_date('{1} 00:00:00', 'YYYY-MM-DD HH24:MI:SS') group by o_username",
                            start.ToString("yyyy-MM-dd"), end.ToString("yyyy-MM-dd"), sDatasource, Month, Year, "v_dms_audt_report");
                }
                else
                {
                    sQuery = string.Format("select o_username, count(*) as logins, datasource='{2}', login_month={3}, login_year={4} from {5} WHERE o_action = '3001' AND o_acttime >= '{0} 00:00:00.000' AND o_acttime < '{1} 00:00:00.000' group by o_username",
                             start.ToString("yyyy-MM-dd"), end.ToString("yyyy-MM-dd"), sDatasource, Month, Year, "v_dms_audt_report");
                }
            }

            try
            {
                DataTable dt = PWWrapper.CreateDataTableFromSQLSelect(sQuery, "LoginUsers");

                // These columns are filled below only for usernames found in the user list; any
                // other row leaves them as DBNull.
                dt.Columns.Add(new DataColumn("UserDescription", typeof(string)));
                dt.Columns.Add(new DataColumn("UserEmail", typeof(string)));
                dt.Columns.Add(new DataColumn("UserId", typeof(int)));

                SortedList<string, PWWrapper.ProjectWiseUser> users = PWWrapper.GetUsersByName();
                foreach (DataRow dr in dt.Rows)
                {
                    // The lookup uses the exact o_username text as the key into the list returned
                    // by GetUsersByName.
                    if (users.ContainsKey(dr["o_username"].ToString()))
                    {
                        dr["UserDescription"] = users[dr["o_username"].ToString()].Description;
                        dr["UserEmail"] = users[dr["o_username"].ToString()].EMail;
                        dr["UserId"] = users[dr["o_username"].ToString()].ID;
                    }
                }

                if (ShowColumns)
                {
                    // Column names and types go to the verbose stream, so they appear only when
                    // verbose output is enabled.
                    WriteVerbose(String.Format("{0} columns:", dt.TableName));
                    foreach (DataColumn dc in dt.Columns)
                    {
                        WriteVerbose(String.Format("Name: {0}, Type: {1}", dc.ColumnName, dc.DataType.ToString()));
                    }
                }
                WriteObject(dt, false);
            }
            catch (Exception error)
            {
                WriteError(new ErrorRecord(error, String.Format("Error: {0}\n{1}", error.Message, error.StackTrace), ErrorCategory.NotSpecified, "GetPWMonthlyLogins"));
                // A false value is written after the error, so downstream pipeline code receives a
                // boolean in place of a DataTable.
                WriteObject(false);
            }
        }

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
