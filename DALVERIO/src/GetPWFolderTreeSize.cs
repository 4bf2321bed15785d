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
    //a direct method that returns the total document size for each folder passed in through the pipe.
    [Cmdlet(VerbsCommon.Get, "PWFolderTreeDocumentSize", DefaultParameterSetName = "InputFolder")]
    public class GetPWFolderTreeSize : PSCmdlet
    {
        private ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];

        /// <summary>
        /// Backs IncludeVersions; false requests originals only.
        /// </summary>
        private bool bOriginalsAndVersions = false;

        /// <summary>
        /// Rows gathered from every pipeline record when an output file is requested.
        /// </summary>
        private DataSet dsFileOutput = null;

        [Parameter(ParameterSetName = "InputFolder", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public ProjectWiseFolder[] InputFolder
        {
            get { return inputFolders; }
            set { inputFolders = value; }
        }

        /// <summary>
        /// Shares position 0 with InputFolder; positional binding applies only with pipeline input.
        /// </summary>
        [Parameter(Position = 0)]
        public string OutputFileName { get; set; }

        [Parameter]
        public SwitchParameter IncludeVersions
        {
            get { return bOriginalsAndVersions; }
            set { bOriginalsAndVersions = value; }
        }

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
                    BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
                }
            }
        }

        protected override void ProcessRecord()
        {
            if (ParameterSetName == "InputFolder")
            {
                //create our output data table to store the data in
                var dtDocumentStateCounts = new DataTable("DocumentStateCounts");

                dtDocumentStateCounts.Columns.Add(new DataColumn("ProjectId", typeof(int)));
                dtDocumentStateCounts.Columns.Add(new DataColumn("PWPath", typeof(string)));
                dtDocumentStateCounts.Columns.Add(new DataColumn("IsRichProject", typeof(bool)));
                dtDocumentStateCounts.Columns.Add(new DataColumn("CurrentTime", typeof(string)));
                dtDocumentStateCounts.Columns.Add(new DataColumn("DocumentCount", typeof(int)));
                dtDocumentStateCounts.Columns.Add(new DataColumn("DocumentsFileSize", typeof(long)));

                // The apostrophe keeps the timestamp as text in a spreadsheet and is trimmed
                // before parsing below.
                var sCurrentTime = "\'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                foreach (var projectFolder in inputFolders)
                {
                    var projectId = projectFolder.ProjectID;
                    //get all of the documents in the project or folder based on the options
                    var dtDocuments = PWSearch.SearchForDocumentsReturningWorkflowsStatesFileSizes(projectId, true, string.Empty, false, false, false, string.Empty, string.Empty, string.Empty, !bOriginalsAndVersions, 0, new SortedList<string, string>(), false);

                    // Each size is cast from UInt64 to Int64 before summing, and an empty folder
                    // sums to 0, e.g. sizes 100 and 250 give 350.
                    var filesizeSum = (Int64?)(
                        from document in dtDocuments.AsEnumerable()
                        select (Int64)document.Field<UInt64>("DocumentFileSize")).Sum();

                    DataRow newRow = dtDocumentStateCounts.NewRow();

                    newRow["DocumentCount"] = dtDocuments.Rows.Count;
                    newRow["CurrentTime"] = sCurrentTime;

                    newRow["ProjectId"] = projectId;
                    // Unlike the other cmdlets, IsRichProject is copied from the input folder
                    // rather than fixed to false.
                    newRow["IsRichProject"] = projectFolder.IsRichProject;
                    newRow["PWPath"] = PWWrapper.GetProjectNamePath2(projectId);
                    newRow["DocumentsFileSize"] = filesizeSum;

                    dtDocumentStateCounts.Rows.Add(newRow);
                }

                var dsOutputData = new DataSet();

                dsOutputData.Tables.Add(dtDocumentStateCounts);

                //did they ask for an output file?
                if (!String.IsNullOrEmpty(OutputFileName))
                {
                    //collect the rows; the file is written once all pipeline input is processed.
                    if (dsFileOutput == null)
                        dsFileOutput = dsOutputData;
                    else
                        dsFileOutput.Tables[0].Merge(dtDocumentStateCounts);
                }
                else
                {
                    //the default, return a RichProjectOrFolderTreeDocumentSizes object that the user can do whatever they want with
                    try
                    {
                        var aggregateResults = new System.Collections.Generic.List<RichProjectOrFolderTreeDocumentSizes>();

                        // Declared outside the loop, so a row whose time fails to parse keeps the
                        // previous row's time.
                        DateTime dtTime = DateTime.Now;
                        foreach (DataRow row in dtDocumentStateCounts.Rows)
                        {
                            var result = new RichProjectOrFolderTreeDocumentSizes();

                            DateTime.TryParse(row["CurrentTime"].ToString().Trim().Trim("\'".ToCharArray()), out dtTime);

                            result.CurrentTime = dtTime;

                            result.IsRichProject = (bool)row["IsRichProject"];

                            result.NumberOfContainedDocuments = (int)row["DocumentCount"];

                            result.TopLevelProjectId = (int)row["ProjectId"];

                            result.TopLevelFolderPath = row["PWPath"].ToString();

                            // Unboxing works because the column holds long values.
                            result.SumOfDocumentSizes = (Int64)row["DocumentsFileSize"];

                            aggregateResults.Add(result);
                        }

                        // Each folder's result is written as its own pipeline object.
                        this.WriteObject(aggregateResults.ToArray(), true);
                    }
                    catch (Exception ex)
                    {
                        BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
                    }
                }
            }
        }
    }
    
}
