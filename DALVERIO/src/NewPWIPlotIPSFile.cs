/*
 * Creates a new, empty IPS plot set in a ProjectWise folder and then assigns the document the
 * application registered for the .ips extension. Like the other IPlot cmdlets here, it needs an
 * active datasource and takes the login name from UserName or the current user, with UserPassword.
 * The plot set name is set on an Iplotorg Document before login; the set is then saved into the
 * folder and closed. Afterwards the new document is found by name so that its application can be
 * changed. True is written once saving succeeds, while exceptions are logged and write false.
 */
using System;
using System.Management.Automation;
using Iplotorg;
using System.Text;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.New, "PWIPlotIPSFile")]
    public class NewPWIPlotIPSFile : Cmdlet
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
        /// The folder in which the new IPS file will be created.
        /// </summary>
        [Parameter(Position = 2, HelpMessage = "Specifies the folder name to create the new IPS file in.", Mandatory = true)]
        public string IPSFolderPath { get; set; }

        /// <summary>
        /// The name of the IPS file to create.
        /// </summary>
        [Parameter(Position = 3, HelpMessage = "Specifies the IPS file name in which to add the document(s).", Mandatory = true)]
        public string IPSFileName { get; set; }

        #endregion cmdlet parameters


        protected override void ProcessRecord()
        {
            IntPtr datasource = IntPtr.Zero;
            datasource = PWWrapper.aaApi_GetActiveDatasource();
            // Without an active datasource session the cmdlet logs and returns without any output.
            if (datasource == IntPtr.Zero)
            {
                BPSUtilities.WriteLog("Not logged into to a ProjectWise datasource.");
                return;
            }

            StringBuilder sbActiveDatasource = new StringBuilder(256);
            PWWrapper.aaApi_GetActiveDatasourceName(sbActiveDatasource, 256);
            string sActiveDatasource = sbActiveDatasource.ToString();

            //Determine the user and password from what was passed in.
            int iUserId = -1;
            // If UserName is given but no user matches, iUserId stays -1 and is passed unchanged
            // to the buffer lookup below.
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
            // datasource is used.
            IntPtr hDataBuf = PWWrapper.aaApi_SelectUserDataBufferById(iUserId);
            if (hDataBuf == IntPtr.Zero)
            {
                BPSUtilities.WriteLog("ERROR: Failed to get user name.");
                BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                return;
            }
            string sWorkingDir = PWWrapper.aaApi_GetWorkingDirectory();
            string strProjectWiseUser = PWWrapper.aaApi_DmsDataBufferGetStringProperty(hDataBuf, (int)PWWrapper.UserProperty.NAME, 0);
            string strProjectWisePass = UserPassword;


            //Create the new IPS file.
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

                Document iplot = new Iplotorg.Document();

                string ipsFileName;
                // The check ignores case: Report becomes Report.ips, while Report.IPS is kept as
                // it is.
                if (IPSFileName.ToLower().EndsWith(".ips"))
                {
                    ipsFileName = IPSFileName;
                }
                else
                {
                    ipsFileName = string.Format("{0}.ips", IPSFileName);
                }
                // The plot set name is set on the Document before saving, because the save call
                // below receives only the folder id and an out path.
                iplot.SetPlotSetName(ipsFileName);

                //Create the new plot set.
                iplot.ProjectWiseLogin(sActiveDatasource, strProjectWiseUser, strProjectWisePass);
                {

                    try
                    {

                        // Selecting the target folder makes its PATH property readable at index 0
                        // for building the local path.
                        PWWrapper.aaApi_SelectProject(iProjectId);
                        string sFolderPath = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.PATH, 0);
                        string ipsFilePath = string.Format(@"{0}\{1}\{2}", sWorkingDir, sFolderPath, ipsFileName);
                        if (!(ipsFilePath.ToLower().EndsWith(".ips")))
                        {
                            ipsFilePath = string.Format("{0}.ips", ipsFilePath);
                        }
                        // The local path built above is passed as an out argument and replaced by
                        // the value the save call returns.
                        iplot.ProjectWiseSavePlotSet(iProjectId, out ipsFilePath);
                        iplot.ClosePlotSet();

                        //Update the files to be IPS files.
                        int iSuccess = PWWrapper.aaApi_SelectDocumentsByProp(iProjectId, 0, 0, 0, 0, 0, null, ipsFileName, null, null, 0, 0, 0, 0, null, 0, 0);
                        // The saved document is searched for by file name in the folder; its
                        // application is changed only when exactly one document matches, and
                        // otherwise this step is skipped and true is still written.
                        if (iSuccess == 1)
                        {
                            // The document is read at index 0 of the single-match selection, and
                            // the application id is the one the datasource associates with .ips.
                            int iDocId = PWWrapper.aaApi_GetDocumentId(0);
                            int iAppId = PWWrapper.aaApi_GetFExtensionApplication(".ips");
                            // Only the application argument carries a value; if the modify fails,
                            // the failure is logged but the result written below is still true.
                            if (PWWrapper.aaApi_ModifyDocument(iProjectId, iDocId, 0, 0, iAppId, 0, 0, string.Empty, string.Empty, string.Empty) == false)
                            {
                                BPSUtilities.WriteLog("ERROR: Failed to apply application to new IPS document.");
                                BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                            }
                        }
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

                // The outer catch covers failures in the folder lookup, Document creation, name
                // setup and login, then logs them and writes false.
                BPSUtilities.WriteLog("ERROR: Failed to add set file to IPS file.");
                BPSUtilities.WriteLog("--Detail: {0}", ex.ToString());
                this.WriteObject(false);
            }

        }

    }
}
