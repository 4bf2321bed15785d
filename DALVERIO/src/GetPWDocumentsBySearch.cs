using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Data;
using PWSearchAssembly;

namespace DALVERIO {
    /// <summary>
    /// <para type="synopsis">Searches Project Wices for documents and returns an array of ProjectWiseDocument objects with all the attributes.</para>
    /// </summary>
    /// <example>
    /// <para type="description">Install the ProjectWise Powershell module on your PC, restart Powershell.</para>
    /// <code>Install-Module -Name DALVERIO</code>
    /// <para>Connect to Project Wise, ensure the proper environment is set.</para>
    /// <code>$env:PWENVFILE=[full name of Environment file]</code>
    /// <code>Connect-PWCmdlet -Dc [DC name] -Datasource [PWWorkspace Alias]</code>
    /// <para>Get an array of ProjectWiseDocuments contained in a folder</para>
    /// <code>$docArray=Get-PWDocumentsBySearch -FolderPath [Folder Path] </code>
    /// </example>
    [Cmdlet(VerbsCommon.Get, "PWDocumentsBySearch")]
    public class GetPWDocumentsBySearch : Cmdlet {
        /// <summary>
        /// <para type="description">Query to run. When this is used, it has no further parameters.</para>
        /// </summary>
        [Parameter(Position = 0)]
        public string SearchName { get; set; }

        /// <summary>
        /// <para type="description">Folder to run the simple search in.</para>
        /// </summary>
        [Parameter(Position = 1)]
        public string FolderPath { get; set; }

        /// <summary>
        /// <para type="description">Include old versions of the documents in Search.</para>
        /// </summary>
        [Parameter(Position = 2)]
        public SwitchParameter GetVersionsToo {
            get { return bGetVersionsToo; }
            set { bGetVersionsToo = value; }
        }

        private bool bGetVersionsToo = false;

        private bool bGetAttributes = false;
        /// <summary>
        /// <para type="description">Include attributes in returned values</para>
        /// </summary>
        [Parameter(Position = 3)]
        public SwitchParameter GetAttributes {
            get { return bGetAttributes; }
            set { bGetAttributes = value; }
        }

        private bool bJustThisFolder = false;
        /// <summary>
        /// <para type="description">Search within just this one folder</para>
        /// </summary>
        [Parameter(Position = 4)]
        public SwitchParameter JustThisFolder {
            get { return bJustThisFolder; }
            set { bJustThisFolder = value; }
        }

        /// <summary>
        /// <para type="description">Name or partial name of file</para>
        /// </summary>
        [Parameter(Position = 5)]
        public string FileName { get; set; }

        /// <summary>
        /// <para type="description">Document name or partial name</para>
        /// </summary>
        [Parameter(Position = 6)]
        public string DocumentName { get; set; }

        /// <summary>
        /// <para type="description">Name or partial name (with wildcards) to search within the query search string that Bentley provides (must translate to SQL(if Slow is not used)).</para>
        /// </summary>
        [Parameter(Position = 7)]
        public string SearchString { get; set; }

        /// <summary>
        /// <para type="description">Search within the named Environment, leave empty to search all.</para>
        /// </summary>
        [Parameter(Position = 8)]
        public string Environment { get; set; }

        /// <summary>
        /// <para type="description">Optional list of attributes to search within the query. Pass as Hashtable of attribute values with '@' prefix remove, {"Test Attr"="32"}</para>
        /// </summary>
        [Parameter(Position = 9)]
        public System.Collections.Hashtable Attributes { get; set; }

        /// <summary>
        /// <para type="description">Switch to search the data with PW Functions instead of SQL, a lot slower but will filter properly on @ attributes.</para>
        /// </summary>
        [Parameter(Position = 10)]
        public SwitchParameter Slow { get; set; }

        /// <summary>
        /// Builds ProjectWiseDocument objects from the rows of a DataTable and writes them
        /// enumerated. An empty result is reported as a non-terminating error rather than an empty
        /// output.
        /// </summary>
        protected override void ProcessRecord() {

            DataTable dt = new DataTable();
            List<CommonTypes.ProjectWiseDocument> pwDocs = new List<CommonTypes.ProjectWiseDocument>();
            int iProjectId = 0;
            // execute a named search?
            if (!string.IsNullOrEmpty(SearchName)) {
                // we were passed a query name to use.
                dt = PWSearch.SearchForDocumentsByQueryNameReturningWorkflowsStatesFileSizes(SearchName, Slow);

            } else {
                // check for passed folder information
                if (!string.IsNullOrEmpty(FolderPath)) {
                    iProjectId = PWWrapper.ProjectNoFromPath(FolderPath);
                    // Ids below 1 mean the path was not resolved. Without FolderPath, iProjectId
                    // stays 0 and the search is not limited to a folder.
                    if (iProjectId < 1) {
                        ThrowTerminatingError(new System.Management.Automation.ErrorRecord(new Exception(string.Format("Folder '{0}' not found", FolderPath)), string.Format("Folder '{0}' not found", FolderPath), ErrorCategory.InvalidOperation, null));
                        return;
                    }
                }

                // Keys are compared case-insensitively, so "Test Attr" and "test attr" collapse to
                // the first one seen.
                System.Collections.Generic.SortedList<string, string> oAtts = new SortedList<string, string>(StringComparer.CurrentCultureIgnoreCase);
                string sQueryToRun = string.Empty;
                // Zero is passed when no Environment is named, which searches all environments. An
                // unresolved name is passed on as whatever GetEnvironmentId returns.
                int iEnvironment = 0;
                if (!string.IsNullOrEmpty(this.Environment))
                    iEnvironment = PWWrapper.GetEnvironmentId(this.Environment);

                if (Attributes != null) {
                    if (Attributes.Count > 0) {
                        foreach (System.Collections.DictionaryEntry pair in Attributes) {
                            // Duplicate keys keep the first value. A null value in the Hashtable
                            // throws on ToString.
                            if (!oAtts.ContainsKey(pair.Key.ToString()))
                                oAtts.Add(pair.Key.ToString(), pair.Value.ToString());
                        }
                    }
                }

                // JustThisFolder is inverted into the include-subfolders flag, and GetVersionsToo
                // into the latest-only flag. sQueryToRun is always empty here.
                dt = PWSearch.SearchForDocuments(iProjectId, !bJustThisFolder, SearchString,
                    true, true, true, DocumentName, FileName, sQueryToRun, !bGetVersionsToo, iEnvironment, oAtts, Slow);
            }
            if (dt.Rows.Count == 0) {
                if (!string.IsNullOrEmpty(SearchName)) {
                    WriteError(new ErrorRecord(new Exception(string.Format("No documents returned by search '{0}'", SearchName)), "No documents found", ErrorCategory.InvalidResult, null));
                } else {
                    WriteError(new ErrorRecord(new Exception(string.Format("No documents returned by search of folder '{0}'", FolderPath)), "No documents found", ErrorCategory.InvalidResult, null));
                }
            } else {
                WriteVerbose(string.Format("Found {0} documents", dt.Rows.Count));
                foreach (DataRow dr in dt.Rows) {
                    CommonTypes.ProjectWiseDocument pDoc = new CommonTypes.ProjectWiseDocument();
                    // With GetAttributes the document is reloaded by GUID with its attributes.
                    // Otherwise it is filled from the row, and each Old* field is set equal to its
                    // current value so that later edits can be found by comparing the two.
                    if (bGetAttributes)
                        pDoc = new CommonTypes.ProjectWiseDocument(dr["DocumentGUID"].ToString(), bGetAttributes);
                    else {
                        pDoc.Name = dr["DocumentName"].ToString();
                        pDoc.OldName = dr["DocumentName"].ToString();
                        pDoc.FileName = dr["DocumentFileName"].ToString();
                        pDoc.OldFileName = dr["DocumentFileName"].ToString();
                        pDoc.DocumentGUIDString = dr["DocumentGUID"].ToString();
                        pDoc.DocumentGUID = new Guid(dr["DocumentGUID"].ToString());
                        // These casts assume the columns are Int32. A DBNull or a different
                        // numeric type throws InvalidCastException.
                        pDoc.ProjectID = (int)dr["ProjectId"];
                        pDoc.DocumentID = (int)dr["DocumentId"];
                        pDoc.Description = dr["DocumentDescription"].ToString();
                        pDoc.OldDescription = dr["DocumentDescription"].ToString();
                        pDoc.Version = dr["DocumentVersion"].ToString();
                        pDoc.OldVersion = dr["DocumentVersion"].ToString();
                        pDoc.VersionSequence = (int)dr["DocumentVersionSequence"];
                    }
                    pwDocs.Add(pDoc);

                }
                WriteObject(pwDocs.ToArray(), true);
            }

        }
    }
}
