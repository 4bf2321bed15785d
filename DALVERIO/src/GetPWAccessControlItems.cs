/*
 * Lists the access control entries held by one named user, group or user list. ProcessRecord
 * checks for an active datasource, then resolves the name to a numeric member ID by scanning every
 * member of the chosen kind. It runs one SQL select that joins dms_acl to dms_acce, filtered on
 * that member type and ID. Each returned row is copied into a five-column DataTable, with progress
 * reported per row. The native result buffer is freed before the table is written out.
 */
using System;
using System.Management.Automation;
using System.Data;
using System.Text;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Get, "PWAccessControlItems")]
    public class GetPWAccessControlItems : PSCmdlet
    {
        /// <summary>
        /// ValidateSet allows only User, Group or UserList, in any letter case, so the lower-cased
        /// switch below always hits one of its three cases and sets membertype to 1, 2 or 3.
        /// </summary>
        [ValidateSet("User", "Group", "UserList", IgnoreCase = true)]
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = false)]
        public string AccessControlItemType { get; set; }

        /// <summary>
        /// Name matching below is an exact but case-insensitive comparison of the whole name; a
        /// partial name matches nothing.
        /// </summary>
        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true)]
        public string AccessControlItemName { get; set; }

        protected override void ProcessRecord()
        {
            StringBuilder diskPath = new StringBuilder(128);
            if (!PWWrapper.aaApi_GetActiveDatasourceName(diskPath, 128))
            {
                Exception ex = new Exception("Not currently logged into a ProjectWise datasource.");
                WriteError(new ErrorRecord(ex, "Not currently logged into a ProjectWise datasource.", ErrorCategory.NotSpecified, "ProjectWise Login"));
                return;
            }
            // Stays -1 when no member of the chosen kind has the given name. No error is written
            // in that case; the query runs anyway and filters on member number -1.
            int memberid = -1;
            int membertype = -1;
            switch (AccessControlItemType.ToLower())
            {
                case "user":
                    {
                        membertype = 1;
                        //Get all of the users.
                        int iCount = PWWrapper.aaApi_SelectAllUsers();
                        // Linear scan over the selection made by aaApi_SelectAllUsers, comparing
                        // each UserDirName. The first match wins and its index i is used to read
                        // the ID, so a duplicate name later in the list is never reached.
                        for (int i = 0; i < iCount; i++)
                        {
                            string userName = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.UserDirName, i);
                            if (userName.ToLower().Equals(AccessControlItemName.ToLower()))
                            {
                                memberid = PWWrapper.aaApi_GetUserId(i);
                                break;
                            }
                        }
                    }
                    break;
                case "group":
                    {
                        membertype = 2;
                        //Get all of the groups.
                        int iCount = PWWrapper.aaApi_SelectAllGroups();
                        // Same first-match scan as for users, over the group selection, comparing
                        // GroupName.
                        for (int i = 0; i < iCount; i++)
                        {
                            string groupname = PWWrapper.aaApi_GetGroupStringProperty(PWWrapper.GroupProperty.GroupName, i);
                            if (groupname.ToLower().Equals(AccessControlItemName.ToLower()))
                            {
                                memberid = PWWrapper.aaApi_GetGroupId(i);
                                break;
                            }
                        }
                    }
                    break;
                case "userlist":
                    {
                        membertype = 3;
                        //Get all of the userlists.
                        int iCount = PWWrapper.aaApi_SelectAllUserLists();
                        // Same first-match scan over the user-list selection, comparing
                        // UserListName.
                        for (int i = 0; i < iCount; i++)
                        {
                            string userlistName = PWWrapper.aaApi_GetUserListStringProperty(PWWrapper.UserListProperty.UserListName, i);
                            if (userlistName.ToLower().Equals(AccessControlItemName.ToLower()))
                            {
                                memberid = PWWrapper.aaApi_GetUserListId(i);
                                break;
                            }
                        }
                    }
                    break;
            }
            //Select records from dms_acce
            string strQueryString = string.Format("SELECT A.o_aclno, A.o_objno, B.o_objtype, B.o_memtype, B.o_memberno, B.o_mask FROM dms_acl A, dms_acce B " +
                "WHERE A.o_aclno IN ( SELECT o_aclno FROM dms_acce WHERE o_memtype = {0} AND o_memberno = {1} ) AND A.o_aclno = B.o_aclno AND B.o_memtype = {0} AND B.o_memberno = {1} " +
                "ORDER BY A.o_objno, B.o_objtype, B.o_memtype, B.o_memberno", membertype, memberid);
            //The following code populates the datatable based on the population type.
            DataTable dtAccessControl = new DataTable();
            // Columns are added without a declared type, in the order the rows fill them by index
            // 0 to 4 below. The first column receives o_objno, the object number from the query.
            dtAccessControl.Columns.Add("dcProjectID");
            dtAccessControl.Columns.Add("dcType");
            dtAccessControl.Columns.Add("dcMemberType");
            dtAccessControl.Columns.Add("dcMemberID");
            dtAccessControl.Columns.Add("dcMaskValue");
            //The following code adds the data to the datatable/xml
            IntPtr dataBuffer = PWWrapper.aaApi_SqlSelectDataBuffer(strQueryString, IntPtr.Zero);
            if (dataBuffer != IntPtr.Zero)
            {
                int iCount = PWWrapper.aaApi_DmsDataBufferGetCount(dataBuffer);
                int iColumnCount = PWWrapper.aaApi_SqlSelectDataBufGetColumnCount(dataBuffer);
                // Rows arrive in the ORDER BY sequence: object number, object type, member type,
                // member number. Each value is fetched as a string by row i and column j.
                for (int i = 0; i < iCount; i++)
                {
                    DataRow drRow = dtAccessControl.NewRow();
                    int iProjectId = -1;
                    string sType = string.Empty;
                    int iMemberId = -1;
                    int iMask = -1;
                    for (int j = 0; j < iColumnCount; j++)
                    {
                        string sValue;
                        sValue = PWWrapper.aaApi_SqlSelectDataBufGetValue(dataBuffer, i, j);
                        // The index j follows the SELECT list: 0 is o_aclno and is ignored, 1
                        // o_objno, 2 o_objtype, 3 o_memtype, 4 o_memberno, 5 o_mask.
                        // Convert.ToInt32 throws on text that is not a whole number.
                        switch (j)
                        {
                            case 0:
                                break;
                            case 1://Project ID
                                {
                                    iProjectId = Convert.ToInt32(sValue);
                                }
                                break;
                            case 2:
                                {
                                    // The ternary gives "Document" for every code except "2", and
                                    // the switch then sets codes 2, 4 and 5 explicitly. Any other
                                    // code, such as "3", therefore stays "Document".
                                    sType = sValue == "2" ? "Project" : "Document";
                                    switch (sValue)
                                    {
                                        case "2":
                                            {
                                                sType = "Project";
                                            }
                                            break;
                                        case "4":
                                            {
                                                sType = "Document";
                                            }
                                            break;
                                        case "5":
                                            {
                                                sType = "Component";
                                            }
                                            break;
                                    }
                                }
                                break;
                            case 3:
                                {
                                    // Reuses the outer membertype variable for each row's value.
                                    // The WHERE clause restricts o_memtype to the value already
                                    // held, so each row writes that same value back.
                                    membertype = Convert.ToInt32(sValue);
                                }
                                break;
                            case 4:
                                {
                                    iMemberId = Convert.ToInt32(sValue);
                                }
                                break;
                            case 5:
                                {
                                    iMask = Convert.ToInt32(sValue);
                                }
                                break;
                        }
                    }
                    // A value whose column is absent from the buffer keeps its initial -1 or empty
                    // string in the row.
                    drRow[0] = iProjectId;
                    drRow[1] = sType;
                    drRow[2] = membertype;
                    drRow[3] = iMemberId;
                    drRow[4] = iMask;
                    //Add the row to the datatable.
                    dtAccessControl.Rows.Add(drRow);
                    //Determine percentage.
                    double dblPercent = 100.0 / iCount * (i + 1);
                    // The percentage is 100.0 / iCount * (i + 1), truncated by the int cast; with
                    // 4 rows it reports 25, 50, 75, 100. This runs only inside the loop, so an
                    // iCount of zero never reaches the division.
                    ProgressRecord progress = new ProgressRecord(0, "Getting set members.", "TEST");
                    progress.CurrentOperation = "Getting members";
                    progress.PercentComplete = (int)dblPercent;
                    progress.StatusDescription = String.Format("% complete");
                    WriteProgress(progress);
                }
                // Freed only after every value has been copied out of it. This is not reached when
                // the select returned a zero buffer.
                PWWrapper.aaApi_DmsDataBufferFree(dataBuffer);
            }
            // The table is written once, after all rows are added, rather than row by row.
            WriteObject(dtAccessControl, true);
        }
    }
}
