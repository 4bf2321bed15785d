/*
 * Creates numbered abstract documents, with no file, in one or more folders and writes the new
 * document records to the pipeline. Folder ids are gathered from piped folders and FolderPath,
 * deduplicated in a sorted list, the same way as in New-PWDocument. For each folder, existing
 * document names that start with the prefix are scanned for the highest trailing number, and the
 * new documents continue from it, padded to five digits. Each created document becomes a
 * ProjectWiseDocument record; a failed create is logged and the loop moves on to the next number.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Management.Automation;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.New, "PWDocumentAbstract", DefaultParameterSetName = "InputFolders")]
    public class NewPWDocumentAbstract : PSCmdlet
    {
        [Parameter(ParameterSetName = "InputFolders", Position = 0, ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseFolder[] InputFolders
        {
            get { return inputFolders; }
            set { inputFolders = value; }
        }
        /// <summary>
        /// A one-element null array by default; null entries are skipped below, so FolderPath alone
        /// is enough.
        /// </summary>
        private CommonTypes.ProjectWiseFolder[] inputFolders = new CommonTypes.ProjectWiseFolder[1];

        [Parameter(Mandatory = false, ValueFromPipeline = false)]
        public string FolderPath { get; set; }

        [Parameter(Mandatory = false,ValueFromPipeline =false, Position = 1)]
        public string DocumentName { get; set; }

        [Parameter(Mandatory = false, ValueFromPipeline = false, Position = 2)]
        public string Description { get; set; }

        [Parameter(Mandatory = false, ValueFromPipeline = false, Position = 3)]
        public string Version { get; set; }

        /// <summary>
        /// Number of documents to create per folder; 0, the default when omitted, means one, and a
        /// negative value creates none because the creation loop does not run.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipeline = false)]
        public int Count { get; set; }



        protected override void ProcessRecord()
        {
            var iUserId = PWWrapper.aaApi_GetCurrentUserId();
            if (iUserId == 0)
            {
                BPSUtilities.WriteLog("You need to log into ProjectWise prior to running New-PWDocument cmdlet.");
                return;
            }


            var htFolderIds = new SortedList<int, int>();
            if (InputFolders != null && InputFolders.Length > 0)
            {
                foreach (var item in InputFolders)
                {
                    if (item is null) continue;
                    if (item.ProjectID < 1) continue;
                    if (!htFolderIds.ContainsKey(item.ProjectID)) htFolderIds.Add(item.ProjectID, item.ProjectID);
                }
            }

            if (htFolderIds.Count == 0 && string.IsNullOrEmpty(FolderPath))
            {
                BPSUtilities.WriteLog("Please provide valid FolderPath or InputFolders and try again.");
                return;
            }

            if (!string.IsNullOrEmpty(FolderPath))
            {
                var iFolderId = PWWrapper.GetProjectNoFromPath(FolderPath);
                if (iFolderId <= 0)
                {
                    BPSUtilities.WriteLog("ERROR: Failed to resolve folder path '{0}'", FolderPath);
                    return;
                }

                if (!htFolderIds.ContainsKey(iFolderId))
                {
                    htFolderIds.Add(iFolderId, iFolderId);
                }
            }

            int iDocCount = Count == 0 ? 1 : Count;
            // Without DocumentName the prefix is "doc", and it is used both for the scan and for
            // the new names.
            var strDocPrefix = string.IsNullOrEmpty(DocumentName) ? "doc" : DocumentName;

            var lstNewDocs = new List<CommonTypes.ProjectWiseDocument>();
            foreach (var pNo in htFolderIds.Keys)
            {
                var iCatNo = -1;
                IntPtr dataPointer = PWWrapper.aaApi_SelectProjectDataBuffer(pNo);
                var iStorageId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(dataPointer, Convert.ToInt32(PWWrapper.ProjectProperty.lStorageId), 0);
                PWWrapper.aaApi_DmsDataBufferFree(dataPointer);

                PWWrapper.DocumentCreationFlag iFlag = PWWrapper.DocumentCreationFlag.aaGuiFileOpenForCreate;
                var iErrorMax = 4;
                System.Text.StringBuilder strErrorMessage = new System.Text.StringBuilder(iErrorMax);
                var iErrorLength = -1;

                var strPadChar = '0';
                var iLastMax = 0;

                // Scans the folder's existing documents: names are compared to the prefix
                // case-insensitively, and the rest of the name must parse as an integer. For
                // prefix "doc", "DOC00012" yields 12, while "docA" and a bare "doc" throw in
                // Convert.ToInt32 and are skipped. A zero pointer skips the scan, so numbering
                // starts at 1.
                IntPtr docPointer = PWWrapper.aaApi_SelectDocumentDataBuffer(pNo,0);
                if (docPointer != IntPtr.Zero) {
                    var iDocCnt = PWWrapper.aaApi_DmsDataBufferGetCount(docPointer);
                    for (var i = 0; i < iDocCnt; i++) {
                        var strDocName = PWWrapper.aaApi_DmsDataBufferGetStringProperty(docPointer, 20, i);
                        if (strDocName.ToLower().StartsWith(strDocPrefix.ToLower())) {
                            var strCountPart = strDocName.Substring(strDocPrefix.Length);
                            try {
                                var _iDocNo = Convert.ToInt32(strCountPart);
                                if (_iDocNo > iLastMax) iLastMax = _iDocNo;
                            }
                            catch {
                                continue;
                            }
                        }
                    }
                    PWWrapper.aaApi_DmsDataBufferFree(docPointer);
                }

                for (var docItem = 0; docItem < iDocCount; docItem++)
                {
                    var iDocClassNo = 0;
                    var iLifeCycleStateNo = 0;
                    var iDocStateNo = 0;
                    iCatNo = -1;

                    int iNextDocNo;
                    string strCurrentNum;
                    // With no positive existing number, names use docItem + 1, giving 1, 2, 3.
                    // Otherwise they continue from the highest: with doc00007 present and Count 3,
                    // the names are doc00008, doc00009 and doc00010. A number is used up even when
                    // its create call fails.
                    if (iLastMax <= 0) { iNextDocNo = docItem + 1; strCurrentNum = iNextDocNo.ToString(); }
                    else { iNextDocNo = iLastMax + 1; iLastMax = iNextDocNo; strCurrentNum = iNextDocNo.ToString(); }
                    // PadLeft only pads and never truncates, so a number above 99999 keeps all its
                    // digits; 100000 stays six characters.
                    strCurrentNum = strCurrentNum.PadLeft(5, strPadChar);

                    var strDocName = strDocPrefix + strCurrentNum;
                    // The default description is the prefix plus " - Abstract Document", followed
                    // by a space and the padded number: "doc - Abstract Document 00008".
                    var strDescription = string.IsNullOrEmpty(Description) ? strDocPrefix + " - Abstract Document" : Description;
                    strDescription = strDescription + " " + strCurrentNum;

                    // Abstract documents get an empty file path and file name, with the generated
                    // name in the name slot; iCatNo is reset to -1 before each call and receives
                    // the new id.
                    if (!PWWrapper.aaApi_CreateDocument
                                (
                                    ref iCatNo
                                    , pNo
                                    , iStorageId
                                    , iDocClassNo
                                    , PWWrapper.DocumentType.Abstract
                                    , iLifeCycleStateNo
                                    , iDocStateNo
                                    , iDocStateNo
                                    , string.Empty
                                    , string.Empty
                                    , strDocName
                                    , strDescription
                                    , Version
                                    , false
                                    , iFlag
                                    , strErrorMessage
                                    , iErrorMax
                                    , ref iErrorLength
                                )
                        )
                    {
                        BPSUtilities.WriteLog("ERROR: Failed to create new document.");
                        BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                    }
                    else
                    {
                        var newDoc = new CommonTypes.ProjectWiseDocument();
                        newDoc.DocumentID = iCatNo;
                        newDoc.ProjectID = pNo;
                        newDoc.Name = strDocName;
                        newDoc.OldName = strDocName;
                        newDoc.Description = strDescription;
                        newDoc.OldDescription = strDescription;
                        // FileName is empty for abstract documents, and OldFileName is left unset
                        // here.
                        newDoc.FileName = string.Empty;
                        newDoc.FullPath = PWWrapper.GetDocumentNamePath(iCatNo, pNo);
                        newDoc.Version = Version;
                        newDoc.OldVersion = Version;
                        newDoc.DocumentGUIDString = PWWrapper.GetGuidStringFromIds(pNo, iCatNo);
                        newDoc.DocumentGUID = new Guid(newDoc.DocumentGUIDString);
                        lstNewDocs.Add(newDoc);
                    }
                }
            }


            // The documents from all folders are written at the end in one call, each as a
            // separate pipeline object.
            WriteObject(lstNewDocs.ToArray(), true);
        }
    }
}
