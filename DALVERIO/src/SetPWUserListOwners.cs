/*
 * Adds a user or user list as an owner of a named user list. Like the group-owner cmdlet, it fills
 * the shared member lists, then resolves the list, the owner type and the owner. It then selects
 * the user list, searches for a matching access item and assigns one only when the search returns
 * 0. Group owners are refused by rejecting type code 2. The shared lists are cleared in the
 * finally block, whichever path the try takes.
 */
using System;
using System.Management.Automation;
using System.Text;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Set, "PWUserListOwners")]
    public class SetPWUserListOwners : PSCmdlet
    {

        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public string UserListName { get; set; }

        /// <summary>
        /// Only user and user-list spellings are accepted, in short or long form and any letter
        /// case. The check on code 2 below also refuses the group code if it ever comes back.
        /// </summary>
        [ValidateSet("u", "ul", "user", "userlist", IgnoreCase = true)]
        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = false)]
        public string OwnerType { get; set; }

        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = false)]
        public string Owner { get; set; }

        protected override void ProcessRecord()
        {
            StringBuilder diskPath = new StringBuilder(128);
            if (!PWWrapper.aaApi_GetActiveDatasourceName(diskPath, 128))
            {
                Exception ex = new Exception("Not currently logged into a ProjectWise datasource.");
                WriteError(new ErrorRecord(ex, "Not currently logged into a ProjectWise datasource.", ErrorCategory.NotSpecified, "ProjectWise Login"));
                return;
            }
            //Populate sorted lists for user/group/userlist members.
            CommonAccessControlMethods.PopulateMemberTypeSortedLists();
            // Every return and exception inside this block passes through the finally block, so
            // the shared lists never outlive the record.
            try
            {
                int iUserListID = -1;
                // Type code 3 looks the name up among user lists; -1 means the name was not found.
                iUserListID = CommonAccessControlMethods.getMemberID(UserListName, 3);
                if (iUserListID == -1)
                {
                    string msg = "The specified user list name is invalid.";
                    Exception ex = new Exception(msg);
                    WriteError(new ErrorRecord(ex, msg, ErrorCategory.NotSpecified, (Object)UserListName));
                    return;
                }
                int iOwnerType = -1;
                iOwnerType = CommonAccessControlMethods.getMemberTypeID(OwnerType);
                // Accepts only a resolved, non-group type code. Any other result ends the record
                // with an error before the owner lookup.
                if (iOwnerType == -1 || iOwnerType == 2)
                {
                    string msg = "The specified owner type is invalid. Please enter u or ul or user or userlist";
                    Exception ex = new Exception(msg);
                    WriteError(new ErrorRecord(ex, msg, ErrorCategory.NotSpecified, (Object)OwnerType));
                    return;
                }
                int iOwnerID = -1;
                // The owner is looked up in the list that matches the resolved type code, so a
                // user name given with type ul is not found and yields -1.
                iOwnerID = CommonAccessControlMethods.getMemberID(Owner, iOwnerType);
                if (iOwnerID == -1)
                {
                    string msg = "The specified owner is not a valid user/user list.";
                    Exception ex = new Exception(msg);
                    WriteError(new ErrorRecord(ex, msg, ErrorCategory.NotSpecified, (Object)Owner));
                    return;
                }
                int returnValue = PWWrapper.aaApi_SelectUserList(iUserListID);
                // If the select does not return 1, or the search does not return 0, nothing is
                // assigned and no object or error is written.
                if (returnValue == 1)
                {
                    int searchReturn = -1;
                    // Uses object type 8 where the group cmdlet uses 7. The search and the
                    // assignment share this type, the list ID and the owner pair; the assignment
                    // adds mask 512u.
                    searchReturn = PWWrapper.aaApi_SelectAccessControlItems(8, iUserListID, 0,
                        0, 0, iOwnerType, iOwnerID);
                    if (searchReturn == 0)
                    {
                        bool bResult = PWWrapper.aaApi_AssignAccessList(8, iUserListID, 0,
                            0, 0, iOwnerType, iOwnerID, 512u);
                        if (!bResult)
                        {
                            // Unlike the group cmdlet, the message here is the platform's error
                            // text alone, with no prefix.
                            string msg = PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId());
                            Exception ex = new Exception(msg);
                            WriteError(new ErrorRecord(ex, msg, ErrorCategory.NotSpecified, (Object)"Setting user list owner."));
                            return;
                        }
                        else
                        {
                            WriteVerbose(string.Format("Successfully added '{0}' to UserList '{1}' Owners.", Owner, UserListName));
                            WriteObject(true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The full exception text, including the stack trace, becomes the error message.
                string msg = e.ToString();
                WriteError(new ErrorRecord(e, msg, ErrorCategory.NotSpecified, (Object)"Error encountered attempting to set userlist owner."));
                return;
            }
            finally
            {
                //Clear member type sorted lists.
                CommonAccessControlMethods.slSourceGroups.Clear();
                CommonAccessControlMethods.slSourceUserLists.Clear();
                CommonAccessControlMethods.slSourceUsers.Clear();
            }
        }
    }
}
