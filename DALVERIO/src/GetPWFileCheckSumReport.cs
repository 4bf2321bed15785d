/*
 * Finds ProjectWise documents with identical content and reports them in an Excel file.
 * DoCheckSumReporting runs GenerateChecksum once per saved search named in SearchName, or once for
 * FolderPath. Every run adds to the same two sorted lists: one maps each MD5 hash to document
 * GUIDs, the other counts each hash seen more than once. GenerateChecksum copies each found file
 * out with a lock, hashes it, frees it and deletes the local copy. When any duplicate exists, the
 * report groups the documents by hash, writes an .xlsx file and tries to open it.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using PWSearchAssembly;
using System.Data;
using System.Security.Cryptography;
using System.IO;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Get, "PWFileCheckSumReport")]
    public class GetPWFileCheckSumReport : Cmdlet
    {
        /// <summary>
        /// Semicolon-separated saved search names. When set, FolderPath is not used.
        /// </summary>
        [Parameter(Position = 0)]
        public string SearchName
        {
            get;
            set;
        }
        /// <summary>
        /// Folder whose documents are searched when SearchName is empty.
        /// </summary>
        [Parameter(Position = 1)]
        public string FolderPath
        {
            get;
            set;
        }
        /// <summary>
        /// Report file name. When empty, a timestamped CheckSum_ name is used.
        /// </summary>
        [Parameter(Position = 2)]
        public string OutputReportName
        {
            get;
            set;
        }

        /// <summary>
        /// Both lists are passed by reference and only added to, so the results of several searches
        /// accumulate into one report.
        /// </summary>
        private static void GenerateChecksum(string sProjectWisePath, string sSearchName,
            ref SortedList<string, List<string>> slHashedDocuments,
            ref SortedList<string, int> slHashesWithDuplicates)
        {
            try
            {
                DataTable dtDocuments = new DataTable();
                int iParentFolder = 0;
                if (!string.IsNullOrEmpty(sSearchName))
                {
                    dtDocuments = PWSearch.SearchForDocumentsByQueryNameReturningWorkflowsStatesFileSizes(sSearchName, false);
                    BPSUtilities.WriteLog("Found {0} files in ProjectWise with search '{1}'", dtDocuments.Rows.Count, sSearchName);
                }
                else if (!string.IsNullOrEmpty(sProjectWisePath))
                {
                    // A path that resolves below 1 is logged and the method returns before any
                    // hashing, leaving both lists unchanged.
                    iParentFolder = PWWrapper.GetProjectNoFromPath(sProjectWisePath);
                    if (iParentFolder < 1)
                    {
                        BPSUtilities.WriteLog("Could not evaluate '{0}'", sProjectWisePath);
                        return;
                    }
                    dtDocuments = PWSearch.SearchForDocuments(iParentFolder, true, string.Empty, false, false, false, string.Empty,
                        string.Empty, string.Empty, false, 0, new SortedList<string, string>(), false);
                }
                else
                {
                    // With neither a search name nor a path, the same folder search runs with a
                    // folder id of 0.
                    dtDocuments = PWSearch.SearchForDocuments(iParentFolder, true, string.Empty, false, false, false, string.Empty,
                        string.Empty, string.Empty, false, 0, new SortedList<string, string>(), false);
                }
                BPSUtilities.WriteLog("Processing {0} files...", dtDocuments.Rows.Count);
                foreach (DataRow dr in dtDocuments.Rows)
                {
                    int iProjectNo = (int)(dr["ProjectId"]);
                    string szPath = string.Empty;
                    // The file is copied out to a local path and locked; only a successful
                    // copy-out is hashed, freed and then deleted.
                    if (PWWrapper.CopyOutDocument((int)dr["ProjectId"], (int)dr["DocumentId"], false, PWWrapper.FetchDocumentFlags.Lock, ref szPath))
                    {
                        // Reads the whole file through a 1,200,000-byte buffer. The stream is
                        // disposed at the end of this block, before the local file is deleted
                        // below.
                        using (var bs = new BufferedStream(File.OpenRead(szPath), 1200000))
                        {
                            MD5 md5 = System.Security.Cryptography.MD5.Create();
                            byte[] checksum = md5.ComputeHash(bs);
                            // BitConverter renders the 16 hash bytes as dash-separated uppercase
                            // hex pairs. Dropping the dashes leaves a 32-character key.
                            string sChecksum = BitConverter.ToString(checksum).Replace("-", String.Empty);
                            Console.WriteLine("Hash: {0}", sChecksum);

                            // The first sighting of a hash stores a one-GUID list, and later
                            // sightings append. Example: three files with one hash give a list of
                            // three GUIDs and a count that starts at 2 on the second file and
                            // reaches 3 on the third.
                            if (!slHashedDocuments.ContainsKey(sChecksum))
                            {
                                slHashedDocuments.Add(sChecksum, new List<string>());
                                slHashedDocuments[sChecksum].Add(dr["DocumentGUID"].ToString());
                            }
                            else
                            {
                                slHashedDocuments[sChecksum].Add(dr["DocumentGUID"].ToString());
                                if (!slHashesWithDuplicates.ContainsKey(sChecksum))
                                {
                                    slHashesWithDuplicates.Add(sChecksum, 2);
                                }
                                else
                                {
                                    slHashesWithDuplicates[sChecksum]++;
                                }
                            }
                        }
                        // Releases the lock taken at copy-out for the current user, then removes
                        // the local copy.
                        PWWrapper.aaApi_FreeDocument((int)dr["ProjectId"], (int)dr["DocumentId"], PWWrapper.aaApi_GetCurrentUserId());
                        File.Delete(szPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop for this search only. Hashes gathered so far stay in
                // the lists.
                BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            }
        }

        void DoCheckSumReporting()
        {
            SortedList<string, List<string>> slHashedDocuments = new SortedList<string, List<string>>();
            SortedList<string, int> slHashesWithDuplicates = new SortedList<string, int>();

            if (!string.IsNullOrEmpty(SearchName))
            {
                // Search names become sorted list keys, so each distinct name runs once, in key
                // order.
                SortedList<string, string> slSearchItems = BPSUtilities.BuildListFromString(SearchName, ";");
                foreach (string sSearchItem in slSearchItems.Keys)
                {
                    BPSUtilities.WriteLog("Executing search '{0}'...", sSearchItem);
                    GenerateChecksum(string.Empty, sSearchItem, ref slHashedDocuments, ref slHashesWithDuplicates);
                }
            }
            else
            {
                GenerateChecksum(FolderPath, string.Empty, ref slHashedDocuments, ref slHashesWithDuplicates);
            }

            // With no duplicates, no report file is written.
            if (slHashesWithDuplicates.Count > 0)
            {
                DataTable dt = new DataTable("Duplicate Files");
                dt.Columns.Add(new DataColumn("DuplicateID", typeof(int)));
                dt.Columns.Add(new DataColumn("FolderPath", typeof(string)));
                dt.Columns.Add(new DataColumn("FileName", typeof(string)));
                dt.Columns.Add(new DataColumn("Version", typeof(string)));

                // Caches folder paths by project id, so each folder's path is looked up once
                // however many duplicates it holds.
                SortedList<int, string> slProjectPathByProjectNo = new SortedList<int, string>();
                // Each hash gets one DuplicateID, numbered from 1 in sorted hash order. The number
                // advances even when none of that hash's GUIDs select a document.
                int iDuplicateId = 1;
                BPSUtilities.WriteLog("Found {0} duplicate file instances.", slHashesWithDuplicates.Count);
                foreach (KeyValuePair<string, int> kvp in slHashesWithDuplicates)
                {
                    BPSUtilities.WriteLog("Found {0} with hash '{1}'", kvp.Value, kvp.Key);
                    if (slHashedDocuments.ContainsKey(kvp.Key))
                    {
                        foreach (string sHashedDoc in slHashedDocuments[kvp.Key])
                        {
                            Guid gDocGuid = new Guid(sHashedDoc);
                            // Only GUIDs that select exactly one document get a row, and the
                            // getters then read row 0.
                            if (PWWrapper.aaApi_GUIDSelectDocument(ref gDocGuid) == 1)
                            {
                                int iProjectId = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.ProjectId, 0);
                                string szDocName = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.Name, 0);
                                string szDocVersion = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.Version, 0);
                                string szDocumentMoniker = PWWrapper.GetMonikerStringFromDocumentGuid(gDocGuid);
                                if (!slProjectPathByProjectNo.ContainsKey(iProjectId))
                                {
                                    slProjectPathByProjectNo.Add(iProjectId, PWWrapper.GetProjectNamePath2(iProjectId));
                                }
                                string szProjectPath = slProjectPathByProjectNo[iProjectId];
                                DataRow drCheckSumResult = dt.NewRow();
                                drCheckSumResult["DuplicateID"] = iDuplicateId;
                                drCheckSumResult["FolderPath"] = szProjectPath;
                                // FileName holds the document moniker and the document name joined
                                // by a vertical bar.
                                drCheckSumResult["FileName"] = string.Format("{0}|{1}", szDocumentMoniker, szDocName);
                                drCheckSumResult["Version"] = szDocVersion;
                                dt.Rows.Add(drCheckSumResult);
                            }
                        }
                    }
                    iDuplicateId++;
                }

                DataSet ds = new DataSet();
                ds.Tables.Add(dt);

                string szReportName = string.Empty;
                if (!string.IsNullOrEmpty(OutputReportName))
                {
                    szReportName = OutputReportName;
                }
                else
                {
                    // The default name appends the local time as yyyy-MM-dd_HHmmss.fff, so
                    // repeated runs write separate files.
                    szReportName = string.Format("{0}_{1}.xlsx", "CheckSum", DateTime.Now.ToString("yyyy-MM-dd_HHmmss.fff"));
                }

                XLSXDataSetTools.DataSetToXLSX(ds, szReportName);
                BPSUtilities.WriteLog("Wrote '{0}'", szReportName);
                try
                {
                    // Opens the report with the application associated with its file type. A
                    // failure here goes only to debug output, since the file is already written.
                    System.Diagnostics.Process.Start(szReportName);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(string.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
                }
            }

        }
        /// <summary>
        /// All work happens in DoCheckSumReporting. No parameter of this cmdlet takes pipeline
        /// input.
        /// </summary>
        protected override void ProcessRecord()
        {
            DoCheckSumReporting();
        }
    }
}
