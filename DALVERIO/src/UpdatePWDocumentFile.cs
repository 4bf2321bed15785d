/*
 * Replaces the physical file of each piped document with a local file. The stored file name is
 * taken from the document, then from NewFileName, then from the document name plus the new file's
 * extension, each overriding the one before. Checks on NewFile and on the input array end the
 * record before any API call. A failed replace writes a non-terminating error and goes on to the
 * next document. A successful one gets its FileName updated, and the whole input array is then
 * written back to the pipeline.
 */
using System;
using System.Linq;
using System.Management.Automation;            // Windows Powershell assembly.
using System.IO;


using static DALVERIO.CommonTypes;


namespace DALVERIO {
    [Cmdlet(VerbsData.Update, "PWDocumentFile", DefaultParameterSetName="InputDocuments")]
    public class UpdatePWDocumentFile : Cmdlet {
        /// <summary>
        /// Holds the bound documents; pipeline binding replaces the array for each record.
        /// </summary>
        CommonTypes.ProjectWiseDocument[] targetDocuments = new CommonTypes.ProjectWiseDocument[1];

        [Parameter(ParameterSetName="InputDocuments", 
                   Position = 0, 
                   HelpMessage="Document(s) to have the associated file replaced.",
                   Mandatory = true, 
                   ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseDocument[] InputDocuments {
            get {
                return targetDocuments;
            }
            set {
                targetDocuments = value;
            }
        }

        [Parameter(Position = 1, 
                   Mandatory = true, 
                   HelpMessage="Replacement file path.")]
        public string NewFile {
            get;
            set;
        }

        [Parameter(Position = 2,
                   HelpMessage="New file name to apply.")]
        public string NewFileName {
            get;
            set;
        }

        [Parameter(Position = 4,
                   HelpMessage="Use Document Name as name of newly added file.")]
        public SwitchParameter UseDocumentName {
            get;
            set;
        }
        
        

        protected override void ProcessRecord() {
            if (string.IsNullOrEmpty(NewFile)) {
                BPSUtilities.WriteLog("Enter a valid source document.");
                return;
            }

            // The replacement file must exist locally before any document is changed.
            if (!File.Exists(NewFile)) {
                BPSUtilities.WriteLog("Enter a valid source document path and name.");
                return;
            }

            // An empty array ends the record here, with only a log line.
            if (InputDocuments.Count() == 0) {
                BPSUtilities.WriteLog("No documents passed on pipeline.");
                return;
            }

            foreach (ProjectWiseDocument doc in InputDocuments) {
                int iProjectID = doc.ProjectID;
                int iDocumentID = doc.DocumentID;
                string sDocumentName = doc.Name;
                string sReplacementFileName = doc.FileName;

                if (!string.IsNullOrEmpty(NewFileName)) {
                    sReplacementFileName = NewFileName;
                }
                // Checked after NewFileName, so it wins: document "Plan" with NewFile "C:\x\a.dwg"
                // is stored as "Plan.dwg".
                if (UseDocumentName) {
                    string sFileExt = Path.GetExtension(NewFile);
                    sReplacementFileName = doc.Name + sFileExt;
                }

                // Zero is passed as the time stamp option for every document.
                uint uiTimeStampOption = 0;
                if (!PWWrapper.aaApi_ChangeDocumentFile4(iProjectID, iDocumentID, uiTimeStampOption,
                    NewFile, sReplacementFileName, null)) {
                    WriteError(new ErrorRecord(new Exception(
                                        string.Format("ERROR: Failed to replace physical file for " +
                                            "ProjectWise document {0}.",
                                            PWWrapper.GetDocumentNamePath(doc.DocumentGUID))
                                   ),
                                   string.Format("ERROR: Failed to replace physical file for " +
                                            "ProjectWise document {0}.",
                                            PWWrapper.GetDocumentNamePath(doc.DocumentGUID)),
                                   ErrorCategory.InvalidData, null));
                    // The other documents are still processed after one fails.
                    continue;
                }
                // Updated only on success, so a failed document keeps its old FileName in the
                // output.
                doc.FileName = sReplacementFileName;
            }   // End of loop

            // Every input document is written, including failed ones, each as a separate pipeline
            // object.
            if (targetDocuments != null) WriteObject(targetDocuments.ToArray(), true);
            return;

        }   // End of ProcessRecord

    }
}
