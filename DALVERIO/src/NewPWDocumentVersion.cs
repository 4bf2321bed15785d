/*
 * Creates a new version of each ProjectWise document piped in and returns the documents with
 * Version refreshed. For each document, aaApi_NewDocumentVersion is called with the AUTOINCREMENT
 * and CONVCURRTOOLD flags, the optional VersionString and a fixed comment, and a failure is only
 * logged. The document is then reselected and its version string read back into doc.Version, and
 * all documents are written to the pipeline.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
#pragma warning disable IDE1006 // Naming Styles
namespace DALVERIO {




    [Cmdlet(VerbsCommon.New, "PWDocumentVersion", DefaultParameterSetName = "InputDocument")]
    public class NewPWDocumentVersion : PSCmdlet {


        private CommonTypes.ProjectWiseDocument[] inputDocuments;
        [Parameter(ParameterSetName = "InputDocument", Position = 0, Mandatory = true,
            ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseDocument[] InputDocument {
            get {
                return inputDocuments;
            }
            set {
                inputDocuments = value;
            }
        }

        [Parameter(Position = 1)]
        public string VersionString { get; set; }


        protected override void ProcessRecord() {
            var docList = new List<CommonTypes.ProjectWiseDocument>();
            // Any parameter set other than InputDocument ends the command with a terminating
            // error.
            switch (ParameterSetName) {
                case "InputDocument":
                    docList.AddRange(InputDocument); break;
                default:
                    this.ThrowTerminatingError(new ErrorRecord(new ArgumentException("Bad ParameterSetName"), "Unable To Find Input Documents", ErrorCategory.InvalidOperation, null));
                    return;
            }

            foreach (var doc in docList) {
                int docId = 0;
                if (!PWWrapper.aaApi_NewDocumentVersion(PWWrapper.NewVersionCreationFlags.AUTOINCREMENT | PWWrapper.NewVersionCreationFlags.CONVCURRTOOLD, doc.ProjectID, doc.DocumentID, VersionString, "Changed by PowerShell", ref docId)) {
                    BPSUtilities.WriteLog("Error changing document '{0}' to new version ", PWWrapper.GetDocumentNamePath(doc.ProjectID, doc.DocumentID));
                }
                // The version is read back even when creation failed, so doc.Version then holds
                // whatever the selected document reports; index 0 is the single document this
                // select returns.
                if (1 == PWWrapper.aaApi_SelectDocument(doc.ProjectID, doc.DocumentID)) {
                    doc.Version = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.VersionString, 0);
                }
            }

            // Emits each document separately, once per pipeline record.
            WriteObject(docList.ToArray(), true);
        }



    }
}
