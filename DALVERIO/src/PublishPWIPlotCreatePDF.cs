using System;
using System.Linq;
using System.Text;
using System.Management.Automation;
using System.IO;

namespace DALVERIO
{
    /// <summary>
    /// <para type="synopsis">Creates a PDF of an existing .ips file and adds it as a document to the ProjectWise datasource.</para>
    /// <para type="description">This command will create a PDF from an existing .ips file and upload it as a document to
    /// the ProjectWise datasource.</para>
    /// <para type="examples">
    /// <para>Publish all document plots in the IPlot source file to a PDF.</para>
    /// <para>PS C:\</para>
    /// <code>Publish-PWIPlotCreatePDF -IPSFolderPath "Datasource:ProcessingDirectory\Test" -IPSFileName "Generic Example (multi-sheet).ips" -PDFFileFolderPath "Datasource:ProcessingDirectory" -PDFFileName "Example"</code>
    /// </para>
    /// <para></para>
    /// </summary>

    [Cmdlet(VerbsData.Publish, "PWIPlotCreatePDF")]
    public class PublishPWIPlotCreatePDF : Cmdlet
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
        /// <para type="description">Specifies the folder name to create the new IPS file in.</para>
        /// </summary>
        [Parameter(Position = 2, HelpMessage = "Specifies the folder name to create the new IPS file in.", Mandatory = true)]
        public string IPSFolderPath { get; set; }

        /// <summary>
        /// <para type="description">Specifies the IPS file name in which to add the document(s).</para>
        /// </summary>
        [Parameter(Position = 3, HelpMessage = "Specifies the IPS file name in which to add the document(s).", Mandatory = true)]
        public string IPSFileName { get; set; }

        /// <summary>
        /// <para type="description">Specifies the folder name in which to create PDF file if the destination folder is not the same folder as the IPS file.</para>
        /// </summary>
        [Parameter(HelpMessage = "Specifies the folder name in which to create PDF file if the destination folder is not the same folder as the IPS file.", Mandatory = false)]
        public string PDFFileFolderPath { get; set; }

        /// <summary>
        /// <para type="description">Specifies the name of the PDF file to be created.</para>
        /// </summary>
        [Parameter(HelpMessage = "Specifies the name of the PDF file to be created.", Mandatory = true)]
        public string PDFFileName { get; set; }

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
            // The name is truncated to the 256-character buffer and then passed to the IPlot
            // login.
            PWWrapper.aaApi_GetActiveDatasourceName(strDb, 256);
            string strDbName = strDb.ToString();

            // get user id
            int iUser = -1;
            // With no user matching UserName, iUser stays -1 and the buffer lookup below ends the
            // command.
            if (!string.IsNullOrEmpty(UserName))
            {
                // get all datasource users
                int iNumUsers = PWWrapper.aaApi_SelectAllUsers();
                for (int i = 0; i < iNumUsers; i++)
                {
                    string strListUserName = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.USER_NAME, i);
                    // Case-insensitive match; the first matching user in selection order is used.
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
            // The user name comes from the datasource buffer, so its stored spelling is what IPlot
            // receives.
            string strUserName = PWWrapper.aaApi_DmsDataBufferGetStringProperty(hUserBuffer, (int)PWWrapper.UserProperty.USER_NAME, 0);
            string strPassword = UserPassword;

            try
            {
                int iFolderID = PWWrapper.ProjectNoFromPath(IPSFolderPath);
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

                // set value of PDFFolderID if one is specified
                int iSourceFolderID = string.IsNullOrEmpty(PDFFileFolderPath) ? iFolderID : PWWrapper.ProjectNoFromPath(PDFFileFolderPath);
                if (iSourceFolderID < 1)
                {
                    this.WriteError(new ErrorRecord(new Exception(string.Format("Specified folder '{0}' not found", PDFFileFolderPath)), "Folder not found", ErrorCategory.InvalidArgument, null));
                    return;
                }

                // get project folder for third party data directory
                PWWrapper.aaApi_SelectProject(iFolderID);
                // The PDF is written under the IPS folder's working path even when it is stored
                // into another folder.
                string strFolderDesc = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.PROJECT_DESC, 0);

                // set PDF file name and full path
                string strPDFFileName = PDFFileName.ToLower().EndsWith(".pdf") ? PDFFileName : string.Format("{0}.pdf", PDFFileName);
                // Example: "C:\pw\Test\Example.pdf" for working dir "C:\pw" and folder "Test".
                string strFullPDFPath = string.Format("{0}\\{1}\\{2}", strWorkingDir, strFolderDesc, strPDFFileName);

                // Get activex object for IPlot
                Type aType = Type.GetTypeFromCLSID(new Guid("CAC2C26A-4215-11D0-98FB-08003601E054"));
                Iplotorg.Document dObj = aType == null ? new Iplotorg.Document() : (Iplotorg.Document)Activator.CreateInstance(aType);

                try
                {
                    dObj.ProjectWiseLogin(strDbName, strUserName, strPassword);
                    dObj.ProjectWiseOpenPlotSet(iFolderID, iDocID, false);
                    dObj.CreatePDF(false, string.Empty, strFullPDFPath);

                    // verity if PDF file has been created
                    if(!File.Exists(strFullPDFPath))
                    {
                        BPSUtilities.WriteLog("ERROR: Failed to create new PDF file.");
                        BPSUtilities.WriteLog("--Detail: {0}", dObj.GetLastErrorDescription());
                        WriteObject(false);
                        return;
                    }

                    int lResultDocId = -1;
                    int lCheckoutUsr = 0;
                    int lCheckoutTime = 0;
                    PWWrapper.DocumentType lType = PWWrapper.DocumentType.Document;
                    // Binds the new document to whatever application is registered for the "pdf"
                    // extension.
                    int lApp = PWWrapper.aaApi_GetFExtensionApplication("pdf");
                    int lVersion = 0;
                    int lFileSize = 0;

                    string bstrDocMaterial = String.Empty;
                    bool vbStoreLocal = false;
                    PWWrapper.DocumentCreationFlag eFlag = PWWrapper.DocumentCreationFlag.NONE;
                    int bufferSize = 256;
                    StringBuilder bstrMessage = new StringBuilder(bufferSize);
                    int pMessageSize = -1;

                    // PDFFileName is passed exactly as the user typed it, while the file and
                    // document names carry the ".pdf" extension.
                    if (!PWWrapper.aaApi_CreateDocument(ref lResultDocId, iSourceFolderID, lCheckoutUsr, lCheckoutTime, lType,
                                    lApp, lVersion, lFileSize, strFullPDFPath, strPDFFileName, strPDFFileName, PDFFileName,
                                    bstrDocMaterial, vbStoreLocal, eFlag, bstrMessage, bufferSize, ref pMessageSize))
                    {
                        // A failed upload keeps the local file and writes false.
                        BPSUtilities.WriteLog("ERROR: Failed to upload PDF file to ProjectWise.");
                        BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        BPSUtilities.WriteLog("--Local PDF kept at: {0}", strFullPDFPath);
                        dObj.ClosePlotSet();
                        WriteObject(false);
                        return;
                    }
                    
                    // The local PDF is removed once the upload has worked.
                    File.Delete(strFullPDFPath);

                    // cleanup IPlot
                    dObj.ClosePlotSet();


                    WriteObject(true);
                }
                catch (Exception ex)
                {
                    string strIPlotError = dObj.GetLastErrorDescription();
                    BPSUtilities.WriteLog("--IPlot Error Detail: {0}", strIPlotError);
                    BPSUtilities.WriteLog("ERROR: Failed to save IPS file.");
                    BPSUtilities.WriteLog("--Detail: {0}", ex.ToString());
                    WriteObject(false);
                }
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
