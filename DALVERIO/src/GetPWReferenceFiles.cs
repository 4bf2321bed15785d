/*
 * A PowerShell cmdlet that takes ProjectWise documents from the pipeline and returns the documents
 * they reference, down to a chosen nesting depth. ProcessRecord turns the input into a set of
 * unique GUID strings and passes it to ReferenceFileList. That method selects each parent, asks
 * for its nested reference GUID list, and adds one DataTable row for each distinct reference.
 * ProcessRecord then turns the rows into ProjectWiseDocument objects, keeps one per reference
 * GUID, and writes them out. The PWWrapper property reads at index 0 always apply to the most
 * recent select call, so each document's properties must be read before the next select replaces
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Management.Automation.Host;
using System.ComponentModel;

using Bentley.ProjectWise.PowerShell.Common;

namespace DALVERIO
{
	[Cmdlet(VerbsCommon.Get, "PWReferenceFiles", DefaultParameterSetName = "InputDocument")]
	public class GetPWReferenceFiles : PSCmdlet
    {
        /// <summary>
        /// Starts at -1 and is passed unchanged as the depth argument of the nested reference
        /// query.
        /// </summary>
        private int __iReferenceLevel = -1;

        /// <summary>
        /// Backing field for InputDocument; the pipeline binder replaces it for each input record.
        /// </summary>
        CommonTypes.ProjectWiseDocument[] inputDocuments;

        /// <summary>
        /// Because this binds from the pipeline, ProcessRecord runs once per piped record.
        /// Duplicate removal only covers the documents bound in that single call, so the same
        /// reference piped in two records is written twice.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ParameterSetName = "InputDocument")]
        public CommonTypes.ProjectWiseDocument[] InputDocument
		{
			get
			{
                return (this.inputDocuments);
			}
			set
			{
                this.inputDocuments = value;
			}
		}

		/// <summary>
		/// Optional; when omitted, the -1 default of the backing field reaches ReferenceFileList.
		/// </summary>
		[Parameter(Position = 1)]
		public int ReferenceLevel
		{
			get
			{
                return (this.__iReferenceLevel);
			}
			set
			{
                this.__iReferenceLevel = value;
			}
        }


        /// <summary>
        /// When set, each reference is rebuilt from its GUID through the
        /// ProjectWiseDocument(string, bool) constructor instead of being copied from the table
        /// columns.
        /// </summary>
        [Parameter(Position = 2)]
        public SwitchParameter GetAttributes { get; set; }

        /// <summary>
        /// Only the keys of arrayDocs are used; the values are ignored. A key that does not parse
        /// as a GUID is logged and skipped, and a parent that cannot be selected adds nothing.
        /// References are de-duplicated per parent only, so a file referenced by two parents gives
        /// two rows. If nothing is found, the table is returned with its columns and no rows.
        /// </summary>
        private DataTable ReferenceFileList(SortedList<string, string> arrayDocs, int iLevel)  // List of Documents or Sets
        {
            DataTable rlt = new DataTable("References");

            // All the columns in this first batch hold display strings. ParentFileName and
            // ReferenceFileName hold "moniker|file name", while the Bare columns further down keep
            // the plain file name.
            rlt.Columns.Add(new DataColumn("ParentFolder", Type.GetType("System.String")));
            rlt.Columns.Add(new DataColumn("ParentFileName", Type.GetType("System.String")));
            rlt.Columns.Add(new DataColumn("ParentVersion", Type.GetType("System.String")));
            rlt.Columns.Add(new DataColumn("ParentIsActiveVersion", Type.GetType("System.String")));
            rlt.Columns.Add(new DataColumn("ParentWorkflow", Type.GetType("System.String")));
            rlt.Columns.Add(new DataColumn("ParentState", Type.GetType("System.String")));
            rlt.Columns.Add(new DataColumn("ParentFileUpdated", Type.GetType("System.String")));
            rlt.Columns.Add(new DataColumn("ParentUpdated", Type.GetType("System.String")));
            rlt.Columns.Add(new DataColumn("ReferenceFolder", Type.GetType("System.String")));
            rlt.Columns.Add(new DataColumn("ReferenceFileName", Type.GetType("System.String")));
            rlt.Columns.Add(new DataColumn("ReferenceVersion", Type.GetType("System.String")));
            rlt.Columns.Add(new DataColumn("ReferenceIsActiveVersion", Type.GetType("System.String")));
            rlt.Columns.Add(new DataColumn("ReferenceWorkflow", Type.GetType("System.String")));
            rlt.Columns.Add(new DataColumn("ReferenceState", Type.GetType("System.String")));
            rlt.Columns.Add(new DataColumn("ReferenceFileUpdated", Type.GetType("System.String")));
            rlt.Columns.Add(new DataColumn("ReferenceUpdated", Type.GetType("System.String")));
            rlt.Columns.Add(new DataColumn("ParentFileNameBare", Type.GetType("System.String")));
            rlt.Columns.Add(new DataColumn("ReferenceFileNameBare", Type.GetType("System.String")));
            // Added second batch of columns
            rlt.Columns.Add(new DataColumn("ReferenceProjectId", typeof(int)));
            // ProcessRecord unboxes ReferenceProjectId, ReferenceDocumentId,
            // ReferenceVersionSequence and ReferenceOriginalNo with (int) casts. These columns
            // must therefore stay int-typed and be filled on every row.
            rlt.Columns.Add(new DataColumn("ReferenceDocumentId", typeof(int)));
            rlt.Columns.Add(new DataColumn("ReferenceDocumentName", typeof(string)));
            rlt.Columns.Add(new DataColumn("ReferenceDocumentGuid", typeof(string)));
            rlt.Columns.Add(new DataColumn("ReferenceDescription", typeof(string)));
            rlt.Columns.Add(new DataColumn("ReferenceVersionSequence", typeof(int)));
            rlt.Columns.Add(new DataColumn("ReferenceOriginalNo", typeof(int)));
            rlt.Columns.Add(new DataColumn("ReferenceURN", typeof(string)));

            // Cache of project id to folder path. It is shared across all parents in this call, so
            // each project's path is fetched only once.
            SortedList<int, string> arrayProjects = new SortedList<int, string>();

            // Workflow and state names are loaded once before the loop; an id missing from either
            // list shows as an empty string.
            SortedList<int, string> arrayWorkflows = PWWrapper.GetWorkflowsById();
            SortedList<int, string> arrayStates = PWWrapper.GetStatesById();


            foreach (string parentDocGuid in arrayDocs.Keys)
            {

                // GUIDs are dashed format
                Guid parentDocumentGUID = new Guid();

                // A malformed key makes the Guid constructor throw; the error is logged and only
                // that key is skipped.
                try
                {
                    parentDocumentGUID = new Guid(parentDocGuid);
                }
                catch (System.Exception ex)
                {
                    BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
                    continue;
                }

                // The value 1 is treated as a successful select; any other result skips this
                // parent without logging. All parent values are copied into locals here, because
                // selecting a reference later replaces this selection.
                if (PWWrapper.aaApi_GUIDSelectDocument(ref parentDocumentGUID) == 1)
                {
                    string strParentFileName = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.FileName, 0);
                    int iParentDocID = PWWrapper.aaApi_GetDocumentId(0);
                    int iParentProjID = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.ProjectId, 0);
                    string strParentVersion = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.DisplayVersion, 0);
                    int iParentWorkflow = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.WorkflowId, 0);
                    int iParentState = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.StateId, 0);
                    // OriginalNumber 0 is reported as the active version: 0 gives "Yes", and any
                    // other value, such as 12, gives "No".
                    int iParentActive = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.OriginalNumber, 0);
                    // An apostrophe is prepended to both timestamps, so even an empty property
                    // comes out as "'".
                    string strParentLastUpdated = "'" + PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.LastUpdated, 0);
                    string strParentLastUpdatedFile = "'" + PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.FileLastwriteTime, 0);
                    string strParentMonikerString = PWWrapper.GetMonikerStringFromDocumentIds(iParentProjID, iParentDocID);
                    string strParentWorkflow = string.Empty;
                    string strParentState = string.Empty;

                    if (arrayWorkflows.ContainsKey(iParentWorkflow)) strParentWorkflow = arrayWorkflows[iParentWorkflow];
                    if (arrayStates.ContainsKey(iParentState)) strParentState = arrayStates[iParentState];

                    string strParentFolder = string.Empty;

                    // Fills the cache on first sight of the project, so the lookup on the next
                    // line always finds it.
                    if (!arrayProjects.ContainsKey(iParentProjID))
                        arrayProjects.Add(iParentProjID, PWWrapper.GetProjectNamePath2(iParentProjID));
                    if (arrayProjects.ContainsKey(iParentProjID))
                        strParentFolder = arrayProjects[iParentProjID];

                    // Select ref list
                    IntPtr PtrProjIdGuidList = PWWrapper.aaApi_GUIDSelectNestedReferencesList(
                        ref parentDocumentGUID,
                        3,
                        iLevel);


                    // The list handle is released further down whether or not it has entries, but
                    // only on this path where the parent was selected.
                    int iListSize = PWWrapper.aaApi_GuidListGetSize(PtrProjIdGuidList);

                    if (iListSize > 0)
                    {
                        // Seen-set for this parent, seeded with the parent's own GUID so the
                        // parent is never reported as its own reference. For example, a list [A,
                        // B, A, P] for parent P gives rows for A and B only.
                        SortedList<Guid, Guid> arrayListGuids = new SortedList<Guid, Guid>();
                        arrayListGuids.Add(parentDocumentGUID, parentDocumentGUID);

                        for (int iDocSeq = 0; iDocSeq < iListSize; iDocSeq++)
                        {
                            // Items are read from the list handle by position, which is
                            // independent of the document selection changing inside the loop.
                            Guid stItemGuid = PWWrapper.aaApi_GuidListGetAt(PtrProjIdGuidList, iDocSeq);

                            if (!arrayListGuids.ContainsKey(stItemGuid))
                            {
                                arrayListGuids.Add(stItemGuid, stItemGuid);

                                // This replaces the parent selection. A reference that cannot be
                                // selected is still marked as seen, so it gets no row even if it
                                // appears again.
                                if (PWWrapper.aaApi_GUIDSelectDocument(ref stItemGuid) == 1)
                                {
                                    int iRefProjId = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.ProjectId, 0);

                                    if (!arrayProjects.ContainsKey(iRefProjId))
                                        arrayProjects.Add(iRefProjId, PWWrapper.GetProjectNamePath2(iRefProjId));

                                    string strRefDocumentName = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.DocumentName, 0);
                                    string strRefDescription = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.Description, 0);
                                    string strRefFileName = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.FileName, 0);
                                    int iRefDocId = PWWrapper.aaApi_GetDocumentId(0);
                                    int iRefVersionSeqence = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.VersionSequence, 0);
                                    string strRefVersion = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.DisplayVersion, 0);
                                    int iRefWorkflow = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.WorkflowId, 0);
                                    int iRefState = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.StateId, 0);
                                    int iRefIsActive = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.OriginalNumber, 0);
                                    string strRefLastUpdated = "'" + PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.LastUpdated, 0);
                                    string strRefLastUpdatedFile = "'" + PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.FileLastwriteTime, 0);
                                    string strRefWorkflow = string.Empty;
                                    string strRefState = string.Empty;

                                    if (arrayWorkflows.ContainsKey(iRefWorkflow)) strRefWorkflow = arrayWorkflows[iRefWorkflow];
                                    if (arrayStates.ContainsKey(iRefState)) strRefState = arrayStates[iRefState];

                                    // The row joins the parent values captured before the loop
                                    // with the properties of the currently selected reference.
                                    DataRow rowref = rlt.NewRow();

                                    rowref["ParentFolder"] = strParentFolder;
                                    rowref["ParentFileName"] = string.Format("{0}|{1}", strParentMonikerString, strParentFileName);
                                    rowref["ParentVersion"] = strParentVersion;
                                    rowref["ParentIsActiveVersion"] = (iParentActive == 0 ? "Yes" : "No");
                                    rowref["ParentWorkflow"] = strParentWorkflow;
                                    rowref["ParentState"] = strParentState;
                                    rowref["ParentFileUpdated"] = strParentLastUpdatedFile;
                                    rowref["ParentUpdated"] = strParentLastUpdated;
                                    rowref["ParentFileNameBare"] = strParentFileName;
                                    rowref["ReferenceVersion"] = strRefVersion;
                                    rowref["ReferenceIsActiveVersion"] = (iRefIsActive == 0 ? "Yes" : "No");
                                    rowref["ReferenceWorkflow"] = strRefWorkflow;
                                    rowref["ReferenceState"] = strRefState;
                                    rowref["ReferenceFileUpdated"] = strRefLastUpdatedFile;
                                    rowref["ReferenceUpdated"] = strRefLastUpdated;

                                    // The cache entry was added just above, so ReferenceFolder is
                                    // always set here.
                                    if (arrayProjects.ContainsKey(iRefProjId)) rowref["ReferenceFolder"] = arrayProjects[iRefProjId];

                                    string strRMonikerString = PWWrapper.GetMonikerStringFromDocumentIds(iRefProjId, iRefDocId);

                                    rowref["ReferenceFileName"] = string.Format("{0}|{1}", strRMonikerString, strRefFileName);
                                    rowref["ReferenceURN"] = strRMonikerString;
                                    rowref["ReferenceFileNameBare"] = strRefFileName;
                                    rowref["ReferenceProjectId"] = iRefProjId;
                                    rowref["ReferenceDocumentId"] = iRefDocId;
                                    rowref["ReferenceDocumentName"] = strRefDocumentName;
                                    // Guid.ToString() gives the dashed form. ProcessRecord uses
                                    // this string as its output key and parses it back into a
                                    // Guid.
                                    rowref["ReferenceDocumentGuid"] = stItemGuid.ToString();
                                    rowref["ReferenceDescription"] = strRefDescription;
                                    rowref["ReferenceVersionSequence"] = iRefVersionSeqence;
                                    // Keeps the raw OriginalNumber alongside the Yes/No text in
                                    // ReferenceIsActiveVersion.
                                    rowref["ReferenceOriginalNo"] = iRefIsActive;

                                    rlt.Rows.Add(rowref);
                                }
                            }
                        }
                    }

                    // Releases the reference list once all its items have been read; the rows hold
                    // only copied values, not the handle.
                    PWWrapper.aaApi_GuidListDestroy(PtrProjIdGuidList);
                }
            }

            return (rlt);
        }


        /// <summary>
        /// Runs once per pipeline record. It collects the bound documents, resolves a GUID string
        /// for each one, builds the reference table, and writes one document per distinct
        /// reference.
        /// </summary>
        protected override void ProcessRecord()
        {
            List<CommonTypes.ProjectWiseDocument> lstOfInputDocuments = new List<CommonTypes.ProjectWiseDocument>();

            // Only the "InputDocument" set is declared, so the default branch stops the pipeline
            // with a terminating error.
            switch (this.ParameterSetName)
			{
				case "InputDocument":
                    lstOfInputDocuments.AddRange(InputDocument);
					break;
				default:
                    this.ThrowTerminatingError(new ErrorRecord(new ArgumentException("Bad ParameterSetName"), "Unable To Find Input Documents", ErrorCategory.InvalidArgument, null));
					return;
            }


            // The culture-aware, case-insensitive comparer makes GUID strings that differ only in
            // letter case count as one document.
            SortedList<string, string> objDocumentsProcessedIds = new SortedList<string, string>(StringComparer.CurrentCultureIgnoreCase);

            foreach (CommonTypes.ProjectWiseDocument objDocument in lstOfInputDocuments)
            {
                string strDocumentGUID = objDocument.DocumentGUIDString;

                // A document without a GUID string gets one derived from its project and document
                // ids.
                if (string.IsNullOrEmpty(strDocumentGUID)) strDocumentGUID = PWWrapper.GetGuidStringFromIds(objDocument.ProjectID, objDocument.DocumentID);

                if (!objDocumentsProcessedIds.ContainsKey(strDocumentGUID))
                    objDocumentsProcessedIds.Add(strDocumentGUID, strDocumentGUID);
            }


            // fetch reference information based on documents
            DataTable objDT = ReferenceFileList(objDocumentsProcessedIds, this.ReferenceLevel);


            // Convert to ProjectWiseDocument
            SortedList<string, CommonTypes.ProjectWiseDocument> objArrayProjectWiseDocuments = new SortedList<string, CommonTypes.ProjectWiseDocument>(StringComparer.CurrentCultureIgnoreCase);

            // When there are no rows, nothing at all is written, not even an empty array.
            if(objDT.Rows.Count > 0)
            {
                BPSUtilities.WriteLog("Found {0} reference documents", objDT.Rows.Count);

                foreach (DataRow row in objDT.Rows)
                {
                    CommonTypes.ProjectWiseDocument objProjectWiseDocument = new CommonTypes.ProjectWiseDocument();

                    // This column name differs in case from the column declared as
                    // "ReferenceDocumentGuid". DataRow lookup falls back to a case-insensitive
                    // match, so it still resolves.
                    if (GetAttributes)
                        objProjectWiseDocument = new CommonTypes.ProjectWiseDocument(row["ReferenceDocumentGUID"].ToString(), GetAttributes);
                    else
                    {
                        // The Old* properties are set equal to the current ones, so each object
                        // starts out as unchanged.
                        objProjectWiseDocument.Name = row["ReferenceDocumentName"].ToString();
                        objProjectWiseDocument.OldName = row["ReferenceDocumentName"].ToString();
                        objProjectWiseDocument.FileName = row["ReferenceFileNameBare"].ToString();
                        objProjectWiseDocument.OldFileName = row["ReferenceFileNameBare"].ToString();
                        objProjectWiseDocument.DocumentGUIDString = row["ReferenceDocumentGUID"].ToString();
                        objProjectWiseDocument.DocumentGUID = new Guid(row["ReferenceDocumentGUID"].ToString());
                        objProjectWiseDocument.DocumentURN = row["ReferenceURN"].ToString();
                        objProjectWiseDocument.OriginalNumber = (int)row["ReferenceOriginalNo"];
                        objProjectWiseDocument.ProjectID = (int)row["ReferenceProjectId"];
                        objProjectWiseDocument.DocumentID = (int)row["ReferenceDocumentId"];
                        objProjectWiseDocument.Description = row["ReferenceDescription"].ToString();
                        objProjectWiseDocument.OldDescription = row["ReferenceDescription"].ToString();
                        objProjectWiseDocument.Version = row["ReferenceVersion"].ToString();
                        objProjectWiseDocument.OldVersion = row["ReferenceVersion"].ToString();
                        objProjectWiseDocument.VersionSequence = (int)row["ReferenceVersionSequence"];
                    }

                    // The first row for each reference GUID wins. Because the list is sorted,
                    // output comes out in GUID-string order.
                    if (!objArrayProjectWiseDocuments.ContainsKey(row["ReferenceDocumentGUID"].ToString()))
                        objArrayProjectWiseDocuments.Add(row["ReferenceDocumentGUID"].ToString(), objProjectWiseDocument);
                }

                // Passing true enumerates the array, so each document reaches the pipeline as a
                // separate object.
                WriteObject(objArrayProjectWiseDocuments.Values.ToArray(), true);
            }
        }
    }
}
