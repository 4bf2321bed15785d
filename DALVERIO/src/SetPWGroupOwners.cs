/*
 * Adds a user, group or user list as an owner of a named group. Names are resolved through sorted
 * lists that PopulateMemberTypeSortedLists fills in shared fields of CommonAccessControlMethods.
 * The finally block clears those lists, so each record fills them again. The group ID, owner type
 * code and owner ID are checked in that order, and each failed check writes an error and stops. An
 * owner entry is assigned only when aaApi_SelectGroup returns 1 and the access item search returns
 * 0.
 */
using System;
using System.Management.Automation;
using System.Text;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Set, "PWGroupOwners")]
    public class SetPWGroupOwners : PSCmdlet
    {

        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public string GroupName { get; set; }

        /// <summary>
        /// Accepts u, g or ul in any letter case. getMemberTypeID turns the value into the numeric
        /// type code used for both the owner lookup and the access calls.
        /// </summary>
        [ValidateSet("u", "g", "ul", IgnoreCase = true)]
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
            // The lists are filled before the try, but every return or exception inside the try
            // still passes through the finally that clears them.
            try
            {
                int iGroupID = -1;
                // Type code 2 looks the name up among groups, the same code
                // GetPWAccessControlItems uses for groups. -1 means the name was not found.
                iGroupID = CommonAccessControlMethods.getMemberID(GroupName, 2);
                if (iGroupID == -1)
                {
                    string msg = "The specified group name is invalid.";
                    Exception ex = new Exception(msg);
                    WriteError(new ErrorRecord(ex, msg, ErrorCategory.NotSpecified, (Object)GroupName));
                    return;
                }
                int iOwnerType = -1;
                iOwnerType = CommonAccessControlMethods.getMemberTypeID(OwnerType);
                if (iOwnerType == -1)
                {
                    string msg = "The specified owner type is invalid.";
                    Exception ex = new Exception(msg);
                    WriteError(new ErrorRecord(ex, msg, ErrorCategory.NotSpecified, (Object)OwnerType));
                    return;
                }
                int iOwnerID = -1;
                iOwnerID = CommonAccessControlMethods.getMemberID(Owner, iOwnerType);
                if (iOwnerID == -1)
                {
                    string msg = "The specified owner is not a valid user/group/user list.";
                    Exception ex = new Exception(msg);
                    WriteError(new ErrorRecord(ex, msg, ErrorCategory.NotSpecified, (Object)Owner));
                    return;
                }
                int returnValue = PWWrapper.aaApi_SelectGroup(iGroupID);
                // If the select does not return 1, or the search below does not return 0, the
                // cmdlet ends without writing an object or an error.
                if (returnValue == 1)
                {
                    int searchReturn = -1;
                    // Takes the same object type 7, group ID, zero IDs and owner pair that the
                    // assignment below uses; the assignment adds only the mask 512u.
                    searchReturn = PWWrapper.aaApi_SelectAccessControlItems(7, iGroupID, 0,
                        0, 0, iOwnerType, iOwnerID);
                    if (searchReturn == 0)
                    {
                        bool bResult = PWWrapper.aaApi_AssignAccessList(7, iGroupID, 0, 0, 0, iOwnerType, iOwnerID, 512u);
                        if (!bResult)
                        {
                            string msg = string.Format("ERROR: Failed to add owner to group owners. --Detail: {0}", 
                                PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                            Exception ex = new Exception(msg);
                            WriteError(new ErrorRecord(ex, msg, ErrorCategory.NotSpecified, (Object)"Setting group owner."));
                            return;
                        }
                        else
                        {
                            WriteVerbose(string.Format("Successfully added '{0}' to Group '{1}' Owners.", Owner, GroupName));
                            WriteObject(true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // e.ToString() includes the exception type and stack trace, so the error message
                // carries the full detail.
                string msg = e.ToString();
                WriteError(new ErrorRecord(e, msg, ErrorCategory.NotSpecified, (Object)"Error encountered attempting to add to group owners."));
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
