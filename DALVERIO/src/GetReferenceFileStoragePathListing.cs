/*
 * Builds a listing of the storage paths of documents in a folder, or in its whole branch when
 * SubFolders is set, together with the files they reference from other folders, and writes it
 * through Output.GenerateBPRCFile. ProcessRecord resolves FolderPath, and ReferenceReport fills a
 * four-column table with one row per distinct outside reference of each document, or a master-only
 * row when there is none. The table is sorted by parent and reference path before writing. The
 * wrapper getters read from the most recent project, storage or document selection, so each value
 * is read before the next select call.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using System.Management.Automation;

using PWSearchAssembly;

// Will create a listing of all master files and their corresponding referenced files
// for files stored within a single folder or all folders recursively

// Get-PWReferenceFileStoragePathListing 
// 		-FolderPath "<:Jobs:;184:1:10>" 
// 		-OutputFileName "c:\temp\184.bprc"
// 		-UseAdminPaths
// 		|fl

namespace DALVERIO
{
	[Cmdlet(VerbsCommon.Get, "PWReferenceFileStoragePathListing")]
	public class GetReferenceFileStoragePathListing : Cmdlet
	{
		[Parameter(Position = 0, Mandatory = true)]
		public string FolderPath { get; set; }

		[Parameter(Position = 1, Mandatory = true)]
		public string OutputFileName { get; set; }

		[Parameter(Position = 2, Mandatory = false)]
		public SwitchParameter SubFolders
		{
			get { return bSubFolders; }
			set { bSubFolders = value; }
		}
		/// <summary>
		/// When false, only the FolderPath project itself contributes rows.
		/// </summary>
		private bool bSubFolders = false;

		[Parameter(Position = 3, Mandatory = false)]
		public SwitchParameter UseAdminPaths
		{
			get { return bUseAdminPaths; }
			set { bUseAdminPaths = value; }
		}
		private bool bUseAdminPaths = false;

		/// <summary>
		/// The two reference columns of a master-only row stay unset (DBNull).
		/// </summary>
		private DataTable ReferenceReport(Int32 iProjectId, bool bGetSubFolders, bool bUseAdminPaths)
		{
			DataTable resultTable = new DataTable("References");
			resultTable.Columns.Add(new DataColumn("ParentFolder", System.Type.GetType("System.String")));
			resultTable.Columns.Add(new DataColumn("ParentFileName", System.Type.GetType("System.String")));

			resultTable.Columns.Add(new DataColumn("ReferenceFolder", System.Type.GetType("System.String")));
			resultTable.Columns.Add(new DataColumn("ReferenceFileName", System.Type.GetType("System.String")));

			DataTable dt = PWSearch.GetAllProjectsInBranch(iProjectId, true);

			foreach (DataRow dr in dt.Rows)
			{
				Int32 iChildId = (Int32)dr["ProjectId"];

				if (!bGetSubFolders && iChildId != iProjectId)
					continue;

				// Lists each distinct document GUID whose parent project is this folder; the rows
				// are read back by index after aaApi_SqlSelect.
				string sCommand = string.Format("SELECT distinct o_pdocguid from dms_setm where o_parentprojno={0}", iChildId);

				string sProjectPath = dr["PWPath"].ToString();
				// ParentFolder comes from the branch table's PWPath, while the disk location is
				// rebuilt from the selected project's storage path and folder name.
				if (1 == PWWrapper.aaApi_SelectProject(iChildId))
				{
					Int32 iStorageAreaId = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.STORAGEKEY, 0);
					string sProjectFolder = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.NAME, 0);

					string sStorageArea = string.Empty;
					if (1 == PWWrapper.aaApi_SelectStorage(iStorageAreaId))
					{
						sStorageArea = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.PATH, 0);
						sStorageArea = sStorageArea.Replace("/", "\\");

						// Example: "D:/Vault/1234" becomes "D:\Vault\1234"; Substring(1) starts
						// with ":\", so with net path "srv" the next lines give
						// "\\srv\D:\Vault\1234" and then "\\srv\D$\Vault\1234". The colon
						// replacement covers the whole string, net path included. Paths without a
						// drive letter are left unchanged.
						if (bUseAdminPaths && sStorageArea.Substring(1).StartsWith(":\\"))
						{
							// Convert to admin path (e.g. convert 'D:\Vault_A\1234\...' to '\\server.example\D$\Vault_A\1234\...')

							// Set the UNC path for this storage area as this may be accessed using an admin path

							string sStorageNetPath = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.NETPATH, 0);
							sStorageArea = string.Format("\\\\{0}\\{1}", sStorageNetPath, sStorageArea);
							sStorageArea = sStorageArea.Replace(":", "$");
						}
					}

					// If the storage area cannot be selected, sStorageArea stays empty and
					// Path.Combine returns just the folder name.
					string sCurrentFolder = Path.Combine(sStorageArea, sProjectFolder);

					WriteVerbose(string.Format("Current project folder is '{0}'",sCurrentFolder));

					Int32 iSqlSelectCount = 0;

					Int32 iSqlSelectRet = PWWrapper.aaApi_SqlSelect(sCommand, IntPtr.Zero, ref iSqlSelectCount);

					// The return value of aaApi_SqlSelect is used as the row count, so a value of
					// 0 or less adds nothing for this folder.
					for (int i = 0; i < iSqlSelectRet; i++)
					{
						try
						{
							// Each document is handled in its own try, so a GUID that fails to
							// parse or any other exception only skips that document.
							Guid sDocGuid = new Guid(PWWrapper.aaApi_SqlSelectGetData(i, 0));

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
								// The master-only row below is added when this document produced
								// no reference rows, whether the buffer was empty or every
								// reference sat in the same folder.
								int iRowsBefore = resultTable.Rows.Count;
								if (iCountBuf > 0)
								{
									SortedList<Guid, Guid> slOut = new SortedList<Guid, Guid>();
									// Seeding with the master's GUID drops references that loop
									// back to it, and any other GUID is listed at most once per
									// master.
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

										string sChildCheckoutPath = sCurrentFolder;   // sCurrentFolder refers to the location of the master / root document

										// Only references stored in another folder are listed
										if (iProjectNo != iChildId)
										{
											// Get storage area ... but only if project folder has been changed for child
											if (1 == PWWrapper.aaApi_SelectProject(iProjectNo))
											{
												// The reference's storage path goes through the same
												// slash and admin-path conversion as the master's.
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

												// If the reference's project cannot be selected,
												// sChildCheckoutPath keeps the master's folder.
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
											// ReferenceFolder uses GetProjectNamePath, whereas
											// ParentFolder came from the branch table's PWPath.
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

								// The buffer is freed once per selected master, after its
								// reference rows and any master-only row are added.
								PWWrapper.aaApi_DmsDataBufferFree(pBuf);
							}
						}
						catch (Exception ex)
						{
							// Errors reach only verbose output, so a failed document leaves no row
							// and no error record.
							WriteVerbose(string.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
						}
					}
				}
			}
			return resultTable;
		}

		protected override void ProcessRecord()
		{
			Int32 iProjectNo = PWWrapper.ProjectNoFromPath(FolderPath);
			if (iProjectNo < 1)
			{
				WriteError(new ErrorRecord(new Exception(string.Format("Folder '{0}' not found", FolderPath)), "Folder not found",
					ErrorCategory.InvalidArgument, null));
				return;
			}

			DataTable resultTable = ReferenceReport(iProjectNo, SubFolders, UseAdminPaths);

			// This bit sorts the data by parent and reference file

			resultTable.DefaultView.Sort = "ParentFileName, ReferenceFileName";
			// ToTable copies the rows in sort order, so the writer meets each parent's rows
			// together, ordered by reference path.
			DataTable dt2 = resultTable.DefaultView.ToTable();

			// Generate the output files

			Output.GenerateBPRCFile(dt2, OutputFileName);

			WriteVerbose(string.Format("Wrote {0} OK", OutputFileName));
		}
	}
}
