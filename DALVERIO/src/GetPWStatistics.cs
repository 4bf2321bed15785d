/*
 * Reports datasource statistics to the pipeline. After an optional refresh, it selects the
 * datasource statistics and, on success, fills one statistics record with counts of inactive users
 * for five windows and with the summed document size. GetUsersWithNoLoginsInDays rebuilds a named
 * database view over the audit table, adding a second audit table when one is configured and can
 * be queried. It then compares each known user's latest audit time with a cutoff. Each call drops
 * and recreates that view, so the five window calls repeat the same view work before each count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Management.Automation;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Get, "PWStatistics")]
    public class GetPWStatistics : Cmdlet
    {
        bool bForceRefresh = false;
        [Parameter(Position = 0)]
        public SwitchParameter ForceRefresh { get { return bForceRefresh; } set { bForceRefresh = value; } }

        bool bIgnoreLastLoginCount = false;
        [Parameter(Position = 1)]
        public SwitchParameter IgnoreLastLoginCount { get { return bIgnoreLastLoginCount; } set { bIgnoreLastLoginCount = value; } }

        protected override void ProcessRecord()
        {
            // A failed refresh writes a non-terminating error and falls through, so the statistics
            // already stored are still selected and reported.
            if (ForceRefresh)
            {
                if (DALVERIO.PWWrapper.aaApi_RefreshDatasourceStatistics() == false)
                {
                    WriteError(new ErrorRecord(new Exception(string.Format("Refresh statistics failed with error {0}", PWWrapper.aaApi_GetLastErrorId())), string.Format("Refresh statistics failed with error {0}", PWWrapper.aaApi_GetLastErrorId()), ErrorCategory.NotSpecified, null));
                    // If we're not using -ErrorAction stop, keep going
                }
            }

            List<CommonTypes.ProjectWiseStatistics> lStats = new List<CommonTypes.ProjectWiseStatistics>();
            // When the select fails, lStats stays empty, and the empty array written at the end
            // puts nothing on the pipeline.
            if (DALVERIO.PWWrapper.aaApi_SelectDatasourceStatistics())
            {
                CommonTypes.ProjectWiseStatistics ds = new CommonTypes.ProjectWiseStatistics();

                // Skipping these leaves the five inactive fields at their defaults and avoids five
                // view rebuilds and audit queries.
                if (!bIgnoreLastLoginCount)
                {
                    ds.USERS_INACTIVE_07 = GetUsersWithNoLoginsInDays(7);
                    ds.USERS_INACTIVE_30 = GetUsersWithNoLoginsInDays(30);
                    ds.USERS_INACTIVE_60 = GetUsersWithNoLoginsInDays(60);
                    ds.USERS_INACTIVE_90 = GetUsersWithNoLoginsInDays(90);
                    ds.USERS_INACTIVE_120 = GetUsersWithNoLoginsInDays(120);
                }

                // Calculate the total document size
                try
                {
                    DataTable dtFileSize = DALVERIO.PWWrapper.CreateDataTableFromSQLSelect("select sum(o_size) from dms_doc", "DocumentFileSize");
                    long lFileSize = 0;
                    // A sum over no documents comes back as one null value whose ToString is
                    // empty, so TryParse fails and the size stays 0.
                    if (dtFileSize.Rows.Count == 1)
                        long.TryParse(dtFileSize.Rows[0][0].ToString(), out lFileSize);
                    ds.TotalFileSize = lFileSize;
                }
                catch (Exception ex)
                {
                    // The error is only logged; TotalFileSize keeps its default and the record is
                    // still added below.
                    BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
                }

                lStats.Add(ds);
            }

            // Passing true enumerates the array, so each record goes down the pipeline on its own
            // rather than as one array object.
            WriteObject(lStats.ToArray(), true);
        }

        /// <summary>
        /// Counts known users whose latest login row is older than the cutoff, plus users with no
        /// login row at all; the second group does not depend on iDaysAgo, so it is counted in
        /// every window.
        /// </summary>
        public int GetUsersWithNoLoginsInDays(int iDaysAgo)
        {
            // The index of the SortedList is the user id of the user who has not logged in recently
            // The DateTime is their last login time
            System.Collections.Generic.SortedList<int, System.DateTime> lNonLogins = new SortedList<int, System.DateTime>();
            // Same, but this is for users who have never logged in
            System.Collections.Generic.SortedList<int, System.DateTime> lNonLoginsAtAll = new SortedList<int, System.DateTime>();


            WriteDebug(string.Format("Obtaining the list of users with no logins in last {0} days", iDaysAgo));
            // Find out if Form Server views are on the back end.
            // These would be stored in a table 'dms_aud2', where 2 is the ADATLYUG (formsvc) application
            System.Text.StringBuilder sbFormAppAuditTable = new StringBuilder(256);
            // The buffer capacity of 256 is passed by ref as the length the native setting call
            // may fill.
            int iBuffLen = sbFormAppAuditTable.Capacity;

            if (DALVERIO.PWWrapper.aaApi_GetStringSetting(PWWrapper.DatasourceGenericSettings.DSGSI_AUDIT_TABLE_2, sbFormAppAuditTable, ref iBuffLen))
            {

                // Use a table based on the audit table and formserver's audit table, if it exists
                // CANNOT be a Temp table. They belong to a specific db session, which we're not using
            }
            // The view keeps one fixed name, so the drop below removes the view made by the
            // previous call before it is created again.
            string audtTable = "v_9252d9ae8db9451693e4f134708e573";
            string audtView = string.Format("create view {0} as select * from dms_audt", audtTable);
            if (sbFormAppAuditTable.Length > 0)
            {
                // Check to see if the table exists or not
                DataTable dtFormAuditTable = DALVERIO.PWWrapper.CreateDataTableFromSQLSelect(string.Format("select count(*) from {0}", sbFormAppAuditTable.ToString()), sbFormAppAuditTable.ToString());
                // A count(*) that returns one row and one column shows the table can be queried;
                // only then is it unioned in, and otherwise the view covers dms_audt alone.
                if (dtFormAuditTable.Columns.Count == 1 && dtFormAuditTable.Rows.Count == 1)
                    audtView = string.Format("create view {1} as select * from dms_audt union select * from {0}", sbFormAppAuditTable.ToString(), audtTable);
            }

            // Recreate the view
            DALVERIO.PWWrapper.aaApi_ExecuteSqlStatement(string.Format("drop view {0}", audtTable));
            DALVERIO.PWWrapper.aaApi_ExecuteSqlStatement(audtView);


            // Users keyed by user number; audit rows for user numbers not in this list are ignored
            // in both counts.
            SortedList<int, PWWrapper.ProjectWiseUser> sUsers = DALVERIO.PWWrapper.GetUsersById();


            // For example, iDaysAgo = 30 gives a cutoff 30 days before the current local time.
            DateTime daysAgo = DateTime.Now.AddDays(-1 * iDaysAgo);

            // Takes the latest o_acttime per user among rows with o_action 3001, which this method
            // treats as logins.
            DataTable dtab = DALVERIO.PWWrapper.CreateDataTableFromSQLSelect(string.Format("select o_userno, max(o_acttime) as max_o_acttime from {0} where o_action = 3001 group by o_userno", audtTable), "Logins");
            // When this query returns no rows, the method returns 0 even if some users never
            // logged in, because the never-logged-in pass sits inside this branch.
            if (dtab.Rows.Count > 0)
            {
                if (dtab.Columns.Count > 0)
                {
                    if (dtab.Columns.Contains("max_o_acttime") && dtab.Columns.Contains("o_userno"))
                    {
                        // The invariant culture formats the #...# date literal so DataTable.Select
                        // can parse it whatever the machine's culture is.
                        string sSelect = string.Format(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat, "max_o_acttime < #{0}#", daysAgo);
                        DataRow[] days = dtab.Select(sSelect);
                        foreach (DataRow dr in days)
                        {
                            // The ContainsKey check before Add keeps a repeated user number from
                            // throwing.
                            if (sUsers.ContainsKey((int)dr["o_userno"]))
                            {
                                if (!lNonLogins.ContainsKey((int)dr["o_userno"]))
                                {
                                    lNonLogins.Add((int)dr["o_userno"], (System.DateTime)dr["max_o_acttime"]);
                                }
                            }
                        }


                        // Find users that NEVER logged in
                        // Loop over all users
                        foreach (int iUserNo in sUsers.Keys)
                        {
                            // they should NOT be in this SELECT
                            DataRow[] dr = dtab.Select(string.Format("o_userno={0}", iUserNo));
                            // No matching row means the user has no login row in the view at all.
                            if (dr.Length == 0)
                            {
                                if (!lNonLoginsAtAll.ContainsKey(iUserNo)) lNonLoginsAtAll.Add(iUserNo, new DateTime(1979, 1, 1, 1, 0, 0));
                            }
                        }
                    }
                    else
                    {
                        BPSUtilities.WriteLog("Columns 'max_o_acttime' or 'o_userno' not found.");
                    }
                }
            }
            else
            {
                BPSUtilities.WriteLog("No rows returned from audit trail query for user logins.");
            }

            // The two lists never overlap, because a user in the first has a login row and a user
            // in the second has none.
            return lNonLogins.Count + lNonLoginsAtAll.Count;
        }
    }
}
