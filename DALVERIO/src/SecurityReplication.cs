/*
 * Reads and rewrites user-list access control on ProjectWise projects through the PWWrapper
 * data-buffer API. One path exports and reapplies: GetUserListNodes appends a userlist XML element
 * for each user-list access entry of a project, and ApplyUserListSecurityNodes turns such an
 * element back into an access assignment on a given project. The other path renames:
 * ReplicateUserListSecurity walks the projects returned for a branch, copies each user list whose
 * name starts with a pattern into a list named after the project, assigns that copy with the same
 * access mask and removes the old entry. ReplicateUserListSecurityWithUserListNames swaps one
 * named list for another. Buffers taken from the aaApi_Select calls are released with
 * aaApi_DmsDataBufferFree after reading.
 */
using System;
using System.IO.Compression;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Collections;

namespace DALVERIO
{
    public class SecurityReplication
    {
        /// <summary>
        /// Only entries whose assignment-type property equals UserListAssignment have their id
        /// property treated as a user-list id. The other constants are property indexes passed to
        /// the aaApi_DmsDataBufferGet calls, plus the member type passed to aaApi_AddUserListMember
        /// for single users.
        /// </summary>
        private const int UserListAssignment = 3;
        private const int AccessPropAssignmentType = 6;
        private const int AccessPropUserOrUserListId = 7;
        private const int AccessPropAccessMask = 8;
        private const int UserListPropNumber = 1;
        private const int UserListPropName = 2;
        private const int UserListMemberPropMemberType = 2;
        private const int UserListMemberPropMemberId = 3;
        private const int UserListMemberTypeUser = 1;
        private const int ProjectPropId = 1;

        /// <summary>
        /// Method to determine if a project has access control entries.
        /// </summary>
        /// <param name="iProjectId">Project id</param>
        /// <returns>True if there are access control blocks</returns>
        public static bool ProjectHasAccessControlItems(int iProjectId)
        {
            // Checks project-level entries first and queries folder-level entries only when none
            // were found, so a hit on the project skips the second call. A null buffer counts as
            // no entries.
            bool bHasBlocks = false;
            IntPtr pAccessBlocks = PWWrapper.aaApi_SelectAccessControlDataBuffer(PWWrapper.AccessControlSelectionFlags.SFlagImmediateChildOnly, PWWrapper.AccessObjectType.Project, iProjectId, 0, 0, 0, 0);
            if (pAccessBlocks != IntPtr.Zero)
            {
                if (PWWrapper.aaApi_DmsDataBufferGetCount(pAccessBlocks) > 0)
                {
                    bHasBlocks = true;

                }
                PWWrapper.aaApi_DmsDataBufferFree(pAccessBlocks);
            }
            if (bHasBlocks == false)
            {

                //Check for folders
                pAccessBlocks = PWWrapper.aaApi_SelectAccessControlDataBuffer(PWWrapper.AccessControlSelectionFlags.SFlagImmediateChildOnly, PWWrapper.AccessObjectType.Folder, iProjectId, 0, 0, 0, 0);
                if (pAccessBlocks != IntPtr.Zero)
                {
                    if (PWWrapper.aaApi_DmsDataBufferGetCount(pAccessBlocks) > 0)
                    {
                        bHasBlocks = true;

                    }
                    PWWrapper.aaApi_DmsDataBufferFree(pAccessBlocks);
                }
            }
            return bHasBlocks;
        }

        /// <summary>
        /// Method to add security nodes for a specific access object type.
        /// </summary>
        /// <param name="iCurrProjId">Project id</param>
        /// <param name="iType">Access object type</param>
        /// <param name="projNode">XML node</param>
        /// <returns></returns>
        private static bool AddUserListSecurityNodes(int iCurrProjId, PWWrapper.AccessObjectType iType, ref XmlNode projNode)
        {
            // Only immediate-child entries of the given type are read. Entries whose assignment
            // type is not UserListAssignment are passed over.
            IntPtr pAccessBlocks = PWWrapper.aaApi_SelectAccessControlDataBuffer(PWWrapper.AccessControlSelectionFlags.SFlagImmediateChildOnly, iType, iCurrProjId, 0, 0, 0, 0);
            if (pAccessBlocks != IntPtr.Zero)
            {
                for (int i = 0; i < PWWrapper.aaApi_DmsDataBufferGetCount(pAccessBlocks); i++)
                {
                    if (UserListAssignment == PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pAccessBlocks, AccessPropAssignmentType, i))
                    {
                        int iUserList = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pAccessBlocks, AccessPropUserOrUserListId, i);
                        uint iAccessMask = (uint)PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pAccessBlocks, AccessPropAccessMask, i);

                        // The list is selected by its id only to read its name. The XML keeps the
                        // name rather than the number, so ApplyUserListSecurityNodes can resolve
                        // it back to an id through GetUserListIdFromName.
                        IntPtr pUserList = PWWrapper.aaApi_SelectUserListDataBufferByProp(iUserList, -1, -1);
                        if (pUserList != IntPtr.Zero)
                        {
                            //Convert user list number to user list name....
                            string sUserListName = PWWrapper.aaApi_DmsDataBufferGetStringProperty(pUserList, UserListPropName, 0);

                            // Elements are created through projNode.OwnerDocument, so projNode
                            // must belong to an XmlDocument. An XmlDocument passed itself has a
                            // null OwnerDocument.
                            XmlNode thisNode = projNode.OwnerDocument.CreateElement("userlist");
                            thisNode.InnerText = sUserListName;

                            thisNode.Attributes.Append(projNode.OwnerDocument.CreateAttribute("objecttype"));
                            thisNode.Attributes.Append(projNode.OwnerDocument.CreateAttribute("accessmask"));
                            thisNode.Attributes.Append(projNode.OwnerDocument.CreateAttribute("userlistname"));

                            thisNode.Attributes["userlistname"].Value = sUserListName;
                            // Folder is written as "Document", matching the reverse mapping in
                            // ApplyUserListSecurityNodes. Any other type would leave objecttype
                            // empty, and ApplyUserListSecurityNodes skips such a node.
                            switch (iType)
                            {
                                case PWWrapper.AccessObjectType.Folder: thisNode.Attributes["objecttype"].Value = "Document";
                                    break;
                                case PWWrapper.AccessObjectType.Project: thisNode.Attributes["objecttype"].Value = "Project";
                                    break;
                                case PWWrapper.AccessObjectType.ODSComponent: thisNode.Attributes["objecttype"].Value = "ODSComponent";
                                    break;
                            }

                            // The mask is stored as an unsigned decimal. For example, a raw
                            // property value of -1 becomes 4294967295 after the uint cast, and
                            // UInt32.TryParse reads that back unchanged.
                            thisNode.Attributes["accessmask"].Value = string.Format("{0}", iAccessMask);

                            projNode.AppendChild(thisNode);

                            PWWrapper.aaApi_DmsDataBufferFree(pUserList);
                        }
                    }
                }
                PWWrapper.aaApi_DmsDataBufferFree(pAccessBlocks);
            }
            // Returns true in every case, so callers cannot tell whether any node was added.
            return true;
        }

        /// <summary>
        /// Scans every user list and returns the number of the first one whose name equals
        /// sUserListName, ignoring case because both sides go through ToLower. Returns 0 when none
        /// matches or the buffer could not be selected, and callers treat 0 as not found.
        /// </summary>
        private static int GetUserListIdFromName(string sUserListName)
        {
            int iUserListId = 0;

            IntPtr pUserLists = PWWrapper.aaApi_SelectUserListDataBuffer();
            if (pUserLists != IntPtr.Zero)
            {
                for (int i = 0; i < PWWrapper.aaApi_DmsDataBufferGetCount(pUserLists); i++)
                {
                    String sTestCaseName =  PWWrapper.aaApi_DmsDataBufferGetStringProperty(pUserLists, UserListPropName, i);
                    if (sTestCaseName.ToLower() == sUserListName.ToLower())
                    {
                        iUserListId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pUserLists, UserListPropNumber, i);
                        break;
                    }
                }

                PWWrapper.aaApi_DmsDataBufferFree(pUserLists);
            }


            return iUserListId;

        }
        /// <summary>
        /// Method to apply user list security nodes to a project
        /// </summary>
        /// <param name="iCurrProjId">Project being processed</param>
        /// <param name="secNode">XML node</param>
        /// <param name="sProjectNumber">Project number</param>
        /// <param name="sUserListPattern">User list name pattern</param>
        /// <returns></returns>
        public static bool ApplyUserListSecurityNodes(int iCurrProjId, XmlNode secNode, string sProjectNumber, string sUserListPattern)
        {

            // Nodes that are not userlist elements, or that lack any of the three attributes, are
            // skipped with true, so a caller can pass every child of a project node.
            if(secNode.Name != "userlist")
                return true;

            if (secNode.Attributes["objecttype"] == null || secNode.Attributes["accessmask"] == null || secNode.Attributes["userlistname"] == null)
                return true;

            string sObjType = secNode.Attributes["objecttype"].Value;
            string sAccessMask = secNode.Attributes["accessmask"].Value;
            string sUserListNode = secNode.Attributes["userlistname"].Value;
            int iObjType = 0;

            // Unknown objecttype text leaves iObjType at 0, and an unparsable or zero mask leaves
            // iAccessMask at 0. Either one ends the method before any assignment.
            switch (sObjType)
            {
                case "Document":
                    iObjType = (int)PWWrapper.AccessObjectType.Folder;
                    break;

                case "Project":
                    iObjType = (int)PWWrapper.AccessObjectType.Project;
                    break;

                case "ODSComponent":
                    iObjType = (int)PWWrapper.AccessObjectType.ODSComponent;
                    break;
            }

            uint iAccessMask = 0;
            UInt32.TryParse(sAccessMask, out iAccessMask);

            if ((iObjType == 0) || (iAccessMask == 0))
                return true;

            int iUserListId = 0;

            // Lists whose names start with sUserListPattern, compared case-insensitively, are not
            // looked up and so get no assignment. With pattern "tmpl", the name "TMPL-Editors" is
            // skipped while "Editors" is resolved by name.
            if(!sUserListNode.ToLower().StartsWith(sUserListPattern.ToLower()))
            {
                iUserListId = GetUserListIdFromName(sUserListNode);
            }

            
            // An id of 0 means no list of that name was found, so nothing is assigned. An
            // assignment failure goes only to the debug output, and the method still returns true.
            if (iUserListId > 0)
            {
                //Assign security for this user list to the new user list
                if (!PWWrapper.aaApi_AssignAccessList((int)iObjType, iCurrProjId, 0, 0, 0, UserListAssignment, (int)iUserListId, iAccessMask))
                {
                    System.Diagnostics.Debug.WriteLine("Error assigning access to new user list");
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the id of a list named sNewUserListName, creating it only if
        /// GetUserListIdFromName finds none. An existing list is returned as it is, with no members
        /// copied into it. A new list gets every member of iSourceUserList, keeping each member's
        /// type, and then each user id in slUsers. Failures on single members are logged and do not
        /// stop the copy.
        /// </summary>
        private static int CopyUserList(int iSourceUserList, string sNewUserListName, SortedList<int, string> slUsers)
        {
            int iNewUserListId = GetUserListIdFromName(sNewUserListName);

            if (iNewUserListId == 0)
            {
                //Create the User list
                if (PWWrapper.aaApi_CreateUserList(ref iNewUserListId, 1, 0, sNewUserListName, sNewUserListName))
                {
                    if (iSourceUserList > 0)
                    {

                        // The member buffer is read by index and freed after the loop. The count
                        // is read again on each pass.
                        IntPtr p = PWWrapper.aaApi_SelectUserListMemberDataBufferByProp(iSourceUserList, -1, -1);
                        for (int i = 0; i < PWWrapper.aaApi_DmsDataBufferGetCount(p); i++)
                        {
                            int iMemberType = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(p, UserListMemberPropMemberType, i);
                            int iMemberId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(p, UserListMemberPropMemberId, i);

                            if (!PWWrapper.aaApi_AddUserListMember(iNewUserListId, iMemberType, iMemberId))
                            {
                                BPSUtilities.WriteLog(string.Format("Error adding member {0} to user list {1}", iMemberId, sNewUserListName));
                            }
                        }
                        PWWrapper.aaApi_DmsDataBufferFree(p);

                        if (slUsers != null)
                        {
                            foreach (int iUserId in slUsers.Keys)
                            {
                                if (!PWWrapper.aaApi_AddUserListMember(iNewUserListId, UserListMemberTypeUser, iUserId))
                                {
                                    BPSUtilities.WriteLog(string.Format("Error adding member {0} to user list {1}", slUsers[iUserId], sNewUserListName));
                                }
                        
                            }
                        }
                    }


                }
            }
            return iNewUserListId;
        }

        /// <summary>
        /// Replicates user list security for a given object type and project
        /// </summary>
        /// <param name="iCurrProjId"></param>
        /// <param name="iType"></param>
        /// <param name="sProjectName"></param>
        /// <param name="sUserListPattern"></param>
        /// <returns></returns>
        private static bool ReplicateUserListSecurityByAccessObjectType(int iCurrProjId, PWWrapper.AccessObjectType iType, string sProjectName, string sUserListPattern)
        {
            IntPtr pAccessBlocks = PWWrapper.aaApi_SelectAccessControlDataBuffer(PWWrapper.AccessControlSelectionFlags.SFlagImmediateChildOnly, iType, iCurrProjId, 0, 0, 0, 0);
            if (pAccessBlocks != IntPtr.Zero)
            {
                for (int i = 0; i < PWWrapper.aaApi_DmsDataBufferGetCount(pAccessBlocks); i++)
                {
                    if (UserListAssignment == PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pAccessBlocks, AccessPropAssignmentType, i))
                    {
                        int iUserList = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pAccessBlocks, AccessPropUserOrUserListId, i);
                        uint iAccessMask = (uint)PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pAccessBlocks, AccessPropAccessMask, i);

                        IntPtr pUserList = PWWrapper.aaApi_SelectUserListDataBufferByProp(iUserList, -1, -1);
                        if (pUserList != IntPtr.Zero)
                        {
                            //Convert user list number to user list name....
                            string sUserListName = PWWrapper.aaApi_DmsDataBufferGetStringProperty(pUserList, UserListPropName, 0);

                            // This prefix test is case-sensitive, unlike the one in
                            // ApplyUserListSecurityNodes.
                            if (sUserListName.StartsWith(sUserListPattern))
                            {
                                //Determine new user list name....
                                string sNewUserListName = sUserListName.Replace(sUserListPattern, sProjectName);
                                // Passing null for slUsers copies only the source list's members.
                                // If a list with the new name already exists, it is reused.
                                int iNewUserList = CopyUserList(iUserList, sNewUserListName, null);

                                // The old entry is removed only after the new list has been
                                // created and assigned, so a failure keeps the old entry.
                                if (iNewUserList > 0)
                                {
                                    if (!PWWrapper.aaApi_AssignAccessList((int)iType, iCurrProjId, 0, 0, 0, UserListAssignment, (int)iNewUserList, iAccessMask))
                                    {
                                        System.Diagnostics.Debug.WriteLine("Error assigning access to new user list");
                                    }
                                    else
                                    {
                                        PWWrapper.aaApi_RemoveAccessList((int)iType, iCurrProjId, 0, 0, 0, UserListAssignment, iUserList);
                                    }

                                }

                            }
                            // The user-list buffer is freed for every user-list entry, whether or
                            // not its name matched.
                            PWWrapper.aaApi_DmsDataBufferFree(pUserList);
                        }
                    }
                }
                PWWrapper.aaApi_DmsDataBufferFree(pAccessBlocks);
            }
            return true;
        }

        /// <summary>
        /// Follows the same steps as ReplicateUserListSecurityByAccessObjectType, but the select,
        /// assign and remove calls all pass iWorkflowId and iStateId. Only entries for that
        /// workflow and state pair are read and replaced.
        /// </summary>
        private static bool ReplicateUserListSecurityByWorkflowAndState(int iCurrProjId, PWWrapper.AccessObjectType iType, string sProjectName, string sUserListPattern, int iWorkflowId, int iStateId)
        {
            IntPtr pAccessBlocks = PWWrapper.aaApi_SelectAccessControlDataBuffer(PWWrapper.AccessControlSelectionFlags.SFlagImmediateChildOnly, iType, iCurrProjId, 0, iWorkflowId, iStateId, 0);
            if (pAccessBlocks != IntPtr.Zero)
            {
                for (int i = 0; i < PWWrapper.aaApi_DmsDataBufferGetCount(pAccessBlocks); i++)
                {
                    if (UserListAssignment == PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pAccessBlocks, AccessPropAssignmentType, i))
                    {
                        int iUserList = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pAccessBlocks, AccessPropUserOrUserListId, i);
                        uint iAccessMask = (uint)PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pAccessBlocks, AccessPropAccessMask, i);

                        IntPtr pUserList = PWWrapper.aaApi_SelectUserListDataBufferByProp(iUserList, -1, -1);
                        if (pUserList != IntPtr.Zero)
                        {
                            //Convert user list number to user list name....
                            string sUserListName = PWWrapper.aaApi_DmsDataBufferGetStringProperty(pUserList, UserListPropName, 0);

                            if (sUserListName.StartsWith(sUserListPattern))
                            {
                                //Determine new user list name....
                                string sNewUserListName = sUserListName.Replace(sUserListPattern, sProjectName);
                                int iNewUserList = CopyUserList(iUserList, sNewUserListName, null);

                                if (iNewUserList > 0)
                                {
                                    if (!PWWrapper.aaApi_AssignAccessList((int)iType, iCurrProjId, 0, iWorkflowId, iStateId, UserListAssignment, (int)iNewUserList, iAccessMask))
                                    {
                                        System.Diagnostics.Debug.WriteLine("Error assigning access to new user list");
                                    }
                                    else
                                    {
                                        PWWrapper.aaApi_RemoveAccessList((int)iType, iCurrProjId, 0, iWorkflowId, iStateId, UserListAssignment, iUserList);
                                    }

                                }

                            }
                            PWWrapper.aaApi_DmsDataBufferFree(pUserList);
                        }
                    }
                }
                PWWrapper.aaApi_DmsDataBufferFree(pAccessBlocks);
            }
            return true;
        }

        /// <summary>
        /// Replaces the access entry of list sOldName with one for sNewName on a project, keeping
        /// its access mask. Both names must be keys in the map from PWWrapper.GetUserListsByName.
        /// Otherwise the buffer is freed and false is returned before anything changes.
        /// </summary>
        private static bool ReplicateUserListSecurityByAccessObjectTypeAndUserListName(int iCurrProjId, PWWrapper.AccessObjectType iType, string sNewName, string sOldName)
        {
            IntPtr pAccessBlocks = PWWrapper.aaApi_SelectAccessControlDataBuffer(PWWrapper.AccessControlSelectionFlags.SFlagImmediateChildOnly, iType, iCurrProjId, 0, 0, 0, 0);

            SortedList<string, PWWrapper.ProjectWiseUserList> slUserLists = PWWrapper.GetUserListsByName();
            if (!slUserLists.ContainsKey(sNewName))
            {
                BPSUtilities.WriteLog("New user list '{0}' not found.", new object[] { sNewName });
                if (pAccessBlocks != IntPtr.Zero)
                    PWWrapper.aaApi_DmsDataBufferFree(pAccessBlocks);
                return false;
            }
            int iNewUserList = slUserLists[sNewName].ID;


            if (!slUserLists.ContainsKey(sOldName))
            {
                BPSUtilities.WriteLog("Old user list '{0}' not found.", new object[] { sOldName });
                if (pAccessBlocks != IntPtr.Zero)
                    PWWrapper.aaApi_DmsDataBufferFree(pAccessBlocks);
                return false;
            }

            int iOldUserList = slUserLists[sOldName].ID;

            if (pAccessBlocks != IntPtr.Zero)
            {
                for (int i = 0; i < PWWrapper.aaApi_DmsDataBufferGetCount(pAccessBlocks); i++)
                {
                    if (UserListAssignment == PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pAccessBlocks, AccessPropAssignmentType, i))
                    {
                        // Only the first entry for the old list is handled, because the loop
                        // breaks after it. The remove call follows the assign call.
                        if (iOldUserList == PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pAccessBlocks, AccessPropUserOrUserListId, i))
                        {
                            uint iAccessMask = (uint)PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pAccessBlocks, AccessPropAccessMask, i);


                            if (iNewUserList > 0)
                            {
                                if (!PWWrapper.aaApi_AssignAccessList((int)iType, iCurrProjId, 0, 0, 0, UserListAssignment, (int)iNewUserList, iAccessMask))
                                {
                                    System.Diagnostics.Debug.WriteLine("Error assigning access to new user list");
                                }

                            }

                            PWWrapper.aaApi_RemoveAccessList((int)iType, iCurrProjId, 0, 0, 0, UserListAssignment, iOldUserList);
                            break;
                        }
                    }
                }
                PWWrapper.aaApi_DmsDataBufferFree(pAccessBlocks);
            }
            return true;
        }

        /// <summary>
        /// Method to get node for adding security at project creation.
        /// </summary>
        /// <param name="iProjectId">Project id</param>
        /// <param name="projNode">Project node to append to, should be an existing document node</param>
        public static void GetUserListNodes(int iProjectId, ref XmlNode projNode)
        {
            // Appends Project, then Folder, then ODSComponent entries, so a project's elements
            // come out grouped by object type in that order.
            AddUserListSecurityNodes(iProjectId, PWWrapper.AccessObjectType.Project, ref projNode);
            AddUserListSecurityNodes(iProjectId, PWWrapper.AccessObjectType.Folder, ref projNode);
            AddUserListSecurityNodes(iProjectId, PWWrapper.AccessObjectType.ODSComponent, ref projNode);
        }

        /// <summary>
        /// For each project in the branch buffer, renames pattern-prefixed lists for three object
        /// types. It then repeats the renaming for Folder and Project entries under every workflow
        /// and each of its states. Returns false in every case.
        /// </summary>
        public static bool ReplicateUserListSecurity(int iProjectId, string sProjectName, string sUserListPattern)
        {
            //Enumerate subprojects
            IntPtr pProjects = PWWrapper.aaApi_SelectProjectDataBufferFromBranch(iProjectId, null, null, null, null);
            if (pProjects != IntPtr.Zero)
            {
                for (int i = 0; i < PWWrapper.aaApi_DmsDataBufferGetCount(pProjects); i++)
                {
                    int iCurrProjId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pProjects, ProjectPropId, i);

                    ReplicateUserListSecurityByAccessObjectType(iCurrProjId, PWWrapper.AccessObjectType.Project, sProjectName, sUserListPattern);
                    ReplicateUserListSecurityByAccessObjectType(iCurrProjId, PWWrapper.AccessObjectType.Folder, sProjectName, sUserListPattern);
                    ReplicateUserListSecurityByAccessObjectType(iCurrProjId, PWWrapper.AccessObjectType.ODSComponent, sProjectName, sUserListPattern);


                    // The workflow list is fetched again for each project.
                    SortedList<int, String> slWorkflows = PWWrapper.GetWorkflowsById();
                    foreach (int iWorkflow in slWorkflows.Keys)
                    {
                        // aaApi_SelectStatesByWorkflow returns the state count and selects those
                        // states, and aaApi_GetStateId(j) reads the j-th of them. The select must
                        // therefore come before the index loop.
                        int iStates = PWWrapper.aaApi_SelectStatesByWorkflow(iWorkflow);
                        for (int j = 0; j < iStates; j++)
                        {
                            int iState = PWWrapper.aaApi_GetStateId(j);

                            ReplicateUserListSecurityByWorkflowAndState(iCurrProjId, PWWrapper.AccessObjectType.Folder, sProjectName, sUserListPattern, iWorkflow, iState);
                            ReplicateUserListSecurityByWorkflowAndState(iCurrProjId, PWWrapper.AccessObjectType.Project, sProjectName, sUserListPattern, iWorkflow, iState);
                        }
                    }
                }

                PWWrapper.aaApi_DmsDataBufferFree(pProjects);
            }

            return false;
        }

        /// <summary>
        /// Runs ReplicateUserListSecurityByAccessObjectTypeAndUserListName on each project in the
        /// branch for three object types. A false result for one project or type does not stop the
        /// others, and this method returns false in every case.
        /// </summary>
        public static bool ReplicateUserListSecurityWithUserListNames(int iProjectId, string sNewName, string sOldName)
        {
            //Enumerate subprojects
            IntPtr pProjects = PWWrapper.aaApi_SelectProjectDataBufferFromBranch(iProjectId, null, null, null, null);
            if (pProjects != IntPtr.Zero)
            {
                for (int i = 0; i < PWWrapper.aaApi_DmsDataBufferGetCount(pProjects); i++)
                {
                    int iCurrProjId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pProjects, ProjectPropId, i);

                    ReplicateUserListSecurityByAccessObjectTypeAndUserListName(iCurrProjId, PWWrapper.AccessObjectType.Project, sNewName, sOldName);
                    ReplicateUserListSecurityByAccessObjectTypeAndUserListName(iCurrProjId, PWWrapper.AccessObjectType.Folder, sNewName, sOldName);
                    ReplicateUserListSecurityByAccessObjectTypeAndUserListName(iCurrProjId, PWWrapper.AccessObjectType.ODSComponent, sNewName, sOldName);
                }

                PWWrapper.aaApi_DmsDataBufferFree(pProjects);
            }
            
            return false;
        }


    }
}
