/*
 * Provides a shared name-based user lookup and a cmdlet that disables ProjectWise user accounts.
 * UserUtility.GetMatchingUsersByName turns wildcard patterns into user records and is also used by
 * the group cmdlet. SetPWUserDisabled resolves its input the same three ways (ids, names or User
 * objects), then calls aaApi_EnableUserAccount with false for each resolved user and writes each
 * outcome to BPSUtilities.WriteLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Bentley.ProjectWise.PowerShell.Common;

namespace DALVERIO
{
    class UserUtility
    {
        /// <summary>
        /// A null array returns all users from GetUsersByDomainAndUsername, and an empty array
        /// returns none. Otherwise each entry is a case-insensitive wildcard pattern tested against
        /// every user's Name. A user matching several patterns is added once per pattern: "j*" and
        /// "*smith" both match "jsmith", giving two entries.
        /// </summary>
        public static List<PWWrapper.ProjectWiseUser> GetMatchingUsersByName(string[] userNames)
        {
            List<PWWrapper.ProjectWiseUser> matchingUsers = new List<PWWrapper.ProjectWiseUser>();
            SortedList<string, PWWrapper.ProjectWiseUser> slUsersByName = PWWrapper.GetUsersByDomainAndUsername();

            if (userNames == null)
                matchingUsers.AddRange(slUsersByName.Values);

            // The ?? guard lets the null case skip the loop once all users have been added.
            foreach (string idName in userNames ?? Enumerable.Empty<string>())
            {
                // Console.WriteLine writes to the host process console, not to a cmdlet output or
                // verbose stream.
                Console.WriteLine("Finding matches for user name \"" + idName + "\".");

                var pattern = new WildcardPattern(idName, WildcardOptions.IgnoreCase);

                foreach (var u in slUsersByName)
                {
                    if (!pattern.IsMatch(u.Value.Name))
                        continue;

                    matchingUsers.Add(u.Value);
                }
            }
            return matchingUsers;
        }
    }

    [Cmdlet(VerbsCommon.Set, "PWUserDisabled", DefaultParameterSetName = "InputUser")]
    public class SetPWUserDisabled : PSCmdlet
    {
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

        /// <summary>
        /// Unknown ids are dropped without a message. A null UserId yields every user, and the
        /// cmdlet would then try to disable each of them.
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
        /// Only each piped User's ID is used to find the current record.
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

            // The account running the session and the user with id 1 are never disabled, whichever
            // way they were selected.
            int iCurrentUser = PWWrapper.aaApi_GetCurrentUserId();

            foreach (var user in users)
            {
                if ((user.ID == iCurrentUser) || (user.ID == 1))
                    continue;

                // A failure logs the code from aaApi_GetLastErrorId next to the user name. A
                // duplicate entry from overlapping name patterns is processed twice.
                if(PWWrapper.aaApi_EnableUserAccount(user.ID, false))
                {
                    BPSUtilities.WriteLog("Disabled user '{0}' OK.", new object[] { user.Name });
                }
                else
                {
                    BPSUtilities.WriteLog("Error disabling user '{0}' {1}.", new object[] { user.Name, PWWrapper.aaApi_GetLastErrorId() });
                }
            }
#pragma warning restore 0168
        }
    }
}
