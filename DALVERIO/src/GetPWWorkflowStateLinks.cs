/*
 * Writes the states of a named workflow in link order, one pipeline object per state, using
 * GetWorkflowStatesInOrder. A workflow with no head state writes nothing.
 */
using System.Collections.Generic;
using System.Management.Automation;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Get, "PWWorkflowStateLinks")]
    public class GetPWWorkflowStateLinks : PSCmdlet
    {
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = false)]
        public string WorkflowName { get; set; }

        protected override void ProcessRecord()
        {
            List<PWState> PWWorkflowStates = new List<PWState>();
            PWWorkflowStates = CommonWorkflowStateMethods.GetWorkflowStatesInOrder(WorkflowName);
            WriteObject(PWWorkflowStates.ToArray(), true);
        }
    }
}
