/*
 * Updates access control on ProjectWise folders from PowerShell, once a data source session is
 * active. For each pipeline record, ProcessRecord resolves the member type, one folder mask and
 * one document mask (from MemberAccess or from a Role's fixed pair), and the workflow and state
 * IDs. Then, per input folder, it calls ProjectHasAccessControlItems, which refills shared static
 * sorted lists and a DataTable with the folder's current entries. For each member name, those
 * lists decide whether to modify an existing project and category entry or to assign a new one.
 * Three instance fields carry the switch values between both methods, and EndProcessing clears
 * them. Each record writes true or false, except on the early returns.
 */
using static DALVERIO.CommonTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Management.Automation;
using static PWWrapper.PWWrapper;

namespace DALVERIO
{
    /// <summary>
    /// Cmdlet that grants or changes folder and document access rights for named members on each
    /// input folder. Switch values are kept in fields of the instance, so they hold for one call.
    /// </summary>
    [Cmdlet(VerbsData.Update, "PWFolderSecurity")]
    public class UpdatePWFolderSecurity : PSCmdlet
    {
        /// <summary>
        /// Starts as a one-element array holding null; because InputFolder is mandatory, binding
        /// always replaces it before ProcessRecord reads it.
        /// </summary>
        private ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];

        /// <summary>
        /// ProcessRecord walks the whole bound array, so one record can carry several folders, and
        /// each pipeline item triggers its own pass.
        /// </summary>
        [Parameter(ParameterSetName = "InputFolder", HelpMessage = "InputFolder is the folder Path/Name being passed to get security information.", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseFolder[] InputFolder
        {
            get { return inputFolders; }
            set { inputFolders = value; }
        }

        /// <summary>
        /// The chosen string goes to getMemberTypeID, and the resulting ID is used both to look up
        /// each member and to match entries already stored on the folder.
        /// </summary>
        [ValidateSet("u", "user", "g", "group", "ul", "userlist")]
        [Parameter(Mandatory = true, Position = 1)]
        public string MemberType { get; set; }

        /// <summary>
        /// Each name is resolved separately with the member type; a name that resolves to -1 is
        /// reported and skipped, and the other names still run.
        /// </summary>
        [Parameter(Mandatory = true, Position = 2)]
        public string[] MemberName { get; set; }

        /// <summary>
        /// All values are combined by getAccessMaskValue into one mask, and the same mask is used
        /// for both folder and document security; when Role is given, its fixed masks replace this
        /// result.
        /// </summary>
        [Parameter(Mandatory = false, Position = 3)]
        public string[] MemberAccess { get; set; }

        /// <summary>
        /// A non-empty Role overrides any MemberAccess mask and turns on both FolderSecurity and
        /// DocumentSecurity.
        /// </summary>
        [ValidateSet("Project Administrator", "Project Leader", "Project Team Member", "Project Observer", "No Access")]
        [Parameter(Mandatory = false, Position = 4)]
        public string Role { get; set; }

        /// <summary>
        /// The backing field is also read by ProjectHasAccessControlItems.
        /// </summary>
        [Parameter()]
        public SwitchParameter FolderSecurity
        {
            get { return g_bFolderSecurity; }
            set { g_bFolderSecurity = value; }
        }

        /// <summary>
        /// The backing field also decides whether ProjectHasAccessControlItems reads category
        /// entries and whether ProcessRecord writes them.
        /// </summary>
        [Parameter()]
        public SwitchParameter DocumentSecurity
        {
            get { return g_bDocumentSecurity; }
            set { g_bDocumentSecurity = value; }
        }

        /// <summary>
        /// Left null means workflow ID 0, so entries are read and written without a workflow.
        /// </summary>
        [Parameter(Mandatory = false)]
        public string WorkFlowName { get; set; }

        /// <summary>
        /// "default" in any letter case maps to state ID 0; a state name must be given whenever a
        /// workflow is given.
        /// </summary>
        [Parameter(Mandatory = false)]
        public string StateName { get; set; }

        /// <summary>
        /// Backing field; ProjectHasAccessControlItems reads it to decide whether to fall
        /// back to inherited entries.
        /// </summary>
        [Parameter()]
        public SwitchParameter IncludeInheritance
        {
            get { return bIncludeInheritance; }
            set { bIncludeInheritance = value; }
        }

        /// <summary>
        /// Validation runs first and stops the record with an error (plus false for argument
        /// errors) before any folder is touched; the per-folder and per-member work then reports
        /// failures one by one and keeps going.
        /// </summary>
        protected override void ProcessRecord()
        {
            StringBuilder s = new StringBuilder(128);
            // The wrapper fills the 128-character builder with the data source name; false means
            // no active session, so the record ends with only an error and no boolean output.
            if (!PWWrapper.aaApi_GetActiveDatasourceName(s, 128))
            {
                Exception e = new Exception("Not currently logged into a ProjectWise datasource.");
                WriteError(new ErrorRecord(e, "Not currently logged into a ProjectWise datasource.", ErrorCategory.AuthenticationError, "ProjectWise Login"));
                return;
            }

            // InputFolder is the only named parameter set, so this branch holds all the work.
            if (ParameterSetName == "InputFolder")
            {
                WriteVerbose(string.Format("Starting Access Control Update Process {0}.", DateTime.Now.ToString()));

                // Must run before getMemberTypeID and getMemberID, which look members up in the
                // lists it fills.
                CommonAccessControlMethods.PopulateMemberTypeSortedLists();

                // Get a list of user lists.
                slPWUserListsByName = PWWrapper.GetUserListsByName();

                // Count() on an array gives its length; it also bounds the folder loop below.
                int iNumberOfFolders = InputFolder.Count();
                WriteVerbose(string.Format("{0} input folders.", iNumberOfFolders.ToString()));

                //Get MemberType value
                int memberTypeValue = CommonAccessControlMethods.getMemberTypeID(MemberType);
                WriteVerbose(string.Format("MemberType: {0}", MemberType));

                // -1 marks "no mask yet"; the check after the Role block turns a remaining -1 on
                // an enabled switch into an error.
                int iFolderAccessControlAccessMaskValue = -1;
                int iDocumentAccessControlAccessMaskValue = -1;
                try
                {
                    if (MemberAccess != null)
                    {
                        if (g_bFolderSecurity)
                        {
                            // An empty MemberAccess array yields -1 and therefore the throw below.
                            // Both switches compute from the same array, so the two masks end up
                            // equal.
                            iFolderAccessControlAccessMaskValue = MemberAccess.Count() > 0 ? CommonAccessControlMethods.getAccessMaskValue(MemberAccess) : -1;
                            if (iFolderAccessControlAccessMaskValue == -1)
                            {
                                throw new IndexOutOfRangeException("Invalid folder security access mask value. Please verify and try again.");
                            }
                        }

                        if (g_bDocumentSecurity)
                        {
                            iDocumentAccessControlAccessMaskValue = MemberAccess.Count() > 0 ? CommonAccessControlMethods.getAccessMaskValue(MemberAccess) : -1;
                            if (iDocumentAccessControlAccessMaskValue == -1)
                            {
                                throw new IndexOutOfRangeException("Invalid document security access mask value. Please verify and try again.");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteError(new ErrorRecord(ex, "Failed to obtain access control mask value. Please verify and try again.", ErrorCategory.InvalidArgument, "MaskValue"));
                    WriteObject(false);
                    return;
                }

                // Only the folder mask is logged, even when only document security was requested.
                WriteVerbose(string.Format("AccessMaskValue: {0}", iFolderAccessControlAccessMaskValue.ToString()));

                //We can only have a value if "Role" was passed.
                if (!string.IsNullOrEmpty(Role))
                {
                    // ValidateSet accepts any letter case, so the value is lowered before being
                    // matched against these lowercase cases.
                    switch (Role.ToLower())
                    {
                        case "project administrator":
                            // Each role sets its own folder mask and document mask pair, and these
                            // numbers are written to the entries unchanged.
                            iFolderAccessControlAccessMaskValue = 65535;
                            iDocumentAccessControlAccessMaskValue = 65535;
                            break;

                        case "project leader":
                            iFolderAccessControlAccessMaskValue = 102;
                            iDocumentAccessControlAccessMaskValue = 382;
                            break;

                        case "project team member":
                            iFolderAccessControlAccessMaskValue = 38;
                            iDocumentAccessControlAccessMaskValue = 318;
                            break;

                        case "project observer":
                            iFolderAccessControlAccessMaskValue = 4;
                            iDocumentAccessControlAccessMaskValue = 20;
                            break;

                        case "no access":
                            iFolderAccessControlAccessMaskValue = 0;
                            iDocumentAccessControlAccessMaskValue = 0;
                            break;

                        // Only the folder mask is reset here. Because both switches are forced on
                        // just below, the mask check that follows still rejects this case.
                        default:
                            iFolderAccessControlAccessMaskValue = -1;
                            break;
                    }
                    // These fields persist until EndProcessing, so later pipeline records in the
                    // same call also run with both switches on, even if they were not given.
                    g_bFolderSecurity = true;
                    g_bDocumentSecurity = true;
                }

                // Without MemberAccess or a known Role no mask was set, and -1 would grant every right.
                if ((g_bFolderSecurity && iFolderAccessControlAccessMaskValue == -1) || (g_bDocumentSecurity && iDocumentAccessControlAccessMaskValue == -1))
                {
                    Exception e = new Exception("No access mask value. Please give MemberAccess or a valid Role.");
                    WriteError(new ErrorRecord(e, "No access mask value. Please verify and try again.", ErrorCategory.InvalidArgument, "MaskValue"));
                    WriteObject(false);
                    return;
                }

                //Workflow ID value
                int workflowIdValue = 0;
                if (WorkFlowName != null)
                {
                    // A return of -1 means the name did not resolve; 0 stays the "no workflow"
                    // value passed to every read and write.
                    workflowIdValue = CommonAccessControlMethods.getWorkflowIDByName(WorkFlowName);
                    if (workflowIdValue == -1)
                    {
                        Exception e = new Exception("Invalid workflow name provided.");
                        WriteError(new ErrorRecord(e, "Invalid workflow name provided. Please verify and try again.", ErrorCategory.InvalidArgument, WorkFlowName));
                        WriteObject(false);
                        return;
                    }
                }

                //State ID value
                int stateIdValue = 0;
                if (StateName != null)
                {
                    // Leaving the ID at 0 for "default" selects the entries that have no specific
                    // state.
                    if (!StateName.ToLower().Equals("default"))
                    {
                        stateIdValue = CommonAccessControlMethods.getStateIDByName(StateName);
                    }

                    // Only the lookup can produce -1, because the "default" path keeps 0.
                    if (stateIdValue == -1)
                    {
                        Exception e = new Exception("Invalid state name provided.");
                        WriteError(new ErrorRecord(e, "Invalid state name provided. Please verify and try again.", ErrorCategory.InvalidArgument, StateName));
                        WriteObject(false);
                        return;
                    }
                }
                for (int i = 0; i < iNumberOfFolders; i++)
                {
                    // A -1 ID ends the whole record at this folder with only an error: later
                    // folders are not processed and no boolean is written.
                    int projectId = PWWrapper.aaApi_GetProjectIdByNamePath(InputFolder[i].FullPath.ToString());
                    if (projectId == -1)
                    {
                        string sErrorMessage = string.Format("Invalid input folder name '{0}.", InputFolder[i].FullPath.ToString());
                        Exception e = new Exception(sErrorMessage);
                        WriteError(new ErrorRecord(e, "Invalid input folder name. Please verify and try again.", ErrorCategory.InvalidData, InputFolder[i].ToString()));
                        return;
                    }

                    string path = InputFolder[i].ToString().ToUpper();
                    bool bDoesProjectHaveAccessControlItems = false;
                    // Placeholder only; ProjectHasAccessControlItems replaces it through the ref
                    // argument with the table it built.
                    DataTable dtInheritedAccessControl = new DataTable();

                    if (workflowIdValue != 0)   // Workflow is provided; MUST have workflow ID and State ID
                    {
                        // stateIdValue is 0 whenever StateName is null, so this fires exactly when
                        // a workflow was given without a state. It depends only on parameters, so
                        // it stops the record at the first folder.
                        if (stateIdValue == 0 && StateName == null)
                        {
                            Exception e = new Exception("A state name is required when a workflow is provided.");
                            WriteError(new ErrorRecord(e, "Invalid state name provided. Please verify and try again.", ErrorCategory.InvalidData, StateName));
                            return;
                        }
                        // Must run before the member loop, since it refills the static lists that
                        // the loop searches for this folder, filtered by the workflow and state.
                        bDoesProjectHaveAccessControlItems = ProjectHasAccessControlItems(projectId, workflowIdValue, stateIdValue, ref dtInheritedAccessControl);
                    }
                    else
                    {
                        bDoesProjectHaveAccessControlItems = ProjectHasAccessControlItems(projectId, 0, 0, ref dtInheritedAccessControl);
                    }

                    // Counts member names, not folders; it bounds the inner loop.
                    int iNumFoldersArrayLength = MemberName.Count();

                    for (int j = 0; j < iNumFoldersArrayLength; j++)
                    {
                        bool bAlreadyApplied = false;
                        WriteVerbose(string.Format("MemberName: {0}", MemberName[j].ToString().ToUpper()));
                        // Uses the member type ID resolved once above, so every name in one call
                        // is looked up as the same kind of member.
                        int iMemberID = CommonAccessControlMethods.getMemberID(MemberName[j].ToString(), memberTypeValue);
                        if (iMemberID == -1)
                        {
                            Exception e = new Exception(string.Format("Failed to get MemberID for \"{0}\"", MemberName[j].ToString().ToUpper()));
                            WriteError(new ErrorRecord(e, "Unable to obtain Member ID. Please verify and try again", ErrorCategory.InvalidData, MemberName));
                            continue;
                        }
                        WriteVerbose(string.Format("--MemberID: {0}", iMemberID.ToString()));

                        //If there are any security items assigned, we then need to check to see if the items are the same.
                        //If the security items are different, we need to update them, else, the assignment has already been made.
                        if (bDoesProjectHaveAccessControlItems)
                        {
                            // The three project lists share their keys (buffer row indexes), so
                            // one key gives the type, ID and mask of a single entry. Only the
                            // folder lists are searched, and the comparison uses the folder mask.
                            foreach (KeyValuePair<int, int> kpAccessControlItem in slProjectIndexMemberType)
                            {
                                if (kpAccessControlItem.Value == memberTypeValue)
                                {
                                    int iMemberId = -1;
                                    int iAccessMask = -1;

                                    // The lists are filled together under the same key, so this
                                    // lookup finds the member ID of the entry whose type just
                                    // matched.
                                    slProjectIndexMemberID.TryGetValue(kpAccessControlItem.Key, out iMemberId);
                                    if (iMemberID == iMemberId)
                                    {
                                        slProjectIndexAccessMask.TryGetValue(kpAccessControlItem.Key, out iAccessMask);
                                        WriteVerbose(string.Format("Member {0} (ID: {2}) found; Access Mask: {1}", MemberName[j].ToString().ToUpper(), iAccessMask.ToString(), iMemberID.ToString()));
                                        // The flag is set only when the member already has an
                                        // entry whose mask differs from the new folder mask. For
                                        // example, a stored 4 against a Role mask of 38 sends
                                        // control to the modify branch.
                                        if (iAccessMask != iFolderAccessControlAccessMaskValue)
                                        {
                                            bAlreadyApplied = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if (bAlreadyApplied)
                        {
                            //Need to cancel current operation and just modify the security items.
                            if (g_bFolderSecurity)
                            {
                                // Folder rights use the project object type with the folder's ID
                                // and a second ID of 0. The mask cast cannot see -1 here, because
                                // the mask check returns early whenever an enabled switch still
                                // has -1.
                                if (CommonAccessControlMethods.modifyAccessControlItem((int)PWWrapper.AccessObjectType.eACCESSOBJ_PROJECT, projectId, 0, workflowIdValue, stateIdValue, memberTypeValue, iMemberID, (uint)iFolderAccessControlAccessMaskValue))
                                {
                                    WriteVerbose(string.Format("Successfully updated folder access control."));
                                }
                                else
                                {
                                    Exception e = new Exception("Failed to update folder access control.");
                                    WriteError(new ErrorRecord(e, "Failed to update folder access control.", ErrorCategory.InvalidData, ""));
                                }
                            }

                            if (g_bDocumentSecurity)
                            {
                                // Document rights use the category object type on the same folder,
                                // with the separate document mask.
                                if (CommonAccessControlMethods.modifyAccessControlItem((int)PWWrapper.AccessObjectType.eACCESSOBJ_CATEGORY, projectId, 0, workflowIdValue, stateIdValue, memberTypeValue, iMemberID, (uint)iDocumentAccessControlAccessMaskValue))
                                {
                                    WriteVerbose(string.Format("----Successfully updated document access control."));
                                }
                                else
                                {
                                    Exception e = new Exception("Failed to update document access control.");
                                    WriteError(new ErrorRecord(e, "Failed to update document access control.", ErrorCategory.InvalidData, ""));
                                }
                            }
                        }
                        else
                        {
                            /* Assigning access control that does not exist */
                            if (g_bFolderSecurity)
                            {
                                // Assigns a new entry with the same arguments the modify branch
                                // would use; a failure is reported and the loop moves on.
                                if (CommonAccessControlMethods.assignAccessControlItem((int)PWWrapper.AccessObjectType.eACCESSOBJ_PROJECT, projectId, 0, workflowIdValue, stateIdValue, memberTypeValue, iMemberID, (uint)iFolderAccessControlAccessMaskValue))
                                {
                                    WriteVerbose(string.Format("----Successfully added folder access control."));
                                }
                                else
                                {
                                    Exception e = new Exception("Failed to add folder access control.");
                                    WriteError(new ErrorRecord(e, "Failed to add folder access control.", ErrorCategory.InvalidData, ""));
                                }
                            }

                            if (g_bDocumentSecurity)
                            {
                                if (CommonAccessControlMethods.assignAccessControlItem((int)PWWrapper.AccessObjectType.eACCESSOBJ_CATEGORY, projectId, 0, workflowIdValue, stateIdValue, memberTypeValue, iMemberID, (uint)iDocumentAccessControlAccessMaskValue))
                                {
                                    WriteVerbose(string.Format("----Successfully added document access control."));
                                }
                                else
                                {
                                    Exception e = new Exception("Failed to add document access control.");
                                    WriteError(new ErrorRecord(e, "Failed to add document access control.", ErrorCategory.InvalidData, ""));
                                }
                            }
                        }

                        if (bIncludeInheritance)
                        {
                            // The rows are whatever ProjectHasAccessControlItems read: direct
                            // entries, or the inherited selection when no direct buffer came back.
                            // This sits inside the member loop, so the rows are applied again for
                            // each member name.
                            foreach (DataRow dr in dtInheritedAccessControl.Rows)
                            {
                                // The table's columns were created without a type, so they hold
                                // strings and each value is converted back to int. Every column
                                // was filled before the row was added, so each value is numeric.
                                string sObjectType = dr["ObjectType"].ToString();
                                int iObjectType = Convert.ToInt32(sObjectType);
                                string sMemberType = dr["MemberType"].ToString();
                                int iMemberType = Convert.ToInt32(sMemberType);
                                string sMemberID = dr["MemberID"].ToString();
                                int iMemberID2 = Convert.ToInt32(sMemberID);
                                string sAccessMask = dr["AccessMask"].ToString();
                                int iAccessMask = Convert.ToInt32(sAccessMask);
                                string sWorkflowID = dr["WorkflowID"].ToString();
                                int iWorkflowID = Convert.ToInt32(sWorkflowID);
                                string sStateID = dr["StateID"].ToString();
                                int iStateID = Convert.ToInt32(sStateID);

                                // Only rows of the project object type are reapplied, and only
                                // while folder security is on. Each row keeps its own workflow,
                                // state, member and mask, and is written onto this folder's
                                // project ID.
                                if (g_bFolderSecurity && iObjectType == (int)PWWrapper.AccessObjectType.eACCESSOBJ_PROJECT)
                                {
                                    if (CommonAccessControlMethods.assignAccessControlItem((int)PWWrapper.AccessObjectType.eACCESSOBJ_PROJECT, projectId, 0, iWorkflowID, iStateID, iMemberType, iMemberID2, (uint)iAccessMask))
                                    {
                                        WriteVerbose(string.Format("----Successfully added inherited folder access control."));
                                    }
                                    else
                                    {
                                        Exception e = new Exception("Failed to add inherited folder access control.");
                                        WriteError(new ErrorRecord(e, "Failed to add inherited folder access control.", ErrorCategory.InvalidData, ""));
                                    }
                                }

                                // Same as the folder case, but limited to category rows and the
                                // document switch.
                                if (g_bDocumentSecurity && iObjectType == (int)PWWrapper.AccessObjectType.eACCESSOBJ_CATEGORY)
                                {
                                    if (CommonAccessControlMethods.assignAccessControlItem((int)PWWrapper.AccessObjectType.eACCESSOBJ_CATEGORY, projectId, 0, iWorkflowID, iStateID, iMemberType, iMemberID2, (uint)iAccessMask))
                                    {
                                        WriteVerbose(string.Format("----Successfully added inherited document access control."));
                                    }
                                    else
                                    {
                                        Exception e = new Exception("Failed to add inherited document access control.");
                                        WriteError(new ErrorRecord(e, "Failed to add inherited document access control.", ErrorCategory.InvalidData, ""));
                                    }
                                }
                            }
                        }
                    }
                }

                WriteVerbose(string.Format($@"Ending Access Control Update Process {DateTime.Now.ToString()}."));
                // True is written even if some member lookups or assignments reported errors along
                // the way.
                WriteObject(true);
            }
        }

        /// <summary>
        /// Runs once after all pipeline records, clearing the switches, including any that a Role
        /// turned on during ProcessRecord.
        /// </summary>
        protected override void EndProcessing()
        {
            /* Sets the security booleans back once the run ends */
            g_bFolderSecurity = false;
            g_bDocumentSecurity = false;
            bIncludeInheritance = false;
        }

        #region Helper Methods

        /// <summary>
        /// Refills the six static lists and builds a table of the folder's current entries. Folder
        /// (project) entries are read first, then document (category) entries, each only when its
        /// switch is on. The result is true if any entry read has a workflow ID above 0.
        /// </summary>
        public bool ProjectHasAccessControlItems(int iProjectId, int iWorkflowId, int iStateId, ref DataTable dtInheritedAccessControl)
        {
            bool bDoesProjectHaveAccessControlItems = false;
            bool bHasAccessControlItems = false;
            // The lists are static and their keys are buffer row indexes starting at 0 on every
            // call, so clearing them first keeps SortedList.Add from throwing on keys left over
            // from the previous folder.
            slProjectIndexMemberType.Clear();
            slProjectIndexMemberID.Clear();
            slProjectIndexAccessMask.Clear();

            slDocumentIndexMemberType.Clear();
            slDocumentIndexMemberID.Clear();
            slDocumentIndexAccessMask.Clear();

            // The columns get no data type, so the stored ints become strings; ProcessRecord
            // converts them back.
            DataTable dt = new DataTable();

            dt.Columns.Add("ObjectType");
            dt.Columns.Add("MemberType");
            dt.Columns.Add("MemberID");
            dt.Columns.Add("AccessMask");
            dt.Columns.Add("WorkflowID");
            dt.Columns.Add("StateID");

            // Used only as the fallback selection: all members including inherited entries, where
            // the first select asks for direct entries only.
            AccessControlSelectionFlags sel = AccessControlSelectionFlags.eACCESSCTRLSELECT_INCLUDEINHERITED | AccessControlSelectionFlags.eACCESSCTRLSELECT_ALLMEMBERS;

            if (g_bFolderSecurity)
            {
                // Inherited entries are requested only when the direct select returns a zero
                // pointer and IncludeInheritance is set; otherwise a zero pointer means nothing is
                // read for folders.
                IntPtr selectBufferFolderSecurity = PWWrapper.aaApi_SelectAccessControlDataBuffer(AccessControlSelectionFlags.eACCESSCTRLSELECT_DIRECT | AccessControlSelectionFlags.eACCESSCTRLSELECT_ALLMEMBERS, AccessObjectType.eACCESSOBJ_PROJECT, iProjectId, 0, iWorkflowId, iStateId, 0);
                if (selectBufferFolderSecurity == IntPtr.Zero && bIncludeInheritance)
                {
                    selectBufferFolderSecurity = PWWrapper.aaApi_SelectAccessControlDataBuffer(sel, AccessObjectType.eACCESSOBJ_PROJECT, iProjectId, 0, iWorkflowId, iStateId, 0);
                }

                if (selectBufferFolderSecurity != IntPtr.Zero)
                {
                    int iFolderBufCount = PWWrapper.aaApi_DmsDataBufferGetCount(selectBufferFolderSecurity);

                    if (iFolderBufCount > 0)
                    {
                        for (int kk = 0; kk < iFolderBufCount; kk++)
                        {
                            DataRow dr = dt.NewRow();

                            // {AccessObjectProperty} items
                            int objectId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(selectBufferFolderSecurity, Convert.ToInt32(AccessObjectProperty.eACCESSOBJPROP_OBJTYPE), kk);
                            // A row with object type 0 goes into neither the table nor the lists.
                            // The index kk still advances, so list keys can have gaps.
                            if (objectId != 0)
                            {
                                dr["ObjectType"] = objectId;
                            }
                            else
                            {
                                continue;
                            }
                            int accessMask = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(selectBufferFolderSecurity, Convert.ToInt32(AccessObjectProperty.eACCESSOBJPROP_ACCESSMASK), kk);
                            dr["AccessMask"] = accessMask;
                            int memberID = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(selectBufferFolderSecurity, Convert.ToInt32(AccessObjectProperty.eACCESSOBJPROP_MEMBERID), kk);
                            dr["MemberID"] = memberID;
                            int membertype = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(selectBufferFolderSecurity, Convert.ToInt32(AccessObjectProperty.eACCESSOBJPROP_MEMBERTYPE), kk);
                            dr["MemberType"] = membertype;
                            int workflowId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(selectBufferFolderSecurity, Convert.ToInt32(AccessObjectProperty.eACCESSOBJPROP_WORKFLOW), kk);
                            dr["WorkflowID"] = workflowId;
                            int stateId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(selectBufferFolderSecurity, Convert.ToInt32(AccessObjectProperty.eACCESSOBJPROP_STATE), kk);
                            dr["StateID"] = stateId;
                            dt.Rows.Add(dr);

                            // Every read row goes into the table, but only rows with a workflow ID
                            // above 0 are indexed and count toward the result. For example, rows
                            // with workflow IDs 0 and 5 give two table rows, list key 1 only, and
                            // a return of true.
                            if (workflowId > 0)
                            {
                                slProjectIndexMemberType.Add(kk, membertype);
                                slProjectIndexMemberID.Add(kk, memberID);
                                slProjectIndexAccessMask.Add(kk, accessMask);

                                bDoesProjectHaveAccessControlItems = true;
                                bHasAccessControlItems = true;
                            }
                        }
                    }
                    // The buffer is freed only on this path, after all rows have been read, so
                    // none of its values are used after the free.
                    PWWrapper.aaApi_DmsDataBufferFree(selectBufferFolderSecurity);
                }
                else
                {
                    WriteVerbose(string.Format($"--No project access control items applied."));
                }

                // Also true when a buffer came back but none of its rows had a workflow, so the
                // message can appear twice when no buffer was returned.
                if (!bHasAccessControlItems)
                {
                    WriteVerbose(string.Format($"--No project access control items applied."));
                }
            }

            if (g_bDocumentSecurity)
            {
                IntPtr selectBufferDocumentSecurity = PWWrapper.aaApi_SelectAccessControlDataBuffer(AccessControlSelectionFlags.eACCESSCTRLSELECT_DIRECT | AccessControlSelectionFlags.eACCESSCTRLSELECT_ALLMEMBERS, AccessObjectType.eACCESSOBJ_CATEGORY, iProjectId, 0, iWorkflowId, iStateId, 0);
                if (selectBufferDocumentSecurity == IntPtr.Zero && bIncludeInheritance)
                {
                    selectBufferDocumentSecurity = PWWrapper.aaApi_SelectAccessControlDataBuffer(sel, AccessObjectType.eACCESSOBJ_CATEGORY, iProjectId, 0, iWorkflowId, iStateId, 0);
                }

                // Reset so the document message reflects only document rows, while
                // bDoesProjectHaveAccessControlItems keeps any folder result.
                bHasAccessControlItems = false;
                if (selectBufferDocumentSecurity != IntPtr.Zero)
                {
                    int iDocBufCount = PWWrapper.aaApi_DmsDataBufferGetCount(selectBufferDocumentSecurity);
                    if (iDocBufCount > 0)
                    {
                        for (int kk = 0; kk < iDocBufCount; kk++)
                        {
                            // Rows go into the same table as the folder rows; their ObjectType
                            // value is what lets ProcessRecord tell them apart.
                            DataRow dr = dt.NewRow();

                            int objectId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(selectBufferDocumentSecurity, Convert.ToInt32(AccessObjectProperty.eACCESSOBJPROP_OBJTYPE), kk);
                            if (objectId != 0)
                            {
                                dr["ObjectType"] = objectId;
                            }
                            else
                            {
                                continue;
                            }
                            int accessMask = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(selectBufferDocumentSecurity, Convert.ToInt32(AccessObjectProperty.eACCESSOBJPROP_ACCESSMASK), kk);
                            dr["AccessMask"] = accessMask;
                            int memberID = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(selectBufferDocumentSecurity, Convert.ToInt32(AccessObjectProperty.eACCESSOBJPROP_MEMBERID), kk);
                            dr["MemberID"] = memberID;
                            int membertype = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(selectBufferDocumentSecurity, Convert.ToInt32(AccessObjectProperty.eACCESSOBJPROP_MEMBERTYPE), kk);
                            dr["MemberType"] = membertype;
                            int workflowId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(selectBufferDocumentSecurity, Convert.ToInt32(AccessObjectProperty.eACCESSOBJPROP_WORKFLOW), kk);
                            dr["WorkflowID"] = workflowId;
                            int stateId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(selectBufferDocumentSecurity, Convert.ToInt32(AccessObjectProperty.eACCESSOBJPROP_STATE), kk);
                            dr["StateID"] = stateId;
                            dt.Rows.Add(dr);

                            // Same workflow filter as the folder section, but these rows go into
                            // the separate document lists under their own row indexes.
                            if (workflowId > 0)
                            {
                                slDocumentIndexMemberType.Add(kk, membertype);
                                slDocumentIndexMemberID.Add(kk, memberID);
                                slDocumentIndexAccessMask.Add(kk, accessMask);

                                bDoesProjectHaveAccessControlItems = true;
                                bHasAccessControlItems = true;
                            }
                        }
                    }
                    // Freed after reading, as in the folder section.
                    PWWrapper.aaApi_DmsDataBufferFree(selectBufferDocumentSecurity);
                }
                else
                {
                    WriteVerbose(string.Format($"No document access control items applied."));
                }

                if (!bHasAccessControlItems)
                {
                    WriteVerbose(string.Format($"No document access control items applied."));
                }
            }

            // Replaces the caller's table with this one, which holds both the folder and the
            // document rows.
            dtInheritedAccessControl = dt;
            return bDoesProjectHaveAccessControlItems;
        }

        #endregion Helper Methods

        #region Internal Variables

        /// <summary>
        /// Static, so every instance shares it; ProcessRecord replaces it on each record with the
        /// result of GetUserListsByName.
        /// </summary>
        public static SortedList<string, PWWrapper.ProjectWiseUserList> slPWUserListsByName = new SortedList<string, PWWrapper.ProjectWiseUserList>();

        public static int g_iUL = 3;

        #region SortedLists
        /** Project Folder SortedList(s) **/
        public static SortedList<int, int> slProjectIndexMemberType = new SortedList<int, int>();
        /// <summary>
        /// Member IDs of the folder entries, keyed by the same buffer row index as the type and
        /// mask lists.
        /// </summary>
        public static SortedList<int, int> slProjectIndexMemberID = new SortedList<int, int>();
        /// <summary>
        /// Folder entry masks under the shared key; ProcessRecord compares them with the new folder
        /// mask.
        /// </summary>
        public static SortedList<int, int> slProjectIndexAccessMask = new SortedList<int, int>();

        /** Project Document SortedList(s) **/
        public static SortedList<int, int> slDocumentIndexMemberType = new SortedList<int, int>();
        /// <summary>
        /// Member IDs of the document entries, under the same keys as the other two document lists.
        /// </summary>
        public static SortedList<int, int> slDocumentIndexMemberID = new SortedList<int, int>();
        /// <summary>
        /// Document entry masks; filled alongside the other two document lists in
        /// ProjectHasAccessControlItems.
        /// </summary>
        public static SortedList<int, int> slDocumentIndexAccessMask = new SortedList<int, int>();
        #endregion SortedLists
        #endregion Internal Variables

        #region Global Variables
        /// <summary>
        /// Instance fields behind the FolderSecurity switch; Role and EndProcessing also set them
        /// directly, outside parameter binding.
        /// </summary>
        public bool g_bFolderSecurity = false;
        public bool g_bDocumentSecurity = false;
        /// <summary>
        /// Read in two places: by ProjectHasAccessControlItems, to choose the fallback select, and
        /// by ProcessRecord, to reapply the table rows.
        /// </summary>
        public bool bIncludeInheritance = false;
        #endregion Global Variables
    }
}
