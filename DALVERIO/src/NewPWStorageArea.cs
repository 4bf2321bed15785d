/*
 * Creates a storage area through the native aaApi_CreateStorage call with the TCPIP protocol. It
 * then finds the new area's id by name, selects it, and reads its name, description, node,
 * directory and protocol into a Storage object written to the pipeline. A failed create only
 * prints the last error id to the console, and exceptions are printed rather than rethrown, so in
 * those cases the cmdlet writes nothing.
 */
using System;
using Bentley.ProjectWise.PowerShell.Common;


using System.Management.Automation;
using System.Runtime.InteropServices;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.New, "PWStorageArea")]
    public class NewPWStorageArea : PSCmdlet
    {
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaApi_CreateStorage(int lStorageId, string sName, string sDescription, string sNode, string sPath, string sProtocol);


        [Parameter(Position = 0, Mandatory = true)]
        public string Name { get; set; }
        [Parameter(Position = 1, Mandatory = true)]
        public string HostName { get; set; }
        [Parameter(Position = 2, Mandatory = true)]
        public string Path { get; set; }
        [Parameter(Position = 3)]
        public string Description { get; set; }



        protected override void ProcessRecord()
        {
            try
            {
                // Storage id 0 is passed here; the id of the new area is looked up by name
                // afterwards.
                if (aaApi_CreateStorage(0, Name, Description, HostName, Path, "TCPIP"))
                {
                    Console.WriteLine("Created storage area '{0}' OK", Name);
                    // Now find the storageId 
                    int iStorageId = PWWrapper.GetStorageAreaId(Name);
                    // The select returns a count, and only a count of exactly 1 is read; the
                    // property reads at index 0 take that single selected row.
                    if (1 == PWWrapper.aaApi_SelectStorage(iStorageId))
                    {
                        Storage stSource = new Storage(iStorageId, PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.STOP_STORAGE_NAME, 0),
                            PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.STOP_STORAGE_DESCRIPTION, 0),
                            PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.STOP_STORAGE_NODENAME, 0),
                            PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.STOP_STORAGE_DIRECTORY, 0), PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.STOP_STORAGE_PROTOCOL, 0));
                        WriteObject(stSource);
                    }
                }
                else
                {
                    Console.WriteLine("Error {0} creating storage area '{1}'", PWWrapper.aaApi_GetLastErrorId(), Name);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            }
        }
    }
}
