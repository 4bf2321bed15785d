/*
 * Creates a document from one local file in each of a set of folders and writes the new document
 * records to the pipeline. Folder ids come from piped ProjectWiseFolder objects and from
 * FolderPath, merged without duplicates into a sorted list, so folders are processed in ascending
 * id order. For each folder, the storage id read from the folder's data buffer is passed to the
 * create call along with the file's name. Failures are written to the log rather than as error
 * records; a failed folder is skipped and the others continue.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Management.Automation;
using System.IO;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.New, "PWDocument", DefaultParameterSetName = "InputFolders")]
    public class NewPWDocument : PSCmdlet
    {
        [Parameter(ParameterSetName = "InputFolders", Position = 0, ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseFolder[] InputFolders
        {
            get { return inputFolders; }
            set { inputFolders = value; }
        }
        /// <summary>
        /// Defaults to a one-element array holding null, which the null check below skips, so a
        /// call with only FolderPath still works.
        /// </summary>
        private CommonTypes.ProjectWiseFolder[] inputFolders = new CommonTypes.ProjectWiseFolder[1];

        [Parameter( Position = 1)]
        public string FolderPath { get; set; }

        [Parameter(Mandatory = true, Position =2)]
        public string FilePath { get; set; }

        [Parameter(Mandatory = false,ValueFromPipeline =false, Position = 3)]
        public string Description { get; set; }

        [Parameter(Mandatory = false, Position = 4)]
        public string Version { get; set; }


        protected override void ProcessRecord()
        {
            // A current user id of 0 is treated as not logged in, and the cmdlet stops with a log
            // message.
            var iUserId = PWWrapper.aaApi_GetCurrentUserId();
            if (iUserId == 0)
            {
                BPSUtilities.WriteLog("You need to log into ProjectWise prior to running New-PWDocument cmdlet.");
                return;
            }


             var htFolderIds = new SortedList<int, int>();
            // Null entries and entries with ProjectID below 1 are dropped; the SortedList serves
            // as a set, with the folder id as both key and value.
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
                BPSUtilities.WriteLog("Please provide valid FolderPath and try again.");
                return;
            }

            if (!string.IsNullOrEmpty(FolderPath))
            {
                // A FolderPath that does not resolve stops the whole call, even if valid piped
                // folders were already collected.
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

            if (string.IsNullOrEmpty(FilePath))
            {
                BPSUtilities.WriteLog("Please provide a valid file path and try again.");
                return;
            }

            if (!File.Exists(FilePath))
            {
                BPSUtilities.WriteLog("File '{0}' not found.", FilePath);
                return;
            }

            var strFileName = Path.GetFileName(FilePath);
            // The name, the file name and the default description all come from the file's name:
            // "C:\work\plan.dgn" gives "plan.dgn" for each.
            var strDescription = string.IsNullOrEmpty(Description) ? strFileName : Description;


            var lstNewDocs = new List<CommonTypes.ProjectWiseDocument>();
            foreach (var pNo in htFolderIds.Keys)
            {
                var iCatNo = -1;
                // The folder's data buffer is freed right after its storage id is read, and that
                // id is passed to the create call.
                IntPtr dataPointer = PWWrapper.aaApi_SelectProjectDataBuffer(pNo);
                var iStorageId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(dataPointer, Convert.ToInt32(PWWrapper.ProjectProperty.lStorageId), 0);
                PWWrapper.aaApi_DmsDataBufferFree(dataPointer);
                var iDocClassNo = 0;
                var iLifeCycleStateNo = 0;
                var iDocStateNo = 0;
                // iCatNo is passed by ref and receives the new document id; the error buffer's
                // capacity and the maximum passed with it are both 1024.
                PWWrapper.DocumentCreationFlag iFlag = PWWrapper.DocumentCreationFlag.aaGuiFileOpenForCreate;
                var iErrorMax = 1024;
                System.Text.StringBuilder strErrorMessage = new System.Text.StringBuilder(iErrorMax);
                var iErrorLength = -1;

                // The document type is MicroStation whatever the file's extension; both state
                // arguments take iDocStateNo.
                if (!PWWrapper.aaApi_CreateDocument
                            (
                                ref iCatNo
                                , pNo
                                , iStorageId
                                , iDocClassNo
                                , PWWrapper.DocumentType.MicroStation
                                , iLifeCycleStateNo
                                , iDocStateNo
                                , iDocStateNo
                                , FilePath
                                , strFileName
                                , strFileName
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
                    continue;
                }
                // The record's current and "Old" fields start equal; the full path and GUID string
                // are looked up from the new ids, and new Guid throws FormatException if that
                // string is not a valid GUID.
                var newDoc = new CommonTypes.ProjectWiseDocument();
                newDoc.DocumentID = iCatNo;
                newDoc.ProjectID = pNo;
                newDoc.Name = strFileName;
                newDoc.OldName = strFileName;
                newDoc.Description = strDescription;
                newDoc.OldDescription = strDescription;
                newDoc.FileName = strFileName;
                newDoc.OldFileName = strFileName;
                newDoc.FullPath = PWWrapper.GetDocumentNamePath(iCatNo, pNo);
                newDoc.Version = Version;
                newDoc.OldVersion = Version;
                newDoc.DocumentGUIDString = PWWrapper.GetGuidStringFromIds(pNo, iCatNo);
                newDoc.DocumentGUID = new Guid(newDoc.DocumentGUIDString);
                lstNewDocs.Add(newDoc);
            }


            // The true argument writes each document as a separate pipeline object; an empty list
            // writes nothing.
            WriteObject(lstNewDocs.ToArray(), true);
        }
    }
}
