/*
 * Downgrades a ProjectWise rich project back to an ordinary folder through a P/Invoke into
 * dmscli.dll. ProcessRecord checks for an active datasource, resolves FolderPath to a project id,
 * and selects that project to read its type. It calls the downgrade only when the type is a rich
 * project, and can include sub-projects if the switch is set. Failures are logged through
 * BPSUtilities, and nothing is written to the pipeline.
 */
using System;
using System.Management.Automation;
using System.Runtime.InteropServices;
using System.Text;

namespace DALVERIO
{
    [CmdletAttribute(VerbsData.Convert, "PWRichProjectToFolder")]
    public class ConvertPWRichProjectToFolder : Cmdlet
    {
        /// <summary>
        /// Declared with a Unicode charset; it takes the project id and a flag that says whether
        /// sub-projects are downgraded too, and it returns true on success.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaApi_DowngradeProjectToFolder(int iProjectID, bool downgradeSubPrj);

        /// <summary>
        /// Backing field for the DowngradeSubProjects switch; its value is passed directly to the
        /// downgrade call.
        /// </summary>
        public bool bDowngradeSubProjects = false;

        /// <summary>
        /// Is the path to the rich project to downgrade.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = false, HelpMessage = "Folder path and name to upgrade to rich project.")]
        public string FolderPath { get; set; }

        [Parameter(Mandatory = false, ValueFromPipeline = false, HelpMessage = "Specifies whether to downgrade all sub-projects within the specified folder.")]
        public SwitchParameter DowngradeSubProjects
        {
            get
            {
                return this.bDowngradeSubProjects;
            }
            set
            {
                this.bDowngradeSubProjects = value;
            }
        }

        protected override void ProcessRecord()
        {
            IntPtr datasource = IntPtr.Zero;
            datasource = PWWrapper.aaApi_GetActiveDatasource();
            if (datasource == IntPtr.Zero)
            {
                BPSUtilities.WriteLog("Not logged into to a ProjectWise datasource.");
                return;
            }

            //Get the project with the specified name.
            int iProjectFound = PWWrapper.GetProjectNoFromPath(this.FolderPath);

            //Get the Project Id for the specified project name.
            iProjectFound = PWWrapper.aaApi_GetProjectIdByNamePath(FolderPath);
            // Only the id returned by aaApi_GetProjectIdByNamePath is checked here; a value below
            // 1 means the folder was not found.
            if (iProjectFound < 1)
            {
                BPSUtilities.WriteLog("Folder '{0}' not found in current datasource.", this.FolderPath);
                return;
            }

            //Select the project
            int iSelect = PWWrapper.aaApi_SelectProject(iProjectFound);
            // A negative select result is logged, but execution still continues to the type check.
            if (iSelect < 0)
            {
                BPSUtilities.WriteLog("ERROR: Failed to select project.");
                BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
            }

            //Get the type of project.
            int iPrjType = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.PROJECT_TYPE, 0);
            // Only FL_RICH_PROJECT is downgraded; any other project type is logged and skipped.
            if (iPrjType != (int)PWWrapper.ProjectType.FL_RICH_PROJECT)
            {
                BPSUtilities.WriteLog("Project {0} is not a rich project.", this.FolderPath);
                return;
            }

            //Perform a downgrade.
            if (!ConvertPWRichProjectToFolder.aaApi_DowngradeProjectToFolder(iProjectFound, this.bDowngradeSubProjects))
            {
                //ERROR.
                BPSUtilities.WriteLog("ERROR: Failed to downgrade project {0} to a folder.", this.FolderPath);
                BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
            }

            return;
        }

    }
}
