/*
 * Get-PWReferenceReportForFolder turns a folder path into a project number with
 * PWWrapper.GetProjectNoFromPath. It hands that number and the output path to
 * ReferenceReporting.ReferenceReport. With -WholeDatasource and no path, it passes 0 as the root
 * project instead.
 */
using System.Management.Automation;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Get, "PWReferenceReportForFolder", DefaultParameterSetName = "InputFolder")]
    public class GetReferenceReportForFolder : PSCmdlet
    {
        CommonTypes.ProjectWiseFolder[] inputFolders;
        [Parameter(Position = 0, ValueFromPipeline = true)]
        public string FolderPath
        {
            get;
            set;
        }

        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true)]
        public string OutputFilePath
        {
            get;
            set;
        }

        [Parameter(Position = 2, ValueFromPipeline = true)]
        public SwitchParameter WholeDatasource
        {
            get;
            set;
        }

        protected override void ProcessRecord()
        {
            // FolderPath takes precedence over WholeDatasource. If neither is given, ProcessRecord
            // does nothing and no file is written.
            if (!string.IsNullOrEmpty(FolderPath))
            {
                int iFolderId = PWWrapper.GetProjectNoFromPath(FolderPath);
                ReferenceReporting.ReferenceReport(iFolderId, OutputFilePath);
            }
            else if (WholeDatasource)
            {
                // 0 is passed as the root project id. ReferenceReport then walks every project
                // that GetAllProjectsInBranch returns for it.
                ReferenceReporting.ReferenceReport(0, OutputFilePath);
            }
        }
    }
}
