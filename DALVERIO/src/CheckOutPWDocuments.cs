/*
 * Checks out, exports or copies out each piped ProjectWise document, records the resulting local
 * path in CheckedOutLocalFileName and passes the same objects on down the pipeline. ProcessRecord
 * first validates the switch combination, creates any export folder and checks the connection. It
 * then handles every document in one mode: Export writes into ExportFolder, CopyOut fetches a copy
 * and may move or purge it, and the default checks the document out. A failed operation is logged
 * and the loop moves on to the next document.
 */
using System.Management.Automation;
using System.Text;
using System.IO;

namespace DALVERIO {
    [Cmdlet(
        "CheckOut",
        "PWDocuments",
        DefaultParameterSetName = "InputDocument")]
    public class CheckOutPWDocuments : PSCmdlet {
        private CommonTypes.ProjectWiseDocument[] inputDocuments;
        [Parameter(ParameterSetName = "InputDocument",
            Position = 0,
            Mandatory = true,
            ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseDocument[] InputDocument {
            get { return inputDocuments; }
            set { inputDocuments = value;  }
        }

        [Parameter(Position = 1)]
        public SwitchParameter Export { get; set; }

        [Parameter(Position = 3)]
        public string ExportFolder { get; set; }

        [Parameter(Position = 2)]
        public SwitchParameter CopyOut { get; set; }

        [Parameter(Position = 4)]
        public SwitchParameter NoReferences { get; set; }

        [Parameter(Position = 5)]
        public SwitchParameter RemoveCopies { get; set; }

        protected override void ProcessRecord() {
            // If both switches are set, the record ends with only a log entry, and no objects are
            // written to the pipeline for this input.
            if (CopyOut && Export) {
                BPSUtilities.WriteLog("CopyOut and Export switches are mutually exclusive.");
                return;
            }

            if (Export && string.IsNullOrEmpty(ExportFolder)) {
                BPSUtilities.WriteLog("Provide ExportFolder value when using Export switch.");
                return;
            }

            // CreateDirectory does nothing if the folder already exists, so repeated runs into the
            // same folder are fine.
            if ((Export || CopyOut) && !string.IsNullOrEmpty(ExportFolder)) {
                System.IO.Directory.CreateDirectory(ExportFolder);
            }

            // make sure we are connected to PW
            if (!PWWrapper.CheckConnectionAndWorkingFolder()) {
                BPSUtilities.WriteLog("Not connected or working folder definition not set.");
                return;
            }

            foreach (CommonTypes.ProjectWiseDocument pwDoc in inputDocuments) {
                // This 1024-character buffer receives the local path from an export or checkout,
                // and its Capacity is passed as the buffer size.
                StringBuilder sb = new StringBuilder(1024);
                if (Export) {
                    if (PWWrapper.aaApi_ExportDocument(pwDoc.ProjectID, pwDoc.DocumentID, ExportFolder, sb, sb.Capacity)) {
                        pwDoc.CheckedOutLocalFileName = sb.ToString();
                    } else {
                        BPSUtilities.WriteLog("Error on export out of '{0}', {1}",
                            PWWrapper.GetDocumentNamePath(pwDoc.ProjectID, pwDoc.DocumentID), PWWrapper.aaApi_GetLastErrorId());
                    }
                } else if (CopyOut) {
                    string copiedFileName = string.Empty;
                    ulong fileSize = 0;
                    // A document is skipped without any log entry when its size can't be read or
                    // is zero, so no copy is attempted for it.
                    if (PWWrapper.aaApi_GetDocumentFileSize64(pwDoc.ProjectID, pwDoc.DocumentID, ref fileSize)) {
                        if (fileSize != 0) {
                            // NoReferences selects FETCHDOC_NO_REFERENCES in place of
                            // FETCHDOC_READONLY, and copiedFileName comes back holding the path of
                            // the fetched copy.
                            if (PWWrapper.CopyOutDocument(pwDoc.ProjectID, pwDoc.DocumentID, true,
                                NoReferences ? PWWrapper.FetchDocumentFlags.FETCHDOC_NO_REFERENCES : PWWrapper.FetchDocumentFlags.FETCHDOC_READONLY, ref copiedFileName)) {

                                // need to move the file
                                try {
                                    // With ExportFolder set, the copy is duplicated into that
                                    // folder, overwriting any file with the same name, and then
                                    // the original is deleted. For example, C:\work\a.dgn with
                                    // ExportFolder D:\out becomes D:\out\a.dgn.
                                    if (!string.IsNullOrEmpty(ExportFolder)) {
                                        System.IO.File.Copy(copiedFileName, System.IO.Path.Combine(ExportFolder, System.IO.Path.GetFileName(copiedFileName)), true);
                                        System.IO.File.Delete(copiedFileName);
                                        pwDoc.CheckedOutLocalFileName = System.IO.Path.Combine(ExportFolder, System.IO.Path.GetFileName(copiedFileName));
                                    } else {
                                        // Without ExportFolder, RemoveCopies purges the local copy
                                        // and leaves CheckedOutLocalFileName unchanged; otherwise
                                        // the fetched path is recorded.
                                        if (RemoveCopies)
                                            PWWrapper.aaApi_PurgeDocumentCopy(pwDoc.ProjectID, pwDoc.DocumentID, PWWrapper.aaApi_GetCurrentUserId());
                                        else
                                            pwDoc.CheckedOutLocalFileName = copiedFileName;
                                    }
                                } catch {
                                    // If the copy, delete or purge throws, the path of the fetched
                                    // copy is recorded instead.
                                    pwDoc.CheckedOutLocalFileName = copiedFileName;
                                }
                            } else {
                                BPSUtilities.WriteLog("Error on copy out of '{0}', {1}",
                                    PWWrapper.GetDocumentNamePath(pwDoc.ProjectID, pwDoc.DocumentID), PWWrapper.aaApi_GetLastErrorId());

                            }
                        }
                    }
                } else {
                    if (PWWrapper.aaApi_CheckOutDocument(pwDoc.ProjectID, pwDoc.DocumentID, null, sb, sb.Capacity)) {
                        pwDoc.CheckedOutLocalFileName = sb.ToString();
                    } else {
                        BPSUtilities.WriteLog("Error on check out of '{0}', {1}",
                            PWWrapper.GetDocumentNamePath(pwDoc.ProjectID, pwDoc.DocumentID), PWWrapper.aaApi_GetLastErrorId());

                    }
                }
            }
            // All input objects are written back one by one, whether or not their operation
            // succeeded.
            WriteObject(InputDocument, true);
        }
    }
}
