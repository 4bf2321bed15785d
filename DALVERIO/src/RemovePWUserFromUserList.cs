/*
 * Removes users from a user list that is looked up by name. ProcessRecord resolves the target
 * users per bound parameter set. Ids and piped User objects are matched against the id-keyed table
 * from PWWrapper.GetUsersById, and names go to UserUtility.GetMatchingUsersByName. It then looks
 * up the list in GetUserListsByName and calls aaApi_RemoveUserListMember for each user. Every
 * pipeline item repeats both lookups, and failures are logged through BPSUtilities rather than
 * written as errors.
 */
using System;
using System.Management.Automation;
using Bentley.ProjectWise.PowerShell.Common;
using PWWrapper;

namespace DALVERIO
{
    /// <summary>
    /// The default set is InputUser, so a positional first argument or piped User binds there;
    /// UserList belongs to every set and is mandatory in each.
    /// </summary>
    [Cmdlet(VerbsCommon.Remove, "PWUserFromUserList",
        DefaultParameterSetName = "InputUser")]
    public class RemovePWUserFromUserList : PSCmdlet
    {
        private string[] userNames;
        private int[] userIds;
        private Bentley.ProjectWise.PowerShell.Common.User[] inputUsers;

        [Parameter(ParameterSetName = "UserName", ValueFromPipeline = true,
            ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        public string[] UserName {
            get { return userNames; }
            set { this.userNames = value; }
        }

        [Parameter(ParameterSetName = "UserId", ValueFromPipeline = true,
            ValueFromPipelineByPropertyName = true)]
        public int[] UserId {
            get { return userIds; }
            set { this.userIds = value;}
        }

        [Parameter(ParameterSetName = "InputUser", Position = 0,
            Mandatory = true, ValueFromPipeline = true)]
        public Bentley.ProjectWise.PowerShell.Common.User[] InputUser
        {
            get { return inputUsers; }
            set { this.inputUsers = value; }
        }
        [Parameter(Position = 1, Mandatory = true)]
        public string UserList { get ; set ; }

        /// <summary>
        /// Preserves the order of the requested ids and skips unknown ones without a message;
        /// duplicate ids repeat the user. With no ids bound, the whole table is returned.
        /// </summary>
        private System.Collections.Generic.List<PWWrapper.ProjectWiseUser> GetMatchingUsersById()
        {
            System.Collections.Generic.List<PWWrapper.ProjectWiseUser> users = new System.Collections.Generic.List<PWWrapper.ProjectWiseUser>();
            System.Collections.Generic.SortedList<int, PWWrapper.ProjectWiseUser> plist = PWWrapper.GetUsersById();
            if (userIds != null)
            {
                foreach (int uid in userIds)
                {
                    if (plist.ContainsKey(uid))
                        users.Add(plist[uid]);
                }
            }
            else
            {
                users.AddRange(plist.Values);
            }
            return users;
        }

        /// <summary>
        /// Matching uses only each incoming User's ID; any other data on the piped object plays no
        /// part.
        /// </summary>
        private System.Collections.Generic.List<PWWrapper.ProjectWiseUser> GetMatchingUsersByInput()
        {
            System.Collections.Generic.List<PWWrapper.ProjectWiseUser> users = new System.Collections.Generic.List<PWWrapper.ProjectWiseUser>();
            System.Collections.Generic.SortedList<int, PWWrapper.ProjectWiseUser> plist = PWWrapper.GetUsersById();
            if (inputUsers != null)
            {
                foreach (var user in inputUsers)
                {
                    if (plist.ContainsKey(user.ID))
                        users.Add(plist[user.ID]);
                }
            }
            else
            {
                users.AddRange(plist.Values);
            }
            return users;
        }
        protected override void ProcessRecord() {
            WriteDebug ("Obtaining the list of matching users.");
            System.Collections.Generic.List<PWWrapper.ProjectWiseUser> users;
            switch (this.ParameterSetName ) {
                case "UserId":
                    users = GetMatchingUsersById();
                    break;
                case "UserName":
                    users = UserUtility.GetMatchingUsersByName(this.userNames);
                    break;
                case "InputUser":
                    users = GetMatchingUsersByInput();
                    break;
                    
                // ThrowTerminatingError stops the cmdlet, and the return satisfies the compiler's
                // definite-assignment check on users.
                default:
                    ThrowTerminatingError(new ErrorRecord(
                        new System.ArgumentException("Bad ParameterSetName"),
                        "UnableToAccessUserList", ErrorCategory.InvalidOperation,
                        null));
                    return;
            }
            var userLists = PWWrapper.GetUserListsByName();
            // An unknown list name means no user is removed and nothing is reported.
            if (userLists.ContainsKey(this.UserList)) {
                var list_id = userLists[this.UserList].ID;
                foreach (var user in users) {
                    // Called with the list id, a constant 1 and the user id; a false result is
                    // logged for that user and the loop continues.
                    if (PWWrapper.aaApi_RemoveUserListMember(list_id, 1, user.ID)) {
                        WriteVerbose (String.Format("Removed user '{0}' from user list '{1}' OK.",
                            user.Name, this.UserList));
                    }
                    else {
                        BPSUtilities.WriteLog("Error removing user '{0}' to user list '{1}'. Probably already in group.",
                            user.Name, this.UserList);
                    }
                }
            }
        }
    }
}
