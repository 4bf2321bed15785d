/*
 * Defines two PowerShell cmdlets that change ProjectWise access control on folders through the
 * PWWrapper API. The update cmdlet takes folders from the pipeline and collects either the one
 * folder or its whole branch into static sorted lists. For each collected folder it copies the old
 * user list's access mask to the new user list and then removes the old entry. Folders without a
 * workflow get this for plain entries; folders with one get it for state 0 and for every state of
 * that workflow. The static lookups are filled by ProcessRecord and getProjectInfo before the
 * helper methods read them. The remove cmdlet resolves one member type and ID, then deletes that
 * member's folder and document entries on each input folder path.
 */
using System;
using System.Linq;
using System.Text;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using static PWWrapper.PWWrapper;
using static DALVERIO.CommonTypes;
using System.Collections.Generic;

namespace DALVERIO
{
    /// <summary>
    /// Module designed to search and replace folder access control settings with a different userlist.
    /// </summary>
    [Cmdlet(VerbsData.Update, "PWFolderSecurityByUserListSwapWithWorkflow")]
    public class UpdatePWFolderSecurityByUserListSwapWithWorkflow : PSCmdlet
    {

        #region Variables

        /// <summary>
        /// Starts as a one-element array holding null; parameter binding replaces it before
        /// ProcessRecord reads it.
        /// </summary>
        private CommonTypes.ProjectWiseFolder[] inputFolders = new CommonTypes.ProjectWiseFolder[1];

        private bool bJustOneFolder = false;

        #endregion

        #region Input Parameters

        /// <summary>
        /// Mandatory and taken from the pipeline, so ProcessRecord runs once per bound pipeline
        /// value, each time over the whole array it receives.
        /// </summary>
        [Parameter(ParameterSetName = "InputFolder",
            Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseFolder[] InputFolder
        {
            get
            {
                return inputFolders;
            }
            set
            {
                inputFolders = value;
            }
        }

        /// <summary>
        /// Matched as a key in slPWUserListsByName, so it must equal a name returned by
        /// GetUserListsByName.
        /// </summary>
        [Parameter(Mandatory = true, Position = 1)]
        public string NewUserListName { get; set; }

        /// <summary>
        /// The user list whose access entries are replaced; looked up the same way as
        /// NewUserListName.
        /// </summary>
        [Parameter(Mandatory = true, Position = 2)]
        public string OldUserListName { get; set; }

        /// <summary>
        /// When set, getProjectInfo handles only the input folder itself instead of its whole
        /// branch.
        /// </summary>
        [Parameter]
        public SwitchParameter JustOne
        {
            get
            {
                return this.bJustOneFolder;
            }
            set
            {
                this.bJustOneFolder =  value;
            }
        }

        #endregion

        #region Globals

        /// <summary>
        /// Static, so these lists live for the whole process and are shared by every instance of
        /// the cmdlet; each run rebuilds them rather than relying on earlier contents.
        /// </summary>
        public static SortedList<int, string> slWorkFlowStates = new SortedList<int, string>();

        /// <summary>
        /// Maps user list names to their records; the replicate methods read the ID from it, and it
        /// is refreshed at the start of each ProcessRecord call.
        /// </summary>
        public static SortedList<string, ProjectWiseUserList> slPWUserListsByName = new SortedList<string, ProjectWiseUserList>();

        // User List
        public static int g_iUL = (int)EntityType.UserList;

        /// <summary>
        /// Folder IDs to name paths for the branch being processed; getProjectInfo iterates it in
        /// ascending ID order.
        /// </summary>
        public static SortedList<int, string> slProjects = new SortedList<int, string>();

        /// <summary>
        /// Folder IDs to the workflow ID read for each folder; a folder missing here is treated as
        /// having no workflow.
        /// </summary>
        public static SortedList<int, int> slProjectsWorkflow = new SortedList<int, int>();


        #endregion

        
        #region Public Methods

        
        #region ProcessRecord()

        /// <summary>
        /// Runs only when a datasource is active and the "InputFolder" parameter set is bound;
        /// every input folder is then passed to getProjectInfo in turn.
        /// </summary>
        protected override void ProcessRecord()
        {
            // A 128-character buffer whose capacity is passed alongside it; the name itself is not
            // used, only whether the call succeeds.
            StringBuilder DsName = new StringBuilder(128);

            // A false result is taken to mean no datasource session, so the cmdlet writes an error
            // and does no other work.
            if (!PWWrapper.aaApi_GetActiveDatasourceName(DsName, 128))
            {

                Exception ex = new Exception("Not currently logged into a ProjectWise datasource.");
                WriteError(new ErrorRecord(ex, "Not currently logged into a ProjectWise datasource.",
                    ErrorCategory.OperationStopped, "ProjectWise Login"));

            }
            else
            {

                if (this.ParameterSetName == "InputFolder")
                {

                    // Reloaded on every call so user lists created since the last run can be found
                    // by name.
                    slPWUserListsByName = PWWrapper.GetUserListsByName();

                    WriteVerbose(String.Format("Starting Access Control Update Process {0}.", System.DateTime.Now.ToString()));

                    // Count() comes from System.Linq; this is the length of the array bound for
                    // this pipeline value.
                    int iInputFolderCount = inputFolders.Count();
                    WriteVerbose(String.Format("{0} input folders.", iInputFolderCount.ToString()));

                    foreach (CommonTypes.ProjectWiseFolder cur in inputFolders)
                    {

                        // The lists are static and were filled by the previous folder, so they are
                        // replaced before each folder is handled.
                        if (slProjects.Count > 0)
                            slProjects = new SortedList<int, string>();

                        if(slProjectsWorkflow.Count > 0)
                            slProjectsWorkflow = new SortedList<int, int>();

                        WriteVerbose(
                            String.Format("Preparing to update userlists for project: {0}. Old: {1}; New: {2}",
                            cur.ProjectID.ToString(), this.OldUserListName, this.NewUserListName));


                        // After the reset above the list is empty at this point, so each input
                        // folder reaches getProjectInfo.
                        if (slProjects.Count == 0) /// added because slProjects was only being populated once.
                        {
                            getProjectInfo(cur.ProjectID, this.NewUserListName, this.OldUserListName);
                        }
                    }

                    WriteVerbose(String.Format("Ending Access Control Update Process {0}.", System.DateTime.Now.ToString()));

                }

            }

        }

        #endregion

        #region getProjectInfo(int piProjectID, string psNewUserListName, string psOldUserListName)

        /// <summary>
        /// Loads the folder's record, fills slProjects and slProjectsWorkflow, then swaps user
        /// lists on every collected folder using the workflow path when a folder has a workflow ID
        /// of 1 or more.
        /// </summary>
        private void getProjectInfo(int piProjectID, string psNewUserListName, string psOldUserListName)
        {

            IntPtr ptprojectInfoReturn = IntPtr.Zero;

            // A zero pointer means the ID did not select a project, which sends control to the
            // verbose message at the end.
            ptprojectInfoReturn = PWWrapper.aaApi_SelectProjectDataBuffer(piProjectID);
            
            if (ptprojectInfoReturn != IntPtr.Zero)
            {
                // Used as the list value in the JustOne case and passed to the helpers as the
                // project name.
                string sProjectName = PWWrapper.aaApi_DmsDataBufferGetStringProperty(ptprojectInfoReturn, Convert.ToInt32(ProjectProperty.ProjectNamePath), 0);

                // If only need one folder updated
                if (this.bJustOneFolder)
                {
                    // With JustOne, only this folder is added, together with its workflow ID.
                    slProjects.Add(piProjectID, sProjectName);
                    // The value read at numeric property 7 is stored as this folder's workflow ID,
                    // matching what PopulateProjectSortedLists stores for each branch row.
                    slProjectsWorkflow.Add(piProjectID, PWWrapper.aaApi_DmsDataBufferGetNumericProperty(ptprojectInfoReturn, 7, 0));
                }
                else
                {
                    // Replaces both static lists with every folder in this project's branch; if
                    // that selection fails the lists stay empty and the loop below does nothing.
                    PopulateProjectSortedLists(piProjectID, sProjectName);
                }


                // Holds the workflow whose states are currently in slWorkFlowStates, so they are
                // reloaded only when the workflow changes between consecutive folders.
                long lWorkFlowID = -1;

                foreach (KeyValuePair<int, string> kvp in slProjects)
                {

                    int iKeyValue = kvp.Key;

                    string sKeyValue = kvp.Value.ToString();


                    int iWorkFlowID = -1;

                    // If the folder has no entry, TryGetValue sets the value to 0, so the folder
                    // takes the no-workflow branch below.
                    slProjectsWorkflow.TryGetValue(iKeyValue, out iWorkFlowID);

                    // IDs below 1 mean no workflow: only the plain folder, document and version
                    // entries are swapped.
                    if (iWorkFlowID < 1)
                    {


                        ReplicateUserListSecurityWithUserListNames(iKeyValue, psNewUserListName, psOldUserListName,
                            sKeyValue);

                    }
                    else
                    {

                        // Folders come in project ID order, not grouped by workflow. With
                        // workflows 5, 5, 9 the states load twice; with 5, 9, 5 they load three
                        // times.
                        if (iWorkFlowID != lWorkFlowID)
                        {

                            this.populateWorkFlowStateSortedList(iWorkFlowID);

                            lWorkFlowID = iWorkFlowID;

                        }

                        // State 0 is handled first, before the named states of the workflow.
                        ReplicateUserListSecurityWithUserListNamesAndWorkFlow(iKeyValue, psNewUserListName, psOldUserListName, sProjectName,
                                iWorkFlowID, 0);

                        // An empty state list leaves only the state 0 pass above.
                        if (slWorkFlowStates.Count > 0)
                        {

                            foreach (KeyValuePair<int, string> kvpWorkflowState in slWorkFlowStates)
                            {

                                int iState = kvpWorkflowState.Key;

                                // A false result for one state is reported here and the loop goes
                                // on to the remaining states.
                                if (!ReplicateUserListSecurityWithUserListNamesAndWorkFlow(iKeyValue, psNewUserListName, psOldUserListName, sProjectName,
                                    iWorkFlowID, iState))
                                {

                                    Exception ex = new Exception(
                                        String.Format("Failed to replace userlist {0}; with user list {1}.",
                                        psOldUserListName, psNewUserListName));

                                    WriteError(new ErrorRecord(ex, String.Format("Userlist {0} may not exist within current project/folder access control.", psOldUserListName),
                                        ErrorCategory.NotSpecified, psOldUserListName));

                                }

                            }
                        }

                    }


                }


            }
            else
            {
                
                // Reached when the project data buffer could not be selected for the given ID.
                WriteVerbose("Project does not exist is current datasource.");

            }

        }

        #endregion

        #region public void ReplicateUserListSecurityWithUserListNames(int iProjectId, string sNewName, string sOldName, String sProjectName)

        /// <summary>
        /// Swaps the user list on the folder's plain entries for three object types in turn:
        /// project, document, then document versions. Each step runs even if an earlier one failed.
        /// </summary>
        public void ReplicateUserListSecurityWithUserListNames(int iProjectId, string sNewName, string sOldName, String sProjectName)
        {
            WriteVerbose(String.Format("Project Name: {0}", sProjectName));

            WriteVerbose("Values being passed to ReplicateUserListSecurityWithUserListNames");
            WriteVerbose(String.Format("ProjectID: {0}", iProjectId.ToString()));
            WriteVerbose(String.Format("New UserList Name: {0}", sNewName));
            WriteVerbose(String.Format("Old UserList Name: {0}", sOldName));

            // A false result covers a failed selection, an unknown list name, or a failed
            // assignment. An old list with no entry still returns true.
            if (ReplicateUserListSecurityByAccessObjectTypeAndUserListName(iProjectId, AccessObjectType.AccessProject, sNewName, sOldName))
            {
                WriteVerbose("Updated project/folder access control items.");
            }
            else
            {
                Exception ex = new Exception(
                    String.Format("Failed to replace userlist {0}; with user list {1}.",
                    sOldName, sNewName));

                WriteError(new ErrorRecord(ex, String.Format("Userlist {0} may not exist within current project/folder access control.", sOldName),
                    ErrorCategory.NotSpecified, sOldName));
            }



            if (ReplicateUserListSecurityByAccessObjectTypeAndUserListName(iProjectId, AccessObjectType.AccessDocument, sNewName, sOldName))
            {
                WriteVerbose("Updated document access control items.");
            }
            else
            {
                Exception ex = new Exception(
                    String.Format("Failed to replace userlist {0}; with user list {1}.",
                    sOldName, sNewName));

                WriteError(new ErrorRecord(ex, String.Format("Userlist {0} may not exist within current project/folder access control.", sOldName),
                    ErrorCategory.NotSpecified, sOldName));

            }


            // The result of the versions pass is not reported.
            ReplicateUserListSecurityByAccessObjectTypeAndUserListName(iProjectId, AccessObjectType.AccessDocumentVersions, sNewName, sOldName);


        }

        #endregion

        #region private bool ReplicateUserListSecurityByAccessObjectTypeAndUserListName(int iCurrProjId, AccessObjectType iType, string sNewName, string sOldName)


        /// <summary>
        /// Selects entries of one object type with workflow and state 0, finds the first user-list
        /// row naming the old list, copies its mask to the new list and removes the old one. It
        /// returns true once the rows are scanned, even if none matched.
        /// </summary>
        private bool ReplicateUserListSecurityByAccessObjectTypeAndUserListName(int iCurrProjId, AccessObjectType iType, string sNewName, string sOldName)
        {

            WriteVerbose(String.Format("--Type: {0}", iType.ToString()));

            // Workflow and state are passed as 0 here, which keeps this pass to entries outside
            // any workflow state.
            IntPtr ptAccList = PWWrapper.aaApi_SelectAccessControlDataBuffer(AccessControlSelectionFlags.Standard, iType, iCurrProjId, 0, 0, 0, AccessMaskFlags.All);

            if(ptAccList == IntPtr.Zero)
            {

                Exception ex = new Exception(
                                    String.Format("Failed to populate access data buffer in ReplicateUserListSecurityByAccessObjectTypeAndUserListName method.", iType.ToString()));

                // The format string has no placeholder, so the type argument does not appear in
                // the message.
                WriteError(new ErrorRecord(ex, String.Format("Failed to populate access data buffer in ReplicateUserListSecurityByAccessObjectTypeAndUserListName method.", iType.ToString()),
                                ErrorCategory.NotSpecified, sOldName));

                return false;

            }

            int iNewId = -1;

            int iOldId = -1;

            int iResults = -1;
            int iRow;


            // Both names are checked before any change, so an unknown name leaves the folder's
            // access control as it was.
            if (!slPWUserListsByName.ContainsKey(sNewName))
            {

                Exception ex = new Exception(String.Format("New user list '{0}' not found.", sNewName));

                WriteError(new ErrorRecord(ex, String.Format("New user list '{0}' not found.", sNewName),
                    ErrorCategory.NotSpecified, sNewName));

                return false;

            }



            iNewId = slPWUserListsByName[sNewName].ID;

            WriteVerbose(String.Format("New User List ID: {0}; User List Name: {1}",
                iNewId.ToString(), sNewName));



            if (!slPWUserListsByName.ContainsKey(sOldName))
            {

                Exception ex = new Exception(String.Format("Old user list '{0}' not found.", sOldName));

                WriteError(new ErrorRecord(ex, String.Format("Old user list '{0}' not found.", sOldName),
                    ErrorCategory.NotSpecified, sOldName));

                return false;

            }


            iOldId = slPWUserListsByName[sOldName].ID;

            WriteVerbose(String.Format("Old User List ID: {0}; User List Name: {1}",
                iOldId.ToString(), sOldName));


            // Row indexes run from 0 to count - 1. A non-positive count skips the loop.
            iResults =  PWWrapper.aaApi_DmsDataBufferGetCount(ptAccList);

            for (iRow = 0; iRow < iResults; iRow++)
            {

                int iEntryType = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(ptAccList,
                    (Int32)AccessProperty.AccEntryType, iRow);

                // Is this row granted to a user list?
                if (iEntryType == (Int32)AccessType.AccessUserList)
                {

                    int iEntryId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(ptAccList,
                        (Int32)AccessProperty.AccEntryId, iRow);

                    // Does this row hold the old user list?
                    if (iOldId == iEntryId)
                    {

                        // The mask comes back as an int and is cast to uint, which keeps its bits,
                        // so the new list receives exactly the same rights.
                        uint g_iAccMask = (uint)PWWrapper.aaApi_DmsDataBufferGetNumericProperty(ptAccList,
                            (Int32)AccessProperty.AccAccessMask, iRow);


                        // The assignment comes before the removal, so a failed assignment returns
                        // early and the old entry stays in place.
                        if (iNewId > 0)
                        {
                            // Grant project or folder access with the new user list ID
                            if (!PWWrapper.aaApi_AssignAccessList(Convert.ToInt32(iType), iCurrProjId, 0,
                                0, 0, g_iUL, iNewId, g_iAccMask))
                            {

                                Exception ex = new Exception("Error assigning access to new user list.");

                                WriteError(new ErrorRecord(ex, "Error assigning access to new user list.", ErrorCategory.NotSpecified,
                                    sNewName));

                                return false;
                            }

                        }

                        WriteVerbose("Preparing to delete old acces list.");

                        // A failed removal is reported, but the method still returns true, so the
                        // new entry then sits beside the old one.
                        if (PWWrapper.aaApi_RemoveAccessList(Convert.ToInt32(iType), iCurrProjId, 0,
                            0, 0, g_iUL, iOldId))
                        {

                            WriteVerbose("Successfully deleted access list.");

                        }
                        else
                        {

                            Exception ex = new Exception("Failed to delete access list.");

                            WriteError(new ErrorRecord(ex, "Failed to delete access list.", ErrorCategory.NotSpecified,
                                sOldName));

                        }

                        // Only the first matching row is handled for this object type.
                        break;

                    }
                }

            }

            PWWrapper.aaApi_DmsDataBufferFree(ptAccList);

            return true;

        }

        #endregion

        #region public bool ReplicateUserListSecurityWithUserListNamesAndWorkFlow(int iProjectId, string sNewName, string sOldName, string psProjectName, 
        
        /// <summary>
        /// Same three object types as ReplicateUserListSecurityWithUserListNames, but scoped to one
        /// workflow and state. It returns false and skips the later types as soon as the project or
        /// document pass fails.
        /// </summary>
        public bool ReplicateUserListSecurityWithUserListNamesAndWorkFlow(int iProjectId, string sNewName, string sOldName, string psProjectName, 
                int iWorkFlowID, int iStateID)
        {

            WriteVerbose("Values being passed to ReplicateUserListSecurityByAccessObjectTypeAndUserListNameAndWorkflow");
            WriteVerbose(String.Format("--ProjectID: {0}", iProjectId.ToString()));
            WriteVerbose(String.Format("--New UserList Name: {0}", sNewName));
            WriteVerbose(String.Format("--Old UserList Name: {0}", sOldName));
            WriteVerbose(String.Format("--WorkflowID: {0}", iWorkFlowID.ToString()));
            WriteVerbose(String.Format("--StateID: {0}", iStateID.ToString()));

            if (ReplicateUserListSecurityByAccessObjectTypeAndUserListNameAndWorkflow(iProjectId, AccessObjectType.AccessProject, 
                sNewName, sOldName, iWorkFlowID, iStateID))
            {

                WriteVerbose("Updated project/folder access control items.");

            }
            else
            {

                Exception ex = new Exception(
                    String.Format("Failed to replace userlist {0}; with user list {1}.",
                    sOldName, sNewName));

                WriteError(new ErrorRecord(ex, String.Format("Userlist {0} may not exist within current project/folder access control.", sOldName),
                    ErrorCategory.NotSpecified, sOldName));

                return false;

            }



            if (ReplicateUserListSecurityByAccessObjectTypeAndUserListNameAndWorkflow(iProjectId, AccessObjectType.AccessDocument,
                sNewName, sOldName, iWorkFlowID, iStateID))
            {

                WriteVerbose("Updated document access control items.");

            }
            else
            {

                Exception ex = new Exception(
                    String.Format("Failed to replace userlist {0}; with user list {1}.",
                    sOldName, sNewName));

                WriteError(new ErrorRecord(ex, String.Format("Userlist {0} may not exist within current project/folder access control.", sOldName),
                    ErrorCategory.NotSpecified, sOldName));

                return false;

            }


            // The versions pass runs last and its result does not change the return value.
            ReplicateUserListSecurityByAccessObjectTypeAndUserListNameAndWorkflow(iProjectId, AccessObjectType.AccessDocumentVersions,
                sNewName, sOldName, iWorkFlowID, iStateID);

            return true;


        }

        #endregion

        #region private bool ReplicateUserListSecurityByAccessObjectTypeAndUserListNameAndWorkflow
        
        /// <summary>
        /// Same matching as the non-workflow method, with the workflow and state IDs passed to
        /// selection, assignment and removal.
        /// </summary>
        private bool ReplicateUserListSecurityByAccessObjectTypeAndUserListNameAndWorkflow(int iCurrProjId, AccessObjectType iType, string sNewName, string sOldName,
            int iWorkFlowID, int iStateID)
        {

            WriteVerbose(String.Format("--Type: {0}", iType.ToString()));

            // Passing the workflow and state IDs limits the rows to entries for that state;
            // getProjectInfo also calls this with state 0.
            IntPtr ptAccList = PWWrapper.aaApi_SelectAccessControlDataBuffer(AccessControlSelectionFlags.Standard, iType, iCurrProjId, 0, iWorkFlowID, iStateID, AccessMaskFlags.All);

            if (ptAccList == IntPtr.Zero)
            {

                Exception ex = new Exception(
                                    String.Format("Failed to populate access data buffer in ReplicateUserListSecurityByAccessObjectTypeAndUserListNameAndWorkflow method."));

                WriteError(new ErrorRecord(ex, String.Format("Failed to populate access data buffer in ReplicateUserListSecurityByAccessObjectTypeAndUserListNameAndWorkflow method."),
                                ErrorCategory.NotSpecified, sOldName));

                return false;

            }

            int iNewId = -1;

            int iOldId = -1;

            int iResults = -1;
            int iRow;

            // Unlike the non-workflow method, unknown names are only logged verbosely, while the
            // caller still writes its own error on false.
            if (!slPWUserListsByName.ContainsKey(sNewName))
            {

                WriteVerbose(String.Format("----New user list '{0}' not found.", sNewName));

                return false;

            }



            iNewId = slPWUserListsByName[sNewName].ID;

            WriteVerbose(String.Format("----New User List ID: {0}; User List Name: {1}",
                iNewId.ToString(), sNewName));



            if (!slPWUserListsByName.ContainsKey(sOldName))
            {

                WriteVerbose(String.Format("----Old user list '{0}' not found.", sOldName));

                return false;

            }


            iOldId = slPWUserListsByName[sOldName].ID;

            WriteVerbose(String.Format("----Old User List ID: {0}; User List Name: {1}",
                iOldId.ToString(), sOldName));


            iResults = PWWrapper.aaApi_DmsDataBufferGetCount(ptAccList);

            for (iRow = 0; iRow < iResults; iRow++)
            {

                int iEntryType = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(ptAccList,
                    (Int32)AccessProperty.AccEntryType, iRow);

                // Is this row granted to a user list?
                if (iEntryType == (Int32)AccessType.AccessUserList)
                {


                    int iEntryId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(ptAccList,
                        (Int32)AccessProperty.AccEntryId, iRow);

                    // Does this row hold the old user list?
                    if (iOldId == iEntryId)
                    {

                        uint g_iAccMask = (uint)PWWrapper.aaApi_DmsDataBufferGetNumericProperty(ptAccList,
                            (Int32)AccessProperty.AccAccessMask, iRow);


                        if (iNewId > 0)
                        {
                            // Grant project or folder access with the new user list ID
                            if (!PWWrapper.aaApi_AssignAccessList(Convert.ToInt32(iType), iCurrProjId, 0,
                                iWorkFlowID, iStateID, g_iUL, iNewId, g_iAccMask))
                            {

                                Exception ex = new Exception("Error assigning access to new user list");

                                // The error text comes from the API's last error ID, read right
                                // after the failed assignment.
                                WriteError(new ErrorRecord(ex, PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()), ErrorCategory.NotSpecified, sNewName));

                                // The buffer is freed before this early return as well as at the
                                // end of the method.
                                PWWrapper.aaApi_DmsDataBufferFree(ptAccList);

                                return false;

                            }

                        }

                        WriteVerbose("Preparing to delete old acces list.");


                        if (PWWrapper.aaApi_RemoveAccessList(Convert.ToInt32(iType), iCurrProjId, 0,
                            iWorkFlowID, iStateID, g_iUL, iOldId))
                        {

                            WriteVerbose("Successfully deleted access list.");

                        }
                        else
                        {

                            // A failed removal is logged only verbosely and the method still
                            // returns true.
                            WriteVerbose("Failed to delete access list.");

                        }

                        break;

                    }
                }

            }

            PWWrapper.aaApi_DmsDataBufferFree(ptAccList);

            return true;

        }

        #endregion

        #region public void PopulateProjectSortedLists(int piProjectId, string psProjectName)

        /// <summary>
        /// Rebuilds both static lists from every folder the branch selection returns for the given
        /// project, keyed by folder ID.
        /// </summary>
        public void PopulateProjectSortedLists(int piProjectId, string psProjectName)
        {

            // Fresh lists are made before selection, so a failed selection leaves them empty
            // rather than holding an earlier branch.
            slProjects = new SortedList<int, string>();

            slProjectsWorkflow = new SortedList<int, int>();

            IntPtr ptFolderList = PWWrapper.aaApi_SelectProjectDataBufferFromBranch(piProjectId, null, null, null, null);

            if (ptFolderList == IntPtr.Zero)
            {
                
                Exception ex = new Exception("Failed to populate data buffer in ReplicateUserListSecurityWithUserListNames method.");

                WriteError(new ErrorRecord(ex, "Failed to populate access data buffer in ReplicateUserListSecurityWithUserListNames method.",
                    ErrorCategory.NotSpecified, psProjectName));

            }
            else
            {

                long lRows = PWWrapper.aaApi_DmsDataBufferGetCount(ptFolderList);

                WriteVerbose("Project Branch Information");

                for (int i = 0; i < lRows; i++)
                {

                    // Numeric property 1 is stored as the folder ID, string property 12 as its
                    // name path and numeric property 7 as its workflow ID.
                    int iProjectId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(ptFolderList, 1, i);

                    string sNamePath = PWWrapper.aaApi_DmsDataBufferGetStringProperty(ptFolderList, 12, i);

                    int iWorkFlowID = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(ptFolderList, 7, i);

                    // SortedList.Add throws ArgumentException on a key already present. The error
                    // is reported, the first value stays, and the loop goes on to the next row.
                    try
                    {

                        slProjects.Add(iProjectId, sNamePath);

                    }
                    catch (Exception ex)
                    {


                        WriteError(new ErrorRecord(ex, ex.Message, ErrorCategory.InvalidArgument,
                            ex.Message));

                    }

                    // Kept in a separate try, so a duplicate in one list does not stop the other
                    // list from being filled.
                    try
                    {

                        slProjectsWorkflow.Add(iProjectId, iWorkFlowID);

                    }
                    catch (Exception ex)
                    {

                        WriteError(new ErrorRecord(ex, ex.Message, ErrorCategory.InvalidArgument,
                            ex.Message));

                    }

                }

                // Freed only once every row is read, because the values above are read from the
                // buffer by row index.
                PWWrapper.aaApi_DmsDataBufferFree(ptFolderList);

                WriteVerbose(String.Format("--{0} folders in project branch.", slProjects.Count.ToString()));

                foreach (KeyValuePair<int, string> kvp in slProjects)
                {

                    WriteVerbose(String.Format("ProjectID: {0}; Project Name: {1}", kvp.Key.ToString(), kvp.Value));

                }


            }
        }

        #endregion

        #region private void populateWorkFlowStateSortedList(int piWorkFlowID)

        /// <summary>
        /// Replaces slWorkFlowStates with the states of one workflow, keyed by state ID;
        /// getProjectInfo then swaps user lists for each of those IDs.
        /// </summary>
        private void populateWorkFlowStateSortedList(int piWorkFlowID)
        {
            WriteVerbose("Populating Workflow/State sorted list.");

            slWorkFlowStates = new SortedList<int, string>();

            // The states are selected into the API's own state buffer. The count drives the
            // indexed reads below, and a count of 0 or less leaves the list empty.
            long iResults = PWWrapper.aaApi_SelectStatesByWorkflow(piWorkFlowID);


            for (int i = 0; i < iResults; i++)
            {

                int iStateIDOut = -1;

                // The ID and name are read by the same index i from the state buffer just
                // selected.
                iStateIDOut = PWWrapper.aaApi_GetStateId(i);


                string sState = string.Empty;

                sState = PWWrapper.aaApi_GetStateStringProperty(PWWrapper.StateProperty.StateName, i);



                // A repeated state ID throws in Add; the error is reported and the first name is
                // kept.
                try
                {

                    slWorkFlowStates.Add(iStateIDOut, sState);

                }
                catch (Exception ex)
                {


                    WriteError(new ErrorRecord(ex, ex.Message, ErrorCategory.InvalidArgument,
                        ex.Message));
                }


            }

        }

        #endregion


        #endregion

    }

    /// <summary>
    /// This PowerShell Module Removes access to a specific member on input folders.
    /// </summary>
    [Cmdlet(VerbsCommon.Remove, "PWFolderSecurity")]
    public class RemovePWFolderSecurity : PSCmdlet
    {

        #region Input Parameters

        /// <summary>
        /// Only FullPath is used: ProcessRecord turns it into a project ID for each element.
        /// </summary>
        [Parameter(ParameterSetName = "InputFolder", 
            HelpMessage = "InputFolder is the folder Path/Name being passed to remove access control.", 
            Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseFolder[] InputFolder
        {
            get
            {
                return inputFolders;
            }
            set
            {
                inputFolders = value;
            }
        }

        /// <summary>
        /// ValidateSet accepts these six spellings in any case; getMemberType lowercases the value
        /// to map it.
        /// </summary>
        [ValidateSet("u", "user", "g", "group", "ul", "userlist",
            IgnoreCase = true)]
        [Parameter(Mandatory = true, Position = 1)]
        public string MemberType { get; set; }

        [Parameter(Mandatory = true, Position = 2)]
        public string MemberName { get; set; }

        #endregion

        #region Variables

        /// <summary>
        /// Starts as a one-element array holding null until binding replaces it.
        /// </summary>
        private CommonTypes.ProjectWiseFolder[] inputFolders = new CommonTypes.ProjectWiseFolder[1];
        #endregion

        #region Public Methods

        #region public static int getMemberType(string psMemberType)

        /// <summary>
        /// Maps a short or long member type name to its EntityType value, case-insensitively. For
        /// example, "UL" becomes "ul", which maps to UserList. Any other text returns -1.
        /// </summary>
        public static int getMemberType(string psMemberType)
        {

            int iMemberType = -1;

            switch (psMemberType.ToLower())
            {

                case "u":
                    iMemberType = (int)EntityType.User;
                    break;
                case "user":
                    iMemberType = (int)EntityType.User;
                    break;
                case "g":
                    iMemberType = (int)EntityType.Group;
                    break;
                case "group":
                    iMemberType = (int)EntityType.Group;
                    break;
                case "ul":
                    iMemberType = (int)EntityType.UserList;
                    break;
                case "userlist":
                    iMemberType = (int)EntityType.UserList;
                    break;


            }

            return iMemberType;

        }

        #endregion


        #region ProcessRecord()

        /// <summary>
        /// Checks the session and the input, resolves the member once, then removes that member's
        /// project and document entries from each input folder. It writes true at the end unless it
        /// stopped early with false.
        /// </summary>
        protected override void ProcessRecord()
        {
            StringBuilder DsName = new StringBuilder(128);

            if (!PWWrapper.aaApi_GetActiveDatasourceName(DsName, 128))
            {

                Exception ex = new Exception("Not currently logged into a ProjectWise datasource.");
                WriteError(new ErrorRecord(ex, "Not currently logged into a ProjectWise datasource.",
                    ErrorCategory.OperationStopped, "ProjectWise Login"));

            }
            else
            {

                
                if (this.ParameterSetName == "InputFolder")
                {


                    WriteVerbose(String.Format("Starting Access Control Removal Process {0}.", System.DateTime.Now.ToString()));

                    int iInputFolderCount = InputFolder.Length;
                    WriteVerbose(String.Format("{0} input folders.", iInputFolderCount.ToString()));

                    // An empty array writes false and stops before any lookup or removal.
                    if(iInputFolderCount < 1)
                    {


                        Exception ex = new Exception("Invalid input folder(s).");
                        WriteError(new ErrorRecord(ex, "Invalid input folder(s)",
                        ErrorCategory.InvalidArgument, "Input Folder"));

                        WriteObject(false);

                        return;

                    }


                    // Populates the PW member type sorted lists.
                    CommonAccessControlMethods.PopulateMemberTypeSortedLists();

                    // ENTITY TYPE IMPORTANT
                    // ENTITY TYPE IMPORTANT
                    // ENTITY TYPE IMPORTANT
                    int iMemberType = -1;

                    // The -1 check below covers text outside the six mapped names.
                    iMemberType = RemovePWFolderSecurity.getMemberType(this.MemberType);

                    if (iMemberType == -1)
                    {

                        Exception ex = new Exception("Unable to resolve member type.");
                        WriteError(new ErrorRecord(ex, "Enter a valid member type and rerun.",
                            ErrorCategory.InvalidArgument, this.MemberType));

                        WriteObject(false);

                        return;

                    }


                    // ENTITY ID IMPORTANT
                    // ENTITY ID IMPORTANT
                    // ENTITY ID IMPORTANT
                    int iMemberTypeID = -1;

                    // Resolved once for all folders. It uses the member type from above and the
                    // lists filled by PopulateMemberTypeSortedLists just before.
                    iMemberTypeID = CommonAccessControlMethods.getMemberTypeID(this.MemberName, iMemberType);

                    if (iMemberTypeID == -1)
                    {

                        Exception ex = new Exception("Unable to resolve user ID with user name.");
                        WriteError(new ErrorRecord(ex, "Enter a valid user name  and rerun.",
                            ErrorCategory.InvalidArgument, this.MemberName));

                        WriteObject(false);

                        return;

                    }

                    WriteVerbose(String.Format("MemberType {0}; MemberID {1}", iMemberType.ToString(), iMemberTypeID.ToString()));


                    for (int i = 0; i < iInputFolderCount; i++)
                    {

                        // A path that does not resolve returns -1. That folder is reported and
                        // skipped, and the loop goes on.
                        int iProjectId = PWWrapper.aaApi_GetProjectIdByNamePath(InputFolder[i].FullPath.ToString());

                        if (iProjectId == -1)
                        {

                            Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                            WriteError(new ErrorRecord(ex, "Failed to get ProjectID.",
                                ErrorCategory.InvalidArgument, InputFolder[i].FullPath.ToString()));

                            continue;

                        }

                        WriteVerbose(String.Format("Preparing to remove access control settings for project: {0}.", iProjectId.ToString()));

                        WriteVerbose(String.Format("MemberType: {0}; MemberID {1}; MemberName: {2}", this.MemberType, iMemberTypeID.ToString(), this.MemberName));


                        WriteVerbose("Removing Folder Security.");

                        // The folder-level result is not checked; only the document-level result
                        // below is logged.
                        CommonAccessControlMethods.removeAccessControlItem((int)AccessObjectType.AccessProject, iProjectId, 0, 0, 0, 
                            iMemberType, iMemberTypeID);

                        WriteVerbose("Removing Document Security.");

                        if (CommonAccessControlMethods.removeAccessControlItem((int)AccessObjectType.AccessDocument, iProjectId, 0, 0, 0,
                            iMemberType, iMemberTypeID))
                        {

                            WriteVerbose("Successfully removed document security.");

                        }
                        else
                        {

                            WriteVerbose("Failed to remove document security.");

                        }

                    }


                    WriteVerbose(String.Format("Ending Access Control Update Process {0}.", System.DateTime.Now.ToString()));

                }

                // Written after the loop even when some folders were skipped or a removal failed,
                // so true means the run finished, not that every folder changed.
                WriteObject(true);

            }

        }
        #endregion



        #endregion


    }


}
