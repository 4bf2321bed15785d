/*
 * Inserts an existing state into a workflow, with both given by name and resolved to ids through
 * CommonWorkflowStateMethods. With no neighbour names, it scans the workflow's states for the
 * first whose link has no next state and places the new state after it. Otherwise the named
 * neighbours are resolved, and an omitted one becomes 0. The four ids go to the add call, and the
 * outcome is written as a boolean.
 */
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Add, "PWWorkflowState")]
    public class AddPWWorkflowState : PSCmdlet
    {
        /// <summary>
        /// Unicode P/Invoke binding into dmscli.dll that takes a workflow id, a state id and
        /// previous and next state ids.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaApi_MoveStateInWorkflow(int iWorkflowId, int iStateId, int iPrevStateId, int iNextStateId);

        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = false)]
        public string WorkflowName { get; set; }
        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = false)]
        public string StateName { get; set; }
        [Parameter(Mandatory = false, ValueFromPipeline = false)]
        public string PreviousStateName { get; set; }
        [Parameter(Mandatory = false, ValueFromPipeline = false)]
        public string NextStateName { get; set; }

        protected override void ProcessRecord()
        {
            int iWorkflowID = 0;
            int iStateID = 0;
            int iPrevStateID = 0;
            int iNextStateID = 0;

            iWorkflowID = CommonWorkflowStateMethods.getWorkflowIDByName(WorkflowName);
            iStateID = CommonWorkflowStateMethods.getStateIDByName(StateName);

            int iCount = PWWrapper.aaApi_SelectStatesByWorkflow(iWorkflowID);
            // Both neighbours omitted: for each state its links are selected and the next id of
            // the first link is read. The first state with next 0 becomes the previous state. For
            // example, a chain 10, 20, 30 with 30 having next 0 gives previous 30 and next 0.
            if (string.IsNullOrEmpty(PreviousStateName) && string.IsNullOrEmpty(NextStateName))
            { 
                for (int i = 0; i < iCount; i++)
                {
                    int tempStateID = PWWrapper.aaApi_GetStateId(i);
                    int tempWorkflowLinks = PWWrapper.aaApi_SelectWorkflowStateLinks(iWorkflowID, tempStateID);
                    int iNext = PWWrapper.aaApi_GetWorkflowStateLinkNumericProperty(
                        PWWrapper.WorkflowStateProperty.NextStateID, 0);
                    int iPrevious = PWWrapper.aaApi_GetWorkflowStateLinkNumericProperty(
                        PWWrapper.WorkflowStateProperty.PreviousStateID, 0);

                    // If no state has next 0, or the workflow has no states, the previous id stays
                    // 0.
                    if (iNext == 0)
                    {
                        iPrevStateID = tempStateID;
                        break;
                    }
                }
            }
            else
            {
                // A name that getStateIDByName cannot find yields -1, which is passed on
                // unchanged.
                iPrevStateID = string.IsNullOrEmpty(PreviousStateName) ? 0 : CommonWorkflowStateMethods.getStateIDByName(PreviousStateName);
                iNextStateID = string.IsNullOrEmpty(NextStateName) ? 0 : CommonWorkflowStateMethods.getStateIDByName(NextStateName);
            }

            // On failure the API's last error message is logged.
            if (!PWWrapper.aaApi_AddStateToWorkflow(iWorkflowID, iStateID, iPrevStateID, iNextStateID))
            {
                BPSUtilities.WriteLog("ERROR: Failed to add workflow state.");
                BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                WriteObject(false);
                return;
            }
            // True is written only when the add succeeded. A failure is logged and false is written.
            WriteObject(true);
        }
    }
}
