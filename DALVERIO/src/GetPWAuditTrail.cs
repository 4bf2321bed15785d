/*
 * Exposes two PowerShell cmdlets that read the audit trail of the active ProjectWise datasource.
 * Get-PWAuditTrailSettings first checks that a datasource is active. It then asks
 * aaApi_GetAuditLoggingSetting about each action id in fixed ranges, one range per record type,
 * and writes a single sorted list that maps setting names to an enabled flag.
 * Get-PWAuditTrailRecords builds one SELECT over dms_audt, filtered by item name, by record type
 * or not at all. It reads the returned data buffer cell by cell into AuditTrailInfo objects and
 * writes them to the pipeline one at a time. The two cmdlets share no state, but the record type
 * numbers used to filter records are the same ones the settings cmdlet queries.
 */
using System;
using PWWrapper;



using System.Collections;
using System.Collections.Generic;
using System.Management.Automation;
using System.Runtime.InteropServices;
using System.Data;
using System.Security.Principal;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;


namespace DALVERIO
{
    /// <summary>
    /// Registers the cmdlet as Get-PWAuditTrailSettings; its output is one SortedList rather than a
    /// stream of items.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "PWAuditTrailSettings")]
    public class GetPWAuditTrailSettings : Cmdlet
    {
        /// <summary>
        /// These entry points are bound straight to dmscli.dll with Unicode marshalling, so string
        /// arguments are passed as UTF-16.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr aaApi_SelectAuditTrailConfigurationDataBuffer(int iRecordType);


        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaApi_SetAuditLoggingSetting(int recordType, int actionId, bool enabled);

        /// <summary>
        /// Takes a record type and an action id and returns an int; the code below counts a setting
        /// as enabled only when the result is exactly 1.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern int aaApi_GetAuditLoggingSetting(int recordType, int actionId);

        /// <summary>
        /// ValidateSet rejects any other value before ProcessRecord runs, and by default it ignores
        /// case, which is why the switch below lowercases the value before matching.
        /// </summary>
        [Parameter(Position = 0, HelpMessage = "Specifies the AuditTrail Type to get the settings for. Valid entries: project, document, set, user, group, userlist.", Mandatory= false)]
        [ValidateSet("project", "document", "set", "user", "group", "userlist")]
        public string AuditTrailType { get; set; }

        /// <summary>
        /// Builds the whole settings list, then writes it once from the finally block, so callers
        /// get a single object whatever categories were requested.
        /// </summary>
        protected override void ProcessRecord()
        {
            // A zero handle means no datasource is active; the method returns before the try
            // block, so nothing at all is written to the pipeline in that case.
            IntPtr buffHandle = PWWrapper.aaApi_GetActiveDatasource();
            if (buffHandle == IntPtr.Zero)
            {
                BPSUtilities.WriteLog("Not logged into to a ProjectWise datasource.");
                return;
            }

            

            // Keys are the category prefix joined to the action name, so the list comes out in
            // alphabetical order, not in action id order. Add throws on a duplicate key, but the
            // names within each category are distinct and the prefixes keep identical names such
            // as Create apart: Vault_Create and Document_Create.
            SortedList<string, bool> slAutiTrailSettings = new SortedList<string, bool>();

            try
            {
                // At most one of these flags becomes true. When AuditTrailType is empty they all
                // stay false, and the IsNullOrEmpty checks below then select every category.
                bool bVaultOnly = false;
                bool bDocumentOnly = false;
                bool bSetOnly = false;
                bool bUserOnly = false;
                bool bGroupOnly = false;
                bool bUserListOnly = false;

                // A null or empty AuditTrailType skips the switch entirely, which is the path that
                // fetches every category.
                if (!string.IsNullOrEmpty(AuditTrailType))
                {
                    switch(AuditTrailType.ToLower())
                    {
                        case "project":
                            bVaultOnly = true;
                            break;
                        case "document":
                            bDocumentOnly = true;
                            break;
                        case "set":
                            bSetOnly = true;
                            break;
                        case "user":
                            bUserOnly = true;
                            break;
                        case "group":
                            bGroupOnly = true;
                            break;
                        case "userlist":
                            bUserListOnly = true;
                            break;
                        // This return sits inside try, so the finally block still runs and writes
                        // the list, which is still empty at this point.
                        default:
                            BPSUtilities.WriteLog("Invalid audit trail type entered.");
                            BPSUtilities.WriteLog("\tValid entries are project, document, set, user, group, and userlist.");
                            return;

                    }
                }

                // Covers record type 1, action ids 1 to 8, labelled Vault for the project (folder)
                // choice.
                if ((string.IsNullOrEmpty(AuditTrailType)) || (bVaultOnly))
                {
                    WriteVerbose("Getting Vault (folder) Audit Trail settings.");

                    const int VAULT_BEGIN_ID = 1;
                    const int VAULT_END_ID = 8;

                    for (int id = VAULT_BEGIN_ID; id <= VAULT_END_ID; id++)
                    {
                        // The first argument is the record type for this category: 1 here, then 2,
                        // 3, 6, 7 and 8 in the blocks that follow.
                        int isEnabled = aaApi_GetAuditLoggingSetting(1, id);

                        string sSettingName = String.Empty;

                        switch (id)
                        {
                            case 1:
                                sSettingName = "Create";
                                break;
                            case 2:
                                sSettingName = "Modify";
                                break;
                            case 3:
                                sSettingName = "Workflow Change";
                                break;
                            case 4:
                                sSettingName = "Delete";
                                break;
                            case 5:
                                sSettingName = "State Change";
                                break;
                            case 6:
                                sSettingName = "Access Control Assigned";
                                break;
                            case 7:
                                sSettingName = "Access Control Modified";
                                break;
                            case 8:
                                sSettingName = "Access Control Removed";
                                break;
                        }

                        // The prefix is added after the switch, so an id with no case would
                        // produce the bare key "Vault_"; every id in the loop range has a case.
                        sSettingName = "Vault_" + sSettingName;

                        // Any return value other than 1 counts as disabled.
                        bool bIsEnabled = (isEnabled == 1) ? true : false;
                        slAutiTrailSettings.Add(sSettingName,bIsEnabled);
                       

                    } // end for each id
                } // end if (string.IsNullOrEmpty(AuditTrailType))

                // Record type 2 spans ids 1000 to 1033, 34 settings in all, and id 1000 is
                // labelled Unknown Action.
                if ((string.IsNullOrEmpty(AuditTrailType)) || (bDocumentOnly))
                {
                    WriteVerbose("Getting Document Audit Trail settings.");

                    const int DOCUMENT_BEGIN_ID = 1000;
                    const int DOCUMENT_END_ID = 1033;

                    for (int id = DOCUMENT_BEGIN_ID; id <= DOCUMENT_END_ID; id++)
                    {
                        

                        // Each id is a separate native call; with no type given, the cmdlet makes
                        // 8 + 34 + 3 + 3 + 4 + 4 = 56 calls in total.
                        int isEnabled = aaApi_GetAuditLoggingSetting(2, id);

                        string sSettingName = String.Empty;

                        switch (id)
                        {
                            case 1000:
                                sSettingName = "Unknown Action";
                                break;
                            case 1001:
                                sSettingName = "Create";
                                break;
                            case 1002:
                                sSettingName = "Modify";
                                break;
                            case 1003:
                                sSettingName = "Attribute Create/Modify";
                                break;
                            case 1004:
                                sSettingName = "File Add";
                                break;
                            case 1005:
                                sSettingName = "File Remove";
                                break;
                            case 1006:
                                sSettingName = "File Replace";
                                break;
                            case 1007:
                                sSettingName = "Check In";
                                break;
                            case 1008:
                                sSettingName = "View";
                                break;
                            case 1009:
                                sSettingName = "Check Out";
                                break;
                            case 1010:
                                sSettingName = "Copy Out";
                                break;
                            case 1011:
                                sSettingName = "Give Out";
                                break;
                            case 1012:
                                sSettingName = "State Change";
                                break;
                            case 1013:
                                sSettingName = "Final Status Set";
                                break;
                            case 1014:
                                sSettingName = "Final Status Removed";
                                break;
                            case 1015:
                                sSettingName = "Version Change";
                                break;
                            case 1016:
                                sSettingName = "Move";
                                break;
                            case 1017:
                                sSettingName = "Copy";
                                break;
                            case 1018:
                                sSettingName = "Permission Change";
                                break;
                            case 1019:
                                sSettingName = "Markup";
                                break;
                            case 1020:
                                sSettingName = "Delete";
                                break;
                            case 1021:
                                sSettingName = "Export";
                                break;
                            case 1022:
                                sSettingName = "Free";
                                break;
                            case 1023:
                                sSettingName = "Extract";
                                break;
                            case 1024:
                                sSettingName = "Distribute";
                                break;
                            case 1025:
                                sSettingName = "Send to Mail Recipient";
                                break;
                            case 1026:
                                sSettingName = "Comment";
                                break;
                            case 1027:
                                sSettingName = "Import";
                                break;
                            case 1028:
                                sSettingName = "Access Control Assigned";
                                break;
                            case 1029:
                                sSettingName = "Access Control Modified";
                                break;
                            case 1030:
                                sSettingName = "Access Control Removed";
                                break;
                            case 1031:
                                sSettingName = "Revit Worksharing Mode";
                                break;
                            case 1032:
                                sSettingName = "Pack";
                                break;
                            case 1033:
                                sSettingName = "Unpack";
                                break;
                        }

                        // The Document_ prefix keeps entries such as Document_Delete distinct from
                        // Vault_Delete in the shared list.
                        sSettingName = "Document_" + sSettingName;

                        bool bIsEnabled = (isEnabled == 1) ? true : false;
                        slAutiTrailSettings.Add(sSettingName, bIsEnabled);

                    } // end for each id

                } // end if (string.IsNullOrEmpty(AuditTrailType))

                // Record type 3, ids 2001 to 2003: document set create and membership changes.
                if ((string.IsNullOrEmpty(AuditTrailType)) || (bSetOnly))
                {
                    WriteVerbose("Getting Doc Set Audit Trail settings.");
                    const int SET_BEGIN_ID = 2001;
                    const int SET_END_ID = 2003;

                    for (int id = SET_BEGIN_ID; id <= SET_END_ID; id++)
                    {
                        int isEnabled = aaApi_GetAuditLoggingSetting(3, id);

                        string sSettingName = String.Empty;

                        switch (id)
                        {
                            case 2001:
                                sSettingName = "Create";
                                break;
                            case 2002:
                                sSettingName = "Add Member";
                                break;
                            case 2003:
                                sSettingName = "Remove Member";
                                break;
                        }

                        sSettingName = "Set_" + sSettingName;

                        bool bIsEnabled = (isEnabled == 1) ? true : false;
                        slAutiTrailSettings.Add(sSettingName, bIsEnabled);

                    } // end for each id
                } // end if (string.IsNullOrEmpty(AuditTrailType))

                // The user category is queried with record type 6, not 4; the records cmdlet maps
                // "user" to the same number.
                if ((string.IsNullOrEmpty(AuditTrailType)) || (bUserOnly))
                {
                    WriteVerbose("Getting User Audit Trail settings.");
                    const int USER_BEGIN_ID = 3001;
                    const int USER_END_ID = 3003;

                    for (int id = USER_BEGIN_ID; id <= USER_END_ID; id++)
                    {

                        // Ids 3001 to 3003 cover login, logout and create.
                        int isEnabled = aaApi_GetAuditLoggingSetting(6, id);

                        string sSettingName = String.Empty;

                        switch (id)
                        {
                            case 3001:
                                sSettingName = "Login";
                                break;
                            case 3002:
                                sSettingName = "Logout";
                                break;
                            case 3003:
                                sSettingName = "Create";
                                break;
                        }

                        sSettingName = "User_" + sSettingName;

                        bool bIsEnabled = (isEnabled == 1) ? true : false;
                        slAutiTrailSettings.Add(sSettingName, bIsEnabled);
                    } // end for each id

                } // end if()

                // Group settings use record type 7 and ids 4001 to 4004.
                if ((string.IsNullOrEmpty(AuditTrailType)) || (bGroupOnly))
                {
                    WriteVerbose("Getting Group Audit Trail settings.");
                    const int GROUP_BEGIN_ID = 4001;
                    const int GROUP_END_ID = 4004;

                    for (int id = GROUP_BEGIN_ID; id <= GROUP_END_ID; id++)
                    {

                        int isEnabled = aaApi_GetAuditLoggingSetting(7, id);

                        string sSettingName = String.Empty;

                        switch (id)
                        {
                            case 4001:
                                sSettingName = "Create";
                                break;
                            case 4002:
                                sSettingName = "Modify";
                                break;
                            case 4003:
                                sSettingName = "Add Member";
                                break;
                            case 4004:
                                sSettingName = "Remove Member";
                                break;
                        }

                        sSettingName = "Group_" + sSettingName;

                        bool bIsEnabled = (isEnabled == 1) ? true : false;
                        slAutiTrailSettings.Add(sSettingName, bIsEnabled);
                    } // end for each id

                } // end if()

                // User list settings use record type 8 and ids 5001 to 5004, the last range
                // checked.
                if ((string.IsNullOrEmpty(AuditTrailType)) || (bUserListOnly))
                {
                    WriteVerbose("Getting UserList Audit Trail settings.");
                    const int USERLIST_BEGIN_ID = 5001;
                    const int USERLIST_END_ID = 5004;

                    for (int id = USERLIST_BEGIN_ID; id <= USERLIST_END_ID; id++)
                    {

                        int isEnabled = aaApi_GetAuditLoggingSetting(8, id);

                        string sSettingName = String.Empty;

                        switch (id)
                        {
                            case 5001:
                                sSettingName = "Create";
                                break;
                            case 5002:
                                sSettingName = "Modify";
                                break;
                            case 5003:
                                sSettingName = "Add Member";
                                break;
                            case 5004:
                                sSettingName = "Remove Member";
                                break;
                        }

                        sSettingName = "UserList_" + sSettingName;

                        bool bIsEnabled = (isEnabled == 1) ? true : false;
                        slAutiTrailSettings.Add(sSettingName, bIsEnabled);
                    } // end for each id

                } // end if()



            } // end try
            catch (Exception ex)
            {
                // The exception detail is logged in full, including the stack trace from
                // ex.ToString().
                BPSUtilities.WriteLog("ERROR: Failed to get the audit trail settings.");
                BPSUtilities.WriteLog("--Detail: {0}", ex.ToString());

                // The finally block still runs after this, so a failure writes false and then the
                // partly filled settings list, in that order.
                WriteObject(false);
            } // end catch
            finally
            {
                
                // Runs on the normal path, on the early return for an invalid type and after a
                // caught exception.
                WriteObject(slAutiTrailSettings);
            }


            return;

        } // end protected

    } // end public class GetPWAuditTrailSettings 




    /// <summary>
    /// Registers Get-PWAuditTrailRecords; each matching audit row becomes one AuditTrailInfo on the
    /// pipeline.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "PWAuditTrailRecords")]
    public class GetPWAuditTrailRecords : Cmdlet
    {
        /// <summary>
        /// The positions follow the same record type names as the settings cmdlet, and they are
        /// turned into the numbers 1, 2, 3, 6, 7 and 8 below.
        /// </summary>
        [Parameter(Position = 0, HelpMessage = "Specifies the AuditTrail Type to get records for. Valid entries: project, document, set, user, group, userlist.", Mandatory = false)]
        [ValidateSet("project", "document", "set", "user", "group", "userlist")]
        public string AuditTrailType { get; set; }

        /// <summary>
        /// When a value is given, it takes precedence over AuditTrailType as the filter, and
        /// asterisks in it act as wildcards.
        /// </summary>
        [Parameter(Position = 0, HelpMessage = "Specifies the AuditTrail Type value to get records for. Valid entries: project path and name, document name, user name, group name, userlist.", Mandatory = false)]
        public string AuditTrailTypeValue { get; set; }



        /// <summary>
        /// Runs one SQL query per call, so the whole matching audit history is loaded into memory
        /// before anything is written.
        /// </summary>
        protected override void ProcessRecord()
        {
            // The array starts empty and is resized once to the buffer's row count, so a query
            // with no rows produces no output objects.
            AuditTrailInfo[] arrayAuditTrailInfo = new AuditTrailInfo[0];

            // A value selects o_itemname, a record type o_objtype (as in the settings: project 1 ...
            // userlist 8); with neither, every row matches.
            string sWhereField = AuditTrailTypeValue != null ? "o_itemname" : AuditTrailType != null ? "o_objtype" : "1";
            // A value is quoted for SQL by doubling its single quotes and turning * into the LIKE
            // wildcard %, so A'B* becomes 'A''B%'. A type is looked up in an array whose empty
            // slots stand for the unused record types 4 and 5; "user" sits at index 5 and so gives
            // 6. With neither parameter the clause becomes 1 LIKE 1.
            string sWhereValue = AuditTrailTypeValue != null ? "'" + AuditTrailTypeValue.Replace("'", "''").Replace('*', '%') + "'" : AuditTrailType != null ? (Array.IndexOf(new[] { "project", "document", "set", "", "", "user", "group", "userlist" }, AuditTrailType.ToLower()) + 1).ToString() : "1";

            // Counts the rows found so far; it is used only to size the result array.
            int rowCount = 0;
            // Every column value below is written to this index, which moves on with each row.
            int realCount = 0;

            // The 17 columns are selected in a fixed order, and the column switch below depends on
            // it: index 0 is o_audtno and index 16 is o_parentguid.
            string sql = string.Format(" SELECT " +
                                        "o_audtno, " +
                                        "o_objtype, " +
                                        "o_objguid, " +
                                        "o_objno, " +
                                        "o_action, " +
                                        "o_userno, " +
                                        "o_acttime, " +
                                        "o_comments, " +
                                        "o_numparam1, " +
                                        " o_numparam2, " +
                                        "o_textparam, " +
                                        "o_guidparam, " +
                                        "o_username, " +
                                        "o_userdesc, " +
                                        "o_itemname, " +
                                        "o_itemdesc, " +
                                        "o_parentguid " +
                                        " FROM dms_audt WHERE {0} LIKE {1}", sWhereField, sWhereValue);
            DataTable dtUsers = PWWrapper.CreateDataTableFromSQLSelect(sql, "AuditTrail");

            // A null second argument asks for a plain select. The buffer returned here must be
            // released with aaApi_DmsDataBufferFree once every value has been read.
            IntPtr buffhandle = PWWrapper.aaApi_SqlSelectDataBuffer(sql, IntPtr.Zero);

            // A zero handle means the query failed; the cmdlet logs the SQL and the error text,
            // then writes nothing and frees nothing.
            if (buffhandle == IntPtr.Zero)
            {
                string strMessage = String.Empty;
              
                // The error text is looked up from the last error id that the datasource client
                // recorded.
                strMessage = String.Format("{0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                BPSUtilities.WriteLog("ERROR: SQL Statement failed: {0}", sql);
                BPSUtilities.WriteLog("--Detail: {0}", strMessage);
            }
            else
            {
                // get the column count                
                int iColumnCount = PWWrapper.aaApi_SqlSelectDataBufGetColumnCount(buffhandle);
                // The row count is taken from the buffer itself, and the column count should match
                // the 17 columns selected.
                int iRowCount = PWWrapper.aaApi_DmsDataBufferGetCount(buffhandle);
                // update our constant
                rowCount += iRowCount;

                // if anything found, fill the array.
                if (iRowCount > 0)
                {
                    // increase our global array size to accomodate all records returned.
                    Array.Resize(ref arrayAuditTrailInfo, rowCount);

                    // loop through each row we have returned
                    int iRowNumber = 0;
                    // Declared outside the loops because both loops reuse it; it is reset at the
                    // start of each row.
                    int iColumnNumber = 0;
                    // realCount advances together with the row index, so each buffer row fills the
                    // array slot with the same number.
                    for (iRowNumber = 0; iRowNumber < iRowCount; iRowNumber++, realCount++)
                    {
                        // The object must be created before the column loop, because every case
                        // below assigns to a field of it.
                        arrayAuditTrailInfo[realCount] = new AuditTrailInfo();

                        // loop through the columns
                        for (iColumnNumber = 0; iColumnNumber < iColumnCount; iColumnNumber++)
                        {
                            // get the value
                            string strTempValue = PWWrapper.aaApi_SqlSelectDataBufGetValue(buffhandle, iRowNumber, iColumnNumber);

                            
                            // An empty cell is skipped, so that field keeps its default value, for
                            // example Guid.Empty or 0.
                            if (strTempValue == string.Empty) continue;

                            // The case numbers must match the column order in the SELECT; moving a
                            // column there without changing these cases would put values into the
                            // wrong fields.
                            switch (iColumnNumber)
                            {
                                case 0:
                                    // Convert.ToInt32 throws on text that is not a whole number,
                                    // and nothing in this method catches it.
                                    arrayAuditTrailInfo[realCount].iAudtNo = Convert.ToInt32(strTempValue);
                                    break;

                                case 1:
                                    arrayAuditTrailInfo[realCount].iObjType = Convert.ToInt32(strTempValue);
                                    break;

                                case 2:
                                    // The Guid constructor accepts the usual hyphenated and braced
                                    // formats and throws on any other text.
                                    arrayAuditTrailInfo[realCount].gObjGuid = new Guid(strTempValue);
                                    break;

                                case 3:
                                    arrayAuditTrailInfo[realCount].iObjNo = Convert.ToInt32(strTempValue);
                                    break;

                                case 4:
                                    arrayAuditTrailInfo[realCount].iAction = Convert.ToInt32(strTempValue);
                                    break;

                                case 5:
                                    arrayAuditTrailInfo[realCount].iUserNo = Convert.ToInt32(strTempValue);
                                    break;

                                case 6:
                                    // Convert.ToDateTime parses using the current culture, so the
                                    // time text has to be in a form that culture understands.
                                    arrayAuditTrailInfo[realCount].dtActTime = Convert.ToDateTime(strTempValue);
                                    break;

                                case 7:
                                    arrayAuditTrailInfo[realCount].sComments = strTempValue;
                                    break;

                                case 8:
                                    // The numeric parameters mean different things depending on
                                    // the action; they are stored as raw integers.
                                    arrayAuditTrailInfo[realCount].iNumParam1 = Convert.ToInt32(strTempValue);
                                    break;

                                case 9:
                                    arrayAuditTrailInfo[realCount].iNumParam2 = Convert.ToInt32(strTempValue);
                                    break;

                                case 10:
                                    arrayAuditTrailInfo[realCount].sTextParam = strTempValue;
                                    break;

                                case 11:
                                    // As with the object GUID, a non-empty value here has to parse
                                    // as a Guid.
                                    arrayAuditTrailInfo[realCount].gGuidParam = new Guid(strTempValue);
                                    break;

                                case 12:
                                    arrayAuditTrailInfo[realCount].sUserName = strTempValue;
                                    break;

                                case 13:
                                    arrayAuditTrailInfo[realCount].sUserDesc = strTempValue;
                                    break;

                                case 14:
                                    arrayAuditTrailInfo[realCount].sItemName = strTempValue;
                                    break;

                                case 15:
                                    arrayAuditTrailInfo[realCount].sItemDesc = strTempValue;
                                    break;

                                // o_parentguid is read from the buffer but not stored anywhere.
                                case 16:
                                    // do nothing
                                    break;


                            } // end switch
                            
                        } // end for iColumnNumber = 0

                    } // end for iRowNumber = 0

                } // end if

                // The buffer is freed only after all rows have been copied out, since the values
                // are read from it while the loops run.
                PWWrapper.aaApi_DmsDataBufferFree(buffhandle);
                // Passing true enumerates the array, so each AuditTrailInfo reaches the pipeline
                // as a separate object.
                WriteObject(arrayAuditTrailInfo, true);

            }
        }



}
}
