/*
 * Maps user, group and user list names to numeric ids by selecting all records of that kind and
 * scanning them by index. Each method compares names case-insensitively through ToLower, returns
 * the id of the first match, and returns -1 when nothing matches.
 */
using System;

namespace DALVERIO
{
    public class CommonUserMethods
    {
        /// <summary>
        /// sUserName must not be null, since ToLower is called on it. A select count of 0 or less
        /// skips the loop and yields -1.
        /// </summary>
        public static int GetUserID(string sUserName)
        {
            int iUserCount = PWWrapper.aaApi_SelectAllUsers();

            int iUserID = 0;
            string sTempUserName = string.Empty;

            // Find the user by the Name provided int the function call.
            for (int i = 0; i < iUserCount; i++)
            {
                // The id is read on every row, but only the matching row's id is returned.
                iUserID = PWWrapper.aaApi_GetUserId(i);
                sTempUserName = PWWrapper.aaApi_GetUserStringProperty(
                    PWWrapper.UserProperty.Name, i);

                if (sUserName.ToLower().Equals(sTempUserName.ToLower()))
                {
                    return iUserID;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same scan over groups; iUserID here holds group ids.
        /// </summary>
        public static int GetGroupID(string sGroupName)
        {
            int iUserCount = PWWrapper.aaApi_SelectAllGroups();

            int iUserID = 0;
            string sTempGroupName = string.Empty;

            // Find the user group by the Name provided int the function call.
            for (int i = 0; i < iUserCount; i++)
            {
                iUserID = PWWrapper.aaApi_GetGroupId(i);
                sTempGroupName = PWWrapper.aaApi_GetGroupStringProperty(
                    PWWrapper.GroupProperty.Name, i);

                if (sGroupName.ToLower().Equals(sTempGroupName.ToLower()))
                {
                    return iUserID;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same scan over user lists. It returns -1 when the name is absent or the select yields no
        /// rows.
        /// </summary>
        public static int GetUserListID(string sUserListName)
        {
            int iUserListCount = PWWrapper.aaApi_SelectAllUserLists();

            int iUserListID = 0;
            string sTempUserListName = string.Empty;

            // Find the user list by the Name provided int the function call.
            for (int i = 0; i < iUserListCount; i++)
            {
                iUserListID = PWWrapper.aaApi_GetUserListId(i);
                sTempUserListName = PWWrapper.aaApi_GetUserListStringProperty(
                    PWWrapper.UserListProperty.Name, i);

                if (sUserListName.ToLower().Equals(sTempUserListName.ToLower()))
                {
                    return iUserListID;
                }
            }
            return -1;
        }
    }
}
