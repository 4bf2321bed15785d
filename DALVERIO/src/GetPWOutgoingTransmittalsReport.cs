using System;
using System.Collections.Generic;
using System.Data;
using System.Management.Automation;

namespace DALVERIO
{
    /// <summary>
    /// Cmdlet for reporting on DM (SS3) transmittals
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "PWOutgoingTransmittalsReport")]
    public class GetPWOutgoingTransmittalsReport : PSCmdlet
    {
        /// <summary>
        /// Path to folder to report on
        /// </summary>
        [Parameter(Position = 0)]
        public string FolderPath { get; set; }

        /// <summary>
        /// folder Id to report on; if FolderPath not specified
        /// </summary>
        [Parameter(Position = 1)]
        public int FolderId { get; set; }

        /// <summary>
        /// Output file path
        /// </summary>
        [Parameter(Position = 2, Mandatory = true)]
        public string OutputFileName { get; set; }

        /// <summary>
        /// Bentley Connect account name used for the service user used for communication with Connect
        /// </summary>
        [Parameter(Position = 3)]
        public string ConnectedProjectUser { get; set; }

        /// <summary>
        /// Bentley Connect account password used for the service user used for communication with Connect
        /// </summary>
        [Parameter(Position = 4)]
        public string ConnectedProjectPassword { get; set; }

        /// <summary>
        /// If true, then open the resultant excel file
        /// </summary>
        [Parameter(Position = 5)]
        public SwitchParameter OpenFile { get; set; }

        /// <summary>
        /// Cmdlet entry point after Begin() phase, each objects gets through once
        /// </summary>
        protected override void ProcessRecord()
        {
            // the project wise wrapper can be down, initialize it

            ConnectedProjectAdapter.InitializePath();

            // project path or ID

            int ProjectId = 0;

            // FolderPath wins over FolderId; with neither given, ProjectId stays 0 and every
            // project is reported.
            if (!String.IsNullOrEmpty(FolderPath))
                ProjectId = PWWrapper.GetProjectNoFromPath(FolderPath);
            else
                ProjectId = FolderId;

            // get a list of projects to report on; if ProjectId is 0, then all projects
            SortedList<int, int> projectIds = new SortedList<int, int>();

            // Any id below 1, including a path that failed to resolve, switches to the
            // all-projects report rather than raising an error.
            if (ProjectId < 1)
            {
                // get all the projects
                BPSUtilities.WriteLog("Searching for all rich projects...");
                // This searches from the root (0) for every project in the branch.
                DataTable imsSets = PWSearchAssembly.PWSearch.GetAllProjectsInBranch(0, false);
                // Only rows whose ClassID is greater than 0 are kept; these are counted and logged
                // as rich projects.
                DataRow[] projectsInfo = imsSets.Select("ClassID > 0");
                BPSUtilities.WriteLog("Found {0} rich projects.", projectsInfo.Length);

                // build a list
                foreach (DataRow info in projectsInfo)
                {
                    // The cast assumes the ProjectID column holds Int32 values.
                    int projIndx = (int)info["ProjectID"];
                    // Duplicate ids are skipped, because SortedList.Add would throw on a repeated
                    // key.
                    if (!projectIds.ContainsKey(projIndx))
                        projectIds.Add(projIndx, projIndx);
                }
            }
            else
            {
                // A folder outside any rich project leaves the list empty, which ends in the "No
                // rich projects" log line.
                int richProjectId = PWWrapper.GetRichProjectId(ProjectId);
                if (richProjectId > 0)
                {
                    projectIds.Add(richProjectId, richProjectId);
                }
            }


            // do the report
            if (projectIds.Count > 0)
            {
                // The password is a plain string here, unlike the SecureString used by the other
                // cmdlets.
                ConnectedProjectAdapter.DMTransmittalsReportProcess(projectIds, OutputFileName, ConnectedProjectUser, ConnectedProjectPassword, OpenFile, true);
            }
            else
            {
                // This goes to the log only, with no error record.
                BPSUtilities.WriteLog("No rich projects found.");
            }
        }
    }
}
