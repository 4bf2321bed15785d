/*
 * Defines PowerShell cmdlets that work on a document-management datasource through the PWWrapper,
 * ImportExport and PWSearch helpers. The two report cmdlets check optional audit-trail date bounds
 * and pick a source: a folder id, a search name, or a folder path, in that order. They pass
 * everything to ImportExport.Report, which either writes output itself or returns a DataSet whose
 * tables go to the pipeline. Other cmdlets import documents from a spreadsheet, add a datasource
 * configuration entry through a native dmscli.dll call, rename a folder, and reassign workflow,
 * state or environment across a folder or its whole branch. The workflow cmdlets do this by
 * running SQL updates against views they create over dms_doc and dms_proj. Wherever a folder path
 * is used and does not resolve to a positive id, the cmdlet writes an error record and returns
 * without doing anything else.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace DALVERIO
{
    /// <summary>
    /// Produces a document report by calling ImportExport.Report with the switches below; any
    /// DataSet that Report returns is discarded, because this cmdlet relies on OutputFileName and
    /// Report's own output instead of writing to the pipeline.
    /// </summary>
    [Cmdlet(VerbsData.Save, "PWDocumentReport")]
    public class SavePWDocumentReport : Cmdlet
    {
        /// <summary>
        /// These backing fields hold the switch values, so each is false unless the matching switch
        /// is present.
        /// </summary>
        private bool bIncludeVersions = false;
        private bool bIncludeAuditTrail = false;
        private bool bFast = false;
        private bool bRecurse = false;

        /// <summary>
        /// Used only when FolderId is not positive and SearchName is empty; in that case it is
        /// resolved once to confirm it exists, but Report still receives the path text.
        /// </summary>
        [Parameter(Position = 0)]
        public string ProjectWiseFolder { get; set; }

        [Parameter(Position = 1)]
        public string SearchName { get; set; }

        /// <summary>
        /// Takes precedence over both SearchName and ProjectWiseFolder whenever it is greater than
        /// zero.
        /// </summary>
        [Parameter(Position = 2)]
        public Int32 FolderId { get; set; }

        /// <summary>
        /// Passed through unchanged to Report, including when it is null or empty.
        /// </summary>
        [Parameter(Position = 3)]
        public string OutputFileName { get; set; }

        [Parameter(Position = 4)]
        public SwitchParameter IncludeVersions
        {
            get { return bIncludeVersions; }
            set { bIncludeVersions = value; }
        }
        [Parameter(Position = 5)]
        public SwitchParameter IncludeAuditTrail
        {
            get { return bIncludeAuditTrail; }
            set { bIncludeAuditTrail = value; }
        }
        [Parameter(Position = 6)]
        public SwitchParameter Fast
        {
            get { return bFast; }
            set { bFast = value; }
        }

        /// <summary>
        /// Ignored whenever AuditTrailRecordsStart holds an accepted value, because Start then
        /// overwrites it.
        /// </summary>
        [Parameter(Position = 7)]
        public DateTime AuditTrailRecordsSince { get; set; }

        [Parameter(Position = 8)]
        public SwitchParameter Recurse
        {
            get { return bRecurse; }
            set { bRecurse = value; }
        }

        [Parameter(Position = 9)]
        public DateTime AuditTrailRecordsStart { get; set; }

        [Parameter(Position = 10)]
        public DateTime AuditTrailRecordsEnd { get; set; }

        /// <summary>
        /// Each of the three audit dates is turned into a flag plus a value before any report call,
        /// and the three Report calls differ only in the folder id, path and search arguments they
        /// pass.
        /// </summary>
        protected override void ProcessRecord()
        {
            //Validate required parameters
            bool bAuditTrailRecordsSince = false;
            // A date is accepted only if it lies strictly inside the window tested below; an unset
            // DateTime parameter keeps DateTime.MinValue, fails the lower bound and leaves the
            // flag false.
            if (AuditTrailRecordsSince != null)
            {
                if (AuditTrailRecordsSince > new DateTime(1970, 1, 1) && AuditTrailRecordsSince < new DateTime(2200, 1, 1))
                {
                    bAuditTrailRecordsSince = true;
                }
            }
            // An unaccepted Since value is replaced by the current UTC time while its flag stays
            // false, so Report always receives a concrete DateTime paired with a flag that says
            // whether to use it.
            if (!bAuditTrailRecordsSince) AuditTrailRecordsSince = System.DateTime.UtcNow;
            bool bAuditTrailRecordsStart = false;
            if (AuditTrailRecordsStart != null)
            {
                if (AuditTrailRecordsStart > new DateTime(1970, 1, 1) && AuditTrailRecordsStart < new DateTime(2200, 1, 1))
                {
                    bAuditTrailRecordsStart = true;
                }
            }
            if (!bAuditTrailRecordsStart) AuditTrailRecordsStart = System.DateTime.UtcNow;
            // Start has priority: an accepted Start both sets the Since flag and replaces the
            // Since value. For example, Since left unset and Start set to a valid day gives the
            // flag true and the value of Start.
            if (bAuditTrailRecordsStart)
            {
                bAuditTrailRecordsSince = true;  //these are the same even though the variables have different names
                AuditTrailRecordsSince = AuditTrailRecordsStart; //these are the same even though the variables have different names
            }
            bool bAuditTrailRecordsEnd = false;
            if (AuditTrailRecordsEnd != null)
            {
                if (AuditTrailRecordsEnd > new DateTime(1970, 1, 1) && AuditTrailRecordsEnd < new DateTime(2200, 1, 1))
                {
                    bAuditTrailRecordsEnd = true;
                }
            }
            // End follows the same rule: an unaccepted value becomes the current UTC time and its
            // flag stays false.
            if (!bAuditTrailRecordsEnd) AuditTrailRecordsEnd = System.DateTime.UtcNow;

            // Source precedence is a positive FolderId, then a non-empty SearchName, then
            // ProjectWiseFolder. For example, FolderId 0 with SearchName "A" takes the second
            // branch and ignores any folder path.
            if (FolderId > 0)
            {
                // The ninth argument is false here; the DataTable cmdlet passes true there, passes
                // null instead of a file name, and always forces the fast flag on.
                ImportExport.Report(FolderId, string.Empty, SearchName, bIncludeVersions, bRecurse, bIncludeAuditTrail, bFast, OutputFileName, false,
                    bAuditTrailRecordsSince, AuditTrailRecordsSince, bAuditTrailRecordsEnd, AuditTrailRecordsEnd);
            }
            else if (!string.IsNullOrEmpty(SearchName))
            {
                // A folder id of 0 with an empty path leaves SearchName as the only selector given
                // to Report.
                ImportExport.Report(0, string.Empty, SearchName, bIncludeVersions, bRecurse, bIncludeAuditTrail, bFast, OutputFileName, false,
                    bAuditTrailRecordsSince, AuditTrailRecordsSince, bAuditTrailRecordsEnd, AuditTrailRecordsEnd);
            }
            else
            {
                // When the path is empty, the existence check is skipped and Report is still
                // called with an empty path and an empty search name.
                if (!string.IsNullOrEmpty(ProjectWiseFolder))
                {
                    // The resolved id is used only for this check and is not passed to Report.
                    int folderId = PWWrapper.GetProjectNoFromPath(ProjectWiseFolder);
                    if (folderId < 1)
                    {
                        WriteError(new System.Management.Automation.ErrorRecord(
                        new Exception(string.Format(@"Folder '{0}' not found.", ProjectWiseFolder)),
                        string.Format(@"Folder '{0}' not found.", ProjectWiseFolder),
                        ErrorCategory.NotSpecified,
                        null
                    ));
                        // Returning here means a mistyped path gives an error record and no report
                        // at all.
                        return;
                    }
                }
                ImportExport.Report(0, ProjectWiseFolder, string.Empty, bIncludeVersions, bRecurse, bIncludeAuditTrail, bFast, OutputFileName, false,
                    bAuditTrailRecordsSince, AuditTrailRecordsSince, bAuditTrailRecordsEnd, AuditTrailRecordsEnd);
            }
        }
    }

    /// <summary>
    /// Runs the same report selection as Save-PWDocumentReport but always in fast mode and without
    /// an output file. It emits the returned tables as a single DataTable array.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "PWDocumentReportDataTable"), OutputType(typeof(DataTable[]))]
    public class GetPWDocumentReportDataTable : Cmdlet
    {
        /// <summary>
        /// Backing fields for the switches; there is no Fast switch, because fast mode is always
        /// passed as true.
        /// </summary>
        private bool bIncludeVersions = false;
        private bool bIncludeAuditTrail = false;
        private bool bRecurse = false;

        [Parameter(Position = 0)]
        public string ProjectWiseFolder { get; set; }

        [Parameter(Position = 1)]
        public string SearchName { get; set; }

        [Parameter(Position = 2)]
        public Int32 FolderId { get; set; }

        [Parameter(Position = 3)]
        public SwitchParameter IncludeVersions
        {
            get { return bIncludeVersions; }
            set { bIncludeVersions = value; }
        }
        [Parameter(Position = 4)]
        public SwitchParameter IncludeAuditTrail
        {
            get { return bIncludeAuditTrail; }
            set { bIncludeAuditTrail = value; }
        }

        [Parameter(Position = 5)]
        public SwitchParameter Recurse
        {
            get { return bRecurse; }
            set { bRecurse = value; }
        }

        /// <summary>
        /// This cmdlet has no Since parameter; Start alone sets the lower audit bound.
        /// </summary>
        [Parameter(Position = 6)]
        public DateTime AuditTrailRecordsStart { get; set; }

        [Parameter(Position = 7)]
        public DateTime AuditTrailRecordsEnd { get; set; }

        /// <summary>
        /// Date validation matches the Save cmdlet except that Start feeds the flag named for Since
        /// directly, with no Since parameter to merge.
        /// </summary>
        protected override void ProcessRecord()
        {
            // Despite its name, this flag tracks whether AuditTrailRecordsStart was accepted, and
            // it is passed to Report in the Since position.
            bool bAuditTrailRecordsSince = false;
            if (AuditTrailRecordsStart != null)
            {
                if (AuditTrailRecordsStart > new DateTime(1970, 1, 1) && AuditTrailRecordsStart < new DateTime(2200, 1, 1))
                {
                    bAuditTrailRecordsSince = true;
                }
            }
            if (!bAuditTrailRecordsSince) AuditTrailRecordsStart = System.DateTime.UtcNow;
            bool bAuditTrailRecordsEnd = false;
            if (AuditTrailRecordsEnd != null)
            {
                if (AuditTrailRecordsEnd > new DateTime(1970, 1, 1) && AuditTrailRecordsEnd < new DateTime(2200, 1, 1))
                {
                    bAuditTrailRecordsEnd = true;
                }
            }
            if (!bAuditTrailRecordsEnd) AuditTrailRecordsEnd = System.DateTime.UtcNow;

            // The initial empty DataSet is replaced by whichever branch runs; if the folder check
            // fails, the method returns before anything is written.
            DataSet dataSet = new DataSet();
            if (FolderId > 0)
            {
                // Passing true as the ninth argument and null as the file name asks Report for
                // data to return rather than a file.
                dataSet = ImportExport.Report(FolderId, string.Empty, SearchName, bIncludeVersions, bRecurse, bIncludeAuditTrail, true, null, true, 
                    bAuditTrailRecordsSince, AuditTrailRecordsStart, bAuditTrailRecordsEnd, AuditTrailRecordsEnd);
            }
            else if (!string.IsNullOrEmpty(SearchName))
            {
                dataSet = ImportExport.Report(0, string.Empty, SearchName, bIncludeVersions, bRecurse, bIncludeAuditTrail, true, null, true, 
                    bAuditTrailRecordsSince, AuditTrailRecordsStart, bAuditTrailRecordsEnd, AuditTrailRecordsEnd);
            }
            else
            {
                // An empty path skips the check, so Report is called with neither a path nor a
                // search name.
                if (!string.IsNullOrEmpty(ProjectWiseFolder))
                {
                    int folderId = PWWrapper.GetProjectNoFromPath(ProjectWiseFolder);
                    if (folderId < 1)
                    {
                        WriteError(new System.Management.Automation.ErrorRecord(
                        new Exception(string.Format(@"Folder '{0}' not found.", ProjectWiseFolder)),
                        string.Format(@"Folder '{0}' not found.", ProjectWiseFolder),
                        ErrorCategory.NotSpecified,
                        null
                    ));
                        return;
                    }
                }
                dataSet = ImportExport.Report(0, ProjectWiseFolder, string.Empty, bIncludeVersions, bRecurse, bIncludeAuditTrail, true, null, true, 
                    bAuditTrailRecordsSince, AuditTrailRecordsStart, bAuditTrailRecordsEnd, AuditTrailRecordsEnd);
            }

            // The tables are copied into a list so they can be written as one array.
            List<DataTable> dtList = new List<DataTable>();
            foreach (DataTable dt in dataSet.Tables) dtList.Add(dt);
            // With enumerateCollection set to false, the pipeline receives one DataTable[] object,
            // not each table separately; a caller indexes into it to reach a table.
            WriteObject(dtList.ToArray(), false);
        }
    }

    /// <summary>
    /// Resolves a target folder and the storage, environment and workflow ids before calling
    /// ImportExport.ImportFromSpreadsheet, then emits each imported document record.
    /// </summary>
    [Cmdlet(VerbsData.Import, "PWDocumentsBySpreadsheet")]
    public class ImportPWDocumentsBySpreadsheet : Cmdlet
    {
        [Parameter(Position = 0, Mandatory = true)]
        public string InputFile { get; set; }

        [Parameter(Position = 1)]
        public string TargetProjectWiseFolder { get; set; }

        [Parameter(Position = 2)]
        public string DefaultStorage { get; set; }

        [Parameter(Position = 3)]
        public string DefaultWorkflow { get; set; }

        [Parameter(Position = 4)]
        public string DefaultEnvironment { get; set; }

        [Parameter(Position = 5)]
        public SwitchParameter VersionIfExists { get; set; }

        protected override void ProcessRecord()
        {
            // Zero marks each id as not yet known; the folder's own settings fill these first, and
            // explicitly named defaults then override them.
            int iProjectPath = 0;
            int iStorage = 0;
            int iWorkflow = 0;
            int iEnvironment = 0;
            
            // The target folder is optional, but if a path is given it must resolve to a positive
            // id.
            if (!string.IsNullOrEmpty(TargetProjectWiseFolder))
            {
                iProjectPath = PWWrapper.GetProjectNoFromPath(TargetProjectWiseFolder);
                if (iProjectPath < 1)
                {
                    WriteError(new System.Management.Automation.ErrorRecord(
                    new Exception(string.Format(@"Folder '{0}' not found.", TargetProjectWiseFolder)),
                    string.Format(@"Folder '{0}' not found.", TargetProjectWiseFolder),
                    ErrorCategory.NotSpecified,
                    null
                ));
                    return;
                }
            }

            // The numeric property reads take index 0 from the project selected just before, so
            // they must follow a successful aaApi_SelectProject; if the select does not return 1,
            // the ids stay 0.
            if (iProjectPath > 0)
            {
                if (PWWrapper.aaApi_SelectProject(iProjectPath) == 1)
                {
                    iStorage = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.StorageAreaId, 0);
                    iEnvironment = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.EnvironmentId, 0);
                    iWorkflow = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.WorkflowId, 0);
                }
            }
            // A named default always wins over the folder's value. For example, a folder with
            // storage 5 and a DefaultStorage name becomes whatever id the name lookup returns, and
            // an id below 1 fails the check below.
            if (!string.IsNullOrEmpty(DefaultStorage)) iStorage = PWWrapper.GetStorageAreaId(DefaultStorage);
            if (!string.IsNullOrEmpty(DefaultEnvironment)) iEnvironment = PWWrapper.GetEnvironmentId(DefaultEnvironment);
            if (!string.IsNullOrEmpty(DefaultWorkflow)) iWorkflow = PWWrapper.GetWorkflowId(DefaultWorkflow);
            // Storage is the only id that must be positive; environment and workflow may remain 0
            // and are passed through as they are.
            if (iStorage < 1)
            {
                WriteError(new System.Management.Automation.ErrorRecord(
                new Exception(@"Valid default storage area OR ProjectWise folder path must be provided"),
                @"Valid default storage area OR ProjectWise folder path must be provided",
                ErrorCategory.NotSpecified,
                null
                ));
                return;
            }

            // Both the folder path text and its resolved id are passed, along with the
            // VersionIfExists switch.
            List<CommonTypes.ProjectWiseDocument> pwDocList = ImportExport.ImportFromSpreadsheet(InputFile, TargetProjectWiseFolder, 
                iProjectPath, iStorage, iEnvironment, iWorkflow, VersionIfExists);
            // With enumerateCollection true, each document record is written to the pipeline as
            // its own object.
            WriteObject(pwDocList.ToArray(), true);
        }
    }

    /// <summary>
    /// Creates a datasource configuration entry by filling a native parameter struct from the
    /// cmdlet arguments and passing it to aaApi_CreateDatasourceConfigEntry.
    /// </summary>
    [Cmdlet(VerbsCommon.New, "PWDatasourceConfigurationEntry")]
    public class NewPWDatasourceConfigurationEntry : Cmdlet
    {
        private bool bIsSSO = false;
        private bool bIsOracle = false;

        /// <summary>
        /// The sequential Unicode layout and the field order must match the native structure,
        /// because the struct is passed by reference and read field by field on the native side.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct AadsrcCreateParamsDABCONNECT
        {
            /// <summary>
            /// Must hold the managed size of the whole struct; ProcessRecord sets it with
            /// Marshal.SizeOf just before the call.
            /// </summary>
            public int cbSize;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpctstrHostName;    //  if non-NULL, gives the host name to connect to
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpctstrDescription; //  text that describes datasource config
            public int lDbType;       //  one of the ADO_... symbols
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpctstrOdbcName;    //  the ODBC name to connect with (all platforms)
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpctstrDbUserName;  //  the user name to logon to the DB with (all platforms)
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpctstrDbPassword;  //  the password to logon to the DB with (all platforms)
            [MarshalAs(UnmanagedType.Bool)]
            public bool bSSO;       //  True to use internal SELTETOR signon capability, False to force ILogon use (default )
        };

        /// <summary>
        /// The bool return uses default marshaling as a four-byte Win32 BOOL.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaApi_CreateDatasourceConfigEntry(ref AadsrcCreateParamsDABCONNECT prms);

        [Parameter(Position = 0, Mandatory = true)]
        public string ServerName { get; set; }

        [Parameter(Position = 1, Mandatory = true)]
        public string DatasourceName { get; set; }

        [Parameter(Position = 2, Mandatory = true)]
        public string ODBCConnectionName { get; set; }

        [Parameter(Position = 3, Mandatory = true)]
        public string DatabaseUser { get; set; }

        [Parameter(Position = 4, Mandatory = true)]
        public string DatabasePassword { get; set; }

        [Parameter(Position = 5)]
        public SwitchParameter IsSSO
        {
            get { return bIsSSO; }
            set { bIsSSO = value; }
        }

        [Parameter(Position = 6)]
        public SwitchParameter IsOracle
        {
            get { return bIsOracle; }
            set { bIsOracle = value; }
        }
        protected override void ProcessRecord()
        {
            // Initialization runs before the native entry is created; its result is not checked.
            PWWrapper.aaApi_Initialize(0);
            // These two constants are the only values this cmdlet ever puts in lDbType, selected
            // by the IsOracle switch.
            const int ADO_SQLServer = 2;
            const int ADO_Oracle = 1;
            AadsrcCreateParamsDABCONNECT prms = new AadsrcCreateParamsDABCONNECT();
            prms.bSSO = bIsSSO;
            prms.lpctstrHostName = ServerName;
            prms.lpctstrDescription = DatasourceName;
            prms.lpctstrOdbcName = ODBCConnectionName;
            prms.lpctstrDbUserName = DatabaseUser;
            prms.lpctstrDbPassword = DatabasePassword;
            prms.lDbType = bIsOracle ? ADO_Oracle : ADO_SQLServer;
            prms.cbSize = Marshal.SizeOf(typeof(AadsrcCreateParamsDABCONNECT));
            // Exceptions from the native call are logged with their stack trace and not rethrown;
            // a false return writes no log line and no error record.
            try
            {
                if (aaApi_CreateDatasourceConfigEntry(ref prms))
                {
                    BPSUtilities.WriteLog("Added entry OK");
                }
            }
            catch (Exception ex)
            { BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace); }
        }
    }

    /// <summary>
    /// Moves the documents and folder record of a folder, and optionally its whole branch, onto a
    /// named workflow by running direct SQL updates, and can then set every document to a named
    /// state.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "PWWorkflowByFolderPath")]
    public class SetPWWorkflowByFolderPath : Cmdlet
    {
        private bool bSubFolders = false;

        [Parameter(Position = 0, Mandatory = true)]
        public string FolderPath { get; set; }

        [Parameter(Position = 1, Mandatory = true)]
        public string WorkflowName { get; set; }

        [Parameter(Position = 2)]
        public string State { get; set; }

        [Parameter(Position = 3)]
        public SwitchParameter SubFolders
        {
            get { return bSubFolders; }
            set { bSubFolders = value; }
        }

        /// <summary>
        /// First collects the target workflow's state ids into a comma-separated list and records
        /// the first one as the default. Then, for each folder that is on a different workflow, it
        /// updates documents and finally the folder row.
        /// </summary>
        private void SetWorkflowAndState(int iProjectId, int iWorkflowId, int iDesiredStateId, bool bGetSubFolders)
        {
            // The branch table supplies every folder to visit; rows other than the starting folder
            // are skipped later unless subfolders were requested.
            DataTable dataTable = PWSearchAssembly.PWSearch.GetAllProjectsInBranch((int)iProjectId, false);
            // The views are created on every call and their results are not checked; the later
            // updates target these view names, not the base tables.
            PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_doc as select * from dms_doc");
            PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_proj as select * from dms_proj");

            // Selects the state links of the target workflow; the loop then reads each link's
            // state id by index from that selection.
            int iStateCount = PWWrapper.aaApi_SelectWorkflowStateLinks(iWorkflowId, -1);
            int iDefaultStateId = 0;
            string stateIdList = string.Empty;
            bool bDesiredStateIsInList = false;
            // For example, links with state ids 3, 7 and 9 give stateIdList "3,7,9" and
            // iDefaultStateId 3. The desired-state flag is set when any link id equals
            // iDesiredStateId, which is 0 when no State was given.
            for (int idx = 0; idx < iStateCount; ++idx)
            {
                if (idx == 0)
                {
                    iDefaultStateId = PWWrapper.aaApi_GetWorkflowStateLinkNumericProperty(
                        PWWrapper.WorkflowStateProperty.DefaultStateID, idx);
                    stateIdList = string.Format("{0}", iDefaultStateId);
                }
                else
                {
                    stateIdList += ",";
                    stateIdList += string.Format("{0}",
                        PWWrapper.aaApi_GetWorkflowStateLinkNumericProperty(
                            PWWrapper.WorkflowStateProperty.DefaultStateID, idx));
                }
                if (iDesiredStateId == PWWrapper.aaApi_GetWorkflowStateLinkNumericProperty(
                        PWWrapper.WorkflowStateProperty.DefaultStateID, idx)) bDesiredStateIsInList = true;
            }
            Debug.WriteLine(string.Format("States: {0}", stateIdList));

            int iFoldersProcessed = 0;
            foreach (DataRow row in dataTable.Rows)
            {
                int iCurProject = (int)(row["ProjectId"]);
                // Without the SubFolders switch, only the row for the starting folder is
                // processed.
                if (!bGetSubFolders && iCurProject != iProjectId) continue;
                if (PWWrapper.aaApi_SelectProject(iCurProject) == 1)
                {
                    int iCurProjectWorkflowId = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.WorkflowId, 0);
                    // A folder already on the target workflow is skipped completely, including the
                    // desired-state update.
                    if (iCurProjectWorkflowId == iWorkflowId) continue;
                    // Order matters: documents whose state already belongs to the new workflow are
                    // moved first and keep their state. The next update then resets only documents
                    // that are still on the old workflow.
                    string strSql = string.Format("update v_dms_doc set o_workflowno={0} where o_projectno={1} and o_stateno in ({2})",
                        iWorkflowId, iCurProject, stateIdList);
                    if (!PWWrapper.aaApi_ExecuteSqlStatement(strSql)) Debug.WriteLine(string.Format("Error executing: '{0}'", strSql));
                    // For example, with an old workflow 4 and new states "3,7,9": a document in
                    // state 7 was already moved with state 7 kept, while a document in state 5
                    // still on workflow 4 now gets the new workflow and default state 3.
                    strSql = string.Format("update v_dms_doc set o_workflowno={0}, o_stateno={1} where o_projectno={2} and o_workflowno={3}",
                        iWorkflowId, iDefaultStateId, iCurProject, iCurProjectWorkflowId);
                    if (!PWWrapper.aaApi_ExecuteSqlStatement(strSql)) Debug.WriteLine(string.Format("Error executing: '{0}'", strSql));
                    // Only when the named state is one of the workflow's states are all documents
                    // of the folder on the new workflow forced into it; otherwise the State
                    // argument has no effect.
                    if (bDesiredStateIsInList)
                    {
                        strSql = string.Format("update v_dms_doc set o_stateno={1} where o_projectno={2} and o_workflowno={0}",
                            iWorkflowId, iDesiredStateId, iCurProject);
                        if (!PWWrapper.aaApi_ExecuteSqlStatement(strSql)) Debug.WriteLine(string.Format("Error executing: '{0}'", strSql));
                    }
                    //Do folder last, since it is the most restrictive
                    strSql = string.Format("update v_dms_proj set o_workflowno={0}, o_stateno={1} where o_projectno={2}",
                       iWorkflowId, iDefaultStateId, iCurProject);
                    // Failed statements are only written to the debug output, and processing
                    // continues with the next folder.
                    if (!PWWrapper.aaApi_ExecuteSqlStatement(strSql)) Debug.WriteLine(string.Format("Error executing: '{0}'", strSql));
                    // The counter counts folders whose updates were attempted, not documents or
                    // successful statements.
                    WriteVerbose(string.Format("Updated {0} projects", ++iFoldersProcessed));
                }
            }
        }

        /// <summary>
        /// Checks that the folder and workflow resolve to positive ids; a State name is looked up
        /// but its id is not validated before use.
        /// </summary>
        protected override void ProcessRecord()
        {
            int folderId = PWWrapper.ProjectNoFromPath(FolderPath);
            if (folderId < 1)
            {
                WriteError(new ErrorRecord(
                    new Exception(string.Format(
                        "Folder '{0}' not found", FolderPath)),
                    "Folder not found",
                    ErrorCategory.InvalidArgument,
                    null));
                return;
            }
            int iWorkflowNo = PWWrapper.GetWorkflowId(WorkflowName);
            if (iWorkflowNo < 1)
            {
                WriteError(new ErrorRecord(
                    new Exception(string.Format(
                        "Workflow '{0}' not found", WorkflowName)),
                    "Workflow not found",
                    ErrorCategory.InvalidArgument,
                    null));
                return;
            }
            // With no State given, 0 is passed, and it affects the result only if a state link of
            // the workflow has id 0.
            int iState = 0;
            if (!string.IsNullOrEmpty(State))
            {
                iState = PWWrapper.GetStateId(State);
            }

            SetWorkflowAndState(folderId, iWorkflowNo, iState, SubFolders);
            WriteVerbose("Workflow update complete");
        }
    }

    /// <summary>
    /// Renames a folder and sets its description through aaApi_ModifyProject, logging the result
    /// instead of writing to the pipeline.
    /// </summary>
    [Cmdlet(VerbsData.Update, "PWFolderNameProps")]
    public class UpdatePWFolderNameProps : Cmdlet
    {
        [Parameter(Position = 0, Mandatory = true)]
        public string FolderPath { get; set; }

        [Parameter(Position = 1, Mandatory = true)]
        public string NewName { get; set; }

        [Parameter(Position = 2)]
        public string NewDescription { get; set; }

        protected override void ProcessRecord()
        {
            int iFolderPath = PWWrapper.ProjectNoFromPath(FolderPath);
            if (iFolderPath < 1)
            {
                WriteError(new ErrorRecord(
                    new Exception(string.Format(
                        "Folder '{0}' not found", FolderPath)),
                    "Folder not found",
                    ErrorCategory.InvalidArgument,
                    null));
                return;
            }

            // NewDescription is optional, so null is passed when it is omitted.
            if (PWWrapper.aaApi_ModifyProject(iFolderPath, 0/*No code*/, 0,
                -1, NewName, NewDescription))
            {
                BPSUtilities.WriteLog("Updated folder OK");
            }
            else
            {
                // On failure, the API's last error id is logged; no error record is written.
                BPSUtilities.WriteLog("Error updating folder {0}",
                    PWWrapper.aaApi_GetLastErrorId());
            }
        }
    }

    /// <summary>
    /// Removes the workflow and state from a folder, and optionally its branch, by setting them to
    /// 0 in both the document and folder rows through SQL on the same views as the Set cmdlet.
    /// </summary>
    [Cmdlet(VerbsCommon.Clear, "PWWorkflowByFolderPath")]
    public class ClearPWWorkflowByFolderPath : Cmdlet
    {
        private bool bSubFolders = false;

        [Parameter(Position = 0, Mandatory = true)]
        public string FolderPath { get; set; }

        [Parameter(Position = 1)]
        public SwitchParameter SubFolders
        {
            get { return bSubFolders; }
            set { bSubFolders = value; }
        }

        /// <summary>
        /// Visits the branch in the same way as SetWorkflowAndState, but has no state list to
        /// build.
        /// </summary>
        private void ClearWorkflowAndState(int iProjectId, bool bGetSubFolders)
        {
            DataTable dataTable = PWSearchAssembly.PWSearch.GetAllProjectsInBranch((int)iProjectId, false);
            PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_doc as select * from dms_doc");
            PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_proj as select * from dms_proj");

            int iFoldersProcessed = 0;
            foreach (DataRow row in dataTable.Rows)
            {
                int iCurProject = (int)(row["ProjectId"]);
                if (!bGetSubFolders && iCurProject != iProjectId) continue;
                if (PWWrapper.aaApi_SelectProject(iCurProject) == 1)
                {
                    int iCurProjectWorkflowId = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.WorkflowId, 0);
                    // Folders with no workflow (id 0 or less) are skipped and are not counted.
                    if (iCurProjectWorkflowId <= 0) continue;
                    // The {0} placeholder appears twice, so both workflow and state become 0. Only
                    // documents on the folder's own current workflow are changed; documents on any
                    // other workflow keep theirs.
                    string strSql = string.Format("update v_dms_doc set o_workflowno={0}, o_stateno={0} where o_projectno={1} and o_workflowno={2}",
                        0, iCurProject, iCurProjectWorkflowId);
                    if (!PWWrapper.aaApi_ExecuteSqlStatement(strSql)) Debug.WriteLine(string.Format("Error executing: '{0}'", strSql));

                    //Do folder last, since it is the most restrictive
                    strSql = string.Format("update v_dms_proj set o_workflowno={0}, o_stateno={1} where o_projectno={2}",
                       0, 0, iCurProject);
                    if (!PWWrapper.aaApi_ExecuteSqlStatement(strSql)) Debug.WriteLine(string.Format("Error executing: '{0}'", strSql));
                    // The count includes folders whose statements failed, because failures are
                    // only written to the debug output.
                    WriteVerbose(string.Format("Cleared {0} projects", ++iFoldersProcessed));
                }
            }
        }

        protected override void ProcessRecord()
        {
            int folderId = PWWrapper.ProjectNoFromPath(FolderPath);
            if (folderId < 1)
            {
                WriteError(new ErrorRecord(
                    new Exception(string.Format(
                        "Folder '{0}' not found", FolderPath)),
                    "Folder not found",
                    ErrorCategory.InvalidArgument,
                    null));
                return;
            }

            ClearWorkflowAndState(folderId, SubFolders);
            WriteVerbose("Workflow clear complete");
        }
    }

    /// <summary>
    /// Assigns an environment to a folder or its branch through aaApi_ModifyProject2, changing a
    /// folder only when no linked attribute data is found for its documents.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "PWEnvironmentByFolderPath")]
    public class SetPWEnvironmentByFolderPath : Cmdlet
    {
        private bool bSubFolders = false;

        [Parameter(Position = 0, Mandatory = true)]
        public string FolderPath { get; set; }

        [Parameter(Position = 1, Mandatory = true)]
        public string Environment { get; set; }

        [Parameter(Position = 2)]
        public SwitchParameter SubFolders
        {
            get { return bSubFolders; }
            set { bSubFolders = value; }
        }

        /// <summary>
        /// Each folder takes one of two paths. If GetEnvTableInfoByProject succeeds, its
        /// environment id and field id drive the check. Otherwise, the folder is selected and its
        /// environment id is read, and the field number comes from selecting that environment.
        /// </summary>
        private void SetEnvironment(int iProjectId, int iEnvironmentId, bool bGetSubFolders)
        {
            DataTable dataTable = PWSearchAssembly.PWSearch.GetAllProjectsInBranch((int)iProjectId, false);
            int iFoldersProcessed = 0;
            foreach (DataRow row in dataTable.Rows)
            {
                int iCurProject = (int)(row["ProjectId"]);
                // Without the SubFolders switch, only the starting folder's row is processed.
                if (!bGetSubFolders && iCurProject != iProjectId) continue;
                int iEnvId = 0;
                int iFieldID = 0;
                int iCodeNoForLinkage = 0;
                if (PWWrapper.aaApi_GetEnvTableInfoByProject(iCurProject, ref iEnvId, ref iFieldID, ref iCodeNoForLinkage))
                {
                    // A folder already on the requested environment is left unchanged and is not
                    // counted.
                    if (iEnvId != iEnvironmentId)
                    {
                        int iLinkedCount = 0;
                        // The change goes ahead only when the link-data selection for the folder's
                        // documents on the current environment's field returns 0; any other result
                        // leaves the folder as it is without a message.
                        if (PWWrapper.aaApi_SelectLinkDataByObject(iFieldID, PWWrapper.ObjectTypeForLinkData.Document,
                            iCurProject, 0, null, ref iLinkedCount, null, PWWrapper.LinkDataSelectFlags.None) == 0)
                        {
                            // Only the flags, EnvironmentID and VaultID are set on the descriptor;
                            // all other fields keep their default values.
                            PWWrapper.VaultDescriptor project = new PWWrapper.VaultDescriptor();
                            project.Flags = (uint)(PWWrapper.VaultDescriptorFlags.Create |
                            PWWrapper.VaultDescriptorFlags.Update);
                            project.EnvironmentID = iEnvironmentId;
                            project.VaultID = iCurProject;
                            if (PWWrapper.aaApi_ModifyProject2(ref project))
                            {
                                WriteVerbose(string.Format("Updated {0} projects", ++iFoldersProcessed));
                            }
                            else
                            {
                                // Failures are reported only through verbose output, naming the
                                // folder by its path.
                                WriteVerbose(string.Format("Error setting new environment on '{0}'",
                                    PWWrapper.GetProjectNamePath2(iCurProject)));
                            }
                        }
                    }
                }
                else
                {
                    // This fallback path is used when the environment table lookup fails; if the
                    // select does not return 1, the folder is skipped silently.
                    if (PWWrapper.aaApi_SelectProject(iCurProject) == 1)
                    {
                        bool bUseEnvId = false;
                        int iCurProjectEnvId = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.EnvironmentId, 0);
                        // A positive environment id that differs from the target goes through the
                        // same linked-data check. A matching id changes nothing, and an id of 0 or
                        // less means no environment, so the new one is applied without a check.
                        if (iCurProjectEnvId > 0)
                        {
                            if (iCurProjectEnvId != iEnvironmentId)
                            {
                                // The field number is read by index 0 from the environment
                                // selected here, so this read must follow a successful
                                // aaApi_SelectEnv.
                                if (PWWrapper.aaApi_SelectEnv(iCurProjectEnvId) == 1)
                                {
                                    int iEnvFieldNo = PWWrapper.aaApi_GetEnvNumericProperty(PWWrapper.EnvironmentProperty.FieldNo, 0);
                                    int iLinkedCount = 0;
                                    if (PWWrapper.aaApi_SelectLinkDataByObject(iEnvFieldNo, PWWrapper.ObjectTypeForLinkData.Document,
                                        iCurProject, 0, null, ref iLinkedCount, null, PWWrapper.LinkDataSelectFlags.None) == 0)
                                    {
                                        bUseEnvId = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            bUseEnvId = true;
                        }
                        if (bUseEnvId)
                        {
                            PWWrapper.VaultDescriptor project = new PWWrapper.VaultDescriptor();
                            project.Flags = (uint)(PWWrapper.VaultDescriptorFlags.Create |
                            PWWrapper.VaultDescriptorFlags.Update);
                            project.EnvironmentID = iEnvironmentId;
                            project.VaultID = iCurProject;
                            if (PWWrapper.aaApi_ModifyProject2(ref project))
                            {
                                WriteVerbose(string.Format("Updated {0} projects", ++iFoldersProcessed));
                            }
                            else
                            {
                                WriteVerbose(string.Format("Error setting new environment on '{0}'",
                                    PWWrapper.GetProjectNamePath2(iCurProject)));
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Checks that both the folder path and the environment name resolve to positive ids before
        /// any folder is changed.
        /// </summary>
        protected override void ProcessRecord()
        {
            int folderId = PWWrapper.ProjectNoFromPath(FolderPath);
            if (folderId < 1)
            {
                WriteError(new ErrorRecord(
                    new Exception(string.Format(
                        "Folder '{0}' not found", FolderPath)),
                    "Folder not found",
                    ErrorCategory.InvalidArgument,
                    null));
                return;
            }
            int iEnvironment = PWWrapper.GetEnvironmentId(Environment);
            if (iEnvironment < 1)
            {
                WriteError(new ErrorRecord(
                    new Exception(string.Format(
                        "Environment '{0}' not found", Environment)),
                    "Environment not found",
                    ErrorCategory.InvalidArgument,
                    null));
                return;
            }

            SetEnvironment(folderId, iEnvironment, SubFolders);
            WriteVerbose("Environment update complete");
        }
    }
}
