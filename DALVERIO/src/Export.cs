/*
 * Exports documents and their metadata from a document management datasource, either to a local
 * folder of zip archives plus a SQLite file or to an in-memory DataSet. Each export entry point
 * recreates the v_dms_audt_psexport view that the audit query reads, runs a search for project and
 * document ids, loads id-to-name lookups once, and passes each document to
 * WriteAttributesToDataset, zipping its copied-out file first when it has one. Document,
 * environment and audit rows collect in one DataSet, and user, workflow, environment and rich
 * project tables are then derived from those rows. CreateSqliteDatabase writes each non-empty
 * table and stores each archive as numbered blob parts.
 */
using System;
using System.Data;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Data.SQLite;
using ICSharpCode.SharpZipLib.Zip;
using PWSearchAssembly;

namespace DALVERIO
{
	using static global::PWWrapper.PWWrapper;
	using static BPSUtilities;

	/// <summary>
	/// Static helpers only. The code relies on the pattern of calling a select function and then
	/// reading values from that selection by row index, for example index 0 after selecting a
	/// single document. Keep each select next to the getters that read its result.
	/// </summary>
	class Export
	{
		/// <summary>
		/// Returns a workflow's states in link order, from the state whose previous id is 0 through
		/// each next id. Example: states 5, 7 and 9 with links 5 (prev 0, next 7), 7 (prev 5, next
		/// 9) and 9 (prev 7, next 0) give the list [5, 7, 9]. ExportMethod, ExportMethod2 and
		/// ExportDataset use the list position as StateIndex in General_Workflows.
		/// </summary>
		public static List<PWState> GetWorkflowStatesInOrder(string sWorkflowName)
		{
			List<PWState> list = new List<PWState>();
			int iWorkflowId = -1;
			iWorkflowId = GetWorkflowId(sWorkflowName);
			int stateCount = -1;
			// The returned count bounds the index loop below, and each index reads the state name
			// and id from this selection.
			stateCount = aaApi_SelectStatesByWorkflow(iWorkflowId);
			// Keyed by state id so the link pass can look states up directly. A state id that
			// appears twice keeps the entry that was added first.
			SortedList<int, PWState> unsortedlist = new SortedList<int, PWState>();
			for (int i = 0; i < stateCount; i++)
			{
				string stateName = aaApi_GetStateStringProperty(StateProperty.State_Name, i);
				int stateId = aaApi_GetStateId(i);

				PWState pwstate = new PWState();
				pwstate.Name = stateName;
				pwstate.Id = stateId;
				if (!unsortedlist.ContainsKey(stateId))
					unsortedlist.Add(stateId, pwstate);
			}

			// Selects the link records for the workflow. Each record names a state together with
			// the ids of its previous and next states.
			int linkcount = aaApi_SelectWorkflowStateLinks(iWorkflowId, -1);
			int startingStateId = -1;
			for (int i = 0; i < linkcount; i++)
			{
				int thisStateId = aaApi_GetWorkflowStateLinkNumericProperty(WorkflowStateProperty.State, i);
				int iPrevious = aaApi_GetWorkflowStateLinkNumericProperty(WorkflowStateProperty.PreviousState, i);
				int iNext = aaApi_GetWorkflowStateLinkNumericProperty(WorkflowStateProperty.NextState, i);

				// Links for states that are not in the state selection are ignored. If several
				// links name the same state, the last one read sets its neighbours. If several
				// states have previous id 0, the last one read becomes the start.
				if (unsortedlist.ContainsKey(thisStateId))
				{
					unsortedlist[thisStateId].iPrevious = iPrevious;
					unsortedlist[thisStateId].iNext = iNext;
					if (iPrevious == 0)
						startingStateId = thisStateId;
				}
			}

			// With no start state found, the result stays empty. This happens, for example, when
			// the workflow has no links or the name resolves to an unknown workflow.
			if (startingStateId > 0)
			{
				while (startingStateId > 0)
				{
					// The walk ends when the next id is 0 or names a state outside the selection,
					// so a dangling link simply truncates the list.
					if (unsortedlist.ContainsKey(startingStateId))
					{
						list.Add(unsortedlist[startingStateId]);
						startingStateId = unsortedlist[startingStateId].iNext;
					}
					else
					{
						startingStateId = 0;
					}
				}
			}
			// A state that cannot be reached from the start is not included, even though it was
			// selected above.
			return list;
		}


		/// <summary>
		/// Holds one workflow state. iPrevious and iNext hold neighbouring state ids copied from
		/// the link records, and GetWorkflowStatesInOrder treats 0 as no neighbour.
		/// </summary>
		public class PWState
		{
			public string Name { get; set; }
			public string Description { get; set; }
			public int Id { get; set; }

			public int iPrevious { get; set; }
			public int iNext { get; set; }
		}

		/// <summary>
		/// Turns a folder reference into a project id, returning 0 when it cannot. A string without
		/// the pw: prefix is treated as a plain folder path. A pw: string is parsed by its marker:
		/// a GUID after "/Documents/P%7b", a backslash path after "\Documents\", or a slash path
		/// after "/Documents/". The GUID test must stay ahead of the "/Documents/" test, because a
		/// GUID URL contains that marker too.
		/// </summary>
		private static int EvaluateProjectIdFromURLorURN(string sSourceFolder)
        {
			int iCurrProjectId = 0;
			// Only this prefix test ignores case. The Documents markers below are matched
			// case-sensitively.
			if ( ! sSourceFolder.ToLower().StartsWith ("pw:"))
			{
				iCurrProjectId = GetProjectNoFromPath(sSourceFolder);
			}
			else if (sSourceFolder.Contains("/Documents/P%7b")) // its a URL with a guid instead of number
			{
				int iIndex = sSourceFolder.IndexOf("/Documents/P%7b");
				string sGuidStr = sSourceFolder.Substring(iIndex + "/Documents/P%7b".Length).Replace("%7d", "");
				sGuidStr = sGuidStr.Replace("/", "");
				try
                {
					// A malformed GUID string makes the constructor throw FormatException. The
					// catch below logs it and the method returns 0.
					Guid projGuid = new Guid(sGuidStr);
					// Any result other than 1 from the GUID select is logged as not found, and the
					// id stays 0.
					if ( ! (1 == aaApi_GUIDSelectProject(ref projGuid)))
					{
						WriteLog("Source folder '{0}' not found", sSourceFolder);
					}
					else
					{
						// Reads the project id at index 0 of the selection made by the GUID select
						// just above.
						iCurrProjectId = aaApi_GetProjectId(0);
					}
				}
				catch (Exception e)
				{
					WriteLog("Error: {0}\n{1}", e.Message, e.StackTrace);
				}
			}
			else if (sSourceFolder.Contains("\\Documents\\")) // this is the windows drive mapping
			{
				int iIndex = sSourceFolder.IndexOf("\\Documents\\");
				// The text after the marker is unescaped and then "&space;" becomes a space. For
				// example, "My%20Folder\Sub&space;A" becomes "My Folder\Sub A" before the lookup.
				string sNewPath = Uri.UnescapeDataString(sSourceFolder.Substring(iIndex + "\\Documents\\".Length)).Replace("&space;", " ");
				iCurrProjectId = GetProjectNoFromPath(sNewPath);
			}
			else if ( sSourceFolder.Contains ("/Documents/")) // this is a pw:// URL with a folder path - convert to project number
			{
				int iIndex = sSourceFolder.IndexOf("/Documents/");
				string sNewPath = Uri.UnescapeDataString(sSourceFolder.Substring(iIndex + "/Documents/".Length)).Replace("&space;", " ");
				// Forward slashes become backslashes, so the lookup receives the same
				// backslash-separated form as in the windows mapping branch above.
				iCurrProjectId = GetProjectNoFromPath(sNewPath.Replace("/", "\\"));
			}
			// Stays 0 when no branch matches, for example a pw: string with no Documents marker,
			// or when a lookup fails.
			return iCurrProjectId;
		}

		/// <summary>
		/// Maps an audit action code to the label written to the ActionType column. Codes 1010 and
		/// 1011 both map to "Copied Out". A code with no case is returned as its digits, so 1099
		/// yields "1099".
		/// </summary>
		private static string GetAuditTrailAction(int action)
		{
			switch (action)
            {
				case 1001:
					return "Created";
				case 1002:
					return "Modified";
				case 1003:
					return "Attribute Update";
				case 1004:
					return "Added File";
				case 1005:
					return "Removed File";
				case 1006:
					return "Replaced File";
				case 1007:
					return "Checked In";
				case 1008:
					return "Viewed";
				case 1009:
					return "Checked Out";
				case 1010:
					return "Copied Out";
				case 1011:
					return "Copied Out";
				case 1012:
					return "Changed State";
				case 1013:
					return "Set Final Status";
				case 1014:
					return "Removed Final Status";
				case 1015:
					return "Versioned";
				case 1016:
					return "Moved";
				case 1017:
					return "Copied";
				case 1018:
					return "Changed Security";
				case 1019:
					return "Redlined";
				case 1020:
					return "Deleted";
				case 1021:
					return "Exported";
				case 1022:
					return "Freed";
				case 1023:
					return "Extracted";
				case 1024:
					return "Distributed";
				case -671:
					return "Connection Count";
				case 3001:
					return "Logged In";
				case 3002:
					return "Logged Out";
			}

			return action.ToString();
		}

		/// <summary>
		/// Processes one document on a worker thread and writes its rows straight to the SQLite
		/// file. It repeats the per-document steps of the export loops, but on a schema-only copy
		/// of the shared DataSet, so no rows cross threads through the DataSet. The thread binds
		/// itself to the passed session first, and nothing is processed if that fails.
		/// </summary>
		private static void WriteAttributesToDatasetThread(object objArgs)
        {
			try
			{
				// The ArrayList is positional and must hold, in order: session, project id,
				// document id, DataSet, folder path list, file path list, user, workflow, state
				// and environment lookups, dummy file, zip folder and SQLite file name. A wrong
				// type at any slot throws InvalidCastException, which the outer catch logs.
				ArrayList arrArgs = (ArrayList) objArgs;
				long lcurrSession = (long) arrArgs[0];
				int iCurrProjectId = (int) arrArgs[1];
				int iCurrDocumentId = (int) arrArgs[2];
				System.Data.DataSet dsLocal = (System.Data.DataSet) arrArgs[3];
				SortedList<int, string> slProjsWithPW2 = (SortedList<int, string>) arrArgs[4];
				SortedList<int, string> slProjectIdsToFilePaths = (SortedList<int, string>) arrArgs[5];
				SortedList<int, ProjectWiseUser> listProjectWiseUsersById = (SortedList<int, ProjectWiseUser>) arrArgs[6];
				SortedList<int, string> listWorkflowsById = (SortedList<int, string>) arrArgs[7];
				SortedList<int, string> listStatesById = (SortedList<int, string>) arrArgs[8];
				SortedList<int, string> listEnvironmentsById = (SortedList<int, string>) arrArgs[9];
				string sDummyFile = (string) arrArgs[10];
				string sCurrentExportFileName = (string) arrArgs[11];
				string sMetadataFileName = (string) arrArgs[12];

				// DataSet.Clone copies tables and columns but no rows. Each call therefore starts
				// empty, and clearing it at the end does not touch the caller's DataSet.
				DataSet dsLocalThread = dsLocal.Clone ();

                // can start a new session
                if (PWWrapper.SetCurrentSession2(lcurrSession))
				{
					// Passed by ref to WriteAttributesToDataset, which stores it as FileSystemPath
					// when the document is not abstract.
					string sTargetFileNameToUse = string.Empty;

					StringBuilder sbDocFullPathAndFileName = new StringBuilder(256);
					// True when no file name can be read for the document, which sends it down the
					// abstract path with no archive.
					bool bNoFile = !aaApi_GetDocumentFileName(iCurrProjectId, iCurrDocumentId, sbDocFullPathAndFileName, sbDocFullPathAndFileName.Capacity);

					string sCurrentProjectFolderPath = string.Empty;
					// The shared list is only read here. WriteAttributesToDataset indexes it
					// directly, so the caller must have added this project's folder path
					// beforehand, or that call logs an exception and writes no row.
					if (slProjsWithPW2.ContainsKey(iCurrProjectId))
					{
						sCurrentProjectFolderPath = slProjsWithPW2[iCurrProjectId];
					}

					// The document GUID string built from the two ids names the zip file and fills
					// OriginalDocumentGuid. An unparsable string throws here and is logged by the
					// outer catch.
					Guid currDocGuid = new Guid(GetGuidStringFromIds(iCurrProjectId, iCurrDocumentId));

					if (bNoFile)
					{
						// log and add the attribute data
						WriteAttributesToDataset(iCurrProjectId, iCurrDocumentId, ref dsLocalThread, ref sTargetFileNameToUse, slProjsWithPW2, slProjectIdsToFilePaths, listProjectWiseUsersById, listWorkflowsById, listStatesById, listEnvironmentsById, true, string.Empty, currDocGuid.ToString());
					}
					else
					{
						// need to get the file from PW
						if (!string.IsNullOrEmpty(sDummyFile))
						{
							// straight copy
							sTargetFileNameToUse = sDummyFile;
						}
						else if (PWWrapper.CopyOutDocument(currDocGuid, true, PWWrapper.FetchDocumentFlags.CopiedOutFilename | PWWrapper.FetchDocumentFlags.DontSynchronize | PWWrapper.FetchDocumentFlags.OmitGuiQuery, ref sTargetFileNameToUse))
						{
						}

						// One archive per document, named by its GUID inside the export folder, so
						// documents with the same file name do not collide.
						string sOutputZipFile = Path.Combine(sCurrentExportFileName, currDocGuid.ToString() + ".zip");

						// When the dummy file is set, that same file is archived for every
						// document instead of a copy-out. When the copy-out leaves the name empty,
						// ZipFile still returns true and writes an archive without entries.
						if (ZipFile(sTargetFileNameToUse, sOutputZipFile))
						{
							// log and add the attribute data
							WriteAttributesToDataset (iCurrProjectId, iCurrDocumentId, ref dsLocalThread, ref sOutputZipFile, slProjsWithPW2, slProjectIdsToFilePaths, listProjectWiseUsersById, listWorkflowsById, listStatesById, listEnvironmentsById, false, sOutputZipFile, currDocGuid.ToString ());

						}
						else
						{
							// using the empty string as the filename means it will be treated as an abstract
							string sEmpty = string.Empty;

							// The failure path records the document as abstract, with no
							// ExportedZipFile, so CreateSqliteDatabase stores no blob for it.
							WriteAttributesToDataset(iCurrProjectId, iCurrDocumentId, ref dsLocalThread, ref sEmpty, slProjsWithPW2, slProjectIdsToFilePaths, listProjectWiseUsersById, listWorkflowsById, listStatesById, listEnvironmentsById, true, string.Empty, currDocGuid.ToString());

						}

						// we're done with it, delete it from local folder
						if (string.IsNullOrEmpty(sDummyFile))
						{ 
							// Only a copied-out file is removed. The dummy file is kept for the
							// next document, and File.Exists is false for an empty name, so
							// nothing is deleted then.
							if (File.Exists(sTargetFileNameToUse))
								File.Delete(sTargetFileNameToUse);
						}
					}

					// save after this file has been processed
					CreateSqliteDatabase(sMetadataFileName, dsLocalThread);
					// clear it all out so we don't run out of memory
					dsLocalThread.Clear();
					// Each document is written to SQLite as soon as it is processed, so memory
					// does not grow with the number of documents. The file receives one insert
					// batch per call.
					GC.Collect();
				}
				else
				{
					// Without a bound session, no API call is made for this document and nothing
					// is written for it.
					WriteLog("Error setting session in thread");

				}
			}
			catch (Exception x)
			{
				// Any exception, including cast and SQLite errors, ends this document's processing
				// without rethrowing, so the thread exits normally.
				WriteLog("Error: {0}\n{1}", x.Message, x.StackTrace);
			}
		}

		/// <summary>
		/// Adds one General_Documents_Table row for a document, plus its environment attribute rows
		/// and audit trail rows, into ds. Tables other than the documents table are created here on
		/// first use. It returns false only when an exception escapes; a document that cannot be
		/// selected is logged and still returns true with no rows added. The zip path goes in
		/// through both sTargetFileNameToUse and sOutputZipFile, and bIsAbstract decides whether
		/// FileSystemPath is filled.
		/// </summary>
		private static bool WriteAttributesToDataset (int iCurrProjectId, int iCurrDocumentId, ref System.Data.DataSet ds, ref string sTargetFileNameToUse, SortedList<int, string> slProjectsWithProjectWiseFolderPaths, SortedList<int, string> slProjectsToFilePaths, SortedList<int, ProjectWiseUser> listPWUsersById, SortedList<int, string> listWorkflowsById, SortedList<int, string> listStatesById, SortedList<int, string> listEnvironmentsById, bool bIsAbstract, string sOutputZipFile, string sDocumentGuid)
		{
			try
			{
				// add values to the file
				DataRow dr = ds.Tables["General_Documents_Table"].NewRow();

				// Indexing throws KeyNotFoundException for a project missing from the list. The
				// outer catch turns that into a false return before anything is added.
				string pwp = slProjectsWithProjectWiseFolderPaths[iCurrProjectId];
				// Only a result of 1 counts as selected. Every document getter below reads index 0
				// of this selection.
				if (1 == aaApi_SelectDocument(iCurrProjectId, iCurrDocumentId))
				{
					// TrimEnd plus one backslash gives exactly one separator. For example,
					// "Root\Sub\" and "Root\Sub" both become "Root\Sub\Doc" for a document named
					// "Doc".
					string sProjectWisePath = ((pwp.TrimEnd("\\".ToCharArray()) + "\\") + aaApi_GetDocumentStringProperty(DocumentProperty.Name, 0));
					dr["ProjectWisePath"] = sProjectWisePath;
					dr["Name"] = PWWrapper.aaApi_GetDocumentStringProperty(DocumentProperty.Name, 0);
					dr["FileName"] = aaApi_GetDocumentStringProperty (DocumentProperty.FileName, 0);
					// Empty for abstract documents, which is also what CreateSqliteDatabase checks
					// before storing any blob.
					dr["ExportedZipFile"] = sOutputZipFile;
					dr["OriginalDocumentGuid"] = sDocumentGuid;
					// Stored as 1 or 0 because the column is typed int and SQLite gets an int
					// column.
					dr["IsAbstract"] = bIsAbstract ? 1 : 0;
					string sFN = aaApi_GetDocumentStringProperty(DocumentProperty.FileName, 0);
					dr["Description"] = PWWrapper.aaApi_GetDocumentStringProperty(DocumentProperty.Description, 0);
					dr["ProjectWiseDocumentVersion"] = PWWrapper.aaApi_GetDocumentStringProperty(DocumentProperty.Version, 0);
					string sVersion = PWWrapper.aaApi_GetDocumentStringProperty(DocumentProperty.Version, 0);
					dr["VersionSequence"] = aaApi_GetDocumentNumericProperty(DocumentProperty.VersSequence, 0);
					int iVersionSeq = aaApi_GetDocumentNumericProperty(DocumentProperty.VersSequence, 0);
					// A document counts as active when its old-version flag reads 0, so each older
					// version of the same document gets 0.
					dr["IsActiveDocument"] = aaApi_GetDocumentNumericProperty(DocumentProperty.PW_DOC_PROP_IS_OLD_VERSION, 0) == 0 ? 1 : 0;
					// Left as DBNull for abstract documents. Otherwise it holds whatever the
					// caller passed by ref, which is the zip path in the export loops and the bare
					// file name in ExportDataset.
					if (!bIsAbstract)
						dr["FileSystemPath"] = sTargetFileNameToUse;

					dr["HasFinalStatus"] = aaApi_GetDocumentNumericProperty(DocumentProperty.IsFinal, 0);
					int iWorkflow = aaApi_GetDocumentNumericProperty(DocumentProperty.Workflow, 0);
					int iState = aaApi_GetDocumentNumericProperty(DocumentProperty.State, 0);
					int iCreateId = aaApi_GetDocumentNumericProperty(DocumentProperty.Creator, 0);
					int iUpdateId = aaApi_GetDocumentNumericProperty(DocumentProperty.Updater, 0);
					int iFileUpdateId = PWWrapper.aaApi_GetDocumentNumericProperty(DocumentProperty.FileUpdater, 0);
					// An id missing from a lookup leaves its column DBNull rather than failing.
					// The distinct-value passes later then see that null.
					if (listWorkflowsById.ContainsKey(iWorkflow))
						dr["Workflow"] = listWorkflowsById[iWorkflow];
					if (listStatesById.ContainsKey(iState))
						dr["State"] = listStatesById[iState];
					if (listPWUsersById.ContainsKey(iCreateId))
						dr["Creator"] = listPWUsersById[iCreateId].Name;
					if (listPWUsersById.ContainsKey(iUpdateId))
						dr["Updater"] = listPWUsersById[iUpdateId].Name;
					if (listPWUsersById.ContainsKey(iFileUpdateId))
						dr["FileUpdater"] = listPWUsersById[iFileUpdateId].Name;
					dr["CreateDate"] = aaApi_GetDocumentStringProperty(DocumentProperty.CreateTime, 0);
					dr["FileUpdateDate"] = aaApi_GetDocumentStringProperty(DocumentProperty.FileUpdateTime, 0);
					dr["UpdateDate"] = aaApi_GetDocumentStringProperty(DocumentProperty.UpdateTime, 0);

					int iEnvironmentId = 0, iEnvTableId = 0, iEnvColumnId = 0;

					// Reads the environment, table and column ids bound to the document's project.
					// When it returns false, the document gets no environment rows, but its audit
					// rows are still gathered.
					bool bHasEnvId = aaApi_GetEnvTableInfoByProject(iCurrProjectId, ref iEnvironmentId, ref iEnvTableId, ref iEnvColumnId);
					if (bHasEnvId)
					{
						// gets all objects in the environment attached to the document
						int iCount = 0;
						string sEnv = string.Empty;
						// The environment name doubles as the DataSet table name for that
						// environment's attribute rows.
						if (listEnvironmentsById.ContainsKey(iEnvironmentId))
						{
							sEnv = listEnvironmentsById[iEnvironmentId];
							dr["Environment"] = listEnvironmentsById[iEnvironmentId];
						}


						// The return value is the number of link-data rows for this document.
						// iCount receives the number of columns, and it bounds the column loops
						// below.
						int iEnvCount = aaApi_SelectLinkDataByObject(iEnvTableId, ObjectTypeForLinkData.ObjType_Document, iCurrProjectId, iCurrDocumentId, null, ref iCount, null);
						if (iEnvCount > 0)
						{
							// An environment id missing from the lookup gives an empty name, and
							// this document's link-data rows are then dropped.
							if (!string.IsNullOrEmpty(sEnv))
							{
								// The table is built from the columns of the first document that
								// uses this environment. Columns appearing only for later
								// documents are never added, and their values are skipped below.
								if (!ds.Tables.Contains(sEnv))
								{
									ds.Tables.Add(new DataTable(sEnv));
									ds.Tables[sEnv].Columns.Add(new DataColumn("ProjectWisePath", typeof(string)));
									ds.Tables[sEnv].Columns.Add(new DataColumn("ProjectWiseDocumentVersion", typeof(string)));
									ds.Tables[sEnv].Columns.Add(new DataColumn("OriginalDocumentGuid", typeof(string)));
									for (int i = 0; i < iCount; i++)
									{
										string sName = aaApi_GetLinkDataColumnStringProperty(LinkDataProperty.ColumnName, i);
										if (!ds.Tables[sEnv].Columns.Contains(sName))
											ds.Tables[sEnv].Columns.Add(sName, typeof(string));
									}
								}

								// One table row per link-data row j. Each row repeats the document
								// path, version and GUID, so the rows can be joined back to
								// General_Documents_Table.
								for (int j = 0; j < iEnvCount; j++)
								{
									DataRow drEnv = ds.Tables[sEnv].NewRow();
									drEnv["ProjectWisePath"] = dr["ProjectWisePath"];
									drEnv["ProjectWiseDocumentVersion"] = dr["ProjectWiseDocumentVersion"];
									drEnv["OriginalDocumentGuid"] = sDocumentGuid;

									{
										for (int i = 0; i < iCount; i++)
										{
											string sName = aaApi_GetLinkDataColumnStringProperty(LinkDataProperty.ColumnName, i);
											string sValue = aaApi_GetLinkDataColumnValue(j, i);
											// Columns with an empty name are skipped, as is any
											// column the table lacks (see the table creation
											// above).
											if (sName.Length > 0)
											{
												if (ds.Tables[sEnv].Columns.Contains(sName))
													drEnv[sName] = sValue;
											}
										}
									}
									ds.Tables[sEnv].Rows.Add(drEnv);
								}
							}
						}
					}

					// add the audit trail 
					if (!ds.Tables.Contains("General_AuditTrail"))
					{
						// Created once per DataSet, so later documents append to the same table.
						DataTable dtAT = new DataTable("General_AuditTrail"); ;
						dtAT.Columns.Add(new DataColumn("ProjectWisePath", typeof(string)));
						dtAT.Columns.Add(new DataColumn("ProjectWiseDocumentVersion", typeof(string)));
						dtAT.Columns.Add(new DataColumn("ActionType", typeof(string)));
						dtAT.Columns.Add(new DataColumn("ActionDate", typeof(string)));
						dtAT.Columns.Add(new DataColumn("User", typeof(string)));
						dtAT.Columns.Add(new DataColumn("Comments", typeof(string)));
						dtAT.Columns.Add(new DataColumn("Info", typeof(string)));
						dtAT.Columns.Add(new DataColumn("SaveItemName", typeof(string)));
						dtAT.Columns.Add(new DataColumn("SaveItemDesc", typeof(string)));
						dtAT.Columns.Add(new DataColumn("SaveUserName", typeof(string)));
						dtAT.Columns.Add(new DataColumn("SaveUserDesc", typeof(string)));
						ds.Tables.Add(dtAT);
					}

					// Always true after the block above. The audit query runs for every selected
					// document.
					if (ds.Tables.Contains("General_AuditTrail"))
					{
						DataTable dtAudit = ds.Tables["General_AuditTrail"];

						// The same GUID string as OriginalDocumentGuid, used here to match rows by
						// document GUID.
						string sDocumentGUID = GetGuidStringFromIds(iCurrProjectId, iCurrDocumentId);

						// Reads the document's audit records through the v_dms_audt_psexport view,
						// newest first, limited to object types below 10000. The view must exist
						// first, and each export method creates it before searching. The thread
						// method depends on its caller having done so.
						string sSql = string.Format("select d.o_itemname,d.o_version,a.o_objtype,a.o_objguid,a.o_objno,a.o_action,a.o_userno,a.o_acttime,a.o_comments,a.o_numparam1,a.o_numparam2,a.o_textparam,a.o_guidparam,a.o_username,a.o_userdesc,a.o_itemdesc from v_dms_audt_psexport a,dms_doc d where a.o_objtype < 10000 and d.o_docguid = a.o_objguid AND d.o_docguid = '{0}' order by a.o_acttime desc", sDocumentGUID);

						DataTable dt = CreateDataTableFromSQLSelect(sSql, "AuditTrail");

						if (dt.Rows.Count > 0)
						{
							try
							{
								// An exception on any row ends the loop for this document. Rows
								// already added stay, and the document row is still added
								// afterwards.
								foreach (DataRow row in dt.Rows)
								{
									DataRow newAuditRow = dtAudit.NewRow ();
									newAuditRow["ProjectWisePath"] = sProjectWisePath;
									newAuditRow["ProjectWiseDocumentVersion"] = sVersion;

									newAuditRow["SaveItemName"] = row["o_itemname"].ToString();
									newAuditRow["SaveItemDesc"] = row["o_itemdesc"].ToString();
									newAuditRow["SaveUserName"] = row["o_username"].ToString();
									newAuditRow["SaveUserDesc"] = row["o_userdesc"].ToString();

									// The unboxing casts require these columns to arrive as Int32.
									// Any other type throws InvalidCastException into the catch
									// below.
									newAuditRow["ActionType"] = GetAuditTrailAction ((int) row["o_action"]);
									
									DateTime dtme = DateTime.Now;
									// ActionDate stays DBNull when the stored time does not parse.
									// When it does parse, it is written in the sortable yyyy-MM-dd
									// HH:mm:ss form.
									if (DateTime.TryParse(row["o_acttime"].ToString(), out dtme))
										newAuditRow["ActionDate"] = dtme.ToString("yyyy-MM-dd HH:mm:ss");

									if (listPWUsersById.ContainsKey((int)row["o_userno"]))
									{
										newAuditRow["User"] = listPWUsersById[(int)row["o_userno"]].Name;
									}

									// Comments is copied as the raw value, so a database null
									// stays DBNull.
									newAuditRow["Comments"] = row["o_comments"];
									// For a state change, Info is set only when both state ids are
									// in the lookup, and it reads "Old --> New". With either id
									// unknown, Info stays empty.
									if (((int) row["o_action"]) == 1012) // changed state
									{
										if (listStatesById.ContainsKey((int)row["o_numparam1"]) && listStatesById.ContainsKey ((int) row["o_numparam2"]))
                                        {
											newAuditRow["Info"] = string.Format("{0} --> {1}", listStatesById[(int)row["o_numparam1"]], listStatesById[(int)row["o_numparam2"]]);
										}
									}
									else if (((int) row["o_action"]) == 1001) // created
                                    {
                                        try
										{
											Guid placeGuid = new Guid();
											// The GUID parameter is resolved as a folder. An
											// unparsable value, or a failed select, leaves Info
											// empty, and the empty catch keeps errors from ending
											// the audit loop.
											if (Guid.TryParse(row["o_guidparam"].ToString(), out placeGuid))
											{
												if (1 == PWWrapper.aaApi_GUIDSelectProject(ref placeGuid))
												{
													newAuditRow["Info"] = string.Format("In folder '{0}'", PWWrapper.GetProjectNamePath2(aaApi_GetProjectId(0)));
												}
											}
										}
										catch
										{

										}

									}
									else if (((int) row["o_action"]) == 1007) // checked in
                                    {
										// Only this one numeric parameter value yields the "File
										// not changed" text. Every other check-in leaves Info
										// empty.
										if ( ((int) row["o_numparam1"]) == 268435472)
                                        {
											newAuditRow["Info"] = "File not changed";
                                        }
									}
									else if (((int)row["o_action"]) == 1003) // attribute update
									{
										// For attribute updates, o_numparam2 values 1, 2 and 3
										// give the sheet texts. Any other value leaves Info empty.
										if (((int)row["o_numparam2"]) == 1)
										{
											newAuditRow["Info"] = "New sheet";
										}
										else if (((int)row["o_numparam2"]) == 2)
										{
											newAuditRow["Info"] = "Sheet modified";
										}
										else if (((int)row["o_numparam2"]) == 3) // deleted attributes
										{
											newAuditRow["Info"] = "Sheet deleted";
										}

									}
									else
                                    {
										// Actions without a case above take their Info from the
										// free text parameter.
										newAuditRow["Info"] = row["o_textparam"];
                                    }

									dtAudit.Rows.Add(newAuditRow);
								}
							}
							catch (Exception x)
							{
								WriteLog("Error: {0}\n{1}", x.Message, x.StackTrace);
							}
						}
					}

					// Added last, after the environment and audit rows. The primary key on path
					// and version makes Rows.Add throw ConstraintException for a repeated pair,
					// and the catch then returns false while the rows already added for this
					// document remain.
					ds.Tables["General_Documents_Table"].Rows.Add(dr);

				}
				else
				{
					WriteLog("Could not select document.");
				}
				// Reached both after a successful add and after the not-selected log, so true does
				// not prove a row was written.
				return true;
			}
			catch (Exception x)
			{
				WriteLog (x.Message);
				WriteLog (x.StackTrace);

            }
			// Reached only through the catch, after the message and stack trace have been logged
			// separately.
			return false;
		}

		/// <summary>
		/// Split a large file into chunks
		/// </summary>
		/// <param name="inputFile">path and filename </param>
		/// <param name="chunkSize">this is in bytes</param>
		/// <returns>List if file names since a single file can produce a variable number of chunks</returns>
		public static List<string> SplitFile(string inputFile, int chunkSize)
		{
			List<string> listChunkFilePaths = new List<string>();
			try
            {

				FileInfo fileinfo = new FileInfo(inputFile);
				// The comparison is strict. A file of exactly chunkSize bytes is copied into a
				// single part named input.0 rather than returned as it is.
				if (fileinfo.Length < chunkSize)
				{
					listChunkFilePaths.Add(inputFile);
				}
				else
				{
					// The copy buffer holds 20480 bytes. Each read asks for no more than what
					// remains of the current chunk, so chunk boundaries land exactly on chunkSize.
					const int BUFFER_SIZE = 4096 * 5; 
					byte[] buffer = new byte[BUFFER_SIZE];

					using (Stream input = File.OpenRead(inputFile))
					{
						int index = 0;
						// Example: a 120 MB file with 50 MB chunks produces .0 and .1 of 50 MB
						// each and .2 of 20 MB. The parts are returned in order.
						while (input.Position < input.Length)
						{
							string file = inputFile + "." + index.ToString();
							using (Stream output = File.Create(file))
							{
								int remaining = chunkSize;
								int bytesRead;
								while (remaining > 0 && (bytesRead = input.Read(buffer, 0, Math.Min(remaining, BUFFER_SIZE))) > 0)
								{
									output.Write(buffer, 0, bytesRead);
									remaining -= bytesRead;
								}
							}
							// A part is listed only after its output stream has closed, so a
							// listed part is complete on disk.
							listChunkFilePaths.Add(file);
							index++;
						}
					}
				}
			}
			catch (Exception ex)
            {
				// On an I/O error the parts produced so far are returned. The caller cannot tell
				// this from a complete split.
				WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            }

			return listChunkFilePaths;
		}
		/// <summary>
		/// Writes one source file into a new zip at best compression, as a single entry named by
		/// the file name without its folder. It returns true whenever the archive is created and
		/// closed without an exception, including when no entry was written.
		/// </summary>
		private static bool ZipFile(string sCopiedOutFile, string sTargetZipFile)
		{
			bool ret = false;

			try
			{
				using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(sTargetZipFile)))
				{
					zipStream.SetLevel(9); //0 - store only to 9 - means best compression

					byte[] buffer = new byte[4096];

					string sSanWithPath = sCopiedOutFile;
					string sFileOnly = Path.GetFileName(sCopiedOutFile);

					// An empty source name skips the entry entirely. The archive is still finished
					// with no entries and the method returns true.
					if (!string.IsNullOrEmpty(sSanWithPath))
					{

						ZipEntry entry = new ZipEntry(sFileOnly);
						bool bPutInEntry = false;
						try
						{
							// The entry is added only while the stream's reported Length is below
							// this limit. If the check throws or fails, the archive is finished
							// without an entry and the method still returns true.
							if (zipStream.Length < 650000000)
							{
								zipStream.PutNextEntry(entry);
								bPutInEntry = true;
							}
						}
                        catch (Exception ex)
                        {
							System.Diagnostics.Debug.WriteLine(ex.Message);
							System.Diagnostics.Debug.WriteLine(ex.StackTrace);
						}
						// May not work - will just write out empty file
						if (bPutInEntry)
						{
							// Copies the source in 4096-byte blocks. A missing or locked source
							// throws out of the using block, and the outer catch then returns
							// false.
							using (FileStream fs = File.OpenRead(sSanWithPath))
							{
								int sourceBytes;
								do
								{
									sourceBytes = fs.Read(buffer, 0, buffer.Length);
									zipStream.Write(buffer, 0, sourceBytes);
								} while (sourceBytes > 0);
							}
						}
					}

					// Finish writes the central directory. Without it, the zip file would not be
					// readable.
					zipStream.Finish();
					zipStream.Close();
				}
				ret = true;
			}
			catch (Exception ex)
			{
				WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
			}

			return ret;
		}

		/// <summary>
		/// Returns the first public property value of an object as a string. The export methods use
		/// it to unwrap the single-property anonymous objects produced by Distinct, so new {
		/// Creator = "user1" } gives "user1". A null object, a null value, or an object with no
		/// properties (First throws, the catch handles it) gives an empty string.
		/// </summary>
		public static string GetDefaultProperty(object a)
		{
			if (a == null)
				return string.Empty;
			try
			{
				var type = a.GetType();
				var properties = type.GetProperties();

				// The property getter runs twice, once for the null test and once for ToString.
				// For anonymous-type properties this reads the same stored value both times.
				return properties.Select(x => x.GetValue(a, null)).First() != null ? properties.Select(x => x.GetValue(a, null)).First().ToString() : string.Empty;
			}
			catch
            {
				return string.Empty;
            }
		}
		/// <summary>
		/// Maps an attribute data type code to a .NET type name for the PropertyType column. Binary
		/// and Int32 both give System.Int32, the float and double codes give System.Double, the
		/// date codes give System.DateTime, and every other code gives System.String.
		/// </summary>
		private static string GetTypeString(int iType)
        {
			string sRet = "System.String";
			switch ((ODSAttributeDataType)iType)
			{
				case ODSAttributeDataType.ODSAttrDataType_Binary:
				case ODSAttributeDataType.ODSAttrDataType_Int32:
					sRet = "System.Int32";
					break;
				case ODSAttributeDataType.ODSAttrDataType_Float:
				case ODSAttributeDataType.ODSAttrDataType_Double:
					sRet = "System.Double";
					break;
				case ODSAttributeDataType.ODSAttrDataType_DateTime:
				case ODSAttributeDataType.ODSAttrDataType_Date:
					sRet = "System.DateTime";
					break;
			}

			return sRet;
		}

		/// <summary>
		/// Maps a .NET type name to a numeric type id, for example "System.Double" to 3. Any name
		/// without a case, including "System.String", gives 5.
		/// </summary>
		public static int GetTypeId(string sType)
        {
			int iRet = 5; // string
			switch (sType)
            {
				case "System.Int32":
					iRet = 2;
					break;
				case "System.Double":
					iRet = 3;
					break;
				case "System.DateTime":
					iRet = 9;
					break;
			}

			return iRet;
        }
		/// <summary>
		/// Adds one General_ProjectTypes row for a project class and one General_ProjectProperties
		/// row for each attribute that can be read. A class name that cannot be found, or class
		/// properties that cannot be read, adds nothing at all. The class row is added after the
		/// attribute loop, so its key and business key names are already known.
		/// </summary>
		private static void AddProjectTypeToDefinitionsTable(string sClassName, int iClassId, ref DataTable dt, ref DataTable dtProps)
        {
			IntPtr classPtr = aaOApi_FindClassPtrByName(sClassName);
			if (classPtr != IntPtr.Zero)
			{
				int keyAttrId = 0;
				StringBuilder classname = new StringBuilder(256);
				StringBuilder desc = new StringBuilder(256);
				StringBuilder tablename = new StringBuilder(256);
				StringBuilder sequencename = new StringBuilder(256);
				StringBuilder cataloguename = new StringBuilder(256);
				StringBuilder classclassification = new StringBuilder(256);
				int classnamelen = 0;
				int desclen = 0;
				int idscount = 0;
				int idsflags = 0;
				int class_id = 0;

				// On failure the method returns before any row is added, so the properties table
				// also stays unchanged for this class.
				if (!aaOApi_GetClassProps(classPtr, ref class_id, classname, ref classnamelen, desc, ref desclen, ref keyAttrId, ref idscount, tablename, sequencename, cataloguename, ref idsflags, classclassification))
				{
					return;
				}

				DataRow cdr = dt.NewRow();

				cdr["ProjectType"] = sClassName;
				cdr["ClassDescription"] = desc.ToString();
				cdr["ClassTableName"] = tablename.ToString();
				cdr["ClassSequenceName"] = sequencename.ToString();
				cdr["ClassCatalogName"] = cataloguename.ToString();

				string consumingAttrKey = string.Empty;
				string consumingAttrBusinessKey = string.Empty;
				// The count bounds the attribute index loop. The key attribute id filled by
				// GetClassProps above and the business key id read next are compared against each
				// attribute id in the loop.
				int numAttributes = aaOApi_GetClassAttrCount(classPtr, true);
				int businessKeyId = PWWrapper.aaOApi_ClassGetBusinessKeyAttrId(classPtr);

				for (int i = 0; i < numAttributes; i++)
				{
					int attrid = 0;
					int displayorder = 0;
					int attrflags = 0;
					// An attribute whose id, pointer or common properties cannot be read is
					// skipped with continue. It then gets no property row and cannot become the
					// key name.
					if (!aaOApi_GetClassAttributes(classPtr, 0, i, ref attrid, ref displayorder, ref attrflags))
					{
						continue;
					}

					IntPtr attrPtr = IntPtr.Zero;
					if (!aaOApi_FindAttribute(ref attrPtr, attrid))
						continue;

					StringBuilder name = new StringBuilder(256);
					StringBuilder desc2 = new StringBuilder(256);
					int structure_id = 0;
					int attrDataType = 0;
					int length = 0;

					if (!aaOApi_GetAttributeCmnProps(attrPtr, ref attrid, name, desc2, ref structure_id, ref attrDataType, ref length))
						continue;

					StringBuilder display = new StringBuilder(256);
					// The display label and the column name are read into fixed 256-character
					// buffers, and the return values are not checked, so a failed read leaves an
					// empty string.
					aaOApi_GetAttributeStringProperty(attrPtr, ODSAttributeProperty.AttrDisplay, display, display.Capacity);
					StringBuilder colname = new StringBuilder(256);
					aaOApi_GetAttributeStringProperty(attrPtr, ODSAttributeProperty.AttrColumn, colname, colname.Capacity);

					DataRow cdrProp = dtProps.NewRow();
					cdrProp["ProjectType"] = sClassName;
					cdrProp["PropertyName"] = name.ToString();
					cdrProp["PropertyDesc"] = desc2.ToString();
					cdrProp["PropertyColumn"] = colname.ToString();
					cdrProp["PropertyLabel"] = display.ToString();
					cdrProp["PropertyType"] = GetTypeString (attrDataType);

					cdrProp["PropertyLength"] = length;

					dtProps.Rows.Add(cdrProp);

					// Both key names stay empty when no readable attribute matches, and the class
					// row is then written with empty key columns.
					if (attrid == keyAttrId)
					{
						consumingAttrKey = name.ToString();
					}
					if (attrid == businessKeyId)
                    {
						consumingAttrBusinessKey = name.ToString();
                    }
				}

				cdr["ClassKeyName"] = consumingAttrKey;
				cdr["ClassBusinessKeyName"] = consumingAttrBusinessKey;

				dt.Rows.Add(cdr);
			}
        }

		/// <summary>
		/// Exports the documents found by a saved search, by a folder path, or by a search from
		/// folder 0, into a new folder of zip files named by GUID plus one SQLite file. All rows
		/// stay in memory until one final CreateSqliteDatabase call. The metadata file path is
		/// returned through sCurrentOutputFileName, and the return value is the number of search
		/// rows, or 0 when the connection check or folder lookup fails.
		/// </summary>
		public static int ExportMethod(string sLocalFolder, string sProjectWisePath, string sSearchName, string sOutputMetatdataFileName, string sDummyFile, ref string sCurrentOutputFileName)
		{
			int ret = 0;
			try
			{
				if (!CheckConnectionAndWorkingFolder())
					return 0;

				// A fresh GUID names both the zip folder and the default SQLite file, so repeated
				// runs into the same local folder do not mix their archives.
				string sOutputFolder = Guid.NewGuid().ToString();

				// save zip files in this folder
				string sCurrentExportFileName = Path.Combine(sLocalFolder, sOutputFolder);
				Directory.CreateDirectory(sCurrentExportFileName);

				// save metadata in this folder
				string sMetadataFileName = Path.Combine(sLocalFolder, sOutputFolder + ".sqlite");
				// Only the file name part of the override is kept, and it is placed in
				// sLocalFolder. For example, an override of "D:\x\meta.sqlite" becomes
				// sLocalFolder\meta.sqlite.
				if (!string.IsNullOrEmpty(sOutputMetatdataFileName))
					sMetadataFileName = Path.Combine(sLocalFolder, Path.GetFileName(sOutputMetatdataFileName));

				// Set before the search runs, so after an early return the caller still gets a
				// path, even though no file may exist there.
				sCurrentOutputFileName = sMetadataFileName;

				SortedList<int, string> slProjsWithPW = new SortedList<int, string>();
				SortedList<int, string> slProjectIdsToFilePaths = new SortedList<int, string>();

				#region Attempt to create a view using a prefix PsExport. e.g PsExport_dms_audt", etc.

				StringBuilder sbPrefix = new StringBuilder(256);
				int szPrefix = sbPrefix.Capacity;
				// The prefix setting is read into sbPrefix. Its boolean result is not used; only
				// the builder's length decides the branch below.
				if (aaApi_GetStringSetting(PWWrapper.DatasourceGenericSettings.DBObjNamePrefix, sbPrefix, ref szPrefix))
				{
				}

				string sViewSql = "create view v_dms_audt_psexport as select * from dms_audt";

				if (sbPrefix.Length > 0)
				{
					// The prefix is used as a table name. If counting its rows returns a single
					// one-column row, the view unions that table with dms_audt.
					DataTable dtTableExist = CreateDataTableFromSQLSelect(string.Format("select count(*) from {0}", sbPrefix.ToString()), sbPrefix.ToString());
					if (dtTableExist.Columns.Count == 1 && dtTableExist.Rows.Count == 1)
						sViewSql = string.Format("create view v_dms_audt_psexport as select * from dms_audt union select * from {0}", sbPrefix.ToString());
				}

				// The drop's result is not checked. A missing view does not prevent the create,
				// and an existing view is replaced with the current definition.
				aaApi_ExecuteSqlStatement("drop view v_dms_audt_psexport");
				aaApi_ExecuteSqlStatement(sViewSql);

				#endregion

				DataTable dtSearchResults = new DataTable();

				int iFolderId = 0;
				string sProjectNamePath = string.Empty;

				// The saved search takes priority over the folder path. With neither given, the
				// search runs from folder 0.
				if ( ! string.IsNullOrEmpty (sSearchName))
                {
					dtSearchResults = PWSearch.SearchForDocumentsByQueryNameMinMemory(sSearchName, false);
					WriteLog("Found {0} files in ProjectWise with search '{1}'", dtSearchResults.Rows.Count, sSearchName);
				}
				else if (!string.IsNullOrEmpty(sProjectWisePath))
				{

					// An unresolved path returns 0 here, after the zip folder has already been
					// created.
					iFolderId = GetProjectNoFromPath(sProjectWisePath);
					if (iFolderId <= 0)
					{
						WriteLog("Could not evaluate '{0}'", sProjectWisePath);
						return 0;
					}
					dtSearchResults = PWSearch.SearchForDocumentsMinMemory(iFolderId, true, string.Empty, false, false, false, string.Empty, string.Empty, string.Empty, false, 0, new SortedList<string, string>(), false);
					sProjectNamePath = GetProjectNamePath2(iFolderId);
				}
				else
                {
					dtSearchResults = PWSearch.SearchForDocumentsMinMemory(0, true, string.Empty, false, false, false, string.Empty, string.Empty, string.Empty, false, 0, new SortedList<string, string>(), false);

				}


				DataSet ds = new DataSet();

				DataTable dtGenDocs = new DataTable("General_Documents_Table"); ;
				dtGenDocs.Columns.Add(new DataColumn("ProjectWisePath", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("FileSystemPath", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("Name", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("FileName", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("Description", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("ProjectWiseDocumentVersion", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("VersionSequence", typeof(int)));
				dtGenDocs.Columns.Add(new DataColumn("Creator", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("CreateDate", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("Updater", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("UpdateDate", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("FileUpdater", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("FileUpdateDate", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("Workflow", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("State", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("Environment", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("IsAbstract", typeof(int)));
				dtGenDocs.Columns.Add(new DataColumn("HasFinalStatus", typeof(int)));
				dtGenDocs.Columns.Add(new DataColumn("IsActiveDocument", typeof(int)));
				dtGenDocs.Columns.Add(new DataColumn("ExportedZipFile", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("OriginalDocumentGuid", typeof(string)));

				// The primary key on path and version makes a repeated pair fail in
				// WriteAttributesToDataset (see there).
				DataColumn[] pkColumns = new DataColumn[2];
				pkColumns[0] = dtGenDocs.Columns["ProjectWisePath"];
				pkColumns[1] = dtGenDocs.Columns["ProjectWiseDocumentVersion"];

				dtGenDocs.PrimaryKey = pkColumns;

				ds.Tables.Add(dtGenDocs);


				// The lookups are loaded once, before the loop, and every document resolves its
				// ids against them.
				SortedList<int, PWWrapper.ProjectWiseUser> listPWUsersById = GetUsersById();
				SortedList<int, string> listWorkflowsById = GetWorkflowsById();
				SortedList<int, string> listStatesById = GetStatesById();
				SortedList<int, string> listEnvironmentsById = GetEnvironmentsById();

				int iSearchCount = dtSearchResults.Rows.Count;
				int iNotypeRecCounter = 0;


				// Each document has its own try, so one failure is logged and the loop moves on to
				// the next document.
				foreach (DataRow dr in dtSearchResults.Rows)
				{
					try
					{

						int iCurrProjectId = (int)dr["ProjectId"];
						int iCurrDocumentId = (int)dr["DocumentId"];

						string sTargetFileNameToUse = string.Empty;

						StringBuilder sbDocFullPathAndFileName = new StringBuilder(256);
						bool bNoFile = !aaApi_GetDocumentFileName(iCurrProjectId, iCurrDocumentId, sbDocFullPathAndFileName, sbDocFullPathAndFileName.Capacity);

						string sCurrentProjectFolderPath = string.Empty;
						// Folder paths are cached by project id before WriteAttributesToDataset
						// runs, because that method indexes this list directly.
						if (!slProjsWithPW.ContainsKey(iCurrProjectId))
						{
							sCurrentProjectFolderPath = PWWrapper.GetProjectNamePath2(iCurrProjectId);
							slProjsWithPW.Add(iCurrProjectId, sCurrentProjectFolderPath);

						}
						else
						{
							sCurrentProjectFolderPath = slProjsWithPW[iCurrProjectId];
						}

						Guid currDocGuid = new Guid(GetGuidStringFromIds(iCurrProjectId, iCurrDocumentId));
						if (bNoFile)
						{
							// log and add the attribute data
							WriteAttributesToDataset (iCurrProjectId, iCurrDocumentId, ref ds, ref sTargetFileNameToUse, slProjsWithPW, slProjectIdsToFilePaths, listPWUsersById, listWorkflowsById, listStatesById, listEnvironmentsById, true, string.Empty, currDocGuid.ToString ());
						}
						else
						{
							// need to get the file from PW
							if (!string.IsNullOrEmpty(sDummyFile))
							{
								// straight copy
								sTargetFileNameToUse = sDummyFile;
							}
							else if (PWWrapper.CopyOutDocument(currDocGuid, true, PWWrapper.FetchDocumentFlags.CopiedOutFilename | PWWrapper.FetchDocumentFlags.DontSynchronize | PWWrapper.FetchDocumentFlags.OmitGuiQuery, ref sTargetFileNameToUse))
							{
							}

							// The archive path is built twice, here and inside the branch, and
							// both build the same GUID-named path.
							if (ZipFile(sTargetFileNameToUse, Path.Combine(sCurrentExportFileName, currDocGuid.ToString() + ".zip")))
							{
								// log and add the attribute data
								string sOutputZipFile = Path.Combine(sCurrentExportFileName, currDocGuid.ToString() + ".zip");

								WriteAttributesToDataset (iCurrProjectId, iCurrDocumentId, ref ds, ref sOutputZipFile, slProjsWithPW, slProjectIdsToFilePaths, listPWUsersById, listWorkflowsById, listStatesById, listEnvironmentsById, false, sOutputZipFile, currDocGuid.ToString ());
							}
							else
							{
								// using the empty string as the filename means it will be treated as an abstract
								string sTarg = string.Empty;
								WriteAttributesToDataset (iCurrProjectId, iCurrDocumentId, ref ds, ref sTarg, slProjsWithPW, slProjectIdsToFilePaths, listPWUsersById, listWorkflowsById, listStatesById, listEnvironmentsById, true, string.Empty, currDocGuid.ToString ());

							}

							// we're done with it, delete it from local folder
							if (string.IsNullOrEmpty(sDummyFile))
							{
								// The copied-out file is deleted whether or not zipping succeeded.
								// The dummy file is never deleted here.
								if (File.Exists(sTargetFileNameToUse))
									File.Delete(sTargetFileNameToUse);
							}
						}
					}
					catch (Exception x)
                    {
						WriteLog("Error: {0}\n{1}", x.Message, x.StackTrace);
                    }
				}

				#region Extract Rich Project Info from found project list


				// Collects the rich projects owning the visited folders. Duplicates are dropped,
				// so several folders under one rich project produce one entry.
				SortedList<int, string> slFoundRichProjectsToNames = new SortedList<int, string>();
                foreach (KeyValuePair<int, string> kvp in slProjsWithPW)
                {
					int iRichProjId = PWWrapper.GetRichProjectId(kvp.Key);
					if (iRichProjId > 0)
                    {
						if (!slFoundRichProjectsToNames.ContainsKey(iRichProjId))
							slFoundRichProjectsToNames.Add(iRichProjId, PWWrapper.GetProjectNamePath2(iRichProjId));
					}
				}

				WriteLog("Found {0} rich projects.", slFoundRichProjectsToNames.Count);

				SortedList<int, string> slClassIdToName = new SortedList<int, string>();

				DataTable dtRichProjects = new DataTable("General_RichProjects");
				dtRichProjects.Columns.Add(new DataColumn("ProjectPath", System.Type.GetType("System.String")));
				dtRichProjects.Columns.Add(new DataColumn ("FolderName", System.Type.GetType ("System.String")));
				dtRichProjects.Columns.Add(new DataColumn("FolderDescription", System.Type.GetType("System.String")));
				dtRichProjects.Columns.Add(new DataColumn("ProjectType", System.Type.GetType("System.String")));

				DataTable dtRichProjectProperties = new DataTable("General_RichProjectProperties");
				dtRichProjectProperties.Columns.Add(new DataColumn("ProjectPath", System.Type.GetType("System.String")));
				dtRichProjectProperties.Columns.Add(new DataColumn("ProjectPropertyName", System.Type.GetType("System.String")));
				dtRichProjectProperties.Columns.Add(new DataColumn("ProjectPropertyValue", System.Type.GetType("System.String")));

				// Each rich project is selected and read at index 0. A failed select skips that
				// project without a log entry.
				foreach (int iRichProjId in slFoundRichProjectsToNames.Keys)
				{
					// select the project
					if (1 == aaApi_SelectProject(iRichProjId))
					{
						int iClassId = aaApi_GetProjectNumericProperty(ProjectProperty.ProjClassId, 0);
						string sLongName = aaApi_GetProjectStringProperty(ProjectProperty.ProjLongName, 0);
						string sFolderDesc = aaApi_GetProjectStringProperty(ProjectProperty.ProjDesc, 0);

						// The class id to name map is filled even when the name is empty. Such
						// classes are still passed to AddProjectTypeToDefinitionsTable later,
						// which adds nothing when the class cannot be found.
						string sClassName = GetClassNameFromClassId(iClassId);
						if ( ! slClassIdToName.ContainsKey (iClassId))
							slClassIdToName.Add(iClassId, sClassName);

						string sPath = GetProjectNamePath2(iRichProjId);

						if (!string.IsNullOrEmpty(sClassName))
						{
							SortedList<string, string> listProperties = PWWrapper.GetProjectPropertyValuesInList(iRichProjId);
							// A rich project with no property values gets neither a
							// General_RichProjects row nor property rows.
							if (listProperties.Count > 0)
							{
								DataRow drRichProj = dtRichProjects.NewRow();
								drRichProj["FolderName"] = sLongName;
								drRichProj["FolderDescription"] = sFolderDesc;
								drRichProj["ProjectPath"] = sPath;
								drRichProj["ProjectType"] = sClassName;
								dtRichProjects.Rows.Add(drRichProj);

								foreach (KeyValuePair<string, string> kptype in listProperties)
								{
									DataRow drProp = dtRichProjectProperties.NewRow();
									drProp["ProjectPath"] = sPath;
									drProp["ProjectPropertyName"] = kptype.Key;
									drProp["ProjectPropertyValue"] = kptype.Value;
									dtRichProjectProperties.Rows.Add(drProp);
								}
							}
						}
					}
				}
				ds.Tables.Add(dtRichProjects);
				ds.Tables.Add(dtRichProjectProperties);


				DataTable dtProjectClasses = new DataTable("General_ProjectTypes");
				dtProjectClasses.Columns.Add(new DataColumn("ProjectType", typeof(string)));
				dtProjectClasses.Columns.Add(new DataColumn("ClassDescription", typeof(string)));
				dtProjectClasses.Columns.Add(new DataColumn("ClassTableName", typeof(string)));
				dtProjectClasses.Columns.Add(new DataColumn("ClassSequenceName", typeof(string)));
				dtProjectClasses.Columns.Add(new DataColumn("ClassCatalogName", typeof(string)));
				dtProjectClasses.Columns.Add(new DataColumn("ClassKeyName", typeof(string)));
				dtProjectClasses.Columns.Add(new DataColumn("ClassBusinessKeyName", typeof(string)));

				DataTable dtProjectProperties = new DataTable("General_ProjectProperties");
				dtProjectProperties.Columns.Add(new DataColumn("ProjectType", typeof(string)));
				dtProjectProperties.Columns.Add(new DataColumn("PropertyName", typeof(string)));
				dtProjectProperties.Columns.Add(new DataColumn("PropertyDesc", typeof(string)));
				dtProjectProperties.Columns.Add(new DataColumn("PropertyLabel", typeof(string)));
				dtProjectProperties.Columns.Add(new DataColumn("PropertyColumn", typeof(string)));
				dtProjectProperties.Columns.Add(new DataColumn("PropertyType", typeof(string)));
				dtProjectProperties.Columns.Add(new DataColumn("PropertyLength", typeof(int)));

				foreach (KeyValuePair<int,string> kvp in slClassIdToName)
                {
					AddProjectTypeToDefinitionsTable (kvp.Value, kvp.Key, ref dtProjectClasses, ref dtProjectProperties);
                }

				ds.Tables.Add(dtProjectClasses);
				ds.Tables.Add(dtProjectProperties);


				#endregion

				#region Get Unique Users

				// Distinct on anonymous objects compares by value, so each creator name appears
				// once. Rows with no creator give one null entry, which GetDefaultProperty turns
				// into an empty key.
				var distinctCreator = (from r in ds.Tables["General_Documents_Table"].AsEnumerable() select new { Creator = r.Field<string>("Creator") }).Distinct();
				WriteLog("Found {0} distinct creators.", distinctCreator.Count ());
				// The list ignores case, so names that differ only in case from the three distinct
				// passes merge into one key.
				SortedList<string, string> slUsers = new SortedList<string, string>(StringComparer.CurrentCultureIgnoreCase);
                foreach (var s in distinctCreator)
                {
					string sToUse = GetDefaultProperty(s);
					if (!slUsers.ContainsKey(sToUse))
						slUsers.Add(sToUse, sToUse);
				}

				var distinctUpdater = (from r in ds.Tables["General_Documents_Table"].AsEnumerable() select new { Updater = r.Field<string>("Updater") }).Distinct();
				WriteLog("Found {0} distinct updaters.", distinctUpdater.Count ());
				foreach (var s in distinctUpdater)
				{
					string sToUse = GetDefaultProperty(s);
					if (!slUsers.ContainsKey(sToUse))
						slUsers.Add(sToUse, sToUse);
				}

				var distinctFileUpdater = (from r in ds.Tables["General_Documents_Table"].AsEnumerable() select new { FileUpdater = r.Field<string>("FileUpdater") }).Distinct();
				WriteLog("Found {0} distinct file updaters.", distinctFileUpdater.Count ());
				foreach (var s in distinctFileUpdater)
				{
					string sToUse = GetDefaultProperty(s);
					if (!slUsers.ContainsKey(sToUse))
						slUsers.Add(sToUse, sToUse);

				}

				DataTable dtUsers = new DataTable("General_Users");
				dtUsers.Columns.Add(new DataColumn("UserName", typeof(string)));
				dtUsers.Columns.Add(new DataColumn("UserDescription", typeof(string)));
				dtUsers.Columns.Add(new DataColumn("UserDomain", typeof(string)));
				dtUsers.Columns.Add(new DataColumn("UserEmail", typeof(string)));
				dtUsers.Columns.Add(new DataColumn ("UserType", typeof (string)));

				// Only names found in the user list by name produce a General_Users row. The empty
				// key from unknown ids adds nothing unless a user has an empty name.
				SortedList<string, PWWrapper.ProjectWiseUser> listPWUsersByName = PWWrapper.GetUsersByName();
                foreach (string s in slUsers.Keys)
                {
					if (listPWUsersByName.ContainsKey(s))
                    {
						DataRow dr = dtUsers.NewRow();
						dr["UserName"] = listPWUsersByName[s].Name;
						dr["UserDescription"] = listPWUsersByName[s].Description;
						dr["UserDomain"] = listPWUsersByName[s].SecurityProvider;
						dr["UserEmail"] = listPWUsersByName[s].EMail;
						dr["UserType"] = listPWUsersByName[s].UserType;
						dtUsers.Rows.Add(dr);
					}
                }
				ds.Tables.Add(dtUsers);

				#endregion

				#region Get Unique Workflows and States

				var distinctWorkflows = (from r in ds.Tables["General_Documents_Table"].AsEnumerable() select new { Workflow = r.Field<string>("Workflow") }).Distinct();
				WriteLog("Found {0} distinct workflows.", distinctWorkflows.Count ());

				DataTable dtWfs = new DataTable("General_Workflows");
				dtWfs.Columns.Add(new DataColumn("Workflow", System.Type.GetType("System.String")));
				dtWfs.Columns.Add(new DataColumn("State", System.Type.GetType("System.String")));
				dtWfs.Columns.Add(new DataColumn("StateIndex", typeof(int)));

				foreach (var sWorkflow in distinctWorkflows)
                {
					// Empty workflow names are skipped. Each named workflow gets one row per
					// state, with StateIndex counting from 0 in link order.
					string sToUse = GetDefaultProperty(sWorkflow);
					if (!string.IsNullOrEmpty(sToUse))
                    {
						List<PWState> listStates = GetWorkflowStatesInOrder(sToUse);
						int iStateCounter = 0;
						foreach (PWState pws in listStates)
						{
							DataRow dr = dtWfs.NewRow();
							dr["Workflow"] = sToUse;
							dr["State"] = pws.Name;
							dr["StateIndex"] = iStateCounter++;
							dtWfs.Rows.Add(dr);
						}
					}
				}
				ds.Tables.Add(dtWfs);
				#endregion

				#region Get Unique Environments

				var distinctEnvironments = (from r in ds.Tables["General_Documents_Table"].AsEnumerable() select new { Environment = r.Field<string>("Environment") }).Distinct();
				WriteLog("Found {0} distinct environments.", distinctEnvironments.Count ());

				SortedList<int, string> slInterfaces = new SortedList<int, string> ();
				// The interface id to name list is built once and passed to every environment
				// report call.
				int iInterfaceCount = aaApi_SelectAllGuis();
				WriteLog("Found {0} interfaces", iInterfaceCount);
                for (int i = 0; i < iInterfaceCount; i++)
                {
					int iId = PWWrapper.aaApi_GetGuiId(i);
					string sName = PWWrapper.aaApi_GetGuiStringProperty(PWWrapper.GuiProperty.GuiName, i);
					if (!slInterfaces.ContainsKey(iId))
						slInterfaces.Add(iId, sName);
                }

				DataTable dtEnvAttributes = new DataTable("General_EnvironmentAttributes");
				dtEnvAttributes.Columns.Add(new DataColumn("EnvironmentName", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("ColumnId", System.Type.GetType("System.Int32")));
				dtEnvAttributes.Columns.Add(new DataColumn("ColumnName", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("AttrName", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("DataType", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("Length", System.Type.GetType("System.Int32")));
				dtEnvAttributes.Columns.Add(new DataColumn("ReadOnly", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("Flags", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("Format", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("DefaultValue", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("ValueList", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("UpdatedByColumns", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("UpdatedByValue", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("ColumnsThisChanges", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("ColumnsThisChangesValue", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("DocumentCode", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("ReportDate", typeof (System.DateTime)));

				DataTable dtEnvs = new DataTable("General_Environments");
				dtEnvs.Columns.Add(new DataColumn("EnvironmentName", System.Type.GetType("System.String")));
				dtEnvs.Columns.Add(new DataColumn("EnvironmentDescription", System.Type.GetType("System.String")));
				dtEnvs.Columns.Add(new DataColumn("EnvironmentTableName", System.Type.GetType("System.String")));
				


				foreach (var sEnvironment in distinctEnvironments)
                {
					string sToUse = GetDefaultProperty(sEnvironment);
					WriteLog(sToUse);
					if (!string.IsNullOrEmpty(sToUse))
                    {
						// The environment is looked up by name and then selected. Only a select
						// result of 1 adds report rows and the General_Environments row.
						int iEnvNo = PWWrapper.GetEnvironmentId(sToUse);
						if (1 == PWWrapper.aaApi_SelectEnv(iEnvNo))
                        {
							int iTableNo = PWWrapper.aaApi_GetEnvNumericProperty(EnvironmentProperty.EvnTableId, 0);
							string descrip = PWWrapper.aaApi_GetEnvStringProperty(EnvironmentProperty.EnvDesc, 0);

							NewPWEnvironmentsReport.PopulateEnvironmentReport(sToUse, iEnvNo, iTableNo, slInterfaces, DateTime.Now, ref dtEnvAttributes);

							// The General_Environments row is added only when the environment's
							// table can be selected. The report rows above are added either way.
							if (1 == PWWrapper.aaApi_SelectTable(iTableNo))
                            {
								string sTab = PWWrapper.aaApi_GetTableStringProperty(TableProperty.TblName, 0);
								
								DataRow dr = dtEnvs.NewRow();
								dr["EnvironmentName"] = sToUse;
								dr["EnvironmentDescription"] = descrip;
								dr["EnvironmentTableName"] = sTab;
								dtEnvs.Rows.Add(dr);

							}
						}
					}
				}
				ds.Tables.Add(dtEnvAttributes);
				ds.Tables.Add(dtEnvs);

				#endregion

				#region Write dataset to file

				// The only SQLite write in this method. An exception before this line leaves the
				// zip files with no metadata file.
				CreateSqliteDatabase(sMetadataFileName, ds);


				#endregion

				// Counts search results, including documents that failed or were skipped, not only
				// rows written.
				ret = dtSearchResults.Rows.Count;
			}
			catch(Exception x)
            {
				WriteLog("Error: {0}\n{1}", x.Message, x.StackTrace);
            }

			return ret;
		}


		/// <summary>
		/// Works like ExportMethod but is built for large searches. It resolves every folder path
		/// before the loop, logs progress, and writes the DataSet to SQLite and empties it at each
		/// 1000 document rows. Because the in-memory rows are gone by the end, the distinct users,
		/// workflows and environments are read back from the SQLite file before the summary tables
		/// are written by a last CreateSqliteDatabase call.
		/// </summary>
		public static int ExportMethod2(string sLocalFolder, string sProjectWisePath, string sSearchName, string sOutputMetatdataFileName, string sDummyFile, ref string sCurrentOutputFileName)
		{
			int ret = 0;
			try
			{
				if (!CheckConnectionAndWorkingFolder())
					return 0;

				string sOutputFolder = Guid.NewGuid().ToString();

				// save zip files in this folder
				string sCurrentExportFileName = Path.Combine(sLocalFolder, sOutputFolder);
				Directory.CreateDirectory(sCurrentExportFileName);

				// save metadata in this folder
				string sMetadataFileName = Path.Combine(sLocalFolder, sOutputFolder + ".sqlite");
				if (!string.IsNullOrEmpty(sOutputMetatdataFileName))
					sMetadataFileName = Path.Combine(sLocalFolder, Path.GetFileName(sOutputMetatdataFileName));

				sCurrentOutputFileName = sMetadataFileName;

				SortedList<int, string> slProjsWithPW = new SortedList<int, string>();
				SortedList<int, string> slProjectIdsToFilePaths = new SortedList<int, string>();

				#region Attempt to create a view using a prefix PsExport. e.g PsExport_dms_audt", etc.

				StringBuilder sbPrefix = new StringBuilder(256);
				int szPrefix = sbPrefix.Capacity;
				if (aaApi_GetStringSetting(PWWrapper.DatasourceGenericSettings.DBObjNamePrefix, sbPrefix, ref szPrefix))
				{
				}

				string sViewSql = "create view v_dms_audt_psexport as select * from dms_audt";

				if (sbPrefix.Length > 0)
				{
					DataTable dtTableExist = CreateDataTableFromSQLSelect(string.Format("select count(*) from {0}", sbPrefix.ToString()), sbPrefix.ToString());
					if (dtTableExist.Columns.Count == 1 && dtTableExist.Rows.Count == 1)
						sViewSql = string.Format("create view v_dms_audt_psexport as select * from dms_audt union select * from {0}", sbPrefix.ToString());
				}

				aaApi_ExecuteSqlStatement("drop view v_dms_audt_psexport");
				aaApi_ExecuteSqlStatement(sViewSql);

				#endregion

				DataTable dtSearchResults = new DataTable();

				int iFolderId = 0;
				string sProjectNamePath = string.Empty;

				if ( ! string.IsNullOrEmpty (sSearchName))
                {
					dtSearchResults = PWSearch.SearchForDocumentsByQueryNameMinMemory(sSearchName, false);
					WriteLog("Found {0} files in ProjectWise with search '{1}'", dtSearchResults.Rows.Count, sSearchName);
				}
				else if (!string.IsNullOrEmpty(sProjectWisePath))
				{

					iFolderId = GetProjectNoFromPath(sProjectWisePath);
					if (iFolderId <= 0)
					{
						WriteLog("Could not evaluate '{0}'", sProjectWisePath);
						return 0;
					}
					dtSearchResults = PWSearch.SearchForDocumentsMinMemory(iFolderId, true, string.Empty, false, false, false, string.Empty, string.Empty, string.Empty, false, 0, new SortedList<string, string>(), false);
					sProjectNamePath = GetProjectNamePath2(iFolderId);
				}
				else
                {
					dtSearchResults = PWSearch.SearchForDocumentsMinMemory(0, true, string.Empty, false, false, false, string.Empty, string.Empty, string.Empty, false, 0, new SortedList<string, string>(), false);
				}


				DataSet ds = new DataSet();

				DataTable dtGenDocs = new DataTable("General_Documents_Table"); ;
				dtGenDocs.Columns.Add(new DataColumn("ProjectWisePath", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("FileSystemPath", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("Name", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("FileName", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("Description", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("ProjectWiseDocumentVersion", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("VersionSequence", typeof(int)));
				dtGenDocs.Columns.Add(new DataColumn("Creator", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("CreateDate", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("Updater", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("UpdateDate", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("FileUpdater", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("FileUpdateDate", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("Workflow", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("State", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("Environment", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("IsAbstract", typeof(int)));
				dtGenDocs.Columns.Add(new DataColumn("HasFinalStatus", typeof(int)));
				dtGenDocs.Columns.Add(new DataColumn("IsActiveDocument", typeof(int)));
				dtGenDocs.Columns.Add(new DataColumn("ExportedZipFile", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("OriginalDocumentGuid", typeof(string)));

				DataColumn[] pkColumns = new DataColumn[2];
				pkColumns[0] = dtGenDocs.Columns["ProjectWisePath"];
				pkColumns[1] = dtGenDocs.Columns["ProjectWiseDocumentVersion"];

				dtGenDocs.PrimaryKey = pkColumns;

				ds.Tables.Add(dtGenDocs);


				SortedList<int, PWWrapper.ProjectWiseUser> listPWUsersById = GetUsersById();
				SortedList<int, string> listWorkflowsById = GetWorkflowsById();
				SortedList<int, string> listStatesById = GetStatesById();
				SortedList<int, string> listEnvironmentsById = GetEnvironmentsById();

				int iSearchCount = dtSearchResults.Rows.Count;
				int iNotypeRecCounter = 0;

				// Distinct project ids from the search rows. This requires a ProjectId column of
				// type Int32, otherwise Field<int> throws and the whole export ends in the outer
				// catch.
				var projectIds = (from r in dtSearchResults.AsEnumerable() select new { project = r.Field<int>("ProjectId") }).Distinct();

				WriteLog("Found {0} distinct folders.", projectIds.Count());
				WriteLog("Getting folder paths...");
				foreach (var projl in projectIds)
                {
					// Non-positive ids are not cached here. Such ids are still looked up inside
					// the loop, which also caches any folder missed here.
					if (projl.project > 0)
                    {
						string tmp = string.Empty;
						if (!slProjsWithPW.ContainsKey(projl.project))
						{
							tmp = GetProjectNamePath2(projl.project);
							slProjsWithPW.Add(projl.project, tmp);

						}
					}
                }
				// The current session id is read once into lcurrSession before the document loop.
				Int64 lcurrSession = 0;
				PWWrapper.GetCurrentSession2(out lcurrSession);

				foreach (DataRow dr in dtSearchResults.Rows)
				{
					// The counter is incremented before the check, so progress is logged at
					// documents 5, 10, 15 and so on.
					iNotypeRecCounter++;
					if ((iNotypeRecCounter % 5) == 0)
						WriteLog("Extracting {0}/{1}",iNotypeRecCounter, iSearchCount);
					// Read outside the per-document try, so a missing or non-Int32 column ends the
					// whole export in the outer catch rather than skipping one document.
					int iCurrProjectId = (int)dr["ProjectId"];
					int iCurrDocumentId = (int)dr["DocumentId"];
					try
					{

						string sTargetFileNameToUse = string.Empty;


						StringBuilder sbDocFullPathAndFileName = new StringBuilder(256);
						bool bNoFile = !aaApi_GetDocumentFileName(iCurrProjectId, iCurrDocumentId, sbDocFullPathAndFileName, sbDocFullPathAndFileName.Capacity);

						string sCurrentProjectFolderPath = string.Empty;
						if (!slProjsWithPW.ContainsKey(iCurrProjectId))
						{
							sCurrentProjectFolderPath = PWWrapper.GetProjectNamePath2(iCurrProjectId);
							slProjsWithPW.Add(iCurrProjectId, sCurrentProjectFolderPath);

						}
						else
						{
							sCurrentProjectFolderPath = slProjsWithPW[iCurrProjectId];
						}

						Guid currDocGuid = new Guid(GetGuidStringFromIds(iCurrProjectId, iCurrDocumentId));
						if (bNoFile)
						{
							// log and add the attribute data
							WriteAttributesToDataset(iCurrProjectId, iCurrDocumentId, ref ds, ref sTargetFileNameToUse, slProjsWithPW, slProjectIdsToFilePaths, listPWUsersById, listWorkflowsById, listStatesById, listEnvironmentsById, true, string.Empty, currDocGuid.ToString());
						}
						else
						{
							// need to get the file from PW
							if (!string.IsNullOrEmpty(sDummyFile))
							{
								// straight copy
								sTargetFileNameToUse = sDummyFile;
							}
							else if (PWWrapper.CopyOutDocument(currDocGuid, true, PWWrapper.FetchDocumentFlags.CopiedOutFilename | PWWrapper.FetchDocumentFlags.DontSynchronize | PWWrapper.FetchDocumentFlags.OmitGuiQuery, ref sTargetFileNameToUse))
							{
							}

							string sOutputZipFile = Path.Combine(sCurrentExportFileName, currDocGuid.ToString() + ".zip");

							if (ZipFile(sTargetFileNameToUse, sOutputZipFile))
							{
								// log and add the attribute data
								WriteAttributesToDataset(iCurrProjectId, iCurrDocumentId, ref ds, ref sOutputZipFile, slProjsWithPW, slProjectIdsToFilePaths, listPWUsersById, listWorkflowsById, listStatesById, listEnvironmentsById, false, sOutputZipFile, currDocGuid.ToString());
							}
							else
							{
								// using the empty string as the filename means it will be treated as an abstract
								string sTarg = string.Empty;
								WriteAttributesToDataset(iCurrProjectId, iCurrDocumentId, ref ds, ref sTarg, slProjsWithPW, slProjectIdsToFilePaths, listPWUsersById, listWorkflowsById, listStatesById, listEnvironmentsById, true, string.Empty, currDocGuid.ToString());

							}

							// we're done with it, delete it from local folder
							if (string.IsNullOrEmpty(sDummyFile))
							{
								if (File.Exists(sTargetFileNameToUse))
									File.Delete(sTargetFileNameToUse);
							}
						}
						// some memory cleanup!
						if (ds.Tables["General_Documents_Table"].Rows.Count > 999)
						{
							// Triggered once the documents table reaches 1000 rows. The write and
							// clear cover every table in the DataSet, including the lazily created
							// environment tables and General_AuditTrail.
							CreateSqliteDatabase(sMetadataFileName, ds);
							// Only rows are cleared, so the tables keep their columns. Later
							// batches append to the same SQLite tables through create table if not
							// exists.
							foreach (DataTable dtl in ds.Tables)
								dtl.Rows.Clear();
							GC.Collect();
						}

					}
					catch (Exception x)
					{
						WriteLog("Error: {0}\n{1}", x.Message, x.StackTrace);
					}
				}

				// need to write out last lot of data just in case
				CreateSqliteDatabase(sMetadataFileName, ds);
				// Clearing again means the final CreateSqliteDatabase call below skips these
				// tables, because it ignores empty tables, so no row is inserted twice.
				foreach (DataTable dtl in ds.Tables)
					dtl.Rows.Clear();
				GC.Collect();


				#region Extract Rich Project Info from found project list


				// Uses the folder list filled both before and during the loop. It covers every
				// project seen even though the document rows are no longer in memory.
				SortedList<int, string> slFoundRichProjectsToNames = new SortedList<int, string>();
				foreach (KeyValuePair<int, string> kvp in slProjsWithPW)
				{
					int iRichProjId = PWWrapper.GetRichProjectId(kvp.Key);
					if (iRichProjId > 0)
					{
						if (!slFoundRichProjectsToNames.ContainsKey(iRichProjId))
							slFoundRichProjectsToNames.Add(iRichProjId, PWWrapper.GetProjectNamePath2(iRichProjId));
					}
				}

				WriteLog("Found {0} rich projects.", slFoundRichProjectsToNames.Count);

				SortedList<int, string> slClassIdToName = new SortedList<int, string>();

				DataTable dtRichProjects = new DataTable("General_RichProjects");
				dtRichProjects.Columns.Add(new DataColumn("ProjectPath", System.Type.GetType("System.String")));
				dtRichProjects.Columns.Add(new DataColumn("FolderName", System.Type.GetType("System.String")));
				dtRichProjects.Columns.Add(new DataColumn("FolderDescription", System.Type.GetType("System.String")));
				dtRichProjects.Columns.Add(new DataColumn("ProjectType", System.Type.GetType("System.String")));

				DataTable dtRichProjectProperties = new DataTable("General_RichProjectProperties");
				dtRichProjectProperties.Columns.Add(new DataColumn("ProjectPath", System.Type.GetType("System.String")));
				dtRichProjectProperties.Columns.Add(new DataColumn("ProjectPropertyName", System.Type.GetType("System.String")));
				dtRichProjectProperties.Columns.Add(new DataColumn("ProjectPropertyValue", System.Type.GetType("System.String")));

				foreach (int iRichProjId in slFoundRichProjectsToNames.Keys)
				{
					// select the project
					if (1 == aaApi_SelectProject(iRichProjId))
					{
						int iClassId = aaApi_GetProjectNumericProperty(ProjectProperty.ProjClassId, 0);
						string sLongName = aaApi_GetProjectStringProperty(ProjectProperty.ProjLongName, 0);
						string sFolderDesc = aaApi_GetProjectStringProperty(ProjectProperty.ProjDesc, 0);

						string sClassName = GetClassNameFromClassId(iClassId);
						if (!slClassIdToName.ContainsKey(iClassId))
							slClassIdToName.Add(iClassId, sClassName);

						string sPath = GetProjectNamePath2(iRichProjId);

						if (!string.IsNullOrEmpty(sClassName))
						{
							SortedList<string, string> listProperties = PWWrapper.GetProjectPropertyValuesInList(iRichProjId);
							if (listProperties.Count > 0)
							{
								DataRow drRichProj = dtRichProjects.NewRow();
								drRichProj["FolderName"] = sLongName;
								drRichProj["FolderDescription"] = sFolderDesc;
								drRichProj["ProjectPath"] = sPath;
								drRichProj["ProjectType"] = sClassName;
								dtRichProjects.Rows.Add(drRichProj);

								foreach (KeyValuePair<string, string> kptype in listProperties)
								{
									DataRow drProp = dtRichProjectProperties.NewRow();
									drProp["ProjectPath"] = sPath;
									drProp["ProjectPropertyName"] = kptype.Key;
									drProp["ProjectPropertyValue"] = kptype.Value;
									dtRichProjectProperties.Rows.Add(drProp);
								}
							}
						}
					}
				}
				ds.Tables.Add(dtRichProjects);
				ds.Tables.Add(dtRichProjectProperties);


				DataTable dtProjectClasses = new DataTable("General_ProjectTypes");
				dtProjectClasses.Columns.Add(new DataColumn("ProjectType", typeof(string)));
				dtProjectClasses.Columns.Add(new DataColumn("ClassDescription", typeof(string)));
				dtProjectClasses.Columns.Add(new DataColumn("ClassTableName", typeof(string)));
				dtProjectClasses.Columns.Add(new DataColumn("ClassSequenceName", typeof(string)));
				dtProjectClasses.Columns.Add(new DataColumn("ClassCatalogName", typeof(string)));
				dtProjectClasses.Columns.Add(new DataColumn("ClassKeyName", typeof(string)));
				dtProjectClasses.Columns.Add(new DataColumn("ClassBusinessKeyName", typeof(string)));

				DataTable dtProjectProperties = new DataTable("General_ProjectProperties");
				dtProjectProperties.Columns.Add(new DataColumn("ProjectType", typeof(string)));
				dtProjectProperties.Columns.Add(new DataColumn("PropertyName", typeof(string)));
				dtProjectProperties.Columns.Add(new DataColumn("PropertyDesc", typeof(string)));
				dtProjectProperties.Columns.Add(new DataColumn("PropertyLabel", typeof(string)));
				dtProjectProperties.Columns.Add(new DataColumn("PropertyColumn", typeof(string)));
				dtProjectProperties.Columns.Add(new DataColumn("PropertyType", typeof(string)));
				dtProjectProperties.Columns.Add(new DataColumn("PropertyLength", typeof(int)));

				foreach (KeyValuePair<int, string> kvp in slClassIdToName)
				{
					AddProjectTypeToDefinitionsTable(kvp.Value, kvp.Key, ref dtProjectClasses, ref dtProjectProperties);
				}

				ds.Tables.Add(dtProjectClasses);
				ds.Tables.Add(dtProjectProperties);


				#endregion

				#region Get Unique Users

				SortedList<string, string> slUsers = new SortedList<string, string>(StringComparer.CurrentCultureIgnoreCase);
				// The distinct values come from the SQLite file because the in-memory document
				// rows were cleared. Unlike ExportMethod, null and empty names are skipped here.
				DataTable dtCreators = Import.GetDataTable("select distinct Creator from General_Documents_Table", sMetadataFileName);
				foreach (DataRow drCreator in dtCreators.Rows)
				{
					string sToUse = drCreator["Creator"].ToString();
					if (!string.IsNullOrEmpty(sToUse))
						if (!slUsers.ContainsKey(sToUse))
							slUsers.Add(sToUse, sToUse);
				}

				DataTable dtUpdaters = Import.GetDataTable("select distinct Updater from General_Documents_Table", sMetadataFileName);
				foreach (DataRow drUpdater in dtUpdaters.Rows)
				{
					string sToUse = drUpdater["Updater"].ToString();
					if (!string.IsNullOrEmpty(sToUse))
						if (!slUsers.ContainsKey(sToUse))
							slUsers.Add(sToUse, sToUse);
				}

				DataTable dtFileUpdaters = Import.GetDataTable("select distinct FileUpdater from General_Documents_Table", sMetadataFileName);
				foreach (DataRow drFileUpdater in dtFileUpdaters.Rows)
				{
					string sToUse = drFileUpdater["FileUpdater"].ToString();
					if (!string.IsNullOrEmpty(sToUse))
						if (!slUsers.ContainsKey(sToUse))
							slUsers.Add(sToUse, sToUse);
				}

				DataTable dtUsers = new DataTable("General_Users");
				dtUsers.Columns.Add(new DataColumn("UserName", typeof(string)));
				dtUsers.Columns.Add(new DataColumn("UserDescription", typeof(string)));
				dtUsers.Columns.Add(new DataColumn("UserDomain", typeof(string)));
				dtUsers.Columns.Add(new DataColumn("UserEmail", typeof(string)));
				dtUsers.Columns.Add(new DataColumn("UserType", typeof(string)));

				SortedList<string, PWWrapper.ProjectWiseUser> listPWUsersByName = PWWrapper.GetUsersByName();
				foreach (string s in slUsers.Keys)
				{
					if (listPWUsersByName.ContainsKey(s))
					{
						DataRow dr = dtUsers.NewRow();
						dr["UserName"] = listPWUsersByName[s].Name;
						dr["UserDescription"] = listPWUsersByName[s].Description;
						dr["UserDomain"] = listPWUsersByName[s].SecurityProvider;
						dr["UserEmail"] = listPWUsersByName[s].EMail;
						dr["UserType"] = listPWUsersByName[s].UserType;
						dtUsers.Rows.Add(dr);
					}
				}
				ds.Tables.Add(dtUsers);

				#endregion

				#region Get Unique Workflows and States

				// SQLite distinct compares text exactly, so workflow names differing only in case
				// are processed separately.
				DataTable dtDistinctWorkflows = Import.GetDataTable("select distinct Workflow from General_Documents_Table", sMetadataFileName);
				WriteLog("Found {0} distinct workflows.", dtDistinctWorkflows.Rows.Count);

				DataTable dtWfs = new DataTable("General_Workflows");
				dtWfs.Columns.Add(new DataColumn("Workflow", System.Type.GetType("System.String")));
				dtWfs.Columns.Add(new DataColumn("State", System.Type.GetType("System.String")));
				dtWfs.Columns.Add(new DataColumn("StateIndex", typeof(int)));

				foreach (DataRow drWorkflow in dtDistinctWorkflows.Rows)
				{
					string sToUse = drWorkflow["Workflow"].ToString();
					if (!string.IsNullOrEmpty(sToUse))
					{
						List<PWState> listStates = GetWorkflowStatesInOrder(sToUse);
						int iStateCounter = 0;
						foreach (PWState pws in listStates)
						{
							DataRow dr = dtWfs.NewRow();
							dr["Workflow"] = sToUse;
							dr["State"] = pws.Name;
							dr["StateIndex"] = iStateCounter++;
							dtWfs.Rows.Add(dr);
						}
					}
				}
				ds.Tables.Add(dtWfs);
				#endregion

				#region Get Unique Environments

				// The environment names, too, are read back from the file rather than from the
				// cleared DataSet.
				DataTable dtDistinctEnvironments = Import.GetDataTable("select distinct Environment from General_Documents_Table", sMetadataFileName);
				WriteLog("Found {0} distinct environments.", dtDistinctEnvironments.Rows.Count);

				SortedList<int, string> slInterfaces = new SortedList<int, string>();
				int iInterfaceCount = aaApi_SelectAllGuis();
				WriteLog("Found {0} interfaces", iInterfaceCount);
				for (int i = 0; i < iInterfaceCount; i++)
				{
					int iId = PWWrapper.aaApi_GetGuiId(i);
					string sName = PWWrapper.aaApi_GetGuiStringProperty(PWWrapper.GuiProperty.GuiName, i);
					if (!slInterfaces.ContainsKey(iId))
						slInterfaces.Add(iId, sName);
				}

				DataTable dtEnvAttributes = new DataTable("General_EnvironmentAttributes");
				dtEnvAttributes.Columns.Add(new DataColumn("EnvironmentName", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("ColumnId", System.Type.GetType("System.Int32")));
				dtEnvAttributes.Columns.Add(new DataColumn("ColumnName", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("AttrName", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("DataType", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("Length", System.Type.GetType("System.Int32")));
				dtEnvAttributes.Columns.Add(new DataColumn("ReadOnly", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("Flags", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("Format", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("DefaultValue", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("ValueList", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("UpdatedByColumns", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("UpdatedByValue", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("ColumnsThisChanges", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("ColumnsThisChangesValue", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("DocumentCode", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("ReportDate", typeof(System.DateTime)));

				DataTable dtEnvs = new DataTable("General_Environments");
				dtEnvs.Columns.Add(new DataColumn("EnvironmentName", System.Type.GetType("System.String")));
				dtEnvs.Columns.Add(new DataColumn("EnvironmentDescription", System.Type.GetType("System.String")));
				dtEnvs.Columns.Add(new DataColumn("EnvironmentTableName", System.Type.GetType("System.String")));



				foreach (DataRow drEnvironment in dtDistinctEnvironments.Rows)
				{
					string sToUse = drEnvironment["Environment"].ToString();
					WriteLog(sToUse);
					if (!string.IsNullOrEmpty(sToUse))
					{
						int iEnvNo = PWWrapper.GetEnvironmentId(sToUse);
						if (1 == PWWrapper.aaApi_SelectEnv(iEnvNo))
						{
							int iTableNo = PWWrapper.aaApi_GetEnvNumericProperty(EnvironmentProperty.EvnTableId, 0);
							string descrip = PWWrapper.aaApi_GetEnvStringProperty(EnvironmentProperty.EnvDesc, 0);

							NewPWEnvironmentsReport.PopulateEnvironmentReport(sToUse, iEnvNo, iTableNo, slInterfaces, DateTime.Now, ref dtEnvAttributes);

							if (1 == PWWrapper.aaApi_SelectTable(iTableNo))
							{
								string sTab = PWWrapper.aaApi_GetTableStringProperty(TableProperty.TblName, 0);

								DataRow dr = dtEnvs.NewRow();
								dr["EnvironmentName"] = sToUse;
								dr["EnvironmentDescription"] = descrip;
								dr["EnvironmentTableName"] = sTab;
								dtEnvs.Rows.Add(dr);

							}
						}
					}
				}
				ds.Tables.Add(dtEnvAttributes);
				ds.Tables.Add(dtEnvs);

				#endregion

				#region Write dataset to file

				// Writes the summary tables built after the loop. The emptied document,
				// environment and audit tables are skipped because they have no rows.
				CreateSqliteDatabase(sMetadataFileName, ds);


				#endregion

				// The search row count, as in ExportMethod, whatever the number of documents
				// written.
				ret = dtSearchResults.Rows.Count;
			}
			catch (Exception x)
			{
				WriteLog("Error: {0}\n{1}", x.Message, x.StackTrace);
			}

			return ret;
		}
		/// <summary>
		/// Reads a whole part file into memory for the blob insert. Parts come from SplitFile at 50
		/// MB or less, so the length fits the int cast.
		/// </summary>
		private static byte[] GetZipFileBytes(string filePath)
		{
			FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
			using (BinaryReader br = new BinaryReader(fs))
			{
				byte[] bytes = br.ReadBytes((int)fs.Length);
				br.Close();
				fs.Close();
				return bytes;
			}
		}

		/// <summary>
		/// Writes every non-empty DataTable in ds into a SQLite file, creating the file and tables
		/// when absent and appending rows otherwise. For General_Documents_Table rows with an
		/// existing ExportedZipFile, it also stores the archive as one or more blob parts in
		/// General_ZipFiles. Each table is inserted in its own transaction, so one table's failure
		/// rolls back only that table.
		/// </summary>
		private static void CreateSqliteDatabase(string sDatabaseName, DataSet ds)
        {
			if (!File.Exists(sDatabaseName))
				SQLiteConnection.CreateFile(sDatabaseName);

			List<string> listZipFilesToDelete = new List<string>();

			using (SQLiteConnection conn = new SQLiteConnection(string.Format("Data Source={0};Version=3;", sDatabaseName)))
			{
				conn.Open();
				foreach (DataTable dt in ds.Tables)
				{
					if (dt.Rows.Count > 0)
                    {
						StringBuilder sbCreate = new StringBuilder();
						foreach (DataColumn dc in dt.Columns)
						{
							if (sbCreate.Length > 0)
								sbCreate.Append(",");
							// String columns become text and every other column type becomes int,
							// including the DateTime ReportDate column.
							sbCreate.AppendFormat("[{0}] {1}", dc.ColumnName.Replace("]", "]]"), dc.DataType == typeof(string) ? "text" : "int");
						}

						// Brackets quote the names, and a closing bracket inside a name is
						// doubled. For example, a table named a]b is written as [a]]b].
						string sqlCreate = string.Format("create table if not exists [{0}] ({1})", dt.TableName.Replace("]", "]]"), sbCreate.ToString());

						using (SQLiteCommand cmdCreate = new SQLiteCommand(sqlCreate, conn))
						{
							cmdCreate.ExecuteNonQuery();
						}
					}
				}


				// Created on every call, even when no archive is stored, so the table always
				// exists in the file.
				string sCreateFilesTable = "create table if not exists General_ZipFiles (OriginalDocumentGuid text, TotalParts int, ThisPart int, ArchivedFile blob)";

				using (SQLiteCommand cmdCreate = new SQLiteCommand(sCreateFilesTable, conn))
				{
					cmdCreate.ExecuteNonQuery();
				}

				string sInsertCmd = "insert into General_ZipFiles(OriginalDocumentGuid,TotalParts,ThisPart,ArchivedFile) Values (@OriginalDocumentGuid,@TotalParts,@ThisPart,@ArchivedFile)";

				foreach (DataTable dt in ds.Tables)
                {
					if (dt.Rows.Count == 0)
						continue;
					StringBuilder sbColumns = new StringBuilder();
					StringBuilder sbVariables = new StringBuilder();

					int i = 1;
					foreach (DataColumn dc in dt.Columns)
					{
						if (sbColumns.Length > 0)
							sbColumns.Append(",");
						if (sbVariables.Length > 0)
							sbVariables.Append(",");
						sbColumns.AppendFormat("[{0}]", dc.ColumnName.Replace("]", "]]"));
						// Parameters are named @V1, @V2 and so on in column order. The row loop
						// below builds its values in the same order, which keeps the columns and
						// values aligned.
						sbVariables.AppendFormat("@V{0}", i++);
					}

					string sInsert = string.Format("insert into [{0}] ({1}) Values ({2})", dt.TableName.Replace("]", "]]"), sbColumns.ToString(), sbVariables.ToString());
					List<string> listTableZipFiles = new List<string>();

					// The transaction covers the table's rows and its zip parts. The part files
					// are added to the delete list only after commit.
					using (SQLiteTransaction transaction = conn.BeginTransaction())
					{
						try
						{
							int iCount = 0;
							int iTotal = dt.Rows.Count;
							foreach (DataRow dr in dt.Rows)
							{
								if ((++iCount % 5) == 0)
									WriteLog("Inserted {0}/{1}", iCount, iTotal);
								List<SQLiteParameter> listParams = new List<SQLiteParameter>();

								int iSoFar = 1;
								foreach (DataColumn dc in dt.Columns)
								{
									// Values are passed through unchanged, so DBNull becomes SQL
									// NULL.
									listParams.Add(new SQLiteParameter(string.Format("@V{0}", iSoFar++), dr[dc.ColumnName]));
								}

								// Only the documents table carries archive paths. An empty or
								// missing ExportedZipFile means no parts are stored for that row.
								if (dt.TableName.ToLower() == "general_documents_table")
								{
									if (! string.IsNullOrEmpty (dr["ExportedZipFile"].ToString()))
									{
										if (File.Exists(dr["ExportedZipFile"].ToString()))
										{
											// 50MB
											string docNameForSplit = dr["ExportedZipFile"].ToString();

											// The chunk size is 50 × 1024 × 1024 = 52428800 bytes.
											// A 120 MB archive gives three parts, stored with
											// TotalParts 3 and ThisPart 1, 2 and 3.
											List<string> zipFilesToUpload = SplitFile(dr["ExportedZipFile"].ToString(), 52428800);
											int iTotalCount = zipFilesToUpload.Count;
											int iCounter = 1;
											foreach (string sZipPart in zipFilesToUpload)
											{
												using (SQLiteCommand cmdInsert = new SQLiteCommand(sInsertCmd, conn, transaction))
												{
													try
													{
														cmdInsert.Parameters.Add(new SQLiteParameter("@OriginalDocumentGuid", dr["OriginalDocumentGuid"]));
														cmdInsert.Parameters.Add(new SQLiteParameter("@TotalParts", iTotalCount));
														cmdInsert.Parameters.Add(new SQLiteParameter("@ThisPart", iCounter));
														cmdInsert.Parameters.Add(new SQLiteParameter("@ArchivedFile", GetZipFileBytes(sZipPart)));
														cmdInsert.ExecuteNonQuery();
														listTableZipFiles.Add(sZipPart);
													}
													catch (Exception x)
													{
														// A failed part insert is logged and the loop
														// continues. That part is not added to the delete
														// list, so its file stays on disk.
														WriteLog("Error inserting into file table: {0}", x.Message, x.StackTrace);
													}
												}
												iCounter++;
											}
											// With a single part, that part is the archive itself
											// and is already listed. With several parts, the
											// original archive is added too, so it is removed
											// along with its chunk files.
											if (zipFilesToUpload.Count > 1)
												listTableZipFiles.Add(dr["ExportedZipFile"].ToString());

										}
									}
								}

								using (SQLiteCommand cmdInsert = new SQLiteCommand(sInsert, conn, transaction))
								{
									cmdInsert.Parameters.AddRange(listParams.ToArray());
									cmdInsert.ExecuteNonQuery();
								}
							}

							// Committing the transaction makes this table's rows and the blob
							// parts durable together.
							transaction.Commit();
							listZipFilesToDelete.AddRange(listTableZipFiles);
						}
						catch (Exception xx)
						{
							WriteLog("Error: {0}\n{1}", xx.Message, xx.StackTrace);
							try
							{ 
								// A rollback failure is logged separately so the first error is
								// not lost. The loop then moves on to the next table.
								transaction.Rollback();
							}
							catch (Exception xy)
							{
								WriteLog("Error2: {0}\n{1}", xy.Message, xy.StackTrace);
							}
						}
					}
                }
            }

			// Files are deleted only after the connection is closed and after every table has been
			// processed. A file whose blob insert failed, or whose table was rolled back, is never
			// added to this list and stays on disk.
			foreach (string s in listZipFilesToDelete)
            {
				try
				{
					File.Delete(s);
				}
				catch (Exception x)
				{
					WriteLog("Error: {0}\n{1}", x.Message, x.StackTrace);
				}
			}

		}

		/// <summary>
		/// Builds the same DataSet tables as the export methods but returns them instead of writing
		/// a file, and copies out no files. Documents that have a file are recorded as
		/// non-abstract, with the bare file name as both FileSystemPath and ExportedZipFile. When
		/// no search name is given and the folder path is empty, or the path cannot be resolved, no
		/// document rows are built.
		/// </summary>
		public static System.Data.DataSet ExportDataset(string sProjectWisePath, string sSearchName)
		{
			int ret = 0;
			System.Data.DataSet ds = new DataSet();

			try
			{
				SortedList<int, string> slProjsWithPW = new SortedList<int, string>();
				SortedList<int, string> slProjectIdsToFilePaths = new SortedList<int, string>();

				#region Attempt to create a view using a prefix PsExport. e.g PsExport_dms_audt", etc.

				StringBuilder sbPrefix = new StringBuilder(256);
				int szPrefix = sbPrefix.Capacity;
				if (aaApi_GetStringSetting(PWWrapper.DatasourceGenericSettings.DBObjNamePrefix, sbPrefix, ref szPrefix))
				{
				}

				string sViewSql = "create view v_dms_audt_psexport as select * from dms_audt";

				if (sbPrefix.Length > 0)
				{
					DataTable dtTableExist = CreateDataTableFromSQLSelect(string.Format("select count(*) from {0}", sbPrefix.ToString()), sbPrefix.ToString());
					if (dtTableExist.Columns.Count == 1 && dtTableExist.Rows.Count == 1)
						sViewSql = string.Format("create view v_dms_audt_psexport as select * from dms_audt union select * from {0}", sbPrefix.ToString());
				}

				aaApi_ExecuteSqlStatement("drop view v_dms_audt_psexport");
				aaApi_ExecuteSqlStatement(sViewSql);

				#endregion

				DataTable dtSearchResults = new DataTable();

				int iFolderId = 0;
				string sProjectNamePath = string.Empty;

				if (!string.IsNullOrEmpty(sSearchName))
				{
					// This search variant differs from the one in the export methods. The loop
					// below reads only its ProjectId and DocumentId columns.
					dtSearchResults = PWSearch.SearchForDocumentsByQueryNameReturningWorkflowsStatesFileSizes(sSearchName, false);
					WriteLog("Found {0} files in ProjectWise with search '{1}'", dtSearchResults.Rows.Count, sSearchName);
				}
				else if (!string.IsNullOrEmpty(sProjectWisePath))
				{

					iFolderId = GetProjectNoFromPath(sProjectWisePath);
					if (iFolderId <= 0)
					{
						WriteLog("Could not evaluate '{0}'", sProjectWisePath);
						// Returns the empty DataSet before any table is added.
						return ds;
					}
					dtSearchResults = PWSearch.SearchForDocumentsReturningWorkflowsStatesFileSizes(iFolderId, true, string.Empty, false, false, false, string.Empty, string.Empty, string.Empty, false, 0, new SortedList<string, string>(), false);
					sProjectNamePath = GetProjectNamePath2(iFolderId);
				}


				DataTable dtGenDocs = new DataTable("General_Documents_Table"); ;
				dtGenDocs.Columns.Add(new DataColumn("ProjectWisePath", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("FileSystemPath", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("Name", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("FileName", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("Description", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("ProjectWiseDocumentVersion", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("VersionSequence", typeof(int)));
				dtGenDocs.Columns.Add(new DataColumn("Creator", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("CreateDate", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("Updater", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("UpdateDate", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("FileUpdater", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("FileUpdateDate", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("Workflow", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("State", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("Environment", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("IsAbstract", typeof(int)));
				dtGenDocs.Columns.Add(new DataColumn("HasFinalStatus", typeof(int)));
				dtGenDocs.Columns.Add(new DataColumn("IsActiveDocument", typeof(int)));
				dtGenDocs.Columns.Add(new DataColumn("ExportedZipFile", typeof(string)));
				dtGenDocs.Columns.Add(new DataColumn("OriginalDocumentGuid", typeof(string)));

				DataColumn[] pkColumns = new DataColumn[2];
				pkColumns[0] = dtGenDocs.Columns["ProjectWisePath"];
				pkColumns[1] = dtGenDocs.Columns["ProjectWiseDocumentVersion"];

				dtGenDocs.PrimaryKey = pkColumns;

				ds.Tables.Add(dtGenDocs);


				SortedList<int, PWWrapper.ProjectWiseUser> listPWUsersById = GetUsersById();
				SortedList<int, string> listWorkflowsById = GetWorkflowsById();
				SortedList<int, string> listStatesById = GetStatesById();
				SortedList<int, string> listEnvironmentsById = GetEnvironmentsById();

				int iSearchCount = dtSearchResults.Rows.Count;
				int iNotypeRecCounter = 0;

				foreach (DataRow dr in dtSearchResults.Rows)
				{
					try
					{
						// The counter is incremented inside the condition, so progress is logged
						// at documents 5, 10, 15 and so on.
						if (((iNotypeRecCounter+=1) % 5) == 0)
							WriteLog("Extracting {0}/{1}", iNotypeRecCounter, iSearchCount);
						int iCurrProjectId = (int)dr["ProjectId"];
						int iCurrDocumentId = (int)dr["DocumentId"];

						string sTargetFileNameToUse = string.Empty;


						StringBuilder sbDocFullPathAndFileName = new StringBuilder(256);
						bool bNoFile = !aaApi_GetDocumentFileName(iCurrProjectId, iCurrDocumentId, sbDocFullPathAndFileName, sbDocFullPathAndFileName.Capacity);

						string sCurrentProjectFolderPath = string.Empty;
						if (!slProjsWithPW.ContainsKey(iCurrProjectId))
						{
							sCurrentProjectFolderPath = PWWrapper.GetProjectNamePath2(iCurrProjectId);
							slProjsWithPW.Add(iCurrProjectId, sCurrentProjectFolderPath);

						}
						else
						{
							sCurrentProjectFolderPath = slProjsWithPW[iCurrProjectId];
						}

						Guid currDocGuid = new Guid(GetGuidStringFromIds(iCurrProjectId, iCurrDocumentId));
						if (bNoFile)
						{
							// log and add the attribute data
							WriteAttributesToDataset(iCurrProjectId, iCurrDocumentId, ref ds, ref sTargetFileNameToUse, slProjsWithPW, slProjectIdsToFilePaths, listPWUsersById, listWorkflowsById, listStatesById, listEnvironmentsById, true, string.Empty, currDocGuid.ToString());
						}
						else
						{
							// Only the file name part of the document's file path is kept. For
							// example, a path ending in \Sub\a.dwg gives "a.dwg".
							string sFileNameToUse = string.Empty;
							if (sbDocFullPathAndFileName.Length > 0)
								sFileNameToUse = Path.GetFileName(sbDocFullPathAndFileName.ToString());

							// The file name is passed both by ref and as the zip name, so
							// FileSystemPath and ExportedZipFile hold the same bare name.
							WriteAttributesToDataset(iCurrProjectId, iCurrDocumentId, ref ds, ref sFileNameToUse, slProjsWithPW, slProjectIdsToFilePaths, listPWUsersById, listWorkflowsById, listStatesById, listEnvironmentsById, false, sFileNameToUse, currDocGuid.ToString());

						}
					}
					catch (Exception eInner)
					{
						WriteLog("Error: {0}\n{1}", eInner.Message, eInner.StackTrace);
					}
				}

				#region Extract Rich Project Info from found project list


				SortedList<int, string> slFoundRichProjectsToNames = new SortedList<int, string>();
				foreach (KeyValuePair<int, string> kvp in slProjsWithPW)
				{
					int iRichProjId = PWWrapper.GetRichProjectId(kvp.Key);
					if (iRichProjId > 0)
					{
						if (!slFoundRichProjectsToNames.ContainsKey(iRichProjId))
							slFoundRichProjectsToNames.Add(iRichProjId, PWWrapper.GetProjectNamePath2(iRichProjId));
					}
				}

				WriteLog("Found {0} rich projects.", slFoundRichProjectsToNames.Count);

				SortedList<int, string> slClassIdToName = new SortedList<int, string>();

				DataTable dtRichProjects = new DataTable("General_RichProjects");
				dtRichProjects.Columns.Add(new DataColumn("ProjectPath", System.Type.GetType("System.String")));
				dtRichProjects.Columns.Add(new DataColumn("FolderName", System.Type.GetType("System.String")));
				dtRichProjects.Columns.Add(new DataColumn("FolderDescription", System.Type.GetType("System.String")));
				dtRichProjects.Columns.Add(new DataColumn("ProjectType", System.Type.GetType("System.String")));

				DataTable dtRichProjectProperties = new DataTable("General_RichProjectProperties");
				dtRichProjectProperties.Columns.Add(new DataColumn("ProjectPath", System.Type.GetType("System.String")));
				dtRichProjectProperties.Columns.Add(new DataColumn("ProjectPropertyName", System.Type.GetType("System.String")));
				dtRichProjectProperties.Columns.Add(new DataColumn("ProjectPropertyValue", System.Type.GetType("System.String")));

				foreach (int iRichProjId in slFoundRichProjectsToNames.Keys)
				{
					// select the project
					if (1 == aaApi_SelectProject(iRichProjId))
					{
						int iClassId = aaApi_GetProjectNumericProperty(ProjectProperty.ProjClassId, 0);
						string sLongName = aaApi_GetProjectStringProperty(ProjectProperty.ProjLongName, 0);
						string sFolderDesc = aaApi_GetProjectStringProperty(ProjectProperty.ProjDesc, 0);

						string sClassName = GetClassNameFromClassId(iClassId);
						if (!slClassIdToName.ContainsKey(iClassId))
							slClassIdToName.Add(iClassId, sClassName);

						string sPath = GetProjectNamePath2(iRichProjId);

						if (!string.IsNullOrEmpty(sClassName))
						{
							SortedList<string, string> listProperties = PWWrapper.GetProjectPropertyValuesInList(iRichProjId);
							if (listProperties.Count > 0)
							{
								DataRow drRichProj = dtRichProjects.NewRow();
								drRichProj["FolderName"] = sLongName;
								drRichProj["FolderDescription"] = sFolderDesc;
								drRichProj["ProjectPath"] = sPath;
								drRichProj["ProjectType"] = sClassName;
								dtRichProjects.Rows.Add(drRichProj);

								foreach (KeyValuePair<string, string> kptype in listProperties)
								{
									DataRow drProp = dtRichProjectProperties.NewRow();
									drProp["ProjectPath"] = sPath;
									drProp["ProjectPropertyName"] = kptype.Key;
									drProp["ProjectPropertyValue"] = kptype.Value;
									dtRichProjectProperties.Rows.Add(drProp);
								}
							}
						}
					}
				}
				ds.Tables.Add(dtRichProjects);
				ds.Tables.Add(dtRichProjectProperties);


				DataTable dtProjectClasses = new DataTable("General_ProjectTypes");
				dtProjectClasses.Columns.Add(new DataColumn("ProjectType", typeof(string)));
				dtProjectClasses.Columns.Add(new DataColumn("ClassDescription", typeof(string)));
				dtProjectClasses.Columns.Add(new DataColumn("ClassTableName", typeof(string)));
				dtProjectClasses.Columns.Add(new DataColumn("ClassSequenceName", typeof(string)));
				dtProjectClasses.Columns.Add(new DataColumn("ClassCatalogName", typeof(string)));
				dtProjectClasses.Columns.Add(new DataColumn("ClassKeyName", typeof(string)));
				dtProjectClasses.Columns.Add(new DataColumn("ClassBusinessKeyName", typeof(string)));

				DataTable dtProjectProperties = new DataTable("General_ProjectProperties");
				dtProjectProperties.Columns.Add(new DataColumn("ProjectType", typeof(string)));
				dtProjectProperties.Columns.Add(new DataColumn("PropertyName", typeof(string)));
				dtProjectProperties.Columns.Add(new DataColumn("PropertyDesc", typeof(string)));
				dtProjectProperties.Columns.Add(new DataColumn("PropertyLabel", typeof(string)));
				dtProjectProperties.Columns.Add(new DataColumn("PropertyColumn", typeof(string)));
				dtProjectProperties.Columns.Add(new DataColumn("PropertyType", typeof(string)));
				dtProjectProperties.Columns.Add(new DataColumn("PropertyLength", typeof(int)));

				foreach (KeyValuePair<int, string> kvp in slClassIdToName)
				{
					AddProjectTypeToDefinitionsTable(kvp.Value, kvp.Key, ref dtProjectClasses, ref dtProjectProperties);
				}

				ds.Tables.Add(dtProjectClasses);
				ds.Tables.Add(dtProjectProperties);


				#endregion

				#region Get Unique Users

				// Built from the in-memory rows, as in ExportMethod, because this method never
				// clears them.
				var distinctCreator = (from r in ds.Tables["General_Documents_Table"].AsEnumerable() select new { Creator = r.Field<string>("Creator") }).Distinct();
				WriteLog("Found {0} distinct creators.", distinctCreator.Count());
				SortedList<string, string> slUsers = new SortedList<string, string>(StringComparer.CurrentCultureIgnoreCase);
				foreach (var s in distinctCreator)
				{
					string sToUse = GetDefaultProperty(s);
					if (!slUsers.ContainsKey(sToUse))
						slUsers.Add(sToUse, sToUse);
				}

				var distinctUpdater = (from r in ds.Tables["General_Documents_Table"].AsEnumerable() select new { Updater = r.Field<string>("Updater") }).Distinct();
				WriteLog("Found {0} distinct updaters.", distinctUpdater.Count());
				foreach (var s in distinctUpdater)
				{
					string sToUse = GetDefaultProperty(s);
					if (!slUsers.ContainsKey(sToUse))
						slUsers.Add(sToUse, sToUse);
				}

				var distinctFileUpdater = (from r in ds.Tables["General_Documents_Table"].AsEnumerable() select new { FileUpdater = r.Field<string>("FileUpdater") }).Distinct();
				WriteLog("Found {0} distinct file updaters.", distinctFileUpdater.Count());
				foreach (var s in distinctFileUpdater)
				{
					string sToUse = GetDefaultProperty(s);
					if (!slUsers.ContainsKey(sToUse))
						slUsers.Add(sToUse, sToUse);

				}

				DataTable dtUsers = new DataTable("General_Users");
				dtUsers.Columns.Add(new DataColumn("UserName", typeof(string)));
				dtUsers.Columns.Add(new DataColumn("UserDescription", typeof(string)));
				dtUsers.Columns.Add(new DataColumn("UserDomain", typeof(string)));
				dtUsers.Columns.Add(new DataColumn("UserEmail", typeof(string)));
				dtUsers.Columns.Add(new DataColumn("UserType", typeof(string)));

				SortedList<string, PWWrapper.ProjectWiseUser> listPWUsersByName = PWWrapper.GetUsersByName();
				foreach (string s in slUsers.Keys)
				{
					if (listPWUsersByName.ContainsKey(s))
					{
						DataRow dr = dtUsers.NewRow();
						dr["UserName"] = listPWUsersByName[s].Name;
						dr["UserDescription"] = listPWUsersByName[s].Description;
						dr["UserDomain"] = listPWUsersByName[s].SecurityProvider;
						dr["UserEmail"] = listPWUsersByName[s].EMail;
						dr["UserType"] = listPWUsersByName[s].UserType;
						dtUsers.Rows.Add(dr);
					}
				}
				ds.Tables.Add(dtUsers);

				#endregion

				#region Get Unique Workflows and States

				var distinctWorkflows = (from r in ds.Tables["General_Documents_Table"].AsEnumerable() select new { Workflow = r.Field<string>("Workflow") }).Distinct();
				WriteLog("Found {0} distinct workflows.", distinctWorkflows.Count());

				DataTable dtWfs = new DataTable("General_Workflows");
				dtWfs.Columns.Add(new DataColumn("Workflow", System.Type.GetType("System.String")));
				dtWfs.Columns.Add(new DataColumn("State", System.Type.GetType("System.String")));
				dtWfs.Columns.Add(new DataColumn("StateIndex", typeof(int)));

				foreach (var sWorkflow in distinctWorkflows)
				{
					string sToUse = GetDefaultProperty(sWorkflow);
					if (!string.IsNullOrEmpty(sToUse))
					{
						List<PWState> listStates = GetWorkflowStatesInOrder(sToUse);
						int iStateCounter = 0;
						foreach (PWState pws in listStates)
						{
							DataRow dr = dtWfs.NewRow();
							dr["Workflow"] = sToUse;
							dr["State"] = pws.Name;
							dr["StateIndex"] = iStateCounter++;
							dtWfs.Rows.Add(dr);
						}
					}
				}
				ds.Tables.Add(dtWfs);
				#endregion

				#region Get Unique Environments

				var distinctEnvironments = (from r in ds.Tables["General_Documents_Table"].AsEnumerable() select new { Environment = r.Field<string>("Environment") }).Distinct();
				WriteLog("Found {0} distinct environments.", distinctEnvironments.Count());

				SortedList<int, string> slInterfaces = new SortedList<int, string>();
				int iInterfaceCount = aaApi_SelectAllGuis();
				WriteLog("Found {0} interfaces", iInterfaceCount);
				for (int i = 0; i < iInterfaceCount; i++)
				{
					int iId = PWWrapper.aaApi_GetGuiId(i);
					string sName = PWWrapper.aaApi_GetGuiStringProperty(PWWrapper.GuiProperty.GuiName, i);
					if (!slInterfaces.ContainsKey(iId))
						slInterfaces.Add(iId, sName);
				}

				DataTable dtEnvAttributes = new DataTable("General_EnvironmentAttributes");
				dtEnvAttributes.Columns.Add(new DataColumn("EnvironmentName", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("ColumnId", System.Type.GetType("System.Int32")));
				dtEnvAttributes.Columns.Add(new DataColumn("ColumnName", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("AttrName", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("DataType", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("Length", System.Type.GetType("System.Int32")));
				dtEnvAttributes.Columns.Add(new DataColumn("ReadOnly", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("Flags", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("Format", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("DefaultValue", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("ValueList", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("UpdatedByColumns", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("UpdatedByValue", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("ColumnsThisChanges", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("ColumnsThisChangesValue", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("DocumentCode", System.Type.GetType("System.String")));
				dtEnvAttributes.Columns.Add(new DataColumn("ReportDate", typeof(System.DateTime)));

				DataTable dtEnvs = new DataTable("General_Environments");
				dtEnvs.Columns.Add(new DataColumn("EnvironmentName", System.Type.GetType("System.String")));
				dtEnvs.Columns.Add(new DataColumn("EnvironmentDescription", System.Type.GetType("System.String")));
				dtEnvs.Columns.Add(new DataColumn("EnvironmentTableName", System.Type.GetType("System.String")));



				foreach (var sEnvironment in distinctEnvironments)
				{
					string sToUse = GetDefaultProperty(sEnvironment);
					WriteLog(sToUse);
					if (!string.IsNullOrEmpty(sToUse))
					{
						int iEnvNo = PWWrapper.GetEnvironmentId(sToUse);
						if (1 == PWWrapper.aaApi_SelectEnv(iEnvNo))
						{
							int iTableNo = PWWrapper.aaApi_GetEnvNumericProperty(EnvironmentProperty.EvnTableId, 0);
							string descrip = PWWrapper.aaApi_GetEnvStringProperty(EnvironmentProperty.EnvDesc, 0);

							NewPWEnvironmentsReport.PopulateEnvironmentReport(sToUse, iEnvNo, iTableNo, slInterfaces, DateTime.Now, ref dtEnvAttributes);

							if (1 == PWWrapper.aaApi_SelectTable(iTableNo))
							{
								string sTab = PWWrapper.aaApi_GetTableStringProperty(TableProperty.TblName, 0);

								DataRow dr = dtEnvs.NewRow();
								dr["EnvironmentName"] = sToUse;
								dr["EnvironmentDescription"] = descrip;
								dr["EnvironmentTableName"] = sTab;
								dtEnvs.Rows.Add(dr);

							}
						}
					}
				}
				ds.Tables.Add(dtEnvAttributes);
				ds.Tables.Add(dtEnvs);

				#endregion

				ret = dtSearchResults.Rows.Count;
			}
			catch (Exception x)
			{
				WriteLog("Error: {0}\n{1}", x.Message, x.StackTrace);
			}

			// After an exception, the DataSet holds whatever tables were added before it, so
			// callers may get some of the tables.
			return ds;
		}

		/// <summary>
		/// Runs one parameterised statement on its own connection, opened and closed within the
		/// call, and returns the affected row count from ExecuteNonQuery.
		/// </summary>
		private static int InsertCommand(string connectionString, string sql, SQLiteParameter[] parameters)
		{
			int ar = 0;
			using (SQLiteConnection connection = new SQLiteConnection(connectionString))
			{
				connection.Open();
				using (SQLiteCommand command = new SQLiteCommand(sql, connection))
				{
					command.Parameters.AddRange(parameters);
					ar = command.ExecuteNonQuery();
				}
			}
			return ar;
		}

	}
}
