using System;
using System.Management.Automation;
using Bentley.ProjectWise.PowerShell.Common;
using PWWrapper;

namespace DALVERIO {
	/// <summary>
	/// Rename user.
	/// 
	/// Modify the user name and the domain.
	/// </summary>
	[Cmdlet(VerbsCommon.Set, "PWUserNewNameAndDomain") ]
	public class SetPWUserNewNameAndDomain : PSCmdlet {
        // This is the list of argument names this cmdlet can use.
        [Parameter (Position = 0, Mandatory = true)]
		public string UserName { get; set ; }

        // This is the current domain of the user.
        [Parameter (Position = 1, Mandatory = true)]
		public string Domain { get; set ; }

        // This is the new user name.
        [Parameter (Position = 2, Mandatory = true)]
		public string NewUserName { get; set ; }

        // This is the new domain.
        [Parameter (Position = 3)]
		public string NewDomain { get; set ; }

		// This is the switch that indicates we need to convert the user to logical.
		[Parameter(Position = 4)]
		public SwitchParameter ChangeToLogical {
			get { return (SwitchParameter)bChangeToLogical; }
			set { this.bChangeToLogical = value; }
		}
		bool bChangeToLogical = false;

		// The password prefix if changing user to logical type.
		[Parameter(Position = 5)]
		public string PasswordPrefix { get; set;	}

		/// <summary>
		/// Changes a user from a specific Windows User to a Logical User.
		/// </summary>
		/// <param name="iUserId"></param>
		private void ChangeUserToLogical(int iUserId, string sNewUserName, string sOldUserName)
		{ 
			if (!PWWrapper.aaApi_ModifyUserExt (iUserId, "D", "", sNewUserName, String.Format ("{0}&{1}", this.PasswordPrefix, sNewUserName.ToLower ()), null, null)) {
				WriteError (new ErrorRecord (new Exception (String.Format ("Error changing user '{0}' to Logical User. Is Admin login?", sOldUserName)), "Error changing user", ErrorCategory.SecurityError, null));
			} else {
				WriteVerbose (String.Format ("Changed user '{0}' to logical", sNewUserName));
			}
		}

		/// <summary>
		/// Only users of type "w" whose provider equals Domain are changed. Both comparisons ignore
		/// case.
		/// </summary>
		protected override void ProcessRecord() {
			// loop through all the users with this name
			int l_users = PWWrapper.aaApi_SelectUsersByProp (this.UserName, null, null);
			// The user cursor is indexed from 0 to l_users - 1. A count of 0 or less changes
			// nothing.
			for  (int i=0; i < l_users; i++) {
				string security_provider = PWWrapper.aaApi_GetUserStringProperty (PWWrapper.UserProperty.SecurityProviders, i);
				string user_type = PWWrapper.aaApi_GetUserStringProperty (PWWrapper.UserProperty.UserType, i);
				if (user_type.ToLower () == "w" && security_provider.ToLower () == Domain.ToLower ()) {
					int iUserId = PWWrapper.aaApi_GetUserId (i);
					if (this.ChangeToLogical) {
						this.ChangeUserToLogical (iUserId, this.NewUserName, this.UserName);
					} else {
						// With no new domain given, the current domain is kept. This assignment
						// writes to the bound parameter, so it persists across records.
						if (String.IsNullOrEmpty (NewDomain))
							NewDomain = Domain;
						// Passing null for the type and password fields leaves those unchanged on
						// the account.
						if (!PWWrapper.aaApi_ModifyUserExt (iUserId, null, NewDomain, NewUserName, null, null, null)) {
							BPSUtilities.WriteLog ("Error modifying user '{0}' {1}", UserName,
							                       PWWrapper.aaApi_GetLastErrorId());
						} else {
							BPSUtilities.WriteLog ("Reset user '{0}' to '{1}\\{2}' OK", UserName, NewDomain, NewUserName);
						}
					}
				}
			}
		}
	}
}
