/*
 * Lists the flat sets that contain a given document, as DataTable rows with the same columns the
 * set listing cmdlet uses. ProcessRecord resolves the folder path to a project id, finds the
 * document there by name to get its document id, and passes both to
 * aaApi_SelectSetMastersDataBuffer, which returns one buffer row per set holding this document.
 * For each row it reads the set id and the set document's project and document ids, then looks up
 * that document's name and folder path and adds a row. Lookup failures write an error record and
 * false, and the table is written only after the loop.
 */
using System;
using System.Management.Automation;
using System.Text;

using System.Runtime.InteropServices;
using System.Data.SQLite;
using System.Xml.Serialization;
using System.Data;

namespace DALVERIO
{
    [Cmdlet("Get", "PWDocumentFlatSetByDocument")]
    public class GetPWDocumentFlatSetByDocument : Cmdlet
    {
        /// <summary>
        /// Takes the child's project and document ids; the returned buffer is read below using
        /// SetProperty values as property ids.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr aaApi_SelectSetMastersDataBuffer(Int32 iChildProjectId, Int32 iChildDocumentId);

        [Parameter(Position = 0, Mandatory = true,
               ValueFromPipeline = true,
               HelpMessage = "Folder path of folder containing the document to determine if it is a member of any flat sets.")]
        public String FolderPath { get; set; }

        [Parameter(Position = 1, HelpMessage = "Name of document file.",
      Mandatory = true,
      ValueFromPipeline = false)]
        public string DocumentName { get; set; }

        
        protected override void ProcessRecord()
        {
            IntPtr dbh = PWWrapper.aaApi_GetActiveDatasource();

            if (dbh == IntPtr.Zero)
            {
                BPSUtilities.WriteLog("Not logged into to a ProjectWise datasource.");
            }
            else
            {
                try
                {

                    Int32 iFolderID = PWWrapper.aaApi_GetProjectIdByNamePath(FolderPath);
                    // -1 means the folder path did not resolve; the message comes from the
                    // datasource's last error.
                    if (iFolderID == -1)
                    {
                        Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        WriteError(new ErrorRecord(ex, "Failed to select project.", ErrorCategory.InvalidResult, FolderPath));
                        WriteObject(false);
                        return;
                    }
                    WriteVerbose(string.Format("Project ID of folder containing set file to be deleted: '{0}'", iFolderID.ToString()));
                    IntPtr buffer = PWWrapper.aaApi_SelectDocumentDataBufferByNameProp(iFolderID, null, DocumentName, null, null);
                    if (buffer == IntPtr.Zero)
                    {
                        Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        WriteError(new ErrorRecord(ex, "Failed to obtain set id.", ErrorCategory.InvalidResult, DocumentName));
                        WriteObject(false);
                        return;
                    }

                    // Row 0 is used, so the first document matching DocumentName is the one
                    // checked for set membership; the id is read before the buffer is freed.
                    Int32 iDocID = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(buffer, Convert.ToInt32(PWWrapper.DocumentProperty.DocumentID), 0);
                    WriteVerbose(string.Format("Document ID of specified document ({0}): '{1}'", DocumentName,iDocID.ToString()));
                    PWWrapper.aaApi_DmsDataBufferFree(buffer);

                    // The same folder id that held the document is passed as the child project id,
                    // paired with the document id just read.
                    IntPtr setBuffer = aaApi_SelectSetMastersDataBuffer(iFolderID, iDocID);
                    if (setBuffer == IntPtr.Zero)
                    {
                        Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        WriteError(new ErrorRecord(ex, "Failed to select set files for specified document.", ErrorCategory.InvalidResult, DocumentName));
                        WriteObject(false);
                        return;
                    }

                    // A count of 0 leaves the loop empty, and an empty table is written.
                    int iCount = PWWrapper.aaApi_DmsDataBufferGetCount(setBuffer);
                    WriteVerbose(string.Format("Document ({0}) is a member of {1} sets.", DocumentName,iCount.ToString()));

                    DataTable dt = new DataTable();

                    // SetID is the primary key; a repeated set id in the buffer would make
                    // Rows.Add throw, and the catch below would report it and write false.
                    dt.PrimaryKey = new DataColumn[1] { dt.Columns.Add("SetID") };
                    dt.Columns.Add("SetDocumentName");
                    dt.Columns.Add("SetProjectID");
                    dt.Columns.Add("FolderPath");
                    dt.Columns.Add("SetDocumentItemID");




                    for (int i = 0; i < iCount; i++)
                    {
                       
                        // Each value is read from row i; the parent project and document ids point
                        // at the set document itself rather than at the member.
                        Int32 iSetId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(setBuffer, Convert.ToInt32(PWWrapper.SetProperty.SetID), i);
                        Int32 iSetProjectId= PWWrapper.aaApi_DmsDataBufferGetNumericProperty(setBuffer, Convert.ToInt32(PWWrapper.SetProperty.SetParentProjectID), i);
                        Int32 iSetDocumentId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(setBuffer, Convert.ToInt32(PWWrapper.SetProperty.SetParentDocumentID), i);
                        // The set document's name is taken from row 0 of a temporary buffer, which
                        // is freed straight away.
                        IntPtr tmpDocBuffer = PWWrapper.aaApi_SelectDocumentDataBuffer(iSetProjectId, iSetDocumentId);
                        string sDocName = PWWrapper.aaApi_DmsDataBufferGetStringProperty(tmpDocBuffer, Convert.ToInt32(PWWrapper.DocumentProperty.Name), 0);
                        PWWrapper.aaApi_DmsDataBufferFree(tmpDocBuffer);

                        StringBuilder sProjectPath = new StringBuilder(256);
                        // Fills a 256-character buffer with the set's folder path, using backslash
                        // separators.
                        PWWrapper.aaApi_GetProjectNamePath2(iSetProjectId, false, '\\', sProjectPath, 256);
                        
                        

                        

                        DataRow dr = dt.NewRow();
                        dr["SetID"] = iSetId;
                        dr["SetDocumentName"] = sDocName;
                        dr["SetProjectID"] = iSetProjectId;
                        dr["FolderPath"] = sProjectPath.ToString();
                        dr["SetDocumentItemID"] = iSetDocumentId;
                        
                        dt.Rows.Add(dr);


                    }
 
                    // Freed after the loop because each iteration reads row i from it.
                    PWWrapper.aaApi_DmsDataBufferFree(setBuffer);

                    // Populate return object
                    WriteObject(dt, true);
                }
                catch (Exception ex)
                {
                    // Any exception in the lookups or the table ends here, and false is written
                    // instead of the table.
                    WriteError(new ErrorRecord(ex, "Failed to delete flat set file.", ErrorCategory.InvalidResult, DocumentName));
                    WriteObject(false);
                }
            }
        }
    }
}
