/*
 * Copies ProjectWise documents into a target folder and writes the copies to the pipeline.
 * ProcessRecord resolves the target path to a folder id and passes it to CopyDocuments, which
 * walks the documents bound to InputDocument. For each document it collects the current documents
 * already in the target that share its file name or its name. It then either deletes them and
 * copies the source, or, with CreateVersion, makes new versions of them from the source and skips
 * the copy. Only documents that were actually copied are written out.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using static DALVERIO.CommonTypes;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Copy, "PWDocumentsToFolder", DefaultParameterSetName = "InputDocument")]
    public class CopyPWDocumentsToFolder : PSCmdlet
    {
        /// <summary>
        /// Backing store for InputDocument. CopyDocuments reads this field directly, so it holds
        /// whatever the current pipeline record bound before ProcessRecord runs.
        /// </summary>
        ProjectWiseDocument[] inputDocuments;

        [Parameter(ParameterSetName = "InputDocument",
        Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public ProjectWiseDocument[] InputDocument
        {
            get { return inputDocuments; }
            set { inputDocuments = value; }
        }

        /// <summary>
        /// Resolved to a folder id in ProcessRecord.
        /// </summary>
        [Parameter(Position = 1, Mandatory = true)]
        public string TargetFolderPath
        {
            get;
            set;
        }

        /// <summary>
        /// When set, existing current counterparts get new versions from the source instead of
        /// being deleted and replaced by a copy.
        /// </summary>
        [Parameter(Position = 2)]
        public SwitchParameter CreateVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Returns only documents actually copied; in version mode only documents without a current
        /// counterpart in the target folder are copied.
        /// </summary>
        private List<ProjectWiseDocument> CopyDocuments(int iTargetFolder)
        {
            List<ProjectWiseDocument> allCopiedDocuments = new List<ProjectWiseDocument>();
            foreach (ProjectWiseDocument inputDocument in inputDocuments)
            {
                int iCopiedDocumentId = 0;
                // Used as a set of target document ids: the value is always 0. The key check keeps
                // an id found by both the file-name search and the name search from being handled
                // twice.
                SortedList<int, int> slTargetDocIds = new SortedList<int, int>();

                int iSelected = -1;
                if (!string.IsNullOrEmpty(inputDocument.FileName))
                {
                    // The select call fills a result set that the getters below read by row index
                    // alone. This loop must therefore finish before the next select replaces that
                    // set.
                    iSelected = PWWrapper.aaApi_SelectDocumentsByNameProp(iTargetFolder, inputDocument.FileName, null, null, null);

                    if (iSelected > 0)
                    {
                        for (int i = 0; i < iSelected; i++)
                        {
                            if (PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.Ver, i) == 0)
                            {
                                // Current version of the document with the same filename is located in the target folder.
                                // Adding this document id to the list of document to be removed.
                                if (!slTargetDocIds.ContainsKey(PWWrapper.aaApi_GetDocumentId(i)))
                                    slTargetDocIds.Add(PWWrapper.aaApi_GetDocumentId(i), 0);
                            }
                        }
                    }
                }

                // The name search runs even when the file-name search already found matches, and
                // both searches feed the same id set.
                iSelected = PWWrapper.aaApi_SelectDocumentsByNameProp(iTargetFolder, null, inputDocument.Name, null, null);
                if (iSelected > 0)
                {
                    for (int i = 0; i < iSelected; i++)
                    {
                        if (PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.Ver, i) == 0)
                        {
                            // Current version of the document with the same name is located in the target folder.
                            // Adding this document id to the list of document to be removed.
                            if (!slTargetDocIds.ContainsKey(PWWrapper.aaApi_GetDocumentId(i)))
                                slTargetDocIds.Add(PWWrapper.aaApi_GetDocumentId(i), 0);
                        }
                    }
                }

                // Example: if ids 12 and 40 are current matches, without CreateVersion both are
                // deleted and the source is copied once. With CreateVersion, each gets a new
                // version from the source and no copy follows.
                foreach (int lTargetDocId in slTargetDocIds.Keys)
                {
                    WriteVerbose(string.Format("Current document exists in target folder. {0}", inputDocument.Name));
                    if (CreateVersion)
                    {
                        // One-element source and target arrays pair the input document with this
                        // target document, matching the count of 1 passed to the version call.
                        PWWrapper.AaDocItem[] aaDocSource = new PWWrapper.AaDocItem[1];
                        aaDocSource[0].lProjectId = inputDocument.ProjectID;
                        aaDocSource[0].lDocumentId = inputDocument.DocumentID;

                        PWWrapper.AaDocItem[] aaDocTargets = new PWWrapper.AaDocItem[1];
                        aaDocTargets[0].lProjectId = iTargetFolder;
                        aaDocTargets[0].lDocumentId = lTargetDocId;

                        string szMessage = String.Empty;
                        WriteVerbose(string.Format("Creating new document versions."));
                        if (!PWWrapper.aaApi_CreateDocumentVersionsFromSource(IntPtr.Zero, aaDocTargets, IntPtr.Zero, aaDocSource, 1, szMessage, PWWrapper.CreateVersionsFromSourceFlags.Both, IntPtr.Zero, -1))
                        {
                            WriteVerbose(string.Format("Failed to created document version. {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()).ToString()));
                            // A failed version is only logged. The loop moves on to the next
                            // target id, and nothing is returned for this one.
                            continue;
                        }
                        else
                        {
                            WriteVerbose(string.Format("Successfully created document version."));
                            // Won't build out a ProjectWiseDocument object for each version - we don't need it anyway, it would return the original from copy below and only build target as currect version
                        }
                    }
                    else
                    {
                        // Removes the current counterpart so that the copy below replaces it in
                        // the target folder.
                        PWWrapper.aaApi_DeleteDocument(PWWrapper.DocumentDeleteMasks.Local, iTargetFolder, lTargetDocId);
                    }
                }


                // Copy the document unless new versions were requested for a current counterpart.
                if (!CreateVersion || slTargetDocIds.Count == 0)
                {
                    // On success, iCopiedDocumentId receives the id of the new document in the
                    // target folder, which is then wrapped for output.
                    if (!PWWrapper.aaApi_CopyDocument(inputDocument.ProjectID, inputDocument.DocumentID, iTargetFolder, ref iCopiedDocumentId, null, null, null, null, PWWrapper.DocumentCopyFlags.Deep | PWWrapper.DocumentCopyFlags.Fetch))
                    {
                        WriteVerbose(string.Format("Error copying document {0}", PWWrapper.aaApi_GetLastErrorId()));
                    }
                    else
                    {
                        WriteVerbose("Copied OK");
                        allCopiedDocuments.Add(new ProjectWiseDocument(iTargetFolder, iCopiedDocumentId, true));
                    }
                }
            }
            return allCopiedDocuments;
        }


        protected override void ProcessRecord()
        {
            List<ProjectWiseDocument> inputDocuments = new List<ProjectWiseDocument>();
            // A path that resolves below 1 ends this record with a log entry and no output.
            int iTargetFolder = PWWrapper.GetProjectNoFromPath(TargetFolderPath);
            if (iTargetFolder < 1)
            {
                BPSUtilities.WriteLog("Folder '{0}' not found", TargetFolderPath);
                return;
            }
            switch (this.ParameterSetName)
            {
                case "InputDocument":
                    inputDocuments.AddRange(InputDocument);
                    break;
                default:
                    ThrowTerminatingError(new ErrorRecord(new ArgumentException("Bad ParameterSetName"), "Unable To Find Input Documents", ErrorCategory.InvalidOperation, null));
                    return;
            }
            List<ProjectWiseDocument> copiedDocuments = CopyDocuments(iTargetFolder);

            // Passing true enumerates the array, so each copied document goes to the pipeline as a
            // separate object.
            WriteObject(copiedDocuments.ToArray(), true);
        }
    }
}
