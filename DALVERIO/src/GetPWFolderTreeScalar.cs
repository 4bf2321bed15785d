using static DALVERIO.CommonTypes;
using System;
using System.Data;
using System.Management.Automation;

namespace DALVERIO
{
    //a direct method that simply returns a Scalar object for each folder passed in through the pipe.
    [Cmdlet(VerbsCommon.Get, "PWFolderTreeScalar", DefaultParameterSetName = "InputFolder")]
    public class GetPWFolderTreeScalar : PSCmdlet
    {
        /// <summary>
        /// Holds one null slot until the pipeline binds InputFolder; each ProcessRecord call sees
        /// only the folders bound for that record.
        /// </summary>
        private ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];
        
        /// <summary>
        /// Backs IncludeVersions; the search is asked for originals only while this stays false.
        /// </summary>
        private bool bOriginalsAndVersions = false;

        [Parameter(ParameterSetName = "InputFolder", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public ProjectWiseFolder[] InputFolder
        {
            get { return inputFolders; }
            set { inputFolders = value; }
        }

        /// <summary>
        /// Shares position 0 with InputFolder, so a positional argument binds here only when the
        /// folder arrives from the pipeline.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true)]
        public string DocumentAttributeName { get; set; }

        [Parameter(Position = 1)]
        public string OutputFileName { get; set; }

        [Parameter]
        public SwitchParameter IncludeVersions
        {
            get { return bOriginalsAndVersions; }
            set { bOriginalsAndVersions = value; }
        }

        /// <summary>
        /// Gathers the rows of every record when OutputFileName is set.
        /// </summary>
        private DataSet dsFileOutput = null;

        protected override void EndProcessing()
        {
            if (dsFileOutput == null)
                return;

            // Errors are only logged, so a failed write gives the pipeline no output and
            // no error record.
            try
            {
                //we're outputting to the file as asked by the user.
                XLSXDataSetTools.DataSetToXLSXFast(dsFileOutput, OutputFileName);

                //if we write out a file, and the file exists, open it so its stick in the users face as part of the result set
                if (System.IO.File.Exists(OutputFileName))
                    System.Diagnostics.Process.Start(OutputFileName);
            }
            catch (System.Exception ex)
            {
                BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs once per pipeline record, so each record builds its own table; with
        /// OutputFileName set, the rows are gathered and written once in EndProcessing.
        /// </summary>
        protected override void ProcessRecord()
        {
            if (ParameterSetName == "InputFolder")
            {
                var attrNames = new System.Collections.Generic.List<string>();

                // The search is asked to return only this one attribute column, which the sum loop
                // later reads by name.
                attrNames.Add(DocumentAttributeName);

                //create our output data table to store the data in
                var dtDocumentValues = new DataTable("DocumentValues");

                dtDocumentValues.Columns.Add(new DataColumn("ProjectId", typeof(int)));
                dtDocumentValues.Columns.Add(new DataColumn("PWPath", typeof(string)));
                dtDocumentValues.Columns.Add(new DataColumn("CurrentTime", typeof(string)));
                dtDocumentValues.Columns.Add(new DataColumn("DocumentCount", typeof(int)));

                // The sum and average columns exist only for a non-empty attribute name; the
                // object output below reads them unconditionally.
                if (!string.IsNullOrEmpty(DocumentAttributeName))
                {
                    dtDocumentValues.Columns.Add(new DataColumn("SumOf" + DocumentAttributeName, typeof(double)));
                    dtDocumentValues.Columns.Add(new DataColumn("AverageOf" + DocumentAttributeName, typeof(double)));
                }

                // The leading apostrophe makes a spreadsheet keep the timestamp as text; the
                // object output strips it before parsing.
                string sCurrentTime =  "\'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                foreach (var projectFolder in inputFolders)
                {
                    //get all of the documents in the project or folder based on the options
                    var dtDocuments = PWSearchAssembly.PWSearch.SearchForDocumentsWithStatesAndDatesAndReturnColumns(projectFolder.ProjectID, true, string.Empty, false, false, false, string.Empty, string.Empty, string.Empty, !bOriginalsAndVersions, 0, new System.Collections.Generic.SortedList<string, string>(), new System.Collections.Generic.List<int>(), string.Empty, string.Empty, false, attrNames);

                    // Reset per folder so sums never carry over from the previous folder.
                    double totalValue = 0.0;

                    DataRow newRow = dtDocumentValues.NewRow();

                    newRow["ProjectId"] = projectFolder.ProjectID;
                    newRow["PWPath"] = PWWrapper.GetProjectNamePath2(projectFolder.ProjectID);
                    newRow["DocumentCount"] = dtDocuments.Rows.Count;
                    newRow["CurrentTime"] = sCurrentTime;

                    //if the user asked to just do a summation, sum up all of the values
                    if (!string.IsNullOrEmpty(DocumentAttributeName))
                    {
                        // Skipping empty folders avoids dividing by zero; their sum and average
                        // cells stay DBNull.
                        if (dtDocuments.Rows.Count > 0)
                        {
                            foreach (DataRow meta in dtDocuments.Rows)
                            {
                                string sValue = meta[DocumentAttributeName].ToString();

                                double parsedValue = 0.0;

                                // Blank or non-numeric values parse as 0 and still count toward
                                // the average, e.g. values 4, "", 8 give sum 12 and average 4.
                                double.TryParse(sValue, out parsedValue);

                                totalValue += parsedValue;
                            }

                            newRow["SumOf" + DocumentAttributeName] = totalValue;
                            // Assigns the average back into totalValue too; that value is not read
                            // again before the next folder resets it.
                            newRow["AverageOf" + DocumentAttributeName] = totalValue = (totalValue / dtDocuments.Rows.Count);
                        }
                    }

                    //put the related row in our data table with the data
                    dtDocumentValues.Rows.Add(newRow);
                }

                var dsOutputData = new DataSet();

                dsOutputData.Tables.Add(dtDocumentValues);

                //did they ask for an output file?
                if (!string.IsNullOrEmpty(OutputFileName))
                {
                    // Rows from every record are gathered and written once the pipeline ends.
                    if (dsFileOutput == null)
                        dsFileOutput = dsOutputData;
                    else
                        dsFileOutput.Merge(dsOutputData);
                }
                else
                {
                    //the default, return a RichProjectOrFolderTreeScalar object that the user can do whatever they want with
                    try
                    {
                        var aggregateResults = new System.Collections.Generic.List<RichProjectOrFolderTreeScalar>();

                        foreach(DataRow row in dtDocumentValues.Rows)
                        {
                            var result = new RichProjectOrFolderTreeScalar();

                            DateTime dtTime = DateTime.Now;

                            // Falls back to the current time when parsing fails, since dtTime is
                            // preset to Now.
                            DateTime.TryParse(row["CurrentTime"].ToString().Trim().Trim("\'".ToCharArray()), out dtTime);

                            result.CurrentTime = dtTime;

                            result.AttributeName = DocumentAttributeName;

                            result.IsRichProject = false;

                            result.NumberOfContainedDocuments = (int)row["DocumentCount"];

                            result.TopLevelProjectId = (int)row["ProjectId"];

                            result.TopLevelFolderPath = row["PWPath"].ToString();

                            double dAverage = 0.0;

                            // A DBNull cell from an empty folder becomes an empty string here, so
                            // the average reports 0.
                            double.TryParse(row["AverageOf" + DocumentAttributeName].ToString(), out dAverage);

                            result.Average = dAverage;

                            double dSummation = 0.0;

                            double.TryParse(row["SumOf" + DocumentAttributeName].ToString(), out dSummation);

                            result.Summation = dSummation;

                            aggregateResults.Add(result);
                        }

                        // Enumerates the array so each folder's result goes down the pipeline as a
                        // separate object.
                        this.WriteObject(aggregateResults.ToArray(), true);
                    }
                    catch (System.Exception ex)
                    {
                        BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
                    }
                }
            }
        }
    }
    
}
