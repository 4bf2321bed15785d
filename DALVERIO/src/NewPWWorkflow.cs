/*
 * Creates a workflow of the DocumentAndProject type from a name and an optional description, then
 * reads it back and writes it as a PWWorkflow. The create call returns the new id through ref.
 * That id is used to select the workflow and read its name and description from row 0. A failed
 * create is only logged, and nothing is written.
 */
using System.Management.Automation;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.New, "PWWorkflow")]
    public class NewPWWorkflow : PSCmdlet
    {
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = false)]
        public string WorkflowName { get; set; }
        [Parameter(Position = 1, Mandatory = false, ValueFromPipeline = false)]
        public string WorkflowDescription { get; set; }

        protected override void ProcessRecord()
        {
            // Stays -1 until the create call writes the new id.
            int iWorkflowId = -1;

            if (!PWWrapper.aaApi_CreateWorkflow(
                    ref iWorkflowId,
                    PWWrapper.WorkflowTypes.DocumentAndProject,
                    WorkflowName,
                    WorkflowDescription))
            {
                BPSUtilities.WriteLog("ERROR: Failed to create new workflow.");
                BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
            }
            else
            {
                PWWorkflow newWorkflow = new PWWorkflow();
                // A select result of -1 or 0 still writes a PWWorkflow, holding Id 0 and a null
                // name and description.
                switch (PWWrapper.aaApi_SelectWorkflow(iWorkflowId))
                {
                    case -1:
                        BPSUtilities.WriteLog("ERROR: Failed to select workflow.");
                        BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        break;
                    case 0:
                        break;
                    case 1:
                        newWorkflow.Id = iWorkflowId;
                        newWorkflow.Name = PWWrapper.aaApi_GetWorkflowStringProperty(PWWrapper.WorkflowProperty.Name, 0);
                        newWorkflow.Description = PWWrapper.aaApi_GetWorkflowStringProperty(PWWrapper.WorkflowProperty.Description, 0);
                        break;
                }
                WriteObject(newWorkflow);
            }
        }
    }
}
