using System;
using System.Collections.Generic;
using System.Management.Automation;

namespace DALVERIO
{
    /// <summary>
    /// Cmdlet for assigning Connect user roles to folders, using project wise groups
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "PWUsersToConnectedProjectByGroup")]
    public class AddPWUsersToConnectedProjectByGroup : PSCmdlet
    {
        /// <summary>
        /// Project wise folder path
        /// </summary>
        [Parameter(Position = 0)]
        public string FolderPath { get; set; }

        /// <summary>
        /// Project wise folder Id; if FolderPath not specified
        /// </summary>
        [Parameter(Position = 1)]
        public int FolderId { get; set; }

        /// <summary>
        /// Project wise group name
        /// </summary>
        [Parameter(Position = 2, Mandatory = true)]
        public string Group { get; set; }

        /// <summary>
        /// If true, users will be granted the Document Reviewer role
        /// </summary>
        [Parameter(Position = 3)]
        public SwitchParameter Review
        {
            get => bReview;
            set => bReview = value;
        }

        /// <summary>
        /// If true, users will be granted the Document Issuer role
        /// </summary>
        [Parameter(Position = 4)]
        public SwitchParameter Issue
        {
            get => bIssue;
            set => bIssue = value;
        }

        /// <summary>
        /// If true, users will be granted the Document Recipient role
        /// </summary>
        [Parameter(Position = 5)]
        public SwitchParameter Receive
        {
            get => bReceive;
            set => bReceive = value;
        }

        /// <summary>
        /// If true, users will be granted the Project Administrator role
        /// </summary>
        [Parameter(Position = 6)]
        public SwitchParameter Administrator
        {
            get => bAdmin;
            set => bAdmin = value;
        }

        /// <summary>
        /// Bentley Connect account name used for the service user used for communication with Connect
        /// </summary>
        [Parameter(Position = 7)]
        public string ConnectedProjectUser { get; set; }

        /// <summary>
        /// Bentley Connect account password used for the service user used for communication with Connect
        /// </summary>
        [Parameter(Position = 8)]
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

            // project path or ID

            int ProjectId = 0;

            // FolderPath takes precedence, and FolderId is used only when the path is null or
            // empty. FolderId defaults to 0, which falls into the error branch below.
            if (!string.IsNullOrEmpty(FolderPath))
                ProjectId = PWWrapper.GetProjectNoFromPath(FolderPath);
            else
                ProjectId = FolderId;

            // if no folder or project then error

            if (ProjectId < 1)
            {
                // This goes to the log only, with no error record and no pipeline output.
                BPSUtilities.WriteLog("Valid folder not specified.");
            }
            else
            {
                // get a listing of groups

                int richProjectId = PWWrapper.GetRichProjectId(ProjectId);
                // The folder is mapped to its enclosing rich project, and that rich project's id
                // is what gets the connected id below.
                if (richProjectId > 0)
                {
                    // Group lookup is by exact key match in the sorted list, so the Group name
                    // must match it exactly.
                    SortedList<string, PWWrapper.ProjectWiseGroup> pwGroups = PWWrapper.GetGroupsByName();
                    if (!pwGroups.ContainsKey(Group))
                    {
                        BPSUtilities.WriteLog("Group '{0}' not found.", Group);
                    }
                    else
                    {
                        // Selecting the members fills a buffer that the indexed property reads
                        // below rely on. The count bounds the loop, so a zero or negative count
                        // adds no users.
                        int memberCount = PWWrapper.aaApi_SelectGroupMembers(pwGroups[Group].ID, -1);
                        List<string> emailAddresses = new List<string>();

                        // No other selection call may run inside this loop, because the reads are
                        // by index into the current buffer.
                        for (int indx = 0; indx < memberCount; ++indx)
                        {
                            // Members without an email are skipped.
                            string email = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.EMAIL, indx);
                            if (!string.IsNullOrEmpty(email))
                                emailAddresses.Add(email);
                        }

                        // process the list, if any
                        if (emailAddresses.Count > 0)
                        {
                            // get the connected Id for the project

                            Guid connectedProjectId = ConnectedProjectAdapter.GetConnectedProjectId(richProjectId);

                            // The connected id is looked up on the rich project, not on the folder
                            // id.
                            if (connectedProjectId != default(Guid))
                            {
                                // get the optional password
                                string unsecureConnectedProjectPassword = string.Empty;
                                if (this.ConnectedProjectPassword != null && this.ConnectedProjectPassword.Length > 0)
                                    unsecureConnectedProjectPassword = SecureStringExt.ConvertToUnsecureString(this.ConnectedProjectPassword);

                                ConnectedProjectAdapter.AddUsersToProject(connectedProjectId, emailAddresses, bReview, bIssue, bReceive, bAdmin,
                                    ConnectedProjectUser, unsecureConnectedProjectPassword);
                            }
                            else
                            {
                                // The message names the original folder's path, not the rich
                                // project's path.
                                WriteVerbose(string.Format("Path '{0}' is not in a connected project.", PWWrapper.GetProjectNamePath2(ProjectId)));
                            }
                        }
                        else
                        {
                            // Reported only as verbose output; no grant is attempted.
                            WriteVerbose(string.Format("No users with email in group '{0}'.", Group));
                        }
                    }
                }
                else
                {
                    // This branch means the folder does not sit inside any rich project.
                    WriteVerbose(string.Format("Rich project not found for path '{0}'.", PWWrapper.GetProjectNamePath2(ProjectId)));
                }
            }
        }
    }
}
