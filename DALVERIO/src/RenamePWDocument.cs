/*
 * Renames a document, found by its current name in a folder given by path, by passing the new name
 * in both name arguments of the modify call. Nothing happens if either name is empty, and a failed
 * modify is only logged.
 */
using System;
using System.Management.Automation;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Rename, "PWDocument")]
    public class RenamePWDocument : PSCmdlet
    {
        [Parameter(ParameterSetName = "InputFolder", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public string InputFolder { get; set; }

        [Parameter(Mandatory = true)]
        public string DocumentOldName { get; set; }

        [Parameter(Mandatory = false)]
        public string DocumentNewName { get; set; }

        protected override void ProcessRecord()
        {
            var strDocOldName = string.Empty;
            var strDocNewName = string.Empty;
            strDocOldName = DocumentOldName.ToString();
            // A missing new name becomes an empty string, which makes the cmdlet return silently
            // below.
            strDocNewName = DocumentNewName == null ? string.Empty : DocumentNewName.ToString();
 
            if (ParameterSetName == "InputFolder")
            {
                if (strDocOldName == string.Empty) return; 
                if (strDocNewName == string.Empty) return; 
                var iProjectNo = PWWrapper.GetProjectNoFromPath(InputFolder);
                var iDocNo = -1;

                IntPtr iPointer = IntPtr.Zero;
                // Only the first entry in the returned buffer is renamed; its number comes from
                // numeric property 1, and the buffer is freed before the modify call.
                iPointer = PWWrapper.aaApi_SelectDocumentDataBufferByNameProp(iProjectNo,null,strDocOldName,null,null);
                if (iPointer != IntPtr.Zero)
                {
                    iDocNo = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(iPointer, 1, 0);
                    PWWrapper.aaApi_DmsDataBufferFree(iPointer);

                    if (!PWWrapper.aaApi_ModifyDocument(iProjectNo, iDocNo, 0, 0, 0, 0, 0, strDocNewName, strDocNewName, null))
                    {
                        BPSUtilities.WriteLog("Failed to rename document: {0}\\{1}.", InputFolder.ToString(),strDocOldName);
                    }   
                }
            }
        }
    }
}
