/*
 * Deletes a workflow by name through a direct dmscli.dll call. Success writes true. Failure logs
 * the API's last error message and writes nothing.
 */
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Remove, "PWWorkflow")]
    public class RemovePWWorkflow : PSCmdlet
    {
        /// <summary>
        /// Unicode marshalling passes WorkflowName as a wide string.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaApi_DeleteWorkflowByName(string sWorkflowName);

        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = false)]
        public string WorkflowName { get; set; }

        protected override void ProcessRecord()
        {
            if (!aaApi_DeleteWorkflowByName(WorkflowName))
            {
                BPSUtilities.WriteLog("ERROR: Failed to remove workflow.");
                BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
            }
            else
                WriteObject(true);
        }
    }
}
