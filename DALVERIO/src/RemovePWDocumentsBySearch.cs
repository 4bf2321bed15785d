using System;
using System.Data;
using System.Management.Automation;

using PWSearchAssembly;

// This cmdlet runs a search and deletes all documents
// and their connector files from the PW Vault
//
// Useful when trying tidy up a form which contains sub-level subFolders or where care needs to be taken
// as to what is deleted or not

// Remove-PWDocumentsBySearch -SearchName "Test files v3"

namespace DALVERIO
{
	[Cmdlet(VerbsCommon.Remove, "PWDocumentsBySearch")]
	public class RemovePWDocumentsBySearch : Cmdlet
	{
		[Parameter(Position = 0, Mandatory = true)]
		public string SearchName { get; set; }

		/// <summary>
		/// Deletes every document the search returns, with all its versions. Rows that cannot be
		/// selected are skipped.
		/// </summary>
		protected override void ProcessRecord()
		{
			DataTable dt = PWSearch.SearchForDocumentsByQueryNameReturningWorkflowsStatesFileSizes(SearchName, false);

			if (dt.Rows.Count == 0)
			{
				WriteError(new ErrorRecord(new Exception(string.Format("No documents returned by search '{0}'", SearchName)), "No documents found",
					ErrorCategory.InvalidResult, null));
				return;
			}

			WriteVerbose(string.Format("Found {0} documents to delete", dt.Rows.Count));

			int iCount = 0;

			// Iterate through each returned document and delete it

			foreach (DataRow dr in dt.Rows)
			{
				if (1 != PWWrapper.aaApi_SelectDocument((int)dr["ProjectID"], (int)dr["DocumentId"]))
					continue;

				// Set return status to false to avoid a prompt for locked files
				PWWrapper.aaApi_SetDocumentFinalStatus((int)dr["ProjectID"], PWWrapper.aaApi_GetDocumentId(0), false, string.Empty);

				// A failure is reported only in verbose output and does not stop the loop, so the
				// final count shows only the successful deletions.
				if (!PWWrapper.aaApi_DeleteDocument(PWWrapper.DocumentDeleteMasks.ALLVERSIONS, (int)dr["ProjectID"],
						PWWrapper.aaApi_GetDocumentId(0)))
				{
                    WriteVerbose(string.Format("Error: Could not delete '{0}' Error number {1}",
                        PWWrapper.GetDocumentNamePath((int)dr["ProjectID"], PWWrapper.aaApi_GetDocumentId(0)),
                        PWWrapper.aaApi_GetLastErrorId()));
				}
				else
				{
					// DocumentName comes from the search row, because the document no longer
					// exists once it has been deleted.
					WriteVerbose(string.Format("Deleted '{0}' OK", dr["DocumentName"].ToString()));
					iCount++;
				}
			}

			WriteVerbose(string.Format("Deleted {0} documents OK", iCount));
		}
	}
}
