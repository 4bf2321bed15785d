/*
 * Converts ProjectWise users whose security provider matches Domain into logical users, giving
 * each a password built from PasswordPrefix and the lowercased user name. ProcessRecord takes its
 * users from one source: a user list expanded through Security.RecurseMemberList, else a group's
 * members, else the single UserName. Each matching user is passed to ChangeUserToLogical, with a
 * per-run ID set so no one is changed twice. The PWWrapper select calls fill a result set that the
 * following GetUserId and property reads index at row 0, so each read depends on the select just
 * before it.
 */
using System;
using System.Management.Automation;
using System.Collections.Generic;


namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Set, "PWUserToLogical")]
    public class SetPWUserToLogical : Cmdlet
    {
        [Parameter(Position = 0)]
        public string UserName { get; set; }

        [Parameter(Position = 1, Mandatory = true)]
        public string Domain { get; set; }

        [Parameter(Position = 2)]
        public string UserList { get; set; }

        [Parameter(Position = 3)]
        public string Group { get; set; }

        [Parameter(Position = 4, Mandatory = true)]
        public string PasswordPrefix { get; set; }

        /// <summary>
        /// Failures are written as non-terminating error records, so one failed user does not stop
        /// the rest. For example, prefix "pw" and user "JSmith" give the password "pw&amp;jsmith".
        /// </summary>
        private void ChangeUserToLogical(int iUserId, string sUserName)
        {
            
            if (false == PWWrapper.aaApi_ModifyUserExt(iUserId, "D", string.Empty, null, string.Format("{0}&{1}",PasswordPrefix, sUserName.ToLower()), null, null))                
            {
                WriteError(new ErrorRecord(new Exception(string.Format("Error changing user '{0}' to Logical User. Is Admin login?", sUserName)), "Error changing user", ErrorCategory.SecurityError, null));
            }
            else
            {
                WriteVerbose(string.Format("Changed user '{0}' to logical", sUserName));
            }
            return;
        }
        protected override void ProcessRecord()
        {
            // UserList takes precedence: when both are given, Group is ignored, even if the named
            // list is not found.
            if (!string.IsNullOrEmpty(UserList) || !string.IsNullOrEmpty(Group))
            {
                BPSUtilities.WriteLog("Reading users...");
                SortedList<string, PWWrapper.ProjectWiseUser> sUsers = new SortedList<string, PWWrapper.ProjectWiseUser>();
                SortedList<string, PWWrapper.ProjectWiseGroup> sGroups = new SortedList<string, PWWrapper.ProjectWiseGroup>();
                SortedList<string, PWWrapper.ProjectWiseUserList> sUserLists = new SortedList<string, PWWrapper.ProjectWiseUserList>();
                SortedList<string, List<string>> sUsersInGroups = new SortedList<string, List<string>>();
                SortedList<string, List<string>> sUsersInUserlists = new SortedList<string, List<string>>();
                // Loads every user, group, list and membership map in one call. The name lookups
                // below use these keys, so an unknown list or group name ends the run without any
                // message.
                Security.GetUsersGroupsAndUserLists(ref sUsers, ref sGroups, ref sUsersInGroups, ref sUserLists, ref sUsersInUserlists);

                if (!string.IsNullOrEmpty(UserList))
                {
                    if (sUserLists.ContainsKey(UserList))
                    {
                        BPSUtilities.WriteLog("Processing user list '{0}'", UserList);
                        // Keyed by user ID, so a user reached more than once through the expanded
                        // list is converted only once.
                        SortedList<int, int> sProcessed = new SortedList<int, int>();                        
                        SortedList<string, PWWrapper.ProjectWiseUser> sUsersInList = Security.RecurseMemberList(UserList, sUsers, sGroups, sUsersInGroups, sUsersInUserlists);
                        foreach (KeyValuePair<string, PWWrapper.ProjectWiseUser> kvp in sUsersInList)
                        {
                            if (false == sProcessed.ContainsKey(kvp.Value.ID))
                            {
                                // The provider comparison ignores case. Users from other providers
                                // are skipped and not recorded as processed.
                                if (kvp.Value.SecurityProvider.ToLower() == Domain.ToLower())
                                {
                                    ChangeUserToLogical(kvp.Value.ID, kvp.Value.Name);
                                    sProcessed.Add(kvp.Value.ID, 0);
                                }
                                
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(Group))
                {
                    if (sGroups.ContainsKey(Group))
                    {
                        BPSUtilities.WriteLog("Processing group '{0}'", Group);
                        SortedList<int, int> sProcessed = new SortedList<int, int>();
                        if (sUsersInGroups.ContainsKey(Group))
                        {
                            foreach (string sUserName in sUsersInGroups[Group])
                            {
                                // Only a select that returns exactly one user continues. A name
                                // with no match or several matches is skipped.
                                if (1 == PWWrapper.aaApi_SelectUsersByProp(sUserName, null, null))
                                {
                                    // Row 0 of the selection just made, which is the single
                                    // matched user.
                                    int iUserId = PWWrapper.aaApi_GetUserId(0);
                                    // Selects the user again by ID, so the property reads at row 0
                                    // below refer to this user.
                                    if (1 == PWWrapper.aaApi_SelectUser(iUserId))
                                    {
                                        string sDomain_tmp = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.SecurityProvider, 0);
                                        string sUsername = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.Name, 0);
                                        if (sDomain_tmp.ToLower() == this.Domain.ToLower())
                                        {
                                            if (false == sProcessed.ContainsKey(iUserId))
                                            {
                                                ChangeUserToLogical(iUserId, sUsername);
                                                sProcessed.Add(iUserId, 0);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // This path has no Domain comparison. If UserName is missing or does not match
                // exactly one user, nothing happens. The password uses UserName as typed,
                // lowercased inside ChangeUserToLogical.
                if(1 == PWWrapper.aaApi_SelectUsersByProp(UserName, null, null))
                {
                    int iUserId = PWWrapper.aaApi_GetUserId(0);
                    ChangeUserToLogical(iUserId, UserName);
                }
            }
        }
    }
}
