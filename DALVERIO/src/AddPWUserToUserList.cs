/*
 * Adds users to a user list that is looked up by name. ProcessRecord first resolves the target
 * users from whichever parameter set was bound. Ids and piped User objects are matched against the
 * id-keyed table from PWWrapper.GetUsersById, and names go to UserUtility.GetMatchingUsersByName.
 * It then finds the list in the name-keyed table from GetUserListsByName and adds each user with
 * aaApi_AddUserListMember. Both lookups run again on every ProcessRecord call, so each piped item
 * triggers fresh queries, and failed additions go to the BPSUtilities log rather than the error
 * stream.
 */
using System;
using System.Management.Automation;
using Bentley.ProjectWise.PowerShell.Common;
using PWWrapper;

namespace DALVERIO
{
    /// <summary>
    /// InputUser is the default set, so a positional first argument or a piped User binds there;
    /// UserList names no set, so it is mandatory in all three.
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "PWUserToUserList",
        DefaultParameterSetName = "InputUser")]
    public class AddPWUserToUserList : PSCmdlet
    {
        private string[] userNames;
        private int[] userIds;
        private Bentley.ProjectWise.PowerShell.Common.User[] inputUsers;

        [Parameter(ParameterSetName = "UserName", 
            ValueFromPipeline = true, 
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
        /// Keeps the order of the requested ids and silently drops ids absent from the table; a
        /// repeated id yields the same user twice. With no ids bound, every known user is returned.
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
        /// Only the ID of each incoming User is used, so its other fields are ignored; an id with
        /// no match is skipped without an error.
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
                    
                // ThrowTerminatingError ends the cmdlet, but the compiler cannot tell, so the
                // return keeps users definitely assigned for the code below.
                default:
                    ThrowTerminatingError(new ErrorRecord(
                        new System.ArgumentException("Bad ParameterSetName"),
                        "UnableToAccessUserList", ErrorCategory.InvalidOperation,
                        null));
                    return;
            }
            var userLists = PWWrapper.GetUserListsByName();
            // When the name is not a key of the table, nothing is added and no message is written.
            if (userLists.ContainsKey(this.UserList)) {
                var list_id = userLists[this.UserList].ID;
                foreach (var user in users) {
                    // Arguments are the list id, a constant 1 and the user id; a false result only
                    // logs for that user and the loop goes on to the next.
                    if (PWWrapper.aaApi_AddUserListMember(list_id, 1, user.ID)) {
                        WriteVerbose (String.Format("Added user '{0}' to user list '{1}' OK.",
                            user.Name, this.UserList));
                    }
                    else {
                        BPSUtilities.WriteLog("Error adding user '{0}' to user list '{1}'. Probably already in group.",
                            user.Name, this.UserList);
                    }
                }
            }
        }
    }
}
