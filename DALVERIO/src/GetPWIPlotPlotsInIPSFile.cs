/*
 * Lists the plots in an IPS plot set held in the active ProjectWise datasource. It resolves the
 * login name from UserName by case-insensitive match, or from the current user, and pairs it with
 * UserPassword. It then finds the folder and document ids of the IPS file. An Iplotorg Document
 * logs in, opens the set, and reads each plot's name and data type into a SortedList keyed by plot
 * index, which is written to the pipeline as one object. Failed lookups raise error records, while
 * exceptions are logged and write false.
 */
using System;
using System.Management.Automation;
using Iplotorg;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Get, "PWIPlotPlotsInIPSFile")]
    public class GetPWIPlotPlotsInIPSFile : Cmdlet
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
        [Parameter(Position = 2, HelpMessage = "Specifies the folder name which contains the IPS file.", Mandatory = true)]
        public string IPSFolderPath { get; set; }

        /// <summary>
        /// The name of the IPS file to read.
        /// </summary>
        [Parameter(Position = 3, HelpMessage = "Specifies the IPS file name in which to add the set file.", Mandatory = true)]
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

            // The datasource name is read into a 256-character buffer and used for the IPlot
            // login.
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
            IntPtr hDataBuf = PWWrapper.aaApi_SelectUserDataBufferById(iUserId);
            if (hDataBuf == IntPtr.Zero)
            {
                BPSUtilities.WriteLog("ERROR: Failed to get user name.");
                BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                return;
            }
            string sWorkingDir = PWWrapper.aaApi_GetWorkingDirectory();
            // The login name is taken from the selected user's data buffer, not from UserName
            // directly.
            string strProjectWiseUser = PWWrapper.aaApi_DmsDataBufferGetStringProperty(hDataBuf, (int)PWWrapper.UserProperty.NAME, 0);
            string strProjectWisePass = UserPassword;

            //Read the IPS file.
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
                int iIPSDocId = Common.GetDocumentID(iProjectId, sIPSFileName);
                // GetDocumentID signals "not found" with -1.
                if (iIPSDocId == -1)
                {
                    WriteError(new ErrorRecord(new Exception(string.Format("Specified IPS document '{0}' not found", sIPSFileName)), "IPS document not found", ErrorCategory.ObjectNotFound, null));
                    return;
                }

                // This Document instance must log in before it can open the plot set in the inner
                // block.
                Document iplot = new Iplotorg.Document();

                //Log into the datasource.
                iplot.ProjectWiseLogin(sActiveDatasource, strProjectWiseUser, strProjectWisePass);
                {

                    try
                    {
                        // The list is keyed by plot index, so the entries keep the order in which
                        // IPlot reports the plots.
                        SortedList<int, string> dictPlots = new SortedList<int, string>();

                        //Open the plot set.
                        iplot.ProjectWiseOpenPlotSet(iProjectId, iIPSDocId, false);

                        //Get the plots
                        int iPlotCount = iplot.NumPlots();
                        // Each entry has the form name:type, e.g. plot 0 named Sheet1 with data
                        // type T is stored as 0 -> "Sheet1:T".
                        for (int i = 0; i < iPlotCount; i++)
                        {
                            string sPlotName = iplot.GetPlotName(i);
                            string sDocType = iplot.GetPlotDataType(i);
                            dictPlots.Add(i, string.Format("{0}:{1}", sPlotName, sDocType));
                        }
                        iplot.ClosePlotSet();
                        // Passing false for enumerateCollection writes the whole SortedList as a
                        // single pipeline object instead of one object per entry.
                        base.WriteObject(dictPlots, false);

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

                // The outer catch covers failures in the lookups, Document creation and login,
                // then logs them and writes false.
                BPSUtilities.WriteLog("ERROR: Failed to add set file to IPS file.");
                BPSUtilities.WriteLog("--Detail: {0}", ex.ToString());
                this.WriteObject(false);
            }

        }

    }
}
