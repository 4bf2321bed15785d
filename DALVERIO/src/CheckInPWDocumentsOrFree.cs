using System;
using System.Linq;
using System.Management.Automation;
using System.Text;
using System.IO;

namespace DALVERIO {
    /// <summary>
    /// <para type="synopsis">Checks in Document or frees an array of ProjectWiseDocument objects.</para>
    /// </summary>
    /// <example>
    /// <para type="description">Install the ProjectWise Powershell module on your PC, restart Powershell.</para>
    /// <code>Install-Module -Name DALVERIO</code>
    /// <para>Connect to Project Wise, ensure the proper environment is set.</para>
    /// <code>$env:PWENVFILE=[full name of Environment file]</code>
    /// <code>Connect-PWCmdlet -Dc [DC name] -Datasource [PWWorkspace Alias]</code>
    /// <para>Get an array of ProjectWiseDocuments contained in a folder</para>
    /// <code>$docArray=Get-PWDocumentsBySearch -FolderPath [Folder Path] </code>
    /// <para>Check them in</para>
    /// <code>$docArray | CheckIn-PWDocumentsOrFree</code>
    /// <para>Free the documents</para>
    /// <code>$docArray | CheckIn-PWDocumentsOrFree -Free</code>
    /// </example>
    [Cmdlet("CheckIn",
            "PWDocumentsOrFree",
            DefaultParameterSetName = "InputDocument")]
    public class CheckInPWDocumentsOrFree : PSCmdlet {
        private CommonTypes.ProjectWiseDocument[] inputDocuments;
        /// <summary>
        /// <para type="description">Array of ProjectWiseDocument objects</para>
        /// </summary>
        [Parameter(
            HelpMessage = "Input array of ProjectWiseDocument objects from the pipeline (Required) to be checked in or freed. Use Get-PWDocumentBySearch to feed pipeline.",
            ParameterSetName = "InputDocument",
            Position = 0,
            Mandatory = true,
            ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseDocument[] InputDocument {
            get { return inputDocuments; }
            set { inputDocuments = value; }
        }
        private bool bFreeDocument = false;
        /// <summary>
        /// <para type="description">switch, default is false. When included, the passed documents will be freed. Else they will be checked in.</para>
        /// </summary>
        [Parameter(HelpMessage = "When included, the passed documents will be freed. Else they will be checked in.",
            Mandatory = false,
            ValueFromPipeline = false)]
        public SwitchParameter Free {
            get { return bFreeDocument; }
            set { bFreeDocument = value; }
        }

        protected override void ProcessRecord() {

            // now check in or free the documents
            foreach (CommonTypes.ProjectWiseDocument pwDoc in inputDocuments) {
                // Only documents that are not checked in are touched, so running this twice on the
                // same array is harmless.
                if (!PWWrapper.aaApi_IsDocumentCheckedIn(pwDoc.ProjectID, pwDoc.DocumentID)) {
                    if (bFreeDocument) {
                        int x = PWWrapper.aaApi_GetCurrentUserId();
                        // Frees on behalf of the current user.
                        if (!PWWrapper.aaApi_FreeDocument(pwDoc.ProjectID, pwDoc.DocumentID, PWWrapper.aaApi_GetCurrentUserId())) {
                            WriteVerbose(string.Format("Error on free of '{0}', {1}",
                                PWWrapper.GetDocumentNamePath(pwDoc.ProjectID, pwDoc.DocumentID), PWWrapper.aaApi_GetLastErrorId()));

                        }
                    } else {
                        // With no file name there is no local file to check, so check-in is
                        // attempted directly.
                        if (string.IsNullOrEmpty(pwDoc.FileName)) {
                            if (PWWrapper.aaApi_CheckInDocument(pwDoc.ProjectID, pwDoc.DocumentID)) {
                                pwDoc.CheckedOutLocalFileName = string.Empty;
                            } else {
                                WriteVerbose(string.Format("Error on check-in of '{0}', {1}",
                                    PWWrapper.GetDocumentNamePath(pwDoc.ProjectID, pwDoc.DocumentID), PWWrapper.aaApi_GetLastErrorId()));
                                if (!PWWrapper.aaApi_FreeDocument(pwDoc.ProjectID, pwDoc.DocumentID, PWWrapper.aaApi_GetCurrentUserId())) {
                                    WriteVerbose(string.Format("Error on free of '{0}', {1}",
                                        PWWrapper.GetDocumentNamePath(pwDoc.ProjectID, pwDoc.DocumentID), PWWrapper.aaApi_GetLastErrorId()));
                                }
                            }
                        } else {
                            StringBuilder fileName = new StringBuilder(1024);
                            string fName = string.Empty;
                            // The buffer holds the local path of the document's file, up to 1024
                            // characters. If the call fails, fName stays empty and the document is
                            // skipped with no message.
                            if (PWWrapper.aaApi_GetDocumentFileName(pwDoc.ProjectID, pwDoc.DocumentID, fileName, fileName.Capacity)) {
                                fName = fileName.ToString();
                            }
                            if (!string.IsNullOrEmpty(fName)) {
                                System.IO.FileInfo fi = new System.IO.FileInfo(fName);
                                // ensure there is something downloaded locally
                                if (fi.Exists && fi.Length > 0) {
                                    if (PWWrapper.aaApi_CheckInDocument(pwDoc.ProjectID, pwDoc.DocumentID)) {
                                        pwDoc.CheckedOutLocalFileName = string.Empty;
                                    } else {
                                        WriteVerbose(string.Format("Error on check-in of '{0}', {1}",
                                            PWWrapper.GetDocumentNamePath(pwDoc.ProjectID, pwDoc.DocumentID), PWWrapper.aaApi_GetLastErrorId()));
                                        if (!PWWrapper.aaApi_FreeDocument(pwDoc.ProjectID, pwDoc.DocumentID, PWWrapper.aaApi_GetCurrentUserId())) {
                                            WriteVerbose(string.Format("Error on free of '{0}', {1}",
                                                PWWrapper.GetDocumentNamePath(pwDoc.ProjectID, pwDoc.DocumentID), PWWrapper.aaApi_GetLastErrorId()));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Returns the input objects; successful check-ins have CheckedOutLocalFileName
            // cleared.
            WriteObject(InputDocument, true);
        }
    }
}
