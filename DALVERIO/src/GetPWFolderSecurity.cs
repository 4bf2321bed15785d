/*
 * Reports access control entries for folders given as pipeline input, as a DataTable with one row
 * per user, group or user list permission. ProcessRecord checks for an active datasource and
 * validates each folder path, then calls getProjectInfo. getProjectInfo reads the folder's name,
 * path and applied workflow, and fills the table. GetAccessControlInfo pulls one access control
 * buffer and splits it into three id-to-mask lists, and GetFolderInheritingFrom repeats that
 * lookup up the folder path until some level has entries. Folder rows and document rows are
 * gathered separately, then gathered again for each workflow state when a workflow is applied. The
 * static slProjects list is the state shared between ProcessRecord and getProjectInfo.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Management.Automation;
using System.Data;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Get, "PWFolderSecurity")]
    public class GetPWFolderSecurity : PSCmdlet
    {
        public static SortedList<int, string> slWorkFlowStates = new SortedList<int, string>();
        public static SortedList<string, PWWrapper.ProjectWiseUserList> slPWUserListsByName = new SortedList<string, PWWrapper.ProjectWiseUserList>();

        public static int g_iUL = 3;

        /// <summary>
        /// Starts as a one-element array holding null; because the parameter is mandatory, its
        /// setter replaces the array before ProcessRecord runs.
        /// </summary>
        private CommonTypes.ProjectWiseFolder[] inputFolders = new CommonTypes.ProjectWiseFolder[1];
        #region "Parameters"
        /// <summary>
        /// <para type="description">The folder to report security on</para>
        /// </summary>
        [Parameter(ParameterSetName = "InputFolder", HelpMessage = "Folder to report security on.",
                       Position = 0, Mandatory = true, ValueFromPipeline = true)]
        [ValidateNotNullOrEmpty]
        public CommonTypes.ProjectWiseFolder[] InputFolder
        {
            get { return inputFolders; }
            set { inputFolders = value; }
        }
        #endregion

        /// <summary>
        /// Static, so its contents are shared by all instances of this cmdlet in the session;
        /// getProjectInfo iterates it, so the Clear calls in ProcessRecord decide what gets
        /// reported.
        /// </summary>
        public static SortedList<int, String> slProjects = new SortedList<int, String>();
        public static SortedList<int, int> slProjectsWorkflow = new SortedList<int, int>();

        protected override void ProcessRecord()
        {
            StringBuilder sbCurDSName = new StringBuilder(128);

            // The active datasource name is read into a 128-character buffer; a false result means
            // no active session, and nothing further is attempted.
            if (!PWWrapper.aaApi_GetActiveDatasourceName(sbCurDSName, 128))
            {
                Exception ex = new Exception("Not currently logged into a ProjectWise datasource.");
                WriteError(new ErrorRecord(ex,
                    "Not currently logged into a ProjectWise datasource.", ErrorCategory.NotSpecified,
                                        "ProjectWise Login"));
                return;
            }

            slProjects.Clear();

            int inputFolderCount = inputFolders.Count();
            WriteVerbose(String.Format("{0} input folders.", inputFolderCount.ToString()));
            // A failed path lookup returns from ProcessRecord, so folders later in the same array
            // are not reported.
            for (int i = 0; i < inputFolderCount; i++)
            {
                // The resolved ID only validates the path; -1 means the path was not found.
                int iPID = PWWrapper.aaApi_GetProjectIdByNamePath(inputFolders[i].FullPath.ToString());
                if (iPID == -1)
                {
                    String strError = String.Format("Invalid input folder name '{0}.", inputFolders[i].FullPath.ToString());
                    Exception ex = new Exception(strError);
                    WriteError(new ErrorRecord(ex,
                        "Invalid input folder name. Please verify and try again.",
                            ErrorCategory.InvalidArgument, inputFolders[i].ToString()));
                    return;
                }

                // Each input folder's own ProjectID is used, and the list is cleared first, so each
                // folder's table holds only its own rows.
                slProjects.Clear();
                // A folder whose ProjectID is zero or negative passes validation but produces no
                // table.
                if (inputFolders[i].ProjectID > 0)
                {
                    getProjectInfo(inputFolders[i].ProjectID);
                }
            }     
        }

        /// <summary>
        /// Builds and writes one DataTable for a folder. The project buffer is read for the name
        /// and workflow ID and is freed before any access lookups run.
        /// </summary>
        private void getProjectInfo(int piProjectID)
        {
            IntPtr pwProject = IntPtr.Zero;
            pwProject = PWWrapper.aaApi_SelectProjectDataBuffer(piProjectID);

            // A zero pointer means the project could not be selected, and the method writes
            // nothing.
            if (pwProject == IntPtr.Zero)
                return;

            String sProjectName = PWWrapper.aaApi_DmsDataBufferGetStringProperty(
                pwProject, Convert.ToInt32(PWWrapper.ProjectProperty.ProjectName), 0);

            StringBuilder sbProjectPath = new StringBuilder(256);
            // Builds a backslash-separated path, limited by the 256-character buffer; it fills the
            // FullPath column of every row.
            PWWrapper.aaApi_GetProjectNamePath(piProjectID, false, '\\', sbProjectPath, 256);

            // Add throws if this ID is already in the list; the caller clears the list before
            // each call.
            slProjects.Add(piProjectID, sProjectName);

            SortedList<int, uint> slProjectWorkFlowStates = new SortedList<int, uint>();
            List <PWState> slWorkFlowStatesInOrder = new List<PWState> ();

            //Find the applied workflow
            String sWorkFlowName = string.Empty;
            int iWorkFlowID = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(
                pwProject, Convert.ToInt32(PWWrapper.ProjectProperty.WorkflowId), 0);

            // With no workflow the state list stays empty, and the state section below is skipped.
            if (iWorkFlowID > 0)
            {
                // Resolves the workflow name, which both the ordered-states lookup and every state
                // row need.
                sWorkFlowName = CommonAccessControlMethods.getWorkflowNameByID(iWorkFlowID);

                WriteVerbose(String.Format("Folder '{0}' has a workflow '{1}' applied to it.", sProjectName, sWorkFlowName));

                //Get the workflow states in creation order
                slWorkFlowStatesInOrder = CommonAccessControlMethods.GetWorkflowStatesInOrder(sWorkFlowName);
            }

            // Freed after its last read; the name and workflow ID are already held in managed
            // variables.
            PWWrapper.aaApi_DmsDataBufferFree(pwProject);

            //Create data table for folder security
            DataTable dtPWFolderSecurity = new System.Data.DataTable();
            dtPWFolderSecurity.Columns.Add("ProjectName");
            dtPWFolderSecurity.Columns.Add("Type");
            dtPWFolderSecurity.Columns.Add("Name");
            dtPWFolderSecurity.Columns.Add("SecurityType");
            dtPWFolderSecurity.Columns.Add("Access_Control_Settings");
            dtPWFolderSecurity.Columns.Add("Workflow");
            dtPWFolderSecurity.Columns.Add("State");
            dtPWFolderSecurity.Columns.Add("Inheriting_From");
            dtPWFolderSecurity.Columns.Add("FullPath");

            // Because slProjects is cleared before each call, this loop runs once, for the folder
            // just added.
            foreach (KeyValuePair<int, String> pfolder in slProjects)
            {
                int piKey = pfolder.Key;
                String psKey = pfolder.Value.ToString();

                SortedList<int, uint> slUserAccess = new SortedList<int, uint>();
                SortedList<int, uint> slGroupAccess = new SortedList<int, uint>();
                SortedList<int, uint> slUserListAccess = new SortedList<int, uint>();
                SortedList<int, uint> slDocUserAccess = new SortedList<int, uint>();
                SortedList<int, uint> slDocGroupAccess = new SortedList<int, uint>();
                SortedList<int, uint> slDocUserListAccess = new SortedList<int, uint>();

                String sInheritingFromProject = string.Empty;
                String sInheritingFromDocuments = string.Empty;

                //Top folder security check  
                GetAccessControlInfo(piProjectID, sProjectName, PWWrapper.AccessObjectType.Project,
                    ref slUserAccess, ref slGroupAccess, ref slUserListAccess, 0, 0);

                // The inheritance search runs only when the folder has no direct entries of any
                // kind. Otherwise sInheritingFromProject stays empty, which marks the rows as set
                // on the folder itself.
                if ((slUserAccess.Count == 0) && (slGroupAccess.Count == 0) && (slUserListAccess.Count == 0))
                {
                    int iInheritingPID = GetFolderInheritingFrom(piProjectID, sProjectName, PWWrapper.AccessObjectType.Project,
                    ref slUserAccess, ref slGroupAccess, ref slUserListAccess);
                    // GetFolderInheritingFrom also refills the three lists through ref, so the
                    // loops below write the inherited entries. If no ancestor has entries, the
                    // returned ID is that of the top-level folder, or -1 when the path has no
                    // separator.
                    sInheritingFromProject = PWWrapper.GetProjectNamePath(iInheritingPID);
                }

                //Add Folder Security to table
                foreach (KeyValuePair<int, uint> user in slUserAccess)
                {
                    // Rows for plain permissions pass empty Workflow and State values, which
                    // separates them from per-state rows.
                    addDataRow(ref dtPWFolderSecurity, user.Key, user.Value, sProjectName, "user", "folder", sInheritingFromProject, sbProjectPath.ToString(), string.Empty, string.Empty);
                }


                foreach (KeyValuePair<int, uint> group in slGroupAccess)
                {
                    addDataRow(ref dtPWFolderSecurity, group.Key, group.Value, sProjectName, "group", "folder", sInheritingFromProject, sbProjectPath.ToString(), string.Empty, string.Empty);
                }

                foreach (KeyValuePair<int, uint> userlist in slUserListAccess)
                {
                    addDataRow(ref dtPWFolderSecurity, userlist.Key, userlist.Value, sProjectName, "userlist", "folder", sInheritingFromProject, sbProjectPath.ToString(), string.Empty, string.Empty);
                }

                GetAccessControlInfo(piProjectID, sProjectName, PWWrapper.AccessObjectType.Document,
                    ref slDocUserAccess, ref slDocGroupAccess, ref slDocUserListAccess, 0, 0);

                // Document-level security is resolved the same way as folder-level security but
                // independently, so one can be inherited while the other is set directly.
                if ((slDocUserAccess.Count == 0) && (slDocGroupAccess.Count == 0) && (slDocUserListAccess.Count == 0))
                {
                    int iInheritingPID = GetFolderInheritingFrom(piProjectID, sProjectName, PWWrapper.AccessObjectType.Document,
                    ref slDocUserAccess, ref slDocGroupAccess, ref slDocUserListAccess);
                    sInheritingFromDocuments = PWWrapper.GetProjectNamePath(iInheritingPID);  
                }


                //Add Document Security to table
                foreach (KeyValuePair<int, uint> user in slDocUserAccess)
                {
                    addDataRow(ref dtPWFolderSecurity, user.Key, user.Value, sProjectName, "user", "document", sInheritingFromDocuments, sbProjectPath.ToString(), string.Empty, string.Empty);
                }

                foreach (KeyValuePair<int, uint> group in slDocGroupAccess)
                {
                    addDataRow(ref dtPWFolderSecurity, group.Key, group.Value, sProjectName, "group", "document", sInheritingFromDocuments, sbProjectPath.ToString(), string.Empty, string.Empty);
                }

                foreach (KeyValuePair<int, uint> userlist in slDocUserListAccess)
                {
                    addDataRow(ref dtPWFolderSecurity, userlist.Key, userlist.Value, sProjectName, "userlist", "document", sInheritingFromDocuments, sbProjectPath.ToString(), string.Empty, string.Empty);
                }

                //Only look for workflow states data if there is a workflow applied to folder
                if (iWorkFlowID <= 0)
                    continue;

                #region workflow states
                // Each state makes two extra lookups. A state without entries of its own writes no
                // rows.
                for (int iWFS = 0; iWFS < slWorkFlowStatesInOrder.Count; iWFS ++)
                {
                    // States arrive in workflow creation order, so their rows follow that order
                    // within the table.
                    int iWorkFlowStateID = slWorkFlowStatesInOrder[iWFS].Id;
                    String sWorkFlowStateKey = CommonAccessControlMethods.getStateNameByID(iWorkFlowStateID);

                    //Today, there should be no differences in the project and document level results.
                    //You should not have a document level workflow applied to a part of a project.
                    //The code is written with that assumption.
                    GetAccessControlInfo(piProjectID, sProjectName, PWWrapper.AccessObjectType.Project,
                        ref slUserAccess, ref slGroupAccess, ref slUserListAccess, iWorkFlowID, iWorkFlowStateID);

                    //Add State access to table
                    foreach (KeyValuePair<int, uint> user in slUserAccess)
                    {
                        // State rows reuse the Inheriting_From value computed for the plain
                        // permissions; no ancestor search is made per state.
                        addDataRow(ref dtPWFolderSecurity, user.Key, user.Value, sProjectName, "user", "folder", sInheritingFromProject, sbProjectPath.ToString(), sWorkFlowName, sWorkFlowStateKey);
                    }

                    foreach (KeyValuePair<int, uint> group in slGroupAccess)
                    {
                        addDataRow(ref dtPWFolderSecurity, group.Key, group.Value, sProjectName, "group", "folder", sInheritingFromProject, sbProjectPath.ToString(), sWorkFlowName, sWorkFlowStateKey);
                    }

                    foreach (KeyValuePair<int, uint> userlist in slUserListAccess)
                    {
                        addDataRow(ref dtPWFolderSecurity, userlist.Key, userlist.Value, sProjectName, "userlist", "folder", sInheritingFromProject, sbProjectPath.ToString(), sWorkFlowName, sWorkFlowStateKey);
                    }

                    //Document State Access
                    GetAccessControlInfo(piProjectID, sProjectName, PWWrapper.AccessObjectType.Document,
                        ref slDocUserAccess, ref slDocGroupAccess, ref slDocUserListAccess, iWorkFlowID, iWorkFlowStateID);

                    //Add Document State Access
                    foreach (KeyValuePair<int, uint> user in slDocUserAccess)
                    {
                        addDataRow(ref dtPWFolderSecurity, user.Key, user.Value, sProjectName, "user", "document", sInheritingFromDocuments, sbProjectPath.ToString(), sWorkFlowName, sWorkFlowStateKey);
                    }

                    foreach (KeyValuePair<int, uint> group in slDocGroupAccess)
                    {
                        addDataRow(ref dtPWFolderSecurity, group.Key, group.Value, sProjectName, "group", "document", sInheritingFromDocuments, sbProjectPath.ToString(), sWorkFlowName, sWorkFlowStateKey);
                    }

                    foreach (KeyValuePair<int, uint> userlist in slDocUserListAccess)
                    {
                        addDataRow(ref dtPWFolderSecurity, userlist.Key, userlist.Value, sProjectName, "userlist", "document", sInheritingFromDocuments, sbProjectPath.ToString(), sWorkFlowName, sWorkFlowStateKey);
                    }
                }


                #endregion
            }
            // With enumeration requested, PowerShell emits the table's rows one by one rather than
            // the table object.
            WriteObject(dtPWFolderSecurity, true);
        }

        /// <summary>
        /// Adds one row to the caller's table and turns the numeric key into a name. It selects
        /// that user, group or user list and then reads the name from record 0 of the selection, so
        /// the select call must come before the read.
        /// </summary>
        public static void addDataRow(ref DataTable pDT, int piKey, uint piValue, String psProjectName, String psType, String psItemType, String psInheritedFrom, String psFullPath, String psWorkflowName, String psWorkflowStateName)
        {
            //Create data row and add to data table
            System.Data.DataRow dr = pDT.NewRow();
            String sName = string.Empty;
            // Any other type string leaves Name empty; the callers shown pass only "user", "group"
            // or "userlist".
            switch (psType)
            {
                case "user":
                    PWWrapper.aaApi_SelectUser(piKey);
                    sName = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.UserName, 0);
                    break;
                case "group":
                    PWWrapper.aaApi_SelectGroup(piKey);
                    sName = PWWrapper.aaApi_GetGroupStringProperty(PWWrapper.GroupProperty.GroupName, 0);
                    break;
                case "userlist":
                    PWWrapper.aaApi_SelectUserList(piKey);
                    sName = PWWrapper.aaApi_GetUserListStringProperty(PWWrapper.UserListProperty.UserListName, 0);
                    break;
            }

            uint uiValue = piValue;

            dr["ProjectName"] = psProjectName;
            dr["Type"] = psType;
            dr["Name"] = sName;
            dr["SecurityType"] = psItemType;
            // The mask is written as decimal text; a mask of 0x0F becomes "15".
            dr["Access_Control_Settings"] = uiValue.ToString();
            dr["Workflow"] = psWorkflowName;
            dr["State"] = psWorkflowStateName;            
            dr["Inheriting_From"] = psInheritedFrom;
            dr["FullPath"] = psFullPath;
            
            pDT.Rows.Add(dr);
        }

        /// <summary>
        /// Fills three sorted lists that map an id to its permission mask, for one object type
        /// (folder or document) of a project, optionally for one workflow state. Results come back
        /// through the ref parameters, which are replaced rather than appended to.
        /// </summary>
        public static void GetAccessControlInfo(int piProjectID, String psProjectName, PWWrapper.AccessObjectType pwAccessObjectType, 
            ref SortedList<int, uint> slUserAccess, ref SortedList<int, uint> slGroupAccess, ref SortedList<int, uint> slUserListAccess, int iWorkflowID, int iWorkflowStateID)
        {
            // Uses every selection flag except ReadAll. A workflow and state of 0 and 0 select the
            // plain, non-workflow permissions. The lists are emptied first, so a lookup that finds
            // nothing leaves them empty.
            slUserAccess = new SortedList<int, uint>();
            slGroupAccess = new SortedList<int, uint>();
            slUserListAccess = new SortedList<int, uint>();
            IntPtr pwAccessControl = PWWrapper.aaApi_SelectAccessControlDataBuffer((PWWrapper.AccessControlSelectionFlags.All ^ PWWrapper.AccessControlSelectionFlags.ReadAll), 
                pwAccessObjectType, piProjectID, 0, iWorkflowID, iWorkflowStateID, PWWrapper.AccessMaskFlags.Regular);

            // On a zero pointer or an empty count, the caller receives the three empty lists
            // created above.
            if (pwAccessControl == IntPtr.Zero)
                return;

            int iACCount = PWWrapper.aaApi_DmsDataBufferGetCount(pwAccessControl);

            if (iACCount < 1)
            {
                // Freed on the empty path too, because the buffer was allocated.
                PWWrapper.aaApi_DmsDataBufferFree(pwAccessControl);
                return;
            }

            SortedList<int, uint> slUA = new SortedList<int, uint>();
            SortedList<int, uint> slGA = new SortedList<int, uint>();
            SortedList<int, uint> slUL = new SortedList<int, uint>();
            for (int i = 0; i < iACCount; i++)
            {
                int iNameType = -1;
                // Column 6 of each entry picks the target list: 1 goes to users, 2 to groups and 3
                // to user lists; any other value is dropped. Column 7 supplies the key and column
                // 8 the mask.
                int iUGL = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(
                    pwAccessControl, 6, i);

                if (iUGL == 1)
                {
                    iNameType = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(
                        pwAccessControl, 7, i);

                    uint iACPermissions = (uint)PWWrapper.aaApi_DmsDataBufferGetNumericProperty(
                        pwAccessControl, 8, i);

                    // SortedList.Add throws ArgumentException if the same id appears twice for one
                    // kind in a single buffer.
                    slUA.Add(iNameType, iACPermissions);
                }

                if (iUGL == 2)
                {
                    iNameType = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(
                        pwAccessControl, 7, i);

                    uint iACPermissions = (uint)PWWrapper.aaApi_DmsDataBufferGetNumericProperty(
                        pwAccessControl, 8, i);

                    slGA.Add(iNameType, iACPermissions);
                }

                if (iUGL == 3)
                {
                    iNameType = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(
                        pwAccessControl, 7, i);

                    uint iACPermissions = (uint) PWWrapper.aaApi_DmsDataBufferGetNumericProperty(
                        pwAccessControl, 8, i);

                    slUL.Add(iNameType, iACPermissions);
                }
            }

            // Freed after all entries are read and before the lists are handed back.
            PWWrapper.aaApi_DmsDataBufferFree(pwAccessControl);

            // Assigned only after the loop completes; entries are kept in ascending id order.
            slUserAccess = slUA;
            slGroupAccess = slGA;
            slUserListAccess = slUL;
        }

        /// <summary>
        /// Walks from the folder's parent toward the root, running a plain permission lookup at
        /// each level, and returns the ID of the first level that has any entries. The three lists
        /// end up holding that level's entries, or the empty lists of the last level checked.
        /// </summary>
        public static int GetFolderInheritingFrom(int piProjectID, String psProjectName, PWWrapper.AccessObjectType pwAccessObjectType, 
            ref SortedList<int, uint> slUserAccess, ref SortedList<int, uint> slGroupAccess, ref SortedList<int, uint> slUserListAccess)
        {
            int pProject = PWWrapper.aaApi_SelectProject(piProjectID);

            StringBuilder sbProjectPath = new StringBuilder(256);
            PWWrapper.aaApi_GetProjectNamePath(piProjectID, false, '\\', sbProjectPath, 256);
            String[] sProjectPathAsList = sbProjectPath.ToString().Split('\\');

            int iReturn = -1;
            String subFolderPath = sbProjectPath.ToString();
            //Get the number of layers in the folder path
            int iMyLayerCount = sProjectPathAsList.Count() - 1;
            String sInheritingFrom = string.Empty;

            for (int i = 0; i < iMyLayerCount; i++)
            {
                int index = subFolderPath.LastIndexOf('\\');
                subFolderPath = subFolderPath.Substring(0, index);

                iReturn = PWWrapper.aaApi_GetProjectIdByNamePath(subFolderPath);

                GetAccessControlInfo(iReturn, psProjectName, pwAccessObjectType, ref slUserAccess, ref slGroupAccess, ref slUserListAccess, 0, 0);

                // Stops at the nearest ancestor with entries of any kind; levels above it are not
                // checked.
                if (slUserAccess.Count > 0 || slGroupAccess.Count > 0 || slUserListAccess.Count > 0)
                    break;
            }

            return iReturn;
        }



    }
}
