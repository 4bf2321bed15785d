/*
 * Converts ProjectWise users to federated accounts and records an identity name for each. After
 * checking the connection, it creates a database view over the identity table, or alters it if the
 * create fails, so rows can be written through that view. For each input user it modifies the
 * account and updates the in-memory User object. It then inserts an identity row, or updates the
 * existing one if the insert fails. All input users are written back to the pipeline, including
 * any whose modification failed.
 */
using System.Management.Automation;
using Bentley.ProjectWise.PowerShell.Common;
using System;

namespace DALVERIO
{
    [Cmdlet(VerbsData.Convert, "PWUserToFederated", DefaultParameterSetName = "InputUser")]
    public class ConvertPWUserToFederated : PSCmdlet
    {
        /// <summary>
        /// Mandatory and bound from the pipeline; every user in each bound array is processed.
        /// </summary>
        private Bentley.ProjectWise.PowerShell.Common.User[] inputUsers;
        [Parameter(ParameterSetName = "InputUser",
            Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public Bentley.ProjectWise.PowerShell.Common.User[] InputUser
        {
            get { return this.inputUsers; }
            set { this.inputUsers = value; }
        }
        /// <summary>
        /// When given, this takes precedence over the user's email as the identity name.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipeline = false,
            HelpMessage = "Optional identity name to associate with user account.")]
        public string IdentityName { get; set; }
        /// <summary>
        /// Passed to the modify call only when non-empty; otherwise null is passed.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipeline = false,
            HelpMessage = "Optional new user name to set for user account.")]
        public string NewUserName { get; set; }

        protected override void ProcessRecord()
        {
            // Without a connection, only a log line is written: no error record and no output.
            if (!PWWrapper.CheckConnectionAndWorkingFolder())
            {
                BPSUtilities.WriteLog("Not logged into to a ProjectWise datasource.");
                return;
            }

            // Identity data is held in the dms_identity table; a view over it is used for the insert and update statements.
            string sSQLViewName = "v_dms_identity";
            string sSQLTableName = "dms_identity";
            string sCreateView = String.Format("CREATE VIEW {0} AS SELECT * FROM {1}", sSQLViewName, sSQLTableName);
            if (!PWWrapper.aaApi_ExecuteSqlStatement(sCreateView))
            {
                // if view already exists the create fails, so alter it instead
                sCreateView = String.Format("ALTER VIEW {0} AS SELECT * FROM {1}", sSQLViewName, sSQLTableName);
                // If both CREATE and ALTER fail, false is written and no user is modified.
                if (!PWWrapper.aaApi_ExecuteSqlStatement(sCreateView))
                {
                    Exception ex = new Exception("Error creating database view");
                    WriteError(new ErrorRecord(ex, "Failed to create/update the database view required to set the federated identity value for the specified user.",
                                    ErrorCategory.NotSpecified, IdentityName));
                    WriteObject(false);
                    return;
                }
            }

            if (InputUser != null)
            {
                foreach (Bentley.ProjectWise.PowerShell.Common.User user in InputUser)
                {
                    // Reset for each user, so an empty NewUserName passes null for every user.
                    string sNewUserName = null;
                    if (!string.IsNullOrEmpty(NewUserName))
                        sNewUserName = NewUserName;

                    // When this call fails the user is skipped with no error record, but still
                    // appears in the output.
                    bool bResult = PWWrapper.aaApi_ModifyUserExt(user.ID,
                       "S", string.Empty, sNewUserName, null, null, null);

                    if (bResult)
                    {
                        // User object will not reflect changes to secprovider and user type after running aaApi_ModifyUserExt so need to update locally and set in returned data
                        user.SecProvider = "";
                        user.Type = UserType.Synced;

                        // Priority is IdentityName, then the user's email. With no IdentityName
                        // the email is used; with both, IdentityName wins.
                        string strIdentityName = string.Empty;
                        if (!string.IsNullOrEmpty(user.Email))
                            strIdentityName = user.Email;
                        if (!string.IsNullOrEmpty(IdentityName))
                            strIdentityName = IdentityName;

                        if (!string.IsNullOrEmpty(strIdentityName))
                        {
                            // Single quotes are doubled so the name stays one SQL literal; a'b
                            // becomes 'a''b'.
                            sCreateView = String.Format("INSERT INTO {0} (o_userno, o_idname) VALUES ({1}, '{2}')", sSQLViewName, user.ID, strIdentityName.Replace("'", "''"));
                            if (!PWWrapper.aaApi_ExecuteSqlStatement(sCreateView))
                            {
                                // insert fails if a record already exists, so update it instead
                                sCreateView = String.Format("Update {0} set o_idname='{1}' where o_userno={2}", sSQLViewName, strIdentityName.Replace("'", "''"), user.ID);
                                // An error is written only when both the insert and the update
                                // fail. The account modification already made is not undone.
                                if (!PWWrapper.aaApi_ExecuteSqlStatement(sCreateView))
                                {
                                    Exception ex2 = new Exception(string.Format("Error setting identity name for user '{0}'", user.Name));
                                    WriteError(new ErrorRecord(ex2, "Failed to set the federated identity value for the specified user.",
                                                        ErrorCategory.NotSpecified, strIdentityName));
                                }
                            }
                            else
                            {
                                WriteVerbose("Successfully created new identity record.");
                            }
                        }
                        else
                        {
                            // Reached when neither IdentityName nor an email is set, after the
                            // account was already modified.
                            Exception ex2 = new Exception(string.Format("Identity name for user '{0}' could not be resolved", user.Name));
                            WriteError(new ErrorRecord(ex2, "Failed to set the federated identity value for the specified user.",
                                                ErrorCategory.NotSpecified, strIdentityName));
                        }
                    }
                }
                // Enumerated, so each User is emitted on its own, carrying the locally set
                // SecProvider and Type where the modify succeeded.
                WriteObject(InputUser, true);
            }
        }
    }
}
