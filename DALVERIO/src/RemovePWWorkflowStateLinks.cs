/*
 * Removes a named state from a named workflow, then writes the workflow's states in link order.
 * The state is searched only among states reached by following the links, compared
 * case-insensitively, and the first match is removed. A failed removal is logged and ends the
 * cmdlet with no output. A name that matches nothing removes nothing, but the list is still
 * written.
 */
using System.Collections.Generic;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Remove, "PWWorkflowStateLinks")]
    public class RemovePWWorkflowStateLinks : PSCmdlet
    {
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaApi_RemoveStateFromWorkflow(int iWorkflowId, int iStateId);

        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = false)]
        public string WorkflowName { get; set; }
        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = false)]
        public string StateName { get; set; }

        protected override void ProcessRecord()
        {
            List<PWState> PWWorkflowStates = new List<PWState>();
            PWWorkflowStates = CommonWorkflowStateMethods.GetWorkflowStatesInOrder(WorkflowName);

            // Resolved by name separately from the id used inside GetWorkflowStatesInOrder.
            int iWorkflowId = CommonWorkflowStateMethods.getWorkflowIDByName(WorkflowName); 

            foreach (var item in PWWorkflowStates)
            {
                string statename = item.Name;
                if (statename.ToLower().Equals(StateName.ToLower()))
                {
                    if (!aaApi_RemoveStateFromWorkflow(iWorkflowId, item.Id))
                    {
                        BPSUtilities.WriteLog("ERROR: Failed to remove \"{0}\" state from \"{1}\" workflow.", StateName, WorkflowName);
                        BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));

                        return;
                    } 
                    break;
                }
            }

           // Re-read after the removal. Without the enumerate flag, the whole array is written as
           // a single object.
           PWWorkflowStates = CommonWorkflowStateMethods.GetWorkflowStatesInOrder(WorkflowName);
           WriteObject(PWWorkflowStates.ToArray());
        }
    }
}
