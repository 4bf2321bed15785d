/*
 * Sets whether each piped user draws licensing from the client or the server. With -UseClient the
 * UseClientLicense setting is written as 1, otherwise 0. Users whose update succeeds are written
 * to the pipeline, and exceptions are logged, not rethrown.
 */
using System;
using System.Management.Automation;
using PWWrapper;

namespace DALVERIO {
	[Cmdlet(VerbsCommon.Set, "PWUserLicenseSource",
		DefaultParameterSetName = "InputUsers")]
	public class SetPWUserLicenseSource : PSCmdlet {

		/// <summary>
		/// Starts as a one-element array holding null, which the null check in ProcessRecord
		/// filters out when nothing was bound.
		/// </summary>
		private Bentley.ProjectWise.PowerShell.Common.User[] inputUsers = new Bentley.ProjectWise.PowerShell.Common.User[1];

		[Parameter (ParameterSetName = "InputUsers", Position = 0,
		            Mandatory = true, ValueFromPipeline = true)]
		public Bentley.ProjectWise.PowerShell.Common.User[] InputUsers
		{
			get { return inputUsers; }
			set { this.inputUsers = value; }
		}

		[Parameter]
		public SwitchParameter UseClient { get; set; }
		protected override void ProcessRecord() {

			System.Collections.Generic.List<Bentley.ProjectWise.PowerShell.Common.User> refusers = new System.Collections.Generic.List<Bentley.ProjectWise.PowerShell.Common.User>();

			try { 
				if (InputUsers != null) {
					if (InputUsers.Length > 0) {
						// Only the first element is tested; when it is null, the whole batch is
						// skipped.
						if (InputUsers[0] != null) {
							refusers.AddRange (InputUsers);
						}
					}
				}
			}
			catch (Exception ref_ex) {
				BPSUtilities.WriteLog ("Error: {0}\n{1}", ref_ex.Message, ref_ex.StackTrace);
			}

			try {

				System.Collections.Generic.List<Bentley.ProjectWise.PowerShell.Common.User> updated_users = new System.Collections.Generic.List<Bentley.ProjectWise.PowerShell.Common.User> ();
                foreach (Bentley.ProjectWise.PowerShell.Common.User user in refusers) {
                    // The same value applies to every user in the batch; a false result goes to
                    // the console and that user is left out of the output.
                    if (PWWrapper.aaApi_SetUserNumericSettingByUser(user.ID, (int)PWWrapper.UserSetting.UseClientLicense, (UseClient == true) ? 1 : 0)) {
                        WriteVerbose (String.Format ("Set licensing source for user '{0}' to {1}", user.Name, (UseClient == true) ? "client" : "server"));
                        updated_users.Add (user);
                    } else {
                        System.Console.WriteLine (String.Format ("Error setting licensing for user '{0}' to {1}", user.Name, (UseClient == true) ? "client" : "server"));
                    }
				}

				WriteVerbose ("Successfully updated these users...");
				// Passing true sends each updated User down the pipeline separately.
				WriteObject(updated_users.ToArray(), true);
			}
			catch (Exception ex) {
				BPSUtilities.WriteLog ("Error: {0}\n{1}", ex.Message, ex.StackTrace);
			}
		}
	}
}
