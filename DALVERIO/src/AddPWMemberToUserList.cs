/*
 * Adds ProjectWise users to a user list chosen by name, as a PowerShell cmdlet. ProcessRecord
 * first checks for an active datasource, and writes false and stops without one. It resolves the
 * list through a name-keyed list of user lists. Member ids are collected from UserNames via a
 * name-keyed user list, or else from piped User objects. Each id is added as a list member in
 * turn; failures are reported and do not stop the loop. An exception writes false, and success
 * writes no output object.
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
    /// InputUser is the default set, so piped User objects can bind here.
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "PWMemberToUserList", DefaultParameterSetName = "InputUser")]
    public class AddPWMemberToUserList : PSCmdlet
    {
        private Bentley.ProjectWise.PowerShell.Common.User[] inputUsers;
        [Parameter(ParameterSetName = "InputUser", Position = 0, ValueFromPipeline = true)]
        public Bentley.ProjectWise.PowerShell.Common.User[] InputUser
        {
            get { return this.inputUsers; }
            set { this.inputUsers = value; }
        }
        /// <summary>
        /// Required in every set, and looked up as a key in the list returned by
        /// GetUserListsByName.
        /// </summary>
        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = false,
            HelpMessage = "Group name to add user to.")]
        public string UserList { get; set; }
        private string[] _userNames;
        /// <summary>
        /// Declared without a parameter set, so UserNames is mandatory in every set, not only
        /// alongside names.
        /// </summary>
        [Parameter(Position = 2, Mandatory = true, ValueFromPipeline = false,
        HelpMessage = "User Name for user to be added to group.")]
        public string[] UserNames
        {
            get { return _userNames; }
            set { _userNames = value; }
        }
        protected override void ProcessRecord()
        {
            // Buffer size and the length argument must match.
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
                SortedList<string, PWWrapper.ProjectWiseUserList> projectWiseUserLists = PWWrapper.GetUserListsByName();
                int iUserID = -1;

                // An unknown list name adds nothing and writes neither output nor an error.
                if (projectWiseUserLists.ContainsKey(UserList))
                {
                    int iUserListID = projectWiseUserLists[UserList].ID;
                    // Names take precedence over piped users.
                    if (_userNames != null && _userNames.Length > 0)
                    {
                        SortedList<string, PWWrapper.ProjectWiseUser> ProjectWiseUsers = PWWrapper.GetUsersByName();
                        foreach (string sUserName in _userNames)
                        {
                            // -1 marks an unknown name. It is reported and skipped, and the other
                            // names are still processed.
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

                    // Each member add is attempted separately, and a failure is reported with the
                    // API's last error message.
                    foreach (int item in userIDs)
                    {
                        if (PWWrapper.aaApi_AddUserListMember(iUserListID, 1, item))
                        {
                            WriteVerbose("Successfully added user to group.");
                        }
                        else
                        {
                            Exception ex2 = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                            WriteError(new ErrorRecord(ex2, "Failed to add user to group.",
                                                ErrorCategory.NotSpecified, UserList));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining adds and writes false.
                WriteError(new ErrorRecord(ex, "Failed to add user to group.",
                                    ErrorCategory.NotSpecified, UserNames));
                WriteObject(false);
            }
        }
    }
}
