/*
 * Enables user accounts chosen by id, name or piped User objects. ProcessRecord resolves users per
 * bound parameter set, then calls aaApi_EnableUserAccount for each one except the current user and
 * id 1. Outcomes go only to the BPSUtilities log, with the last error id on failure, and nothing
 * is written to the pipeline. Each piped item reloads the user table from PWWrapper.GetUsersById.
 */
using System;
using System.Management.Automation;
using Bentley.ProjectWise.PowerShell.Common;
using PWWrapper;

namespace DALVERIO {
	/// <summary>
	/// InputUser is the default set, so a positional argument or a piped User binds there.
	/// </summary>
	[Cmdlet(VerbsCommon.Set, "PWUserEnabled",
		DefaultParameterSetName = "InputUser")]
	public class SetPWUserEnabled : PSCmdlet {

        // The variables to store the argument values.
        // Will have one of these per input name and the set routine will decide which one to use.
        private string[] userNames;
        private int[] userIds;
        private Bentley.ProjectWise.PowerShell.Common.User[] inputUsers;

		// The parameter names
        [Parameter(ParameterSetName = "UserName", ValueFromPipeline = true,
            ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
		public string[] UserName {
            get { return userNames; }
            set { this.userNames = value; }
        }

		/// <summary>
		/// Unlike in the list cmdlets, UserId is mandatory within its own set.
		/// </summary>
		[Parameter(ParameterSetName = "UserId",
            Mandatory = true, ValueFromPipeline = true,
            ValueFromPipelineByPropertyName = true, HelpMessage = "The unique id of the user to process.")]
        public int[] UserId {
            get { return userIds; }
            set { this.userIds = value; }
        }

		[Parameter(ParameterSetName = "InputUser", Position = 0,
            Mandatory = true, ValueFromPipeline = true)]
        public Bentley.ProjectWise.PowerShell.Common.User[] InputUser
        {
            get { return inputUsers; }
            set { this.inputUsers = value; }
        }

		private void ChangeUserToLogical(int iUserId, string sUserName)
		{
		}

		/// <summary>
		/// Constructs a list of user objects matched by unique user id.
		/// </summary>
		/// <returns></returns>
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
        /// Constructs a list of user objects matched by the ids of the input users.
        /// </summary>
        /// <returns></returns>
        private System.Collections.Generic.List<PWWrapper.ProjectWiseUser> GetMatchingUsersByInput()
        {
            // Only the ID of each piped User is used for the lookup.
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
                    
				// ThrowTerminatingError ends processing; the return only keeps users definitely
				// assigned for the compiler.
				default:
					ThrowTerminatingError(new ErrorRecord(
						new System.ArgumentException("Bad ParameterSetName"),
						"UnableToAccessUserList", ErrorCategory.InvalidOperation,
						null));
					return;
			}

            // Don't process "admin" or the current user id
            int currentUserId = PWWrapper.aaApi_GetCurrentUserId();
			foreach (PWWrapper.ProjectWiseUser user in users)
			{
                if ((user.ID != currentUserId) && (user.ID != 1))
                {
                    // The second argument is true for enabling; a false result logs the name and
                    // aaApi_GetLastErrorId and the loop continues.
                    if (PWWrapper.aaApi_EnableUserAccount(user.ID, true))
                    {
                        BPSUtilities.WriteLog("Enabled user '{0}' OK.", user.Name);
                    }
                    else
                    {
                        BPSUtilities.WriteLog("Error enabling user '{0}' {1}.", user.Name, PWWrapper.aaApi_GetLastErrorId());
                    }
                }
			}
		}
	}
}
