/*
 * Makes a named view the default view for each piped folder. ProcessRecord looks the view up with
 * SQL on dms_view, limited to one fixed view type and to o_userno 0, and requires exactly one
 * match. It then calls aaApi_SetDefaultView for each folder with that view number and two fixed
 * GUIDs. A missing or ambiguous name ends the pipeline with a terminating error, while an
 * exception during the update is only logged and leaves that record's remaining folders unchanged.
 */
using System;
using System.Management.Automation;
using System.Data;
using static DALVERIO.CommonTypes;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Set, "PWFolderView", DefaultParameterSetName = "InputFolder")]
    public class SetPWFolderView : PSCmdlet
    {
        /// <summary>
        /// Bound pipeline folders; each one receives the same default view.
        /// </summary>
        ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];

        private void SetEnvironment(int iProjectId, int iEnvironmentId)
        {
            int iCurrentTableId = 0;
            int iEnvironmentTableId = 0;
            int iNamingRuleId = 0;

            if (PWWrapper.aaApi_GetEnvTableInfoByProject(iProjectId, ref iCurrentTableId, ref iEnvironmentTableId, ref iNamingRuleId) == true)
            {
                // This folder is under an environment Naming Rule table, and relies on an a linkdata recirod to set its environment
                // Using the folder's Environment can cause data integrity issues

                if (iCurrentTableId != iEnvironmentId)
                {
                    // Only process folders that do not have the new environment associated
                    int iLinkDataRes = 0;
                    if (PWWrapper.aaApi_SelectLinkDataByObject(iEnvironmentTableId, PWWrapper.ObjectTypeForLinkData.Project, iProjectId, 0, null, ref iLinkDataRes, null, PWWrapper.LinkDataSelectFlags.ReadAccessOnly) == 0)
                    {
                        PWWrapper.VaultDescriptor projDesc = new PWWrapper.VaultDescriptor();
                        projDesc.Flags = 3;  // flags for existing project, all we do is change the envionment, neeed returned in nPJ
                        projDesc.EnvironmentID = iEnvironmentId;
                        projDesc.VaultID = iProjectId;

                        if (PWWrapper.aaApi_ModifyProject2(ref projDesc) == false)
                        {
                            WriteVerbose(string.Format("Error setting new environment on '{0}'", PWWrapper.GetProjectNamePath2(iProjectId)));
                        }
                    }
                }
            }
            else
            {
                // Set the environment on the project itself
                if (PWWrapper.aaApi_SelectProject(iProjectId) == 1)
                {
                    bool bNeedToModify = false;
                    int iCurrentEnv = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.Environment, 0);
                    if (iCurrentEnv > 0)
                    {
                        if (iCurrentEnv == iEnvironmentId)
                        {
                        }
                        else
                        {
                            if (PWWrapper.aaApi_SelectEnv(iCurrentEnv) == 1)
                            {
                                int iTableId = PWWrapper.aaApi_GetEnvNumericProperty(PWWrapper.EnvironmentProperty.TableId, 0);
                                int iLinkDataRes = 0;
                                if (PWWrapper.aaApi_SelectLinkDataByObject(iTableId, PWWrapper.ObjectTypeForLinkData.Project, iProjectId, 0, null, ref iLinkDataRes, null, PWWrapper.LinkDataSelectFlags.ReadAccessOnly) == 0)
                                {
                                    bNeedToModify = true;
                                }
                            }
                        }
                    }
                    else
                        bNeedToModify = true;

                    if (bNeedToModify == true)
                    {
                        PWWrapper.VaultDescriptor projDesc = new PWWrapper.VaultDescriptor();
                        projDesc.Flags = 3;  // flags for existing project, all we do is change the envionment, neeed returned in nPJ
                        projDesc.EnvironmentID = iEnvironmentId;
                        projDesc.VaultID = iProjectId;

                        if (PWWrapper.aaApi_ModifyProject2(ref projDesc) == false)
                        {
                            WriteVerbose(string.Format("Error setting new environment on '{0}'", PWWrapper.GetProjectNamePath2(iProjectId)));
                        }
                    }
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

        /// <summary>
        /// Matched exactly against o_name; a null value is searched as an empty name.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true)]
        public string View { get; set; }

        protected override void ProcessRecord()
        {
            if (base.ParameterSetName == "InputFolder")
            {
                // Single quotes in the name are doubled so it stays one SQL string literal, for
                // example Site's plan becomes 'Site''s plan'. The type GUID here must match
                // viewClassId below.
                DataTable dt = PWWrapper.CreateDataTableFromSQLSelect( string.Format("SELECT o_viewno FROM dms_view where o_viewtype='2073fbc1-2fbf-496f-9de0-015ab4010e94' and o_userno=0 and o_name='{0}'", (View ?? string.Empty).Replace("'", "''")), "Views");
                // Requires exactly one column and one row, so both no match and duplicate names
                // fall through to the terminating error below.
                if (dt.Columns.Count == 1 && dt.Rows.Count == 1)
                {
                    // Any exception skips the folders not yet handled in this record and is only
                    // written to the log.
                    try
                    {
                        // The cast assumes o_viewno comes back as an int; any other type throws
                        // into the catch below.
                        int viewId = (int)dt.Rows[0]["o_viewno"];
                        Guid userId = new Guid("67536006-10e4-4428-86b1-bbcc11699ded");
                        // The same view type GUID as in the SQL filter above; if one is changed,
                        // the other must be changed with it.
                        Guid viewClassId = new Guid("2073fbc1-2fbf-496f-9de0-015ab4010e94");
                        foreach (ProjectWiseFolder fld in inputFolders)
                        {
                            // Passes the same view number and GUIDs for every folder's ProjectID;
                            // the call's return value is not inspected.
                            PWWrapper.aaApi_SetDefaultView(0, ref userId, fld.ProjectID, ref viewClassId, viewId);

                        }
                    }
                    catch (Exception excp)
                    {
                        BPSUtilities.WriteLog("Error: {0}\n{1}", excp.Message, excp.StackTrace);
                    }
                }
                else
                    ThrowTerminatingError(new ErrorRecord(new ArgumentException(string.Format("View '{0}' not found", View)), string.Format("View '{0}' not found", View), ErrorCategory.InvalidOperation, null));

            }
        }
    }
}
