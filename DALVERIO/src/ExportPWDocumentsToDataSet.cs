/*
 * Gathers ProjectWise document data into a DataSet through Export.ExportDataset, chosen by a saved
 * search name or by a folder path. It can also save that DataSet through SQLiteTools, and it
 * writes the DataSet to the pipeline. A search name takes precedence over the folder, and the
 * folder is validated only when no search name is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Management.Automation;
using System.Management.Automation.Host;

using System.Data;
using System.IO; //for File class

namespace DALVERIO
{
    /// <summary>
    /// The cmdlet exports information about ProjectWise documents and document version
    /// to a DataSet, which can optionally be saved to a SQLite3 database.
    /// </summary>
    [Cmdlet(VerbsData.Export, "PWDocumentsToDataSet")]
    [OutputType(typeof(DataSet))]
    public class ExportPWDocumentsToDataSet : Cmdlet
    {

        #region Cmdlet Parameters

        [Parameter(Position = 0)]
        public string ProjectWiseFolder { get; set; }

        [Parameter(Position = 1)]
        public string SearchName { get; set; }

        [Parameter(Position = 2)]
        public string OutputFile { get; set; }

        #endregion

        protected override void ProcessRecord()
        {
            List<CommonTypes.ProjectWiseDocument> pwds = new List<CommonTypes.ProjectWiseDocument>();
            DataSet ds = new DataSet();

            if (!string.IsNullOrEmpty(SearchName))
            {
                ds = Export.ExportDataset(string.Empty, SearchName);
                // The logged count is the row count of the General_Documents_Table table in the
                // returned DataSet.
                BPSUtilities.WriteLog("Found {0} documents", ds.Tables["General_Documents_Table"].Rows.Count);
            }

            else
            {
                if (!string.IsNullOrEmpty(ProjectWiseFolder))
                {
                    // An unresolved folder writes a non-terminating error and returns with no
                    // export, save or output.
                    int projectID = PWWrapper.GetProjectNoFromPath(ProjectWiseFolder);
                    if (projectID < 1)
                    {
                        WriteError(new ErrorRecord(new Exception(string.Format("Folder '{0}' not found.", ProjectWiseFolder)),
                            string.Format("Folder '{0}' not found.", ProjectWiseFolder),
                            ErrorCategory.NotSpecified,
                            null));
                        return;
                    }
                }
                ds = Export.ExportDataset(ProjectWiseFolder, string.Empty);

                BPSUtilities.WriteLog("Found {0} documents", ds.Tables["General_Documents_Table"].Rows.Count);
            }

            if (!string.IsNullOrEmpty(OutputFile))
            {

                // A failed save is only logged; the DataSet is still written to the pipeline
                // below.
                if (SQLiteTools.DataSetToDatabase(ds, OutputFile))
                    BPSUtilities.WriteLog("Saved to '{0}'", OutputFile);
                else
                    BPSUtilities.WriteLog("Error saving to '{0}'", OutputFile);
            }

            // false keeps the DataSet as a single pipeline object instead of enumerating it.
            WriteObject(ds, false);
        }
    }
}
