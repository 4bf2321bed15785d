/*
 * Counts, for each folder piped in, how many of its documents sit in each pair of workflow and
 * state, and turns the numeric ids into names through lookup lists rebuilt on every record.
 * ProcessRecord searches each folder, groups the returned rows by workflow id and state id, and
 * adds one table row per group. When OutputFileName is set, the tables of all records accumulate
 * in dsFileOutput and are written to a spreadsheet in EndProcessing, which runs after every
 * ProcessRecord call. Otherwise each row becomes a RichProjectOrFolderTreeDocumentStates object
 * that is written to the pipeline at once.
 */
using static DALVERIO.CommonTypes;
using System.Data;
using System.Management.Automation;

using ClosedXML.Excel;
using System;
using PWSearchAssembly;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DALVERIO
{
    //a direct method that returns document counts per workflow state for each folder passed in through the pipe.
    [Cmdlet(VerbsCommon.Get, "PWFolderTreeDocumentStateCount", DefaultParameterSetName = "InputFolder")]
    public class GetPWFolderTreeDocumentStateCount : PSCmdlet
    {
        /// <summary>
        /// Starts as a one-element array holding null. PowerShell replaces it when it binds the
        /// mandatory InputFolder parameter, so ProcessRecord reads whatever array came with the
        /// current record.
        /// </summary>
        private ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];

        /// <summary>
        /// Backs IncludeVersions. The search call receives the negation of this flag.
        /// </summary>
        private bool bOriginalsAndVersions = false;

        [Parameter(ParameterSetName = "InputFolder", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public ProjectWiseFolder[] InputFolder
        {
            get { return inputFolders; }
            set { inputFolders = value; }
        }

        [Parameter(Position = 0)]
        public string OutputFileName { get; set; }

        [Parameter]
        public SwitchParameter IncludeVersions
        {
            get { return bOriginalsAndVersions; }
            set { bOriginalsAndVersions = value; }
        }

        /// <summary>
        /// Rows gathered from every pipeline record when an output file is requested.
        /// </summary>
        private DataSet dsFileOutput = null;

        /// <summary>
        /// Runs once after all records. dsFileOutput is non-null only if some record had
        /// OutputFileName set, so without a file name this does nothing.
        /// </summary>
        protected override void EndProcessing()
        {
            if (dsFileOutput != null)
            {
                try
                {
                    //we're outputting to the file as asked by the user.
                    XLSXDataSetTools.DataSetToXLSXFast(dsFileOutput, OutputFileName);

                    //if we write out a file, and the file exists, open it so its stick in the users face as part of the result set
                    if (File.Exists(OutputFileName))
                        System.Diagnostics.Process.Start(OutputFileName);
                }
                catch (Exception ex)
                {
                    // A failure while writing or opening the file is only logged, so the cmdlet
                    // still completes without a PowerShell error record.
                    BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
                }
            }
        }

        protected override void ProcessRecord()
        {
            if (ParameterSetName == "InputFolder")
            {
                // The call returns how many states it loaded. The loop below reads ids and names
                // by index, from 0 to that count minus one, so this select has to run first. Both
                // lookups are rebuilt for every pipeline record.
                var iNumberOfStates = PWWrapper.aaApi_SelectAllStates();

                var stateIdAndName = new SortedList<int, string>();

                //add a state of none if they don't have a state
                stateIdAndName.Add(0, "None");

                for (int i = 0; i < iNumberOfStates; i++)
                {
                    // SortedList.Add throws on a key that is already present. This guard skips
                    // repeated ids, and it also skips any real state whose id is 0, so the seeded
                    // "None" stays in place for id 0.
                    if (!stateIdAndName.ContainsKey(PWWrapper.aaApi_GetStateId(i)))
                    {
                        stateIdAndName.Add(PWWrapper.aaApi_GetStateId(i), PWWrapper.aaApi_GetStateStringProperty(PWWrapper.StateProperty.STATE_Name, i));
                    }
                }

                //get all workflows in this datasource
                var iNumberOfWorkflows = PWWrapper.aaApi_SelectAllWorkflows();

                var workflowIdAndName = new SortedList<int, string>();

                //add a workflow of none if they don't have a workflow
                workflowIdAndName.Add(0, "None");

                for (int i = 0; i < iNumberOfWorkflows; i++)
                {
                    // Works like the state loop. The index range comes from the workflow select
                    // just above, and the guard stops Add from throwing on a repeated id or
                    // replacing the seeded 0.
                    if (!workflowIdAndName.ContainsKey(PWWrapper.aaApi_GetWorkflowId(i)))
                    {
                        workflowIdAndName.Add(PWWrapper.aaApi_GetWorkflowId(i), PWWrapper.aaApi_GetWorkflowStringProperty(PWWrapper.WorkflowProperty.WORKFLOW_Name, i));
                    }
                }

                //create our output data table to store the data in
                var dtDocumentStateCounts = new DataTable("DocumentStateCounts");

                // Each record builds a fresh table with this fixed schema, so tables from
                // successive records have the same columns when they are merged for the file.
                dtDocumentStateCounts.Columns.Add(new DataColumn("ProjectId", typeof(int)));
                dtDocumentStateCounts.Columns.Add(new DataColumn("PWPath", typeof(string)));
                dtDocumentStateCounts.Columns.Add(new DataColumn("CurrentTime", typeof(string)));
                dtDocumentStateCounts.Columns.Add(new DataColumn("DocumentCount", typeof(int)));
                dtDocumentStateCounts.Columns.Add(new DataColumn("WorkflowName", typeof(string)));
                dtDocumentStateCounts.Columns.Add(new DataColumn("StateName", typeof(string)));
                dtDocumentStateCounts.Columns.Add(new DataColumn("DocumentsInStateCount", typeof(int)));

                // One timestamp per record, shared by all of its rows. It is stored as text with a
                // leading apostrophe, which the object path below trims off again before parsing.
                var sCurrentTime = "\'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                foreach (var projectFolder in inputFolders)
                {
                    var projectId = projectFolder.ProjectID;
                    //get all of the documents in the project or folder based on the options
                    var dtDocuments = PWSearch.SearchForDocumentsReturningWorkflowsStatesFileSizes(projectId, true, string.Empty, false, false, false, string.Empty, string.Empty, string.Empty, !bOriginalsAndVersions, 0, new SortedList<string, string>(), false);

                    // Groups the folder's documents by workflow id and state id and counts each
                    // group. Example: 10 documents, 6 with workflow 3 and state 7 and 4 with
                    // workflow 0 and state 0, give two groups with counts 6 and 4. A folder with
                    // no documents gives no groups, so it adds no rows at all.
                    var documentIdAndFileSize = from document in dtDocuments.AsEnumerable()
                                 group document by new { WorkflowId = document.Field<int>("DocumentWorkflowId"), StateId = document.Field<int>("DocumentStateId") } into g
                                 select new
                                 {
                                     WorkflowID = g.Key.WorkflowId,
                                     StateID = g.Key.StateId,
                                     DocumentsInStateCount = g.Count()
                                 };

                    foreach(var row in documentIdAndFileSize)
                    {
                        DataRow newRow = dtDocumentStateCounts.NewRow();

                        // The folder total goes on every group row. In the example above, both
                        // rows carry 10, while DocumentsInStateCount carries 6 and 4.
                        newRow["DocumentCount"] = dtDocuments.Rows.Count;
                        newRow["CurrentTime"] = sCurrentTime;

                        newRow["ProjectId"] = projectId;
                        // The path is looked up once per group row, not once per folder.
                        newRow["PWPath"] = PWWrapper.GetProjectNamePath2(projectId);
                        newRow["DocumentCount"] = dtDocuments.Rows.Count;
                        newRow["CurrentTime"] = sCurrentTime;

                        // An id missing from a lookup list falls back to "None", the same text
                        // seeded for id 0. An unknown id and a missing workflow therefore look the
                        // same in the output.
                        newRow["WorkflowName"] = workflowIdAndName.ContainsKey(row.WorkflowID) ? workflowIdAndName[row.WorkflowID] : "None" ;
                        newRow["StateName"] = stateIdAndName.ContainsKey(row.StateID) ? stateIdAndName[row.StateID] : "None";
                        newRow["DocumentsInStateCount"] = row.DocumentsInStateCount;

                        dtDocumentStateCounts.Rows.Add(newRow);
                    }
                }

                var dsOutputData = new DataSet();

                // When OutputFileName is set, the first record's DataSet becomes dsFileOutput, and
                // later records merge their tables into its first table. The file is written only
                // in EndProcessing.
                dsOutputData.Tables.Add(dtDocumentStateCounts);

                //did they ask for an output file?
                if (!String.IsNullOrEmpty(OutputFileName))
                {
                    //rows from every piped record are gathered and written once in EndProcessing
                    if (dsFileOutput == null)
                        dsFileOutput = dsOutputData;
                    else
                        dsFileOutput.Tables[0].Merge(dtDocumentStateCounts);
                }
                else
                {
                    //the default, return a RichProjectOrFolderTreeDocumentStates object that the user can do whatever they want with
                    try
                    {
                        var aggregateResults = new System.Collections.Generic.List<RichProjectOrFolderTreeDocumentStates>();

                        foreach (DataRow row in dtDocumentStateCounts.Rows)
                        {
                            var result = new RichProjectOrFolderTreeDocumentStates();

                            DateTime dtTime = DateTime.Now;

                            // The apostrophe prefix is removed before TryParse. If parsing fails,
                            // TryParse sets dtTime to DateTime.MinValue, so the DateTime.Now it
                            // started with is not kept.
                            DateTime.TryParse(row["CurrentTime"].ToString().Trim().Trim("\'".ToCharArray()), out dtTime);

                            result.CurrentTime = dtTime;

                            result.IsRichProject = false;

                            // These unboxing casts match the int columns declared above. A value
                            // of any other type would throw here and end up in the catch below.
                            result.NumberOfContainedDocuments = (int)row["DocumentCount"];

                            result.TopLevelProjectId = (int)row["ProjectId"];

                            result.TopLevelFolderPath = row["PWPath"].ToString();

                            result.WorkflowName = row["WorkflowName"].ToString();

                            result.StateName = row["StateName"].ToString();

                            result.NumberOfDocumentsInState = (int)row["DocumentsInStateCount"];

                            aggregateResults.Add(result);
                        }

                        // Passing true enumerates the array, so each result reaches the pipeline
                        // as a separate object rather than as one array.
                        this.WriteObject(aggregateResults.ToArray(), true);
                    }
                    catch (Exception ex)
                    {
                        // An exception while building results is logged and swallowed, so this
                        // record writes nothing to the pipeline.
                        BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
                    }
                }
            }
        }
    }
    
}
