/*
 * Submits each piped document for renditioning with the given profile and then passes the
 * documents on. ProcessRecord stops early when no profile is defined or a named profile is not
 * found. Otherwise it calls Renditioning.SubmitRenditionRequest per document and logs success or
 * failure by the document's name path.
 */
using System;
using System.Management.Automation;
using System.Collections.Generic;

namespace DALVERIO
{
    /// <summary>
    /// New-PWRenditionRequest Cmdlet for DALVERIO module. 
    /// <para>Initiates a rendition request</para>
    /// <para>Accepts the new document result from a New-WFDocument</para>
    /// </summary>
    [Cmdlet(VerbsCommon.New, "PWRenditionRequest", DefaultParameterSetName = "InputDocuments")]
    public class NewPWRenditionRequest : PSCmdlet
    {
        private CommonTypes.ProjectWiseDocument[] inputDocuments;

        [Parameter(ParameterSetName = "InputDocuments", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseDocument[] InputDocuments
        {
            get
            {
                return inputDocuments;
            }

            set
            {
                inputDocuments = value;
            }
        }

        [Parameter(Position = 1)]
        public string ProfileName
        { get; set; }

        protected override void ProcessRecord()
        {
            List<CommonTypes.ProjectWiseDocument> PwDocs = new List<CommonTypes.ProjectWiseDocument>();

            if (!Renditioning.aaRendsvc_IsAtLeastOneProfileDefined())
            {
                BPSUtilities.WriteLog("No renditioning profiles defined.");
                return;
            }

            // Stays zero when ProfileName is empty. The not-found check below applies only to a
            // given name, so without one the requests are submitted with an empty or null
            // ProfileName.
            IntPtr lItemId = IntPtr.Zero;

            if (!string.IsNullOrEmpty(ProfileName))
            {
                lItemId = Renditioning.aaRendsvc_FindProfileByName(ProfileName);
            }

            if ((!(lItemId != IntPtr.Zero)) && (!string.IsNullOrEmpty(ProfileName)))
            {
                BPSUtilities.WriteLog("Profile '{0}' not found", ProfileName);
                return;
            }

            // Only InputDocuments is declared, so the default branch is reached only if the set
            // name differs.
            switch (this.ParameterSetName)
            {
                case "InputDocuments":
                    PwDocs.AddRange(InputDocuments);
                    break;
                default:
                    ThrowTerminatingError(new ErrorRecord(new ArgumentException("Bad ParameterSetName"), "Unable To Find Input Documents", ErrorCategory.InvalidOperation, null));
                    return;
            }

            // A failed submission is logged and does not stop the loop.
            foreach (CommonTypes.ProjectWiseDocument pdoc in PwDocs)
            {
                if (Renditioning.SubmitRenditionRequest(ProfileName, pdoc.ProjectID, pdoc.DocumentID))
                {
                    BPSUtilities.WriteLog("Submitted rendition request for '{0}' OK", PWWrapper.GetDocumentNamePath(pdoc.DocumentGUID));
                }
                else
                {
                    BPSUtilities.WriteLog("Error submitting rendition request for '{0}'", PWWrapper.GetDocumentNamePath(pdoc.DocumentGUID));
                }
            }

            // Every input document is written out whether or not its request succeeded, one object
            // at a time.
            WriteObject(PwDocs.ToArray(), true);
        }
    }
}
