/*
 * Lists every workflow as PWWorkflow objects, reading id, name and description by row index. A
 * count of 0 or less leaves the list empty, so nothing is written. Otherwise each workflow is
 * emitted separately because the list is enumerated.
 */
using System.Collections.Generic;
using System.Management.Automation;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Get, "PWWorkflows")]
    public class GetPWWorkflows : PSCmdlet
    {
        protected override void ProcessRecord()
        {
            List<PWWorkflow> PWWorkflows = new List<PWWorkflow>();
            // A -1 from a failed select is handled the same as no workflows.
            int iCount = PWWrapper.aaApi_SelectAllWorkflows();
            if (iCount > 0)
            {
                for (int i = 0; i < iCount; i++)
                {
                    PWWorkflow PWWorkflow = new PWWorkflow();
                    PWWorkflow.Id = PWWrapper.aaApi_GetWorkflowId(i);
                    PWWorkflow.Name = PWWrapper.aaApi_GetWorkflowStringProperty(
                        PWWrapper.WorkflowProperty.Name, i);
                    PWWorkflow.Description = PWWrapper.aaApi_GetWorkflowStringProperty(
                        PWWrapper.WorkflowProperty.Description, i);

                    PWWorkflows.Add(PWWorkflow);
                }
            }
            WriteObject(PWWorkflows, true);
        }
    }
}
