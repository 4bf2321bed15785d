using System;
using System.Collections.Generic;
using System.Management.Automation;
using Bentley.ProjectWise.PowerShell.Common;
using static DALVERIO.CommonTypes;

namespace DALVERIO
{
    /// <summary>
    /// Cmdlet for assigning Connect user roles to folders
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "PWUsersToConnectedProject", DefaultParameterSetName = "InputUsers")]
    public class AddPWUsersToConnectedProject : PSCmdlet
    {
        /// <summary>
        /// Input user objects
        /// </summary>
        private User[] inputUsers;

        /// <summary>
        /// Input user objects to add to connected
        /// </summary>
        [Parameter(ParameterSetName = "InputUsers", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public User[] InputUsers
        {
            get => inputUsers;
            set => inputUsers = value; 
        }

        /// <summary>
        /// Path to folder to associate users with
        /// </summary>
        [Parameter(Position = 0, Mandatory = true)]
        public string FolderPath { get; set; }

        /// <summary>
        /// If true, users will be granted the Document Reviewer role
        /// </summary>
        [Parameter(Position = 1)]
        public SwitchParameter Review
        {
            get => bReview;
            set => bReview = value;
        }

        /// <summary>
        /// If true, users will be granted the Document Issuer role
        /// </summary>
        [Parameter(Position = 2)]
        public SwitchParameter Issue
        {
            get => bIssue;
            set => bIssue = value; 
        }

        /// <summary>
        /// If true, users will be granted the Document Recipient role
        /// </summary>
        [Parameter(Position = 3)]
        public SwitchParameter Receive
        {
            get => bReceive;
            set => bReceive = value; 
        }

        /// <summary>
        /// If true, users will be granted the Project Administrator role
        /// </summary>
        [Parameter(Position = 4)]
        public SwitchParameter Administrator
        {
            get => bAdmin;
            set => bAdmin = value; 
        }

        /// <summary>
        /// Bentley Connect account name used for the service user used for communication with Connect
        /// </summary>
        [Parameter(Position = 5)]
        public string ConnectedProjectUser { get; set; }

        /// <summary>
        /// Bentley Connect account password used for the service user used for communication with Connect
        /// </summary>
        [Parameter(Position = 6)]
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

            // InputUsers is the default and only named set, so this check holds whenever the
            // cmdlet binds.
            if (this.ParameterSetName == "InputUsers")
            {
                // get project number from path

                int ProjectId = PWWrapper.GetProjectNoFromPath(FolderPath);
                // A non-positive id from the path lookup means the folder was not found. This is
                // reported only through verbose output and is not an error.
                if (ProjectId > 0)
                {
                    // build an array of emails

                    List<string> emailAddresses = new List<string>();
                    // This reads the backing field, which is the same array as InputUsers. Each
                    // pipeline record re-enters ProcessRecord with its own batch.
                    foreach (Bentley.ProjectWise.PowerShell.Common.User user in inputUsers)
                    {
                        // Users with no email are dropped silently, because roles are granted by
                        // email address only.
                        if (!string.IsNullOrEmpty(user.Email)) emailAddresses.Add(user.Email);
                    }

                    // If no one has an email, the connected project lookup and the grant are both
                    // skipped.
                    if (emailAddresses.Count > 0)
                    {
                        // get the connected Id for the project

                        Guid connectedProjectId = ConnectedProjectAdapter.GetConnectedProjectId(ProjectId);

                        // The id comes from the project number of FolderPath as given; there is no
                        // rich-project lookup, unlike the by-group cmdlet.
                        if (connectedProjectId != default(Guid))
                        {
                            // get the optional password
                            string unsecureConnectedProjectPassword = string.Empty;
                            if (this.ConnectedProjectPassword != null && this.ConnectedProjectPassword.Length > 0)
                                unsecureConnectedProjectPassword = SecureStringExt.ConvertToUnsecureString(this.ConnectedProjectPassword);

                            // add users to the project
                            ConnectedProjectAdapter.AddUsersToProject(connectedProjectId, emailAddresses, bReview, bIssue, bReceive, bAdmin, 
                                ConnectedProjectUser, unsecureConnectedProjectPassword);
                        }
                        else
                        {
                            // All failure branches in this cmdlet use WriteVerbose, so without
                            // -Verbose the caller sees no output at all.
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
}
