/*
 * Deletes ProjectWise folders, their documents and their subfolders in one of two modes, which
 * ProcessRecord chooses once the ProceedWithDelete switch is set. The default mode,
 * RemoveFoldersProcess, works through the API: it can delete the documents a search returns for
 * the folder, then runs several passes that delete empty folders from the deepest path upward, and
 * finally deletes the starting folder if it is empty. The RemoveFoldersBrutally mode instead calls
 * RemoveDocumentsAndGenerateDeletesTable to collect the storage directory of each folder in the
 * branch and, by SQL, detach files from the document rows. ProcessRecord then writes those
 * directories into a batch script of rmdir commands. Folders come either from the pipeline or from
 * a FolderPath resolved to a project number.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Management.Automation;
using System.Data.SqlClient;
using System.Data;
using static DALVERIO.CommonTypes;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Remove, "PWFolder", DefaultParameterSetName = "InputFolder")]
    public class RemovePWFolder : PSCmdlet
    {
        /// <summary>
        /// Backing fields for the switch parameters below; each getter and setter converts between
        /// SwitchParameter and bool.
        /// </summary>
        bool bRemoveDocuments = false;
        bool bRemoveFolders = false;
        bool bProceedWithDelete = false;
        bool bRemoveFoldersBrutally = false;
        bool bAdminPaths = false;

        /// <summary>
        /// Not mandatory here, so FolderPath can be used instead, but InputFolder stays the default
        /// parameter set.
        /// </summary>
        [Parameter(ParameterSetName = "InputFolder", Position = 0, ValueFromPipeline = true)]
        public ProjectWiseFolder[] InputFolder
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
        /// Resolved with ProjectNoFromPath; a result of 0 makes ProcessRecord write an error and
        /// give up on that record.
        /// </summary>
        [Parameter(ParameterSetName = "FolderPath", Position = 0, Mandatory = false)]
        public string FolderPath { get; set; }

        [Parameter(Position = 1)]
        public SwitchParameter RemoveDocuments
        {
            get
            {
                return bRemoveDocuments;
            }
            set
            {
                bRemoveDocuments = value;
            }
        }

        [Parameter(Position = 2)]
        public SwitchParameter RemoveFolders
        {
            get
            {
                return bRemoveFolders;
            }
            set
            {
                bRemoveFolders = value;
            }

        }

        /// <summary>
        /// Must be supplied, and passing it as false, as in -ProceedWithDelete:$false, still ends
        /// in a terminating error in ProcessRecord.
        /// </summary>
        [Parameter(Position = 3, Mandatory = true)]
        public SwitchParameter ProceedWithDelete
        {
            get
            {
                return bProceedWithDelete;
            }
            set
            {
                bProceedWithDelete = value;
            }

        }

        /// <summary>
        /// Number of passes that delete empty folders; RemoveFoldersProcess turns 0, the unset
        /// value, into 4 and caps values above 10 at 10, writing the result back into this
        /// property.
        /// </summary>
        [Parameter(Position = 4)]
        public int DeletePasses { get; set; }

        /// <summary>
        /// Selects the script mode in ProcessRecord, which then requires
        /// FullPathToFileRemovalScript.
        /// </summary>
        [Parameter(Position = 5)]
        public SwitchParameter RemoveFoldersBrutally
        {
            get
            {
                return bRemoveFoldersBrutally;
            }
            set
            {
                bRemoveFoldersBrutally = value;
            }
        }

        /// <summary>
        /// Target file for the generated rmdir batch script.
        /// </summary>
        [Parameter(Position = 6)]
        public string FullPathToFileRemovalScript { get; set; }

        /// <summary>
        /// Passed on as bUseAdminPaths so that drive-letter storage paths in the script are
        /// rewritten as admin-share paths.
        /// </summary>
        [Parameter(Position = 7)]
        public SwitchParameter UseAdminPaths
        {
            get
            {
                return bAdminPaths;
            }
            set
            {
                bAdminPaths = value;
            }
        }

        /// <summary>
        /// Bound pipeline folders; each ProcessRecord call walks the whole array.
        /// </summary>
        ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];

        /// <summary>
        /// Takes the folder's ProjectID and a path that is used only in the final log messages;
        /// each stage relies on the stage before it leaving the branch emptier.
        /// </summary>
        private void RemoveFoldersProcess(int iProjectId, string sFolderPath)
        {
            // If the folder cannot be selected, document and subfolder removal are skipped, but
            // the check on the folder itself below still runs.
            if (PWWrapper.aaApi_SelectProject(iProjectId) == 1)
            {
                if ((bool)RemoveDocuments == true)
                {
                    // Delete all documents inside this folder first
                    DataTable dtDocs = PWSearchAssembly.PWSearch.SearchForDocuments(iProjectId, true, string.Empty, false, false,
                                false, string.Empty, string.Empty, string.Empty, true, 0, new SortedList<string, string>(), false); // false for bBriefcaseOnly
                    // Counts successful deletions only; each failure is reported with WriteError
                    // and the loop moves on.
                    int iCount = 0;
                    // The current user's ID is used to free each document before it is deleted.
                    int iMe = PWWrapper.aaApi_GetCurrentUserId();
                        SqlBulkCopy dtSql = new SqlBulkCopy(string.Empty);
                        foreach (DataRow row in dtDocs.Rows)
                        {
                            // Just checkin the document will not delete it. DeleteDocument() is needed
                            PWWrapper.aaApi_SetDocumentFinalStatus((int)row["ProjectID"], (int)row["DocumentId"], false, string.Empty);
                            // Final status is cleared and the document freed, in that order,
                            // before the delete; neither result is checked, so only DeleteDocument
                            // decides success.
                            PWWrapper.aaApi_FreeDocument((int)row["ProjectID"], (int)row["DocumentId"], iMe);
                            // Uses each row's own ProjectID rather than iProjectId, so every
                            // document is deleted from the folder the search found it in.
                            if (PWWrapper.aaApi_DeleteDocument(PWWrapper.DocumentDeleteMasks.DeleteDatabase | PWWrapper.DocumentDeleteMasks.DeletePermanent , (int)row["ProjectID"], (int)row["DocumentId"]) == true)
                                iCount++;
                            else
                            {
                                string errMsg = string.Format("Error deleting '{0}', PW Error ID: {1}", PWWrapper.GetDocumentNamePath((int)row["ProjectID"], (int)row["DocumentId"]),
                                                                                                        PWWrapper.aaApi_GetLastErrorId());
                                // Non-terminating, so the remaining documents are still processed.
                                WriteError(new ErrorRecord(new Exception(errMsg), errMsg, ErrorCategory.InvalidResult, null));
                            }
                        }
                        BPSUtilities.WriteLog("Deleted {0} documents.", iCount);
                }

                if ((bool)RemoveFolders == true)
                {
                    int iCount = 0;
                    // For example, DeletePasses 0 runs 4 passes, 25 runs 10, and a negative value
                    // runs none.
                    if (DeletePasses == 0)
                        DeletePasses = 4;  // default
                    if (DeletePasses > 10)
                        DeletePasses = 10;
                    for (int i = 0; i < DeletePasses; i++)
                    {
                        BPSUtilities.WriteLog("Folder delete pass {0}...", i + 1);
                        // Do folders, go through the folder structure backwards (by path to process each branch from the bottom up)
                        DataTable dtFolders = PWSearchAssembly.PWSearch.GetAllEmptyProjectsInBranch(iProjectId, true);
                        // A descending sort puts a child such as 'A\B\C' before its parent 'A\B',
                        // because a path sorts after its own prefix; children are therefore tried
                        // before their parents within a pass.
                        dtFolders.DefaultView.Sort = "PWPath Desc";
                        // ToTable turns the sorted view into a table, so rows are iterated in the
                        // sorted order.
                        DataTable dtProjects = dtFolders.DefaultView.ToTable();

                        foreach (DataRow row in dtProjects.Rows)
                        {
                            int iPId = (int)row["ProjectId"];
                            // Selecting the folder makes it current for the checks below; a folder
                            // that cannot be selected is skipped without a message.
                            if (PWWrapper.aaApi_SelectProject(iPId) == 1)
                            {
                                // Read before the checks so that the log and error messages can
                                // name the folder.
                                string sPath = PWWrapper.GetProjectNamePath2(iPId);
                                // A folder is deleted only when selecting its documents and then
                                // its child folders both return 0; otherwise the reason is logged
                                // and the folder is tried again on the next pass.
                                if (PWWrapper.aaApi_SelectDocumentsByProjectId(iPId) == 0)
                                {
                                    if (PWWrapper.aaApi_SelectChildProjects(iPId) == 0)
                                    {
                                        BPSUtilities.WriteLog("Attempting to delete '{0}'...", sPath);
                                        // On failure the API error ID goes into a non-terminating
                                        // error and the pass continues.
                                        if (PWWrapper.aaApi_DeleteProjectById(iPId) == false)
                                        {
                                            string errMsg = string.Format("Error deleting folder '{0}', PW Error ID: {1}", sPath, PWWrapper.aaApi_GetLastErrorId());
                                            WriteError(new ErrorRecord(new Exception(errMsg), errMsg, ErrorCategory.InvalidResult, null));
                                        }
                                        else
                                        {
                                            iCount++;
                                        }
                                    }
                                    else
                                    {
                                        BPSUtilities.WriteLog("Folder '{0}' still contains subfolders. Not deleted.", row["PWPath"].ToString());
                                    }
                                }
                                else
                                {
                                    BPSUtilities.WriteLog("Folder '{0}' still contains documents. Not deleted.", row["PWPath"].ToString());
                                }
                            }
                        }
                    }
                    // The total covers all passes together.
                    BPSUtilities.WriteLog("Deleted {0} folders.", iCount);
                }
            }


            // Runs after the passes, outside the selection check above, and deletes the starting
            // folder once it is empty; unlike in the passes, failures here are only logged.
            if ((bool)RemoveFolders == true)
            {
                // Ensure no documents or subfolders found in the folder being processed
                if (PWWrapper.aaApi_SelectProject(iProjectId) == 1)
                {
                    if (PWWrapper.aaApi_SelectDocumentsByProjectId(iProjectId) == 0)
                    {
                        if (PWWrapper.aaApi_SelectChildProjects(iProjectId) == 0)
                        {
                            if (PWWrapper.aaApi_DeleteProjectById(iProjectId) == false)
                                BPSUtilities.WriteLog("Error deleting '{0}', {1}", sFolderPath, PWWrapper.aaApi_GetLastErrorId());
                        }
                        else
                            BPSUtilities.WriteLog("Folder '{0}' still contains subfolders. Not deleted.", sFolderPath);

                    }
                    else
                        BPSUtilities.WriteLog("Folder '{0}' still contains documents. Not deleted.", sFolderPath);
                }
            }
        }

        /// <summary>
        /// Builds a one-column FilePath table with one entry per folder in the branch, made from
        /// the folder's storage path joined with its code name. When bRemoveFilesFromDocuments is
        /// true, it also rewrites the folders' document rows. ProcessRecord turns the table into
        /// the rmdir script.
        /// </summary>
        private DataTable RemoveDocumentsAndGenerateDeletesTable(int iProjectId, bool bGetSubFolders, bool bUseAdminPaths, bool bRemoveFilesFromDocuments)
        {
            // Creates the view that the document update below runs through; the result is ignored.
            PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_doc as select * from dms_doc");
            // Get folders to clean up, then the lines for the script to clean up the files
            DataTable dtProjs = PWSearchAssembly.PWSearch.GetAllProjectsInBranch(iProjectId, false);
            // Keyed by project ID, so a folder listed twice is added only once; as a SortedList it
            // also returns folders in ascending ID order.
            SortedList<int, string> slFolders = new SortedList<int, string>();

            DataTable dtRemovePaths = new DataTable("DeletePaths");
            dtRemovePaths.Columns.Add(new DataColumn("FilePath", typeof(string)));
            foreach (DataRow row in dtProjs.Rows)
            {
                int iPId = (int)row["ProjectID"];
                if (!slFolders.ContainsKey(iPId))
                {
                    if (PWWrapper.aaApi_SelectProject(iPId) == 1)
                    {
                        // The storage ID and code name are read from the selected project before
                        // the storage itself is selected.
                        int iStorageId = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.Storage, 0);
                        string sProjName = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.CodeName, 0);
                        string sStoragePath = string.Empty;
                        // If the storage cannot be selected, the path stays empty and Path.Combine
                        // returns just the code name, for example 'Proj1'.
                        if (PWWrapper.aaApi_SelectStorage(iStorageId) == 1)
                        {
                            // Storage selected
                            sStoragePath = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.Path, 0);
                            // Forward slashes become backslashes so the path suits the Windows
                            // rmdir command and the drive test below.
                            sStoragePath = sStoragePath.Replace("/", "\\");
                            if (bUseAdminPaths == true)
                            {
                                // Convert a storage path of C:\something to use an admin share using the  '\\server\C$' syntax
                                if (sStoragePath.Substring(1).StartsWith(":\\"))
                                {
                                    // Using C:\folder syntax, convert to \\server\C$\folder syntax
                                    string sServer = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.Host, 0);
                                    // Worked example: storage 'C:\pwstore' on host 'srv' becomes
                                    // '\\srv\C:\pwstore' here, and '\\srv\C$\pwstore' once the
                                    // colon is replaced.
                                    sStoragePath = string.Format("\\\\{0}\\{1}", sServer, sStoragePath);
                                    sStoragePath = sStoragePath.Replace(":", "$");
                                }
                            }
                        }
                        // For example, storage '\\srv\C$\pwstore' and code name 'Proj1' give
                        // '\\srv\C$\pwstore\Proj1'.
                        string sFullPath = Path.Combine(sStoragePath, sProjName);
                        slFolders.Add(iPId, sFullPath);
                    }
                }
            }

            if (bRemoveFilesFromDocuments == true)
            {
                // Document Type to 'Reference', disassociate filename and file
                foreach (int iPId in slFolders.Keys)
                {
                    // Applies to every document row of the folder, whatever its type or state, and
                    // the SQL result is not checked.
                    string sUpdate = string.Format("Update v_dms_doc set o_itemtype=15, o_filename='', o_size=0, o_applno=0 where o_projectno={0}", iPId);
                    PWWrapper.aaApi_ExecuteSqlStatement(sUpdate);
                }
            }

            // One row per distinct folder, in the SortedList's project ID order.
            foreach (string sFolder in slFolders.Values)
            {
                DataRow paths = dtRemovePaths.NewRow();
                paths["FilePath"] = sFolder;
                dtRemovePaths.Rows.Add(paths);
            }

            return dtRemovePaths;
        }

        /// <summary>
        /// ProceedWithDelete is checked first; RemoveFoldersBrutally then picks the script mode,
        /// otherwise the API mode runs, and in both modes the InputFolder set takes precedence over
        /// FolderPath.
        /// </summary>
        protected override void ProcessRecord()
        {
            int iProjectNo = 0;
            if ((bool)ProceedWithDelete == true)
            {
                if ((bool)RemoveFoldersBrutally)
                {
                    if (string.IsNullOrEmpty(FullPathToFileRemovalScript) == false)
                    {
                        // Starts empty and without columns; Merge adds the FilePath column from
                        // the first table it receives.
                        DataTable dtCollectedFolders = new DataTable();

                        if (ParameterSetName == "InputFolder")
                        {
                            foreach (ProjectWiseFolder fld in inputFolders)
                            {
                                // Each pipeline folder adds its rows to the table, so the script
                                // covers every folder in inputFolders.
                                dtCollectedFolders.Merge(RemoveDocumentsAndGenerateDeletesTable(fld.ProjectID, true, (bool)UseAdminPaths, true));
                                BPSUtilities.WriteLog("Removal table has {0} entries", dtCollectedFolders.Rows.Count);
                            }
                        }
                        else if (string.IsNullOrEmpty(FolderPath) == false)
                        {
                            // 0 means the path did not resolve; the error is non-terminating and
                            // only this record is dropped, before any SQL runs.
                            iProjectNo = PWWrapper.ProjectNoFromPath(FolderPath);
                            if (iProjectNo == 0)
                            {
                                WriteError(new ErrorRecord(new Exception("Valid folder name must be provided if not pipeline input"), "Valid folder name must be provided if not pipeline input", ErrorCategory.NotSpecified, null));
                                return;
                            }

                            dtCollectedFolders = RemoveDocumentsAndGenerateDeletesTable(iProjectNo, true, (bool)UseAdminPaths, true);
                            BPSUtilities.WriteLog("Removal table has {0} entries", dtCollectedFolders.Rows.Count);
                        }
                        // Remove the files on disk via a a batch file
                        Output.GenerateFolderContentsDeleteScriptFile(dtCollectedFolders, FullPathToFileRemovalScript, "rmdir \"{0}\" /s /q");
                    }
                    else
                        ThrowTerminatingError(new ErrorRecord(new ArgumentException("RemoveFoldersBrutally flag is set but FullPathToFileRemovalScript was not provided."),
                            "RemoveFoldersBrutally flag is set, but FullPathToFileRemovalScript was not provided.", ErrorCategory.InvalidOperation, null));
                }
                else // Old School
                {
                    // API mode: each folder is passed with its own FullPath, which is used in the
                    // log messages.
                    if (ParameterSetName == "InputFolder")
                    {
                        foreach (ProjectWiseFolder fld in inputFolders)
                        {
                            RemoveFoldersProcess(fld.ProjectID, fld.FullPath);
                        }
                    }
                    else if (string.IsNullOrEmpty(FolderPath) == false)
                    {
                        iProjectNo = PWWrapper.ProjectNoFromPath(FolderPath);
                        if (iProjectNo == 0)
                        {
                            WriteError(new ErrorRecord(new Exception("Valid folder name must be provided if not pipeline input"), "Valid folder name must be provided if not pipeline input", ErrorCategory.NotSpecified, null));
                            return;
                        }
                        RemoveFoldersProcess(iProjectNo, FolderPath);
                    }
                    else
                    {
                        // Reached only when the FolderPath set is chosen with an empty path;
                        // nothing is deleted.
                        BPSUtilities.WriteLog(@"Provide -FolderPath or pass array of folder objects on the pipeline.");
                    }
                }
            }
            else
            {
                // Terminating, so no further pipeline records are processed.
                ThrowTerminatingError(new ErrorRecord(new ArgumentException("ProceedWithDelete flag not set"), "ProceedWithDelete flag not set", ErrorCategory.InvalidOperation, null));
            }
        }
    }
}
