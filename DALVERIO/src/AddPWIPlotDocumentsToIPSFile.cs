/*
 * Adds a document as a plot to an existing IPS plot set held in the active ProjectWise datasource.
 * It first resolves the login name, either from the user matching UserName case-insensitively or
 * from the current user, and pairs it with UserPassword. Next it finds the folder and document ids
 * of the IPS file, the set file and the plot document. The set file is copied out so that its
 * local path can be passed to an Iplotorg Document, which logs in, opens the plot set, adds the
 * plot and saves the set if it changed. Not-found lookups raise error records, while caught
 * exceptions are logged through BPSUtilities and write false.
 */
using System;
using System.Management.Automation;
using Iplotorg;
using System.Text;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Add, "PWIPlotDocumentsToIPSFile")]
    public class AddPWIPlotDocumentsToIPSFile : Cmdlet
    {
        #region cmdlet parameters

        /// <summary>
        /// The user name in which to log into IPlot.  If this is not specified, the current user name will be used.
        /// </summary>
        [Parameter(Position = 0, HelpMessage = "Specifies the user name in which to log into IPlot with. If not specified, the current user name will be used.", Mandatory = false)]
        public string UserName { get; set; }

        /// <summary>
        /// The user password in which to log into IPlot.
        /// </summary>
        [Parameter(Position = 1, HelpMessage = "Specifies the user password to be used to log into IPlot. This is required.", Mandatory = true)]
        public string UserPassword { get; set; }

        /// <summary>
        /// The folder which contains the IPS file.
        /// </summary>
        [Parameter(Position = 2, HelpMessage = "Specifies the folder name to create the new IPS file in.", Mandatory = true)]
        public string IPSFolderPath { get; set; }

        /// <summary>
        /// The name of the IPS file into which the plot will be added.
        /// </summary>
        [Parameter(Position = 3, HelpMessage = "Specifies the IPS file name in which to add the document(s).", Mandatory = true)]
        public string IPSFileName { get; set; }

        /// <summary>
        /// Optional: when this is empty, the set file is looked up in the IPS folder.
        /// </summary>
        [Parameter(HelpMessage = "Specifies the folder name which contains the IPlot set file if the file is not contained in the same folder as the IPS file.", Mandatory = false)]
        public string SetFileFolderPath { get; set; }

        /// <summary>
        /// The name of the set file used when adding the plot.
        /// </summary>
        [Parameter(Position = 4, HelpMessage = "Specifies the set file name to be used when adding a plot to the IPS file.", Mandatory = true)]
        public string SetFileName { get; set; }

        /// <summary>
        /// Optional: when this is empty, the plot document is looked up in the IPS folder.
        /// </summary>
        [Parameter(HelpMessage = "Specifies the folder name which contains the document(s) to be added to the IPS file if they are not contained in the same folder as the IPS file.", Mandatory = false)]
        public string PlotFileFolderPath { get; set; }

        /// <summary>
        /// The name of the document to be added to the IPS file.
        /// </summary>
        [Parameter(HelpMessage = "Specifies the document to be added to the IPS file.", Mandatory = true)]
        public string PlotFileName { get; set; }

        #endregion cmdlet parameters


        protected override void ProcessRecord()
        {
            IntPtr datasource = IntPtr.Zero;
            datasource = PWWrapper.aaApi_GetActiveDatasource();
            // Without an active datasource session none of the lookups can run, so the cmdlet logs
            // and returns without writing anything to the pipeline.
            if (datasource == IntPtr.Zero)
            {
                BPSUtilities.WriteLog("Not logged into to a ProjectWise datasource.");
                return;
            }

            // The datasource name is read into a 256-character buffer and passed later to the
            // IPlot login.
            StringBuilder sbActiveDatasource = new StringBuilder(256);
            PWWrapper.aaApi_GetActiveDatasourceName(sbActiveDatasource, 256);
            string sActiveDatasource = sbActiveDatasource.ToString();

            //Determine the user and password from what was passed in.
            int iUserId = -1;
            // If UserName is given but no user matches, iUserId stays -1 and is passed unchanged
            // to the data buffer lookup below.
            if (!(string.IsNullOrEmpty(UserName)))
            {
                int iSuccess = PWWrapper.aaApi_SelectAllUsers();
                for (int i = 0; i < iSuccess; i++)
                {
                    string sUserName = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.NAME, i);
                    if (UserName.ToLower().Equals(sUserName.ToLower()))
                    {
                        iUserId = PWWrapper.aaApi_GetUserId(i);
                        break;
                    }
                }
            }
            else
            {
                iUserId = PWWrapper.aaApi_GetCurrentUserId();
            }
            // The login name comes from this buffer's NAME property, so the spelling stored in the
            // datasource is used rather than the spelling typed in UserName.
            IntPtr hDataBuf = PWWrapper.aaApi_SelectUserDataBufferById(iUserId);
            if (hDataBuf == IntPtr.Zero)
            {
                BPSUtilities.WriteLog("ERROR: Failed to get user name.");
                BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                return;
            }
            // The working directory is the root of the local paths built below, in the form
            // workingDir\folderPath\fileName.
            string sWorkingDir = PWWrapper.aaApi_GetWorkingDirectory();
            string strProjectWiseUser = PWWrapper.aaApi_DmsDataBufferGetStringProperty(hDataBuf, (int)PWWrapper.UserProperty.NAME, 0);
            string strProjectWisePass = UserPassword;

            //Add the plot to the IPS file.
            try
            {
                //Determine the folder id.
                int iProjectId = PWWrapper.ProjectNoFromPath(this.IPSFolderPath);
                // A ProjectNoFromPath result below 1 is treated as "folder not found".
                if (iProjectId < 1)
                {
                    WriteError(new ErrorRecord(new Exception(string.Format("Specified folder '{0}' not found", this.IPSFolderPath)), "Folder not found", ErrorCategory.ObjectNotFound, null));
                    return;
                }

                //Determine the IPS document id.
                string sIPSFileName = this.IPSFileName;
                // GetDocumentID signals "not found" with -1.
                int iIPSDocId = Common.GetDocumentID(iProjectId, sIPSFileName);
                if (iIPSDocId == -1)
                {
                    WriteError(new ErrorRecord(new Exception(string.Format("Specified IPS document '{0}' not found", sIPSFileName)), "IPS document not found", ErrorCategory.ObjectNotFound, null));
                    return;
                }

                //Determine the set file id.
                int iSetProjectId = iProjectId;
                int iSetDocId = -1;
                // The set file folder is resolved separately only when SetFileFolderPath is given;
                // otherwise the IPS folder id is reused.
                if (!(string.IsNullOrEmpty(this.SetFileFolderPath)))
                {
                    iSetProjectId = PWWrapper.ProjectNoFromPath(this.SetFileFolderPath);
                }
                iSetDocId = Common.GetDocumentID(iSetProjectId, this.SetFileName);
                if (iSetDocId == -1)
                {
                    WriteError(new ErrorRecord(new Exception(string.Format("Specified set file '{0}' not found", this.SetFileName)), "Set file not found", ErrorCategory.ObjectNotFound, null));
                    return;
                }

                //Copy out the set file, we cannot work with a set file that is not cached.
                if (!PWWrapper.aaApi_CopyOutDocument(iSetProjectId, iSetDocId, string.Empty, null, 0))
                {
                    BPSUtilities.WriteLog("ERROR: Failed to copy out the set file.");
                    BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                    return;
                }

                // Selecting the set file's folder makes its PATH property readable at index 0.
                PWWrapper.aaApi_SelectProject(iSetProjectId);
                string sSetFolderPath = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.PATH, 0);
                // .set is appended unless the name already ends with it, ignoring case, e.g. Pens
                // becomes Pens.set while Pens.SET is kept.
                string sSetFileName = this.SetFileName.ToLower().EndsWith(".set") ? SetFileName : string.Format("{0}.set", SetFileName);
                // Example: working directory C:\pw, folder path Proj\Sets and Pens.set give
                // C:\pw\Proj\Sets\Pens.set.
                string sSetFilePath = string.Format(@"{0}\{1}\{2}", sWorkingDir, sSetFolderPath, sSetFileName);


                //Determine the plot id
                int iPlotProjectId = iProjectId;
                int iPlotDocId = -1;
                if (!(string.IsNullOrEmpty(this.PlotFileFolderPath)))
                {
                    iPlotProjectId = PWWrapper.ProjectNoFromPath(this.PlotFileFolderPath);
                }
                iPlotDocId = Common.GetDocumentID(iPlotProjectId, this.PlotFileName);
                if (iPlotDocId == -1)
                {
                    WriteError(new ErrorRecord(new Exception(string.Format("Specified plot file '{0}' not found", this.PlotFileName)), "Plot file not found", ErrorCategory.ObjectNotFound, null));
                    return;
                }

                //Determine the plot file path.
                string sPlotFilePath = string.Empty;
                if (iPlotProjectId != iProjectId)
                {
                    
                    PWWrapper.aaApi_SelectProject(iPlotProjectId);
                    sSetFolderPath = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.PATH, 0);
                    sPlotFilePath = string.Format(@"{0}\{1}\{2}", sWorkingDir, sSetFolderPath, this.PlotFileName);
                }

                // The same Document instance logs in, opens the set, adds the plot, saves and
                // closes, so these calls must run in this order on it.
                Document iplot = new Iplotorg.Document();

                //Open the plot set.
                iplot.ProjectWiseLogin(sActiveDatasource, strProjectWiseUser, strProjectWisePass);
                iplot.ProjectWiseOpenPlotSet(iProjectId, iIPSDocId, false);
                {

                    try
                    {
                        string sPlotName = string.Empty;
                        // The plot name is the file name up to its first dot, e.g. A-101.rev2.dgn
                        // gives A-101. A name with no dot makes IndexOf return -1, so Substring
                        // throws and the inner catch reports the failure.
                        sPlotName = this.PlotFileName.Substring(0, this.PlotFileName.IndexOf('.'));
                        iplot.ProjectWiseAddPlot(iPlotProjectId, iPlotDocId, sPlotName, sSetFilePath);


                        // The IPS folder is selected again because the current project selection
                        // may have moved to the set folder or the plot folder above.
                        PWWrapper.aaApi_SelectProject(iProjectId);
                        sSetFolderPath = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.PATH, 0);
                        string sIPSFilePath = string.Format(@"{0}\{1}\{2}", sWorkingDir, sSetFolderPath, sIPSFileName);

                        // .ips is appended if it is missing; sIPSFilePath is also passed as an out
                        // argument below, so the save call overwrites it.
                        if (!(sIPSFilePath.ToLower().EndsWith(".ips")))
                        {
                            sIPSFilePath = string.Format("{0}.ips", sIPSFilePath);
                        }
                        // The set is saved only when IPlot reports it as modified, but it is
                        // closed in either case.
                        if (iplot.IsPlotSetModified())
                        {
                            
                            iplot.ProjectWiseSavePlotSet(iProjectId, out sIPSFilePath);

                        }
                        iplot.ClosePlotSet();
                        this.WriteObject(true);
                    }
                    catch (Exception ex)
                    {
                        // The Document's last error description is read before logging, so IPlot's
                        // own message is recorded alongside the exception text.
                        string sErrorDescription = iplot.GetLastErrorDescription();
                        BPSUtilities.WriteLog("--IPlot Error Detail: {0}", sErrorDescription);
                        BPSUtilities.WriteLog("ERROR: Failed to save IPS file.");
                        BPSUtilities.WriteLog("--Detail: {0}", ex.ToString());
                        this.WriteObject(false);
                    }
                }
            }
            catch (Exception ex)
            {

                // The outer catch covers failures in the lookups, the copy-out, Document creation
                // and login, then logs them and writes false.
                BPSUtilities.WriteLog("ERROR: Failed to add set file to IPS file.");
                BPSUtilities.WriteLog("--Detail: {0}", ex.ToString());
                this.WriteObject(false);
            }

        }

    }
}
