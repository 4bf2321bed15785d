/*
 * Adds ProjectWise users to a group chosen by name, as a PowerShell cmdlet. ProcessRecord first
 * checks that a datasource is active, and writes false and stops if it is not. It then looks the
 * group up in a name-keyed list. User ids come either from the UserNames set, where each name is
 * resolved against a name-keyed user list, or from piped User objects. Each id is then added to
 * the group in turn, with a verbose line for each success and an error record for each failure.
 * Success writes no output object, while an exception writes false.
 */
using System;
using System.Management.Automation;
using System.Text;
using Bentley.ProjectWise.PowerShell.Common;
using System.Collections;
using System.Collections.Generic;

namespace DALVERIO
{
    /// <summary>
    /// InputUser is the default set, so piped User objects bind here unless the UserNames set is
    /// chosen.
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "PWMemberToGroup", DefaultParameterSetName = "InputUser")]
    public class AddPWMemberToGroup : PSCmdlet
    {
        private Bentley.ProjectWise.PowerShell.Common.User[] inputUsers;
        /// <summary>
        /// Only the ID of each piped User is used.
        /// </summary>
        [Parameter(ParameterSetName = "InputUser", Position = 0, ValueFromPipeline = true)]
        public Bentley.ProjectWise.PowerShell.Common.User[] InputUser
        {
            get { return this.inputUsers; }
            set { this.inputUsers = value; }
        }
        /// <summary>
        /// Declared without a parameter set, so GroupName is required in both sets.
        /// </summary>
        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = false,
            HelpMessage = "Group name to add user to.")]
        public string GroupName { get; set; }
        private string[] _userNames;
        [Parameter(ParameterSetName = "GroupID UserName",
        Position = 2, Mandatory = true, ValueFromPipeline = false,
        HelpMessage = "User Name for user to be added to group.")]
        public string[] UserNames
        {
            get { return _userNames; }
            set { _userNames = value; }
        }
        protected override void ProcessRecord()
        {
            // The 256-character buffer and the length passed to the call must agree.
            StringBuilder activeDatasource = new StringBuilder((int)256);
            if (PWWrapper.aaApi_GetActiveDatasourceName(activeDatasource, 256))
            {
                WriteVerbose(string.Format("Logged into {0} datasource.",
                    activeDatasource.ToString()));
            }
            else
            {
                Exception ex = new Exception("Not logged into a ProjectWise datasource.");
                WriteError(new ErrorRecord(ex, "Not logged into a ProjectWise datasource.",
                                    ErrorCategory.NotSpecified, "PWLogin"));
                // if false, no datasource could have been opened
                WriteObject(false);
                return;
            }
            try
            {
                List<int> userIDs = new List<int>();
                // Built once per record. The group is found by key lookup, not by scanning.
                SortedList<string, PWWrapper.ProjectWiseGroup> ProjectWiseGroups = PWWrapper.GetGroupsByName();
                int iUserID = -1;

                // When the group name is not a key, nothing is added and no output or error is
                // written.
                if (ProjectWiseGroups.ContainsKey(GroupName))
                {
                    int iGroupID = ProjectWiseGroups[GroupName].ID;
                    // Names take precedence, so piped users are read only when no names were
                    // bound.
                    if (_userNames != null && _userNames.Length > 0)
                    {
                        SortedList<string, PWWrapper.ProjectWiseUser> ProjectWiseUsers = PWWrapper.GetUsersByName();
                        foreach (string sUserName in _userNames)
                        {
                            // -1 marks a name absent from the user list. It is reported and
                            // skipped, so the remaining names are still processed.
                            iUserID = ProjectWiseUsers.ContainsKey(sUserName) ? ProjectWiseUsers[sUserName].ID : -1;
                            if (iUserID == -1)
                            {
                                Exception ex2 = new Exception("Failed to obtain user information.");
                                WriteError(new ErrorRecord(ex2, "Failed to obtain user information. Verify the user id or name is correct.",
                                                    ErrorCategory.NotSpecified, UserNames));
                            }
                            else
                            {
                                userIDs.Add(iUserID);
                            }
                        }
                    }
                    else if (InputUser != null && InputUser.Length > 0)
                    {
                        foreach (Bentley.ProjectWise.PowerShell.Common.User user in InputUser)
                            userIDs.Add(user.ID);
                    }

                    // Each add is independent. A failed add is reported with the API's last error
                    // message, and the loop carries on with the next id.
                    foreach (int item in userIDs)
                    {
                        if (PWWrapper.aaApi_AddUserToGroup(iGroupID, item))
                        {
                            WriteVerbose("Successfully added user to group.");
                        }
                        else
                        {
                            Exception ex2 = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                            WriteError(new ErrorRecord(ex2, "Failed to add user to group.",
                                                ErrorCategory.NotSpecified, GroupName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception, for example from building the name lists, stops the remaining adds
                // and writes false.
                WriteError(new ErrorRecord(ex, "Failed to add user to group.",
                                    ErrorCategory.NotSpecified, UserNames));
                WriteObject(false);
            }
        }
    }
}
