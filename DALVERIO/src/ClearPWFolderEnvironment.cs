/*
 * Removes the environment from each piped folder by sending aaApi_ModifyProject2 a request with
 * EnvironmentID 0. ProcessRecord passes each folder's ProjectID to ClearEnvironment, which first
 * asks whether the folder sits under an environment naming-rule table. If it does, the folder is
 * only changed when that table has no link data row for it. Otherwise the folder's own environment
 * is read, and the folder is cleared when no environment is set or when that environment's table
 * has no link data row for it. Results go only to the verbose stream, so a failure never stops the
 * pipeline.
 */
using System;
using static DALVERIO.CommonTypes;
using System.Management.Automation;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Clear, "PWFolderEnvironment", DefaultParameterSetName = "InputFolder")]
    public class ClearPWFolderEnvironment : PSCmdlet
    {
        /// <summary>
        /// Holds the InputFolder value; binding replaces it with the piped array before
        /// ProcessRecord walks it.
        /// </summary>
        ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];

        /// <summary>
        /// Works on a folder's ProjectID and decides from the folder's setup whether ModifyProject2
        /// may reset its environment; it returns nothing and reports only through WriteVerbose.
        /// </summary>
        private void ClearEnvironment(int iCurrentProjectId)
        {
            int iCurrentTableId = 0;
            int iEnvironmentTableId = 0;
            int iNamingRuleId = 0;
            int iCounter = 0;

            // True when the project is governed by an environment table; of the three values
            // filled in by reference, only iEnvironmentTableId is used below.
            if (PWWrapper.aaApi_GetEnvTableInfoByProject(iCurrentProjectId, ref iCurrentTableId, ref iEnvironmentTableId, ref iNamingRuleId) == true)
            {
                // This folder is under an environment Naming Rule table, and relies on an a linkdata recirod to set its environment
                // Using the folder's Environment can cause data integrity issues

                int iLinkDataRes = 0;
                // The project is changed only when this link data selection returns 0 rows for it;
                // a folder that still has a row in the environment table keeps its environment.
                if (PWWrapper.aaApi_SelectLinkDataByObject(iEnvironmentTableId, PWWrapper.ObjectTypeForLinkData.Project, iCurrentProjectId, 0, string.Empty, ref iLinkDataRes, null, PWWrapper.LinkDataSelectFlags.ReadAccessOnly) == 0)
                {
                    PWWrapper.VaultDescriptor projDesc = new PWWrapper.VaultDescriptor();
                    projDesc.Flags = 3;  // flags for existing project, all we do is change the envionment, neeed returned in nPJ
                    // EnvironmentID 0 clears the assignment, and VaultID names the folder to
                    // change.
                    projDesc.EnvironmentID = 0;
                    projDesc.VaultID = iCurrentProjectId;

                    if (PWWrapper.aaApi_ModifyProject2(ref projDesc) == false)
                    {
                        WriteVerbose(string.Format("Error clearing environment on '{0}'", PWWrapper.GetProjectNamePath2(iCurrentProjectId)));
                    }
                    else
                    {
                        WriteVerbose(string.Format("Cleared {0} projects", ++iCounter));
                    }
                }
            }
            else
            {
                // Set the environment on the project itself
                if (PWWrapper.aaApi_SelectProject(iCurrentProjectId) == 1)
                {
                    bool bNeedToModify = false;
                    // Reads the environment of the project just selected; 0 or less means none is
                    // set, and that case goes straight to the update.
                    int iCurrentEnv = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.Environment, 0);
                    if (iCurrentEnv > 0)
                    {
                        // The current environment must be selected before its TableId can be read;
                        // if selection fails the folder is left unchanged.
                        if (1 == PWWrapper.aaApi_SelectEnv(iCurrentEnv))
                        {
                            int iTableId = PWWrapper.aaApi_GetEnvNumericProperty(PWWrapper.EnvironmentProperty.TableId, 0);
                            int iLinkDataRes = 0;
                            // As in the naming-rule branch, a link data row in the environment's
                            // table for this folder keeps its environment.
                            if (PWWrapper.aaApi_SelectLinkDataByObject(iTableId, PWWrapper.ObjectTypeForLinkData.Project, iCurrentProjectId, 0, string.Empty, ref iLinkDataRes, null, PWWrapper.LinkDataSelectFlags.ReadAccessOnly) == 0)
                            {
                                bNeedToModify = true;
                            }
                        }
                    }
                    else
                        bNeedToModify = true;

                    if (bNeedToModify == true)
                    {
                        PWWrapper.VaultDescriptor projDesc = new PWWrapper.VaultDescriptor();
                        projDesc.Flags = 3;  // flags for existing project, all we do is change the envionment, neeed returned in nPJ
                        projDesc.EnvironmentID = 0;
                        projDesc.VaultID = iCurrentProjectId;

                        if (PWWrapper.aaApi_ModifyProject2(ref projDesc) == false)
                        {
                            WriteVerbose(string.Format("Error clearing environment on '{0}'", PWWrapper.GetProjectNamePath2(iCurrentProjectId)));
                        }
                        else
                        {
                            WriteVerbose(string.Format("Cleared {0} projects", ++iCounter));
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
     

        protected override void ProcessRecord()
        {
            // Only the InputFolder set is declared, so this test holds on every call;
            // ProcessRecord runs once per pipeline record and handles each folder in the bound
            // array.
            if (base.ParameterSetName == "InputFolder")
            {
                foreach (ProjectWiseFolder fld in inputFolders)
                {
                    ClearEnvironment(fld.ProjectID);
                }
            }
            // Written after every record, whether or not any folder changed.
            WriteVerbose("Environment update complete");
        }
    }
}
