/*
 * Counts documents by workflow state within projects and either saves the resulting DataSet as a
 * spreadsheet or turns the rows of its second table into typed objects for the pipeline. The file
 * branch tries a fast XLSX write, opens the file on success and otherwise falls back to an XML
 * spreadsheet. Only the file branch catches exceptions. Errors while building pipeline objects
 * propagate out of ProcessRecord.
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

    [Cmdlet(VerbsCommon.Get, "PWRichProjectStateCount")]
    public class GetPWRichProjectStateCount : Cmdlet
    {
        [Parameter(Mandatory = false, Position = 0)]
        public string OutputFileName { get; set; }

        [Parameter(Mandatory = false, Position = 1)]
        public string FolderPath { get; set; }

        [Parameter(Mandatory = false, Position = 2)]
        public string KeyProjectProperty { get; set; }

        protected override void ProcessRecord()
        {
            // The true flag and the key property go straight to the data layer; the pipeline
            // branch reads only Tables[1] of the result.
            var dataset = RichProjectData.GetDocumentStateCountsFromProjects(this.FolderPath, true, this.KeyProjectProperty); 

            if (!string.IsNullOrEmpty(OutputFileName))
            {
                try
                {
                    // After a successful write the file is always launched. If XLSX fails, the
                    // .xml sibling is tried, and only a successful fallback is logged.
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

                // This branch has no try/catch, so a missing column or failed int cast ends
                // ProcessRecord with the exception instead of a log line.
                var rows = new List<RichProjectOrFolderTreeDocumentStates>();
                foreach (DataRow row in dataset.Tables[1].Rows)
                {
                    var item = new RichProjectOrFolderTreeDocumentStates();

                    DateTime currentTime = DateTime.Now;
                    // Quotes and whitespace are stripped first. On a parse failure TryParse sets
                    // DateTime.MinValue, replacing the DateTime.Now start value.
                    DateTime.TryParse(row["CurrentTime"].ToString().Trim().Trim("'".ToCharArray()), out currentTime);
                    item.CurrentTime = currentTime;
                    item.IsRichProject = true;
                    item.KeyProjectPropertyName = this.KeyProjectProperty;
                    // An empty KeyProjectProperty skips the lookup; otherwise that name must exist
                    // as a column of Tables[1].
                    item.KeyProjectPropertyValue = string.IsNullOrEmpty(this.KeyProjectProperty) ? string.Empty : row[this.KeyProjectProperty].ToString();
                    item.NumberOfContainedDocuments = (int)row["DocumentCount"];
                    item.TopLevelProjectId = (int)row["ProjectId"];
                    item.TopLevelFolderPath = row["PWPath"].ToString();

                    var doccount = new DocumentStateCount(row["WorkflowName"].ToString(), row["StateName"].ToString(), (int)row["DocumentsInStateCount"]);

                    // Each output object holds the workflow and state named in its own row,
                    // together with that row's count of documents in that state.
                    item.WorkflowName = row["WorkflowName"].ToString();
                    item.StateName = row["StateName"].ToString();
                    item.NumberOfDocumentsInState = (int)row["DocumentsInStateCount"];

                    rows.Add(item);
                }
                // Passing true emits each object to the pipeline separately rather than as one
                // array.
                this.WriteObject(rows.ToArray<RichProjectOrFolderTreeDocumentStates>(), true);
            }
        }
    }
    #endregion
}
