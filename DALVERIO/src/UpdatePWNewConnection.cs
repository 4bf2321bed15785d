/*
 * Three cmdlets that act on the ProjectWise session that is already logged in. The first moves
 * each folder in a tree to another storage area. It copies the folder's files on disk, repoints
 * its documents with SQL on temporary views, then updates the folder with aaApi_ModifyProject2.
 * Unless told otherwise, it then deletes the source files. The second copies folder property
 * values into document attributes, using environment attribute definitions whose expression names
 * a project property. The third copies a folder under another folder through
 * aaApi_CopyProjectWithHierarchy. The aaApi "Select" calls load a buffer that the later
 * "Get…Property(…, 0)" calls read, so each read must follow the select it depends on.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Text;
using PWWrapper;
using System.IO;
using System.Collections;
using System.Data;

namespace DALVERIO
{
    // Cmdlet - Moves the documents of a folder tree to a new storage area
    //          params -FolderPath, -NewStorageArea
    //
    [Cmdlet(VerbsData.Update, "PWStorageAreaForProjectTree")]
    public class UpdatePWStorageAreaForProjectTree : Cmdlet
    {
        /// <summary>
        /// Backs the -DoNotDeleteFromSourceStorage switch. Left false, source files and folders are
        /// deleted once a folder has been moved to the new storage.
        /// </summary>
        private bool bDoNotDeleteFromSourceStorage = false;

        // params
        [Parameter(Position = 0, Mandatory = true)]
        public string FolderPath { get; set; }
        /// <summary>
        /// Resolved by name through GetStorageAreaId; any id below 1 is treated as "not found" and
        /// stops the cmdlet before anything changes.
        /// </summary>
        [Parameter(Position = 1, Mandatory = true)]
        public string NewStorageArea { get; set; }

        #region parameters
        // -DoNotDeleteFromSourceStorage

        [Parameter]
        public SwitchParameter DoNotDeleteFromSourceStorage
        {
            get { return bDoNotDeleteFromSourceStorage; }
            set { bDoNotDeleteFromSourceStorage = value; }
        }
        #endregion

        // -JustOne
        [Parameter]
        public SwitchParameter JustOne { get { return bJustOne; } set { bJustOne = value; } }
        /// <summary>
        /// Holds -JustOne; it is inverted into the second argument of GetBranchProjectNos, so
        /// setting it passes false there.
        /// </summary>
        public bool bJustOne { get; set; }

        // -UseAdminPaths
        [Parameter]
        public SwitchParameter UseAdminPaths { get { return bUseAdminPaths; } set { bUseAdminPaths = value; } }
        /// <summary>
        /// Holds -UseAdminPaths; when set, drive-letter storage paths are rewritten as
        /// administrative share paths on the storage server before any file is read, copied or
        /// deleted.
        /// </summary>
        public bool bUseAdminPaths { get; set; }
               
        #region ProcessRecord

        /// <summary>
        /// Runs once per pipeline record. Each early failure writes an error record followed by
        /// false and returns. After that point, per-folder failures are only logged or written as
        /// errors, and the loop goes on to the next folder.
        /// </summary>
        protected override void ProcessRecord()
        {
            // Only continue if logged into a datasource
            StringBuilder sDataSourceName = new StringBuilder(256);
            // Fills the 256-character buffer with the active datasource name; a false result means
            // no session, so nothing else is tried.
            if (PWWrapper.aaApi_GetActiveDatasourceName(sDataSourceName, 256))
            {
                WriteVerbose(string.Format("Logged into {0} datasource.", sDataSourceName.ToString()));
            }
            else
            {
                var errRecord = new Exception("Not logged into a ProjectWise datasource.");
                WriteError(new ErrorRecord(errRecord, "Not logged into a ProjectWise datasource.", ErrorCategory.NotSpecified, "PWLogin"));
                // Gives callers a boolean failure result on the pipeline, alongside the error
                // record.
                WriteObject(false);
                return;
            }

            // Resolve new storage number
            int iNewStorageNo = PWWrapper.GetStorageAreaId(NewStorageArea);
            // The error text comes from the last ProjectWise error id, which GetStorageAreaId is
            // expected to have set.
            if (iNewStorageNo < 1)
            {
                var errRecord = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                WriteError(new ErrorRecord(errRecord, string.Format("New Storage Area {0} not found", NewStorageArea), ErrorCategory.NotSpecified, "Storage"));
                WriteObject(false);
                return;
            }

            // Create some temporary views which we will need
            PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_doc as select * from dms_doc");
            PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_proj as select * from dms_proj");
            PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_rtv as select * from dms_rtv");

            // Get new storage path
            WriteVerbose("Working...");
            string sTargetFolder = string.Empty;

            // Selecting the storage loads its properties into the buffer that the index-0 property
            // reads below use; without a successful select, sTargetFolder stays empty and the
            // check further down stops the cmdlet.
            if (1 == PWWrapper.aaApi_SelectStorage(iNewStorageNo))
            {
                sTargetFolder = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.Storage_NetworkPath, 0);
                sTargetFolder = sTargetFolder.Replace('/', Path.DirectorySeparatorChar);
                // Example: NetworkPath "D:/pw/store" becomes "D:\pw\store". Substring(1) then
                // starts with ":\", so with server id "srv1" the path becomes
                // "\\srv1\D:\pw\store", and every colon is replaced to give "\\srv1\D$\pw\store".
                if (bUseAdminPaths && sTargetFolder.Substring(1).StartsWith(":\\"))
                {
                    string stemp = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.Storage_ServerId, 0);
                    sTargetFolder = string.Format("\\\\{0}\\{1}", stemp, sTargetFolder);
                    sTargetFolder = sTargetFolder.Replace(":", "$");
                }
            }
            // Reached both when the storage could not be selected and when it has no network path.
            if (string.IsNullOrEmpty(sTargetFolder))
            {
                var errRecord = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                WriteError(new ErrorRecord(errRecord, "No folder path defined for storage.", ErrorCategory.NotSpecified, "Targetshare"));
                WriteObject(false);
                return;
            }

            // Get top project no
            int iTopProjectNo = PWWrapper.GetProjectNoFromPath(this.FolderPath);
            // A folder path that resolves to an id below 1 stops the cmdlet; the error record
            // carries that id as its target object.
            if (iTopProjectNo < 1)
            {
                var errRecord = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                WriteError(new ErrorRecord(errRecord, string.Format("Project '{0}' not found", FolderPath), ErrorCategory.NotSpecified, iTopProjectNo));
                WriteObject(false);
                return;
            }

            // The returned list holds folder numbers for the branch under the top folder. Each one
            // is handled on its own, and a failure in one folder only skips that folder.
            ArrayList alSubfolders = PWWrapper.GetBranchProjectNos(iTopProjectNo, (bJustOne) ? false : true);
            foreach (int iProjectNo in alSubfolders)
            {
                // Each folder must be selected before its storage number and folder name can be
                // read from the project buffer; a failed select skips the folder without any
                // message.
                WriteVerbose(string.Format("Processing folder '{0}'", PWWrapper.GetProjectNamePath(iProjectNo)));

                // Get storage path of children folder
                if (1 == PWWrapper.aaApi_SelectProject(iProjectNo))
                {
                    // iFromStorageNo is the folder's current storage and sSubFolder its directory
                    // name within that storage; both are combined with storage paths below.
                    int iFromStorageNo = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.Project_storageno,0);
                    string sSubFolder = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.Project_foldername, 0);

                    // Check that this folder's storage location doesn't match the target folder
                    if (iFromStorageNo == iNewStorageNo)
                    {
                        WriteVerbose("Skipping, storage matches target storage");
                        continue;
                    }

                    // Only move if folder contains documents
                    int iCount = PWWrapper.aaApi_SelectDocumentsByProjectId(iProjectNo);
                    // A negative count means the document selection failed; the folder is logged
                    // and left unchanged.
                    if (iCount < 0)
                    {
                        BPSUtilities.WriteLog(string.Format("Error selecting documents {0}, {1}", PWWrapper.aaApi_GetLastErrorId(), PWWrapper.aaApi_GetLastErrorMessage()));
                        continue;
                    }
                    // A folder with no documents still gets its storage changed, and its
                    // source directory is removed unless DoNotDeleteFromSourceStorage is set.
                    if (iCount < 1)
                    {
                        // Move folder folder but no documents to move
                        PWWrapper.VaultDescriptor pVault = new PWWrapper.VaultDescriptor();
                        // Only the folder's storage is changed here; there are no document rows to
                        // update because the folder holds no documents.
                        pVault.VaultID = iProjectNo;
                        pVault.StorageID = iNewStorageNo;
                        pVault.Flags = 9u;
                        // Becomes false only when both aaApi_ModifyProject2 and the direct SQL
                        // fallback fail; in that case the source directory is kept because the
                        // folder still points at it.
                        bool bContinue = true;
                        if (!PWWrapper.aaApi_ModifyProject2(ref pVault))
                        {
                            BPSUtilities.WriteLog(string.Format("Error Updating storage {0}, {1}", PWWrapper.aaApi_GetLastErrorId(), PWWrapper.aaApi_GetLastErrorMessage()));
                            // Fallback that writes the new default storage straight into the
                            // folder row through the v_dms_proj view.
                            string sCmd = string.Format("update v_dms_proj set o_defaultstor = {0} where o_projectno = {1}", iNewStorageNo, iProjectNo);
                            if (!PWWrapper.aaApi_ExecuteSqlStatement(sCmd))
                            {
                                BPSUtilities.WriteLog(string.Format("SQL command failed: {0}", sCmd));
                                bContinue = false;
                            }
                        }
                        if (bContinue && !bDoNotDeleteFromSourceStorage)
                        {
                            // Try delete folder from source store
                            if (1 == PWWrapper.aaApi_SelectStorage(iFromStorageNo))
                            {
                                // Same path derivation as for the target storage, including the
                                // administrative-share rewrite, applied to the folder's current
                                // storage.
                                string sSourceFolder = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.Storage_NetworkPath, 0);
                                sSourceFolder = sSourceFolder.Replace('/', Path.DirectorySeparatorChar);
                                if (bUseAdminPaths && sSourceFolder.Substring(1).StartsWith(":\\"))
                                {
                                    string stemp = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.Storage_ServerId, 0);
                                    sSourceFolder = string.Format("\\\\{0}\\{1}", stemp, sSourceFolder);
                                    sSourceFolder = sSourceFolder.Replace(":", "$");
                                }

                                string sSourceSubFolderPath = Path.Combine(sSourceFolder, sSubFolder).Replace('/', Path.DirectorySeparatorChar);
                                deleteSourceFolder(sSourceSubFolderPath);
                            }
                        }
                        // Empty folders never reach the copy logic below.
                        continue;
                    }
                    WriteVerbose(string.Format("{0} documents to copy", iCount));

                    // Reselecting storage replaces the buffer that the target path was read from;
                    // sTargetFolder is already held in a local, so it is unaffected.
                    if (1 == PWWrapper.aaApi_SelectStorage(iFromStorageNo))
                    {
                        string sSourceFolder = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.Storage_NetworkPath, 0);
                        sSourceFolder = sSourceFolder.Replace('/', Path.DirectorySeparatorChar);
                        if (bUseAdminPaths && sSourceFolder.Substring(1).StartsWith(":\\"))
                        {
                            string stemp = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.Storage_ServerId, 0);
                            sSourceFolder = string.Format("\\\\{0}\\{1}", stemp, sSourceFolder);
                            sSourceFolder = sSourceFolder.Replace(":", "$");
                        }
                        // Full source directory of this folder, e.g. "\\srv1\D$\pw\store" plus
                        // "dms00042" gives "\\srv1\D$\pw\store\dms00042".
                        string sSourceSubFolderPath = Path.Combine(sSourceFolder, sSubFolder).Replace('/', Path.DirectorySeparatorChar);
                        // Does it folder really exist and contain the bulk of the files?
                        if (!Directory.Exists(sSourceSubFolderPath))
                        {
                            BPSUtilities.WriteLog(string.Format("Folder '{0}' not found.", sSourceSubFolderPath));
                            continue;
                        }
                        WriteVerbose(string.Format("Searching folder '{0}'", sSourceSubFolderPath));
                        Dictionary<string, FileCountAndSize> diFolders = new Dictionary<string, FileCountAndSize>();
                        Dictionary<string, FileSizeAndDate> diFiles = new Dictionary<string, FileSizeAndDate>();
                        // Fills diFolders and diFiles for everything under the folder's directory.
                        // Their keys are full paths under sSourceFolder, which the relative-path
                        // code below relies on.
                        Win32FileIOImport.ListLongDirectoriesAndFiles(sSourceSubFolderPath, "*", ref diFolders, ref diFiles);
                        // Directory.Exists was already checked above, so this branch is entered
                        // even when no files were found; the database is then updated with nothing
                        // copied.
                        if (diFiles.Count > 0 || Directory.Exists(sSourceSubFolderPath))
                        {
                            WriteVerbose(string.Format("Found {0} files", diFiles.Count));

                            // Write new folder structure
                            string sTargetSubFolderPath = Path.Combine(sTargetFolder, sSubFolder);
                            // A failure to create the target directory is only logged; the file
                            // copies that follow will then fail and stop the folder.
                            try
                            {
                                // Create any missing folders
                                Directory.CreateDirectory(sTargetSubFolderPath);
                            }
                            catch (Exception ex)
                            {
                                BPSUtilities.WriteLog(ex.Message);
                            }
                            // Recreates each nested directory under the target storage, so that
                            // the file copies below have their parent folders in place.
                            foreach (string sFolder in diFolders.Keys)
                            {
                                // The storage root is removed case-insensitively by lowering both
                                // strings. Because the lowered remainder is used directly, nested
                                // directories are created with lower-case names. Example:
                                // "\\srv1\D$\Store\Dms01\Sub" loses its root and becomes
                                // "\dms01\sub", then "dms01\sub".
                                string sNewFolderPath = sFolder.ToLower().Replace(sSourceFolder.ToLower(), "");
                                // trim leading slashes
                                while (sNewFolderPath.StartsWith("\\") || sNewFolderPath.StartsWith("/"))
                                {
                                    sNewFolderPath = sNewFolderPath.Substring(1);
                                }
                                sTargetSubFolderPath = Path.Combine(sTargetFolder, sNewFolderPath);
                                try
                                {
                                    // Create any missing folders
                                    Directory.CreateDirectory(sTargetSubFolderPath);
                                }
                                catch (Exception ex)
                                {
                                    BPSUtilities.WriteLog(ex.Message);
                                }
                            }
                            // Write new files structure
                            bool bContinue = true;
                            // Copies every file to the same relative path under the target
                            // storage. The first failure ends the loop, so later files are not
                            // attempted.
                            foreach (string sFile in diFiles.Keys)
                            {
                                string sNewFolderPath = sFile.ToLower().Replace(sSourceFolder.ToLower(), "");
                                // Path.Combine treats a relative part that starts with a separator
                                // as rooted and would drop the target storage path, so leading
                                // slashes must be removed first.
                                while (sNewFolderPath.StartsWith("\\") || sNewFolderPath.StartsWith("/"))
                                {
                                    sNewFolderPath = sNewFolderPath.Substring(1);
                                }
                                // Takes the same number of characters from the end of the original
                                // path, which keeps the original letter case. Example:
                                // "\\srv1\D$\Store\D01\A.dgn" trims to "d01\a.dgn", which has 9
                                // characters, and the last 9 characters of sFile are "D01\A.dgn".
                                sNewFolderPath = sFile.Substring(sFile.Length - sNewFolderPath.Length);
                                string sNewFilePath = Path.Combine(sTargetFolder, sNewFolderPath);
                                // Files already copied before a failure stay in the target
                                // storage.
                                if (!Win32FileIOExport.Copy(sFile, sNewFilePath, false))
                                {
                                    BPSUtilities.WriteLog(string.Format("Error copying '{0}' to '{1}'", sFile, sNewFilePath));
                                    bContinue = false;
                                    break;
                                }
                                else
                                {
                                    WriteVerbose(string.Format("Copied '{0}' to '{1}' OK", sFile, sNewFilePath));
                                }
                            }
                            // After a failed copy, neither the document rows nor the folder record
                            // are changed, so the folder keeps using its source storage.
                            if (!bContinue)
                            {
                                BPSUtilities.WriteLog(string.Format("Copy failed for folder '{0}'", PWWrapper.GetProjectNamePath(iProjectNo)));
                                continue;
                            }

                            // Update the storage number for the project
                            string sCmd1 = string.Format("update v_dms_doc set o_storno={0} where o_projectno={1}", iNewStorageNo, iProjectNo);
                            if (PWWrapper.aaApi_ExecuteSqlStatement(sCmd1))
                            {
                                PWWrapper.VaultDescriptor pVault = new PWWrapper.VaultDescriptor();
                                pVault.VaultID = iProjectNo;
                                pVault.StorageID = iNewStorageNo;
                                pVault.Flags = 9u;
                                // Flags and ids match the empty-folder branch above. Unlike that
                                // branch, there is no SQL fallback for the folder row here, only
                                // the document rollback.
                                if (!PWWrapper.aaApi_ModifyProject2(ref pVault))
                                {
                                    BPSUtilities.WriteLog(string.Format("Error Updating storage {0}, {1}", PWWrapper.aaApi_GetLastErrorId(), PWWrapper.aaApi_GetLastErrorMessage()));
                                    string sCmd = string.Format("update v_dms_doc set o_storno={0} where o_projectno={1}", iFromStorageNo, iProjectNo);
                                    if (!PWWrapper.aaApi_ExecuteSqlStatement(sCmd))
                                    {
                                        BPSUtilities.WriteLog(string.Format("{0} failed", sCmd));
                                    }
                                }
                                else
                                {
                                    // Delete from old store
                                    WriteVerbose("Updated storage OK");
                                    // If we are going to delete the source then do this now, otherwise it will be very complicated...
                                    if (!bDoNotDeleteFromSourceStorage)
                                    {
                                        // Deletion runs only after both database updates have
                                        // succeeded. Files go first, then each nested directory,
                                        // then the folder's own directory. A nested directory
                                        // already removed by an earlier recursive delete is only
                                        // logged as already deleted.
                                        foreach (string sFile in diFiles.Keys)
                                        {
                                            deleteFile(sFile);
                                        }
                                        foreach (string sFolder in diFolders.Keys)
                                        {
                                            deleteSourceFolder(sFolder);
                                        }
                                        deleteSourceFolder(sSourceSubFolderPath);
                                    }
                                }
                            }
                            else
                            {
                                // A failed document update writes an error record, and the folder
                                // is left on its old storage with its copied files in the target.
                                var errRecord = new Exception(string.Format("'{0}' failed.", sCmd1));
                                WriteError(new ErrorRecord(errRecord, string.Format("'{0}' failed.", sCmd1), ErrorCategory.NotSpecified, sCmd1));
                                continue;
                            }
                        }

                    }

                }
            }
        }
        #endregion

        /// <summary>
        /// Recursively deletes a directory if it exists. Every exception is caught and logged, so
        /// callers never see a failure and continue with the next path.
        /// </summary>
        static public void deleteSourceFolder(string sSourceFolder)
        {
            try
            {
                // Remove the local folder
                if (Directory.Exists(sSourceFolder))
                {
                    BPSUtilities.WriteLog(string.Format("Attempting to delete '{0}'", sSourceFolder));
                    Directory.Delete(sSourceFolder, true);
                    BPSUtilities.WriteLog(string.Format("Deleted '{0}' OK", sSourceFolder));
                }
                else
                {
                    BPSUtilities.WriteLog(string.Format("'{0}' already deleted", sSourceFolder));
                }
            }
            catch (Exception ex)
            {
                BPSUtilities.WriteLog(ex.Message);
            }
        }
        /// <summary>
        /// Deletes one file through Win32FileIOImport. Exceptions are logged rather than thrown,
        /// and the success message is written whenever the call returns without throwing.
        /// </summary>
        static public void deleteFile(string sFile)
        {
            try
            {
                // Remove the local files
                Win32FileIOImport.Delete(sFile);
                BPSUtilities.WriteLog(string.Format("Deleted '{0}' OK", sFile));
            }
            catch (Exception ex)
            {
                BPSUtilities.WriteLog(ex.Message);
            }
        }
    }

    /// <summary>
    /// Finds the documents under each selected folder and sets their attributes from the folder's
    /// project properties. The folder that supplies the property values comes from
    /// GetRichProjectId. Every document touched is written out as a ProjectWiseDocument.
    /// </summary>
    [Cmdlet(VerbsData.Update, "PWPropagateProjectProperties", DefaultParameterSetName = "InputFolders")]
    public class UpdatePWPropagateProjectProperties : Cmdlet
    {
        #region Cmdlet params
        /// <summary>
        /// Accepts folders from the pipeline; entries that are null or have a ProjectID of 0 or
        /// less are ignored.
        /// </summary>
        [Parameter(ParameterSetName = "InputFolders", Position = 0, ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseFolder[] InputFolders { get { return inputFolders; } set { inputFolders = value; } }
        [Parameter(Position = 1)]
        public string FolderPath { get; set; }
        #endregion

        #region ProcessRecord
        /// <summary>
        /// Nothing is written to the pipeline on the early exits; the reasons go only to the log.
        /// </summary>
        protected override void ProcessRecord()
        {
            // Make sure we are logged in..
            int iUserId = PWWrapper.aaApi_GetCurrentUserId();
            if (iUserId == 0)
            {
                BPSUtilities.WriteLog("You need to log into ProjectWise prior to running this cmdlet.");
                return;
            }

            // Used as an ordered set of folder ids: keys and values are equal, and the ContainsKey
            // checks drop duplicates between pipeline input and FolderPath.
            SortedList<int, int> slProjects = new SortedList<int, int>();

            List<CommonTypes.ProjectWiseDocument> updatedDocs = new List<CommonTypes.ProjectWiseDocument>();

            // Get array of folders
            if (InputFolders != null && InputFolders.Length != 0)
            {
                foreach (CommonTypes.ProjectWiseFolder folderIn in InputFolders)
                {
                    if (folderIn != null)
                    {
                        if (folderIn.ProjectID > 0)
                        {
                            if (!slProjects.ContainsKey(folderIn.ProjectID))
                                slProjects.Add(folderIn.ProjectID, folderIn.ProjectID);
                        }
                    }
                }
            }

            // Needs at least one usable input folder or a folder path; an empty FolderPath with
            // only null pipeline entries ends here.
            if (slProjects.Count == 0 && string.IsNullOrEmpty(this.FolderPath))
            {
                BPSUtilities.WriteLog("Please provide valid FolderPath and try again.");
                return;
            }

            if (!string.IsNullOrEmpty(this.FolderPath))
            {
                // The path is resolved even when pipeline folders were given, and an unresolvable
                // path stops the whole run, including the pipeline folders.
                int pProjectId = PWWrapper.GetProjectNoFromPath(this.FolderPath);
                if (!(pProjectId > 0))
                {
                    BPSUtilities.WriteLog("ERROR: Failed to resolve folder path '{0}'", this.FolderPath);
                    return;
                }
                else
                {
                    if (!slProjects.ContainsKey(pProjectId))
                    {
                        slProjects.Add(pProjectId, pProjectId);
                    }
                }
            }

            // Loop through projects
            foreach (int projectId in slProjects.Keys)
            {
                // Don't bother with child folders, they will be in the input
                if (projectId == PWWrapper.GetRichProjectId(projectId))
                {
                    // Project property values of this folder, passed to the environment lookup and
                    // matched there by property name.
                    SortedList<string, string> slAttributes = PWWrapper.GetProjectPropertyValuesInList(projectId);

                    // Select documents
                    DataTable documents = PWSearchAssembly.PWSearch.SearchForDocuments(projectId, true, string.Empty, false, false, false, string.Empty, string.Empty, string.Empty, true, 0, new SortedList<string, string>(), false);
                    documents.DefaultView.Sort = "ProjectID"; // Required so we can make the least environment table calls to build attributes list
                    DataTable documentsSorted = documents.DefaultView.ToTable();

                    // Holds the folder ids whose attribute list has already been built. Because
                    // the rows are sorted, the list is rebuilt once for each distinct folder and
                    // reused for the rows after it. Example: ProjectIDs 5, 5, 7 build lists for 5
                    // and 7 only.
                    SortedList<int, int> slProcessedProjects = new SortedList<int, int>();
                    SortedList<string, string> slDocumentAttributes = new SortedList<string, string>(StringComparer.CurrentCultureIgnoreCase);
                    foreach (DataRow document in documentsSorted.Rows)
                    {
                        int thisProjectNo = (int)document["ProjectID"];
                        if (!slProcessedProjects.ContainsKey(thisProjectNo))
                        {
                            // Don't bother building attributes list per document...
                            slDocumentAttributes = GetProjectPropertyValuesForEnvironment(thisProjectNo, slAttributes);
                            slProcessedProjects.Add(thisProjectNo, thisProjectNo);
                        }

                        // Writes the attribute values that apply to the document's own folder and
                        // environment; an empty list is passed through unchanged when that
                        // environment has no matching definitions.
                        PWWrapper.SetAttributesValues(thisProjectNo, (int)document["DocumentID"], slDocumentAttributes, false);

                        // Add to our output list
                        CommonTypes.ProjectWiseDocument pwDoc = new CommonTypes.ProjectWiseDocument(thisProjectNo, (int)document["DocumentID"], false);
                        updatedDocs.Add(pwDoc);

                    }

                }

            }
            // The true argument enumerates the array, so each document goes down the pipeline as
            // its own object.
            WriteObject(updatedDocs.ToArray(), true);

        }

        /// <summary>
        /// Builds a map from attribute name to value for the environment of iProjectNo. Each
        /// attribute definition must have a Variable default whose expression starts with
        /// "$PROJECT#", and the property it names must exist in slProjectProps. The result is empty
        /// when the environment cannot be found.
        /// </summary>
        static private SortedList<string, string> GetProjectPropertyValuesForEnvironment(int iProjectNo, SortedList<string, string> slProjectProps)
        {
            SortedList<string, string> slDocumentAttributes = new SortedList<string, string>(StringComparer.CurrentCultureIgnoreCase);

            // Get the environment table for the project
            int pEnvironmentTableId = -1;
            int pEnvironmentDocumentId = -1;
            int pEnvironmentTableRecId = -1;

            // The three ids start at -1 and are filled only on success; a false result returns the
            // empty list.
            if (PWWrapper.aaApi_GetEnvTableInfoByProject(iProjectNo, ref pEnvironmentTableId, ref pEnvironmentDocumentId, ref pEnvironmentTableRecId))
            {
                // Selecting the attribute definitions loads a buffer indexed 0 to count-1; a zero
                // or negative count gives no iterations.
                long lRCAttrDefs = PWWrapper.aaApi_SelectEnvAttrDefs(pEnvironmentTableId, pEnvironmentDocumentId, -1);
                for (int i = 0; i < lRCAttrDefs; i++)
                {
                    if (Convert.ToInt32(PWWrapper.AttributeDefaultValueTypes.Variable) == PWWrapper.aaApi_GetEnvAttrDefNumericProperty(PWWrapper.AttributeDefinitionProperty.EnvAttrDef_DefaultValueType, i))
                    {
                        // See if it is taken from a project attribute
                        string sTestExpression = PWWrapper.aaApi_GetEnvAttrDefStringProperty(PWWrapper.AttributeDefinitionProperty.EnvAttrDef_Expression, i);
                        // Example: the expression "$PROJECT#Client$" is stripped to "Client", and
                        // that name is then looked up in the project properties.
                        if (sTestExpression.StartsWith("$PROJECT#", StringComparison.Ordinal))
                        {
                            // Get the name of the project attribte
                            sTestExpression = sTestExpression.Replace("$PROJECT#", "");
                            sTestExpression = sTestExpression.Replace("$", "");
                            if (slProjectProps.ContainsKey(sTestExpression))
                            {
                                string sPropValue = slProjectProps[sTestExpression];

                                // Selecting the column by its number lets the attribute name be
                                // read from the column buffer at index 0; a failed select skips
                                // this definition.
                                if (1 == PWWrapper.aaApi_SelectColumn(pEnvironmentDocumentId, PWWrapper.aaApi_GetEnvAttrDefNumericProperty(PWWrapper.AttributeDefinitionProperty.EnvAttrDef_ColumnNo, i)))
                                {
                                    string sAttrName = PWWrapper.aaApi_GetColumnStringProperty(PWWrapper.ColumnProperty.Column_AttributeName, 0);
                                    // When two definitions map to the same attribute name, the
                                    // first one keeps its value; keys compare case-insensitively
                                    // under the current culture.
                                    if (!slDocumentAttributes.ContainsKey(sAttrName))
                                        slDocumentAttributes.Add(sAttrName, sPropValue);
                                }
                            }
                        }
                    }
                }
            }
            return slDocumentAttributes;
        }
        #endregion
        /// <summary>
        /// Defaults to a one-element array whose only element is null. The null check skips it, so
        /// without pipeline input only FolderPath supplies a folder.
        /// </summary>
        private CommonTypes.ProjectWiseFolder[] inputFolders = new CommonTypes.ProjectWiseFolder[1];
    }

    // Cmdlet CopyPWFolder
    //
    [Cmdlet(VerbsCommon.Copy, "PWFolder")]
    public class CopyPWFolder : Cmdlet
    {
        #region
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = false, HelpMessage = "Folder path of folder to be copied to.")]
        public string FolderPath { get; set; }

        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = false, HelpMessage = "Folder path of folder to copy.")]
        public string FolderToCopy { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Include all sub-folders.")]
        public SwitchParameter IncludeSubFolders { get { return bIncludeSubFolders; } set { bIncludeSubFolders = value; } }
        /// <summary>
        /// False by default, so only the folder itself is copied unless -IncludeSubFolders is
        /// given.
        /// </summary>
        private bool bIncludeSubFolders = false;

        [Parameter(Mandatory = false, HelpMessage = "Don't copy workflows.")]
        public SwitchParameter DontCopyWorkflow { get { return bDontCopyWorkflow; } set { bDontCopyWorkflow = value; } }
        /// <summary>
        /// False by default, so workflow is included in both flag sets unless -DontCopyWorkflow is
        /// given.
        /// </summary>
        private bool bDontCopyWorkflow = false;

        [Parameter(Mandatory = false, HelpMessage = "Include all sub-folders.")]
        public SwitchParameter IncludeDocuments { get { return bIncludeDocuments; } set { bIncludeDocuments = value; } }
        /// <summary>
        /// Backs the switch that controls documents: unless it is set, DontProcessDocuments is
        /// added to the first flag set.
        /// </summary>
        private bool bIncludeDocuments = false;
        #endregion

        #region ProcessRecord
        /// <summary>
        /// Failures are written only to the log; nothing is returned on the pipeline, including the
        /// new folder id.
        /// </summary>
        protected override void ProcessRecord()
        {
            // Check we are logged in
            System.IntPtr iDataSource = PWWrapper.aaApi_GetActiveDatasource();
            // A zero datasource handle means no active session.
            if (iDataSource == System.IntPtr.Zero)
            {
                BPSUtilities.WriteLog("Not logged into to a ProjectWise datasource.");
                return;
            }

            // Get folder to copy to
            int iProjectNo = PWWrapper.GetProjectNoFromPath(this.FolderPath);
            // The id that is checked is the one returned by aaApi_GetProjectIdByNamePath for the
            // destination path.
            iProjectNo = PWWrapper.aaApi_GetProjectIdByNamePath(this.FolderPath);
            if (iProjectNo < 1)
            {
                BPSUtilities.WriteLog("Folder '{0}' not found in current datasource.", this.FolderPath);
                return;
            }
            // Get folder to copy
            int iProjectNoToCopy = PWWrapper.GetProjectNoFromPath(this.FolderToCopy);
            // Resolved the same way as the destination; an id below 1 stops before anything is
            // copied.
            iProjectNoToCopy = PWWrapper.aaApi_GetProjectIdByNamePath(this.FolderToCopy);
            if (iProjectNoToCopy < 1)
            {
                BPSUtilities.WriteLog("Folder '{0}' not found in current datasource.", this.FolderToCopy);
                return;
            }

            
            // Select the folder to copy
            int iRC = PWWrapper.aaApi_SelectProject(iProjectNoToCopy);
            // Only -1 is treated as a failed select.
            if (-1 == iRC)
            {
                BPSUtilities.WriteLog("ERROR: Failed to select project.");
                BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                return;
            }

            // Now build copy flags
            try
            {
                // Both flag sets start with attributes turned off: attribute values are not
                // copied, and no attribute definitions are created at the destination.
                PWWrapper.ProjectCopyDeleteAndExportFlags flags1 = PWWrapper.ProjectCopyDeleteAndExportFlags.NoDBAttributeCopy; // Don't copy attributes to destination
                PWWrapper.ProjectCopyDeleteAndExportFlags flags2 = PWWrapper.ProjectCopyDeleteAndExportFlags.DoNotDefineVaultAttributes;  // Don't try and create attribute definitions in destination

                if (!this.bDontCopyWorkflow)
                {
                    flags1 |= PWWrapper.ProjectCopyDeleteAndExportFlags.IncludeWorkflow;
                    // Workflow is the only option added to both sets; the sub-folder and document
                    // exclusions below go into flags1 alone.
                    flags2 |= PWWrapper.ProjectCopyDeleteAndExportFlags.IncludeWorkflow;
                }

                if (!this.bIncludeSubFolders)
                {
                    flags1 |= PWWrapper.ProjectCopyDeleteAndExportFlags.DontProcessSubFolders;
                }

                if (!this.bIncludeDocuments)
                {
                    flags1 |= PWWrapper.ProjectCopyDeleteAndExportFlags.DontProcessDocuments;
                }

                IntPtr pDestinationDSContext = IntPtr.Zero;
                int pToProjectId = -1;

                // The IntPtr.Zero and pDestinationDSContext arguments are both zero here, and
                // pToProjectId receives the new folder id, which is not used afterwards.
                PWWrapper.aaApi_CopyProjectWithHierarchy(iProjectNoToCopy, iProjectNo, flags1, flags2, IntPtr.Zero, pDestinationDSContext, ref pToProjectId);

            }
            catch (Exception ex)
            {
                // Only exceptions reach this handler; the return value of the copy call is not
                // checked.
                BPSUtilities.WriteLog("ERROR: Failed to copy folder.");
                BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                BPSUtilities.WriteLog("--Exception Detail: {0}.", ex.ToString());
            }
        }
        #endregion
    }
}
