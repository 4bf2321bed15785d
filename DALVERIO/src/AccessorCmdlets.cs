/*
 * Defines three cmdlets that work on folder access control through the native PWWrapper and
 * AccessControlMethods calls, and each of them first checks that a datasource session is active.
 * ResetPWFolderSecurity resolves each piped folder to a project ID and removes its folder entries,
 * document entries or both. GetPWRichProjectRoles loads every user, group and user list into
 * static lookup tables, then turns each folder's entries into PWRole objects that carry either a
 * role label or the raw mask. ExportPWAccessControlToExcel copies a template workbook to a target
 * path and asks the native export call to write the access control of one folder into it. The
 * static tables and switches of GetPWRichProjectRoles are shared by every invocation in the
 * session, so they are rebuilt for each record and cleared in EndProcessing.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Management.Automation;
using System.Security.Principal;
using System.Text;
using static DALVERIO.CommonTypes;

namespace DALVERIO
{
    /// <summary>
    /// Removes access-control entries from each input folder, once for each matching entry, and
    /// writes true or false to the pipeline for each removal attempt.
    /// </summary>
    [Cmdlet(VerbsCommon.Reset, "PWFolderSecurity")]
    public class ResetPWFolderSecurity : PSCmdlet
    {
        #region Parameters

        /// <summary>
        /// Starts as a one-slot array holding null, and pipeline or parameter binding replaces it
        /// before ProcessRecord reads it.
        /// </summary>
        private ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];

        [ValidateNotNullOrEmptyAttribute]
        [Parameter(ParameterSetName = "InputFolder", HelpMessage = "Folder to report security on.", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public ProjectWiseFolder[] InputFolder
        {
            get { return inputFolders; }
            set { inputFolders = value; }
        }

        /// <summary>
        /// This public field backs the AllSecurity switch. It is an instance field, so its value
        /// lasts only as long as this cmdlet object and is cleared in EndProcessing.
        /// </summary>
        public bool g_bAllSecurity = false;
        [Parameter()]
        public SwitchParameter AllSecurity
        {
            get { return g_bAllSecurity; }
            set { g_bAllSecurity = value; }
        }

        public bool g_bFolderSecurity = false;
        [Parameter()]
        public SwitchParameter FolderSecurity
        {
            get { return g_bFolderSecurity; }
            set { g_bFolderSecurity = value; }
        }

        public bool g_bDocumentSecurity = false;
        [Parameter()]
        public SwitchParameter DocumentSecurity
        {
            get { return g_bDocumentSecurity; }
            set { g_bDocumentSecurity = value; }
        }
        #endregion

        #region ProcessRecord

        /// <summary>
        /// Runs once per pipeline record: it checks the session, resolves each folder path to a
        /// project ID, checks that at least one security switch is set, and then calls
        /// removeAccessControl once per requested object type.
        /// </summary>
        protected override void ProcessRecord()
        {
            StringBuilder sbConnActive = new StringBuilder(128);
            // When no datasource is active, only an error record is written and nothing goes to
            // the output, so callers see no true or false for this record.
            if (!PWWrapper.aaApi_GetActiveDatasourceName(sbConnActive, 128))
            {
                Exception strException = new Exception("Not currently logged into a ProjectWise datasource.");
                this.WriteError(new ErrorRecord(strException, "Not currently logged into a ProjectWise datasource.",
                                    ErrorCategory.NotSpecified, "ProjectWise Login"));
            }
            else if (this.ParameterSetName == "InputFolder")
            {
                this.WriteVerbose(string.Format("Starting Reset of Project/Folder Access Control Process {0}.", DateTime.Now.ToString()));
                int iFolderCt = InputFolder.Length;
                this.WriteVerbose(string.Format("{0} input folders.", iFolderCt.ToString()));
                if (iFolderCt < 1)
                {
                    Exception strException = new Exception("Invalid input folder(s).");
                    this.WriteError(new ErrorRecord(strException, "Invalid input folder(s)",
                            ErrorCategory.NotSpecified, "Input Folder"));
                    // A false is written next to the error so that pipeline consumers that only
                    // check output values still see the failure.
                    this.WriteObject(false);
                }
                else
                {
                    string access = string.Empty;
                    for (int i = 0; i < iFolderCt; i++)
                    {
                        string fullpath = InputFolder[i].FullPath.ToString();
                        // A path that cannot be resolved returns -1, and the return below also
                        // skips every later folder in the same record, not just this one.
                        int iProjectId = PWWrapper.aaApi_GetProjectIdByNamePath(fullpath);
                        if (iProjectId == -1)
                        {
                            string strMsg = string.Format("Invalid input folder name '{0}.", InputFolder[i].FullPath.ToString());
                            Exception strException = new Exception(strMsg);
                            this.WriteError(new ErrorRecord(strException, "Invalid input folder name. Please verify and try again.", ErrorCategory.InvalidArgument, InputFolder[i].FullPath.ToString()));
                            return;
                        }
                        // The label chosen here is used only in the verbose message below. For
                        // example, -DocumentSecurity -FolderSecurity gives the label "Document",
                        // yet both removal blocks below still run because they test the switches
                        // on their own.
                        if (g_bDocumentSecurity)
                            access = "Document";
                        else if (g_bFolderSecurity)
                            access = "Project/Folder";
                        else if (g_bAllSecurity || (g_bDocumentSecurity && g_bFolderSecurity))
                            access = "All";
                        else
                        {
                            // When no switch is set, nothing is removed and processing of this
                            // record stops at the first folder.
                            Exception strException = new Exception("No valid access type parameters entered.");
                            this.WriteError(new ErrorRecord(strException, "No valid access type parameters entered.", ErrorCategory.InvalidArgument, InputFolder[i].FullPath.ToString()));
                            return;
                        }
                        this.WriteVerbose(string.Format("Preparing to remove {0} access control settings for project: {1}.", access, iProjectId.ToString()));
                        // These two tests are independent, so AllSecurity, or both specific
                        // switches together, removes folder entries first and then document
                        // entries for the same project ID.
                        if (g_bFolderSecurity || g_bAllSecurity)
                        {
                            removeAccessControl(PWWrapper.AccessObjectType.Project_or_Folder, iProjectId);
                        }
                        if (g_bDocumentSecurity || g_bAllSecurity)
                        {
                            removeAccessControl(PWWrapper.AccessObjectType.Document, iProjectId);
                        }
                    }
                    this.WriteVerbose(string.Format("Ending Access Control Update Process {0}.", DateTime.Now.ToString()));
                }
            }

        }

        protected override void EndProcessing()
        {
            // The switch values are cleared once the pipeline ends.
            g_bFolderSecurity = false;
            g_bDocumentSecurity = false;
            g_bAllSecurity = false;
        }

        /// <summary>
        /// Selects every access-control entry of the given object type on the project, then removes
        /// each one by its member type and member ID. Output is one false if the selection fails,
        /// otherwise one true or false per entry.
        /// </summary>
        public void removeAccessControl(PWWrapper.AccessObjectType pAOT, int piProjectID)
        {
            IntPtr adb = PWWrapper.aaApi_SelectAccessControlDataBuffer(PWWrapper.AccessControlSelectionFlags.Type_and_MemberId, pAOT, piProjectID, 0, 0, 0, 0);
            // A null buffer means the selection failed, so nothing is iterated and nothing needs
            // to be freed.
            if (adb == IntPtr.Zero)
            {
                this.WriteObject(false);
            }
            else
            {
                int iMembers = 0;
                iMembers = PWWrapper.aaApi_DmsDataBufferGetCount(adb);
                for (int i = 0; i < iMembers; i++)
                {
                    int iType = -1;
                    int iMemberType = -1;
                    int imID = -1;
                    iType = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(adb, (int)PWWrapper.AccessObjectProperty.Type, i);
                    iMemberType = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(adb, (int)PWWrapper.AccessObjectProperty.MemberType, i);
                    imID = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(adb, (int)PWWrapper.AccessObjectProperty.MemberId, i);
                    string strMemberType = string.Empty;
                    string strName = string.Empty;
                    // The member type name and member name are looked up only so that the success
                    // and failure messages show readable text. The removal call itself uses the
                    // numeric values.
                    strMemberType = CommonAccessControlMethods.getMemberTypeName(iMemberType);
                    strName = CommonAccessControlMethods.getMemberName(imID, iMemberType);
                    // Only the object type, project ID, member type and member ID are passed, and
                    // the other identifiers are zero. A failed removal is reported, and the loop
                    // then goes on to the next entry.
                    if (!PWWrapper.aaApi_RemoveAccessList(pAOT, piProjectID, 0, 0, 0, iMemberType, imID))
                    {
                        Exception strException = new Exception(string.Format("Failed to remove Type: {0}; Name: {1}.", strMemberType, strName));
                        this.WriteError(new ErrorRecord(strException, string.Format("Failed to remove Type: {0}; Name: {1}.", strMemberType, strName),
                                    ErrorCategory.InvalidArgument, "Access Control"));
                        this.WriteObject(false);
                    }
                    else
                    {
                        this.WriteVerbose(string.Format("Successfully removed Type: {0}; Name: {1},.", strMemberType, strName));
                        this.WriteObject(true);
                    }
                }
                // The buffer is freed once every entry has been tried. It is not freed on the null
                // path because nothing was allocated there.
                PWWrapper.aaApi_DmsDataBufferFree(adb);
            }
        }

        #endregion
    }

    /// <summary>
    /// Reports the access-control entries of each input folder as PWRole objects, labelling masks
    /// with role names when the folder is a rich project.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "PWRichProjectRoles")]
    public class GetPWRichProjectRoles : PSCmdlet
    {
        #region Parameters 

        private ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];
        /// <summary>
        /// Every table below is static, so it is shared by all instances in the session.
        /// ProcessRecord refills or clears the lookup tables and the role array for each record and
        /// folder before they are read.
        /// </summary>
        public static SortedList<string, PWWrapper.ProjectWiseUserList> slPWUserListsByName = new SortedList<string, PWWrapper.ProjectWiseUserList>();
        /// <summary>
        /// Maps user ID to user name. getName and getDescription depend on this table having the
        /// same keys as slSourceUsersDesc, which PopulateSortedLists keeps true by adding to both
        /// tables in the same pass.
        /// </summary>
        public static SortedList<int, string> slSourceUsers = new SortedList<int, string>();
        public static SortedList<int, string> slSourceUsersDesc = new SortedList<int, string>();
        public static SortedList<int, string> slSourceGroups = new SortedList<int, string>();
        public static SortedList<int, string> slSourceGroupsDesc = new SortedList<int, string>();
        public static SortedList<int, string> slSourceUserLists = new SortedList<int, string>();
        public static SortedList<int, string> slSourceUserListsDesc = new SortedList<int, string>();
        /// <summary>
        /// Maps user list ID to owner ID, filled in the same pass as the user list names.
        /// </summary>
        public static SortedList<int, int> slSourceUserListsOwner = new SortedList<int, int>();
        public static SortedList<int, int> slProjectIndexMemberType = new SortedList<int, int>();
        public static SortedList<int, int> slProjectIndexMemberID = new SortedList<int, int>();
        public static SortedList<int, int> slProjectIndexAccessMask = new SortedList<int, int>();
        public static SortedList<int, int> slDocumentIndexMemberType = new SortedList<int, int>();
        public static SortedList<int, int> slDocumentIndexMemberID = new SortedList<int, int>();
        public static SortedList<int, int> slDocumentIndexAccessMask = new SortedList<int, int>();
        /// <summary>
        /// These switches are static rather than per instance, so a value set in one call stays
        /// visible to later calls until EndProcessing clears it.
        /// </summary>
        public static bool g_bAccessMask = false;
        public static bool g_bFolderSecurity = false;
        public static bool g_bDocumentSecurity = false;
        public static bool g_bDescription = false;
        public static bool g_bRichProjectsOnly = false;
        public static SortedList<string, string> slNameType = new SortedList<string, string>();
        public static SortedList<string, string> slNameRole = new SortedList<string, string>();
        /// <summary>
        /// Collects the roles found for the folder being processed. ProjectHasAccessControlItems
        /// resets it to an empty array before each folder is read.
        /// </summary>
        public static PWRole[] pwr = new PWRole[0];

        [ValidateNotNullOrEmptyAttribute]
        [Parameter(ParameterSetName = "InputFolder", HelpMessage = "Rich Project folder to obtain access control information.", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public ProjectWiseFolder[] InputFolder
        {
            get { return inputFolders; }
            set { inputFolders = value; }
        }

        [Parameter(Mandatory = false, HelpMessage = "When included, Access Mask information will be returned.")]
        public SwitchParameter AccessMask
        {
            get { return g_bAccessMask; }
            set { g_bAccessMask = value; }
        }

        [Parameter(Mandatory = false, HelpMessage = "When included, Project/Folder access control information is returned.")]
        public SwitchParameter FolderSecurity
        {
            get { return g_bFolderSecurity; }
            set { g_bFolderSecurity = value; }
        }

        [Parameter(Mandatory = false, HelpMessage = "When included, Document access control information will be returned.")]
        public SwitchParameter DocumentSecurity
        {
            get { return g_bDocumentSecurity; }
            set { g_bDocumentSecurity = value; }
        }

        [Parameter(Mandatory = false, HelpMessage = "When included, User, Group, or Access List description is returned.")]
        public SwitchParameter Description
        {
            get { return g_bDescription; }
            set { g_bDescription = value; }
        }

        [Parameter(Mandatory = false, HelpMessage = "When included, only rich project access control will be returned.")]
        public SwitchParameter RichProjectsOnly
        {
            get { return g_bRichProjectsOnly; }
            set { g_bRichProjectsOnly = value; }
        }

        #endregion

        #region ProcessRecord

        protected override void ProcessRecord()
        {
            StringBuilder sbConnActive = new StringBuilder(128);
            if (!PWWrapper.aaApi_GetActiveDatasourceName(sbConnActive, 128))
            {
                Exception strException = new Exception("Not currently logged into a ProjectWise datasource.");
                this.WriteError(new ErrorRecord(strException, "Not currently logged into a ProjectWise datasource.",
                                    ErrorCategory.NotSpecified, "ProjectWise Login"));
            }
            else if (this.ParameterSetName == "InputFolder")
            {
                // The user lists are fetched again for every pipeline record, so each record sees
                // the current lists.
                slPWUserListsByName = PWWrapper.GetUserListsByName();
                this.WriteVerbose(string.Format("Starting Access Control Process {0}.", DateTime.Now.ToString()));
                int iFolderCt = InputFolder.Length;
                this.WriteVerbose(string.Format("{0} input folders.", iFolderCt.ToString()));
                if (iFolderCt < 1)
                {
                    Exception strException = new Exception("Invalid input folder(s).");
                    this.WriteError(new ErrorRecord(strException, "Invalid input folder(s)",
                            ErrorCategory.NotSpecified, "Input Folder"));
                    this.WriteObject(false);
                }
                else
                {
                    // The user, group and user list tables are rebuilt once per record, before the
                    // folder loop, so getName and getDescription resolve IDs against current data.
                    PopulateSortedLists();
                    // When neither switch is given, both kinds are reported. Because the static
                    // fields are set here, the cleanup in EndProcessing must clear them.
                    if (this.DocumentSecurity == false && this.FolderSecurity == false)
                    {
                        g_bDocumentSecurity = true;
                        g_bFolderSecurity = true;
                    }
                    for (int i = 0; i < iFolderCt; i++)
                    {
                        // The ID is not checked here. A bad path goes on to
                        // ProjectHasAccessControlItems, which reports the failed select and
                        // returns false.
                        int iProjectId = PWWrapper.aaApi_GetProjectIdByNamePath(InputFolder[i].FullPath.ToString());
                        this.WriteVerbose(string.Format("Getting project \"{0}\" access control items.", InputFolder[i].ToString().ToUpper()));

                        bool bProjectHasAccessControlItems = false;
                        // The result is true only if at least one entry with a nonzero type was
                        // added to pwr for this folder.
                        bProjectHasAccessControlItems = ProjectHasAccessControlItems(iProjectId);
                        if (!bProjectHasAccessControlItems)
                        {
                            this.WriteVerbose("Project does not have any access control applied.");
                        }
                        else
                        { this.WriteObject(pwr, true); }
                    }
                    this.WriteVerbose(string.Format("Ending Access Control Update Process {0}.", DateTime.Now.ToString()));
                }
            }

        }

        protected override void EndProcessing()
        {
            // All switches are static and shared across invocations in the session, so they are
            // reset once the pipeline ends. Otherwise the next call would start with this call's
            // values.
            g_bFolderSecurity = false;
            g_bDocumentSecurity = false;
            g_bAccessMask = false;
            g_bDescription = false;
            g_bRichProjectsOnly = false;
        }

        /// <summary>
        /// Fills pwr with one PWRole per access-control entry of the project and returns whether
        /// any entry was added. Folder entries are read first, then document entries, each section
        /// gated by its static switch.
        /// </summary>
        public bool ProjectHasAccessControlItems(int iProjectId)
        {
            bool bHasAccessControlItems = false;
            slProjectIndexMemberType.Clear();
            slProjectIndexMemberID.Clear();
            slProjectIndexAccessMask.Clear();
            slDocumentIndexMemberType.Clear();
            slDocumentIndexMemberID.Clear();
            slDocumentIndexAccessMask.Clear();
            pwr = new PWRole[0];
            // Selecting the project loads its properties for the index-0 reads below. A result
            // below 1 is treated as failure and reported with the last native error message.
            int iSelectProjectResult = PWWrapper.aaApi_SelectProject(iProjectId);
            int iSubType = -1;
            if (iSelectProjectResult < 1)
            {
                Exception strException = new Exception(string.Format("Failed to select project (ID: {0}).", iProjectId.ToString()));
                this.WriteError(new ErrorRecord(strException, PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()), ErrorCategory.NotSpecified, iProjectId));
                return false;
            }
            // Name and subtype are read only when exactly one project was selected. With any other
            // positive count iSubType stays -1, so masks are later written as numbers and the
            // rich-only filter never triggers.
            if (iSelectProjectResult == 1)
            {
                string strFolderName = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.Name, 0);
                iSubType = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.SubType, 0);
                // Subtype 2 is treated as a rich project. With RichProjectsOnly set, any other
                // subtype returns false, so ProcessRecord then also writes its "no access control"
                // verbose message.
                if (iSubType != 2 && g_bRichProjectsOnly)
                {
                    this.WriteVerbose("Project is not a rich project.");
                    return false;
                }
            }

            #region Project/Folder Security
            if (g_bFolderSecurity)
            {
                IntPtr adb = PWWrapper.aaApi_SelectAccessControlDataBuffer(PWWrapper.AccessControlSelectionFlags.Type_and_MemberId, PWWrapper.AccessObjectType.Project_or_Folder, iProjectId, 0, 0, 0, 0);
                if (adb != IntPtr.Zero)
                {
                    int iFolderSecurity = PWWrapper.aaApi_DmsDataBufferGetCount(adb);
                    if (iFolderSecurity > 0)
                    {
                        for (int ii = 0; ii < iFolderSecurity; ii++)
                        {

                            int iType = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(adb, Convert.ToInt32(PWWrapper.AccessObjectProperty.Type), ii);

                            // Entries with type 0 are skipped and do not set
                            // bHasAccessControlItems. A buffer holding only such entries therefore
                            // yields false.
                            if (iType == 0)
                                continue;

                            int iMask = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(adb, Convert.ToInt32(PWWrapper.AccessObjectProperty.AccessMask), ii);
                            int iMemberId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(adb, Convert.ToInt32(PWWrapper.AccessObjectProperty.MemberId), ii);
                            int iMemberType = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(adb, Convert.ToInt32(PWWrapper.AccessObjectProperty.MemberType), ii);

                            // strDescription is looked up for each entry, but it is not passed
                            // into PWRole.
                            string strMemberType = getMemberType(iMemberType);
                            string strName = getName(iMemberId, iMemberType);
                            string strDescription = getDescription(iMemberId, iMemberType);
                            string strRole = string.Empty;
                            // Exact matches against the fixed masks pick the label. For example,
                            // 20 gives "Project Observer", 382 gives "Project Leader", and a value
                            // not listed, such as 100, gives "Custom".
                            if (iMask == 65535)
                                strRole = "Project Administrator";
                            else if (iMask == 4 || iMask == 20)
                                strRole = "Project Observer";
                            else if (iMask == 38 || iMask == 318)
                                strRole = "Project Team Member";
                            else if (iMask == 102 || iMask == 382)
                                strRole = "Project Leader";
                            else if (iMask == 0)
                                strRole = "No Access";
                            else
                                strRole = "Custom";

                            // The array grows by one slot per entry, so every added role copies
                            // the existing elements into a new array.
                            Array.Resize(ref pwr, pwr.Length + 1);
                            // Rich projects get the role label, and other projects get the decimal
                            // mask. For example, a mask of 318 appears as "Project Team Member" on
                            // a rich project and as "318" elsewhere.
                            if (iSubType == 2)
                                pwr[pwr.Length - 1] = new PWRole("Proj", strName, strMemberType, strRole);
                            else
                                pwr[pwr.Length - 1] = new PWRole("Proj", strName, strMemberType, iMask.ToString());
                            bHasAccessControlItems = true;
                        }
                    }
                    // The buffer is freed only on the non-null path, after all its properties have
                    // been read.
                    PWWrapper.aaApi_DmsDataBufferFree(adb);
                }
            }
            #endregion

            #region Document Security
            // This mirrors the folder section but selects document-type entries. The tag "Doc "
            // has a trailing space so that both tags are four characters long.
            if (g_bDocumentSecurity)
            {
                IntPtr adb = PWWrapper.aaApi_SelectAccessControlDataBuffer(PWWrapper.AccessControlSelectionFlags.Type_and_MemberId, PWWrapper.AccessObjectType.Document, iProjectId, 0, 0, 0, 0);
                if (adb != IntPtr.Zero)
                {
                    int iDocumentSecurity = PWWrapper.aaApi_DmsDataBufferGetCount(adb);
                    if (iDocumentSecurity > 0)
                    {
                        for (int ii = 0; ii < iDocumentSecurity; ii++)
                        {

                            int iType = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(adb, Convert.ToInt32(PWWrapper.AccessObjectProperty.Type), ii);

                            if (iType == 0)
                                continue;

                            int iMask = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(adb, Convert.ToInt32(PWWrapper.AccessObjectProperty.AccessMask), ii);
                            int iMemberId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(adb, Convert.ToInt32(PWWrapper.AccessObjectProperty.MemberId), ii);
                            int iMemberType = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(adb, Convert.ToInt32(PWWrapper.AccessObjectProperty.MemberType), ii);

                            string strMemberType = getMemberType(iMemberType);
                            string strName = getName(iMemberId, iMemberType);
                            string strDescription = getDescription(iMemberId, iMemberType);
                            string strRole = string.Empty;
                            if (iMask == 65535)
                                strRole = "Project Administrator";
                            else if (iMask == 4 || iMask == 20)
                                strRole = "Project Observer";
                            else if (iMask == 38 || iMask == 318)
                                strRole = "Project Team Member";
                            else if (iMask == 102 || iMask == 382)
                                strRole = "Project Leader";
                            else if (iMask == 0)
                                strRole = "No Access";
                            else
                                strRole = "Custom";

                            // Document roles are appended after any folder roles already in pwr,
                            // so the output lists folder entries first.
                            Array.Resize(ref pwr, pwr.Length + 1);
                            if (iSubType == 2)
                                pwr[pwr.Length - 1] = new PWRole("Doc ", strName, strMemberType, strRole);
                            else
                                pwr[pwr.Length - 1] = new PWRole("Doc ", strName, strMemberType, iMask.ToString());
                            bHasAccessControlItems = true;
                        }
                    }
                    PWWrapper.aaApi_DmsDataBufferFree(adb);
                }
                else
                    this.WriteVerbose("No document access control items applied.");
            }
            #endregion
            return bHasAccessControlItems;
        }
        /// <summary>
        /// Clears and refills the user, group and user list tables from the select-all calls. Each
        /// ID is added to the name table and the description table in the same step, so the two
        /// tables always share keys. SortedList.Add throws ArgumentException if an ID repeats
        /// within one select.
        /// </summary>
        public static void PopulateSortedLists()
        {
            slSourceUsers.Clear();
            slSourceUsersDesc.Clear();
            slSourceGroups.Clear();
            slSourceGroupsDesc.Clear();
            slSourceUserLists.Clear();
            slSourceUserListsDesc.Clear();
            slSourceUserListsOwner.Clear();
            int iUserCt = PWWrapper.aaApi_SelectAllUsers();
            for (int i = 0; i < iUserCt; i++)
            {
                string strUserName = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.Name, i);
                int iUserId = PWWrapper.aaApi_GetUserId(i);
                slSourceUsers.Add(iUserId, strUserName);
                string strUserDesc = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.Description, i);
                slSourceUsersDesc.Add(iUserId, strUserDesc);
            }
            int iGroupCt = PWWrapper.aaApi_SelectAllGroups();
            for (int i = 0; i < iGroupCt; i++)
            {
                string strUserName = PWWrapper.aaApi_GetGroupStringProperty(PWWrapper.GroupProperty.Name, i);
                int iUserId = PWWrapper.aaApi_GetGroupId(i);
                slSourceGroups.Add(iUserId, strUserName);
                string strUserDesc = PWWrapper.aaApi_GetGroupStringProperty(PWWrapper.GroupProperty.Description, i);
                slSourceGroupsDesc.Add(iUserId, strUserDesc);
            }
            int iULCounter = PWWrapper.aaApi_SelectAllUserLists();
            for (int i = 0; i < iULCounter; i++)
            {
                string strUserName = PWWrapper.aaApi_GetUserListStringProperty(PWWrapper.UserListProperty.Name, i);
                int iUserId = PWWrapper.aaApi_GetUserListId(i);
                slSourceUserLists.Add(iUserId, strUserName);
                string strUserDesc = PWWrapper.aaApi_GetUserListStringProperty(PWWrapper.UserListProperty.Description, i);
                slSourceUserListsDesc.Add(iUserId, strUserDesc);
                int iOwnerId = PWWrapper.aaApi_GetUserListNumericProperty(PWWrapper.UserListProperty.OwnerId, i);
                slSourceUserListsOwner.Add(iUserId, iOwnerId);
            }
        }

        /// <summary>
        /// Maps 1 to "user", 2 to "group" and 3 to "userlist". Any other code returns an empty
        /// string.
        /// </summary>
        public static string getMemberType(Int32 piMemberType)
        {
            string strMemberType = string.Empty;
            switch (piMemberType)
            {
                case 1:
                    strMemberType = "user";
                    break;
                case 2:
                    strMemberType = "group";
                    break;
                case 3:
                    strMemberType = "userlist";
                    break;
            }
            return strMemberType;
        }

        /// <summary>
        /// Picks the name table by member type and returns the name for the ID. An unknown ID or a
        /// type outside 1 to 3 gives an empty string. IndexOfKey followed by ElementAt returns the
        /// same value as the indexer would.
        /// </summary>
        public static string getName(Int32 piMemberID, Int32 piType)
        {
            string strName = string.Empty;
            if (piType == 1)
            {
                if (slSourceUsers.ContainsKey(piMemberID))
                {
                    int iIndex = -1;
                    iIndex = slSourceUsers.IndexOfKey(piMemberID);
                    strName = slSourceUsers.ElementAt(iIndex).Value;
                }
            }
            else if (piType == 2)
            {
                if (slSourceGroups.ContainsKey(piMemberID))
                {
                    int iIndex = -1;
                    iIndex = slSourceGroups.IndexOfKey(piMemberID);
                    strName = slSourceGroups.ElementAt(iIndex).Value;
                }
            }
            else if (piType == 3)
            {
                if (slSourceUserLists.ContainsKey(piMemberID))
                {
                    int iIndex = -1;
                    iIndex = slSourceUserLists.IndexOfKey(piMemberID);
                    strName = slSourceUserLists.ElementAt(iIndex).Value;
                }
            }
            return strName;
        }

        /// <summary>
        /// Tests for the key in the name table but reads the description table. This works because
        /// PopulateSortedLists adds every ID to both tables together. For example, a user ID
        /// present in slSourceUsers always has a matching entry in slSourceUsersDesc.
        /// </summary>
        public static string getDescription(Int32 piMemberID, Int32 piType)
        {
            string strDescription = string.Empty;
            if (piType == 1)
            {
                if (slSourceUsers.ContainsKey(piMemberID))
                {
                    int iIndex = -1;
                    iIndex = slSourceUsersDesc.IndexOfKey(piMemberID);
                    strDescription = slSourceUsersDesc.ElementAt(iIndex).Value;
                }
            }
            else if (piType == 2)
            {
                if (slSourceGroups.ContainsKey(piMemberID))
                {
                    int iIndex = -1;
                    iIndex = slSourceGroupsDesc.IndexOfKey(piMemberID);
                    strDescription = slSourceGroupsDesc.ElementAt(iIndex).Value;
                }
            }
            else if (piType == 3)
            {
                if (slSourceUserLists.ContainsKey(piMemberID))
                {
                    int iIndex = -1;
                    iIndex = slSourceUserListsDesc.IndexOfKey(piMemberID);
                    strDescription = slSourceUserListsDesc.ElementAt(iIndex).Value;
                }
            }
            return strDescription;
        }
        #endregion
    }

    /// <summary>
    /// Writes the access control of one folder to an xlsx or csv file by copying a template
    /// workbook to the target path and then calling the native export on the folder's GUID.
    /// </summary>
    [Cmdlet(VerbsData.Export, "PWAccessControlToExcel")]
    public class ExportPWAccessControlToExcel : PSCmdlet
    {
        #region Parameters

        private string sExportFolder = "c:\temp";
        private string sExtension = "xlsx";
        /// <summary>
        /// Zero is the default, and the help text describes it as all levels. It is passed to the
        /// export as the maximum level count.
        /// </summary>
        private int iLevels = 0;
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, HelpMessage = "Used to specify project/folder to export access control information from.")]
        public String InputFolder { get; set; }

        [Parameter(Position = 1, Mandatory = true, HelpMessage = "Used to specify file name with or without the extension.")]
        public String ExportFolder { get { return sExportFolder; } set { sExportFolder = value; } }

        [Parameter(Position = 2, Mandatory = true, HelpMessage = "Used to specify file name with or without the extension.")]
        public String ExportFileName { get; set; }

        [ValidateSet("xlsx", "csv", IgnoreCase = true)]
        [Parameter(Mandatory = false, HelpMessage = "Used to specify the file extension to be used. (csv or xlsx)")]
        public String ExportFileExtension { get { return sExtension; } set { sExtension = value; } }

        [Parameter(Position = 3, Mandatory = false, HelpMessage = "Used to specify the number of access control levels to export. Default value is 0 (all levels).")]
        public Int32 Levels { get { return iLevels; } set { iLevels = value; } }

        /// <summary>
        /// This backs the AllLevels switch. When set, it overrides any Levels value and is cleared
        /// in EndProcessing.
        /// </summary>
        public bool g_bAllLevels = false;
        [Parameter(Mandatory = false, HelpMessage = "When included, all access control levels are exported.")]
        public SwitchParameter AllLevels { get { return g_bAllLevels; } set { g_bAllLevels = value; } }
        #endregion

        #region ProcessRecord
        protected override void ProcessRecord()
        {
            //Make sure we are logged in first.
            StringBuilder sbConnActive = new StringBuilder(128);
            if (!PWWrapper.aaApi_GetActiveDatasourceName(sbConnActive, 128))
            {
                Exception strException = new Exception("Not currently logged into a ProjectWise datasource.");
                this.WriteError(new ErrorRecord(strException, "Not currently logged into a ProjectWise datasource.",
                                    ErrorCategory.NotSpecified, "ProjectWise Login"));
            }
            else
            {
                // Removes only one trailing backslash. For example, "C:\out\" becomes "C:\out", so
                // the separator added below is not doubled.
                ExportFolder = (ExportFolder.EndsWith(@"\")) ? ExportFolder.Substring(0, ExportFolder.Length - 1) : ExportFolder;
                // When the spreadsheet check fails, the export is forced to csv, and an error
                // record is written, but processing continues.
                if (!AccessControlMethods.aaApi_IsExcelInstalled(0))
                {
                    Exception strException = new Exception(string.Format("Excel is not installed on this computer. Using CSV format for access export."));
                    this.WriteError(new ErrorRecord(strException, "Excel not installed. Exporting to CSV file format.",
                                ErrorCategory.NotSpecified, "PWLogin"));
                    ExportFileExtension = "csv";
                }
                // Any ID below 1 is treated as failure here, and the cmdlet stops for this record.
                Int32 iFolderId = PWWrapper.aaApi_GetProjectIdByNamePath(InputFolder);
                if (iFolderId < 1)
                {
                    Exception strException = new Exception(string.Format("Failed to obtain the input folder ID."));
                    this.WriteError(new ErrorRecord(strException, "Failed to obtain the input folder ID.",
                                ErrorCategory.NotSpecified, InputFolder));
                    return;
                }
                // The project buffer is opened only to read the folder GUID, which the export call
                // needs, and it is freed at once.
                IntPtr padb = PWWrapper.aaApi_SelectProjectDataBuffer(iFolderId);
                if (padb == IntPtr.Zero)
                {
                    string strMsg = string.Format("Failed to select the input folder information.");
                    Exception strException = new Exception(strMsg);
                    this.WriteError(new ErrorRecord(strException, strMsg,
                                ErrorCategory.NotSpecified, InputFolder));
                    return;
                }
                Guid gFolderGuid = PWWrapper.aaApi_DmsDataBufferGetGuidProperty(padb, Convert.ToInt32(PWWrapper.ProjectProperty.Guid), 0);
                PWWrapper.aaApi_DmsDataBufferFree(padb);
                // The full path is built per record, so the extension must not already be in the
                // name. Otherwise it ends up doubled, for example "a.xlsx.xlsx".
                string sExportFile = ExportFolder + @"\" + ExportFileName + "." + ExportFileExtension;
                string strTemplateFile = @"C:\Program Files (x86)\Bentley\ProjectWise\bin\projectstructure.xlsx";
                // The template is copied with overwrite set, whichever extension was chosen, so an
                // existing file at the target path is replaced before the export writes to it.
                if (!AccessControlMethods.aaApi_CopyFile(strTemplateFile, sExportFile, true))
                {
                    string strMsg = PWWrapper.aaApi_GetLastErrorMessage();
                    Exception strException = new Exception(strMsg);
                    this.WriteError(new ErrorRecord(strException, strMsg,
                                ErrorCategory.NotSpecified, InputFolder));
                    return;
                }
                // The export type code is 1 when the extension equals "xlsx" and 2 otherwise.
                Int32 iExportFileType = (ExportFileExtension == "xlsx") ? 1 : 2;
                // AllLevels forces 0 whatever Levels holds. For example, -Levels 3 -AllLevels
                // passes 0.
                Int32 iMaxLevels = (AllLevels == true) ? 0 : Levels;
                // No export flags are set.
                Int32 iFlags = 0;
                if (!AccessControlMethods.aaApi_ExportAccessControl(ref gFolderGuid, sExportFile, iExportFileType, iMaxLevels, iFlags))
                {
                    string strMsg = PWWrapper.aaApi_GetLastErrorMessage();
                    Exception strException = new Exception(strMsg);
                    this.WriteError(new ErrorRecord(strException, strMsg,
                                ErrorCategory.NotSpecified, InputFolder));
                    return;
                }
                // A single true is written only after both the template copy and the export
                // succeed. Every failure path writes an error and returns without output.
                this.WriteObject(true);
            }
        }

        /// <summary>
        /// Clears the AllLevels switch once the pipeline finishes.
        /// </summary>
        protected override void EndProcessing()
        {
            g_bAllLevels = false;
        }
        #endregion
    }
}
