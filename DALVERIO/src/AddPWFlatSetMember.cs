/*
 * Adds an existing document to an existing flat set as a PowerShell cmdlet, writing true to the
 * pipeline on success and false after a failure inside the try. ProcessRecord resolves the set's
 * folder path to a project id and looks the set document up by name there to read its set id. It
 * then resolves the member's folder and name to a project id and document id the same way. Those
 * three ids and the CheckOut switch go to aaApi_AddFlatSetMember. Each lookup must succeed before
 * the next runs, and the first failure writes an error record built from the datasource's last
 * error message and stops.
 */
using System;
using System.Management.Automation;

using System.Data.SQLite;
using System.Xml.Serialization;

namespace DALVERIO
{
    [Cmdlet("Add", "PWDocumentFlatSetMember")]
    public class AddPWFlatSetMember : Cmdlet
    {

        /// <summary>
        /// Bound from the pipeline, so each piped folder path runs ProcessRecord once with the same
        /// set and member parameters.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true,
               ValueFromPipeline = true,
               HelpMessage = "Folder path of folder where the new flat set file will be created.")]
        public String FolderPath { get; set; }

        [Parameter(Position = 1, HelpMessage = "Name of new set file.",
      Mandatory = true,
      ValueFromPipeline = false)]
        public string SetName { get; set; }

        [Parameter(Position = 1, HelpMessage = "Name of the document to be added to the new flat set file.",
      Mandatory = true,
      ValueFromPipeline = false)]
        public string SetMemberName { get; set; }

        [Parameter(Position = 1, HelpMessage = "Folder path of the member to be added to the new flat set file.",
      Mandatory = true,
      ValueFromPipeline = false)]
        public string SetMemberPath { get; set; }

        /// <summary>
        /// Passed as the last argument of aaApi_AddFlatSetMember; the backing field keeps it false
        /// when the switch is omitted.
        /// </summary>
        [Parameter(HelpMessage = "When included, the member will be set to checkout.",
     Mandatory = false,
     ValueFromPipeline = false)]
        public SwitchParameter CheckOut
        {
            get { return bCheckOut; }
            set { bCheckOut = value; }
        }
        private bool bCheckOut = false;


        protected override void ProcessRecord()
        {
            IntPtr dbh = PWWrapper.aaApi_GetActiveDatasource();

            // A zero handle means there is no active datasource session; that case only logs a
            // message and writes nothing to the pipeline, neither an error record nor false.
            if (dbh == IntPtr.Zero)
            {
                BPSUtilities.WriteLog("Not logged into to a ProjectWise datasource.");
            }
            else
            {
                try
                {
                    
                    Int32 iProjectID = PWWrapper.aaApi_GetProjectIdByNamePath(FolderPath);
                    // -1 marks a path that could not be resolved; the datasource's last error id
                    // is turned into the message of the error record.
                    if (iProjectID == -1)
                    {
                        Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        WriteError(new ErrorRecord(ex, "Failed to select project.", ErrorCategory.InvalidResult, FolderPath));
                        WriteObject(false);
                        return;
                    }
                    WriteVerbose(string.Format("Project ID of folder containing set file to add new member to: '{0}'", iProjectID.ToString()));
                    Int32 iSetId = -1;
                    // Only the document name is given to the lookup, and row 0 of the returned
                    // buffer is read, so if several documents match, the first one supplies the
                    // set id.
                    IntPtr buffer = PWWrapper.aaApi_SelectDocumentDataBufferByNameProp(iProjectID, null, SetName, null, null);
                    if (buffer == IntPtr.Zero)
                    {
                        Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        WriteError(new ErrorRecord(ex, "Failed to obtain set id.", ErrorCategory.InvalidResult, SetName));
                        WriteObject(false);
                        return;
                    }

                    Int32 iDocID = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(buffer, Convert.ToInt32(PWWrapper.DocumentProperty.DocumentID), 0);
                    // The set id, not the document id, is what identifies the set to
                    // aaApi_AddFlatSetMember. Both values are read before the buffer is freed,
                    // because the buffer cannot be read after aaApi_DmsDataBufferFree.
                    iSetId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(buffer, Convert.ToInt32(PWWrapper.DocumentProperty.SetID), 0);
                    PWWrapper.aaApi_DmsDataBufferFree(buffer);

                    Int32 iMemberProjectId = PWWrapper.aaApi_GetProjectIdByNamePath(SetMemberPath);
                    if (iMemberProjectId == -1)
                    {
                        Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        WriteError(new ErrorRecord(ex, "Failed to select member project.", ErrorCategory.InvalidResult, SetMemberPath));
                        WriteObject(false);
                        return;
                    }
                    WriteVerbose(string.Format("Project ID of folder containing set member to be added to the flat set file: '{0}'", iMemberProjectId.ToString()));
                    Int32 iMemberId = -1;
                    // The member is located like the set, by name within its own folder, and its
                    // document id is taken from row 0.
                    IntPtr buffer2 = PWWrapper.aaApi_SelectDocumentDataBufferByNameProp(iMemberProjectId, null, SetMemberName, null, null);
                    if (buffer2 == IntPtr.Zero)
                    {
                        Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        WriteError(new ErrorRecord(ex, "Failed to select member file.", ErrorCategory.InvalidResult, SetMemberName));
                        WriteObject(false);
                        return;
                    }
                    iMemberId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(buffer2, Convert.ToInt32(PWWrapper.DocumentProperty.DocumentID), 0);
                    WriteVerbose(string.Format("Document ID of set member to be added to the flat set file: '{0}'", iMemberId.ToString()));
                    PWWrapper.aaApi_DmsDataBufferFree(buffer2);

                    WriteVerbose(string.Format("Preparing to add new member: '{0}', to flat set file: '{1}'", SetMemberName,SetName));
                    // A false return is reported with the datasource's last error and stops before
                    // true is written.
                    if (!PWWrapper.aaApi_AddFlatSetMember(iSetId, iMemberProjectId, iMemberId,bCheckOut))
                    {
                        Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        WriteError(new ErrorRecord(ex, "Failed to add new member to flat set.", ErrorCategory.InvalidResult, SetName));
                        WriteObject(false);
                        return;
                    }
                    WriteVerbose(string.Format("Successfully added new member: '{0}', to flat set file: '{1}'", SetMemberName, SetName));
                   
                }
                catch (Exception ex)
                {
                    // Any exception from the interop calls lands here and is reported like the
                    // explicit failures, so every failure path inside the try ends with false.
                    WriteError(new ErrorRecord(ex, "Failed to add new member to flat set.", ErrorCategory.InvalidResult, SetName));
                    WriteObject(false);
                    return;
                }

                // Reached only when every lookup and the add call above succeeded.
                WriteObject(true);
            }
        }
    }
}
