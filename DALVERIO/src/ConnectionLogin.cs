using System;
using System.Text;

using System.Management.Automation;
using Newtonsoft.Json.Linq;

namespace DALVERIO
{
    /// <summary>
    /// Login to the ProjectWise adapter
    /// </summary>
    [Cmdlet(VerbsCommon.New, "PWLogin")]
    public class NewPWLogin : PSCmdlet
    {
        /// <summary>
        /// The name of the datasource you want to log into. If none specified, the first one is used.
        /// </summary>
        [Parameter(Position = 0)]
        public string DatasourceName { get; set; }

        /// <summary>
        /// The ProjectWise account to be used for login to the datasource.
        /// </summary>
        [Parameter(Position = 1)]
        public string UserName { get; set; }

        /// <summary>
        /// The ProjectWise account password to be used for login to the datasource.
        /// </summary>
        [Parameter(Position = 2)]
        public System.Security.SecureString Password { get; set; }

        /// <summary>
        /// If true, then use the Project Explorer Interface login dialog
        /// </summary>
        [Parameter(Position = 3)]
        public SwitchParameter UseGui { get; set; }

        /// <summary>
        /// This method gets called once for each cmdlet in the pipeline when the pipeline starts executing
        /// </summary>
        protected override void ProcessRecord()
        {
            // false is written out when an exception or a failed working-folder check leaves this
            // unchanged.
            bool success = false;

            // Any exception is turned into an error record, and the cmdlet still writes the
            // success flag.
            try
            {
                //  if gui
                if (UseGui == true || DatasourceName == null)
                {
                    // The dialog writes the chosen datasource name into this 1024-character
                    // buffer, and the capacity bounds the write.
                    StringBuilder currentDataSourceName = new StringBuilder(1024);

                    // If no datasources are listed, no dialog is shown and nothing is reported;
                    // the output stays false.
                    if (PWWrapper.aaApi_SelectDatasources() > 0)
                    {
                        // Only results of 1 or greater than 2 count as a login; 0, negative values
                        // and 2 are treated as failures below.
                        int result = PWWrapper.aaApi_AdminLoginDlg(PWWrapper.DataSourceType.ALL_DATASOURCES, currentDataSourceName, currentDataSourceName.Capacity, string.Empty, string.Empty);
                        // check login status

                        if (result <= 0 || result == 2)
                        {
                            // login failed
                            WriteError(new ErrorRecord(new Exception("Not connected."), "Not connected.", ErrorCategory.AuthenticationError, null));
                        }
                        else
                        {
                            // login ok
                            WriteVerbose(string.Format("Connected to '{0}' OK.", currentDataSourceName.ToString()));
                            success = true;
                        }
                    }
                }
                else if (DatasourceName != null)
                {
                    // If either the user name or the password is missing, both are sent as null to
                    // attempt SSO.
                    if (UserName == null || Password == null)
                    {
                        // use SSO
                        WriteVerbose(string.Format("Logging in to '{0}' with SSO...", DatasourceName));
                        if (PWWrapper.aaApi_AdminLogin(PWWrapper.DataSourceType.ALL_DATASOURCES, DatasourceName, null, null))
                        {
                            WriteVerbose(string.Format("Logged in OK to '{0}' with SSO", DatasourceName));
                            success = true;
                        }
                        else
                        {
                            WriteError(new ErrorRecord(new Exception(string.Format("Error logging in to '{0}' {1}", DatasourceName, PWWrapper.aaApi_GetLastErrorId())),
                                string.Format("Error logging in to '{0}' {1}", DatasourceName, PWWrapper.aaApi_GetLastErrorId()), ErrorCategory.AuthenticationError, null));
                        }
                    }
                    else
                    {
                        // normal login
                        WriteVerbose(string.Format("Logging in to '{0}'...", DatasourceName));
                        // The plain password is passed straight into the login call and is not
                        // kept in a local.
                        if (PWWrapper.aaApi_AdminLogin(PWWrapper.DataSourceType.ALL_DATASOURCES, DatasourceName, UserName, SecureStringExt.ConvertToUnsecureString(Password)))
                        {
                            WriteVerbose(string.Format("Logged in OK to '{0}'", DatasourceName));
                            success = true;
                        }
                        else
                        {
                            WriteError(new ErrorRecord(new Exception(string.Format("Error logging in to '{0}' {1}", DatasourceName, PWWrapper.aaApi_GetLastErrorId())),
                                string.Format("Error logging in to '{0}' {1}", DatasourceName, PWWrapper.aaApi_GetLastErrorId()), ErrorCategory.AuthenticationError, null));
                        }
                    }
                }

                // A login counts as usable only if the working-folder check passes.
                if (success)
                {
                    // Live login or interactive SS3 profile, Check if working folder exists for the end user
                    if (PWWrapper.CheckConnectionAndWorkingFolder())
                    {
                        WriteVerbose("Working folder exists.");

                        // see if this is a service account, just say ADMIN
                        System.Environment.SetEnvironmentVariable("DALVERIO_Session_Type", "ADMIN", EnvironmentVariableTarget.Process);
                    }
                    else
                    {
                        success = false;
                        // In the message, {1} is the user and {0} is the datasource, and the user
                        // shows as "SSO" when no name was given. DatasourceName is null after a
                        // dialog login, so the datasource appears blank there.
                        WriteError(new ErrorRecord(new Exception(string.Format("Working folder does not exist and could not be created for user '{1}' on datasource '{0}'.",
                            DatasourceName, string.IsNullOrEmpty(UserName) ? "SSO" : UserName)), string.Format("Working folder does not exist and could not be created for user '{1}' on datasource '{0}'.",
                            DatasourceName, string.IsNullOrEmpty(UserName) ? "SSO" : UserName), ErrorCategory.AuthenticationError, null));
                    }
                }
            }
            catch (Exception pwLoginError)
            {
                WriteError(new ErrorRecord(pwLoginError, "Error occurred while connecting to ProjectWise.", ErrorCategory.AuthenticationError, null));
            }

            WriteObject(success);
        }
    }

    /// <summary>
    /// log out of ProjectWise explorer
    /// </summary>
    [Cmdlet(VerbsCommon.Undo, "PWLogin")]
    public class UndoPWLogin : PSCmdlet
    {
        /// <summary>
        /// This method gets called once for each cmdlet in the pipeline when the pipeline starts executing
        /// </summary>
        protected override void ProcessRecord()
        {
            // This 256-character buffer bounds the active datasource name that is read back.
            StringBuilder dsName = new StringBuilder(256);
            // With no active datasource, nothing is logged out and nothing is written to the
            // pipeline.
            if (PWWrapper.aaApi_GetActiveDatasourceName(dsName, dsName.Capacity))
            {
                BPSUtilities.WriteLog("Logging out of '{0}'...", dsName.ToString());

                PWWrapper.aaApi_LogoutByHandle(PWWrapper.aaApi_GetActiveDatasource() );

                BPSUtilities.WriteLog("Logged out of '{0}'", dsName.ToString());

                System.Environment.SetEnvironmentVariable("DALVERIO_Session_Type", "", EnvironmentVariableTarget.Process);

                WriteObject(true);
            }
        }
    }
}
