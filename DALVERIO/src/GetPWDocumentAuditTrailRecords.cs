/*
 * Looks up one document by folder path and name, builds its GUID string, and reads the audit trail
 * rows for that GUID from the dms_audt table. When the switch is set, it also reads a second table
 * whose name comes from a datasource setting. ProcessRecord drives the lookups.
 * getAuditTrailRecords runs each SQL query and maps every row's columns by position into an
 * AuditTrailInfo, appending to one shared list and a running row count passed by ref. A failure on
 * either table writes an error and false instead of any records; otherwise every collected entry
 * goes to the pipeline as its own object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management.Automation;

using static DALVERIO.CommonTypes;

namespace DALVERIO {
    [Cmdlet(VerbsCommon.Get, "PWDocumentAuditTrailRecords")]
    public class GetPWDocumentAuditTrailRecords : Cmdlet {
        /// <summary>
        /// Backing field for IncludeSecondary; it stays false unless the switch is given, so by
        /// default only dms_audt is queried.
        /// </summary>
        bool bIncludeSecondary = false;

        [Parameter( Position = 0, Mandatory = true, ValueFromPipeline = false, HelpMessage = "Full folder path "
            + "of folder which contains the document to retrieve audit trail records of.")]
        public string FolderPath {
            get;
            set;
        }

        [Parameter(Position = 1, HelpMessage = "Specifies the document to retrieve audit trail records for.", Mandatory = true)]
        public string DocumentName { 
            get; 
            set; }

        [Parameter(HelpMessage = "When included, the document audit trail records from the secondary table will be included.", Mandatory = false, ValueFromPipeline = false)]
        public SwitchParameter IncludeSecondary {
            get {
                return bIncludeSecondary;
            }
            set {
                bIncludeSecondary = value;
            }
        }


        protected override void ProcessRecord() {


            // Running total of rows across both tables, increased by getAuditTrailRecords through
            // ref; it is not written to the pipeline.
            int iSQLRowCountTotal = 0;
            // One list serves both table passes, so secondary-table entries are appended after the
            // dms_audt entries.
            List<AuditTrailInfo> listAuditTrailEntries = new List<AuditTrailInfo>();

            // The folder path becomes a project id, and the document name lookup below is limited
            // to that folder.
            int iProjectID = PWWrapper.aaApi_GetProjectIdByNamePath(FolderPath);

            int iReturn = 0;
            int iDocumentID = -1;

            Guid gDocumentGUID = new Guid();
            // Fills the API's document buffer with matches in that folder; the next line reads
            // index 0, the first match.
            iReturn = PWWrapper.aaApi_SelectDocumentsByNameProp(iProjectID, null, DocumentName, null, null);

            iDocumentID = PWWrapper.aaApi_GetDocumentId(0);
            PWWrapper.AaDocItem document = new PWWrapper.AaDocItem() {
                lProjectId = iProjectID,
                lDocumentId = iDocumentID
            };
            // This GUID string is what the SQL compares with o_objguid; new Guid on the next line
            // throws a FormatException if the string is not in a GUID format.
            string sDocumentGUID = PWWrapper.GetGuidStringFromIds(iProjectID, iDocumentID);
            gDocumentGUID = new Guid(sDocumentGUID);

            //---------------------------------------------------------------------------------
            // Get records from both tables and combine
            //---------------------------------------------------------------------------------
            int iTableCount = 1;
            // Stays empty when the switch is off, and the loop below then runs only once.
            string sSecondaryTableName = string.Empty;
            if (bIncludeSecondary) {
                // The table name is read once before the loop and reused by pass 1.
                sSecondaryTableName = getSecondaryTableInfo();
                iTableCount++;
            }
            
            //---------------------------------------------------------------------------------
            // Process first and secondary (if included)
            //---------------------------------------------------------------------------------
            for (int i=0; i < iTableCount; i++) {
                string sTableName = string.Empty;
                if (i == 0) {
                    sTableName = "dms_audt";
                    if (getAuditTrailRecords(sTableName, sDocumentGUID, ref iSQLRowCountTotal, ref listAuditTrailEntries)) {
                        WriteVerbose("Successfully retrieved document audit trail information from dms_audt table.");
                    } else {
                        // The message comes from the API's last error id; returning here discards
                        // entries already collected, so a failed secondary pass also drops the
                        // dms_audt rows.
                        Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        WriteError(new ErrorRecord(ex, "Failed to retrieved document audit trail information.", ErrorCategory.NotSpecified, DocumentName));
                        WriteObject(false);
                        return;
                    }
                } else {
                    sTableName = sSecondaryTableName;       // Already fetched.
                    if (getAuditTrailRecords(sTableName, sDocumentGUID, ref iSQLRowCountTotal, ref listAuditTrailEntries)) {
                        WriteVerbose("Successfully retrieved document audit trail information from secondary table.");
                    } else {
                        Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        WriteError(new ErrorRecord(ex, "Failed to retrieved document audit trail information.", ErrorCategory.NotSpecified, DocumentName));
                        WriteObject(false);
                        return;
                    }
                }
            }

            // With enumerate set to true, each AuditTrailInfo is sent separately; an empty list
            // writes nothing at all.
            WriteObject(listAuditTrailEntries.ToArray(), true);
        }

        //=======================================================================================
        // NAME         : getAuditTrailRecords
        //=======================================================================================
        public static bool getAuditTrailRecords(string sTableName, string sDocumentGuidString, ref int iSQLRowCountTotal,
            ref List<AuditTrailInfo> listAuditTrailEntries) {
            // Keeps rows whose object type is 2 and whose object GUID matches the given string;
            // both the table name and the GUID are inserted into the text as they are.
            string sSQL = string.Format(" SELECT *  FROM {0} WHERE o_objtype = 2 AND o_objguid LIKE '{1}'",
                sTableName,
                sDocumentGuidString);
            // A zero handle means the query failed: the SQL and the API message are logged and
            // false is returned, which makes ProcessRecord report an error.
            IntPtr hSQLBuffer = PWWrapper.aaApi_SqlSelectDataBuffer (sSQL, IntPtr.Zero);
            if (hSQLBuffer == IntPtr.Zero) {
                string sMessage = string.Empty;

                sMessage = string.Format("{0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));

                BPSUtilities.WriteLog("ERROR: SQL Statement failed: {0}", sSQL);
                BPSUtilities.WriteLog("--Detail: {0}", sMessage);
                return false;
            }

            int iSQLColumnCount = PWWrapper.aaApi_SqlSelectDataBufGetColumnCount(hSQLBuffer);
            // The row count is added to the caller's total even when it is zero.
            int iSQLRowCount = PWWrapper.aaApi_DmsDataBufferGetCount(hSQLBuffer);
            iSQLRowCountTotal = iSQLRowCountTotal + iSQLRowCount;

            if (iSQLRowCount > 0) {
                int iSQLRowIndex = 0;
                int iSQLColumnIndex = 0;

                //===================
                // Go through each row in the dataset
                for (iSQLRowIndex = 0; iSQLRowIndex < iSQLRowCount; iSQLRowIndex++) {

                    AuditTrailInfo atinfo = new AuditTrailInfo();

                    //-----------------------------
                    // For each column of this row
                    for (iSQLColumnIndex = 0; iSQLColumnIndex < iSQLColumnCount; iSQLColumnIndex++) {
                        // Empty column values are skipped, so that field keeps its default: 0,
                        // Guid.Empty, DateTime.MinValue or null.
                        string sValue = PWWrapper.aaApi_SqlSelectDataBufGetValue(hSQLBuffer, iSQLRowIndex, iSQLColumnIndex);
                        if (sValue == string.Empty) {
                            continue;
                        }
                        // The mapping relies on the column order of SELECT *: index 0 fills
                        // iAudtNo through index 15 for sItemDesc, and any later column is ignored;
                        // a value that Convert or new Guid cannot parse throws out of this method.
                        switch (iSQLColumnIndex) {
                            case 0: {
                                    atinfo.iAudtNo = Convert.ToInt32(sValue);
                                }
                                break;
                            case 1: {
                                    atinfo.iObjType = Convert.ToInt32(sValue);
                                }
                                break;
                            case 2: {
                                    atinfo.gObjGuid = new Guid (sValue);
                                }
                                break;
                            case 3: {
                                    atinfo.iObjNo = Convert.ToInt32(sValue);
                                }
                                break;
                            case 4: {
                                    atinfo.iAction = Convert.ToInt32(sValue);
                                }
                                break;
                            case 5: {
                                    atinfo.iUserNo = Convert.ToInt32(sValue);
                                }
                                break;
                            case 6: {
                                    atinfo.dtActTime = Convert.ToDateTime(sValue);
                                }
                                break;
                            case 7: {
                                    atinfo.sComments = sValue;
                                }
                                break;
                            case 8: {
                                    atinfo.iNumParam1 = Convert.ToInt32(sValue);
                                }
                                break;
                            case 9: {
                                    atinfo.iNumParam2 = Convert.ToInt32(sValue);
                                }
                                break;
                            case 10: {
                                    atinfo.sTextParam = sValue;
                                }
                                break;
                            case 11: {
                                    atinfo.gGuidParam = new Guid (sValue);
                                }
                                break;
                            case 12: {
                                    atinfo.sUserName = sValue;
                                }
                                break;
                            case 13: {
                                    atinfo.sUserDesc = sValue;
                                }
                                break;
                            case 14: {
                                    atinfo.sItemName = sValue;
                                }
                                break;
                            case 15: {
                                    atinfo.sItemDesc = sValue;
                                }
                                break;
                        }   // End of switch
                    }   // End of the columns for this row
                    // Every row is appended, even one whose columns were all empty.
                    listAuditTrailEntries.Add (atinfo);
                }   // End of the rows for this dataset
            }   // Table has rows

            //------------------------------------------
            // I don't need the dataset anymore, free it
            //------------------------------------------
            PWWrapper.aaApi_DmsDataBufferFree(hSQLBuffer);

            // True means the query ran, even if it returned no rows; the buffer above is freed
            // only on this path, after every value has been copied into the objects.
            return true;
        }

        /// <summary>
        /// Reads the secondary table name setting into a 256-character buffer and returns its text,
        /// which may be empty; if the call throws, it logs the fact and returns an empty string.
        /// </summary>
        public static string getSecondaryTableInfo() {
            try {
                StringBuilder sbSecondaryTable = new StringBuilder(256);
                int iSecondaryTable = -1;
                PWWrapper.aaApi_GetStringSetting(PWWrapper.DatasourceGenericSettings.AuditTrailSecondaryTableName,
                    sbSecondaryTable, ref iSecondaryTable);
                string sTableName = sbSecondaryTable.ToString();
                return sTableName;

            } catch {
                BPSUtilities.WriteLog("INFO: Secondary Audit Trail table not configured.");
                return string.Empty;
            }
        }

    }   // End of class

    /// <summary>
    /// One audit trail row, with fields in the order of the columns that getAuditTrailRecords maps
    /// by index 0 to 15.
    /// </summary>
    public class AuditTrailInfo {
        public int iAudtNo;
        public int iObjType;
        public Guid gObjGuid;
        public int iObjNo;
        public int iAction;
        public int iUserNo;
        public DateTime dtActTime;
        public string sComments;
        public int iNumParam1;
        public int iNumParam2;
        public string sTextParam;
        public Guid gGuidParam;
        public string sUserName;
        public string sUserDesc;
        public string sItemName;
        public string sItemDesc;

        /// <summary>
        /// Not filled from any column, so it stays Guid.Empty after getAuditTrailRecords.
        /// </summary>
        public Guid gParentGuid;
    }
}   // End of namespace
