/*
 * Exports ProjectWise document data to an archive in OutputFolder by handing each job to
 * Export.ExportMethod2. When Searches is given, each name from the semicolon-separated list runs
 * as its own export, the document counts are summed and the folder is ignored. Otherwise one
 * export runs for ProjectWiseFolder after that folder has been checked. A DummyFileName, if given,
 * must exist before anything is exported.
 */
using System;
using System.Collections.Generic;

using System.Management.Automation;
using System.Management.Automation.Host;

using System.IO; //for File class

namespace DALVERIO
{
    /// <summary>
    /// The cmdlet exports information about ProjectWise documents and document version
    /// to a SQLite3 database.
    /// </summary>
    [Cmdlet(VerbsData.Export, "PWDocumentsToArchive")]
    public class ExportPWDocumentsToArchive : Cmdlet
    {
        #region Cmdlet Parameters

        [Parameter(Position = 0, Mandatory = true)]
        public string OutputFolder { get; set; }

        [Parameter(Position = 1,
            Mandatory = false,
            ValueFromPipeline = false)]
        public string ProjectWiseFolder { get; set; }

        [Parameter(Position = 2, Mandatory = false)]
        public string Searches { get; set; }

        [Parameter(Position = 3, Mandatory = false)]
        public string OutputFileName { get; set; }

        [Parameter(Position = 4, Mandatory = false)]
        public string DummyFileName { get; set; }

        #endregion

        protected override void ProcessRecord()
        {
            SortedList<string, string> searchNames = new SortedList<string, string>();
            List<CommonTypes.ProjectWiseDocument> pwds = new List<CommonTypes.ProjectWiseDocument>();

            // Only a non-empty value is split; the keys of the resulting list are the names run as
            // searches.
            if (!string.IsNullOrEmpty(Searches))
                searchNames = BPSUtilities.BuildListFromString(Searches, ";");

            string sOutputDBPath = string.Empty;

            if (!string.IsNullOrEmpty(DummyFileName))
            {
                // A named dummy file that is missing stops the cmdlet before any export starts.
                if (!File.Exists(DummyFileName))
                {
                    BPSUtilities.WriteLog("Dummy file '{0}' not found.", DummyFileName);
                    return;
                }
            }

            if (searchNames.Count > 0)
            {
                int count = 0;
                foreach (string searchname in searchNames.Keys)
                {
                    // sOutputDBPath is passed by reference on every call, so the path logged
                    // afterwards is whatever the last search's call left in it.
                    count += Export.ExportMethod2(OutputFolder,
                        string.Empty,
                        searchname,
                        OutputFileName,
                        DummyFileName,
                        ref sOutputDBPath);
                }
                BPSUtilities.WriteLog("Exported {0} documents to {1}", count, sOutputDBPath);
                // Returning here means a folder given together with searches is never used.
                return;
            }

            if (!string.IsNullOrEmpty(ProjectWiseFolder))
            {
                int projectID = PWWrapper.GetProjectNoFromPath(ProjectWiseFolder);
                // An ID below 1 means the path did not resolve; an empty folder skips this check
                // and reaches the export with its empty value.
                if (projectID < 1)
                {
                    WriteError(new ErrorRecord(new Exception(string.Format("Folder '{0}' not found.", ProjectWiseFolder)),
                        string.Format("Folder '{0}' not found.", ProjectWiseFolder),
                        ErrorCategory.NotSpecified,
                        null));
                    return;
                }
            }

            int iCount = Export.ExportMethod2(OutputFolder,
                ProjectWiseFolder,
                string.Empty,
                OutputFileName,
                DummyFileName,
                ref sOutputDBPath);

            BPSUtilities.WriteLog("Exported {0} documents to {1}", iCount, sOutputDBPath);
        }
    }
}
