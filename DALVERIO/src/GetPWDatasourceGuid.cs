using System;
using System.Linq;
using System.Management.Automation;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Get, "PWDatasourceGuid")]
    public class GetPWDatasourceGuid : Cmdlet
    {
        /// <summary>
        /// Writes the value of setting 128 from dms_gcfg as a string; when no row comes back,
        /// nothing is written to the pipeline.
        /// </summary>
        protected override void ProcessRecord()
        {
            // Now query the dms_gcfg table for the CLSID guid setting
            System.Data.DataTable dtGUID = DALVERIO.PWWrapper.CreateDataTableFromSQLSelect("SELECT o_textval FROM dms_gcfg WHERE o_paramno = 128", "GCFG");
            if (dtGUID.Rows.Count > 0)
            {
                if (dtGUID.Columns.Count > 0)
                {
                    WriteObject(dtGUID.Rows[0][0].ToString());
                    return;
                }
            }
            // This goes to the console, not the error stream, so callers see no PowerShell error
            // and get no output.
            Console.WriteLine("Error reading GUID from database.");
            // Just leave it blank if it cant be found
        }
    }
}
