/*
 * Moves each piped folder and its documents to a named workflow, optionally placing the documents
 * in a chosen state, through SQL updates on views of dms_doc and dms_proj. ProcessRecord resolves
 * NewWorkflow and NewState to IDs once per record and calls SetWorkflowAndState for each folder.
 * That method reads the workflow's state links to build a comma list of state IDs, taking the
 * first as the default state. Only when the folder is on a different workflow does it update the
 * documents in up to three steps and then the folder row. SQL failures go only to the debug
 * output.
 */
using System;
using System.Management.Automation;
using static DALVERIO.CommonTypes;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Set, "PWFolderWorkflow", DefaultParameterSetName = "InputFolder")]
    public class SetPWFolderWorkflow : PSCmdlet
    {
        ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];

        private void SetWorkflowAndState(int iCurrentProjectNo, int iWorkflowId, int iDesiredStateId)
        {
            // Views are created on every call with the results ignored; all updates below go
            // through them.
            PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_doc as select * from dms_doc");
            PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_proj as select * from dms_proj");

             // build state list
            int iWorkflowStateLinks = PWWrapper.aaApi_SelectWorkflowStateLinks(iWorkflowId, -1);
            // The first state link read becomes the default; for example, links to states 5, 7 and
            // 9 give iDefaultState 5 and sStateList '5,7,9'.
            int iDefaultState = 0;
            string sStateList = string.Empty;
            // Set when iDesiredStateId matches any linked state; without NewState the value
            // compared is 0.
            bool bStateIsInWorkflow = false;
            for (int i = 0; i < iWorkflowStateLinks; i++)
            {
                if (i == 0)
                {
                    iDefaultState = PWWrapper.aaApi_GetWorkflowStateLinkNumericProperty(PWWrapper.WorkflowStateProperty.StateId, i);
                    sStateList = string.Format("{0}", iDefaultState);
                }
                else
                {
                    sStateList += ",";
                    sStateList += string.Format("{0}", PWWrapper.aaApi_GetWorkflowStateLinkNumericProperty(PWWrapper.WorkflowStateProperty.StateId, i));
                }
                if (iDesiredStateId == PWWrapper.aaApi_GetWorkflowStateLinkNumericProperty(PWWrapper.WorkflowStateProperty.StateId, i))
                    bStateIsInWorkflow = true;
            }
            System.Diagnostics.Debug.WriteLine(string.Format("States: {0}", sStateList));

            if (PWWrapper.aaApi_SelectProject(iCurrentProjectNo) == 1)
            {
                int iCurrentDocumentWorkflow = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.WorkflowId, 0);
                // A folder already on the target workflow is left completely alone, including the
                // requested state.
                if (iCurrentDocumentWorkflow != iWorkflowId)
                {
                    // update documents using the WorkflowId to the new ones, but only pickup state numbers in the state list built above
                    string sSQLStatement = string.Format("update v_dms_doc set o_workflowno={0} where o_projectno={1} and o_stateno in ({2})", iWorkflowId, iCurrentProjectNo, sStateList);
                    // Step one: documents whose state already belongs to the new workflow keep
                    // that state and only take the new workflow ID.
                    bool bResult = PWWrapper.aaApi_ExecuteSqlStatement(sSQLStatement);
                    if (bResult == false)
                        System.Diagnostics.Debug.WriteLine(string.Format("Error executing: '{0}'", sSQLStatement));


                    sSQLStatement = string.Format("update v_dms_doc set o_workflowno={0}, o_stateno={1} where o_projectno={2} and o_workflowno={3}", iWorkflowId, iDefaultState, iCurrentProjectNo, iCurrentDocumentWorkflow);
                    // Step two: documents still on the old workflow get the new workflow and the
                    // default state. Because it runs after step one, it only catches documents
                    // that step one left behind. For example, with old workflow 2 and new states 5
                    // and 7, a document in state 7 keeps 7 and one in state 3 goes to 5.
                    bResult = PWWrapper.aaApi_ExecuteSqlStatement(sSQLStatement);
                    if (bResult == false)
                        System.Diagnostics.Debug.WriteLine(string.Format("Error executing: '{0}'", sSQLStatement));

                    if (bStateIsInWorkflow == true)
                    {
                        // Step three covers every document of the folder now on the new workflow,
                        // including documents that were already on it, and puts them all in the
                        // requested state.
                        sSQLStatement = string.Format("update v_dms_doc set o_stateno={1} where o_projectno={2} and o_workflowno={0}", iWorkflowId, iDesiredStateId, iCurrentProjectNo);
                        bResult = PWWrapper.aaApi_ExecuteSqlStatement(sSQLStatement);
                        if (bResult == false)
                            System.Diagnostics.Debug.WriteLine(string.Format("Error executing: '{0}'", sSQLStatement));
                    }


                    // update the workflow
                    sSQLStatement = string.Format("update v_dms_proj set o_workflowno={0}, o_stateno={1} where o_projectno={2}", iWorkflowId, iDefaultState, iCurrentProjectNo);
                    // The folder row always gets the default state, not iDesiredStateId.
                    bResult = PWWrapper.aaApi_ExecuteSqlStatement(sSQLStatement);
                    if (bResult == false)
                        System.Diagnostics.Debug.WriteLine(string.Format("Error executing: '{0}'", sSQLStatement));
                }
            }
        }

        [Parameter(ParameterSetName = "InputFolder", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public ProjectWiseFolder[] InputFolder
        {
            get
            {
                return inputFolders;
            }
            set
            {
                inputFolders = value;
            }
        }

        [Parameter(Position = 0, Mandatory = true)]
        public string NewWorkflow { get; set; }

        [Parameter(Position = 1)]
        public string NewState { get; set; }

        protected override void ProcessRecord()
        {
            if (base.ParameterSetName == "InputFolder")
            {
                int iWorkflowId = PWWrapper.GetWorkflowId(NewWorkflow);
                // 0 or less means the workflow was not found; the error is non-terminating, so
                // later pipeline records are still tried.
                if (iWorkflowId < 1)
                {
                    WriteError(new ErrorRecord(new Exception(string.Format("Workflow '{0}' not found", NewWorkflow)), "Workflow not found", ErrorCategory.InvalidArgument, null));
                    return;
                }

                // Stays 0 when NewState is omitted.
                int iStateId = 0;
                if (string.IsNullOrEmpty(NewState) == false)
                {
                    // Used as returned; an ID that is not among the workflow's states only causes
                    // step three to be skipped.
                    iStateId = PWWrapper.GetStateId(NewState);
                }

                foreach (ProjectWiseFolder fld in inputFolders)
                {
                    SetWorkflowAndState(fld.ProjectID, iWorkflowId, iStateId);
                }
            }
        }
    }
}
