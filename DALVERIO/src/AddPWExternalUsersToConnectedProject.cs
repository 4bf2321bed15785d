using System;
using System.Collections.Generic;
using System.Management.Automation;

namespace DALVERIO
{
    /// <summary>
    /// Cmdlet for assigning Connect user roles to folders
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "PWExternalUsersToConnectedProject")]
    public class AddPWExternalUsersToConnectedProject : PSCmdlet
    {
        /// <summary>
        /// Path to folder to associate users with
        /// </summary>
        [Parameter(Position = 0, Mandatory = true)]
        public string FolderPath { get; set; }

        /// <summary>
        /// Comma separated list of Email addresses
        /// </summary>
        [Parameter(Position = 1, Mandatory = true)]
        public string ExternalUsers { get; set; }

        /// <summary>
        /// If true, users will be granted the Document Reviewer role
        /// </summary>
        [Parameter(Position = 2)]
        public SwitchParameter Review
        {
            get => bReview;
            set => bReview = value;
        }

        /// <summary>
        /// If true, users will be granted the Document Issuer role
        /// </summary>
        [Parameter(Position = 3)]
        public SwitchParameter Issue
        {
            get => bIssue;
            set => bIssue = value;
        }

        /// <summary>
        /// If true, users will be granted the Document Recipient role
        /// </summary>
        [Parameter(Position = 4)]
        public SwitchParameter Receive
        {
            get => bReceive;
            set => bReceive = value;
        }

        /// <summary>
        /// If true, users will be granted the Project Administrator role
        /// </summary>
        [Parameter(Position = 5)]
        public SwitchParameter Administrator
        {
            get => bAdmin;
            set => bAdmin = value;
        }

        /// <summary>
        /// Bentley Connect account name used for the service user used for communication with Connect
        /// </summary>
        [Parameter(Position = 6)]
        public string ConnectedProjectUser { get; set; }

        /// <summary>
        /// Bentley Connect account password used for the service user used for communication with Connect
        /// </summary>
        [Parameter(Position = 7)]
        public System.Security.SecureString ConnectedProjectPassword { get; set; }

        #region Privates
        /// <summary>
        /// If true, users will be granted the Document Reviewer role
        /// </summary>
        private bool bReview = false;

        /// <summary>
        /// If true, users will be granted the Document Issuer role
        /// </summary>
        private bool bIssue = false;

        /// <summary>
        /// If true, users will be granted the Document Recipient role
        /// </summary>
        private bool bReceive = false;

        /// <summary>
        /// If true, users will be granted the Project Administrator role
        /// </summary>
        private bool bAdmin = false;
        #endregion

        /// <summary>
        /// This method gets called once for each cmdlet in the pipeline when the pipeline starts executing
        /// </summary>
        protected override void ProcessRecord()
        {
            // the project wise wrapper can be down, initialize it

            ConnectedProjectAdapter.InitializePath();

            // get project number from path

            int ProjectId = PWWrapper.GetProjectNoFromPath(FolderPath);
            if (ProjectId > 0)
            {
                // build an array of emails

                string[] emailAddresses = ExternalUsers.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                List<string> emailsArray = new List<string>();
                // Every address is logged before use, and duplicates are passed on unchanged.
                foreach (string email in emailAddresses)
                {
                    BPSUtilities.WriteLog(email);
                    emailsArray.Add(email);
                }


                // An empty count is only possible when ExternalUsers holds nothing but commas.
                if (emailsArray.Count > 0)
                {
                    // get the connected Id for the project

                    Guid connectedProjectId = ConnectedProjectAdapter.GetConnectedProjectId(ProjectId);

                    // Users are added only when the project already has a connected project;
                    // nothing is created here.
                    if (connectedProjectId != default(Guid))
                    {
                        // get the optional password
                        string unsecureConnectedProjectPassword = string.Empty;
                        if (this.ConnectedProjectPassword != null && this.ConnectedProjectPassword.Length > 0)
                            unsecureConnectedProjectPassword = SecureStringExt.ConvertToUnsecureString(this.ConnectedProjectPassword);

                        // add users to the project
                        ConnectedProjectAdapter.AddUsersToProject(connectedProjectId, emailsArray, bReview, bIssue, bReceive, bAdmin,
                            this.ConnectedProjectUser, unsecureConnectedProjectPassword);
                    }
                    else
                    {
                        // Reported only as verbose output, not as an error record.
                        WriteVerbose(string.Format("Path '{0}' is not a connected project.", FolderPath));
                    }
                }
                else
                {
                    WriteVerbose("No users with email passed.");
                }
            }
            else
            {
                WriteVerbose(string.Format("Path '{0}' not found.", FolderPath));
            }
        }
    }
}
