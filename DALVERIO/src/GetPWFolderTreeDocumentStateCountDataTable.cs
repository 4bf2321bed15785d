/*
 * For each folder piped in, counts documents per pair of workflow and state, mapping the ids to
 * names through state and workflow lookup lists that every record reloads from the datasource.
 * Each folder's search result is grouped by workflow id and state id, and each group adds a row to
 * a per-record table. With OutputFileName set, that table is written to a spreadsheet and opened
 * inside ProcessRecord itself. Otherwise its rows are converted to
 * RichProjectOrFolderTreeDocumentStates objects and written to the pipeline. No data is kept
 * between records.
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
    [Cmdlet(VerbsCommon.Get, "PWFolderTreeDocumentStateCountDataTable", DefaultParameterSetName = "InputFolder")]
    [OutputType(typeof(DataTable))]
    public class GetPWFolderTreeDocumentStateCountDataTable : PSCmdlet
    {
        /// <summary>
        /// A one-element placeholder holding null. Binding the mandatory InputFolder parameter
        /// replaces it with the folders of the current record.
        /// </summary>
        private ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];

        /// <summary>
        /// Backs IncludeVersions. Its negation is passed to the document search.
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

        protected override void ProcessRecord()
        {
            if (ParameterSetName == "InputFolder")
            {
                // The returned count sets the index range for the loop below, which reads from
                // this select, so the order of the two steps matters. The call is repeated on
                // every record.
                var iNumberOfStates = PWWrapper.aaApi_SelectAllStates();

                var stateIdAndName = new SortedList<int, string>();

                //add a state of none if they don't have a state
                stateIdAndName.Add(0, "None");

                for (int i = 0; i < iNumberOfStates; i++)
                {
                    // Guards SortedList.Add, which throws on a duplicate key. Id 0 is already
                    // seeded as "None", so a real state with id 0 is skipped and keeps that name.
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
                    // Skips ids that are already present, including the seeded 0, so Add cannot
                    // throw for a repeated workflow id.
                    if (!workflowIdAndName.ContainsKey(PWWrapper.aaApi_GetWorkflowId(i)))
                    {
                        workflowIdAndName.Add(PWWrapper.aaApi_GetWorkflowId(i), PWWrapper.aaApi_GetWorkflowStringProperty(PWWrapper.WorkflowProperty.WORKFLOW_Name, i));
                    }
                }

                //create our output data table to store the data in
                var dtDocumentStateCounts = new DataTable("DocumentStateCounts");

                dtDocumentStateCounts.Columns.Add(new DataColumn("ProjectId", typeof(int)));
                dtDocumentStateCounts.Columns.Add(new DataColumn("PWPath", typeof(string)));
                dtDocumentStateCounts.Columns.Add(new DataColumn("CurrentTime", typeof(string)));
                dtDocumentStateCounts.Columns.Add(new DataColumn("DocumentCount", typeof(int)));
                dtDocumentStateCounts.Columns.Add(new DataColumn("WorkflowName", typeof(string)));
                dtDocumentStateCounts.Columns.Add(new DataColumn("StateName", typeof(string)));
                dtDocumentStateCounts.Columns.Add(new DataColumn("DocumentsInStateCount", typeof(int)));

                // One text timestamp for the whole record, prefixed with an apostrophe. The object
                // path removes the apostrophe again before parsing.
                var sCurrentTime = "\'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                foreach (var projectFolder in inputFolders)
                {
                    var projectId = projectFolder.ProjectID;
                    //get all of the documents in the project or folder based on the options
                    var dtDocuments = PWSearch.SearchForDocumentsReturningWorkflowsStatesFileSizes(projectId, true, string.Empty, false, false, false, string.Empty, string.Empty, string.Empty, !bOriginalsAndVersions, 0, new SortedList<string, string>(), false);

                    // One group per distinct pair of workflow id and state id, counting its
                    // documents. Example: 5 documents, 2 in workflow 4 with state 9 and 3 in
                    // workflow 4 with state 11, give two rows with counts 2 and 3. An empty folder
                    // gives no groups and so no rows.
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

                        // Every group row of a folder carries the same folder total, so in the
                        // example both rows show 5.
                        newRow["DocumentCount"] = dtDocuments.Rows.Count;
                        newRow["CurrentTime"] = sCurrentTime;

                        newRow["ProjectId"] = projectId;
                        newRow["PWPath"] = PWWrapper.GetProjectNamePath2(projectId);
                        newRow["DocumentCount"] = dtDocuments.Rows.Count;
                        newRow["CurrentTime"] = sCurrentTime;

                        // An id absent from the lookup list maps to "None", the same text the
                        // seeded id 0 carries.
                        newRow["WorkflowName"] = workflowIdAndName.ContainsKey(row.WorkflowID) ? workflowIdAndName[row.WorkflowID] : "None" ;
                        newRow["StateName"] = stateIdAndName.ContainsKey(row.StateID) ? stateIdAndName[row.StateID] : "None";
                        newRow["DocumentsInStateCount"] = row.DocumentsInStateCount;

                        dtDocumentStateCounts.Rows.Add(newRow);
                    }
                }

                // The DataSet wraps the single table because the spreadsheet writer takes a
                // DataSet.
                var dsOutputData = new DataSet();

                dsOutputData.Tables.Add(dtDocumentStateCounts);

                //did they ask for an output file?
                if (!String.IsNullOrEmpty(OutputFileName))
                {
                    // The file is written and opened here, inside ProcessRecord. When several
                    // records are piped in, the write and the Process.Start call happen once per
                    // record, each time with that record's rows only.
                    try
                    {
                        //we're outputting to the file as asked by the user.
                        XLSXDataSetTools.DataSetToXLSXFast(dsOutputData, OutputFileName);

                        //if we write out a file, and the file exists, open it so its stick in the users face as part of the result set
                        if (File.Exists(OutputFileName))
                            System.Diagnostics.Process.Start(OutputFileName);
                    }
                    catch (Exception ex)
                    {
                        // Write or open failures are logged and not rethrown, so the cmdlet
                        // continues with the next record.
                        BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
                    }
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

                            // The leading apostrophe is trimmed before parsing. If parsing fails,
                            // TryParse sets dtTime to DateTime.MinValue instead of keeping
                            // DateTime.Now.
                            DateTime.TryParse(row["CurrentTime"].ToString().Trim().Trim("\'".ToCharArray()), out dtTime);

                            result.CurrentTime = dtTime;

                            result.IsRichProject = false;

                            result.NumberOfContainedDocuments = (int)row["DocumentCount"];

                            result.TopLevelProjectId = (int)row["ProjectId"];

                            result.TopLevelFolderPath = row["PWPath"].ToString();

                            result.WorkflowName = row["WorkflowName"].ToString();

                            result.StateName = row["StateName"].ToString();

                            result.NumberOfDocumentsInState = (int)row["DocumentsInStateCount"];

                            aggregateResults.Add(result);
                        }

                        // With true, PowerShell unrolls the array, so each
                        // RichProjectOrFolderTreeDocumentStates object enters the pipeline on its
                        // own.
                        this.WriteObject(aggregateResults.ToArray(), true);
                    }
                    catch (Exception ex)
                    {
                        // A failure while converting rows is logged and swallowed, so this record
                        // then writes no objects.
                        BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
                    }
                }
            }
        }
    }
    
}
