/*
 * Copies every document found under a source folder into a target folder in the same environment.
 * After resolving both folders and checking that their environment ids match, it searches the
 * source folder and walks each returned row. Rows whose type is 12 (logged as a set file) or whose
 * checkout status is nonzero are skipped. Unless DoNotReplicatePaths is set, each row's folder
 * name path is rebuilt beneath the target, with the built folder ids cached by path. Target
 * documents that match by description, or else by name, either receive new versions from the
 * source or are deleted before a fresh copy. The number of successful copies is written verbosely
 * at the end.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Management.Automation;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Copy, "PWDocumentsByProject")]
    public class CopyPWDocumentsByProject : Cmdlet
    {
        [Parameter(Position = 0, Mandatory = true)] public string SourceFolderPath { get; set; }

        [Parameter(Position = 1, Mandatory = true)] public string TargetFolderPath { get; set; }

        /// <summary>
        /// Backed by bDoNotCreatePaths: when set, every document goes straight into the target
        /// folder resolved at the start instead of a rebuilt subfolder path.
        /// </summary>
        [Parameter(Position = 2)]
        public SwitchParameter DoNotReplicatePaths
        {
            get { return bDoNotCreatePaths; }

            set { bDoNotCreatePaths = value; }
        }
        private bool bDoNotCreatePaths = false;

        /// <summary>
        /// Storage area name that, when it resolves to a positive id, replaces the source folder's
        /// storage id for every folder built under the target.
        /// </summary>
        [Parameter(Position = 3)]
        public string NewStorageArea { get; set; }

        [Parameter(Position = 4)]
        public SwitchParameter CreateVersions
        {
            get { return bCreateVersions; }

            set { bCreateVersions = value; }
        }
        private bool bCreateVersions = false;

        protected override void ProcessRecord()
        {
            var _returnResult = "OK";
            var iSourceProjectId = PWWrapper.ProjectNoFromPath(SourceFolderPath);
            if (iSourceProjectId < 1)
            {
                WriteError(new ErrorRecord(new Exception(string.Format("Source Folder '{0}' not found", SourceFolderPath)), "Folder not found", ErrorCategory.InvalidArgument, null));
                return;
            }

            var iTargetProjectId = PWWrapper.ProjectNoFromPath(TargetFolderPath);
            if (iTargetProjectId < 1)
            {
                WriteError(new ErrorRecord(new Exception(string.Format("Target Folder '{0}' not found", TargetFolderPath)), "Folder not found", ErrorCategory.InvalidArgument, null));
                return;
            }

            var iEnvId = PWWrapper.aaApi_GetEnvIdByProject(iSourceProjectId);
            var iTargetEnvId = PWWrapper.aaApi_GetEnvIdByProject(iTargetProjectId);
            if (iEnvId != iTargetEnvId)
            {
                WriteError(new ErrorRecord(new Exception(string.Format("Source Folder '{0}' and Target Folder '{1}' do not have the same environment assigned.", SourceFolderPath, TargetFolderPath)), "Folder(s) environment do not match", ErrorCategory.InvalidArgument, null));
                return;
            }


            var htAttributeFilters = new SortedList<string, string>();
            // Searches from the source folder id with the shared environment id and an empty
            // attribute filter; each row supplies the ProjectID and DocumentId columns that the
            // loop reads.
            DataTable dt = PWSearchAssembly.PWSearch.SearchForDocuments(iSourceProjectId, true, string.Empty, false, false, false, string.Empty, string.Empty, string.Empty, true, iEnvId, htAttributeFilters, false);
            if (dt.Rows.Count == 0)
            {
                WriteError(new ErrorRecord(new Exception(string.Format("No documents found in source folder. '{0}'", SourceFolderPath)), "No documents found", ErrorCategory.InvalidResult, null));
                return;
            }
            WriteVerbose(string.Format("Found {0} documents to copy", dt.Rows.Count));
            var iCopyCount = 0;

            // htProjectNamePaths caches each source folder's name path by project id, and
            // htCreatedPaths maps a full target path to the folder id built for it, so rows
            // sharing a folder reuse one lookup and one build.
            var htProjectNamePaths = new SortedList<int, string>();
            var htCreatedPaths = new SortedList<string, int>();
            foreach (DataRow row in dt.Rows)
            {
                // Selecting this row's document makes index 0 of the document getters below refer
                // to it; any return other than 1 skips the row without a message.
                if (1 == PWWrapper.aaApi_SelectDocument((int)row["ProjectID"], (int)row["DocumentId"]))
                {
                    var strDocName = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.Name, 0);
                    var iDocType = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.lDocType, 0);
                    // Type 12 is logged as a set file and skipped.
                    if (iDocType == 12)
                    {
                        BPSUtilities.WriteLog("Document '{0}' is a set file. Skipping to next document.", strDocName);
                        continue;
                    }

                    // A nonzero checkout status skips the row without any log entry or error.
                    var iDocStatus = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.lDoccheckoutStatus, 0);
                    if (iDocStatus != 0) continue;


                    // GetProjectNamePath2 runs once per distinct source folder id; later rows from
                    // the same folder read the cached value.
                    if (!htProjectNamePaths.ContainsKey((int)row["ProjectID"])) htProjectNamePaths.Add((int)row["ProjectID"], PWWrapper.GetProjectNamePath2((int)row["ProjectID"]));
                    var strDescription = PWWrapper.aaApi_GetDocumentStringProperty((PWWrapper.DocumentProperty)21, 0);

                    if (!bDoNotCreatePaths)
                    {
                        var strSourcePathBase = htProjectNamePaths[(int)row["ProjectID"]];
                        // Plain concatenation: target "Dest" and name path "Proj\Sub" give
                        // "Dest\Proj\Sub".
                        var strTargetPath = TargetFolderPath + @"\" + strSourcePathBase;
                        // Reset to 0 for each row so that a failed build leaves it non-positive
                        // and the row is not copied; paths built earlier come straight from
                        // htCreatedPaths.
                        iTargetProjectId = 0;
                        if (htCreatedPaths.ContainsKey(strTargetPath)) iTargetProjectId = htCreatedPaths[strTargetPath];
                        else
                        {
                            var catId = 0;
                            var iRelatedProjectNo = 0;
                            var iBaseModelNo = 0;
                            // The new folder takes its storage id and the two other numeric
                            // properties read here from the source folder; if the source folder
                            // cannot be selected, all three stay 0.
                            if (1 == PWWrapper.aaApi_SelectProject((int)row["ProjectID"]))
                            {
                                catId = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.lStorageId, 0);
                                iRelatedProjectNo = PWWrapper.aaApi_GetProjectNumericProperty((PWWrapper.ProjectProperty)21, 0);
                                iBaseModelNo = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.lCDBId, 0);
                            }

                            if (!string.IsNullOrEmpty(NewStorageArea))
                            {
                                // A storage area name that does not resolve to a positive id
                                // leaves the source folder's storage id in place.
                                if (PWWrapper.GetStorageAreaId(NewStorageArea) > 0)
                                {
                                    catId = PWWrapper.GetStorageAreaId(NewStorageArea);
                                }
                            }
                            // A successful build is cached under its full path; a failure is only
                            // written to the console and not cached, so the next row with the same
                            // path tries the build again.
                            iTargetProjectId = PWWrapper.BuildPathWithBackslashesOnly(strTargetPath, -1, iRelatedProjectNo, catId, iBaseModelNo);
                            if (iTargetProjectId > 0) htCreatedPaths.Add(strTargetPath, iTargetProjectId);
                            else Console.WriteLine(@"Error creating '{0}'", strTargetPath);
                        }
                    }
                    // With DoNotReplicatePaths this is still the target folder resolved at the
                    // start; otherwise it is the id built or cached for this row.
                    if (iTargetProjectId > 0)
                    {
                        if (string.IsNullOrEmpty(strDocName) && string.IsNullOrEmpty(strDescription))
                        {
                            _returnResult = "Errors encountered. See log.";
                        }

                        var iExistingDocCount = -1;
                        // Existing target documents are matched by description when it is present,
                        // otherwise by name; with both empty the count stays -1 and the row falls
                        // through to a plain copy.
                        if (!string.IsNullOrEmpty(strDescription)) iExistingDocCount = PWWrapper.aaApi_SelectDocumentsByNameProp(iTargetProjectId, strDescription, null, null, null);
                        else if (!string.IsNullOrEmpty(strDocName)) iExistingDocCount = PWWrapper.aaApi_SelectDocumentsByNameProp(iTargetProjectId, null, strDocName, null, null);
                        if (iExistingDocCount > 0)
                        {
                            // Every matching target document is handled, not just the first: with
                            // CreateVersions each one gains a version from the source, otherwise
                            // each one is deleted with its versions. Index i reads from the
                            // name-based selection made above.
                            for (var i = 0; i < iExistingDocCount; i++)
                            {
                                WriteVerbose(string.Format("Current document exists in target folder. {0}", PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.Name, i).ToString()));
                                if (bCreateVersions)
                                {
                                    var docItems = new PWWrapper.AaDocItem[1];
                                    docItems[0].lProjectId = System.Convert.ToInt32(row["ProjectID"]);
                                    docItems[0].lDocumentId = System.Convert.ToInt32(row["DocumentId"]);

                                    var docNewItems = new PWWrapper.AaDocItem[1];
                                    docNewItems[0].lProjectId = iTargetProjectId;
                                    // The destination is the i-th matched target document. This
                                    // call passes the BumpState flag, where Copy-PWDocument passes
                                    // Both.
                                    docNewItems[0].lDocumentId = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.lDocumentId, i);

                                    var pErrorString = string.Empty;

                                    WriteVerbose("Creating new document versions.");
                                    // This passes the row's own project, so documents from
                                    // subfolders are paired with their own folder id.
                                    var ret = PWWrapper.aaApi_CreateDocumentVersionsFromSource(IntPtr.Zero, docNewItems, IntPtr.Zero, docItems, 1, pErrorString, PWWrapper.CreateVersionsFromSourceFlags.Enum_VsFlags_BumpState, IntPtr.Zero, -1);
                                    if (!ret)
                                    {
                                        // A failed version is reported as an error record and the
                                        // loop goes on to the next match; versioned rows are never
                                        // counted in iCopyCount.
                                        WriteError(new ErrorRecord(new Exception(string.Format("Failed to created document version. {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()).ToString())), "Version creation failed", ErrorCategory.InvalidResult, null));
                                        _returnResult = string.Format("Errors encountered. See log.");
                                    }
                                    else WriteVerbose("Successfully created document version.");
                                }
                                else
                                {
                                    PWWrapper.aaApi_DeleteDocument(PWWrapper.DocumentDeleteMasks.IncludeVersions, iTargetProjectId, PWWrapper.aaApi_GetDocumentId(i));
                                }
                            }


                            // After the delete loop, the source is copied once into the target
                            // folder; with CreateVersions no copy is made and the matched
                            // documents keep only their new versions.
                            if (!bCreateVersions)
                            {
                                var iNewDocId = 0;
                                // The copy uses the row's own folder and document ids and passes
                                // both description and name; only a success increments iCopyCount.
                                if (PWWrapper.aaApi_CopyDocument((int)row["ProjectID"], (int)row["DocumentId"], iTargetProjectId, ref iNewDocId, null, strDescription, strDocName, null, PWWrapper.DocumentCopyFlags.aaCopy_KeepVersion))
                                {
                                    WriteVerbose(string.Format("Copied {0} OK", strDocName));
                                    iCopyCount++;
                                }
                                else
                                    WriteError(new ErrorRecord(new Exception(string.Format("Error copying document '{0}'", strDocName)), "Copy failed", ErrorCategory.InvalidResult, null));
                            }
                        }
                        else
                        {
                            // No match in the target: copy directly, with the same arguments and
                            // counting as above.
                            var iNewDocId = 0;
                            if (PWWrapper.aaApi_CopyDocument((int)row["ProjectID"], (int)row["DocumentId"], iTargetProjectId, ref iNewDocId, null, strDescription, strDocName, null, PWWrapper.DocumentCopyFlags.aaCopy_KeepVersion))
                            {
                                WriteVerbose(string.Format("Copied {0} OK", strDocName));
                                iCopyCount++;
                            }
                            else
                                WriteError(new ErrorRecord(new Exception(string.Format("Error copying document '{0}'", strDocName)), "Copy failed", ErrorCategory.InvalidResult, null));
                        }

                    }
                }
            }
            // The total counts only successful copies; created versions and skipped rows are not
            // included.
            WriteVerbose(string.Format("Copied {0} documents OK", iCopyCount));
        }
    }
}
