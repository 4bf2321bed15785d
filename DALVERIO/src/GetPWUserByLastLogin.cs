/*
 * Implements a cmdlet that lists ProjectWise users by the time of their latest audit row with
 * action 3001, measured against a cut-off DaysAgo days before now. It builds a SQL view over
 * dms_audt, unioned with an archive table when the datasource names a readable one. It groups that
 * view by user to get each user's latest time and filters the grouped rows in a DataTable against
 * the cut-off. It then builds a User object for each kept user from the cached user list plus a
 * creation time read through aaApi_SelectUser. Without -Since, users with no audit row at all are
 * appended as well.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Data;
using Bentley.ProjectWise.PowerShell.Common;
using System.Management.Automation;
namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Get, "PWUserByLastLogin")]
    public class GetPWUserByLastLogin : System.Management.Automation.PSCmdlet
    {

        /// <summary>
        /// Defaults to 0, which puts the cut-off at the current moment.
        /// </summary>
        [Parameter(
        Position = 0,
        Mandatory = false)]
        public int DaysAgo { get; set; }

        /// <summary>
        /// When set, keeps users whose latest time is after the cut-off. When absent, keeps those
        /// before it, plus users with no row at all.
        /// </summary>
        [Parameter(
        Position = 1,
        Mandatory = false)]
        public SwitchParameter Since
        {
            get { return _since; }
            set { _since = value; }
        }

        private bool _since = false;

        protected override void ProcessRecord()
        {
            SortedList<int, DateTime> slUsers = new SortedList<int, DateTime>();
            SortedList<int, DateTime> slUsersWithNoLogin = new SortedList<int, DateTime>();

            WriteDebug("Obtaining the list of matching users...");

            StringBuilder sb = new StringBuilder(256);
            int capacity = sb.Capacity;

            // Fills sb with the archive setting. An empty result leaves the view over dms_audt
            // alone.
            PWWrapper.aaApi_GetStringSetting(PWWrapper.DatasourceGenericSettings.eDatasourceGenericSetting_ArchiveDSN, sb, ref capacity);

            //Create a view over dms_audt and, if available, its archive
            string sTableName = string.Format("v_fc0a40612c5143b69fddd88068d486f1");
            string sSqlStatement = string.Format("create view {0} as select * from dms_audt", sTableName);
            if (sb.Length > 0)
            {
                // The archive is added to the view only if a count(*) query against it returns
                // exactly one row with one column.
                DataTable dt = PWWrapper.CreateDataTableFromSQLSelect(string.Format("select count(*) from {0}", sb.ToString()), sb.ToString());
                if ((dt.Columns.Count == 1) && (dt.Rows.Count == 1))
                    sSqlStatement = string.Format("create view {1} as select * from dms_audt union select * from {0}", sb.ToString(), sTableName);
            }

            // Dropping the view first lets the following create succeed on repeated runs. The
            // drop's outcome is not checked.
            PWWrapper.aaApi_ExecuteSqlStatement(string.Format("drop view {0}", sTableName));
            PWWrapper.aaApi_ExecuteSqlStatement(sSqlStatement);

            string sqlQuery = string.Format("select o_userno, max(o_acttime) as max_o_acttime from {0} where o_action = 3001 group by o_userno", sTableName);

            SortedList<int, PWWrapper.ProjectWiseUser> slAllUserList = PWWrapper.GetUsersById();

            
            DateTime dtLoginThreshold = DateTime.Now.AddDays(-1 * DaysAgo);
            DataTable dtLogins = PWWrapper.CreateDataTableFromSQLSelect(sqlQuery, "Logins");

            // Example: DaysAgo 30 without -Since gives the filter "max_o_acttime < #date 30 days
            // ago#". The invariant culture keeps the date literal in a form DataTable.Select
            // parses, whatever the session culture.
            string sLoginRows = string.Format(CultureInfo.InvariantCulture.DateTimeFormat, "max_o_acttime {1} #{0}#", dtLoginThreshold, (_since) ? ">" : "<");

            // With no grouped rows, the cmdlet returns before the no-login pass, so nothing at all
            // is written.
            if (dtLogins.Rows.Count == 0)
            {
                BPSUtilities.WriteLog("No login audit trail records found.");
                return;
            }

            DataRow[] rows = dtLogins.Select(sLoginRows);
            foreach (DataRow row in rows)
            {
                // Rows for user numbers that are not in the current user list are ignored.
                if (slAllUserList.ContainsKey((int)row["o_userno"]))
                {
                    if (!slUsers.ContainsKey((int)row["o_userno"]))
                    {

                        slUsers.Add((int)row["o_userno"], (DateTime)row["max_o_acttime"]);
                    }
                }
            }


            if (!_since)
            {
                foreach (int iUser in slAllUserList.Keys)
                {
                    // A user counts as having no row when this per-user filter finds none. Such
                    // users get 1 January 1979 01:00 as their last time.
                    DataRow[] rowsWithMatchingUser = dtLogins.Select(string.Format("o_userno={0}", iUser));

                    if (rowsWithMatchingUser.Length == 0)
                    {
                        if (!slUsersWithNoLogin.ContainsKey(iUser))
                            slUsersWithNoLogin.Add(iUser, new DateTime(1979, 1, 1, 1, 0, 0));
                    }
                }
            }
            
            List<User> users = new List<User>();

            foreach (KeyValuePair<int, DateTime> kvp in slUsers)
            {
                // aaApi_SelectUser makes the user the API's current selection, and index 0 in the
                // following property read refers to it, so the two calls must stay in this order.
                // If the select fails, the user is left out.
                if (1 == PWWrapper.aaApi_SelectUser(kvp.Key))
                {
                    string sCreateTime = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.CreateTime, 0);

                    DateTime dtCreateTime = DateTime.Now;
                    // If the string does not parse, TryParse sets dtCreateTime to
                    // DateTime.MinValue.
                    DateTime.TryParse(sCreateTime, out dtCreateTime);

                    if (slAllUserList.ContainsKey(kvp.Key))
                    {
                        PWWrapper.ProjectWiseUser pwu = slAllUserList[kvp.Key];
                        // A UserType of "d" in either case maps to Logical and any other value to
                        // Standard. The last-time field takes its value from slUsers.
                        User u = new User(pwu.ID, pwu.Name, pwu.Description, pwu.EMail, pwu.SecurityProvider, pwu.UserType.ToLower() == "d" ? UserType.Logical : UserType.Standard, false, pwu.Disabled, dtCreateTime, kvp.Value);
                        users.Add(u);
                    }
                }
            }

            foreach (KeyValuePair<int, DateTime> kvp in slUsersWithNoLogin)
            {
                if (1 == PWWrapper.aaApi_SelectUser(kvp.Key))
                {
                    string sCreateTime = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.CreateTime, 0);

                    DateTime dtCreateTime = DateTime.Now;
                    DateTime.TryParse(sCreateTime, out dtCreateTime);

                    if (slAllUserList.ContainsKey(kvp.Key))
                    {
                        PWWrapper.ProjectWiseUser pwu = slAllUserList[kvp.Key];
                        User u = new User(pwu.ID, pwu.Name, pwu.Description, pwu.EMail, pwu.SecurityProvider, pwu.UserType.ToLower() == "d" ? UserType.Logical : UserType.Standard, false, pwu.Disabled, dtCreateTime, kvp.Value);
                        users.Add(u);
                    }
                }
            }

            // Passing true emits each User separately: first the filtered users, then the users
            // with no row, each group in ascending id order.
            WriteObject(users.ToArray(), true);
        }


    }
}
