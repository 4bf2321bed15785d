/*
 * Deletes a workflow state by name through a direct dmscli.dll call. Success writes true. Failure
 * logs the API's last error message and writes nothing.
 */
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Remove, "PWState")]
    public class RemovePWState : PSCmdlet
    {
        /// <summary>
        /// Unicode marshalling passes StateName as a wide string.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
		public static extern bool aaApi_DeleteStateByName(string sStatename);

        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = false)]
        public string StateName { get; set; }

        protected override void ProcessRecord()
        {
            if (!aaApi_DeleteStateByName(StateName))
            {
                BPSUtilities.WriteLog("ERROR: Failed to remove state.");
                BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
            }
            else
                WriteObject(true);
        }
    }
}
