using System;
using System.Data;
using System.Collections.Generic;
using System.Management.Automation;

using PWSearchAssembly;

// This cmdlet runs a search and copies all returned documents to a destination location
// Where certain documents are already present in the destination, these are overwritten

// Useful when trying export a form which contains sub-level subFolders or where care needs to be taken as to what is exported or not

namespace DALVERIO
{
	/// <summary>
	/// Copies each search result into FolderPath, or into a matching subfolder tree beneath it. Any
	/// existing documents with the same file name or the same document name are deleted first.
	/// </summary>
	[Cmdlet(VerbsCommon.Copy, "PWDocumentsBySearch")]
	public class CopyPWDocumentsBySearch : Cmdlet
	{
        [Parameter(Position = 0, Mandatory = true)]
        public string SearchName { get; set; }

		[Parameter(Position = 1, Mandatory = true)]
		public string FolderPath { get; set; }

		[Parameter(Position = 2, Mandatory = false)]
		public SwitchParameter ReplicatePaths
		{
			get { return bCreatePaths; }
			set { bCreatePaths = value; }
		}
		private bool bCreatePaths = false;

		[Parameter(Position = 3, Mandatory = false)]
		public string DefaultStorageArea { get; set; }

		protected override void ProcessRecord()
		{
			// See if the root folder exists and abort if not

			Int32 iFolderProjectNo = PWWrapper.ProjectNoFromPath(FolderPath);
			if (iFolderProjectNo < 1)
			{
				WriteError(new ErrorRecord(new Exception(string.Format("Folder '{0}' not found", FolderPath)), "Folder not found",
					ErrorCategory.InvalidArgument, null));
				return;
			}

            DataTable dt = PWSearch.SearchForDocumentsByQueryName(SearchName, false);

			if (dt.Rows.Count == 0)
			{
				WriteError(new ErrorRecord(new Exception(string.Format("No documents returned by search '{0}'", SearchName)), "No documents found",
					ErrorCategory.InvalidResult, null));
				return;
			}

			WriteVerbose(string.Format("Found {0} documents to copy", dt.Rows.Count));

			int iCount = 0;

			// The cache of project paths and created folders avoids repeating lookups and folder
			// builds for documents in the same folder.
			SortedList<int, string> slProjectPaths = new SortedList<int, string>();
			SortedList<string, int> slCreatedFolders = new SortedList<string, int>();

			// Iterate through each returned document and copy over

			foreach (DataRow dr in dt.Rows)
			{
				if (1 != PWWrapper.aaApi_SelectDocument((int)dr["ProjectID"], (int)dr["DocumentId"]))
					continue;

				// Exclude version > 0

				if (0 != PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.SDO, 0))
					continue;

				if (!slProjectPaths.ContainsKey((int)dr["ProjectID"]))
					slProjectPaths.Add((int)dr["ProjectID"], PWWrapper.GetProjectNamePath2((int)dr["ProjectID"]));

				string sFileName = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.IDENTIFY, 0);
				String sOutputFileName = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.NAME, 0);

				Int32 iCurrentProjectNo = iFolderProjectNo;

				if (ReplicatePaths)
				{
					// See if the new folder exists and create if not
					// The test folder already exists, so can safely prepend the new folder supplied

					string sProjectPath = slProjectPaths[(int)dr["ProjectID"]];
					// The source folder's full path is appended beneath FolderPath. For example,
					// "Dest" plus "A\B" gives "Dest\A\B".
					string sFullFolderPath = FolderPath + @"\" + sProjectPath;

					iCurrentProjectNo = 0;
					if (slCreatedFolders.ContainsKey(sFullFolderPath))
						iCurrentProjectNo = slCreatedFolders[sFullFolderPath];
					else
					{
						// Use the source folder's settings unless a default storage area is given
						Int32 iStorageAreaId = 0;
						Int32 iEnvironmentId = 0;
						Int32 iProjectTypeId = 0;

						if (1 == PWWrapper.aaApi_SelectProject((int)dr["ProjectID"]))
						{
							iStorageAreaId = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.STORAGEKEY, 0);
							iEnvironmentId = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.MAINENVIRONMENTKEY, 0);
							iProjectTypeId = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.PROJECTTYPEKEY, 0);
						}

						if (!string.IsNullOrEmpty(DefaultStorageArea))
						{
							// An unknown storage area name is ignored, and the source folder's
							// storage is kept.
							if (PWWrapper.GetStorageAreaId(DefaultStorageArea) > 0)
								iStorageAreaId = PWWrapper.GetStorageAreaId(DefaultStorageArea);
						}

						iCurrentProjectNo = PWWrapper.BuildPathWithBackslashesOnly(sFullFolderPath,
							-1, iEnvironmentId, iStorageAreaId, iProjectTypeId);

						// Failed builds are not cached, so the build is retried for the next
						// document from that folder. The error is printed to the console, not
						// written to the error stream.
						if (iCurrentProjectNo > 0)
							slCreatedFolders.Add(sFullFolderPath, iCurrentProjectNo);
						else
							Console.WriteLine("Error creating '{0}'", sFullFolderPath);
					}
				}

				// A document whose target folder could not be built is skipped and not counted.
				if (iCurrentProjectNo > 0)
				{
					// Delete any entries with the same name to replicate source IIM content ... sometimes this
					// does happen e.g. two P numbers stored in same subFolders or old versions stored (less than v1)

					if (!string.IsNullOrEmpty(sFileName))
					{
						// aaApi_SelectDocumentsByNameProp

						Int32 iQueryCount = PWWrapper.aaApi_SelectDocumentsByNameProp(iCurrentProjectNo, sFileName, null, null, null);

						if (iQueryCount > 0)
					    {
							for (int i = 0; i < iQueryCount; i++)
							{
								// The ids are read from the result of the name query, which
								// replaces the source document selection. Only the selection made
								// by the last query stays in place.
								PWWrapper.aaApi_DeleteDocument(PWWrapper.DocumentDeleteMasks.ALLVERSIONS, iCurrentProjectNo,
									PWWrapper.aaApi_GetDocumentId(i));
							}
						}
					}

					// Clear subsequent documents before doing the copy with the same name

					if (!string.IsNullOrEmpty(sOutputFileName))
					{
						Int32 iQueryCount = PWWrapper.aaApi_SelectDocumentsByNameProp(iCurrentProjectNo, null, 
							sOutputFileName, null, null);

						if (iQueryCount > 0)
						{
							for (int i = 0; i < iQueryCount; i++)
							{
								PWWrapper.aaApi_DeleteDocument(PWWrapper.DocumentDeleteMasks.ALLVERSIONS, iCurrentProjectNo,
									PWWrapper.aaApi_GetDocumentId(i));
							}						}
					}

					// Copy across branches and references

					Int32 iReturnDocId = 0;

					// The copy uses the source ids from the row, not the current selection, so it
					// does not depend on the queries made above.
					if (PWWrapper.aaApi_CopyDocument((int)dr["ProjectID"], (int)dr["DocumentId"], iCurrentProjectNo, ref iReturnDocId,
						null, null, null, null, (PWWrapper.DocumentCopyFlags.COPYCONNECTORFILE | PWWrapper.DocumentCopyFlags.COPYAREAS)))
					{
						WriteVerbose(string.Format("Copied {0} OK", sOutputFileName));
						iCount++;
					}
					else
					{
						WriteError(new ErrorRecord(new Exception(string.Format("Error copying document '{0}'", sOutputFileName)), "Copy failed",
							ErrorCategory.InvalidResult, null));
					}
				}
			}

			WriteVerbose(string.Format("Copied {0} documents OK", iCount));
		}
	}
}
