/*
 * Implements a PowerShell cmdlet that adds ProjectWise users to a named group. Each pipeline
 * record is resolved to a list of PWWrapper.ProjectWiseUser entries according to the active
 * parameter set: ids, wildcard names through UserUtility, or piped User objects. The group name is
 * then looked up in the map from PWWrapper.GetGroupsByName, and aaApi_AddUserToGroup is called
 * once per user. Successes go to the verbose stream and failures to BPSUtilities.WriteLog.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using Bentley.ProjectWise.PowerShell.Common;

namespace DALVERIO
{
    /// <summary>
    /// InputUser is the default set, so a User object piped in without a parameter name binds to
    /// InputUser. GroupName belongs to no set, so it is required in all three.
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "PWUserToGroup", DefaultParameterSetName = "InputUser")]
    public class AddPWUserToGroup : PSCmdlet
    {
        /// <summary>
        /// Each entry is a wildcard pattern that UserUtility.GetMatchingUsersByName matches
        /// case-insensitively against user names.
        /// </summary>
        [Parameter(ParameterSetName = "UserName",
                   ValueFromPipeline = true,
                   ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty()]
        public string[] UserName { get; set; }

        [Parameter(ParameterSetName = "UserId",
                   Mandatory = true,
                   ValueFromPipeline = true,
                   ValueFromPipelineByPropertyName = true,
                   HelpMessage = "The unique id of the user to process.")]
        public int[] UserId { get; set; }

        [Parameter(ParameterSetName = "InputUser",
                   Position = 0,
                   Mandatory = true,
                   ValueFromPipeline = true)]
        public Bentley.ProjectWise.PowerShell.Common.User[] InputUser { get; set; }

        [Parameter(Position = 1, Mandatory = true)]
        public String GroupName { get; set; }

        /// <summary>
        /// Maps each requested id to its user record. Ids not in the user list are dropped without
        /// a message, so ids 5 and 999 with only 5 present yield one user. With UserId null, the
        /// whole user list is returned.
        /// </summary>
        private List<PWWrapper.ProjectWiseUser> GetMatchingUsersById()
        {
            List<PWWrapper.ProjectWiseUser> matchingUsers = new List<PWWrapper.ProjectWiseUser>();
            SortedList<int, PWWrapper.ProjectWiseUser> slUsersById = PWWrapper.GetUsersById();

            if (UserId != null)
            {
                foreach (var idNumber in UserId)
                {
                    if (slUsersById.ContainsKey(idNumber))
                        matchingUsers.Add(slUsersById[(int)idNumber]);
                }
            }
            else
            {
                matchingUsers.AddRange(slUsersById.Values);
            }

            return matchingUsers;
        }

        /// <summary>
        /// Same lookup as GetMatchingUsersById, but keyed on each piped User's ID. Only the input
        /// object's ID matters, not its other properties.
        /// </summary>
        private List<PWWrapper.ProjectWiseUser> GetMatchingUsersByInput()
        {
            List<PWWrapper.ProjectWiseUser> matchingUsers = new List<PWWrapper.ProjectWiseUser>();
            SortedList<int, PWWrapper.ProjectWiseUser> slUsersById = PWWrapper.GetUsersById();

            if (InputUser != null)
            {
                foreach (var user in InputUser)
                {
                    if (slUsersById.ContainsKey(user.ID))
                        matchingUsers.Add(slUsersById[(int)user.ID]);
                }
            }
            else
            {
                matchingUsers.AddRange(slUsersById.Values);
            }

            return matchingUsers;
        }

        protected override void ProcessRecord()
        {
#pragma warning disable 0168, 0219
            // Get the list of users based on the parameter set

            WriteDebug("Obtaining the list of matching users.");

            List<PWWrapper.ProjectWiseUser> users;
            // ParameterSetName decides which source is read. The default branch stops the pipeline
            // with a terminating error instead of going on with no list.
            switch (ParameterSetName)
            {
                case "UserId":
                    users = GetMatchingUsersById();
                    break;
                case "UserName":
                    users = UserUtility.GetMatchingUsersByName(UserName);
                    break;
                case "InputUser":
                    users = GetMatchingUsersByInput();
                    break;
                default:
                    ThrowTerminatingError(new ErrorRecord(new ArgumentException("Bad ParameterSetName"),
                    "UnableToAccessUserList", ErrorCategory.InvalidOperation, null));
                    return;
            }

            // If GroupName is not a key of this map, the loop is skipped and the cmdlet ends with
            // no output and no log entry.
            SortedList<string, PWWrapper.ProjectWiseGroup> name2Group = PWWrapper.GetGroupsByName();

            if (name2Group.ContainsKey(this.GroupName))
            {
                var sgId = name2Group[this.GroupName].ID;
                foreach (var user in users)
                {
                    // A false return is logged and the loop goes on, so one failing user does not
                    // stop the rest.
                    if (PWWrapper.aaApi_AddUserToGroup(sgId, user.ID))
                        WriteVerbose(String.Format("Added user '{0}' to group '{1}' OK.", user.Name, this.GroupName));
                    else
                        BPSUtilities.WriteLog("Error adding user '{0}' to group '{1}'. Probably already in group.", new object[] { user.Name, this.GroupName });
                }
            }
#pragma warning restore 0168
        }
    }
}
