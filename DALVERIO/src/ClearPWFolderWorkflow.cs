/*
 * Detaches each piped folder, and the documents in it that use the folder's workflow, from that
 * workflow by writing 0 to the workflow and state columns with SQL. ProcessRecord hands each
 * folder's ProjectID to ClearWorkflowAndState. That method reads the folder's workflow and, only
 * when one is set, updates the document rows first and then the folder row. SQL failures go only
 * to the debug output.
 */
using static DALVERIO.CommonTypes;
using System.Management.Automation;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Clear, "PWFolderWorkflow", DefaultParameterSetName = "InputFolder")]
    public class ClearPWFolderWorkflow : PSCmdlet
    {
        ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];

        private void ClearWorkflowAndState(int iCurrentProjNo)
        {
            // These views are created on every call and the results are ignored; the updates below
            // go through v_dms_doc and v_dms_proj, not the base tables.
            PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_doc as select * from dms_doc");
            PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_proj as select * from dms_proj");

            if (PWWrapper.aaApi_SelectProject(iCurrentProjNo) == 1)
            {
                int iCurrentDocumentWorkflow = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.WorkflowId, 0);

                // A folder with no workflow (0) is skipped entirely, so any documents in it keep
                // whatever workflow they carry.
                if (iCurrentDocumentWorkflow > 0)
                {
                    // update documents using the WorkflowId to the new ones
                    string sSQLStatement = string.Format("update v_dms_doc set o_workflowno={0}, o_stateno={0} where o_projectno={1} and o_workflowno={2}",
                                                            0, iCurrentProjNo, iCurrentDocumentWorkflow);
                    // Resets only the documents of this folder that are on the folder's workflow;
                    // for example, with folder workflow 12, documents with o_workflowno=12 are
                    // cleared and documents on any other workflow are untouched.
                    bool bResult = PWWrapper.aaApi_ExecuteSqlStatement(sSQLStatement);
                    if (bResult == false)
                        System.Diagnostics.Debug.WriteLine(string.Format("Error executing: '{0}'", sSQLStatement));

                    // update the workflow
                    sSQLStatement = string.Format("update v_dms_proj set o_workflowno={0}, o_stateno={1} where o_projectno={2}", 0, 0, iCurrentProjNo);
                    // Runs even when the document update failed, so the folder row is still
                    // cleared.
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


        protected override void ProcessRecord()
        {
            if (base.ParameterSetName == "InputFolder")
            {
                foreach (ProjectWiseFolder fld in inputFolders)
                {
                    ClearWorkflowAndState(fld.ProjectID);
                }
            }
        }

    }
}
