/*
 * Copies one document, named by a backslash path, into a target folder that shares its
 * environment. ProcessRecord splits the path into a folder and a document name, resolves the
 * source folder and picks the matching source document with the highest max version number. It
 * then resolves the target folder and checks that both folders report the same environment id. If
 * the name already exists in the target, the existing document either receives new versions from
 * the source, with the source's attribute values copied onto it (CreateVersions), or is deleted
 * with its versions and replaced by a fresh copy; otherwise the document is copied directly.
 * Argument, copy and version failures go out as PowerShell error records, and attribute-copy
 * failures go only to the log.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Management.Automation;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Copy, "PWDocument")]
    public class CopyPWDocument : Cmdlet
    {
        [Parameter(Position = 0, Mandatory = true)] public string SourceDocumentNamePath { get; set; }

        [Parameter(Position = 1, Mandatory = true)] public string TargetFolderPath { get; set; }


        /// <summary>
        /// Backed by bCreateVersions: when set, an existing same-named target document gains
        /// versions from the source instead of being deleted and replaced.
        /// </summary>
        [Parameter]
        public SwitchParameter CreateVersions
        {
            get { return bCreateVersions; }

            set { bCreateVersions = value; }
        }
        private bool bCreateVersions = false;

        protected override void ProcessRecord()
        {
            var _returnResult = "OK";
            var iProgressCount = SourceDocumentNamePath.Count();

            var iSourceProjectId = -1;
            var htDocId = new SortedList<int, int>();
            var htProjectId = new SortedList<int, string>();

            // Every segment but the last is rejoined with a trailing backslash to form the folder
            // path, and the last segment is the document name. For example "A\B\plan.dgn" gives
            // strFolderPath "A\B\" and strDocName "plan.dgn". A path with no backslash leaves the
            // folder path empty and makes the whole string the name.
            string[] strSplits = SourceDocumentNamePath.Split('\\');
            int iCount = strSplits.Count();
            int i = 1;
            string strFolderPath = string.Empty;
            string strDocName = string.Empty;
            foreach (string strFolder in strSplits)
            {
                if (i < iCount)
                {
                    strFolderPath += strFolder + @"\";
                }
                if (i == iCount)
                {
                    strDocName = strFolder;
                }
                i = i + 1;
            }

            // The folder part must resolve to a positive project number; anything below 1 stops
            // the cmdlet with an InvalidArgument error record.
            iSourceProjectId = PWWrapper.ProjectNoFromPath(strFolderPath);
            if (iSourceProjectId < 1)
            {
                WriteError(new ErrorRecord(new Exception(string.Format("Source Folder '{0}' not found", SourceDocumentNamePath)), "Folder not found", ErrorCategory.InvalidArgument, null));
                return;
            }

            var iSourceDocId = -1;
            // Selects documents in the source folder whose name matches strDocName; the getters
            // below read rows by index from this latest selection, so they must run before the
            // next selection call.
            var iDocCount = PWWrapper.aaApi_SelectDocumentsByProp(iSourceProjectId, 0, 0, 0, 0, 0, null, strDocName, null, null,0, 0, 0, 0, null, 0, 0);
            if (iDocCount > 0)
            {
                if (iDocCount == 1)
                {
                    iSourceDocId = PWWrapper.aaApi_GetDocumentId(0);
                }
                else
                {
                    // With several matches, the row with the highest lMaxVersionNo wins, and the
                    // strict comparison keeps the earlier row on a tie: max versions 2, 5, 5 pick
                    // the document at index 1.
                    int iVersionNo = -1;
                    for (var z = 0; z < iDocCount; z++)
                    {
                        var iMaxVersion = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.lMaxVersionNo, z);
                        if (iMaxVersion > iVersionNo)
                        {
                            iVersionNo = iMaxVersion;
                            iSourceDocId = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.lDocumentId, z);
                        }
                    }
                }
            }
            // When nothing matched, iSourceDocId is still -1 and the cmdlet returns without
            // writing any error.
            if (iSourceDocId == -1) return;

            var iTargetProjectId = PWWrapper.ProjectNoFromPath(TargetFolderPath);
            if (iTargetProjectId < 1)
            {
                WriteError(new ErrorRecord(new Exception(string.Format("Target Folder '{0}' not found", TargetFolderPath)), "Folder not found", ErrorCategory.InvalidArgument, null));
                return;
            }

            // Both folders must report the same environment id, or the cmdlet stops before looking
            // at the target's contents.
            var iEnvId = PWWrapper.aaApi_GetEnvIdByProject(iSourceProjectId);
            var iTargetEnvId = PWWrapper.aaApi_GetEnvIdByProject(iTargetProjectId);
            if (iEnvId != iTargetEnvId)
            {
                WriteError(new ErrorRecord(new Exception(string.Format("Source Folder '{0}' and Target Folder '{1}' do not have the same environment assigned.", SourceDocumentNamePath, TargetFolderPath)), "Folder(s) environment do not match", ErrorCategory.InvalidArgument, null));
                return;
            }

            var iExistingDocCount = -1;
            // An empty document name skips the target lookup and leaves the count at -1, so the
            // plain copy branch at the end runs.
            if (!string.IsNullOrEmpty(strDocName)) iExistingDocCount = PWWrapper.aaApi_SelectDocumentsByNameProp(iTargetProjectId, null, strDocName, null, null);

            var iExistingDocId = -1;
            // Same pick rule as for the source: among the target's matching rows, the one with the
            // highest max version number becomes iExistingDocId, the document that is versioned or
            // deleted below.
            if (iExistingDocCount > 0)
            {
                var iVersionNo = -1;
                for (var z = 0; z < iExistingDocCount; z++)
                {
                    var iMaxVersion = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.lMaxVersionNo, z);
                    if (iMaxVersion > iVersionNo)
                    {
                        iVersionNo = iMaxVersion;
                        iExistingDocId = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.lDocumentId, z);
                    }
                }
            }

            if (iExistingDocCount > 0)
            {
                WriteVerbose(string.Format("Current document exists in target folder. {0}", strDocName));
                if (bCreateVersions)
                {
                    // One-element item arrays pair the source document with the existing target
                    // document, matching the count of 1 passed to the version call.
                    var docItems = new PWWrapper.AaDocItem[1];
                    docItems[0].lProjectId = iSourceProjectId;
                    docItems[0].lDocumentId = System.Convert.ToInt32(iSourceDocId);

                    var docNewItems = new PWWrapper.AaDocItem[1];
                    docNewItems[0].lProjectId = iTargetProjectId;
                    docNewItems[0].lDocumentId = iExistingDocId;

                    var pErrorString = string.Empty;

                    WriteVerbose("Creating new document versions.");
                    var ret = false;
                    try
                    {
                        // If this call throws, the exception is swallowed and ret stays false, so
                        // the failure branch reports it from the last API error id.
                        ret = PWWrapper.aaApi_CreateDocumentVersionsFromSource(IntPtr.Zero, docNewItems, IntPtr.Zero, docItems, 1, pErrorString, PWWrapper.CreateVersionsFromSourceFlags.Both, IntPtr.Zero, -1);
                    }
                    catch (Exception)
                    {
                    }

                    if (!ret)
                    {
                        var strVersionError = PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()).ToString();
                        WriteVerbose(string.Format("Failed to created document version. {0}", strVersionError));
                        _returnResult = string.Format("Errors encountered. See log.");
                        WriteError(new ErrorRecord(new Exception(string.Format("Error creating document version for '{0}'. {1}", strDocName, strVersionError)), "Create version failed", ErrorCategory.InvalidResult, null));
                    }
                    else
                    {
                        //Set document attribute information.
                        try
                        {
                            var hstSetAtts = new SortedList<string, string>();
                            // Attribute values are read from the source document and written onto
                            // the existing target document; any exception here is only logged, and
                            // the success message still follows.
                            hstSetAtts = PWWrapper.GetAllAttributeColumnValuesInList(docItems[0].lProjectId, docItems[0].lDocumentId);
                            if (hstSetAtts.Count > 0)
                            {
                                WriteVerbose(string.Format("----Setting {0} Attribute Values.", hstSetAtts.Count.ToString()));
                                PWWrapper.SetAttributesValues(docNewItems[0].lProjectId, docNewItems[0].lDocumentId, hstSetAtts, false);
                            }

                        }
                        catch (Exception ex)
                        {
                            BPSUtilities.WriteLog("ERROR: Encountered error while attempting to update document attribute information.");
                            BPSUtilities.WriteLog("--Detail: {0}", ex.ToString());
                        }

                        WriteVerbose("Successfully created document version.");
                    }
                }
                else
                {
                    // Without CreateVersions, the existing target document is deleted together
                    // with all its versions, and the source is then copied in; the delete's return
                    // value is not checked before the copy.
                    PWWrapper.aaApi_DeleteDocument(PWWrapper.DocumentDeleteMasks.IncludeVersions, iTargetProjectId, iExistingDocId);

                    var iNewDocId = 0;
                    // The copy keeps version data (aaCopy_KeepVersion) and passes strDocName in
                    // both of the string slots that the folder-wide cmdlet fills with description
                    // and name; iNewDocId receives the new id but is not used further.
                    if (PWWrapper.aaApi_CopyDocument(iSourceProjectId, iSourceDocId, iTargetProjectId, ref iNewDocId, null, strDocName, strDocName, null, PWWrapper.DocumentCopyFlags.aaCopy_KeepVersion))
                    {
                        WriteVerbose(string.Format("Copied {0} OK", strDocName));
                    }
                    else
                        WriteError(new ErrorRecord(new Exception(string.Format("Error copying document '{0}'", strDocName)), "Copy failed", ErrorCategory.InvalidResult, null));
                }
            }
            else
            {
                // No same-named document in the target, or an empty name: copy directly with the
                // same arguments as the replace path.
                var iNewDocId = 0;
                if (PWWrapper.aaApi_CopyDocument(iSourceProjectId, iSourceDocId, iTargetProjectId, ref iNewDocId, null, strDocName, strDocName, null, PWWrapper.DocumentCopyFlags.aaCopy_KeepVersion))
                {
                    WriteVerbose(string.Format("Copied {0} OK", strDocName));
                }
                else
                    WriteError(new ErrorRecord(new Exception(string.Format("Error copying document '{0}'", strDocName)), "Copy failed", ErrorCategory.InvalidResult, null));
            }
        }
    }
}
