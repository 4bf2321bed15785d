/*
 * Assigns a named environment to each piped folder. ProcessRecord resolves NewEnvironment to an ID
 * once per record and ends the pipeline with a terminating error when the lookup gives 0 or less;
 * otherwise each folder's ProjectID goes to SetEnvironment. SetEnvironment sends ModifyProject2
 * the new environment ID only when no link data row ties the folder to its current setup. This
 * holds both for folders under a naming-rule table and for folders with their own environment.
 * Failures are reported only on the verbose stream.
 */
using System;
using System.Management.Automation;
using static DALVERIO.CommonTypes;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Set, "PWFolderEnvironment", DefaultParameterSetName = "InputFolder")]
    public class SetPWFolderEnvironment : PSCmdlet
    {
        /// <summary>
        /// Bound pipeline folders; each one receives the same environment ID.
        /// </summary>
        ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];

        /// <summary>
        /// Follows the same decision path as ClearEnvironment in ClearPWFolderEnvironment, but
        /// writes iEnvironmentId instead of 0 and skips folders that already have the target.
        /// </summary>
        private void SetEnvironment(int iProjectId, int iEnvironmentId)
        {
            int iCurrentTableId = 0;
            int iEnvironmentTableId = 0;
            int iNamingRuleId = 0;

            // True when the folder is under an environment naming-rule table; the table IDs are
            // filled in by reference, and iNamingRuleId is not used afterwards.
            if (PWWrapper.aaApi_GetEnvTableInfoByProject(iProjectId, ref iCurrentTableId, ref iEnvironmentTableId, ref iNamingRuleId) == true)
            {
                // This folder is under an environment Naming Rule table, and relies on an a linkdata recirod to set its environment
                // Using the folder's Environment can cause data integrity issues

                if (iCurrentTableId != iEnvironmentId)
                {
                    // Only process folders that do not have the new environment associated
                    int iLinkDataRes = 0;
                    // The change goes ahead only when this lookup in the environment's table
                    // returns 0 rows for the folder.
                    if (PWWrapper.aaApi_SelectLinkDataByObject(iEnvironmentTableId, PWWrapper.ObjectTypeForLinkData.Project, iProjectId, 0, null, ref iLinkDataRes, null, PWWrapper.LinkDataSelectFlags.ReadAccessOnly) == 0)
                    {
                        PWWrapper.VaultDescriptor projDesc = new PWWrapper.VaultDescriptor();
                        projDesc.Flags = 3;  // flags for existing project, all we do is change the envionment, neeed returned in nPJ
                        // The requested ID replaces whatever environment the folder had.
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
                    // Current environment of the selected folder; 0 or less means none is set,
                    // which always leads to the update.
                    int iCurrentEnv = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.Environment, 0);
                    if (iCurrentEnv > 0)
                    {
                        // A folder already on the requested environment is left unchanged.
                        if (iCurrentEnv == iEnvironmentId)
                        {
                        }
                        else
                        {
                            // The current environment's TableId is needed for the link data check;
                            // if the environment cannot be selected, the folder is not changed.
                            if (PWWrapper.aaApi_SelectEnv(iCurrentEnv) == 1)
                            {
                                int iTableId = PWWrapper.aaApi_GetEnvNumericProperty(PWWrapper.EnvironmentProperty.TableId, 0);
                                int iLinkDataRes = 0;
                                // For example, with current environment 3, a link data row in its
                                // table keeps the folder on 3, and no row means the folder is
                                // moved to the new ID.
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

        [Parameter(Position = 0, Mandatory = true)]
        public string NewEnvironment { get; set; }

        protected override void ProcessRecord()
        {
            if (base.ParameterSetName == "InputFolder")
            {
                // Looked up once per pipeline record, before any folder is touched.
                int iEnvId = PWWrapper.GetEnvironmentId(NewEnvironment);
                if(iEnvId > 0)
                {
                    foreach (ProjectWiseFolder fld in inputFolders)
                    {
                        SetEnvironment(fld.ProjectID, iEnvId);
                    }
                }
                else
                    ThrowTerminatingError(new ErrorRecord(new ArgumentException(string.Format("Environment '{0}' not found", NewEnvironment)), string.Format("Environment '{0}' not found", NewEnvironment), ErrorCategory.InvalidOperation, null));

            }
        }
    }
}
