/*
 * Selects users by any mix of name, id, email and security-provider filters, optionally narrows
 * them to disabled or enabled accounts, and writes them as User objects. ProcessRecord appends the
 * results of every filter given a non-empty array, so the result is a union, and it falls back to
 * all users when no filter was passed. Each distinct user is then turned into a User, with
 * federated identity details taken from two SQL selects over dms_identity and dms_idprovider.
 * Keying by user id removes duplicates and sorts the output by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Management.Automation;
using Bentley.ProjectWise.PowerShell.Common;
using static PWWrapper.PWWrapper;

namespace DALVERIO {
	/// <summary>
	/// No parameter sets are declared, so any mix of filters and switches may be passed together,
	/// each optional and positional.
	/// </summary>
	[Cmdlet(VerbsCommon.Get, "PWUsersByMatch")]
	public class GetPWUsersByMatch : PSCmdlet {

        // The variables to store the argument values.
        // Will have one of these per input name and the set routine will decide which one to use.
        private string[] userNames;
        /// <summary>
        /// Null means the filter was not passed; ProcessRecord skips matching for an empty array
        /// too, but treats it differently for the fallback.
        /// </summary>
        private int[] userIds;
        private string[] emails;
        private string[] secProviders;

        // This is the list of argument names this cmdlet can use.
        [Parameter (Position = 1)]
        public string[] UserName {
            get { return userNames; }
            set { this.userNames = value; }
        }

        // This is the list of argument names this cmdlet can use.
        [Parameter (Position = 2)]
        public int[] UserId {
            get { return userIds; }
            set { this.userIds = value; }
        }

        // This is the list of argument names this cmdlet can use.
        [Parameter (Position = 3)]
        public string[] SecProvider {
            get { return secProviders; }
            set { this.secProviders = value; }
        }

        // This is the list of argument names this cmdlet can use.
        [Parameter (Position = 4)]
        public string[] Email {
            get { return emails; }
            set { this.emails = value; }
        }

        // This is the list of argument names this cmdlet can use.
        [Parameter (Position = 5)]
        public SwitchParameter Disabled {
            get { return (SwitchParameter)bDisabled; }
            set { this.bDisabled = value; }
        }
        /// <summary>
        /// Backing fields start false, so an omitted switch leaves its filter off.
        /// </summary>
        private bool bDisabled = false;

        // This is the list of argument names this cmdlet can use.
        [Parameter (Position =6)]
        public SwitchParameter Enabled {
            get { return (SwitchParameter)bEnabled; }
            set { this.bEnabled = value; }
        }
        private bool bEnabled = false;

		// This is the list of argument names this cmdlet can use.
		[Parameter (Position = 7)]
		public SwitchParameter LastLogin { get; set;	}

		/// <summary>
		/// Constructs a list of user objects matched by unique user id.
		/// </summary>
		/// <returns></returns>
		private System.Collections.Generic.List<PWWrapper.ProjectWiseUser> GetMatchingUsersById() {
			// Here this is also the fallback path: with userIds null, every user in the table is
			// returned.
			System.Collections.Generic.List<PWWrapper.ProjectWiseUser> users = new System.Collections.Generic.List<PWWrapper.ProjectWiseUser>();
			System.Collections.Generic.SortedList<int, PWWrapper.ProjectWiseUser> plist = PWWrapper.GetUsersById();
			if (userIds != null) {
				foreach (int uid in userIds) {
					if (plist.ContainsKey (uid))
						users.Add (plist [uid]);
				}
			} else {
				users.AddRange (plist.Values);
			}
			return users;
		}

		/// <summary>
		/// Constructs a list of user objects matched by user names.
		/// </summary>
		/// <returns></returns>
		private System.Collections.Generic.List<PWWrapper.ProjectWiseUser> GetMatchingUsersByName() {
			// Each pattern is compared case-insensitively with Name across the whole table, e.g.
			// "j*" matches "JSmith". A user matching two patterns is added twice and later
			// deduplicated by id. A pattern that matches nobody writes a non-terminating
			// ObjectNotFound error and processing continues.
			System.Collections.Generic.List<PWWrapper.ProjectWiseUser> users = new System.Collections.Generic.List<PWWrapper.ProjectWiseUser>();
			System.Collections.Generic.SortedList<string, PWWrapper.ProjectWiseUser> plist = PWWrapper.GetUsersByDomainAndUsername();
			if (userNames == null) {
				users.AddRange (plist.Values);
			}
			else {
				foreach (string name in userNames) {
					WriteVerbose ("Finding matches for user name \"" + name + "\".");
					System.Management.Automation.WildcardPattern wildPattern = new System.Management.Automation.WildcardPattern(name , 
						WildcardOptions.IgnoreCase);
					bool nameMatched = false;
					foreach (System.Collections.Generic.KeyValuePair<string, PWWrapper.ProjectWiseUser> pair in plist) {
						if (!wildPattern.IsMatch (pair.Value.Name))
							continue;
						nameMatched = true;
						WriteVerbose ("Found matching user name " + pair.Value.Name);
						users.Add (pair.Value);
					}
					if (!nameMatched)
					{
						WriteError (new ErrorRecord(new ArgumentException("Cannot find user name \"" + name + "\"." ), 
							"UserNameNotFound", ErrorCategory.ObjectNotFound, name));
					}
				}
			}
			return users;
		}

		/// <summary>
		/// Constructs a list of user objects matched by security provider.
		/// </summary>
		/// <returns></returns>
		private System.Collections.Generic.List<PWWrapper.ProjectWiseUser> GetMatchingUsersBySecProvider() {
			// Same scheme as name matching but tested against SecurityProvider, and a pattern with
			// no match stays silent.
			System.Collections.Generic.List<PWWrapper.ProjectWiseUser> users = new System.Collections.Generic.List<PWWrapper.ProjectWiseUser>();
			System.Collections.Generic.SortedList<string, PWWrapper.ProjectWiseUser> plist = PWWrapper.GetUsersByDomainAndUsername();
			if (secProviders == null) {
				users.AddRange (plist.Values);
			}
			else {
				foreach (string prov in secProviders) {
					WriteVerbose ("Finding matches for security provider \"" + prov + "\".");
					System.Management.Automation.WildcardPattern wildPattern = new System.Management.Automation.WildcardPattern(prov , 
						WildcardOptions.IgnoreCase);
					foreach (System.Collections.Generic.KeyValuePair<string, PWWrapper.ProjectWiseUser> pair in plist) {
						if (!wildPattern.IsMatch (pair.Value.SecurityProvider))
							continue;
						WriteVerbose ("Found matching user name " + pair.Value.Name);
						users.Add (pair.Value);
					}
				}
			}
			return users;
		}

		/// <summary>
		/// Constructs a list of user objects matched by email address.
		/// </summary>
		/// <returns></returns>
		private System.Collections.Generic.List<PWWrapper.ProjectWiseUser> GetMatchingUsersByEmail() {
			// Same scheme tested against EMail; matches are reported at debug level and an
			// unmatched pattern stays silent.
			System.Collections.Generic.List<PWWrapper.ProjectWiseUser> users = new System.Collections.Generic.List<PWWrapper.ProjectWiseUser>();
			System.Collections.Generic.SortedList<string, PWWrapper.ProjectWiseUser> plist = PWWrapper.GetUsersByDomainAndUsername();
			if (emails == null) {
				users.AddRange (plist.Values);
			}
			else {
				foreach (string prov in emails) {
					WriteVerbose ("Finding matches for email \"" + prov + "\".");
					System.Management.Automation.WildcardPattern wildPattern = new System.Management.Automation.WildcardPattern(prov , 
						WildcardOptions.IgnoreCase);
					foreach (System.Collections.Generic.KeyValuePair<string, PWWrapper.ProjectWiseUser> pair in plist) {
						if (!wildPattern.IsMatch (pair.Value.EMail))
							continue;
						WriteDebug ("Found matching user name " + pair.Value.Name);
						users.Add (pair.Value);
					}
				}
			}
			return users;
		}
        protected override void ProcessRecord() {
			// Starts empty so that filters given only as empty arrays yield no output.
			System.Collections.Generic.List<PWWrapper.ProjectWiseUser> users = new System.Collections.Generic.List<PWWrapper.ProjectWiseUser> ();
			WriteDebug ("Obtaining the list of matching users.");
            // Name results replace the list instead of appending, so this step must stay first.
            // For example, -UserName a* -Email *@x.org returns users matching either filter.
            if (this.userNames != null) if (this.userNames.Length > 0) users = GetMatchingUsersByName ();
            if (this.userIds != null) if (this.userIds.Length > 0) users.AddRange(GetMatchingUsersById ());
			if (this.emails != null) if (this.emails.Length > 0) users.AddRange (GetMatchingUsersByEmail());
			if (this.secProviders != null) if (this.secProviders.Length > 0) users.AddRange (GetMatchingUsersBySecProvider());

            // If none of the filter parameters was passed in....
            if ((this.userNames == null) && (this.userIds == null) &&
                (this.emails == null) && (this.secProviders == null))
			{
				users = GetMatchingUsersById ();
			}

			// Disabled wins when both switches are set; with neither, users pass through
			// unfiltered.
			if (Disabled) {
				 List<ProjectWiseUser> users2 = users.FindAll((PWWrapper.ProjectWiseUser x) => x.Disabled );
				users = users2;
			}
			else if (Enabled) {
				List<ProjectWiseUser> users2 = users.FindAll((PWWrapper.ProjectWiseUser x) => x.Disabled == false );
				users = users2;
			}
			// Keyed by user id, which drops users found by several filters and makes the output
			// ascend by id.
			System.Collections.Generic.SortedList<int,Bentley.ProjectWise.PowerShell.Common.User> udict = new System.Collections.Generic.SortedList<int, Bentley.ProjectWise.PowerShell.Common.User>();

			// Get the identity information
			System.Data.DataTable dtIds = PWWrapper.CreateDataTableFromSQLSelect (@"select o_userno, o_idpno, o_idname from dms_identity", "Identities");
			System.Collections.Generic.SortedList<int,string> SlUserIdNames = new System.Collections.Generic.SortedList<int, string> ();
			System.Collections.Generic.SortedList<int,int> SlUserIdProviderNos = new System.Collections.Generic.SortedList<int, int> ();
			foreach (System.Data.DataRow dr in dtIds.Rows) {
				if (!SlUserIdNames.ContainsKey((int)dr["o_userno"]))
					SlUserIdNames.Add((int)dr["o_userno"], (string)dr["o_idname"]);
				if (!SlUserIdProviderNos.ContainsKey((int)dr["o_userno"]))
					SlUserIdProviderNos.Add((int)dr["o_userno"], (int)dr["o_idpno"]);
			}

			// Get the provider information.
			System.Data.DataTable dtProv = PWWrapper.CreateDataTableFromSQLSelect (@"select o_idpno, o_idprovider from dms_idprovider", "Providers");
			// Maps provider number to provider name, again keeping the first row for a repeated
			// number.
			System.Collections.Generic.SortedList<int,string> SlProviderNames = new System.Collections.Generic.SortedList<int, string> ();
			foreach (System.Data.DataRow dr in dtProv.Rows) {
				if (!SlProviderNames.ContainsKey((int)dr["o_idpno"]))
					SlProviderNames.Add((int)dr["o_idpno"], (string)dr["o_idprovider"]);
			}

			foreach (ProjectWiseUser user in users) {
				// Logical is the default, so any UserType other than exactly "W" (compared
				// case-sensitively) ends up Logical.
				Bentley.ProjectWise.PowerShell.Common.UserType utype = Bentley.ProjectWise.PowerShell.Common.UserType.Logical;
				if (user.UserType == "" + 'W')
					utype = Bentley.ProjectWise.PowerShell.Common.UserType.Windows;
				else if (user.UserType == "" + 'D')
					utype = Bentley.ProjectWise.PowerShell.Common.UserType.Logical;
				// Built before the duplicate check, so for a repeated id this new object is
				// discarded and the first one stays.
				Bentley.ProjectWise.PowerShell.Common.User outUser = new Bentley.ProjectWise.PowerShell.Common.User (user.ID, user.Name, user.Description, user.EMail, user.SecurityProvider, utype);
				if (!udict.ContainsKey(user.ID))
				{
					// GetLastLogin runs only when LastLogin is set and once per distinct id.
					if (LastLogin)
						outUser.GetLastLogin ();
					// An identity row overrides the W/D type with FederatedIdentity, whatever the
					// stored type was.
					if (SlUserIdNames.ContainsKey(user.ID)) {
						outUser.Type = Bentley.ProjectWise.PowerShell.Common.UserType.FederatedIdentity;
						outUser.Identity = SlUserIdNames [user.ID];
						if (SlUserIdProviderNos.ContainsKey(user.ID)) {
							// A provider number above zero with a known name is required;
							// otherwise IdentityProvider is left unset.
							if (SlUserIdProviderNos [user.ID] > 0) {
								if (SlProviderNames.ContainsKey(SlUserIdProviderNos[user.ID]))
									outUser.IdentityProvider = SlProviderNames [SlUserIdProviderNos [user.ID]];
							}
						}
					}
					udict.Add(user.ID, outUser);
				}
			}

			System.Collections.Generic.List<Bentley.ProjectWise.PowerShell.Common.User> outusers = udict.Values.ToList();
			// Passing true enumerates the list, so each User goes down the pipeline as its own
			// object.
			this.WriteObject (outusers, true);

        }
	}
}
