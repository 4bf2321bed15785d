/*
 * Collects per-project document values for one attribute and either saves them as a spreadsheet or
 * turns the rows of the DataSet's second table into typed objects for the pipeline. A successful
 * XLSX write opens the file at once. A failed one falls back to an XML spreadsheet beside it. Both
 * branches catch exceptions and log them.
 */
namespace DALVERIO
{
    using System;
    using System.CodeDom;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management.Automation;
    using static CommonTypes;
    using Newtonsoft.Json;
    using static global::PWWrapper.PWWrapper;

    #region Cmdlets

    [Cmdlet(VerbsCommon.Get, "PWRichProjectScalar")]
    public class GetPWRichProjectScalar : Cmdlet
    {
        [Parameter(Mandatory = false, Position = 0)]
        public string OutputFileName { get; set; }

        [Parameter(Mandatory = false, Position = 1)]
        public string FolderPath { get; set; }

        [Parameter(Mandatory = false, Position = 2)]
        public string KeyProjectProperty { get; set; }

        [Parameter(Mandatory = false, Position = 3)]
        public string DocumentAttributeName { get; set; }

        protected override void ProcessRecord()
        {
            // The true flag and both names are passed straight through; the pipeline branch below
            // reads only the second table of the result.
            var dataset = RichProjectData.GetDocumentValuesFromProjects(this.FolderPath, true, this.KeyProjectProperty, this.DocumentAttributeName);

            if (!string.IsNullOrEmpty(OutputFileName))
            {
                try
                {
                    // This uses the fast XLSX writer and, on success, launches the file with
                    // Process.Start every time, since this cmdlet has no Open switch.
                    if (!XLSXDataSetTools.DataSetToXLSXFast(dataset, OutputFileName))
                    {
                        string alternativeReportName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(OutputFileName), System.IO.Path.GetFileNameWithoutExtension(OutputFileName) + ".xml");
                        if (XMLSpreadsheetDatasetTools.WriteDatasetToXMLSpreadsheet(dataset, alternativeReportName))
                        {
                            BPSUtilities.WriteLog("Wrote " + alternativeReportName + ". (Writing XLSX file failed so XML spreadsheet format was used).");
                        }
                    }
                    else
                    {
                        BPSUtilities.WriteLog("Wrote '{0}'", OutputFileName);
                        Process.Start(OutputFileName);
                    }
                }
                catch (Exception e)
                {
                    BPSUtilities.WriteLog("Error: {0}\n{1}", e.Message, e.StackTrace);
                }
            }
            else
            {

                try
                {
                    var rows = new List<RichProjectOrFolderTreeScalar>();
                    // Only Tables[1] is read, and each of its rows becomes one output object.
                    foreach (DataRow row in dataset.Tables[1].Rows)
                    {
                        var item = new RichProjectOrFolderTreeScalar();

                        DateTime currentTime = DateTime.Now;
                        // Surrounding whitespace and single quotes are stripped before parsing.
                        // TryParse overwrites currentTime even on failure, so an unparsable value
                        // yields DateTime.MinValue rather than the current time.
                        DateTime.TryParse(row["CurrentTime"].ToString().Trim().Trim("'".ToCharArray()), out currentTime);
                        item.CurrentTime = currentTime;
                        item.AttributeName = this.DocumentAttributeName;
                        item.KeyProjectPropertyName = this.KeyProjectProperty;
                        // KeyProjectProperty doubles as a column name in the row; if that column
                        // is missing, the indexer throws and the catch below logs it.
                        item.KeyProjectPropertyValue = string.IsNullOrEmpty(this.KeyProjectProperty) ? string.Empty : row[this.KeyProjectProperty].ToString();
                        item.IsRichProject = true;
                        // These casts unbox, so the columns must hold Int32 values; a DBNull or
                        // any other type throws InvalidCastException.
                        item.NumberOfContainedDocuments = (int)row["DocumentCount"];
                        item.TopLevelProjectId = (int)row["ProjectId"];
                        item.TopLevelFolderPath = row["PWPath"].ToString();

                        double averageDoubleValue = 0;
                        // Column names are built from the attribute name: DocumentAttributeName
                        // Cost reads AverageOfCost and SumOfCost. An unparsable value leaves 0.
                        double.TryParse(row["AverageOf"+this.DocumentAttributeName].ToString(), out averageDoubleValue);
                        item.Average = averageDoubleValue;

                        double sumDoubleValue = 0;
                        double.TryParse(row["SumOf"+this.DocumentAttributeName].ToString(), out sumDoubleValue);
                        item.Summation = sumDoubleValue;

                        rows.Add(item);
                    }
                    // Objects are emitted only after every row has converted, so a single failing
                    // row means nothing is written except the logged error.
                    this.WriteObject(rows.ToArray<RichProjectOrFolderTreeScalar>(), true);
                }
                catch (Exception e)
                {
                    BPSUtilities.WriteLog("Error: {0}\n{1}", e.Message, e.StackTrace);
                }
            }
        }
    }
    #endregion
}
