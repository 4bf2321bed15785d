using System;
using System.Linq;
using PWWrapper;
using System.Collections;
using System.Collections.Generic;
using System.Management.Automation;
using System.Text.RegularExpressions;


namespace DALVERIO
{
    /// <summary>
    /// Static helpers shared by the access-control cmdlets. The three lists below are process-wide
    /// static state, so every caller sees whatever the last refresh loaded.
    /// </summary>
    public class CommonAccessControlMethods
     {
        /// <summary>
        /// Key is the datasource ID and value is the lower-cased name. Name lookups search the
        /// values linearly, while ID lookups use the sorted keys.
        /// </summary>
        public static SortedList<int, string> slSourceUsers = new SortedList<int, string>();
        public static SortedList<int, string> slSourceGroups = new SortedList<int, string>();
        public static SortedList<int, string> slSourceUserLists = new SortedList<int, string>();

        // function to (re)populate the user, group and user list sorted lists
        public static void PopulateMemberTypeSortedLists()
        {
            // Clear first so a refresh never mixes entries from an earlier datasource or an
            // earlier call. The Add calls below would also throw on a repeated ID.
            slSourceUsers.Clear();
            slSourceGroups.Clear();
            slSourceUserLists.Clear();

            // The select call returns the number of rows it buffered, and the loop reads each one
            // by index. A negative return (failure) makes the loop run zero times and leaves the
            // list empty.
            int iUserCount = PWWrapper.aaApi_SelectAllUsers();
            for (int iCtr = 0; iCtr < iUserCount; iCtr++)
            {
                string sUserName = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.Name, iCtr);
                int iUserID = PWWrapper.aaApi_GetUserId(iCtr);
                // Names are lower-cased on load so that the name lookups, which also lower-case
                // their input, match without regard to case.
                slSourceUsers.Add(iUserID, sUserName.ToLower());
            } // end for each user

            int iGroupCount = PWWrapper.aaApi_SelectAllGroups();
            for (int iCtr = 0; iCtr < iGroupCount; iCtr++)
            {
                string sGroupName = PWWrapper.aaApi_GetGroupStringProperty(PWWrapper.GroupProperty.Name, iCtr);
                int iGroupID = PWWrapper.aaApi_GetGroupId(iCtr);
                slSourceGroups.Add(iGroupID, sGroupName.ToLower());
            } // end for each group

            int iUserListCount = PWWrapper.aaApi_SelectAllUserLists();
            for (int iCtr = 0; iCtr < iUserListCount; iCtr++)
            {
                string sUserListName = PWWrapper.aaApi_GetUserListStringProperty(PWWrapper.UserListProperty.Name, iCtr);
                int iUserListID = PWWrapper.aaApi_GetUserListId(iCtr);
                slSourceUserLists.Add(iUserListID, sUserListName.ToLower());
            } // end for each user list
        } // end function PopulateMemberTypeSortedLists

        // function to obtain the ID of a user/group/userlist based on their name.
        public static int getMemberID(string psName, int piType)
        {
            // -1 is returned when the type is not 1, 2 or 3, or when the name is not found.
            int iMemberID = -1;

            // piType is expected to be:
            // 1 - User
            // 2 - Group
            // 3 - UserList
            if (piType == 1)
            {
                //find key from value
                // value MUST BE string so there's no confusion with a key which is based on an integer
                if (slSourceUsers.ContainsValue(psName.ToLower()) )
                {
                    // IndexOfValue returns the first match, so if two members share a lower-cased
                    // name, the one with the smaller ID wins.
                    int iUserIDLocation = slSourceUsers.IndexOfValue(psName.ToLower());
                    if (iUserIDLocation != -1)
                    {
                        // Keys and Values share positions in a SortedList, so the value's index
                        // also gives its key.
                        iMemberID = slSourceUsers.Keys.ElementAt(iUserIDLocation);
                    } // end if (iUserIDLocation != -1
                } // if (db_users.ContainsValue(ps.ToLower()
            }
            else if (piType == 2)
            {
                if (slSourceGroups.ContainsValue(psName.ToLower()))
                {
                    int iGroupIDLocation = slSourceGroups.IndexOfValue(psName.ToLower());
                    if (iGroupIDLocation != -1)
                    {
                        iMemberID = slSourceGroups.Keys.ElementAt(iGroupIDLocation);
                    } // end if (iGroupIDLocation != -1
                } // if (db_groups.ContainsValue(ps.ToLower()
            }
            else if (piType == 3)
            {
                if (slSourceUserLists.ContainsValue(psName.ToLower()))
                {
                    int iUserListLocation = slSourceUserLists.IndexOfValue(psName.ToLower());
                    // No -1 check here, but ContainsValue above already guarantees that
                    // IndexOfValue finds the name.
                    iMemberID = slSourceUserLists.Keys.ElementAt(iUserListLocation);
                } 
            }
            return iMemberID;
        }


        // function to obtain the ID of from a member type string i.e. User, UserList, Group
        public static int getMemberTypeID(string psMemberType)
        {
            // Maps both short and long spellings to the numeric type used elsewhere (1 user, 2
            // group, 3 user list). Any other text gives -1.
            int iMemberID = -1;



            switch (psMemberType.ToLower())
            {
                case "u":
                    iMemberID = 1;
                    break;
                case "user":
                    iMemberID = 1;
                    break;
                case "g":
                    iMemberID = 2;
                    break;
                case "group":
                    iMemberID = 2;
                    break;
                case "ul":
                    iMemberID = 3;
                    break;
                case "userlist":
                    iMemberID = 3;
                    break;
            }

            return iMemberID;
        }

        // function to obtain the member type display name from the member type ID
        public static string getMemberTypeName(int piType)
        {
            string sMemberTypeName = string.Empty;


            // Reloads all three member lists from the datasource as a side effect, even though the
            // name returned depends only on piType.
            PopulateMemberTypeSortedLists();

            if (piType == 1)
            {           
                sMemberTypeName = "User";
            }
            else if (piType == 2)
            {
                sMemberTypeName = "Group";
            }
            else if (piType == 3)
            {
                sMemberTypeName = "UserList";
            }
            return sMemberTypeName;
        }

        // function to obtain the member name
        public static string getMemberName(int piMemberID, int piType)
        {
            // An empty string is returned when the ID is not found or the type is not 1 to 3.
            string sMemberTypeName = string.Empty;


            // Refreshes the lists on every call, so each lookup costs three full selects against
            // the datasource.
            PopulateMemberTypeSortedLists();


            // piType is expected to be:
            // 1 - User
            // 2 - Group
            // 3 - UserList
            if (piType == 1)
            {
                //find key from value
                // value MUST BE string so there's no confusion with a key which is based on an integer
                if (slSourceUsers.ContainsKey(piMemberID))
                {
                    int iUserIDLocation = slSourceUsers.IndexOfKey(piMemberID);
                    if (iUserIDLocation != -1)
                    {
                        // The name comes back lower-cased because it is stored that way, not as
                        // the datasource spells it.
                        sMemberTypeName = slSourceUsers.Values.ElementAt(iUserIDLocation);
                    } 
                } 
            }
            else if (piType == 2)
            {
                if (slSourceGroups.ContainsKey(piMemberID))
                {
                    int iGroupIDLocation = slSourceGroups.IndexOfKey(piMemberID);
                    if (iGroupIDLocation != -1)
                    {
                        sMemberTypeName = slSourceGroups.Values.ElementAt(iGroupIDLocation);
                    }
                } 
            }
            else if (piType == 3)
            {
                if (slSourceUserLists.ContainsKey(piMemberID))
                {
                    int iUserListLocation = slSourceUserLists.IndexOfKey(piMemberID);
                    // ContainsKey above guarantees that IndexOfKey is not -1 here.
                    sMemberTypeName = slSourceUserLists.Values.ElementAt(iUserListLocation);
                } 
            }

            return sMemberTypeName;
        }

        // function to obtain the access mask flag value from the access flag string
        public static int getAccessMaskValue(string[] psAccessFlags)
        {
            // Builds an access mask by adding one value per flag code. For example, {"r","w","fr"}
            // gives 4 + 2 + 16 = 22.
            int iAccessFlagValue = -1;
            int iAccessMask = 0;
            // An empty array returns 0, the same result as "na".
            int iFlagCount = psAccessFlags.Count();
            


            if (iFlagCount > 0)
            {
                foreach (string sAccessFlag in psAccessFlags)
                {
                    // Reset on each pass so a flag never inherits the previous flag's value.
                    iAccessFlagValue = -1;
                    switch(sAccessFlag.ToLower())
                    {
                        case "fc":
                        case "full":
                            iAccessFlagValue = 65535;
                            break;
                        case "cp":
                            iAccessFlagValue = 1;
                            break;
                        case "c":
                            iAccessFlagValue = 32;
                            break;
                        case "d":
                            iAccessFlagValue = 64;
                            break;
                        case "r":
                            iAccessFlagValue = 4;
                            break;
                        case "w":
                            iAccessFlagValue = 2;
                            break;
                        case "cw":
                            iAccessFlagValue = 256;
                            break;
                        case "fr":
                            iAccessFlagValue = 16;
                            break;
                        case "fw":
                            iAccessFlagValue = 8;
                            break;
                        case "f":
                            iAccessFlagValue = 128;
                            break;
                        case "na":
                            iAccessFlagValue = 0;
                            break;
                        default:
                            // An unrecognised code rejects the whole array with -1.
                            return -1;
                    }

                    // "fc" (or "full") replaces everything gathered so far and stops the loop, so
                    // later flags are ignored.
                    if ((sAccessFlag.ToLower().Equals("fc")) || (sAccessFlag.ToLower().Equals("full")))
                    {
                        iAccessMask = iAccessFlagValue;
                        break;
                    }
                    else
                    {
                        // Values are summed, not OR-ed, so a repeated flag is counted twice. For
                        // example, {"r","r"} gives 8, which reads as "fw" rather than "r".
                        iAccessMask += iAccessFlagValue;
                    }

                    

                } // end for each sAccessFlag
            } // end if (iFlagCount > 0)

            return iAccessMask;
        }


        // function to obtain the ID of a user/group/userlist based on their name, refreshing the lists first
        public static int getMemberTypeID(string psName, int piType)
        {
            // Overload of getMemberTypeID that takes a name. It does the same search as
            // getMemberID but reloads the lists first, so it sees the latest datasource contents.
            int iMemberID = -1;

            PopulateMemberTypeSortedLists();

            // piType is expected to be:
            // 1 - User
            // 2 - Group
            // 3 - UserList
            if (piType == 1)
            {
                //find key from value
                // value MUST BE string so there's no confusion with a key which is based on an integer
                if (slSourceUsers.ContainsValue(psName.ToLower()))
                {
                    int iUserIDLocation = slSourceUsers.IndexOfValue(psName.ToLower());
                    if (iUserIDLocation != -1)
                    {
                        iMemberID = slSourceUsers.Keys.ElementAt(iUserIDLocation);
                    } // end if (iUserIDLocation != -1
                } // if (db_users.ContainsValue(ps.ToLower()
            }
            else if (piType == 2)
            {
                if (slSourceGroups.ContainsValue(psName.ToLower()))
                {
                    int iGroupIDLocation = slSourceGroups.IndexOfValue(psName.ToLower());
                    if (iGroupIDLocation != -1)
                    {
                        iMemberID = slSourceGroups.Keys.ElementAt(iGroupIDLocation);
                    } 
                } // if (db_groups.ContainsValue(ps.ToLower()
            }
            else if (piType == 3)
            {
                if (slSourceUserLists.ContainsValue(psName.ToLower()))
                {
                    int iUserListLocation = slSourceUserLists.IndexOfValue(psName.ToLower());
                    iMemberID = slSourceUserLists.Keys.ElementAt(iUserListLocation);
                }
            }
            return iMemberID;
        }


        // function to make the call to the assignAccessControl aaApi
        public static bool assignAccessControlItem(int piObjType, int piObject1, int piObject2, int piWorkflowID, int piStateID, int piMemberType, int piMemberID, uint piAccessMaskValue)
        {
            // firstly let's determine whether it's a folder or a document to make our function calls easier
            string workType = piObjType == 2 ? "folder" : "document";

            // The return value passes straight through from the wrapper. workType above is
            // computed but never read.
            if (PWWrapper.aaApi_AssignAccessList(piObjType, piObject1, piObject2, piWorkflowID, piStateID, piMemberType, piMemberID, piAccessMaskValue))
            {
                return true;
            }
            else
            {
                return false;
            }
            

        }
        // function to make the call to the modifyAccessControl aaApi
        public static bool modifyAccessControlItem(int piObjType, int piObject1, int piObject2, int piWorkflowID, int piStateID, int piMemberType, int piMemberID, uint piAccessMaskValue)
        {
            // firstly let's determine whether it's a folder or a document to make our function calls easier
            string workType = piObjType == 2 ? "folder" : "document";

            if (PWWrapper.aaApi_ModifyAccessItemMask(piObjType, piObject1, piObject2, piWorkflowID, piStateID, piMemberType, piMemberID, piAccessMaskValue))
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        // function to make the call to the removeAccessControl aaApi
        public static bool removeAccessControlItem(int piObjType, int piObject1, int piObject2, int piWorkflowID, int piStateID, int piMemberType, int piMemberID)
        {
            // firstly let's determine whether it's a folder or a document to make our function calls easier
            string workType = piObjType == 2 ? "folder" : "document";

            if (PWWrapper.aaApi_RemoveAccessList(piObjType, piObject1, piObject2, piWorkflowID, piStateID, piMemberType, piMemberID))
            {
                return true;
            }
            else
            {
                return false;
            }


        }

        // function to get the workflow ID based on its name.
        public static int getWorkflowIDByName(string sWorkflowName)
        {
            int iWorkflowID = -1;

            // The returned count decides what the result means: -1 is returned when the select
            // fails, and 0 when no workflows exist.
            int iMaxWorkflows = PWWrapper.aaApi_SelectAllWorkflows();
            switch (iMaxWorkflows)
            {
                case -1:
                    // assume it's not connected to a datasource
                    break;
                case 0:
                    // assume there are no workflows
                    iWorkflowID = 0;
                    break;
                default:
                    // we have some workflows to play with
                    for (int i = 0; i < iMaxWorkflows; i++)
                    {
                        // get the workflow name
                        string sName = PWWrapper.aaApi_GetWorkflowStringProperty(PWWrapper.WorkflowProperty.Name, i);

                        // The match ignores case and the first match wins. If nothing matches, -1
                        // is returned.
                        if (sName.ToLower().Equals(sWorkflowName.ToLower()))
                        {
                            iWorkflowID = PWWrapper.aaApi_GetWorkflowId(i);
                            break;
                        }                      
                    } // end for each workflow
                    break;
            } // end switch (iMaxWorkflows)
            return iWorkflowID;
        } // end function getWorkflowIDByName

        // function to get the workflow name based on its ID.
        public static string getWorkflowNameByID(int iWorkflowID)
        {
            string sWorkflowName = string.Empty;

            // Selects one workflow, so its name is read from buffer row 0.
            int iRC = PWWrapper.aaApi_SelectWorkflow(iWorkflowID);
            switch (iRC)
            {
                case -1:
                    // assume it's not connected to a datasource
                    break;
                case 0:
                    // assume the workflow was not found
                    break;
                default:
                    // get the workflow name
                    sWorkflowName = PWWrapper.aaApi_GetWorkflowStringProperty(PWWrapper.WorkflowProperty.Name, 0);
                    break;
            } // end switch (iRC)
            return sWorkflowName;
        } // end function getWorkflowNameByID


        // function to get the state ID based on its name.
        public static int getStateIDByName(string sStateName)
        {
            // Same rules as getWorkflowIDByName: -1 on failure or no match, and 0 when there are
            // no states at all.
            int iStateID = -1;

            // This searches every state in the datasource, not just those in one workflow. A name
            // used in several workflows resolves to the first one listed.
            int iMaxStates = PWWrapper.aaApi_SelectAllStates();
            switch (iMaxStates)
            {
                case -1:
                    // assume it's not connected to a datasource
                    break;
                case 0:
                    // assume there are no states
                    iStateID = 0;
                    break;
                default:
                    // we have some states to play with
                    for (int i = 0; i < iMaxStates; i++)
                    {
                        // get the state name
                        string sName = PWWrapper.aaApi_GetStateStringProperty(PWWrapper.StateProperty.Name, i);

                        if (sName.ToLower().Equals(sStateName.ToLower()))
                        {
                            iStateID = PWWrapper.aaApi_GetStateId(i);
                            break;
                        }
                    } // end for each state
                    break;
            } // end switch (iMaxstates)
            return iStateID;
        } // end function getstateIDByName

        // function to get the state name based on its ID.
        public static string getStateNameByID(int iStateID)
        {
            string sStateName = string.Empty;

            // Selects one state, so its name is read from buffer row 0.
            int iRC = PWWrapper.aaApi_SelectState(iStateID);
            switch (iRC)
            {
                case -1:
                    // assume it's not connected to a datasource
                    break;
                case 0:
                    // assume the state was not found
                    break;
                default:
                    // get the state name
                    sStateName = PWWrapper.aaApi_GetStateStringProperty(PWWrapper.StateProperty.Name, 0);
                    break;
            } // end switch (iRC)
            return sStateName;
        } // end function getStateNameByID

        // function to get all the states in a workflow in order
        public static List<PWState> GetWorkflowStatesInOrder(string sWorkflowName)
        {
            // Returns the workflow's states in chain order by following each state's next link,
            // starting from the state whose previous state is 0.
            List<PWState> lsStates = new List<PWState>();
            int iWorkflowID = -1;


            iWorkflowID = PWWrapper.GetWorkflowId(sWorkflowName);

            // load all states into a sorted list
            // key is state ID

            int iMaxStates = -1;
            // If the workflow name is unknown, the ID passed here comes from the wrapper's lookup
            // as is, and the state loop then runs zero times.
            iMaxStates = PWWrapper.aaApi_SelectStatesByWorkflow(iWorkflowID);
            SortedList<int, PWState> slStates = new SortedList<int, PWState>();
            for (int i = 0; i < iMaxStates; i++)
            {
                string sName = PWWrapper.aaApi_GetStateStringProperty(PWWrapper.StateProperty.Name, i);
                int iStateID = PWWrapper.aaApi_GetStateId(i);
                PWState pw = new PWState() { Name = sName, Id = iStateID };
                // A repeated state ID keeps its first row, which avoids the exception Add would
                // throw on a duplicate key.
                if (!slStates.ContainsKey(iStateID)) slStates.Add(iStateID, pw);
            } // end for each state

            int iMaxLinks = -1;
            // The -1 argument is passed for the second selection filter. Each link row gives the
            // previous and next state IDs for one state in the workflow.
            iMaxLinks = PWWrapper.aaApi_SelectWorkflowStateLinks(iWorkflowID, -1);
            int iFirstState = -1;
            for (int i = 0; i < iMaxLinks; i++)
            {
                int iWorkflowStateLinkID = PWWrapper.aaApi_GetWorkflowStateLinkNumericProperty(PWWrapper.WorkflowStateProperty.StateId, i);
                int iPreviousStateID = PWWrapper.aaApi_GetWorkflowStateLinkNumericProperty(PWWrapper.WorkflowStateProperty.PreviousStateId, i);
                int iNextStateID = PWWrapper.aaApi_GetWorkflowStateLinkNumericProperty(PWWrapper.WorkflowStateProperty.NextStateId, i);

                if (slStates.ContainsKey(iWorkflowStateLinkID))
                {
                    slStates[iWorkflowStateLinkID].iPrevious = iPreviousStateID;
                    slStates[iWorkflowStateLinkID].iNext = iNextStateID;
                    // If several links have previous state 0, the last one read becomes the start.
                    if (iPreviousStateID == 0)
                        iFirstState = iWorkflowStateLinkID;
                }
            } // end for each workflow state link

            // If no link has a previous state of 0, no start is found and the method returns an
            // empty list.
            if (iFirstState > 0)
            {
                // A next ID of 0 or less ends the chain. Nothing here guards against a cycle in
                // the links, which would keep adding states without end.
                while (iFirstState > 0)
                {
                    if (slStates.ContainsKey(iFirstState))
                    {
                        lsStates.Add(slStates[iFirstState]);
                        iFirstState = slStates[iFirstState].iNext;
                    }
                    else
                    {
                        // something's wrong, the link doesn't exist.
                        // stop
                        iFirstState = 0;
                    }
                }
            }

            return lsStates;

        }




    } // end public class CommonAccessControlMethods
} // end namespace DALVERIO
