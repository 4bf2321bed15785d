/*
 * For each pipeline record, builds one table row per input folder with its document count and, for
 * the named document attribute, the sum and average of its values parsed as doubles. Each folder
 * is searched with that attribute as the column to return, and the values are summed in a loop.
 * The table can be described to the log when ShowColumns is set, and it is then written to the
 * pipeline as a single DataTable object.
 */
using static DALVERIO.CommonTypes;
using System;
using System.Data;
using System.Management.Automation;
using System.Collections.Generic;

namespace DALVERIO
{
    //a direct method that returns a data table with a row for each folder passed in through the pipe.
    [Cmdlet(VerbsCommon.Get, "PWFolderTreeScalarDataTable", DefaultParameterSetName = "InputFolder")]
    [OutputType(typeof(DataTable))]
    public class GetPWFolderTreeScalarDataTable : PSCmdlet
    {
        /// <summary>
        /// One-element placeholder holding null. Binding the mandatory pipeline parameter replaces
        /// it.
        /// </summary>
        private ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];
        
        private bool bOriginalsAndVersions = false;

        [Parameter(ParameterSetName = "InputFolder", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public ProjectWiseFolder[] InputFolder
        {
            get { return inputFolders; }
            set { inputFolders = value; }
        }

        /// <summary>
        /// The value names both the column read from each document row and the derived columns. A
        /// value of "Cost" gives "SumOfCost" and "AverageOfCost".
        /// </summary>
        [Parameter(Position = 0, Mandatory = true)]
        public string DocumentAttributeName { get; set; }

        [Parameter]
        public SwitchParameter IncludeVersions
        {
            get { return bOriginalsAndVersions; }
            set { bOriginalsAndVersions = value; }
        }

        [Parameter]
        public SwitchParameter ShowColumns { get; set; }

        protected override void ProcessRecord()
        {
            if (ParameterSetName == "InputFolder")
            {
                var attrNames = new System.Collections.Generic.List<string>();

                attrNames.Add(DocumentAttributeName);

                //create our output data table to store the data in
                var dtDocumentValues = new DataTable("DocumentValues");

                dtDocumentValues.Columns.Add(new DataColumn("ProjectId", typeof(int)));
                dtDocumentValues.Columns.Add(new DataColumn("PWPath", typeof(string)));
                dtDocumentValues.Columns.Add(new DataColumn("CurrentTime", typeof(string)));
                dtDocumentValues.Columns.Add(new DataColumn("DocumentCount", typeof(int)));

                if (!string.IsNullOrEmpty(DocumentAttributeName))
                {
                    dtDocumentValues.Columns.Add(new DataColumn("SumOf" + DocumentAttributeName, typeof(double)));
                    dtDocumentValues.Columns.Add(new DataColumn("AverageOf" + DocumentAttributeName, typeof(double)));
                }

                // Unlike the timestamps written elsewhere, this one has no leading apostrophe. It
                // is stored as plain text.
                var sCurrentTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                foreach (var projectFolder in inputFolders)
                {
                    //get all of the documents in the project or folder based on the options

                    var dtDocuments = PWSearchAssembly.PWSearch.SearchForDocumentsWithStatesAndDatesAndReturnColumns(projectFolder.ProjectID, true, string.Empty, false, false, false, string.Empty, string.Empty, string.Empty, !bOriginalsAndVersions, 0, new System.Collections.Generic.SortedList<string, string>(), new System.Collections.Generic.List<int>(), string.Empty, string.Empty, false, attrNames);

                    // Reset for each folder, so sums never carry over between folders.
                    double totalValue = 0.0;

                    DataRow newRow = dtDocumentValues.NewRow();

                    newRow["ProjectId"] = projectFolder.ProjectID;
                    newRow["PWPath"] = PWWrapper.GetProjectNamePath2(projectFolder.ProjectID);
                    newRow["DocumentCount"] = dtDocuments.Rows.Count;
                    newRow["CurrentTime"] = sCurrentTime;

                    //if the user asked to just do a summation, sum up all of the values
                    if (!string.IsNullOrEmpty(DocumentAttributeName))
                    {
                        // With no documents, the sum and average columns stay DBNull, and the
                        // division below cannot divide by zero.
                        if (dtDocuments.Rows.Count > 0)
                        {
                            foreach (DataRow meta in dtDocuments.Rows)
                            {
                                // The DataRow string indexer throws ArgumentException if the
                                // search result has no column with this name.
                                string sValue = meta[DocumentAttributeName].ToString();

                                double parsedValue = 0.0;

                                // A value that fails to parse adds 0 but still counts in the
                                // divisor. Example: "4", "6" and "x" give a sum of 10 and an
                                // average of 10 / 3, about 3.33.
                                double.TryParse(sValue, out parsedValue);

                                totalValue += parsedValue;
                            }

                            newRow["SumOf" + DocumentAttributeName] = totalValue;
                            // The assignment expression stores the average and also leaves it in
                            // totalValue.
                            newRow["AverageOf" + DocumentAttributeName] = totalValue = (totalValue / dtDocuments.Rows.Count);
                        }
                    }

                    //put the related row in our data table with the data
                    dtDocumentValues.Rows.Add(newRow);
                }

                //we're going to show the columns, this ouput isn't going to be nicely formatted.
                if(ShowColumns)
                {
                    // Column names and types go to the log through WriteLog, not to the pipeline,
                    // so the table written below is unchanged.
                    BPSUtilities.WriteLog("{0} columns:", dtDocumentValues.TableName);

                    foreach (DataColumn col in dtDocumentValues.Columns)
                    {
                        BPSUtilities.WriteLog("Name: {0}, Type: {1}", col.ColumnName, col.DataType.ToString());
                    }
                }

                // With false, the DataTable is written as one object rather than enumerated,
                // giving one table per pipeline record.
                WriteObject(dtDocumentValues, false);
            }
        }
    }
    
}
