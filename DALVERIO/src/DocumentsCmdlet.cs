/*
 * Cmdlets that act on documents piped in as ProjectWiseDocument objects: stamping the file-updated
 * time, setting attribute values, pruning old versions, deleting documents and moving them to
 * another folder. Each cmdlet's ProcessRecord first checks its parameters and parameter set name,
 * then calls one private worker that goes through the documents and calls PWWrapper functions or
 * SQL statements for each one. The select-style PWWrapper calls fill a result set, and the
 * property getters that follow read that result set by row index. So each group of getter reads
 * must come straight after the select call it belongs to. The workers record failures by logging
 * through BPSUtilities.WriteLog or WriteVerbose and go on to the next document instead of
 * throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Management.Automation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using static DALVERIO.CommonTypes;
using PWWrapper;

namespace DALVERIO
{
    /// <summary>
    /// Sets o_fupdatetime to the current UTC time, or to local time with -UseLocalTime, by running
    /// a direct SQL update for each piped document. It then passes the input documents on down the
    /// pipeline.
    /// </summary>
    [Cmdlet(VerbsData.Update, "PWDocumentFileUpdateTimeToNow", DefaultParameterSetName = "InputDocument")]
    public class UpdatePWDocumentFileUpdateTimeToNow : PSCmdlet
    {
        /// <summary>
        /// Backing field for InputDocument; ProcessRecord reads it again for the total count and
        /// for the output.
        /// </summary>
        private ProjectWiseDocument[] inputDocuments;

        // Declare the parameters for the cmdlet.
        [Parameter(ParameterSetName = "InputDocument", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public ProjectWiseDocument[] InputDocument
        {
            get { return inputDocuments; }
            set { inputDocuments = value; }
        }

        /// <summary>
        /// When present, the stamp comes from DateTime.Now; when absent, it comes from
        /// DateTime.UtcNow.
        /// </summary>
        [Parameter]
        public SwitchParameter UseLocalTime
        {
            get; set;
        }
        /// <summary>
        /// Returns true only when the single UPDATE statement reports success; a failed statement
        /// is logged and gives false. The SQL dialect is picked from the active datasource's native
        /// type.
        /// </summary>
        private bool SetFileUpdatedDateToCurrentLocalDate(int iProjectId, int iDocumentId)
        {
            string sql = string.Empty;
            bool bCreated = false;
            // The condition reduces to type == 5 || type == 20 || type == 1. For example, type 5
            // takes this to_date branch, while type 2 takes the convert(datetime) branch.
            if (!((PWWrapper.aaApi_GetActiveDatasourceNativeType() != 5)
                    && (PWWrapper.aaApi_GetActiveDatasourceNativeType() != 20))
               || (PWWrapper.aaApi_GetActiveDatasourceNativeType() == 1))
            {
                // d2 pads month, day, hour, minute and second to two digits and d4 pads the year
                // to four, so month 3 and hour 9 come out as 03 and 09. This matches the
                // MM/DD/YYYY HH24:MI:SS mask.
                string now = string.Format("{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}",
                    DateTime.Now.Month,
                    DateTime.Now.Day,
                    DateTime.Now.Year,
                    DateTime.Now.Hour,
                    DateTime.Now.Minute,
                    DateTime.Now.Second
                    );
                // o_original=0 limits the update to the row whose o_itemno is the given id, not
                // rows of its versions.
                sql = string.Format("update v_dms_doc set o_fupdatetime=to_date('{0}', 'MM/DD/YYYY HH24:MI:SS') where o_projectno = {1} and o_itemno = {2} and o_original=0",
                    now, iProjectId, iDocumentId);

                // ExecuteSqlStatement gives only a bool, so the full SQL text goes to the log for
                // diagnosis.
                if (!PWWrapper.aaApi_ExecuteSqlStatement(sql))
                {
                    BPSUtilities.WriteLog(String.Format("SQL statement failed: {0}", sql));
                }
                else
                {
                    bCreated = true;
                }
            }
            else
            {
                // Same MM/DD/YYYY HH:MM:SS text, but here convert(datetime, ...) parses it without
                // an explicit mask.
                string now = string.Format("{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}",
                    DateTime.Now.Month,
                    DateTime.Now.Day,
                    DateTime.Now.Year,
                    DateTime.Now.Hour,
                    DateTime.Now.Minute,
                    DateTime.Now.Second
                    );
                sql = string.Format("UPDATE v_dms_doc SET o_fupdatetime=convert(datetime, '{0}') where (o_projectno = {1} and o_itemno = {2} and o_original=0)",
                now, iProjectId, iDocumentId);

                if (!PWWrapper.aaApi_ExecuteSqlStatement(sql))
                {
                    BPSUtilities.WriteLog(String.Format("SQL statement failed: {0}", sql));
                }
                else
                {
                    bCreated = true;
                }
            }

            return bCreated;
        }

        /// <summary>
        /// Same as the local-time method in dialect choice, SQL text and return value; only the
        /// clock source differs.
        /// </summary>
        private bool SetFileUpdatedDateToCurrentUTCDate(int iProjectId, int iDocumentId)
        {
            string sql = string.Empty;
            bool bCreated = false;
            if (!((PWWrapper.aaApi_GetActiveDatasourceNativeType() != 5)
                             && (PWWrapper.aaApi_GetActiveDatasourceNativeType() != 20))
                        || (PWWrapper.aaApi_GetActiveDatasourceNativeType() == 1))
            {
                // UtcNow supplies every component here, so the stored value is the UTC wall time
                // with no zone marker.
                string now = string.Format("{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}",
                    DateTime.UtcNow.Month,
                    DateTime.UtcNow.Day,
                    DateTime.UtcNow.Year,
                    DateTime.UtcNow.Hour,
                    DateTime.UtcNow.Minute,
                    DateTime.UtcNow.Second
                    );
                sql = string.Format("update v_dms_doc set o_fupdatetime=to_date('{0}', 'MM/DD/YYYY HH24:MI:SS') where o_projectno = {1} and o_itemno = {2} and o_original=0",
                    now, iProjectId, iDocumentId);

                if (!PWWrapper.aaApi_ExecuteSqlStatement(sql))
                {
                    BPSUtilities.WriteLog(String.Format("SQL statement failed: {0}", sql));
                }
                else
                {
                    bCreated = true;
                }
            }
            else
            {
                string now = string.Format("{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}",
                    DateTime.UtcNow.Month,
                    DateTime.UtcNow.Day,
                    DateTime.UtcNow.Year,
                    DateTime.UtcNow.Hour,
                    DateTime.UtcNow.Minute,
                    DateTime.UtcNow.Second
                    );
                sql = string.Format("UPDATE v_dms_doc SET o_fupdatetime=convert(datetime, '{0}') where (o_projectno = {1} and o_itemno = {2} and o_original=0)",
                now, iProjectId, iDocumentId);

                if (!PWWrapper.aaApi_ExecuteSqlStatement(sql))
                {
                    BPSUtilities.WriteLog(String.Format("SQL statement failed: {0}", sql));
                }
                else
                {
                    bCreated = true;
                }
            }

            return bCreated;
        }

        /// <summary>
        /// Runs once per pipeline input. It collects the bound documents, updates each one's time
        /// and counts successes for the verbose message.
        /// </summary>
        protected override void ProcessRecord()
        {
            List<ProjectWiseDocument> docsToProcess = new List<ProjectWiseDocument>();
            // Only the InputDocument parameter set exists, so the default branch is reached only
            // by an unexpected set name and stops the pipeline.
            switch (this.ParameterSetName)
            {
                case "InputDocument":
                    docsToProcess.AddRange(this.InputDocument);
                    break;
                default:
                    {
                        this.ThrowTerminatingError(new ErrorRecord(new ArgumentException("Bad ParameterSetName"), "Unable To Find Input Documents", ErrorCategory.InvalidOperation, null));
                        return;

                    }
            }
            // Tries to create v_dms_doc as a view over dms_doc before the updates. Its result is
            // not checked, so the updates below run whether or not this statement succeeds.
            PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_doc as select * from dms_doc");

            int docsUpdated = 0;
            foreach (ProjectWiseDocument document in docsToProcess)
            {
                // Any number of documents is handled with the same clock choice; each successful
                // update adds one to docsUpdated.
                if (UseLocalTime)
                {
                    if (SetFileUpdatedDateToCurrentLocalDate(document.ProjectID, document.DocumentID)) docsUpdated++;
                }
                else
                {
                    if (SetFileUpdatedDateToCurrentUTCDate(document.ProjectID, document.DocumentID)) docsUpdated++;
                }
            }

            // The denominator is inputDocuments.Length, the array bound for this ProcessRecord
            // call, which here equals the number of documents processed.
            WriteVerbose(String.Format("Updated {0} documents successfully of {1} passed in.", docsUpdated, inputDocuments.Length));
            // enumerateCollection true writes each document as a separate pipeline object,
            // whatever the outcome of its update.
            WriteObject(inputDocuments, true);            
        }
    } //End Class



    
    /// <summary>
    /// Writes the name/value pairs of -Attributes to each piped document. For the active document
    /// it goes through PWWrapper.SetAttributesValues; for other documents it runs SQL against the
    /// project's environment table. Its output is either the documents or a single bool.
    /// </summary>
    [Cmdlet(VerbsData.Update, "PWDocumentAttributes", DefaultParameterSetName = "InputDocuments")]
    public class UpdatePWDocumentAttributes : PSCmdlet
    {
        private ProjectWiseDocument[] inputDocuments;

        // Declare the parameters for the cmdlet.
        [Parameter(ParameterSetName = "InputDocuments", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public ProjectWiseDocument[] InputDocuments
        {
            get { return inputDocuments; }
            set { inputDocuments = value; }
        }

        /// <summary>
        /// Keys are attribute (column) names and values are turned into strings; an empty table is
        /// rejected in ProcessRecord.
        /// </summary>
        [Parameter(Position = 1, Mandatory = true)]
        public Hashtable Attributes
        {
            get; set;
        }

        /// <summary>
        /// When set, the cmdlet writes one bool that is true only if every document in this call
        /// was updated. An empty input array gives 0 == 0, so true.
        /// </summary>
        [Parameter(Position = 2)]
        public SwitchParameter ReturnBoolean
        {
            get;
            set;
        }

        /// <summary>
        /// Returns how many documents had every attribute write succeed. A document counts as
        /// failed if any single write fails, but the remaining writes for it are still tried.
        /// </summary>
        private int UpdateDocumentAttributes(List<ProjectWiseDocument> docsToProcess)
        {
            //Check to make sure that all keys are lowercase

            Dictionary<string, string> htAttributeNameValuePairs = new Dictionary<string, string>();
            // Keys are lower-cased, and when two keys differ only by case, the one met first in
            // the Hashtable's enumeration wins. A null value throws a NullReferenceException at
            // ToString.
            foreach (System.Collections.DictionaryEntry kvp in Attributes)
            {
                if (!htAttributeNameValuePairs.ContainsKey(kvp.Key.ToString().ToLower()))
                    htAttributeNameValuePairs.Add(kvp.Key.ToString().ToLower(), kvp.Value.ToString());
            }

            // Builds the same lower-cased pairs as a Hashtable, because the no-links
            // SetAttributesValues call takes that type while the other call takes the Dictionary.
            Hashtable attributeNameValuePairs = new Hashtable();
            foreach (System.Collections.DictionaryEntry kvp in Attributes)
            {
                if (!attributeNameValuePairs.ContainsKey(kvp.Key.ToString().ToLower()))
                    attributeNameValuePairs.Add(kvp.Key.ToString().ToLower(), kvp.Value.ToString());
            }

            int docsupdated = 0;
            foreach (ProjectWiseDocument document in docsToProcess)
            {
                // Starts true and only ever turns false, so one failed write marks the whole
                // document as not updated.
                Boolean bSetCorrectly = true;
                // OriginalNumber 0 selects the attribute-API path; any other value goes to the
                // direct SQL path below.
                if (document.OriginalNumber == 0)
                {
                    // The link count decides which SetAttributesValues call is used: 0 gives the
                    // Hashtable form, and any other count gives the Dictionary form with false as
                    // its extra argument.
                    int numLinks = PWWrapper.aaApi_SelectLinks(document.ProjectID, document.DocumentID);
                    if (numLinks == 0)
                    {
                        if (!PWWrapper.SetAttributesValues(document.ProjectID, document.DocumentID, attributeNameValuePairs))
                        {
                            bSetCorrectly = false;
                            BPSUtilities.WriteLog("Attribute create failed: {0}", PWWrapper.aaApi_GetLastErrorId());
                        }
                    }
                    else
                    {
                        if (!PWWrapper.SetAttributesValues(document.ProjectID, document.DocumentID, htAttributeNameValuePairs, false))
                        {
                            bSetCorrectly = false;
                            BPSUtilities.WriteLog("Attribute update failed: {0}", PWWrapper.aaApi_GetLastErrorId());
                        }
                    }
                }
                else
                {
                    // Out-parameters for aaApi_GetEnvTableInfoByProject; only iTableIndex is used
                    // afterwards, to select the table.
                    int iNumTables = 0;
                    int iTableIndex = 0;
                    int iDSIndex = 0;

                    // If either the table lookup or the table select fails, the document counts as
                    // failed and no SQL runs for it.
                    if (PWWrapper.aaApi_GetEnvTableInfoByProject(document.ProjectID, ref iNumTables, ref iTableIndex, ref iDSIndex))
                    {
                        if (1 == PWWrapper.aaApi_SelectTable(iTableIndex))
                        {
                            // Reads the environment table name from row 0 of the table selection
                            // just made; this becomes the UPDATE target.
                            string tableName = PWWrapper.aaApi_GetTableStringProperty(PWWrapper.TableProperty.Enum_TableProp_EnvTableName, 0);
                            foreach (KeyValuePair<string, string> kvp in htAttributeNameValuePairs)
                            {
                                // Keys that are not plain identifiers (letters, digits,
                                // underscore, not starting with a digit) make both updates below
                                // fail, so no SQL with that key is run.
                                bool isColumnName = Regex.IsMatch(kvp.Key, "^[A-Za-z_][A-Za-z0-9_]*$");
                                // First try writes the value as a quoted string, with single
                                // quotes doubled, so O'Neil becomes 'O''Neil'.
                                string sql = String.Format("update {0} set {1} = '{2}' where o_projectno = {3} and o_itemno = {4}", tableName, kvp.Key, kvp.Value.Replace("'", "''"), document.ProjectID, document.DocumentID);
                                if (!isColumnName || !PWWrapper.aaApi_ExecuteSqlStatement(sql))
                                {
                                    double numericValue;
                                    // Fallback writes the value unquoted, and only when it parses
                                    // as an invariant-culture double. For example, "12.5" gives
                                    // set cost = 12.5, while "abc" fails the parse and the
                                    // attribute counts as failed without a second statement.
                                    sql = String.Format("update {0} set {1} = {2} where o_projectno = {3} and o_itemno = {4}", tableName, kvp.Key, kvp.Value, document.ProjectID, document.DocumentID);
                                    if (!isColumnName
                                        || !double.TryParse(kvp.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out numericValue)
                                        || !PWWrapper.aaApi_ExecuteSqlStatement(sql))
                                    {
                                        bSetCorrectly = false;
                                        BPSUtilities.WriteLog("Setting attribute on a version failed.");
                                    }
                                }
                            }
                        }
                        else { bSetCorrectly = false; }
                    }
                    else { bSetCorrectly = false; }
                }
                // Counted only after all keys for this document have been tried.
                if (bSetCorrectly) docsupdated++;
            }


            return docsupdated;
        }

        protected override void ProcessRecord()
        {
            List<ProjectWiseDocument> docsToProcess = new List<ProjectWiseDocument>();
            // Checked before the parameter set switch, so an empty table stops the pipeline even
            // for valid input documents.
            if (Attributes.Count == 0)
            {
                this.ThrowTerminatingError(new ErrorRecord(new ArgumentException("No attribute values passed"), "No attribute values passed", ErrorCategory.InvalidOperation, null));
                return;
            }
            switch (this.ParameterSetName)
            {
                case "InputDocuments":
                    docsToProcess.AddRange(this.InputDocuments);
                    break;
                default:
                    {
                        this.ThrowTerminatingError(new ErrorRecord(new ArgumentException("Bad ParameterSetName"), "Unable To Find Input Documents", ErrorCategory.InvalidOperation, null));
                        return;
                    }
            }


            int docsUpdated = UpdateDocumentAttributes(docsToProcess);

            WriteVerbose(String.Format("Updated {0} documents successfully of {1} passed in.", docsUpdated, docsToProcess.Count));

            // Success is judged per ProcessRecord call, so with one document per pipeline item
            // each call writes its own bool.
            if (ReturnBoolean)
            {
                if (docsUpdated == docsToProcess.Count)
                    WriteObject(true);
                else
                    WriteObject(false);
            }
            else
            {
                // Without -ReturnBoolean, the documents are written one by one whether or not
                // their updates succeeded.
                WriteObject(docsToProcess.ToArray(), true);
            }
        }
    } //End Class


    /// <summary>
    /// Deletes the lowest-numbered versions of each active piped document and keeps the highest
    /// NumberOfVersionsToKeep. It writes nothing to the pipeline; progress goes only to the log.
    /// </summary>
    [Cmdlet(VerbsCommon.Remove, "PWDocumentVersions", DefaultParameterSetName = "InputDocument")]
    public class RemoveWDocumentVersions : PSCmdlet
    {
        private ProjectWiseDocument[] inputDocuments;

        // Declare the parameters for the cmdlet.
        [Parameter(ParameterSetName = "InputDocument", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public ProjectWiseDocument[] InputDocument
        {
            get { return inputDocuments; }
            set { inputDocuments = value; }
        }

        /// <summary>
        /// A positive count keeps that many newest versions, -1 deletes all versions, and 0 is
        /// rejected in ProcessRecord. Other negative numbers also delete all versions, because
        /// numToDelete is reset to versions.Count.
        /// </summary>
        [Parameter(Position = 1, Mandatory = true)]
        public int NumberOfVersionsToKeep
        {
            get;
            set;
        }


        /// <summary>
        /// Walks inputDocuments directly and skips any document whose OriginalNumber is not 0, so
        /// versions passed in themselves are ignored.
        /// </summary>
        private void RemoveVersions()
        {
            foreach (ProjectWiseDocument document in inputDocuments)
            {
                if (document.OriginalNumber == 0)
                {
                    // get all versions
                    int numVersions = PWWrapper.aaApi_SelectDocumentVersions(document.ProjectID, document.DocumentID);
                    if (numVersions > 0)
                    {
                        BPSUtilities.WriteLog("Number of versions: {0}", numVersions);
                        // create a sorted array of versions
                        SortedList<int, int> versions = new SortedList<int, int>();
                        // Reads version number and id from the rows of the SelectDocumentVersions
                        // result; both getters must run before any other select call replaces
                        // those rows.
                        for (int i = 0; i < numVersions; i++)
                        {
                            int versionNumber = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.Enum_DocProp_Version, i);
                            int versionID = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.Enum_DocProp_Id, i);
                            // The document's own id is left out so it can never be deleted here.
                            // If two rows share a version number, only the first is kept and the
                            // later one is never deleted.
                            if (versionID != document.DocumentID)
                            {
                                if (!versions.ContainsKey(versionNumber))
                                {
                                    versions.Add(versionNumber, versionID);
                                    BPSUtilities.WriteLog("Added version {0}, id {1}", versionNumber, versionID);
                                }
                            }
                        }

                        // For example, versions 1–5 with a keep count of 2 give numToDelete 3, so
                        // versions 1, 2 and 3 are deleted. With 2 versions and a keep count of 5,
                        // nothing is deleted.
                        if (versions.Count > NumberOfVersionsToKeep)
                        {
                            int numToDelete = versions.Count - NumberOfVersionsToKeep;
                            if (NumberOfVersionsToKeep < 0) numToDelete = versions.Count;
                            BPSUtilities.WriteLog("Deleting {0} versions", numToDelete);
                            for (int i = 0; i < numToDelete; i++)
                            {
                                BPSUtilities.WriteLog("Deleting {0}", i);
                                // SortedList.Values is ordered by ascending version number, so
                                // index i reaches the oldest versions first. A failed delete is
                                // logged and the loop goes on.
                                if (!PWWrapper.aaApi_DeleteDocument(PWWrapper.DocumentDeleteMasks.None, document.ProjectID, versions.Values[i]))
                                {
                                    BPSUtilities.WriteLog("Error deleting a version {0}", PWWrapper.aaApi_GetLastErrorId());
                                }
                                else
                                {
                                    BPSUtilities.WriteLog("Deleted OK");
                                }

                            }
                        }
                    }
                }
            }
        }

        protected override void ProcessRecord()
        {
            List<ProjectWiseDocument> docsToProcess = new List<ProjectWiseDocument>();
            // Stops the pipeline before any deletion, since 0 would otherwise delete every version
            // the same way -1 does.
            if (NumberOfVersionsToKeep == 0)
            {
                this.ThrowTerminatingError(new ErrorRecord(new ArgumentException("Pass -1 to delete all versions. 0 is invalid"), "Pass -1 to delete all versions. 0 is invalid", ErrorCategory.InvalidOperation, null));
                return;
            }
            switch (this.ParameterSetName)
            {
                case "InputDocument":
                    docsToProcess.AddRange(this.InputDocument);
                    break;
                default:
                    {
                        this.ThrowTerminatingError(new ErrorRecord(new ArgumentException("Bad ParameterSetName"), "Unable To Find Input Documents", ErrorCategory.InvalidOperation, null));
                        return;
                    }
            }

            // RemoveVersions reads the inputDocuments field rather than docsToProcess; both hold
            // the same documents for this call.
            RemoveVersions();
        }
    } //End Class

    /// <summary>
    /// Deletes each piped document, moving it to the trash with -UseSoftDelete, and checks each
    /// deletion by trying to select the document again. It writes one bool per ProcessRecord call.
    /// </summary>
    [Cmdlet(VerbsCommon.Remove, "PWDocuments", DefaultParameterSetName = "InputDocument")]
    public class RemoveWDocuments : PSCmdlet
    {
        private ProjectWiseDocument[] inputDocuments;

        [Parameter(ParameterSetName = "InputDocument", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public ProjectWiseDocument[] InputDocument
        {
            get { return inputDocuments; }
            set { inputDocuments = value; }
        }

        /// <summary>
        /// Switches the delete flag from None to ToTrash; no other flag combination is used by this
        /// cmdlet.
        /// </summary>
        [Parameter(Position = 1)]
        public SwitchParameter UseSoftDelete
        {
            get;
            set;
        }

        /// <summary>
        /// Delete document Flags
        /// </summary>
        public enum DocumentDeleteMasks
        {
            /// <summary>
            /// Bit flags that can be combined with |; ToTrash is 64, which is 0x40.
            /// </summary>
            None = 0,
            NoSetChild = 0x00000001,
            NoSetParent = 0x00000002,
            MoveAction = 0x00000004,
            IncludeVersions = 0x00000008,
            ToTrash = 64
        }

        /// <summary>
        /// Sequential Unicode layout so the array can be marshalled to native code. bProcessed is
        /// marshalled as a 4-byte Win32 BOOL, not a 1-byte bool.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct AaTaskItem
        {
            public PWWrapper.AaDocItem lpDocuments;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bProcessed;
            public int iErrorId;
        };

        /// <summary>
        /// P/Invoke signatures from dmawin.dll; modifiedGuiFlags is passed by ref so the native
        /// side can write back an updated flag value.
        /// </summary>
        [DllImport("dmawin.dll", CharSet = CharSet.Unicode)]
        public extern static bool aaApi_DeleteDocumentExt(PWWrapper.DocumentDeleteMasks uiFlags, int iProjectId, int iDocumentId, UInt32 guiFlags, ref UInt32 modifiedGuiFlags);

        [DllImport("dmawin.dll", CharSet = CharSet.Unicode)]
        public extern static int aaApi_DeleteDocuments2(PWWrapper.DocumentDeleteMasks uiFlags, [In] AaTaskItem[] arrTaskItems, int iTaskCount, UInt32 uiGuiFlags, ref UInt32 modifiedGuiFlags);

        [DllImport("dmawin.dll", CharSet = CharSet.Unicode)]
        public extern static int aaApi_ExecuteDocumentCommand(UInt32 uiCommandId, int iCount, [In] PWWrapper.AaDocItem[] arrDocItem);

        [DllImport("dmawin.dll", CharSet = CharSet.Unicode)]
        public extern static bool aaApi_DeleteDocumentWithGUI(PWWrapper.DocumentDeleteMasks uiFlags, int iProjectId, int iDocumentId, UInt32 guiFlags, ref UInt32 modifiedGuiFlags, ref IntPtr bufDeletedDocs);

        /// <summary>
        /// This class's own import from dmscli.dll, taking this class's DocumentDeleteMasks;
        /// RemoveDocuments calls this one rather than the PWWrapper version.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public extern static bool aaApi_DeleteDocument(DocumentDeleteMasks uiFlags, int iProjectId, int iDocumentId);


        /// <summary>
        /// Deletes each document in inputDocuments and writes a verbose line for each result. A
        /// failed delete does not stop the remaining documents from being deleted.
        /// </summary>
        private bool RemoveDocuments()
        {
            // This starts true and turns false once any delete fails, or any document can still be
            // selected after its delete reported success.
            bool removedAtLeastOne = true;
            foreach (ProjectWiseDocument document in inputDocuments)
            {
                DocumentDeleteMasks theFlags = DocumentDeleteMasks.None;
                if (UseSoftDelete) theFlags = DocumentDeleteMasks.ToTrash;
                if (aaApi_DeleteDocument(theFlags, document.ProjectID, document.DocumentID))
                {
                    // A successful delete is trusted only if selecting the same project and
                    // document id afterwards returns 0 rows.
                    if (0 == PWWrapper.aaApi_SelectDocument(document.ProjectID, document.DocumentID)) WriteVerbose("Deleted OK");
                    else
                    {
                        WriteVerbose(string.Format("Error deleting document {0}", PWWrapper.aaApi_GetLastErrorId()));
                        removedAtLeastOne = false;
                    }
                }
                else
                {
                    WriteVerbose(string.Format("Error deleting document {0}", PWWrapper.aaApi_GetLastErrorId()));
                    removedAtLeastOne = false;
                }
            }
            return removedAtLeastOne;
        }

        protected override void ProcessRecord()
        {
            List<ProjectWiseDocument> docsToProcess = new List<ProjectWiseDocument>();
            switch (this.ParameterSetName)
            {
                case "InputDocument":
                    docsToProcess.AddRange(this.InputDocument);
                    break;
                default:
                    {
                        this.ThrowTerminatingError(new ErrorRecord(new ArgumentException("Bad ParameterSetName"), "Unable To Find Input Documents", ErrorCategory.InvalidOperation, null));
                        return;
                    }
            }

            // Writes a single bool, which is false if any document in this call failed its delete
            // or could still be selected.
            WriteObject(RemoveDocuments());
        }
    } //End Class


    /// <summary>
    /// Moves piped documents into the folder named by -TargetFolderPath. Same-named documents
    /// already in that folder are first hard-deleted or, with -CreateVersion, receive the source as
    /// a new version. Documents in the result are written to the pipeline.
    /// </summary>
    [Cmdlet(VerbsCommon.Move, "PWDocumentsToFolder", DefaultParameterSetName = "InputDocument")]
    public class MovePWDocumentsToFolder : PSCmdlet
    {
        private ProjectWiseDocument[] inputDocuments;

        [Parameter(ParameterSetName = "InputDocument", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public ProjectWiseDocument[] InputDocument
        {
            get { return inputDocuments; }
            set { inputDocuments = value; }
        }

        /// <summary>
        /// Resolved to a project number with GetProjectNoFromPath; a result below 1 ends the call
        /// after logging, with no output and no error record.
        /// </summary>
        [Parameter(Position = 1, Mandatory = true)]
        public string TargetFolderPath
        {
            get;set;
            }

        /// <summary>
        /// When a name clash exists, the source is turned into a new version of the existing target
        /// document instead of replacing it.
        /// </summary>
        [Parameter(Position = 2)]
        public SwitchParameter CreateVersion
            {
            get; set;
            }

        /// <summary>
        /// By default the moved document's state is carried over when it matches the target
        /// folder's default; this switch skips that work.
        /// </summary>
        [Parameter(Position = 3)]
        public SwitchParameter DoNotPreserveState
        {
            get; set;
        }


        /// <summary>
        /// Returns a ProjectWiseDocument for each document that ended up in iTargetFolder, built
        /// from the target folder id and the resulting document id. Documents whose move or
        /// versioning failed are left out of the result.
        /// </summary>
        private List<ProjectWiseDocument> MoveDocuments(int iTargetFolder)
        {
            List<ProjectWiseDocument> movedDocs = new List<ProjectWiseDocument>();
            foreach (ProjectWiseDocument document in inputDocuments)
            {
                int iUnused = 0;
                int iDocId = -1;

                // We check to see if documents with the same name exist in both slots, may not be matches
                SortedList<int, int> docsToRemove = new SortedList<int, int>();
                // Clashes are collected by file name (only when FileName is non-empty) and then by
                // document name. The SortedList works only as a set of ids, so a document matching
                // both is handled once.
                if (!String.IsNullOrEmpty(document.FileName))
                {
                    iDocId = PWWrapper.aaApi_SelectDocumentsByNameProp(iTargetFolder, document.FileName, null, null, null);
                    if (iDocId > 0)
                    {
                        for (int i = 0; i < iDocId; i++)
                        {
                            // Rows whose IsDeleted property is 0 are recorded; the read must
                            // happen before the next select, which replaces the rows it refers to.
                            var isNotDeleted = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.Enum_DocProp_IsDeleted, i);
                            if (isNotDeleted == 0)
                            {
                                if (!docsToRemove.ContainsKey(PWWrapper.aaApi_GetDocumentId(i)))
                                    docsToRemove.Add(PWWrapper.aaApi_GetDocumentId(i), 0);
                            }
                        }
                    }
                }
                // Second select by document name; it replaces the file-name result set, which was
                // read fully in the loop above.
                iDocId = PWWrapper.aaApi_SelectDocumentsByNameProp(iTargetFolder, null, document.Name, null, null);
                if (iDocId > 0)
                {
                    for (int i = 0; i < iDocId; i++)
                    {
                        var isNotDeleted = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.Enum_DocProp_IsDeleted, i);
                        if (isNotDeleted == 0)
                        {
                            if (!docsToRemove.ContainsKey(PWWrapper.aaApi_GetDocumentId(i)))
                                docsToRemove.Add(PWWrapper.aaApi_GetDocumentId(i), 0);
                        }
                    }
                }
                // Handled once per distinct clashing document id, in ascending id order.
                foreach (int docId in docsToRemove.Keys)
                {
                    WriteVerbose(String.Format("Current document exists in target folder. {0}", document.Name));
                    if (CreateVersion)
                    {
                        PWWrapper.AaDocItem[] sourceDocument = new PWWrapper.AaDocItem[1];
                        sourceDocument[0].lProjectId = (int)document.ProjectID;
                        sourceDocument[0].lDocumentId = (int)document.DocumentID;
                        PWWrapper.AaDocItem[] targetDocument = new PWWrapper.AaDocItem[1];
                        targetDocument[0].lProjectId = (int)iTargetFolder;
                        targetDocument[0].lDocumentId = (int)docId;
                        string localEditFile = String.Empty;

                        WriteVerbose(String.Format("Creating new document versions."));
                        // Copies the source into the existing target document as new versions,
                        // with the BumpState flag, no window, no property list and no callback.
                        if (!PWWrapper.aaApi_CreateDocumentVersionsFromSource(
                                    System.IntPtr.Zero, // Window handle
                                    targetDocument,  // Target version
                                    System.IntPtr.Zero, // List of properties
                                    sourceDocument,     // Source version
                                    1, // Number of docs
                                    localEditFile, // Edit file, if any
                                    PWWrapper.CreateVersionsFromSourceFlags.Enum_VsFlags_BumpState,
                                    System.IntPtr.Zero, // Callback
                                    -1))
                        {
                            WriteVerbose(String.Format("Failed to created document version. {0}",PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()).ToString()));
                        }
                        else
                        {
                            WriteVerbose(String.Format("Successfully created document version."));
                            // Runs only after versioning succeeded. It removes the source with
                            // IncludeVersions, and the target document is what is reported as
                            // moved.
                            PWWrapper.aaApi_DeleteDocument(PWWrapper.DocumentDeleteMasks.IncludeVersions, document.ProjectID, document.DocumentID); // Hard Delete
                            movedDocs.Add(new ProjectWiseDocument(iTargetFolder, docId, true));
                        }
                    }
                    else
                    {
                        // Without -CreateVersion, every clashing target document is deleted with
                        // its versions before the move below.
                        PWWrapper.aaApi_DeleteDocument(PWWrapper.DocumentDeleteMasks.IncludeVersions, iTargetFolder, docId); // Hard Delete
                    }
                }
                // A move happens without -CreateVersion, after any clashing targets have been
                // removed, or with it when the target folder has no document to version.
                if(!CreateVersion || docsToRemove.Count == 0)
                {
                    // setToState stays 0 unless the state checks below succeed, and 0 skips the
                    // state change after the move.
                    int setToState = 0;
                    int currentState = 0;
                    if (!DoNotPreserveState)
                    {
                        if (1 == PWWrapper.aaApi_SelectDocument(document.ProjectID, document.DocumentID))
                        {
                            // Both values are read from row 0 of the document selection and must
                            // be read before aaApi_SelectProject replaces the current selection.
                            currentState = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.Enum_DocProp_WSId, 0);
                            var currentConfigurationFromDocument = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.Enum_DocProp_WSRev, 0);
                            if (1 == PWWrapper.aaApi_SelectProject(iTargetFolder))
                            {
                                // For example, if the document's WSId equals the target folder's
                                // DefaultWSId, its WSRev value becomes setToState; otherwise
                                // setToState stays 0.
                                if (currentState == PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.Enum_ProjProp_DefaultWSId, 0))
                                {
                                    setToState = currentConfigurationFromDocument;
                                }
                            }
                        }
                    }

                    // MoveDocument writes the resulting document id into iUnused through ref, and
                    // the code below uses that value as the moved document's id.
                    if (!PWWrapper.aaApi_MoveDocument(document.ProjectID, document.DocumentID, iTargetFolder, ref iUnused, null, null, null, null, (PWWrapper.DocumentCopyFlags)0x40012))
                    {
                        WriteVerbose(String.Format("Error moving document {0}", PWWrapper.aaApi_GetLastErrorId()));
                    }
                    else
                    {
                        WriteVerbose("Moved OK");
                        movedDocs.Add(new ProjectWiseDocument(iTargetFolder, iUnused, true));
                        // The state is changed only when a value was carried over and the moved
                        // document's WSRev now differs from it; a failure here is logged but the
                        // document stays in the result.
                        if (setToState > 0)
                        {
                            if (1 == PWWrapper.aaApi_SelectDocument(iTargetFolder, iUnused))
                            {
                                if (setToState != PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.Enum_DocProp_WSRev, 0))
                                {
                                    if (!PWWrapper.aaApi_SetDocumentState(1u, iTargetFolder, iUnused, currentState, setToState, "Set in PowerShell Move"))
                                    {
                                        WriteVerbose(String.Format("Error setting state on moved document: {0}", PWWrapper.aaApi_GetLastErrorId()));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return movedDocs;
        }

        protected override void ProcessRecord()
        {
            List<ProjectWiseDocument> docsToProcess = new List<ProjectWiseDocument>();
            // The folder is resolved before the parameter set is checked, so a missing folder
            // returns without reaching the switch.
            int iTargetFolder = PWWrapper.GetProjectNoFromPath(TargetFolderPath);
            if (iTargetFolder < 1)
            {
                BPSUtilities.WriteLog("Folder '{0}' not found", TargetFolderPath);
                return;
            }

            switch (this.ParameterSetName)
            {
                case "InputDocument":
                    docsToProcess.AddRange(this.InputDocument);
                    break;
                default:
                    {
                        this.ThrowTerminatingError(new ErrorRecord(new ArgumentException("Bad ParameterSetName"), "Unable To Find Input Documents", ErrorCategory.InvalidOperation, null));
                        return;
                    }
            }

            // MoveDocuments reads the inputDocuments field; docsToProcess here holds the same
            // documents.
            List<ProjectWiseDocument> movedDocs = MoveDocuments(iTargetFolder);

            WriteObject(movedDocs.ToArray(), true);
        }
    } //End Class
} //End Namespace
