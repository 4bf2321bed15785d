/*
 * Applies access control entries from an Excel or CSV file to a folder. After the datasource
 * check, the folder path is resolved to an ID, and a project data buffer is selected to read the
 * folder's GUID. That GUID, the file path and a format code are passed to
 * aaApi_ImportAccessControl. Its return value is a record count: for each record, nine numeric
 * properties are read by index and passed to aaApi_AssignAccessList. The cmdlet writes true when
 * every record is assigned, false when there are none, and an error otherwise.
 */
using System;
using System.Management.Automation;
using System.Runtime.InteropServices;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace DALVERIO
{
    [Cmdlet(VerbsData.Import, "PWAccessControlFromExcel")]
    public class ImportPWAccessControlFromExcel : PSCmdlet
    {

        /// <summary>
        /// Can come from the pipeline, so each piped folder runs a separate import of the same
        /// file.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, HelpMessage = "Used to specify project/folder to import access control information to.")]
        public string InputFolder { get; set; }

        [Parameter(Position = 1, Mandatory = true, HelpMessage = "Used to specify file path and name to import access control from.")]
        public string ImportFileNamePath { get; set; }

        protected override void ProcessRecord()
        {
            StringBuilder diskPath = new StringBuilder(128);
            if (!PWWrapper.aaApi_GetActiveDatasourceName(diskPath, 128))
            {
                Exception ex = new Exception("Not currently logged into a ProjectWise datasource.");
                WriteError(new ErrorRecord(ex, "Not currently logged into a ProjectWise datasource.", ErrorCategory.NotSpecified, "ProjectWise Login"));
                return;
            }

            int folderID = PWWrapper.aaApi_GetProjectIdByNamePath(InputFolder);
            // Any ID of zero or below is rejected, including a failed lookup, before a data buffer is
            // opened.
            if (folderID <= 0)
            {
                string msg = "Invalid input folder.";
                Exception ex = new Exception(msg);
                WriteError(new ErrorRecord(ex, msg, ErrorCategory.NotSpecified, (Object)InputFolder));
                return;
            }
            //Determine import file type
            string importFileType = ImportFileNamePath.EndsWith(".xlsx") ? "xlsx" : "csv";
            IntPtr databuf;
            databuf = PWWrapper.aaApi_SelectProjectDataBuffer(folderID);
            if (databuf == IntPtr.Zero)
            {
                string msg = "Failed to select the target folder.";
                Exception ex = new Exception(msg);
                WriteError(new ErrorRecord(ex, msg, ErrorCategory.NotSpecified, (Object)InputFolder));
                return;
            }
            // Guid is a value type, so it is copied out of the buffer here; freeing the buffer on
            // the next line does not affect guidRootId.
            Guid guidRootId = PWWrapper.aaApi_DmsDataBufferGetGuidProperty(databuf, Convert.ToInt32(PWWrapper.ProjectProperty.Guid), 0);
            PWWrapper.aaApi_DmsDataBufferFree(databuf);
            // Code 1 is sent only for names ending in the exact lowercase ".xlsx", because
            // EndsWith is case-sensitive here. A name such as "acl.XLSX", or any other name, is
            // sent as code 2, the CSV case.
            int fileTypeToImport = importFileType == "xlsx" ? 1 : 2;
            int iLevels = 0;
            int iFlags = 0;
            // The return value is treated as -1 for failure, 0 for no records, and otherwise as
            // the number of records, which bounds the loop below.
            int count = AccessControlMethods.aaApi_ImportAccessControl(ref guidRootId, ImportFileNamePath, fileTypeToImport, iLevels, iFlags);
            if (count == -1)
            {
                string msg = PWWrapper.aaApi_GetLastErrorMessage();
                Exception ex = new Exception(msg);
                WriteError(new ErrorRecord(ex, msg, ErrorCategory.NotSpecified, (Object)InputFolder));
            }
            else if (count == 0)
            {
                WriteVerbose("--There aren't any access records to import.");
                WriteObject(false);
            }
            else
            {
                int iObjectType;
                int objectID;
                int iObjectID2;
                int iWorkflowID;
                int iStateID;
                int iFlag;
                int permissionMask;
                int permissionMemType;
                int permissionMemMember;
                bool bResult;
                // Record i is read property by property at index i, so indexes 0 to count - 1 must
                // stay readable throughout the loop. Each record is assigned as soon as its
                // properties are read.
                for (int i = 0; i < count; i++)
                {
                    permissionMask = PWWrapper.aaApi_GetAccessControlItemNumericProperty(PWWrapper.AccessObjectProperty.Mask, i);
                    permissionMemMember = PWWrapper.aaApi_GetAccessControlItemNumericProperty(PWWrapper.AccessObjectProperty.MemberId, i);
                    permissionMemType = PWWrapper.aaApi_GetAccessControlItemNumericProperty(PWWrapper.AccessObjectProperty.MemberType, i);
                    iFlag = PWWrapper.aaApi_GetAccessControlItemNumericProperty(PWWrapper.AccessObjectProperty.Flags, i);
                    objectID = PWWrapper.aaApi_GetAccessControlItemNumericProperty(PWWrapper.AccessObjectProperty.ObjectId, i);
                    iObjectID2 = PWWrapper.aaApi_GetAccessControlItemNumericProperty(PWWrapper.AccessObjectProperty.ObjectId2, i);
                    iObjectType = PWWrapper.aaApi_GetAccessControlItemNumericProperty(PWWrapper.AccessObjectProperty.ObjectType, i);
                    iWorkflowID = PWWrapper.aaApi_GetAccessControlItemNumericProperty(PWWrapper.AccessObjectProperty.Workflow, i);
                    iStateID = PWWrapper.aaApi_GetAccessControlItemNumericProperty(PWWrapper.AccessObjectProperty.State, i);
                    // The mask is read as a signed int and cast to uint for the assignment, so a
                    // negative value wraps; for example, -1 becomes 4294967295.
                    bResult = PWWrapper.aaApi_AssignAccessList(iObjectType, objectID, iObjectID2, iWorkflowID, iStateID, permissionMemType, permissionMemMember, (uint)permissionMask);
                    // The first failed assignment ends the cmdlet and writes no result object.
                    // Records assigned before it stay in place, because nothing here undoes them.
                    if (!bResult)
                    {
                        string msg = PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId());
                        Exception ex = new Exception(msg);
                        WriteError(new ErrorRecord(ex, msg, ErrorCategory.NotSpecified, (Object)InputFolder));
                        return;
                    }
                }
                WriteVerbose(string.Format("--Successfully imported access control settings. Number of records imported {0}", count.ToString()));
                WriteObject(true);//Import successful.
            }
        }
    }
}
