/*
 * Provides four PowerShell cmdlets that list, filter and create ProjectWise folders through
 * PWWrapper calls, the search assembly and the ProjectWiseFolder type. The two Get cmdlets resolve
 * a starting folder from an ID, a path or a name, and gather folder objects for that folder alone
 * or for its whole branch. They write the folders to the pipeline one by one: one keeps only rich
 * projects, and the other can also export a sorted spreadsheet. The two New cmdlets turn storage
 * area, environment and workflow names into IDs and create each missing path, leaving existing
 * folders as they are. The cmdlets share no state, and each does all its work in one ProcessRecord
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using static DALVERIO.CommonTypes;

namespace DALVERIO
{
    /// <summary>
    /// Writes the rich-project folders found by name, under a path's branch, or at a single path. A
    /// folder is kept only when its IsRichProject is true.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "PWRichProjects")]
    public class GetPWRichProjects : Cmdlet
    {
        /// <summary>
        /// Backing field for JustOne. When set, only the folder at FolderPath is examined, and a
        /// valid path becomes required.
        /// </summary>
        private bool bJustOneFolder = false;
        private bool bBypassSearchAssembly = false;

        /// <summary>
        /// Resolved to a project ID. An ID below 1 stops the call with an error, even when
        /// FolderName is also given.
        /// </summary>
        [Parameter(Position = 0)]
        public String FolderPath { get; set; }

        /// <summary>
        /// When non-empty, this decides which folders are examined ahead of FolderPath: every
        /// folder the name search returns is built and filtered.
        /// </summary>
        [Parameter(Position = 1)]
        public String FolderName { get; set; }

        [Parameter(Position = 2)]
        public SwitchParameter JustOne { get { return bJustOneFolder; } set { bJustOneFolder = value; } }

        [Parameter(Position = 3)]
        public SwitchParameter BypassSearchAssembly { get { return bBypassSearchAssembly; } set { bBypassSearchAssembly = value; } }

        /// <summary>
        /// Resolves the path first, then checks the JustOne precondition, then builds candidates
        /// from the name, the branch or the single folder, and filters them last.
        /// </summary>
        protected override void ProcessRecord()
        {
            System.Data.DataTable foldersDT = new System.Data.DataTable();
            List<CommonTypes.ProjectWiseFolder> folders = new List<CommonTypes.ProjectWiseFolder>();

            // Stays 0 when no path is given, and the branch search below is then called with ID 0.
            int folderProjectID = 0;
            if (!String.IsNullOrEmpty(FolderPath))
            {          
                folderProjectID = PWWrapper.ProjectNoFromPath(FolderPath);
                if (folderProjectID < 1)
                {
                    base.WriteError(new ErrorRecord(new Exception(String.Format("'{0}' is not a valid folder name", FolderPath)),
                    String.Format("'{0}' is not a valid folder name", FolderPath),
                        ErrorCategory.NotSpecified, null));
                    return;
                }
            }

            // JustOne with no resolved path leaves no folder to build, so the call stops here with
            // no output.
            if (bJustOneFolder && folderProjectID < 1)
            {
                base.WriteError(new ErrorRecord(new Exception("Valid folder path must be provided with the JustOne flag"), 
                    "Valid folder path must be provided with the JustOne flag",
                    ErrorCategory.NotSpecified, null));
                return;
            }

            if (!String.IsNullOrEmpty(FolderName))
            {               
                // Only the name argument is filled in. The returned count drives the indexed ID
                // reads below.
                int projectCount = PWWrapper.aaApi_SelectProjectsByProp(String.Empty, FolderName, String.Empty, String.Empty);
                if (projectCount > 0)
                {
                    List<Int32> projectIDs = new List<int>();
                    // Every ID is read by index right after the select call, before any folder
                    // object is built.
                    for (int i = 0; i < projectCount; i++)
                    {
                        projectIDs.Add(PWWrapper.aaApi_GetProjectId(i));
                    }

                    foreach (int projectID in projectIDs)
                    {
                        ProjectWiseFolder folder = new ProjectWiseFolder(projectID);
                        folders.Add(folder);
                    }
                }
                else
                {
                    // Zero matches is reported as an error, and nothing is written.
                    base.WriteError(new ErrorRecord(new Exception("Valid folder name must be provided"),
                        "Valid folder name must be provided",
                        ErrorCategory.NotSpecified, null));
                    return;
                }
            }
            else
            {
                if (!bJustOneFolder)
                {
                    // Branch search through the search assembly. Each returned row must carry an
                    // integer ProjectID column, which is cast in the loop below.
                    foldersDT = PWSearchAssembly.PWSearch.GetAllProjectsInBranch(folderProjectID, false);
                    // An empty table ends the call with an error instead of writing an empty
                    // result.
                    if (foldersDT.Rows.Count == 0)
                    {
                        base.WriteError(new ErrorRecord(new Exception(String.Format("No folders found for '{0}'", FolderPath)),
                                "No folders found",
                                ErrorCategory.InvalidResult, null));
                        return;
                    }
                    else
                    {
                        base.WriteVerbose(String.Format("Found {0} folders", foldersDT.Rows.Count));
                        foreach (System.Data.DataRow folderInfoRow in foldersDT.Rows)
                        {
                            ProjectWiseFolder folder = new ProjectWiseFolder((int)folderInfoRow["ProjectID"]);
                            folders.Add(folder);
                        }
                    }                   
                }
                else
                {
                    // JustOne route: only the folder at the resolved path is built, with no
                    // search.
                    ProjectWiseFolder folder = new ProjectWiseFolder(folderProjectID);
                    folders.Add(folder);
                }
            }

            // Filtering happens after every folder is built. For example, a branch of 50 folders
            // holding 3 rich projects builds 50 objects and writes 3.
            List<ProjectWiseFolder> richfoldersonly = folders.Where(folder => folder.IsRichProject == true).ToList();
            // Passing true enumerates the array, so each folder reaches the pipeline as its own
            // object rather than as one array.
            base.WriteObject(richfoldersonly.ToArray(), true);
        }
    }

    /// <summary>
    /// Writes folders chosen by ID, path or name, optionally just one, and can also save them as a
    /// spreadsheet sorted by full path.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "PWFolders")]
    public class GetPWFolders : Cmdlet
    {
        private bool bJustOneFolder = false;
        private bool bBypassSearchAssembly = false;
        /// <summary>
        /// Backing field for Slow. When set, search-assembly rows are turned into folders through
        /// the ID constructor instead of being filled from the row's columns.
        /// </summary>
        private bool bSlow = false;

        /// <summary>
        /// A value above 0 is used directly as the start folder and overrides FolderPath.
        /// FolderName is then ignored as well.
        /// </summary>
        [Parameter(Position = 0)]
        public Int32 FolderID { get; set; }

        [Parameter(Position = 1)]
        public String FolderPath { get; set; }

        [Parameter(Position = 2)]
        public String FolderName { get; set; }

        [Parameter(Position = 3)]
        public SwitchParameter JustOne { get { return bJustOneFolder; } set { bJustOneFolder = value; } }

        [Parameter(Position = 4)]
        public SwitchParameter BypassSearchAssembly { get { return bBypassSearchAssembly; } set { bBypassSearchAssembly = value; } }

        /// <summary>
        /// When non-empty, the gathered folders are also saved to this file before being written to
        /// the pipeline.
        /// </summary>
        [Parameter(Position = 5)]
        public String OutputFileName { get; set; }

        [Parameter(Position = 6)]
        public SwitchParameter Slow { get { return bSlow; } set { bSlow = value; } }

        /// <summary>
        /// Resolves a start ID, gathers folders by name, by branch or singly, optionally exports
        /// them, then writes them. Exceptions while gathering or exporting are only logged, so the
        /// folders gathered so far are still written.
        /// </summary>
        protected override void ProcessRecord()
        {
            Console.WriteLine(String.Format("FolderID: {0}", FolderID));
            System.Data.DataTable foldersDT = new System.Data.DataTable();
            List<CommonTypes.ProjectWiseFolder> folders = new List<CommonTypes.ProjectWiseFolder>();

            int folderProjectID = 0;
            try
            {
                // Precedence is FolderID first, then FolderPath. When neither is set, the ID stays
                // 0.
                if (FolderID > 0)
                {
                    folderProjectID = FolderID;
                }
                else if (!String.IsNullOrEmpty(FolderPath))
                {
                    Console.WriteLine(String.Format("Looking for folder '{0}'", FolderPath));
                    folderProjectID = PWWrapper.ProjectNoFromPath(FolderPath);
                    Console.WriteLine(String.Format("Folder '{0}' was found with ID {1}", FolderPath, folderProjectID));
                    if (folderProjectID < 1)
                    {
                        base.WriteError(new ErrorRecord(new Exception(String.Format("'{0}' is not a valid folder name", FolderPath)),
                            String.Format("'{0}' is not a valid folder name", FolderPath),
                            ErrorCategory.NotSpecified, null));
                        return;
                    }
                }
                // JustOne needs a start folder resolved from either FolderID or FolderPath.
                if (bJustOneFolder && folderProjectID < 1)
                {
                    base.WriteError(new ErrorRecord(new Exception("Valid folder path must be provided with the JustOne flag"),
                        "Valid folder path must be provided with the JustOne flag",
                        ErrorCategory.NotSpecified, null));
                    return;
                }
            }
            catch (Exception ex)
            {
                // An exception while resolving the start folder is logged and reported, and
                // nothing is written.
                BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
                base.WriteError(new ErrorRecord(ex, ex.Message, ErrorCategory.NotSpecified, null));
                return;
            }

            // The name search runs only when no start folder was resolved. For example, FolderID
            // 10 together with a FolderName lists the branch of folder 10 and never searches by
            // name.
            if (!String.IsNullOrEmpty(FolderName) && folderProjectID < 1)
            {
                try
                {
                    // Same name search as Get-PWRichProjects. The IDs are read by index after the
                    // count is returned.
                    int projectCount = PWWrapper.aaApi_SelectProjectsByProp(String.Empty, FolderName, String.Empty, String.Empty);
                    if (projectCount > 0)
                    {
                        List<Int32> projectIDs = new List<int>();
                        for (int i = 0; i < projectCount; i++)
                        {
                            projectIDs.Add(PWWrapper.aaApi_GetProjectId(i));
                        }

                        foreach (int projectID in projectIDs)
                        {
                            ProjectWiseFolder folder = new ProjectWiseFolder(projectID);
                            folders.Add(folder);
                        }
                    }
                    else
                    {
                        base.WriteError(new ErrorRecord(new Exception("Valid folder name must be provided"),
                            "Valid folder name must be provided",
                            ErrorCategory.NotSpecified, null));
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Only logged: the call continues and writes whatever folders were added
                    // before the exception.
                    BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
                }
            }
            else
            {
                if (!bJustOneFolder)
                {
                    try
                    {
                        // The bypass route selects the branch through PWWrapper and builds each
                        // folder by ID, without the search-assembly table or the fast row path.
                        if (bBypassSearchAssembly)
                        {
                            // The count returned here bounds the indexed ID reads. Unlike the
                            // search-assembly route, a count of 0 is not reported and simply
                            // yields no folders.
                            int iFoldersCount = PWWrapper.aaApi_SelectProjectsFromBranch(folderProjectID, null, null, null, null);
                            List<int> folderIDs = new List<int>();
                            for (int i = 0; i < iFoldersCount; i++)
                            {
                                folderIDs.Add(PWWrapper.aaApi_GetProjectId(i));
                            }
                            foreach (int fid in folderIDs)
                            {
                                ProjectWiseFolder folder = new ProjectWiseFolder(fid);
                                folders.Add(folder);
                            }
                        }
                        else
                        {
                            // On this route an empty table stops the call with an error.
                            foldersDT = PWSearchAssembly.PWSearch.GetAllProjectsInBranch(folderProjectID, false);
                            if (foldersDT.Rows.Count == 0)
                            {
                                base.WriteError(new ErrorRecord(new Exception(String.Format("No folders found for '{0}'", FolderPath)),
                                        "No folders found",
                                        ErrorCategory.InvalidResult, null));
                                return;
                            }
                            else
                            {
                                base.WriteVerbose(String.Format("Found {0} folders", foldersDT.Rows.Count));
                                // These three ID-keyed lookups are built once per call, so the
                                // fast path resolves names for each row from the lookups alone.
                                var environments = PWWrapper.GetEnvironmentsById();
                                var workflows = PWWrapper.GetWorkflowsById();
                                var storages = PWWrapper.GetStoragesById();
                                foreach (System.Data.DataRow folderInfoRow in foldersDT.Rows)
                                {
                                    // Fast path: the folder is filled straight from the row's
                                    // columns. Each column named below must exist, and the integer
                                    // ones must hold Int32 values; otherwise the cast throws, and
                                    // the catch ends the loop while keeping the folders added so
                                    // far.
                                    if (!bSlow)
                                    {
                                        var folder = new ProjectWiseFolder();
                                        folder.ProjectID = (int)folderInfoRow["ProjectID"];
                                        folder.Code = folderInfoRow["ProjectCode"].ToString();
                                        folder.Name = folderInfoRow["ProjectName"].ToString();
                                        folder.Description = folderInfoRow["ProjectDescription"].ToString();
                                        // A ClassID above 0 marks a rich project. For example,
                                        // ClassID 0 gives false and ClassID 12 gives true.
                                        folder.IsRichProject = (int)folderInfoRow["ClassID"] > 0;
                                        folder.ClassID = (int)folderInfoRow["ClassID"];
                                        folder.InstanceID = (int)folderInfoRow["InstanceID"];
                                        folder.EnvironmentID = (int)folderInfoRow["EnvironmentID"];
                                        folder.WorkflowID = (int)folderInfoRow["WorkflowID"];
                                        folder.ParentID = (int)folderInfoRow["ParentID"];
                                        folder.StorageID = (int)folderInfoRow["StorageID"];
                                        // Any stored value above 0 counts as a parent.
                                        folder.IsParent = (int)folderInfoRow["IsParent"] > 0;
                                        // The Old values start as copies of the current name and
                                        // description, so each pair matches until one side is
                                        // changed.
                                        folder.OldName = folder.Name;
                                        folder.OldDescription = folder.Description;
                                        // An ID with no entry in its lookup leaves that property
                                        // as the parameterless constructor set it.
                                        if (storages.ContainsKey(folder.StorageID)) folder.Storage = storages[folder.StorageID];
                                        if (workflows.ContainsKey(folder.WorkflowID)) folder.Workflow = workflows[folder.WorkflowID];
                                        if (environments.ContainsKey(folder.EnvironmentID)) folder.Environment = environments[folder.EnvironmentID];
                                        folders.Add(folder);
                                    }
                                    else
                                    {
                                        // Slow path: the ID constructor builds each folder on its
                                        // own, and the lookups above are not used.
                                        ProjectWiseFolder folder = new ProjectWiseFolder((int)folderInfoRow["ProjectID"]);
                                        folders.Add(folder);
                                    } 
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
                    }
                }
                else
                {
                    // Reached only with an ID of at least 1, because the JustOne check above
                    // returns otherwise.
                    ProjectWiseFolder folder = new ProjectWiseFolder(folderProjectID);
                    folders.Add(folder);
                }
            }

            // Export step. A failure is logged, and the folders are still written to the pipeline
            // afterwards.
            if (!String.IsNullOrEmpty(OutputFileName))
            {
                try
                {
                    System.Data.DataTable resultsTable = new System.Data.DataTable();
                    // Eleven typed columns: ProjectID holds Int32, IsRichProject holds Boolean,
                    // and the rest hold strings.
                    resultsTable.Columns.Add(new System.Data.DataColumn("FullPath", System.Type.GetType("System.String")));
                    resultsTable.Columns.Add(new System.Data.DataColumn("Name", System.Type.GetType("System.String")));
                    resultsTable.Columns.Add(new System.Data.DataColumn("Description", System.Type.GetType("System.String")));
                    resultsTable.Columns.Add(new System.Data.DataColumn("ProjectID", System.Type.GetType("System.Int32")));
                    resultsTable.Columns.Add(new System.Data.DataColumn("ProjectGUID", System.Type.GetType("System.String")));
                    resultsTable.Columns.Add(new System.Data.DataColumn("ProjectURN", System.Type.GetType("System.String")));
                    resultsTable.Columns.Add(new System.Data.DataColumn("Code", System.Type.GetType("System.String")));
                    resultsTable.Columns.Add(new System.Data.DataColumn("Storage", System.Type.GetType("System.String")));
                    resultsTable.Columns.Add(new System.Data.DataColumn("Environment", System.Type.GetType("System.String")));
                    resultsTable.Columns.Add(new System.Data.DataColumn("Workflow", System.Type.GetType("System.String")));
                    resultsTable.Columns.Add(new System.Data.DataColumn("IsRichProject", System.Type.GetType("System.Boolean")));
                    foreach (var folder in folders)
                    {
                        System.Data.DataRow row = resultsTable.NewRow();
                        row["FullPath"] = folder.FullPath;
                        row["Name"] = folder.Name;
                        row["Description"] = folder.Description;
                        row["ProjectID"] = folder.ProjectID;
                        row["ProjectGUID"] = folder.ProjectGUIDString;
                        row["ProjectURN"] = folder.ProjectURN;
                        row["Code"] = folder.Code;
                        row["Storage"] = folder.Storage;
                        row["Environment"] = folder.Environment;
                        row["Workflow"] = folder.Workflow;
                        row["IsRichProject"] = folder.IsRichProject;
                        resultsTable.Rows.Add(row);
                    }
                    // Sorting the default view and copying it with ToTable produces a new table in
                    // FullPath order. Folders gathered in branch order are therefore saved ordered
                    // by path string.
                    resultsTable.DefaultView.Sort = "FullPath";
                    var sortedResultsTable = resultsTable.DefaultView.ToTable();
                    System.Data.DataSet outputDS = new System.Data.DataSet();
                    // The sorted copy is wrapped in a DataSet because the XLSX writer is called
                    // with a DataSet.
                    outputDS.Tables.Add(sortedResultsTable);
                    XLSXDataSetTools.DataSetToXLSXFast(outputDS, OutputFileName);
                    Console.WriteLine(String.Format("Wrote '{0}' OK", OutputFileName));
                }
                catch (Exception ex)
                {
                    BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
                }
            }
            // The pipeline output keeps the gathering order, not the sorted order used for the
            // file.
            base.WriteObject(folders.ToArray(), true);
        }
    }

    /// <summary>
    /// Creates one folder path with a named storage area and an optional environment and workflow,
    /// or returns the folder if the path already exists.
    /// </summary>
    [Cmdlet(VerbsCommon.New, "PWFolder")]
    public class NewPWFolder : Cmdlet
    {
        [Parameter(Position=0, Mandatory = true)]
        public String FolderPath { get; set; }
        [Parameter(Position = 1, Mandatory = true)]
        public String StorageArea { get; set; }
        [Parameter(Position = 2)]
        public String Environment { get; set; }
        [Parameter(Position = 3)]
        public String Workflow { get; set; }
        protected override void ProcessRecord()
        {
            // Holds the ID from the existence check and, when that finds nothing, the ID returned
            // by the creation call.
            int newFolderID = 0;
            var folders = new List<ProjectWiseFolder>();
            // An existing folder is returned as it is. Its storage area, environment and workflow
            // are neither compared nor changed.
            if ((newFolderID = PWWrapper.GetProjectNoFromPath(this.FolderPath)) > 0)
            {
                BPSUtilities.WriteLog("Folder '{0}' already exists.", FolderPath);
                var existingFolder = new ProjectWiseFolder(newFolderID);
                folders.Add(existingFolder);
            }
            else
            {
                int storageAreaID = PWWrapper.GetStorageAreaId(StorageArea);
                // Without a storage area ID above 0, nothing is created and the unknown name is
                // only logged.
                if (storageAreaID > 0)
                {
                    // Both IDs stay 0 unless a name is supplied for them.
                    int envID = 0;
                    int workflowID = 0;
                    if(!String.IsNullOrEmpty(this.Environment))
                    {
                        envID = PWWrapper.GetEnvironmentId(this.Environment);
                    }

                    if (!String.IsNullOrEmpty(this.Workflow))
                    {
                        workflowID = PWWrapper.GetWorkflowId(this.Workflow);
                    }

                    // Creation counts as successful when the returned ID is above 0, and that ID
                    // then builds the returned folder.
                    if ((newFolderID = PWWrapper.BuildPathWithBackslashesOnly(FolderPath, -1, envID, storageAreaID, workflowID)) > 0)
                    {
                        BPSUtilities.WriteLog("Created '{0}' OK", FolderPath);
                        var newFolder = new ProjectWiseFolder(newFolderID);
                        folders.Add(newFolder);
                    }
                    else
                    {
                        // A failed creation logs the path with the last error ID and writes
                        // nothing.
                        BPSUtilities.WriteLog("Error creating '{0}' {1}", FolderPath, PWWrapper.aaApi_GetLastErrorId());
                    }
                }
                else
                {
                    BPSUtilities.WriteLog("Storage area '{0}' not found.", StorageArea);
                }              
            }

            // Writes output only when a folder was found or created, so every failure above leaves
            // the pipeline empty.
            if (folders.Count > 0)
                base.WriteObject(folders.ToArray(), true);
        }
    }

    /// <summary>
    /// Creates the folders listed in spreadsheet rows, resolving each row's storage area,
    /// environment and workflow by name and falling back to the parameter defaults.
    /// </summary>
    [Cmdlet(VerbsCommon.New, "PWFoldersFromSpreadsheet")]
    public class NewPWFoldersFromSpreadsheet : Cmdlet
    {
        [Parameter(Position = 0, HelpMessage = "The InputFileName is required, and specified the parameters to be used to create new folders.", Mandatory = true)]
        public String InputFileName { get; set; }
        [Parameter(Position = 1, HelpMessage = "If the default new parent path is specified, it will be prepended to the folder path specified in the spreadsheet.")]
        public String DefaultNewParentPath { get; set; }
        [Parameter(Position = 2, HelpMessage = "The default storage area is required, and will be applied to all new folders if one is not specified in the spreadsheet.", Mandatory = true)]
        public String DefaultStorageArea { get; set; }
        [Parameter(Position = 3, HelpMessage = "If the default environment is specified, it will be applied to all new folders if one is not specified in the spreadsheet.")]      
        public String DefaultEnvironment { get; set; }
        [Parameter(Position = 4, HelpMessage = "If the default workflow is specified, it will be applied to all new folders if one is not specified in the spreadsheet.")]
        public String DefaultWorkflow { get; set; }

        /// <summary>
        /// Loads the workbook, caches name-to-ID lists for environments, workflows and storage
        /// areas, then walks every row of every sheet. Rows whose path exists or that have no
        /// storage area are skipped, and the first exception stops every remaining row.
        /// </summary>
        protected override void ProcessRecord()
        {
            // A missing input file is reported as an error, and nothing else runs.
            if(System.IO.File.Exists(InputFileName))
            {
                System.Data.DataSet ds = XLSXDataSetTools.DataSetFromXSLX(InputFileName);
                int envCount = PWWrapper.aaApi_SelectAllEnvs(true);
                // Keys ignore case, so a spreadsheet value such as 'design' matches an environment
                // named 'Design'. When two names differ only by case, the one at the lower index
                // keeps the key.
                var envNameIDPairs = new SortedList<String, Int32>(StringComparer.CurrentCultureIgnoreCase);
                for (Int32 i = 0; i < envCount; i++)
                {
                    // ContainsKey guards Add, which throws on a duplicate key in a SortedList.
                    if (!envNameIDPairs.ContainsKey(PWWrapper.aaApi_GetEnvStringProperty(PWWrapper.EnvironmentProperty.ENV_NAME, i)))
                    {
                        envNameIDPairs.Add(PWWrapper.aaApi_GetEnvStringProperty(PWWrapper.EnvironmentProperty.ENV_NAME, i), PWWrapper.aaApi_GetEnvId(i));
                    }
                }

                int wfCount = PWWrapper.aaApi_SelectAllWorkflows();
                var wfNameIDPairs = new SortedList<String, Int32>(StringComparer.CurrentCultureIgnoreCase);
                for (int i = 0; i < wfCount; i++)
                {
                    if (!wfNameIDPairs.ContainsKey(PWWrapper.aaApi_GetWorkflowStringProperty(PWWrapper.WorkflowProperty.WF_NAME, i)))
                    {
                        wfNameIDPairs.Add(PWWrapper.aaApi_GetWorkflowStringProperty(PWWrapper.WorkflowProperty.WF_NAME, i), PWWrapper.aaApi_GetWorkflowId(i));
                    }
                }

                int saCount = PWWrapper.aaApi_SelectAllStorages();
                var saNameIDPairs = new SortedList<String, Int32>(StringComparer.CurrentCultureIgnoreCase);
                for (int i = 0; i < saCount; i++)
                {
                    if (!saNameIDPairs.ContainsKey(PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.STR_NAME, i)))
                    {
                        saNameIDPairs.Add(PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.STR_NAME, i), PWWrapper.aaApi_GetStorageId(i));
                    }
                }

                // Every sheet is processed. FullPath, Storage, Environment, Workflow and
                // Description are read by name from each row, while NewParentPath is optional.
                for (int tableID = 0; tableID < ds.Tables.Count; tableID++)
                {
                    Boolean bTableHasNewParentPathInformation = false;
                    // Whether NewParentPath exists is checked once per table, so rows in sheets
                    // without that column go straight to the default parent.
                    if (ds.Tables[tableID].Columns.Contains("NewParentPath"))
                    {
                        bTableHasNewParentPathInformation = true;
                    }

                    base.WriteVerbose(String.Format("Processing table '{0}'.", ds.Tables[tableID].TableName));
                    foreach (System.Data.DataRow folderRow in ds.Tables[tableID].Rows)
                    {
                        try
                        {
                            // Path precedence is the row's NewParentPath, then
                            // DefaultNewParentPath, then FullPath alone. For example,
                            // NewParentPath 'Projects\North' and FullPath 'Site A' give
                            // 'Projects\North\Site A'.
                            String newFolderPath = folderRow["FullPath"].ToString();
                            if (bTableHasNewParentPathInformation)
                            {
                                if (!String.IsNullOrEmpty(folderRow["NewParentPath"].ToString()))
                                {
                                    newFolderPath = folderRow["NewParentPath"].ToString() + "\\" + folderRow["FullPath"].ToString();
                                }
                                else if (!String.IsNullOrEmpty(DefaultNewParentPath))
                                {
                                    newFolderPath = DefaultNewParentPath + "\\" + folderRow["FullPath"].ToString();
                                }
                            }
                            else if (!String.IsNullOrEmpty(DefaultNewParentPath))
                            {
                                newFolderPath = DefaultNewParentPath + "\\" + folderRow["FullPath"].ToString();
                            }

                            // An existing path is skipped without touching its storage area,
                            // environment, workflow or description.
                            int newFolderProjectID = PWWrapper.GetProjectNoFromPath(newFolderPath);
                            if (newFolderProjectID > 0)
                            {
                                Console.WriteLine(String.Format("'{0}' exists.", newFolderPath));
                                continue;
                            }

                            // Storage comes from the row first, then from DefaultStorageArea. For
                            // example, an unknown row value 'Archive' with a known default 'Main'
                            // gives Main's ID.
                            int saID = 0;
                            if (!String.IsNullOrEmpty(folderRow["Storage"].ToString()))
                            {
                                if (saNameIDPairs.ContainsKey(folderRow["Storage"].ToString()))
                                    saID = saNameIDPairs[folderRow["Storage"].ToString()];
                            }

                            if(saID == 0)
                            {
                                if (!String.IsNullOrEmpty(DefaultStorageArea))
                                {
                                    if (saNameIDPairs.ContainsKey(DefaultStorageArea))
                                        saID = saNameIDPairs[DefaultStorageArea];
                                }
                            }

                            // Still 0 after both lookups: the row is reported and skipped, and
                            // processing continues with the next row.
                            if (saID == 0)
                            {
                                var exMessage = String.Format("No valid storage area defined for '{0}'. Skipping.", newFolderPath);
                                var rootCauseEx = new System.Exception(exMessage);
                                base.WriteError(new ErrorRecord(rootCauseEx, 
                                    exMessage,
                                    ErrorCategory.NotSpecified, "Storage Area"));
                                continue;
                            }                        

                            //folder environment
                            int envID = 0;
                            // Environment and workflow follow the same row-then-default order, but
                            // an unresolved name leaves the ID at 0 and the folder is still
                            // created.
                            if (!String.IsNullOrEmpty(folderRow["Environment"].ToString()))
                            {
                                if (envNameIDPairs.ContainsKey(folderRow["Environment"].ToString()))
                                {
                                    envID = envNameIDPairs[folderRow["Environment"].ToString()];
                                }
                            }

                            if (envID == 0 && !String.IsNullOrEmpty(DefaultEnvironment))
                            {                                   
                                if (envNameIDPairs.ContainsKey(DefaultEnvironment))
                                {
                                    envID = envNameIDPairs[DefaultEnvironment];
                                }
                            }
                            
                            //folder workflows
                            int wfID = 0;
                            if (!String.IsNullOrEmpty(folderRow["Workflow"].ToString()))
                            {
                                if (wfNameIDPairs.ContainsKey(folderRow["Workflow"].ToString()))
                                {
                                    wfID = wfNameIDPairs[folderRow["Workflow"].ToString()];
                                }
                            }

                            if (wfID == 0 && !String.IsNullOrEmpty(DefaultWorkflow))
                            {                                  
                                if (wfNameIDPairs.ContainsKey(DefaultWorkflow))
                                {
                                    wfID = wfNameIDPairs[DefaultWorkflow];
                                }
                            }

                            //create new path if we made it here
                            newFolderProjectID = PWWrapper.BuildPathWithBackslashesOnly(newFolderPath, -1, envID, saID, wfID);
                            // Only an ID above 0 counts as created. A failed creation writes
                            // nothing, and the next row follows.
                            if (newFolderProjectID > 0)
                            {
                                base.WriteVerbose(string.Format("Created folder '{0}' OK", newFolderPath));
                                // The description is set in a separate call after creation, and
                                // only when the row's value is non-empty.
                                if(!String.IsNullOrEmpty(folderRow["Description"].ToString()))
                                {
                                    PWWrapper.aaApi_ModifyProject(newFolderProjectID, -1, -1, -1, null, folderRow["Description"].ToString());
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception, including a column missing from the row, is reported
                            // and ends the call, so later rows and sheets are not processed.
                            base.WriteError(new ErrorRecord(ex,
                                "Failed to create new folder.", ErrorCategory.InvalidArgument, ex.ToString()));
                            return;
                        }
                    }
                }
            }
            else
            {
                System.Exception rootCauseEx = new System.Exception(String.Format("'{0}' not found.", InputFileName));
                base.WriteError(new ErrorRecord(rootCauseEx,
                            "Failed to update document access control.", ErrorCategory.InvalidArgument, InputFileName));
            }
        }
    }
}
