/*
 * For each bound folder, calls SecurityReplication.ReplicateUserListSecurityWithUserListNames with
 * that folder's ProjectID and the new and old user list names, passing both names through
 * unchanged.
 */
using System.Management.Automation;
using static DALVERIO.CommonTypes;

namespace DALVERIO
{
    [Cmdlet(VerbsData.Update, "PWFolderSecurityByUserListSwap")]
    public class UpdatePWFolderSecurityByUserListSwap : PSCmdlet
    {
        private CommonTypes.ProjectWiseFolder[] inputFolders = new CommonTypes.ProjectWiseFolder[1];

        [Parameter(ParameterSetName = "InputFolder", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public ProjectWiseFolder[] InputFolder { get => inputFolders; set => inputFolders = value; }

        [Parameter(Mandatory = true, Position = 1)]
        public string NewUserListName { get; set; }
        [Parameter(Mandatory = true, Position = 2)]
        public string OldUserListName { get; set; }

        protected override void ProcessRecord()
        {
            if (ParameterSetName == "InputFolder")
            {
                foreach (ProjectWiseFolder pf in inputFolders)
                {
                    // Every folder in the bound array is handled within one ProcessRecord call, so
                    // an array piped as a single record is processed in one pass.
                    SecurityReplication.ReplicateUserListSecurityWithUserListNames(pf.ProjectID, NewUserListName, OldUserListName);
                }
            }
        }
    }
}
