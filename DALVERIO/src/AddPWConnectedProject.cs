using System;
using System.Collections.Generic;
using System.Management.Automation;
using static DALVERIO.CommonTypes;

namespace DALVERIO
{
    /// <summary>
    /// Cmdlet for creating a Connected Project - based on existing ProjectWise project folders; or if no input, create a new project
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "PWConnectedProject", DefaultParameterSetName = "InputFolder")]
    public class AddPWConnectedProject : Cmdlet
    {
        /// <summary>
        /// Input folder paths, or project Ids
        /// </summary>
        [Parameter(ParameterSetName = "InputFolder", Position = 0, ValueFromPipeline = true)]
        public ProjectWiseFolder[] InputFolder
        {
            get => inputFolders;
            set => inputFolders = value;
        }

        /// <summary>
        /// Connected Project Name; required, but in the case of converting existing projectwise
        /// folders, a name will be provided if not supplied
        /// </summary>
        [Parameter(Position = 1, Mandatory = true)]
        public string ConnectedProjectName { get; set; }

        /// <summary>
        /// Connected Project Number; if not supplied, a unique string will be generated
        /// </summary>
        [Parameter(Position = 2)]
        public string ConnectedProjectNumber { get; set; }

        /// <summary>
        /// Connected Project Location
        /// </summary>
        [Parameter(Position = 3)]
        public string Location { get; set; }

        /// <summary>
        /// Connected Project Classification, Asset Type
        /// </summary>
        [Parameter(Position = 4)]
        public string AssetType { get; set; }

        /// <summary>
        /// Connected Project Classification, Industry
        /// </summary>
        [Parameter(Position = 5)]
        public string Industry { get; set; }

        /// <summary>
        /// Include a time stamp for the project name
        /// </summary>
        [Parameter(Position = 6)]
        public SwitchParameter MakeUnique
        {
            get => bMakeUnique;
            set => bMakeUnique = value;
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
        /// Project wise input folders
        /// </summary>
        private ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];

        /// <summary>
        /// If true, then timestamp will be appended to new connected project name
        /// </summary>
        private bool bMakeUnique = false;
        #endregion

        /// <summary>
        /// This method gets called once for each cmdlet in the pipeline when the pipeline starts executing
        /// </summary>
        protected override void ProcessRecord()
        {
            // the project wise wrapper can be down, initialize it

            ConnectedProjectAdapter.InitializePath();

            // setup the properties

            Dictionary<string, string> properties = new Dictionary<string, string>();
            // Location is the only entry ever put in the properties; AssetType and Industry are
            // accepted but never read here.
            if (!string.IsNullOrEmpty(Location))
                properties.Add("Location", Location);

            // is there any input record?

            bool bFileFolderPathInput = false;
            // A null or empty InputFolder means the cmdlet falls through and creates a brand-new
            // connected project instead.
            if (InputFolder != null)
                if (InputFolder.Length > 0)
                {
                    // Folders that are null, have no positive ProjectID or are not rich projects
                    // are skipped, and they do not count as input. If every folder is skipped, a
                    // fresh project is created as though nothing was piped in.
                    foreach (ProjectWiseFolder pwFolder in InputFolder)
                        if (pwFolder != null && pwFolder.ProjectID > 0 && pwFolder.IsRichProject)
                        {
                            // yes, input
                            bFileFolderPathInput = true;

                            // if the project already exists as a connected project, just return it

                            Guid ConnectedId = ConnectedProjectAdapter.GetConnectedProjectId(pwFolder.ProjectID);
                            // The empty Guid means the project has no connected project yet, so
                            // only then is a new one created and associated. Otherwise the
                            // existing id is returned unchanged.
                            if (ConnectedId == default(Guid))
                            {
                                // get the optional password
                                string unsecureConnectedProjectPassword = string.Empty;
                                // The password stays empty unless a non-empty SecureString was
                                // supplied; the empty string is passed through to the adapter as
                                // is.
                                if (this.ConnectedProjectPassword != null && this.ConnectedProjectPassword.Length > 0)
                                    unsecureConnectedProjectPassword = SecureStringExt.ConvertToUnsecureString(this.ConnectedProjectPassword);

                                ConnectedId = ConnectedProjectAdapter.AssociatePWProjectWithNewConnectProject(
                                    pwFolder.ProjectID,
                                    this.ConnectedProjectUser,
                                    unsecureConnectedProjectPassword,
                                    ConnectedProjectName,
                                    ConnectedProjectNumber,
                                    properties, 
                                    bMakeUnique);
                            }
                            else
                            {
                                // already a connected project
                                BPSUtilities.WriteLog("'{0}' already has a Connected Project", PWWrapper.GetProjectNamePath2(pwFolder.ProjectID));
                            }
                            // One Guid is written for each qualifying folder, whether it was newly
                            // created or already existed.
                            WriteObject(ConnectedId);
                        }
                }

            // if no input, then there is no source PW project for this connected project, so create one from scratch
            if (!bFileFolderPathInput)
            {
                // Because the parameter is mandatory this default only covers values that bind to
                // empty.
                if (string.IsNullOrEmpty(ConnectedProjectName))
                    ConnectedProjectName = string.Format("From PowerShell");
                // With MakeUnique the name gets a suffix, e.g. "Site A" becomes "Site A
                // (2024-05-01 13:45:10)". Two calls in the same second produce the same name.
                if (bMakeUnique)
                    ConnectedProjectName = ConnectedProjectName + string.Format(" ({0})", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                // MakeUnique also replaces any supplied number. It becomes the timestamp, an
                // underscore and ten random characters from GetRandomString.
                if (string.IsNullOrEmpty(ConnectedProjectNumber)||bMakeUnique)
                    ConnectedProjectNumber = string.Format("{0}_{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ConnectedProjectAdapter.GetRandomString(10));

                // get the optional password
                string unsecureConnectedProjectPassword = string.Empty;
                if (ConnectedProjectPassword != null && ConnectedProjectPassword.Length > 0)
                    unsecureConnectedProjectPassword = SecureStringExt.ConvertToUnsecureString(ConnectedProjectPassword);

                // This path runs only when no folder qualified. Nothing in this path uses
                // MakeUnique other than the name and number changes above.
                Guid ConnectedId = ConnectedProjectAdapter.CreateProject(ConnectedProjectName, ConnectedProjectNumber, properties, true, false, false,
                    ConnectedProjectUser, unsecureConnectedProjectPassword);

                // return the result
                WriteObject(ConnectedId);
            }
        }
    }
}
