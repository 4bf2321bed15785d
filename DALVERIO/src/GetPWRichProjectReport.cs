/*
 * Builds a project DataSet from the folder path and project type, then either sends its tables
 * down the pipeline or saves it as a spreadsheet file. When saving, it tries XLSX first. If that
 * write reports failure, it writes an XML spreadsheet beside the requested file instead.
 * Exceptions raised while saving are logged, not thrown.
 */
namespace DALVERIO
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Management.Automation;
    using static CommonTypes;

    #region Cmdlets

    [Cmdlet(VerbsCommon.Get, "PWRichProjectReport")]
    public class GetPWRichProjectReport : Cmdlet
    {
        [Parameter(Mandatory = false, Position = 0)]
        public string OutputFileName { get; set; }

        [Parameter(Mandatory = false, Position = 1)]
        public string FolderPath { get; set; }

        [Parameter(Mandatory = false, Position = 2)]
        public string ProjectType { get; set; }

        [Parameter(Mandatory = false, Position = 3)]
        public SwitchParameter Open { get; set; }

        [Parameter(Mandatory = false, Position = 4)]
        public SwitchParameter OutputDataTables { get; set; }
        

        protected override void ProcessRecord()
        {
            // The DataSet is built before any switch is checked, so the export runs even when no
            // output file name is given and nothing gets saved.
            var dataset = RichProjectData.DoExport(this.FolderPath, this.ProjectType);

            if ((bool)this.OutputDataTables)
            {
                // Passing true enumerates the collection, so each DataTable reaches the pipeline
                // as its own object; OutputFileName and Open are ignored on this path.
                this.WriteObject(dataset.Tables, true);
            }
            else
            {
                try
                {
                    if (!string.IsNullOrEmpty(OutputFileName))
                    {
                        if (!XLSXDataSetTools.DataSetToXLSX(dataset, OutputFileName))
                        {
                            // The fallback keeps the directory and base name and swaps the
                            // extension: C:\Reports\out.xlsx becomes C:\Reports\out.xml, while a
                            // bare out.xlsx has an empty directory and yields the relative
                            // out.xml.
                            string alternativeReportName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(OutputFileName), System.IO.Path.GetFileNameWithoutExtension(OutputFileName) + ".xml");
                            if (XMLSpreadsheetDatasetTools.WriteDatasetToXMLSpreadsheet(dataset, alternativeReportName))
                            {
                                BPSUtilities.WriteLog("Wrote " + alternativeReportName + ". (Writing XLSX file failed so XML spreadsheet format was used).");
                            }
                        }
                        else
                        {
                            BPSUtilities.WriteLog("Wrote '{0}'", OutputFileName);
                            // Open applies only after a successful XLSX write; a file written by
                            // the XML fallback is never launched.
                            if ((bool)this.Open) Process.Start(OutputFileName);
                        }
                    }
                    else
                    {
                        BPSUtilities.WriteLog("Please provide an output file name or use the -OutputDatTables switch.");
                    }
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
