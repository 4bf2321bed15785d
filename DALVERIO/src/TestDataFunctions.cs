/*
 * Provides PowerShell cmdlets that generate test documents in the repository, plus small cmdlets
 * for error messages and settings. Add-PWTestDocuments creates a GUID-named folder tree and
 * spreads numbered documents over it, while Add-PWTestDocumentsInFolders spreads them over the
 * empty folders found under an existing folder; both can first write a temporary source file of a
 * chosen size. Add-PWDocumentsWithCode creates empty documents in each input folder, fills
 * required attribute and document-code columns from defaults, system variables or the Attributes
 * table, generates serial numbers through dmscli.dll and writes the created documents to the
 * pipeline. The three document cmdlets stop early unless PWWrapper.CheckConnectionAndWorkingFolder
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace DALVERIO
{


	#region Create test data cmdlets...
	// Create test data
	[Cmdlet(VerbsCommon.Add, "PWTestDocuments")]
    public class CreateTestDataCmdlet : PSCmdlet
    {
        /// <summary>
        /// NumDocuments is a target, not an exact count: it is divided over NumFolders with
        /// rounding up, and every collected folder receives that share.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true)]
        public int NumDocuments { get; set; }
        [Parameter(Position = 1, Mandatory = true)]
        public int NumFolders { get; set; }
        [Parameter(Position = 2, Mandatory = true)]
        public int FolderDepth { get; set; }
        [Parameter(Position = 3, Mandatory = true)]
        public string StorageArea { get; set; }
        [Parameter(Position = 4)]
        public string TargetPWFolder { get; set; }
        /// <summary>
        /// When SourceFile is empty and FileSizeK is positive, ProcessRecord replaces SourceFile
        /// with the path of a generated temporary file.
        /// </summary>
        [Parameter(Position = 5)]
        public string SourceFile { get; set; }
        [Parameter(Position = 6)]
        public int FileSizeK { get; set; }

        /// <summary>
        /// Validates or writes the source file, resolves the storage area, creates the GUID set
        /// folder, collects subfolder ids and then creates documents folder by folder; a failed
        /// precondition logs a message and returns without creating anything further.
        /// </summary>
        protected override void ProcessRecord()
        {
            if (!PWWrapper.CheckConnectionAndWorkingFolder())
                return;

            if (!string.IsNullOrEmpty(SourceFile))
            {
                // A named but missing source file stops the cmdlet before any folder is created.
                if (!File.Exists(SourceFile))
                {
                    BPSUtilities.WriteLog("Source file '{0}' not found.", SourceFile);
                    return;
                }
            }
            else if (FileSizeK > 0)
            {
                SourceFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".txt");
                using (FileStream fs = File.Create(SourceFile, 1024))
                {
                    // Every character is the single-byte 'B' and GetBytes emits no byte order
                    // mark, so the file holds exactly FileSizeK * 1024 bytes, e.g. 4 gives 4096
                    // bytes.
                    byte[] Data = new UTF8Encoding(true).GetBytes(new string('B', FileSizeK * 1024));
                    fs.Write(Data, 0, Data.Length);
                }
            }

            // A new GUID names the set folder so each run gets its own branch, e.g. TargetPWFolder
            // Tests gives Tests\ followed by the GUID.
            string SetPath = Guid.NewGuid().ToString();
            if (!string.IsNullOrEmpty(TargetPWFolder))
                SetPath = Path.Combine(TargetPWFolder, SetPath);

	
			int iStorageAreaId = PWWrapper.GetStorageAreaId(StorageArea);
			// Ids below 1 mean the name did not resolve.
			if (iStorageAreaId < 1)
			{
				BPSUtilities.WriteLog("Storage area '{0}' not found. Please provide valid storage area.", StorageArea);
				return;
			}

            // The returned folder id is positive only when the whole backslash path could be
            // built.
            int setFolderID = PWWrapper.BuildPathWithBackslashesOnly(SetPath, -1, 0, iStorageAreaId);
            if (setFolderID > 0)
            {
                // Rounded up so the share never falls short, e.g. 10 documents over 3 folders at
                // depth 1 gives 4 per folder and 12 documents in total.
                int numDocsPerSubFolder = (int)Math.Ceiling((double)NumDocuments / (double)NumFolders);

                // Keyed by folder id, so an id returned twice is stored once, and documents are
                // later placed in ascending id order rather than creation order.
                SortedList<int, int> slSubFolders = new SortedList<int, int>();
                int i = 1;
                // The loop stops when NumFolders distinct folder ids are collected, or when a pass
                // adds no new id, as when folder creation fails or FolderDepth is zero or less.
                while (slSubFolders.Count < NumFolders)
                {
                    int iCountBefore = slSubFolders.Count;
                    StringBuilder sbSubPath = new StringBuilder();
                    sbSubPath.Append(SetPath);
                    sbSubPath.Append(@"\");

                    // Create a folder down to the folder depth
                    string sSubFolderName = string.Format("Folder {0:D5}", i);

                    // Each depth level nests one folder deeper and each level's id counts as a
                    // collected folder: with i 1 and FolderDepth 3 the paths under SetPath are
                    // Folder 00001, then Folder 00001\Folder 00001 00001, then Folder 00001\Folder
                    // 00001 00001\Folder 00001 00002. A pass can therefore overshoot NumFolders,
                    // e.g. NumFolders 4 at depth 3 collects 6 folders.
                    for (int j = 0; j < FolderDepth; j++)
                    {
                        sbSubPath.Append(sSubFolderName);
                        BPSUtilities.WriteLog(sbSubPath.ToString());

                        int subFolderID = PWWrapper.BuildPathWithBackslashesOnly(sbSubPath.ToString(), -1, 0, iStorageAreaId);
                        if ((subFolderID > 0) && !slSubFolders.ContainsKey(subFolderID))
                            slSubFolders.Add(subFolderID, subFolderID);
                        sSubFolderName = string.Format(@"\Folder {0:D5} {1:D5}", i, j + 1);
                    }

                    if (slSubFolders.Count == iCountBefore)
                        break;

                    i++;
                }

                StringBuilder sbFilename = new StringBuilder();
                StringBuilder sbAttribCode = new StringBuilder();

                // Create documents in each folder
                string sFileExtension = string.Empty;
                // The extension is appended to each document's attribute code string; it stays
                // empty when no source file exists.
                if (!string.IsNullOrEmpty(SourceFile))
                {
                    if (File.Exists(SourceFile))
                    {
                        sFileExtension = Path.GetExtension(SourceFile);
                    }
                }
                int iDocCounter = 0;
                foreach (int folderID in slSubFolders.Keys)
                {
                    for (int j = 0; j < numDocsPerSubFolder; j++)
                    {
                        int iDocId = 0;
                        sbFilename.Clear();
                        // Numbers run on across folders from 1 and advance only on success, so a
                        // failed creation leaves its number for the next attempt.
                        sbFilename.AppendFormat("Document {0:D5}", iDocCounter + 1);
                            sbAttribCode.Clear();
                            sbAttribCode.AppendFormat(@"{0}{1}", sbFilename.ToString(), sFileExtension);
                            if (ImportExport.CreateNewDocumentOrVersionInFolder(folderID, SourceFile, sbFilename.ToString(),
                                sbAttribCode.ToString(), sbFilename.ToString(), string.Empty, false, ref iDocId))
                            {
                                iDocCounter++;
                                BPSUtilities.WriteLog("{0}/{1} Created", iDocCounter, NumDocuments);
                            }
                    }

                    // Checked only after a folder's whole share, with a strict comparison:
                    // NumDocuments 8 with NumFolders 4 at depth 3 gives 2 per folder over 6
                    // folders, and the loop stops after the fifth folder at 10 documents.
                    if (iDocCounter > NumDocuments)
                        break;
                }
            }
            else
            {
                // Reached when the set folder path could not be built; no subfolders or documents
                // are created.
                BPSUtilities.WriteLog("Could not create '{0}'.", SetPath);
            }
		}
	}

	// Similar command to the one above, except that it fills the empty folders of an existing folder.
	[Cmdlet(VerbsCommon.Add, "PWTestDocumentsInFolders")]
	public class FillFoldersCmdlet : PSCmdlet
	{
		[Parameter(Position = 0, Mandatory = true)]
		public int NumDocuments { get; set; }
		[Parameter(Position = 1, Mandatory = true)]
		public string TargetPWFolder { get; set; }
		/// <summary>
		/// Offset for document numbering: names start at StartNumber + 1, so the default gives
		/// Document 00001.
		/// </summary>
		[Parameter(Position = 2)]
		public int StartNumber { get; set; }
		[Parameter(Position = 3)]
		public string SourceFile { get; set; }
		[Parameter(Position = 4)]
		public int FileSizeK { get; set; }

		/// <summary>
		/// Resolves TargetPWFolder to a folder id, finds the empty folders in its branch and gives
		/// each the same rounded-up share of new documents; source file handling matches
		/// Add-PWTestDocuments.
		/// </summary>
		protected override void ProcessRecord()
		{
			if (!PWWrapper.CheckConnectionAndWorkingFolder())
				return;

			if (!string.IsNullOrEmpty(SourceFile))
			{
				if (!File.Exists(SourceFile))
				{
					BPSUtilities.WriteLog("Source file '{0}' not found.", SourceFile);
					return;
				}
			}
			else if (FileSizeK > 0)
			{
				SourceFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".txt");
				using (FileStream fs = File.Create(SourceFile, 1024))
				{
					byte[] Data = new UTF8Encoding(true).GetBytes(new string('B', FileSizeK * 1024));
					fs.Write(Data, 0, Data.Length);
				}
			}

			// An empty TargetPWFolder falls through without any message or document.
			if (!string.IsNullOrEmpty(TargetPWFolder))
			{
				int iFolderId = PWWrapper.GetProjectNoFromPath(TargetPWFolder);
				if (iFolderId > 0)
				{
					BPSUtilities.WriteLog("Searching for empty folders...");
					// Rows are read with an integer ProjectId column, one per empty folder; the
					// set is fixed here, so folders filled below do not change it.
					System.Data.DataTable dtEmptyFolders = PWSearchAssembly.PWSearch.GetAllEmptyProjectsInBranch(iFolderId, false);

					int iFolderCount = dtEmptyFolders.Rows.Count;

					// e.g. 10 documents over 4 empty folders gives 3 each, so up to 12 documents.
					int numDocsPerSubFolder = (int)Math.Ceiling((double)NumDocuments /
						(double)iFolderCount);

					StringBuilder sbFilename = new StringBuilder();
					StringBuilder sbAttribCode = new StringBuilder();

					// Create documents in each folder
					string sFileExtension = string.Empty;
					if (!string.IsNullOrEmpty(SourceFile))
					{
						if (File.Exists(SourceFile))
						{
							sFileExtension = Path.GetExtension(SourceFile);
						}
					}
					int iDocCounter = 0;

					int iNum = StartNumber;
					foreach (System.Data.DataRow drFolder in dtEmptyFolders.Rows)
					{
						int iEmptyFolderId = (int)drFolder["ProjectId"];
						for (int j = 0; j < numDocsPerSubFolder; j++)
						{
							int iDocId = 0;
							sbFilename.Clear();
							// With StartNumber 100 the first name is Document 00101; iNum moves
							// only on success, and D5 pads to five digits while longer numbers are
							// kept whole.
							sbFilename.AppendFormat("Document {0:D5}", (iNum + 1));
							sbAttribCode.Clear();
							sbAttribCode.AppendFormat(@"{0}{1}", sbFilename.ToString(), sFileExtension);
							if (ImportExport.CreateNewDocumentOrVersionInFolder(iEmptyFolderId, SourceFile,
								sbFilename.ToString(), sbAttribCode.ToString(), sbFilename.ToString(), string.Empty, false, ref iDocId))
							{
								iDocCounter++;
								iNum++;
								BPSUtilities.WriteLog("{0}/{1} Created", iDocCounter, NumDocuments);
							}
						}

						// Same strict per-folder check as Add-PWTestDocuments, so the total can
						// exceed NumDocuments by up to one folder's share.
						if (iDocCounter > NumDocuments)
							break;
					}
				}
				else
				{
					BPSUtilities.WriteLog("Could not find '{0}'.", TargetPWFolder);
				}
			}
		}
	}


	[Cmdlet(VerbsCommon.Add, "PWDocumentsWithCode", DefaultParameterSetName = "InputFolder")]
	public class AddPWDocumentsWithCode : PSCmdlet
	{
		#region Interop

		#region Document Codes...

		/// <summary>
		/// Passed by reference to aaApi_CodeSerialGenerate, so the field order and types must stay
		/// as declared to match the native layout.
		/// </summary>
		public struct SerialNumberGenerationParameters
		{
			public uint ulGenFlags;
			public int lLowerLimit;
			public int lUpperLimit;
		};

		/// <summary>
		/// ProcessRecord calls Init once per document before any FieldAdd, adds the values of code
		/// columns with auto type 2, and calls Generate last only when a serial column was found.
		/// </summary>
		[DllImport(@"dmscli.dll", CharSet = CharSet.Unicode)]
		public static extern bool aaApi_CodeSerialGenerateInit();

		[DllImport(@"dmscli.dll", CharSet = CharSet.Unicode)]
		public static extern bool aaApi_CodeSerialGenerateFieldAdd(int iTableId, int iColumnId, string sValue);

		[DllImport(@"dmscli.dll", CharSet = CharSet.Unicode)]
		public static extern bool aaApi_CodeSerialGenerate(int lEnvironmentId, int lTableId, int lColumnId, ref SerialNumberGenerationParameters pGenParams,
			ref int lplAttrRecIds, int iAttrCount, ref int plSerialNumbers);
		#endregion

		#endregion

		#region Parameters
		/// <summary>
		/// Bound from the pipeline, so ProcessRecord runs once per piped input and outputs only the
		/// documents created in that call.
		/// </summary>
		[Parameter(ParameterSetName = "InputFolder", Position = 0, Mandatory = true, ValueFromPipeline = true)]
		public CommonTypes.ProjectWiseFolder[] InputFolder
		{
			get { return inputFolders; }
			set { inputFolders = value; }
		}
		private CommonTypes.ProjectWiseFolder[] inputFolders = new CommonTypes.ProjectWiseFolder[1];

		/// <summary>
		/// Column name to value; keys match column names case-insensitively and override defaults
		/// and system variables.
		/// </summary>
		[Parameter(Position = 1)]
		public System.Collections.Hashtable Attributes { get; set; }

		/// <summary>
		/// Values below 1 still create one document per folder.
		/// </summary>
		[Parameter(Position = 2)]
		public int NumberOfDocuments { get; set; }

		[Parameter(Position = 3)]
		public int StartNumber { get; set; }
		#endregion

		/// <summary>
		/// Writes the Attributes values onto existing documents and returns how many had every
		/// value applied. Documents with OriginalNumber 0 go through PWWrapper.SetAttributesValues,
		/// on a create or update path chosen by their links; others get one SQL update per
		/// attribute on their folder environment's table. Attributes must be non-null here.
		/// </summary>
		private int UpdateDocumentAttributes(List<CommonTypes.ProjectWiseDocument> docsToProcess)
		{
			int iTotalDocs = docsToProcess.Count;

			// Convert hash table to string, string dictionary as we process
			// each document (case insensitive is important here :) )
			Dictionary<string, string> dictAttrs = new Dictionary<string, string>();
			// Keys are lowercased, so when two keys differ only by case the first one enumerated
			// wins.
			foreach (System.Collections.DictionaryEntry de in Attributes)
				if (!dictAttrs.ContainsKey(de.Key.ToString().ToLower()))
					dictAttrs.Add(de.Key.ToString().ToLower(), de.Value.ToString());

			// Now create a hash table with all lower case keys
			System.Collections.Hashtable htAttrs = new System.Collections.Hashtable();
			// Same lowercased pairs as a Hashtable, for the SetAttributesValues overload used when
			// no links are selected.
			foreach (System.Collections.DictionaryEntry de in Attributes)
				if (!htAttrs.ContainsKey(de.Key.ToString().ToLower()))
					htAttrs.Add(de.Key.ToString().ToLower(), de.Value.ToString());

			int iCount = 0;
			foreach (CommonTypes.ProjectWiseDocument doc in docsToProcess)
			{
				bool bAllSucceeded = true;
				if (doc.OriginalNumber == 0)
				{
					// A count of 0 selected links takes the create path; any other count takes the
					// update path.
					if (PWWrapper.aaApi_SelectLinks(doc.ProjectID, doc.DocumentID) == 0)
					{
						// Did file have attributes?
						if (!PWWrapper.SetAttributesValues(doc.ProjectID, doc.DocumentID, htAttrs))
						{
							bAllSucceeded = false;
							BPSUtilities.WriteLog("Attribute create failed: {0}", PWWrapper.aaApi_GetLastErrorId());
						}
					}
					else
					{

						if (!PWWrapper.SetAttributesValues(doc.ProjectID, doc.DocumentID, dictAttrs, false))
						{
							bAllSucceeded = false;
							BPSUtilities.WriteLog("Attribute update failed: {0}", PWWrapper.aaApi_GetLastErrorId());
						}
					}
				}
				else
				{
					int lEnvironmentId = 0;
					int lTableId = 0;
					int lVersionTypeId = 0;

					if (PWWrapper.aaApi_GetEnvTableInfoByProject(doc.ProjectID, ref lEnvironmentId,
						ref lTableId, ref lVersionTypeId))
					{
						// Exactly one selected table is required; its name is then read from index
						// 0 of that selection.
						if (1 == PWWrapper.aaApi_SelectTable(lTableId))
						{
							string sAttributeTableName = PWWrapper.aaApi_GetTableStringProperty(
								PWWrapper.TableProperty.TABLE_PROPERTY_NAME, 0);

							// Each key is placed into the SQL text unquoted, so only a letter or
							// underscore followed by letters, digits or underscores is accepted,
							// e.g. part_no passes and part no is counted as a failure.
							foreach (KeyValuePair<string, string> de in dictAttrs)
							{
								// Column names must be plain identifiers
								if (!Regex.IsMatch(de.Key, @"^[A-Za-z_][A-Za-z0-9_]*$"))
								{
									bAllSucceeded = false;
									BPSUtilities.WriteLog("Setting attribute on a version failed.");
									continue;
								}

								// The value is tried as text first, with single quotes doubled,
								// e.g. O'Neil becomes 'O''Neil'.
								string sSql = string.Format("update {0} set {1} = '{2}' where o_projectno = {3} and o_itemno = {4}",
									sAttributeTableName, de.Key, de.Value.Replace("'", "''"), doc.ProjectID, doc.DocumentID);
								if (!PWWrapper.aaApi_ExecuteSqlStatement(sSql))
								{
									// try number
									double dNumber;
									sSql = string.Format("update {0} set {1} = {2} where o_projectno = {3} and o_itemno = {4}",
									sAttributeTableName, de.Key, de.Value, doc.ProjectID, doc.DocumentID);
									// The unquoted numeric form runs only when the value parses as
									// an invariant-culture number, e.g. 3.5 is tried, while 3,5 or
									// abc counts as a failure without executing the statement.
									if (!double.TryParse(de.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out dNumber) ||
										!PWWrapper.aaApi_ExecuteSqlStatement(sSql))
									{
										bAllSucceeded = false;
										BPSUtilities.WriteLog("Setting attribute on a version failed.");
									}
								}
							}
						}
						else
						{
							bAllSucceeded = false;
						}
					}
					else
					{
						bAllSucceeded = false;
					}
				}

				if (bAllSucceeded)
					iCount++;
			}

			return iCount;
		}

		/// <summary>
		/// For each input folder, creates NumberOfDocuments documents with no file, fills required
		/// attribute columns, creates and links the attribute record, fills required document-code
		/// columns, generates a serial number when an automatic code column exists, saves the
		/// record and applies any placeholder value. Documents that fail partway stay in the folder
		/// but are left out of the output.
		/// </summary>
		protected override void ProcessRecord()
		{
			// Is there a connection?
			if (!PWWrapper.CheckConnectionAndWorkingFolder())
				return;

			List<CommonTypes.ProjectWiseDocument> newDocs = new List<CommonTypes.ProjectWiseDocument>();

			// Iterate through input folders, creating documents in each 
			WriteVerbose(string.Format("Processing {0} folders...", inputFolders.Count()));
			// Case-insensitive lookup lets attribute names match column names in any case; Add
			// throws when two keys differ only by case; a null Attributes adds nothing.
			SortedList<string, string> sattr = new SortedList<string,string>(StringComparer.CurrentCultureIgnoreCase);
            if (Attributes != null)
            foreach (System.Collections.DictionaryEntry de in Attributes)
            {
                sattr.Add(de.Key.ToString(), de.Value.ToString());
            }
			foreach (CommonTypes.ProjectWiseFolder folder in inputFolders)
            {
			  // Folders whose selection does not return exactly 1 are skipped without any message.
			  if (1 == PWWrapper.aaApi_SelectProject(folder.ProjectID))
			  { 
				int iThisLoopCount = Math.Max(NumberOfDocuments, 1);
				int iEnvironmentId = 0;
				int iVersionTypeId = 0;
				int iTableId = 0;

				if (PWWrapper.aaApi_GetEnvTableInfoByProject(folder.ProjectID, ref iEnvironmentId,
					ref iTableId, ref iVersionTypeId))
				{
					// Map of column ids to column names
					System.Collections.Hashtable htColumnIdMap = PWWrapper.GetAttributeColumnIdsFromEnvironment(iEnvironmentId);
					// Map of column names
					System.Collections.Hashtable htColumnNameMap = PWWrapper.GetAttributeColumnNamesFromEnvironment(iEnvironmentId);

					for (int i = 0; i < iThisLoopCount; i++)
					{
						// Create unique filename
						string fname = GetRandomString.GetARandomString(20, GetRandomString.LOWER_CASE);

						// create document, version 1
						int iDoc = 0;
						// The 20-letter lowercase random name is passed as two of the create
						// call's name arguments.
						if (ImportExport.CreateNewDocumentOrVersionInFolder(folder.ProjectID,
							string.Empty, fname, string.Empty, // No file, attributes will be added later on
							fname, string.Empty, false, ref iDoc))
						{
							WriteVerbose(string.Format("Created '{0}'", PWWrapper.GetDocumentNamePath(folder.ProjectID, iDoc)));
							// Initialize document attribute record for updating...
							PWWrapper.aaApi_FreeLinkDataInsertDesc();

							// Add values to the fields
							int iAttributeDefCount = PWWrapper.aaApi_SelectEnvAttrDefs(iEnvironmentId, -1, -1);
							for (int iDefIndex = 0; iDefIndex < iAttributeDefCount; iDefIndex++)
							{
								int attrFlags = PWWrapper.aaApi_GetEnvAttrDefNumericProperty(
									PWWrapper.AttributeDefinitionProperty.ATTRDEF_FLAGS, iDefIndex);

								// A definition is filled only when bit value 2 of its flags is
								// set, e.g. flags 3 passes and flags 1 is skipped.
								int bRequired = 2;
								// Only required values should be specified...
								if ((attrFlags & bRequired) != bRequired)
									continue;

								int iTableColumnId = PWWrapper.aaApi_GetEnvAttrDefNumericProperty(
									PWWrapper.AttributeDefinitionProperty.ATTRDEF_COLUMNID, iDefIndex);

								int iTable = PWWrapper.aaApi_GetEnvAttrDefNumericProperty(
									PWWrapper.AttributeDefinitionProperty.ATTRDEF_TABLEID, iDefIndex);

								string sThisColumnName = string.Empty;
								if (htColumnIdMap.ContainsKey(iTableColumnId))
									sThisColumnName = htColumnIdMap[iTableColumnId].ToString();

								WriteVerbose(string.Format("Required Column Name: {0}", sThisColumnName));

								int iSelectCount = PWWrapper.aaApi_SelectEnvCodeDefs(iEnvironmentId, -1, -1,
									PWWrapper.CodeDefinitionType.CODEDEF_UNDEFINED);

								int iCodeIndex = -1;
								// Searches code definitions from last to first for one on the same
								// column; iCodeIndex ends at -1 only when none matches, so
								// document code columns are left to the code loop further down.
								for (iCodeIndex = iSelectCount - 1; iCodeIndex >= 0; iCodeIndex--)
								{
									int iColumnId = PWWrapper.aaApi_GetEnvCodeDefNumericProperty(
										PWWrapper.DocumentCodeDefinitionProperty.CODEDEF_COLUMNID, iCodeIndex);

									if (iColumnId == iTableColumnId)
									{
										break;
									}
								}

								if (iCodeIndex < 0)
								{
									string attrValue = string.Empty;
									int attrType = PWWrapper.aaApi_GetEnvAttrDefNumericProperty(
										PWWrapper.AttributeDefinitionProperty.ATTRDEF_TYPE, iDefIndex);

									// Type 1 uses the default text as is; type 3 treats the
									// default as a system variable name and uses its resolved
									// value, read into a 1024-character buffer. A matching
									// Attributes entry replaces either, e.g. Attributes
									// @{Title='X'} fills the Title column with X.
									if (attrType == 1)
									{
										attrValue = PWWrapper.aaApi_GetEnvAttrDefStringProperty(
											PWWrapper.AttributeDefinitionProperty.ATTRDEF_DEFAULT, iDefIndex);
									}
									else if (attrType == 3)
									{
										string system_variable = PWWrapper.aaApi_GetEnvAttrDefStringProperty(
											PWWrapper.AttributeDefinitionProperty.ATTRDEF_DEFAULT, iDefIndex);

										StringBuilder value = new StringBuilder(1024);
										if (PWWrapper.aaApi_SystemVariableGet(system_variable, value, value.Capacity))
											attrValue = value.ToString();
									}

									if(sattr.ContainsKey(sThisColumnName))
										attrValue = sattr[sThisColumnName];

									if (!string.IsNullOrWhiteSpace(attrValue))
										PWWrapper.aaApi_SetLinkDataColumnValue(iTable, iTableColumnId, attrValue);
									else
									{
										WriteError(new ErrorRecord(new Exception(
											string.Format("No value defined for required column '{0}'", sThisColumnName)),
											string.Format("No value defined for required column '{0}'", sThisColumnName),
											ErrorCategory.MetadataError, null));
										// The break stops filling further required attributes for
										// this document, but the record is still created below.
										break;
									}
								}
							}

							// Try to create subsequent record...
							int iCreatedId = 0;
							StringBuilder sbAttrRecIds = new StringBuilder(256);
							// Creates the record in table iTableId linked to the new document,
							// returning its id in iCreatedId and record ids as text in
							// sbAttrRecIds.
							bool bAttrSuccess = PWWrapper.aaApi_CreateLinkDataAndLink(iTableId, 1,
								folder.ProjectID, iDoc, out iCreatedId, sbAttrRecIds, 256);

							if (!bAttrSuccess)
							{
								WriteError(new ErrorRecord(new Exception(
									string.Format("Could not create attribute record for '{0}'", PWWrapper.GetDocumentNamePath(folder.ProjectID, iDoc))), 
									string.Format("Could not create attribute record for '{0}'", PWWrapper.GetDocumentNamePath(folder.ProjectID, iDoc)), 
									ErrorCategory.MetadataError, null));
								continue;
							}

							// int.Parse requires the buffer to hold a single integer and throws
							// otherwise; the value is later passed to the serial number generator.
							int iDocItem = int.Parse(sbAttrRecIds.ToString());

							// Free document attribute record for updating...
							PWWrapper.aaApi_FreeLinkDataUpdateDesc();

							// Configure serial number generator
							aaApi_CodeSerialGenerateInit();

							// Create document codes
							List<int> codeColumnIds = new List<int>();
							// The update descriptor freed and the serial generator initialized
							// just above must precede the column updates and FieldAdd calls in the
							// loop below.
							int iDocCode = -1;
							int iDocCodePlaceholder = -1;
							int iCodeSelectCount = PWWrapper.aaApi_SelectEnvCodeDefs(iEnvironmentId, -1, -1,
								PWWrapper.CodeDefinitionType.CODEDEF_UNDEFINED);
							// Each code definition's flags, type and auto type decide its
							// handling: bit value 2 of the flags makes it ignorable, type 2 marks
							// the placeholder column, only types 1 and 3 are filled, auto type 1
							// marks the serial column and any other auto type gets a default,
							// system variable or Attributes value. When several match, the last
							// one wins for the serial and placeholder columns.
							for (int index = 0; index < iCodeSelectCount; index++)
							{
								int iColumnId = PWWrapper.aaApi_GetEnvCodeDefNumericProperty(
									PWWrapper.DocumentCodeDefinitionProperty.CODEDEF_COLUMNID, index);

								codeColumnIds.Add(iColumnId);

								string sSelectedColumnName = string.Empty;
								if (htColumnIdMap.ContainsKey(iColumnId))
									sSelectedColumnName = htColumnIdMap[iColumnId].ToString();

								WriteVerbose(string.Format("Document Code Column Name: {0}", sSelectedColumnName));

								int iCodeFlags = PWWrapper.aaApi_GetEnvCodeDefNumericProperty(
									PWWrapper.DocumentCodeDefinitionProperty.CODEDEF_FLAGS, index);
								bool isIgnorable = (iCodeFlags & 2) == 2;

								int iType = PWWrapper.aaApi_GetEnvCodeDefNumericProperty(
									PWWrapper.DocumentCodeDefinitionProperty.CODEDEF_TYPE, index);

								if (iType == 2)
								{
									iDocCodePlaceholder = iColumnId;
									WriteVerbose(string.Format("Placeholder column name: {0}", sSelectedColumnName));
								}

								if (!(iType == 1 || iType == 3) || isIgnorable)
								{
									WriteVerbose("Not required.");
									continue;
								}

								int iAutoType = PWWrapper.aaApi_GetEnvCodeDefNumericProperty(
									PWWrapper.DocumentCodeDefinitionProperty.CODEDEF_AUTOTYPE, index);

								if (iAutoType == 1)
									iDocCode = iColumnId;
								else
								{
									// Fill column with default value...
									string default_value = string.Empty;
									// Selects the attribute definition for just this table and
									// column, then reads index 0 of that selection.
									int iAttrDefCount = PWWrapper.aaApi_SelectEnvAttrDefs(iEnvironmentId, iTableId, iColumnId);

									if (iAttrDefCount > 0)
									{
										int attrType = PWWrapper.aaApi_GetEnvAttrDefNumericProperty(
											PWWrapper.AttributeDefinitionProperty.ATTRDEF_TYPE, 0);

										if (attrType == 1)
										{
											default_value = PWWrapper.aaApi_GetEnvAttrDefStringProperty(
												PWWrapper.AttributeDefinitionProperty.ATTRDEF_DEFAULT, 0);
										}
										else if (attrType == 3)
										{
											// Is has to be a system variable
											string system_variable = PWWrapper.aaApi_GetEnvAttrDefStringProperty(
												PWWrapper.AttributeDefinitionProperty.ATTRDEF_DEFAULT, 0);

										WriteVerbose(string.Format("System variable '{0}'", system_variable));

											StringBuilder value = new StringBuilder(1024);
											if (PWWrapper.aaApi_SystemVariableGet(system_variable, value, value.Capacity))
												default_value = value.ToString();

										WriteVerbose(string.Format("System variable value: '{0}'", value.ToString()));
									}
								}

									if (sattr.ContainsKey(sSelectedColumnName))
										default_value = sattr[sSelectedColumnName];

								// Don't use blank values...
									if (!string.IsNullOrEmpty(default_value))
									{
										PWWrapper.aaApi_UpdateLinkDataColumnValue(iTableId, iColumnId,
											default_value);
										// Auto type 2 values are also handed to the serial
										// generator as inputs.
										if (iAutoType == 2)
										{
											// Document code
											aaApi_CodeSerialGenerateFieldAdd(iTableId, iColumnId, default_value);
										}
									}
									else
									{
										WriteError(new ErrorRecord(new Exception(
											string.Format("No value defined for required document code column '{0}'", sSelectedColumnName)),
											string.Format("No value defined for required document code column '{0}'", sSelectedColumnName),
											ErrorCategory.MetadataError, null));
										// The break stops the code loop, but serial generation and
										// the record update below still run.
										break;
									}
								}
							}


							// Generate serial number if necessary...
							if (iDocCode > -1)
							{
								// Flag 1 with the range 1 to int.MaxValue; iDocItem is passed as a
								// one-element array of record ids with count 1, and the generated
								// number returns in iDocCodeValue, e.g. 42 is stored as the text
								// 42.
								SerialNumberGenerationParameters pGenerationDefinition = new SerialNumberGenerationParameters();
								pGenerationDefinition.ulGenFlags = 1;
								pGenerationDefinition.lLowerLimit = 1;
								pGenerationDefinition.lUpperLimit = int.MaxValue;
								int iDocCodeValue = 0;
								bool bSerialGenerationSucceeded = aaApi_CodeSerialGenerate(iEnvironmentId, iTableId, iDocCode,
									ref pGenerationDefinition, ref iDocItem, 1, ref iDocCodeValue);

								if (!bSerialGenerationSucceeded)
								{
									WriteError(new ErrorRecord(new Exception(
										string.Format("Could not create serial number for '{0}'",
										   PWWrapper.GetDocumentNamePath(folder.ProjectID, iDoc))),
										   string.Format("Could not create serial number for '{0}'",
										   PWWrapper.GetDocumentNamePath(folder.ProjectID, iDoc)),
										   ErrorCategory.MetadataError, null));
									continue;
								}
								else
									PWWrapper.aaApi_UpdateLinkDataColumnValue(iTableId, iDocCode, iDocCodeValue.ToString());
							}

							// Commits the staged column values to record iCreatedId; on failure
							// the document is left out of the output.
							bool bUpdateSuccess = PWWrapper.aaApi_UpdateLinkData(iTableId, iCreatedId, sbAttrRecIds.ToString());

							if (!bUpdateSuccess)
							{
								WriteError(new ErrorRecord(new Exception(
									string.Format("Could not update record with document code for '{0}'",
										PWWrapper.GetDocumentNamePath(folder.ProjectID, iDoc))),
										string.Format("Could not update record with document code for '{0}'",
										PWWrapper.GetDocumentNamePath(folder.ProjectID, iDoc)),
										ErrorCategory.MetadataError, null));
								continue;
							}

							// Add "placeholder" if any exists
							if (iDocCodePlaceholder > -1)
							{
								// Read back after the update so it reflects the stored record; a
								// non-empty value is applied to the document through
								// aaApi_ModifyDocument.
								string sPlaceholderValue = PWWrapper.GetAttributeColumnValue(
									folder.ProjectID, iDoc, htColumnIdMap[iDocCodePlaceholder].ToString());

								if (!string.IsNullOrEmpty(sPlaceholderValue))
								{
									WriteVerbose(string.Format("Placeholder value: {0}", sPlaceholderValue));
									PWWrapper.aaApi_ModifyDocument(folder.ProjectID, iDoc, 0, 0, 0, 0, 0, string.Empty,
										sPlaceholderValue, sPlaceholderValue);
								}
							}

                            // Wrap the created document for output
							CommonTypes.ProjectWiseDocument newDoc = new CommonTypes.ProjectWiseDocument(folder.ProjectID, iDoc, true);
							newDocs.Add(newDoc);
						}
                    }
                }
			  }
			}

			// The true argument enumerates the array, so each document is written as a separate
			// pipeline object.
			WriteObject(newDocs.ToArray(), true);
		}
	}
	#endregion


	#region Util Cmdlets

	// Get a ProjectWise error
	[Cmdlet(VerbsCommon.Get, "PWError", DefaultParameterSetName="ErrorID")]
	public class GetPWError : PSCmdlet
	{
		#region Parameters
		[Parameter(ParameterSetName="ErrorID", Position = 0, Mandatory = true, ValueFromPipeline=true)]
		public int ErrorID { get; set; }
		#endregion

		/// <summary>
		/// Looks up the message for ErrorID and writes one string such as Error 5: followed by the
		/// message.
		/// </summary>
		protected override void ProcessRecord()
		{
			StringBuilder sbMessage = new StringBuilder();
			string sError = PWWrapper.aaApi_GetMessageByErrorId(ErrorID);
			WriteObject(string.Format("Error {0}: {1}", ErrorID, sError));
		}
	}


	/// <summary>
	/// Sets a ProjectWise setting (see your ProjectWise documentation on settings to see what these numbers can be set to)
	/// </summary>
	[Cmdlet(VerbsCommon.Set, "PWCustomStringSetting")]
	public class SetPWCustomStringSetting : PSCmdlet
	{
		[Parameter(Position = 0, Mandatory = true)]
		public int SettingID { get; set; }
		[Parameter(Position = 1, Mandatory = true)]
		public string Value { get; set; }

		/// <summary>
		/// Logs the previous value, sets Value and logs Value as the new value without reading it
		/// back; nothing is written to the pipeline.
		/// </summary>
		protected override void ProcessRecord()
		{
			string sVal = PWWrapper.GetPWStringSetting(SettingID);
			BPSUtilities.WriteLog("Previous value for setting {0} was '{1}'", SettingID, sVal);
			PWWrapper.SetPWStringSetting(SettingID, Value);
			BPSUtilities.WriteLog("New value for setting {0} is '{1}'", SettingID, Value);
		}
	}


	/// <summary>
	/// Get a ProjectWise setting (see your ProjectWise documentation on settings to see what these numbers can be set to)
	/// </summary>
	[Cmdlet(VerbsCommon.Get, "PWCustomStringSetting")]
	public class GetPWCustomStringSetting : PSCmdlet
	{
		[Parameter(Position = 0, Mandatory = true)]
		public int SettingID { get; set; }

		/// <summary>
		/// Only logs the value; no pipeline output.
		/// </summary>
		protected override void ProcessRecord()
		{
			string sVal = PWWrapper.GetPWStringSetting(SettingID);
			BPSUtilities.WriteLog("Value for setting {0} is '{1}'", SettingID, sVal);
		}
	}

	/// <summary>
	/// Sets a ProjectWise setting (see your ProjectWise documentation on settings to see what these numbers can be set to)
	/// </summary>
	[Cmdlet(VerbsCommon.Set, "PWCustomNumericSetting")]
	public class SetPWCustomNumericSetting : PSCmdlet
	{
		[Parameter(Position = 0, Mandatory = true)]
		public int SettingID { get; set; }
		[Parameter(Position = 1, Mandatory = true)]
		public int Value { get; set; }

		/// <summary>
		/// Same sequence as Set-PWCustomStringSetting, for integer settings.
		/// </summary>
		protected override void ProcessRecord()
		{
			int iVal = PWWrapper.GetPWNumericSetting(SettingID);
			BPSUtilities.WriteLog("Previous value for setting {0} was {1}", SettingID, iVal);
			PWWrapper.SetPWNumericSetting(SettingID, Value);
			BPSUtilities.WriteLog("New value for setting {0} is {1}", SettingID, Value);
		}
	}


	/// <summary>
	/// Get a ProjectWise setting (see your ProjectWise documentation on settings to see what these numbers can be set to)
	/// </summary>
	[Cmdlet(VerbsCommon.Get, "PWCustomNumericSetting")]
	public class GetPWCustomNumericSetting : PSCmdlet
	{
		[Parameter(Position = 0, Mandatory = true)]
		public int SettingID { get; set; }

		protected override void ProcessRecord()
		{
			int iVal = PWWrapper.GetPWNumericSetting(SettingID);
			BPSUtilities.WriteLog("Value for setting {0} is {1}", SettingID, iVal);
		}
	}
	#endregion

	/// <summary>
	/// Plain property bag with no behavior of its own.
	/// </summary>
	public class TodoItem
    {
        public string Text { get; set; }
        public bool Complete { get; set; }
    }


    /// <summary>
    /// Plain property bag for data-source details; nothing in this class validates or fills the
    /// values.
    /// </summary>
    public class PWDatasource2
    {
		#region Properties

		public string Id { get; set; }

        public string MonitorSet { get; set; }

        public string DatasourceName { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public bool IsAdmin { get; set; }

        public bool IsActive { get; set; }
        #endregion
    }
}
