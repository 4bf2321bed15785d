/*
 * Moves a ProjectWise folder under a new parent, or to the top level when the second argument is
 * the literal _ROOT_. Both paths are resolved to project numbers, and a number below 1 counts as
 * not found. The move itself is done by NewPWRichProjectsFromSpreadsheet.MoveFolder, and each
 * outcome is only logged; nothing is written to the pipeline.
 */
using System.Management.Automation;
#pragma warning disable IDE1006 // Naming Styles
namespace DALVERIO {




    [Cmdlet(VerbsCommon.Move, "PWFolder")]
    public class MovePWFolder : PSCmdlet {


        [Parameter(Position = 0, Mandatory = true)]
        public string FolderPath { get; set; }

        [Parameter(Position = 1, Mandatory = true)]
        public string NewParentPath_Or_ROOT_ { get; set; }

        protected override void ProcessRecord() {
            int proj1 = PWWrapper.GetProjectNoFromPath(FolderPath);
            if (proj1 < 1) {
                BPSUtilities.WriteLog("Folder '{0}' not found.", FolderPath);
            }
            else {
                //Allow moving to the top level
                int proj2;
                // _ROOT_ maps to parent number 0, which is accepted only through this branch; any
                // resolved path below 1 stops the move.
                if (NewParentPath_Or_ROOT_ == "_ROOT_")
                    proj2 = 0;
                else {
                    proj2 = PWWrapper.GetProjectNoFromPath(NewParentPath_Or_ROOT_);
                    if (proj2 < 1) {
                        BPSUtilities.WriteLog("New parent folder '{0}' not found.", NewParentPath_Or_ROOT_);
                        return;
                    }
                }

                if (NewPWRichProjectsFromSpreadsheet.MoveFolder(proj1, proj2)) {
                    // The logged destination is re-read from proj1's current path after the move,
                    // not taken from the argument.
                    BPSUtilities.WriteLog("Moved '{0}' to '{1}' OK", FolderPath, PWWrapper.GetProjectNamePath2(proj1));
                }
                else {
                    BPSUtilities.WriteLog("Error moving '{0}' to '{1}'", FolderPath, NewParentPath_Or_ROOT_);
                }
            }


        }


    }
}
