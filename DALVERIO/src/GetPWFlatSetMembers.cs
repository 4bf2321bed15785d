/*
 * Lists the members of a named flat set as DataTable rows of member document id, name, folder id
 * and folder path. ProcessRecord resolves the folder path, finds the set document by name to read
 * its set id, then calls aaApi_SelectSet, whose return value is the member count and whose
 * selection aaApi_GetSetNumericProperty reads by index. For each member it looks up the document
 * name and the folder path. A member whose document, folder or path cannot be read gets its own
 * error record and false and is left out while the loop goes on. The table is written after the
 * loop, so any per-member false values reach the pipeline before the member rows.
 */
using System;
using System.Management.Automation;
using System.Text;

using System.Data.SQLite;
using System.Xml.Serialization;
using System.Data;

namespace DALVERIO
{
    [Cmdlet("Get", "PWDocumentFlatSetMembers")]
    public class GetPWFlatSetMembers : Cmdlet
    {

        /// <summary>
        /// Each piped folder path runs one member lookup with the same SetName.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true,
            ValueFromPipeline = true,
            HelpMessage = "Folder path of folder containing the flat set file.")]
        public String FolderPath { get; set; }

        [Parameter(Position = 1, HelpMessage = "Name of flat set file.",
      Mandatory = true,
      ValueFromPipeline = false)]
        public string SetName { get; set; }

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
                    Int32 iProjectID = PWWrapper.aaApi_GetProjectIdByNamePath(FolderPath);
                    // -1 means the path did not resolve; the message comes from the datasource's
                    // last error.
                    if (iProjectID == -1)
                    {
                        Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        WriteError(new ErrorRecord(ex, "Failed to select project.", ErrorCategory.InvalidResult, FolderPath));
                        WriteObject(false);
                        return;
                    }
                    WriteVerbose(string.Format("Project ID of folder containing set file to obtain member information of: '{0}'", iProjectID.ToString()));
                    Int32 iSetId = -1;
                    IntPtr buffer = PWWrapper.aaApi_SelectDocumentDataBufferByNameProp(iProjectID, null, SetName, null, null);
                    if (buffer == IntPtr.Zero)
                    {
                        Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        WriteError(new ErrorRecord(ex, "Failed to obtain set id.", ErrorCategory.InvalidResult, SetName));
                        WriteObject(false);
                        return;
                    }

                    // The set id comes from row 0 of the name lookup, so the first matching
                    // document is used, and it is read before the buffer is freed.
                    iSetId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(buffer, Convert.ToInt32(PWWrapper.DocumentProperty.SetID), 0);
                    PWWrapper.aaApi_DmsDataBufferFree(buffer);


                    Int32 iCount = PWWrapper.aaApi_SelectSet(iSetId);
                    // -1 is a failure and stops the cmdlet; 0 is not, and leads to an empty table
                    // with only a verbose note.
                    if (iCount == -1)
                    {
                        Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        WriteError(new ErrorRecord(ex, "Failed to select flat set file.", ErrorCategory.InvalidResult, SetName));
                        WriteObject(false);
                        return;
                    }
                    if (iCount == 0)
                    {
                        WriteVerbose("No set members found for set file.");
                    }

                    // Columns created by name only are string columns, so the ids are stored as
                    // text.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("MemberID");
                    dt.Columns.Add("MemberName");
                    dt.Columns.Add("MemberProjectID");
                    dt.Columns.Add("MemberPath");

                    for (int i = 0; i < iCount; i++)
                    {
                        // The row is created before the lookups; when one of them fails, continue
                        // discards it without adding it to the table.
                        DataRow dr = dt.NewRow();

                        // Index i reads member i from the selection made by aaApi_SelectSet, so
                        // these reads depend on that call having run first.
                        Int32 iMemberProjectID = PWWrapper.aaApi_GetSetNumericProperty(PWWrapper.SetProperty.SetMemberProjectID, i);
                        Int32 iMemberDocumentID = PWWrapper.aaApi_GetSetNumericProperty(PWWrapper.SetProperty.SetMemberDocumentID, i);
                        IntPtr docBuffer = PWWrapper.aaApi_SelectDocumentDataBuffer(iMemberProjectID, iMemberDocumentID);
                        // A member document that cannot be selected writes an error and false,
                        // then the loop moves to the next member.
                        if (docBuffer == IntPtr.Zero)
                        {
                            Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                            WriteError(new ErrorRecord(ex, "Failed to select member document.", ErrorCategory.InvalidResult, SetName));
                            WriteObject(false);
                            continue;
                        }
                        string MemberName = PWWrapper.aaApi_DmsDataBufferGetStringProperty(docBuffer, System.Convert.ToInt32(PWWrapper.DocumentProperty.Name), 0);
                        PWWrapper.aaApi_DmsDataBufferFree(docBuffer);

                        IntPtr projBuffer = PWWrapper.aaApi_SelectProjectDataBuffer(iMemberProjectID);
                        // A folder that cannot be selected skips this member in the same way.
                        if (projBuffer == IntPtr.Zero)
                        {
                            Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                            WriteError(new ErrorRecord(ex, "Failed to obtain member document folder information.", ErrorCategory.InvalidResult, MemberName));
                            WriteObject(false);
                            continue;
                        }
                        string sMemberProjectName = PWWrapper.aaApi_DmsDataBufferGetStringProperty(projBuffer, Convert.ToInt32(PWWrapper.ProjectProperty.Name), 0);
                        PWWrapper.aaApi_DmsDataBufferFree(projBuffer);

                        StringBuilder sMemberProjectPath = new StringBuilder(512);
                        // The full folder path fills a 512-character buffer with backslash
                        // separators; a false return skips the member.
                        if (!PWWrapper.aaApi_GetProjectNamePath2(iMemberProjectID, false, '\\', sMemberProjectPath, 512))
                        {
                            Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                            WriteError(new ErrorRecord(ex, "Failed to obtain member document folder path.", ErrorCategory.InvalidResult, MemberName));
                            WriteObject(false);
                            continue;
                        }

                        dr["MemberID"] = iMemberDocumentID;
                        dr["MemberName"] = MemberName;
                        dr["MemberProjectID"] = iMemberProjectID;
                        dr["MemberPath"] = sMemberProjectPath.ToString();

                        dt.Rows.Add(dr);

                        WriteVerbose(string.Format("Set member id: '{0}'; member name: '{1}; member path: '{2}'", iMemberDocumentID.ToString(), MemberName, sMemberProjectPath.ToString()));

                    }

                    WriteVerbose(string.Format("Completed obtaining flat set file member information: '{0}'", 
                        SetName));
                    // Enumerating the table sends each member row down the pipeline separately,
                    // after any false values written for skipped members.
                    WriteObject(dt,true);
                }
                catch (Exception ex)
                {
                    // An exception drops the partly filled table and writes false in its place.
                    WriteError(new ErrorRecord(ex, "Failed to obtain flat set file member information.", ErrorCategory.InvalidResult, SetName));
                    WriteObject(false);
                }
            }
        }
    }
}
