using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.IO;

namespace DALVERIO {
    /// <summary>
    /// <para type="synopsis">Takes passed list of ProjectWise documents and renames the Files or the Documents</para>
    /// </summary>
    /// <example>
    /// <para type="description">Install the ProjectWise Powershell module on your PC, restart Powershell.</para>
    /// <code>Install-Module -Name DALVERIO</code>
    /// <para>Connect to Project Wise, ensure the proper environment is set.</para>
    /// <code>$env:PWENVFILE=[full name of Environment file]</code>
    /// <code>Connect-PWCmdlet -Dc [DC name] -Datasource [PWWorkspace Alias]</code>
    /// <para>Get an array of ProjectWiseDocuments contained in a folder</para>
    /// <code>$docArray=Get-PWDocumentsBySearch -FolderPath [Folder Path] </code>
    /// <para>update the filenames to match document name like a sheet</para>
    /// <code>$docArray | Rename-PWDocuments -ReplaceFileNameWithDocumentName</code>
    /// <para>update the filenames to match document name like a sheet</para>
    /// <code>$docArray | Rename-PWDocuments -ReplaceFileNameWithDocumentName</code>
    /// <para>update the document name to match file name</para>
    /// <code>$docArray | Rename-PWDocuments -ReplaceDocumentNameWithFileName</code>
    /// <para>update the document name to match file name</para>
    /// <code>$docArray | Rename-PWDocuments -ReplaceDocumentNameWithFileName</code>
    /// <para>rename the documents based on search replace</para>
    /// <code>$docArray | Rename-PWDocuments -DocumentNamePart [string to find] -DocumentNameReplacement [string to replace it with]</code>
    /// <para>rename the documents based on search replace</para>
    /// <code>$docArray | Rename-PWDocuments -FileNamePart [string to find] -FileNameReplacement [string to replace it with]</code>
    /// <para>rename the documents and filenames based on search replace, if multiple matches, then filenames will also be updated</para>
    /// <code>$docArray | Rename-PWDocuments -DocumentNamePart [string to find] -DocumentNameReplacement [string to replace it with]
    ///                               -FileNamePart [string to find] -FileNameReplacement [string to replace it with]</code>
    /// </example>
    [Cmdlet(VerbsCommon.Rename,
        "PWDocuments",
        DefaultParameterSetName = "InputDocument")]
    public class RenamePWDocuments : PSCmdlet {
        private CommonTypes.ProjectWiseDocument[] inputDocuments;
        /// <summary>
        /// <para type="description">Array of ProjectWiseDocument objects</para>
        /// </summary>
        [Parameter(ParameterSetName = "InputDocument",
            Position = 0,
            Mandatory = true,
            ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseDocument[] InputDocument {
            get { return inputDocuments; }
            set { inputDocuments = value;  }
        }

        /// <summary>
        /// <para type="description">Replaces the FileName with the DocumentName</para>
        /// </summary>
        [Parameter]
        public SwitchParameter ReplaceFileNameWithDocumentName { get; set; }

        /// <summary>
        /// <para type="description">Replaces the DocumentName with the FileName</para>
        /// </summary>
        [Parameter]
        public SwitchParameter ReplaceDocumentNameWithFileName { get; set; }

        /// <summary>
        /// <para type="description">Part of the Document Name to replace</para>
        /// </summary>
        [Parameter]
        public string DocumentNamePart { get; set; }

        /// <summary>
        /// <para type="description">Part of the FileName to replace</para>
        /// </summary>
        [Parameter]
        public string FileNamePart { get; set; }

        /// <summary>
        /// <para type="description">Part to add to the Document Name</para>
        /// </summary>
        [Parameter]
        public string DocumentNameReplacement { get; set; }

        /// <summary>
        /// <para type="description">Part to add to the FileName</para>
        /// </summary>
        [Parameter]
        public string FileNameReplacement { get; set; }

        /// <summary>
        /// Set in ProcessRecord only when both the part and its replacement are non-empty, so
        /// replacing with an empty string is never possible.
        /// </summary>
        private bool DoDocumentRename = false;
        private bool DoFileRename = false;

        private void RenameFile() {
            // using the InputDocument, rename the documents
            // make sure we don't try to rename an existing file name
            int iCount = 0;
            int iMaxCount = inputDocuments.Length;
            int iModCounter = 0;
            // Each mode only acts when the new name differs from the old one ignoring case, so a
            // change of case alone is never sent.
            foreach (CommonTypes.ProjectWiseDocument pwDoc in inputDocuments) {
                Console.WriteLine("Updating {0}/{1}", ++iCount, iMaxCount);
                string sExtension = string.Empty;
                if (!string.IsNullOrEmpty(pwDoc.FileName))
                    sExtension = System.IO.Path.GetExtension(pwDoc.FileName);

                if (ReplaceDocumentNameWithFileName) {
                    if (!string.IsNullOrEmpty(pwDoc.FileName)) {
                        string filename = pwDoc.FileName;
                        Guid docGUID = pwDoc.DocumentGUID;
                        if (filename.ToLower() != pwDoc.Name.ToLower()) {
                            // Passing null for the unchanged fields leaves them as they are. Only
                            // the name argument is supplied here.
                            if (!PWWrapper.aaApi_GUIDModifyDocument(ref docGUID, 0, 0, 0, 0, 0, null, filename, null)) {
                                BPSUtilities.WriteLog("Error updating '{0}'. Error: {1}", pwDoc.FullPath, PWWrapper.aaApi_GetLastErrorId());
                            } else {
                                BPSUtilities.WriteLog("Updated '{0}' document name to '{1}'", pwDoc.FullPath, filename);
                                iModCounter++;
                            }
                        }
                    }
                } else if (ReplaceFileNameWithDocumentName) {
                    if (!string.IsNullOrEmpty(pwDoc.FileName)) {
                        // The original extension is appended unless the name already ends with it.
                        // For example, name "S-101" with file "a.dgn" gives "S-101.dgn", and name
                        // "S-101.dgn" is used unchanged.
                        string sFilename = pwDoc.Name;
                        if (!pwDoc.Name.ToLower().EndsWith(sExtension.ToLower())) {
                            sFilename = string.Format("{0}{1}", pwDoc.Name, sExtension);
                        }
                        if (pwDoc.FileName.ToLower() != sFilename.ToLower()) {
                            Guid docGUID = pwDoc.DocumentGUID;
                            if (!PWWrapper.aaApi_GUIDModifyDocument(ref docGUID, 0, 0, 0, 0, 0, sFilename, null, null)) {
                                BPSUtilities.WriteLog("Error updating '{0}'. Error: {1}", pwDoc.FullPath, PWWrapper.aaApi_GetLastErrorId());
                            } else {
                                iModCounter++;
                            }
                        }
                    }
                } else if (DoDocumentRename || DoFileRename) {
                    bool bFileRenamed = false;
                    // go through the docs and rename with text
                    if (DoFileRename) {
                        if (!string.IsNullOrEmpty(pwDoc.FileName)) {
                            // String.Replace is case-sensitive and replaces every occurrence,
                            // whereas the change test below ignores case.
                            string fileName = pwDoc.FileName.Replace(FileNamePart, FileNameReplacement);
                            if (pwDoc.FileName.ToLower() != fileName.ToLower()) {
                                Guid docGUID = pwDoc.DocumentGUID;
                                if (!PWWrapper.aaApi_GUIDModifyDocument(ref docGUID, 0, 0, 0, 0, 0, fileName, null, null)) {
                                    BPSUtilities.WriteLog("Error updating '{0}'. Error: {1}", pwDoc.FullPath, PWWrapper.aaApi_GetLastErrorId());
                                } else {
                                    BPSUtilities.WriteLog("Updated '{0}' filename to '{1}'", pwDoc.FullPath, fileName);
                                    bFileRenamed = true;
                                    iModCounter++;
                                }
                            }
                        }
                    }
                    if (DoDocumentRename) {
                        string docName = pwDoc.Name.Replace(DocumentNamePart, DocumentNameReplacement);
                        if (docName.ToLower() != pwDoc.Name.ToLower()) {
                            Guid docGUID = pwDoc.DocumentGUID;
                            if (!PWWrapper.aaApi_GUIDModifyDocument(ref docGUID, 0, 0, 0, 0, 0, null, docName, null)) {
                                BPSUtilities.WriteLog("Error updating '{0}'. Error: {1}", pwDoc.FullPath, PWWrapper.aaApi_GetLastErrorId());
                            } else {
                                BPSUtilities.WriteLog("Updated '{0}' document name to '{1}'", pwDoc.FullPath, docName);
                                // A document whose file and name are both renamed counts as one
                                // update.
                                if (!bFileRenamed)
                                    iModCounter++;
                            }
                        }
                    }
                }
            }
            BPSUtilities.WriteLog("Performed {0} sucessful updates.", iModCounter);
        }
        /// <summary>
        /// The DocumentGuid and DocumentGuidString cases add nothing, so only InputDocument
        /// supplies documents; pwDocs itself is not read afterwards.
        /// </summary>
        protected override void ProcessRecord() {
            List<CommonTypes.ProjectWiseDocument> pwDocs = new List<CommonTypes.ProjectWiseDocument>();

            // determine which parameter was used to call for properties and get the documents list
            switch (ParameterSetName) {
                case "DocumentGuid": {
                    
                    break;
                }
                case "DocumentGuidString": {
                    
                    break;
                }
                case "InputDocument": {
                    pwDocs.AddRange(InputDocument);
                    break;
                }
                default:
                    ThrowTerminatingError(new ErrorRecord(
                        new ArgumentException("Bad ParameterSetName"), "UnableToAccessUserList",
                        ErrorCategory.InvalidOperation, null));
                    return;
            }

            // check parameters

            if (ReplaceFileNameWithDocumentName && ReplaceDocumentNameWithFileName) {
                BPSUtilities.WriteLog("ReplaceDocumentNameWithFileName and ReplaceFileNameWithDocumentName options are mutually exclusive. Exiting.");
                return;
            }

            bool ReplaceNames = (ReplaceDocumentNameWithFileName || ReplaceFileNameWithDocumentName);

            if (!string.IsNullOrEmpty(DocumentNamePart) && !string.IsNullOrEmpty(DocumentNameReplacement))
                DoDocumentRename = true;

            if (!string.IsNullOrEmpty(FileNamePart) && !string.IsNullOrEmpty(FileNameReplacement))
                DoFileRename = true;

            if (!ReplaceNames && !DoFileRename && !DoDocumentRename) {
                ThrowTerminatingError(new ErrorRecord(
                    new ArgumentException("Insufficient Arguments"), "Need more parameters defined",
                    ErrorCategory.InvalidArgument, null));
                return;
            }

            RenameFile();


        }
    }
}
