using System;
using System.Text;
using System.Management.Automation;

namespace DALVERIO
{
    /// <summary>
    /// <para type="synopsis">Adds a set file to an existing .ips file.</para>
    /// <para type="description">This command will add a set file to an existing .ips file. You can specify all document
    /// plots in the .ips file or a specific document plot by its name.</para>
    /// <para type="examples">
    /// <para>Add the IPlotSetFile(s) to all document plots in the IPlot source file.</para>
    /// <para>PS C:\</para>
    /// <code>Add-PWIPlotSetFile -IPSFolderPath "Datasource:ProcessingDirectory\Test" -IPSFileName "Generic Example (multi-sheet).ips" -SetFileFolderPath "Datasource:ProcessingDirectory\Test" -SetFileName "Example.set" -PlotFileName "Sheet_1" -AllPlots "$true"</code>
    /// </para>
    /// <para>Add an IPlotSetFile to a specific document plot.</para>
    /// <para>PS C:\</para>
    /// <code>Add-PWIPlotSetFile -IPSFolderPath "Datasource:ProcessingDirectory\Test" -IPSFileName "Generic Example (multi-sheet).ips" -SetFileFolderPath "Datasource:ProcessingDirectory\Test" -SetFileName "Example.set" -PlotFileName "Sheet_1"</code>
    /// </para>
    /// <para></para>
    /// </summary>

    [Cmdlet(VerbsCommon.Add, "PWIPlotSetFile")]
    public class AddPWIPlotSetFile : Cmdlet
    {
        /// <summary>
        /// <para type="description">Specifies the user name in which to log into IPlot with. If not specified, the current user name will be used.</para>
        /// </summary>
        [Parameter(Position = 0, HelpMessage = "Specifies the user name in which to log into IPlot with. If not specified, the current user name will be used.", Mandatory = false)]
        public string UserName { get; set; }

        /// <summary>
        /// <para type="description">Specifies the user password to be used to log into IPlot. This is required.</para>
        /// </summary>
        [Parameter(Position = 1, HelpMessage = "Specifies the user password to be used to log into IPlot. This is required.", Mandatory = true)]
        public string UserPassword { get; set; }

        /// <summary>
        /// <para type="description">Specifies the folder name which contains the IPS file.</para>
        /// </summary>
        [Parameter(Position = 2, HelpMessage = "Specifies the folder name which contains the IPS file.", Mandatory = true)]
        public string IPSFolderPath { get; set; }

        /// <summary>
        /// <para type="description">Specifies the IPS file name in which to add the set file.</para>
        /// </summary>
        [Parameter(Position = 3, HelpMessage = "Specifies the IPS file name in which to add the set file.", Mandatory = true)]
        public string IPSFileName { get; set; }

        /// <summary>
        /// <para type="description">Specifies the folder name which contains the IPlot set file if the file is not contained in the same folder as the IPS file.</para>
        /// </summary>
        [Parameter(HelpMessage = "Specifies the folder name which contains the IPlot set file if the file is not contained in the same folder as the IPS file.", Mandatory = false)]
        public string SetFileFolderPath { get; set; }

        /// <summary>
        /// <para type="description">Specifies the set file name to be added to the IPS file.</para>
        /// </summary>
        [Parameter(Position = 4, HelpMessage = "Specifies the set file name to be added to the IPS file.", Mandatory = true)]
        public string SetFileName { get; set; }

        /// <summary>
        /// <para type="description">Specifies the plot name within the IPS file to add the set file to.</para>
        /// </summary>
        [Parameter(HelpMessage = "Specifies the plot name within the IPS file to add the set file to.", Mandatory = false)]
        public string PlotFileName { get; set; }

        /// <summary>
        /// <para type="description">If included all plots within the IPS file will be updated with the set file.</para>
        /// </summary>
        [Parameter(HelpMessage = "If included all plots within the IPS file will be updated with the set file.", Mandatory = false)]
        public SwitchParameter AllPlots
        {
            get { return bAllPlots; }
            set { bAllPlots = value; }
        }
        /// <summary>
        /// Backing field for AllPlots; false by default, so without the switch only plots whose
        /// name matches PlotFileName are updated.
        /// </summary>
        private bool bAllPlots = false;

        /// <summary>
        /// This method gets called once for each cmdlet in the pipeline when the pipeline starts executing
        /// </summary>
        protected override void ProcessRecord()
        {
            // make sure we are logged in
            if (PWWrapper.aaApi_GetActiveDatasource() == IntPtr.Zero)
            {
                BPSUtilities.WriteLog("Not logged into to a ProjectWise datasource.");
                return;
            }

            // get current datasource
            System.Text.StringBuilder strDb = new StringBuilder(256);
            // The name is truncated to the 256-character buffer; it is later passed to the IPlot
            // login, so it must name the same datasource the session is attached to.
            PWWrapper.aaApi_GetActiveDatasourceName(strDb, 256);
            string strDbName = strDb.ToString();

            // get user id
            int iUser = -1;
            // When UserName is given but matches no user, iUser stays -1 and the buffer lookup
            // below is expected to fail and end the command.
            if (!string.IsNullOrEmpty(UserName))
            {
                // get all datasource users
                int iNumUsers = PWWrapper.aaApi_SelectAllUsers();
                for (int i = 0; i < iNumUsers; i++)
                {
                    string strListUserName = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.USER_NAME, i);
                    // User names are compared case-insensitively, and the first match in selection
                    // order wins.
                    if (UserName.ToLower().Equals(strListUserName.ToLower()))
                    {
                        // found matching user
                        iUser = PWWrapper.aaApi_GetUserId(i);
                        break;
                    }
                }
            }
            else
            {
                // No UserName means the IPlot login uses the account of the current session.
                iUser = PWWrapper.aaApi_GetCurrentUserId();
            }

            // get user information
            IntPtr hUserBuffer = PWWrapper.aaApi_SelectUserDataBufferById(iUser);
            if (hUserBuffer == IntPtr.Zero)
            {
                BPSUtilities.WriteLog("ERROR: Failed to get user name.");
                BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                return;
            }

            // information to log into IPlot
            string strWorkingDir = PWWrapper.aaApi_GetWorkingDirectory();
            // The stored user name is read back from the buffer instead of reusing UserName, so
            // the login uses the datasource's own spelling of it.
            string strUserName = PWWrapper.aaApi_DmsDataBufferGetStringProperty(hUserBuffer, (int)PWWrapper.UserProperty.USER_NAME, 0);
            string strPassword = UserPassword;

            try
            {
                int iFolderID = PWWrapper.ProjectNoFromPath(IPSFolderPath);
                // Ids below 1 mean the folder path did not resolve; this writes an error record
                // but does not write false to the pipeline.
                if (iFolderID < 1)
                {
                    this.WriteError(new ErrorRecord(new Exception(string.Format("Specified folder '{0}' not found", IPSFolderPath)), "Folder not found", ErrorCategory.InvalidArgument, null));
                    return;
                }

                // get IPS file ID
                string strIPSFileName = this.IPSFileName;
                int iDocID = Common.GetDocumentID(iFolderID, strIPSFileName);
                if (iDocID == -1)
                {
                    this.WriteError(new ErrorRecord(new Exception(string.Format("Specified IPS document '{0}' not found", strIPSFileName)), "IPS document not found", ErrorCategory.InvalidArgument, null));
                    return;
                }

                // see if an alternate source folder path is provided
                int iSourceFolderID = iFolderID;
                int iSourceDocID = -1;
                if (!string.IsNullOrEmpty(SetFileFolderPath))
                {
                    iSourceFolderID = PWWrapper.ProjectNoFromPath(SetFileFolderPath);
                }
                iSourceDocID = Common.GetDocumentID(iSourceFolderID, SetFileName);
                if (iSourceDocID == -1)
                {
                    this.WriteError(new ErrorRecord(new Exception(string.Format("Specified set file '{0}' not found", SetFileName)), "Set file not found", ErrorCategory.InvalidArgument, null));
                    return;
                }

                // checkout the set file we are going to apply to
                if (!PWWrapper.aaApi_CopyOutDocument(iSourceFolderID, iSourceDocID, string.Empty, null, 0))
                {
                    BPSUtilities.WriteLog("ERROR: Failed to copy out the set file.");
                    BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                    return;
                }

                // get project information to determine full path to set file we are applying
                PWWrapper.aaApi_SelectProject(iSourceFolderID);
                // PROJECT_DESC is read from the project selected on the line above, so that select
                // must come first; it names the folder below the working directory.
                string strFolderDesc = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.PROJECT_DESC, 0);

                // set file name to apply to ips
                string strSetFileName = SetFileName.ToLower().EndsWith(".set") ? SetFileName : string.Format("{0}.set", SetFileName);
                // Example: working dir "C:\pw", folder "Test", set "Example.set" gives
                // "C:\pw\Test\Example.set".
                string strFullSetPath = string.Format("{0}\\{1}\\{2}", strWorkingDir, strFolderDesc, strSetFileName);

                // Get activex object for IPlot
                Type aType = Type.GetTypeFromCLSID(new Guid("CAC2C26A-4215-11D0-98FB-08003601E054"));
                Iplotorg.Document dObj = aType == null ? new Iplotorg.Document() : (Iplotorg.Document)Activator.CreateInstance(aType);

                // login into projectwise
                dObj.ProjectWiseLogin(strDbName, strUserName, strPassword);

                // open iplot set file
                dObj.ProjectWiseOpenPlotSet(iFolderID, iDocID, false);

                // apply settings to the ips based on if all pages are to be updated or a specific one
                try
                {
                    // ApplySettings takes an inclusive index range, so 5 plots means 0 through 4.
                    if (bAllPlots)
                    {
                        int iNumPlots = dObj.NumPlots();
                        dObj.ApplySettings(0, iNumPlots - 1, strFullSetPath);
                    }
                    else
                    {
                        int iNumPlots = dObj.NumPlots();
                        for (int i = 0; i < iNumPlots; i++)
                        {
                            string testPlotName = dObj.GetPlotName(i);
                            // Every plot whose name matches ignoring case is updated, not only the
                            // first; when none match, nothing changes and the set is not saved.
                            if (testPlotName.ToLower().Equals(PlotFileName.ToLower()))
                            {
                                dObj.ApplySettings(i, i, strFullSetPath);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After a failure here, false is written and the method stops.
                    string strIPlotError = dObj.GetLastErrorDescription();
                    BPSUtilities.WriteLog("--IPlot Error Detail: {0}", strIPlotError);
                    BPSUtilities.WriteLog("ERROR: Failed to save IPS file.");
                    BPSUtilities.WriteLog("--Detail: {0}", ex.ToString());
                    WriteObject(false);
                    return;
                }

                // get project folder for third party data directory
                PWWrapper.aaApi_SelectProject(iFolderID);
                // The project is selected again because the earlier select may have pointed at the
                // set file's folder.
                strFolderDesc = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.PROJECT_DESC, 0);

                // set path to download file
                string strFullIPSPath = string.Format("{0}\\{1}\\{2}", strWorkingDir, strFolderDesc, strIPSFileName);
                // Example: "Plans" becomes "<dir>\<folder>\Plans.ips"; a name that already ends in
                // ".IPS" is left unchanged.
                if (!strFullIPSPath.ToLower().EndsWith(".ips"))
                    strFullIPSPath = string.Format("{0}.ips", strFullIPSPath);

                // if files were changed, save them and sync in the third party data directory
                if (dObj.IsPlotSetModified())
                {
                    // The save only runs when IPlot reports a change, so a plot name that matches
                    // nothing leaves the stored IPS untouched.
                    dObj.ProjectWiseSavePlotSet(iFolderID, out strFullIPSPath);
                }

                // cleanup IPlot
                dObj.ClosePlotSet();

                WriteObject(true);
                
            }
            catch (Exception ex)
            {
                BPSUtilities.WriteLog("ERROR: Failed to add set file to IPS file.");
                BPSUtilities.WriteLog("--Detail: {0}", ex.ToString());
                WriteObject(false);
            }
        }
    }
}
