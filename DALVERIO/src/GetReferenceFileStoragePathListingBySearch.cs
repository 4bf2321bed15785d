using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using System.Management.Automation;

using PWSearchAssembly;

// Will create a listing of all master files and their corresponding referenced files
// for files worked out from the results of a search

// Get-PWReferenceFileStoragePathListingBySearch
// 		-SearchName "Reference Files v2"
// 		-OutputFileName "c:\temp\Search_Results.bprc"
// 		-UseAdminPaths
// 		|fl

namespace DALVERIO
{
	[Cmdlet(VerbsCommon.Get, "PWReferenceFileStoragePathListingBySearch")]
	public class GetReferenceFileStoragePathListingBySearch : Cmdlet
	{
		[Parameter(Position = 0, Mandatory = true)]
		public string SearchName { get; set; }

		[Parameter(Position = 1, Mandatory = true)]
		public string OutputFileName { get; set; }

		[Parameter(Position = 2, Mandatory = false)]
		public SwitchParameter UseAdminPaths
		{
			get { return bUseAdminPaths; }
			set { bUseAdminPaths = value; }
		}
		private bool bUseAdminPaths = false;

		/// <summary>
		/// Same row rules as the folder-based listing, but each document comes from the search.
		/// Duplicate paths across documents are collapsed only when the file is written.
		/// </summary>
		private DataTable ReferenceReport(string sSearchName, bool bUseAdminPaths)
		{
			DataTable resultTable = new DataTable("References");
			resultTable.Columns.Add(new DataColumn("ParentFolder", System.Type.GetType("System.String")));
			resultTable.Columns.Add(new DataColumn("ParentFileName", System.Type.GetType("System.String")));
			resultTable.Columns.Add(new DataColumn("ReferenceFolder", System.Type.GetType("System.String")));
			resultTable.Columns.Add(new DataColumn("ReferenceFileName", System.Type.GetType("System.String")));

			DataTable dt = PWSearch.SearchForDocumentsByQueryNameReturningWorkflowsStatesFileSizes(sSearchName, false);

			// An empty search still returns the empty table, so an output file with no entries is
			// created.
			if (dt.Rows.Count == 0)
			{
				WriteError(new ErrorRecord(new Exception(string.Format("No documents returned by Search '{0}'", sSearchName)), "Search failed",
					ErrorCategory.InvalidResult, null));
				return resultTable;
			}

			// Iterate through each returned document

			foreach (DataRow dr in dt.Rows)
			{
				// The search result must include ProjectId and DocumentGuid columns, and each must
				// hold a valid value.
				Int32 iChildId = (Int32)dr["ProjectId"];

				if (1 == PWWrapper.aaApi_SelectProject(iChildId))
				{
					Int32 iStorageAreaId = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.STORAGEKEY, 0);
					string sProjectFolder = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.NAME, 0);

					string sStorageArea = string.Empty;
					if (1 == PWWrapper.aaApi_SelectStorage(iStorageAreaId))
					{
						sStorageArea = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.PATH, 0);
						sStorageArea = sStorageArea.Replace("/", "\\");

						// An empty storage path makes Substring(1) throw. There is no try block
						// here, so the whole cmdlet fails.
						if (bUseAdminPaths && sStorageArea.Substring(1).StartsWith(":\\"))
						{
							// Convert to admin path (e.g. convert 'D:\Vault_A\1234\...' to '\\server.example\D$\Vault_A\1234\...')

							// Set the UNC path for this storage area as this may be accessed using an admin path

							string sStorageNetPath = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.NETPATH, 0);
							sStorageArea = string.Format("\\\\{0}\\{1}", sStorageNetPath, sStorageArea);
							// Every colon becomes a dollar sign. For example, with a net path of
							// srv, "D:\V" becomes "\\srv\D$\V".
							sStorageArea = sStorageArea.Replace(":", "$");
						}
					}

					string sCurrentFolder = Path.Combine(sStorageArea, sProjectFolder);

					WriteVerbose(string.Format("Current project folder is '{0}'",sCurrentFolder));

					string sProjectPath = PWWrapper.GetProjectNamePath2(iChildId);

					// Both a null value and a malformed GUID throw here without being caught.
					Guid sDocGuid = new Guid(dr["DocumentGuid"].ToString());

					if (1 == PWWrapper.aaApi_GUIDSelectDocument(ref sDocGuid))
					{
						string sFileName = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.IDENTIFY, 0);

						if (string.IsNullOrEmpty(sFileName))
							continue;

						Int32 iDocId = PWWrapper.aaApi_GetDocumentId(0);

						string sMonikerString = PWWrapper.GetMonikerStringFromDocumentIds(iChildId, iDocId);

						Int32 iMasterOrReference = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.SDO, 0);
						Int32 iVersion = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.VERSION, 0);

						string sCheckoutPath = string.Empty;

						// A non-zero SDO adds a versioned subfolder. For example, version 12
						// becomes "ver00012".
						if (iMasterOrReference != 0)
							sCheckoutPath = Path.Combine(sCurrentFolder, string.Format("ver{0:D5}", iVersion));
						else
							sCheckoutPath = sCurrentFolder;

						sCheckoutPath = Path.Combine(sCheckoutPath, sFileName);

						// Run through its references and store in table

						// Recurse references

						IntPtr pBuf = PWWrapper.aaApi_GUIDSelectNestedReferencesDataBuffer(ref sDocGuid,
							(PWWrapper.ReferenceListFlags)(PWWrapper.ReferenceListFlags.REFERENCES_OUT_RECURSIVE |
							PWWrapper.ReferenceListFlags.RETURN_DOCUMENT_GUIDS |
							PWWrapper.ReferenceListFlags.PDM_REFERENCETYPE),
							-1);

						Int32 iCountBuf = PWWrapper.aaApi_DmsDataBufferGetCount(pBuf);
						int iRowsBefore = resultTable.Rows.Count;
						if (iCountBuf > 0)
						{
							SortedList<Guid, Guid> slOut = new SortedList<Guid, Guid>();
							// Seeding the root GUID keeps the master itself out of its own
							// reference list.
							slOut.Add(sDocGuid, sDocGuid);

							for (int j = 0; j < iCountBuf; j++)
							{
								Guid sChildGuid = PWWrapper.aaApi_DmsDataBufferGetGuidProperty(pBuf, 4, j);

								// Avoid repeating this reference file if it appears twice in a structure,
								if (slOut.ContainsKey(sChildGuid))
									continue;

								slOut.Add(sChildGuid, sChildGuid);

								Int32 iOriginalPos = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pBuf, 6, j);

								// Get file information for this reference

								if (1 != PWWrapper.aaApi_GUIDSelectDocument(ref sChildGuid))
									continue;

								Int32 iProjectNo = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.PARENTPROJNO, 0);
								string sChildFileName = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.IDENTIFY, 0);
								Int32 iChildDocId = PWWrapper.aaApi_GetDocumentId(0);
								Int32 iReferenceMasterOrReference = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.SDO, 0);
								Int32 iChildVersion = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.VERSION, 0);

								// Used only if the reference folder cannot be selected.
								string sChildCheckoutPath = sCurrentFolder;   // sCurrentFolder refers to the location of the master / root document

								// Only references stored in another folder are listed
								if (iProjectNo != iChildId)
								{
									// Get storage area ... but only if project folder has been changed for child
									if (1 == PWWrapper.aaApi_SelectProject(iProjectNo))
									{
										Int32 iReferenceStorage = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.STORAGEKEY, 0);
										string sChildProjectFolder = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.NAME, 0);

										string sReferenceStorageArea = string.Empty;
										if (1 == PWWrapper.aaApi_SelectStorage(iReferenceStorage))
										{
											sReferenceStorageArea = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.PATH, 0);
											sReferenceStorageArea = sReferenceStorageArea.Replace("/", "\\");

											if (bUseAdminPaths && sReferenceStorageArea.Substring(1).StartsWith(":\\"))
											{
												// Convert to admin path (e.g. convert 'D:\Vault_A\1234\...' to '\\server.example\D$\Vault_A\1234\...')

												// Set the UNC path for this storage area as this may be accessed using an admin path

												string sStorageNetPath = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.NETPATH, 0);
												sReferenceStorageArea = string.Format("\\\\{0}\\{1}", sStorageNetPath, sReferenceStorageArea);
												sReferenceStorageArea = sReferenceStorageArea.Replace(":", "$");
											}
										}

										sChildCheckoutPath = Path.Combine(sReferenceStorageArea, sChildProjectFolder);
									}

									// Work out the checkout path

									string sChildFilePath = string.Empty;

									if (iReferenceMasterOrReference != 0)
										sChildFilePath = Path.Combine(sChildCheckoutPath, string.Format("ver{0:D5}", iChildVersion));
									else
										sChildFilePath = sChildCheckoutPath;

									sChildFilePath = Path.Combine(sChildFilePath, sChildFileName);

									DataRow drReference = resultTable.NewRow();

									drReference["ParentFolder"] = sProjectPath;
									drReference["ParentFileName"] = sCheckoutPath;
									drReference["ReferenceFolder"] = PWWrapper.GetProjectNamePath(iProjectNo);
									drReference["ReferenceFileName"] = sChildFilePath;

									WriteVerbose(string.Format("Adding ref '{0}'", sChildFilePath));

									resultTable.Rows.Add(drReference);
								}
							}
						}
						if (resultTable.Rows.Count == iRowsBefore)
						{
							// Add master file only, when no reference row was listed for it

							DataRow drMaster = resultTable.NewRow();

							drMaster["ParentFolder"] = sProjectPath;
							drMaster["ParentFileName"] = sCheckoutPath;

							WriteVerbose(string.Format("Adding master '{0}'", sCheckoutPath));

							resultTable.Rows.Add(drMaster);
						}

						// Reached for every selected document with a name. An empty name leaves
						// through the continue above before any buffer exists.
						PWWrapper.aaApi_DmsDataBufferFree(pBuf);
					}
				}
			}
			return resultTable;
		}

		protected override void ProcessRecord()
		{
			DataTable resultTable = ReferenceReport(SearchName, UseAdminPaths);

			// This bit sorts the data by parent and reference file

			resultTable.DefaultView.Sort = "ParentFileName, ReferenceFileName";
			DataTable dt2 = resultTable.DefaultView.ToTable();

			// Generate the output files

			Output.GenerateBPRCFile(dt2, OutputFileName);

			WriteVerbose(string.Format("Wrote {0} OK", OutputFileName));
		}
	}
}
