/*
 * Get-PWReferenceReportForDocuments takes CommonTypes.ProjectWiseDocument objects, usually from
 * the pipeline. It passes them with an output path to ReferenceReporting.ReferenceReportDocuments,
 * which builds and writes the parent-to-reference report.
 */
using System.Collections.Generic;
using System.Management.Automation;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Get, "PWReferenceReportForDocuments", DefaultParameterSetName = "InputDocument")]
    public class GetReferenceReportForDocuments : PSCmdlet
    {
        /// <summary>
        /// Backing field for InputDocument. PowerShell binds the incoming document array to it
        /// before each ProcessRecord call.
        /// </summary>
        CommonTypes.ProjectWiseDocument[] inputDocuments;
        [Parameter(ParameterSetName = "InputDocument", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseDocument[] InputDocument
        {
            get { return inputDocuments; }
            set { inputDocuments = value; }
        }

        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true)]
        public string OutputFilePath
        {
            get;
            set;
        }

        /// <summary>
        /// Runs once per bound input. Each call builds its own list and makes its own report call,
        /// so each call reports only the documents bound for that record.
        /// </summary>
        protected override void ProcessRecord()
        {
            List<CommonTypes.ProjectWiseDocument> documents = new List<CommonTypes.ProjectWiseDocument>();

            switch (ParameterSetName)
            {
                case "InputDocument":
                    documents.AddRange(InputDocument);
                    break;
                default:
                    // Any parameter set other than InputDocument stops the pipeline with a
                    // terminating error, and the return after it is never reached.
                    ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("Bad ParameterSetName"), "Unable To Find Input Documents", ErrorCategory.InvalidArgument, null));
                    return;
            }

            // An empty input array makes no report call, so no file is written.
            if (documents.Count > 0)
            {
                ReferenceReporting.ReferenceReportDocuments(documents, OutputFilePath);
            }
        }
    }
}
