/*
 * Imports an archive held in a SQLite database into a document management datasource, using
 * PWWrapper and the native dmscli.dll calls. ImportFromDatabase drives the whole run. It loads
 * every table except General_ZipFiles into a DataSet. It then creates, in order, missing
 * environments with their GUI layouts, users, workflows and states, and project-type classes with
 * their attributes. Next it creates documents and sets their attributes, states, final status,
 * dates, users and audit rows, and finally it upgrades folders to rich projects. Document files
 * come from zip blobs that GetZipFile rebuilds in a temporary folder and SharpZipLib unpacks.
 * Metadata the API does not set is written by raw SQL against v_dms_* views, in a dialect chosen
 * by datasource type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System.Data.SQLite;

namespace DALVERIO
{
    /// <summary>
    /// All members are static and the class keeps no state between calls. Per-run state, such as
    /// the folder id cache and the user, workflow, state and environment lookups, lives in locals
    /// of ImportFromDatabase.
    /// </summary>
    class Import
    {
		#region APIs

        /// <summary>
        /// Managed mirror of the native environment attribute definition that is passed by
        /// reference to aaApi_CreateEnvAttrDef. The marshaler lays the fields out sequentially in
        /// declaration order. Their order and widths must therefore match the native structure,
        /// because reordering a field or changing its width would shift every field after it.
        /// </summary>
        public struct AADMSEATTRDEF
        {
            /// <summary>
            /// The ul-prefixed fields are unsigned 32-bit values, the l-prefixed fields are signed
            /// 32-bit ids, types, flags and lengths, and the lpctstr fields are marshaled as string
            /// pointers.
            /// </summary>
            public UInt32 ulFlags;
            public Int32 lEnvironmentId;
            public Int32 lTableId;
            public Int32 lColumnId;
            public Int32 lCtlType;
            public String lpctstrEditFont;
            public Int32 lEditFontHeight;
            public Int32 lFieldFlags;
            public Int32 lDefaultType;
            public String lpctstrDefValue;
            public Int32 lFieldLength;
            public String lpctstrFldFormat;
            public Int32 lFieldAccess;
            public Int32 lValListType;
            public String lpctstrValListSource;
            public String lpctstrExtra1;
            public String lpctstrExtra2;
            public String lpctstrExtra3;
            public String lpctstrExtra4;
            public String lpctstrExtra5;
            public UInt32 ulVerifyFlags;
        }

        /// <summary>
        /// Native entry points declared here beside those in PWWrapper. CharSet.Unicode sends each
        /// String as a UTF-16 pointer, and the Boolean result is marshaled from a 4-byte native
        /// BOOL. aaApi_CreateEnv returns the new environment id through the ref argument.
        /// ImportFromDatabase calls it with type 1 and uses the environment table name as both the
        /// table name and the table description.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern Boolean aaApi_CreateEnv(ref Int32 lplEnvironmentId, Int32 lType, String lpctstrTableName, String lpctstrTableDesc, String lpctstrName, String lpctstrDesc, Int32 lFlags, Int32 lAttrRecId);

        /// <summary>
        /// Creates a table record and returns its id through plTableId, with the same Unicode
        /// string marshaling as the other declarations.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern Boolean aaApi_CreateTable(ref Int32 plTableId, Int32 lTableType, String lpctstrTableName, String lpctstrTableDesc);

        /// <summary>
        /// [In] marks the structure as input only for the marshaler, and ref passes it by address.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern Boolean aaApi_CreateEnvAttrDef([In] ref AADMSEATTRDEF lpAttrGuiDef);

        /// <summary>
        /// Sets the display label of an attribute handle. CreateODSAttribute calls it with
        /// interface id 0 after name, type and database properties are set and before the attribute
        /// is saved.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern Boolean aaOApi_SetAttributeLabel(IntPtr lpAttr, Int32 iInterfaceId, String sLabel);

		#endregion APIs

        /// <summary>
        /// Replaces each of the characters / : * ? " &lt; &gt; | with a brace token so the text can
        /// be used in a file or folder name. For example, "a/b:c" becomes "a{slash}b{colon}c".
        /// Backslashes are kept, so separators survive. A drive colon is replaced too, so "C:\x"
        /// becomes "C{colon}\x".
        /// </summary>
        static string FixPath(string sPath)
        {
            string sResult = sPath;
            sResult = sResult.Replace("/", "{slash}");
            sResult = sResult.Replace(":", "{colon}");
            sResult = sResult.Replace("*", "{asterisk}");
            sResult = sResult.Replace("?", "{question}");
            sResult = sResult.Replace("\"", "{quote}");
            sResult = sResult.Replace("<", "{lt}");
            sResult = sResult.Replace(">", "{gt}");
            sResult = sResult.Replace("|", "{pipe}");
            return sResult;
        }

        /// <summary>
        /// Resolves both arguments to absolute paths and tests whether the path starts with the
        /// folder plus one trailing separator, ordinally and ignoring case. The added separator
        /// stops a sibling with a longer name from matching: for folder "out\ab", the path
        /// "out\abc\f.zip" fails and "out\ab\f.zip" passes. The folder itself is not counted as
        /// inside. Path.GetFullPath collapses "..\" segments before the test, so a name that climbs
        /// out of the folder is rejected.
        /// </summary>
        private static bool IsPathInsideFolder(string sPath, string sFolder)
        {
            string sFullFolder = Path.GetFullPath(sFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string sFullPath = Path.GetFullPath(sPath);
            return sFullPath.StartsWith(sFullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal or a
        /// DataTable.Select filter; for example, it's becomes it''s. Null comes back as null, which
        /// string.Format then renders as empty text.
        /// </summary>
        static string EscapeSqlQuotes(string sValue)
        {
            if (sValue == null)
                return null;
            return sValue.Replace("'", "''");
        }

        /// <summary>
        /// Finds the newest non-final version of a document in folder vaultID. It selects by file
        /// name, falls back to the document name when that finds nothing, and scans the selection
        /// for the largest VERSIONSEQ. It then reselects that document by id and succeeds only if
        /// its FINAL flag is 0, returning id, version string and sequence through the ref
        /// arguments. It returns false for an empty sFileName, because no select runs and iCount
        /// stays 0. It also returns false on a select error, an empty result, a negative sequence,
        /// a zero item id or a final document.
        /// </summary>
        private static bool GetCurrentVersionOfDocument(int vaultID, string sDocumentName, string sFileName, ref int iDocId, ref string sVersionString, ref int iVersionSeq)
        {
            int iCount = 0;

            if (!string.IsNullOrEmpty(sFileName))
            {
                // The property getters in the loop read this selection by row index, so no other
                // select may run between this call and the loop.
                iCount = PWWrapper.aaApi_SelectDocumentsByNameProp(vaultID, sFileName, null, null, null);
                if (iCount == -1)
                {
                    return false;
                }
                // A count of 0 retries by document name. A count of -1 from this second call
                // leaves the loop empty and ends in false.
                if (iCount == 0)
                {
                    iCount = PWWrapper.aaApi_SelectDocumentsByNameProp(vaultID, null, sDocumentName, null, null);
                    if (iCount == 0)
                    {
                        return false;
                    }
                }
            }

            // Starting at -1 lets a sequence of 0 count as newer, so a document with only its
            // first version is still picked.
            int iMostCurrentVersion = -1;
            int iMostCurrentDoc = -1;
            string sMostCurrentDocDesc = string.Empty;
            int i;
            for (i = 0; i < iCount; i++)
            {
                // Keeps the row with the largest sequence. With sequences 0, 2, 1 the row holding
                // 2 wins, and later rows with equal or smaller values are ignored.
                int row = (int)PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.VERSIONSEQ, i);
                if (row < 0)
                {
                    return false;
                }
                if (row > iMostCurrentVersion)
                {
                    int iDocIdTmp = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.ITEMNO, i);
                    if (iDocIdTmp == 0)
                    {
                        return false;
                    }
                    iMostCurrentDoc = iDocIdTmp;
                    iMostCurrentVersion = row;
                    sMostCurrentDocDesc = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.VERSION, i);
                }
            }
            if (iMostCurrentDoc > 0)
            {
                iDocId = iMostCurrentDoc;
                // The chosen document is selected again by id so that its final flag, version and
                // sequence are read at row 0 of a one-document selection rather than from the
                // earlier multi-row one.
                if (1 == PWWrapper.aaApi_SelectDocument(vaultID, iDocId))
                {
                    // A final document counts as not found, which makes both callers create a new
                    // document instead of versioning or replacing it.
                    if (PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.FINAL_flag, 0) == 0)
                    {
                        sVersionString = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.VERSION, 0);
                        iVersionSeq = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.VERSIONSEQ, 0);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Called by ImportFromDatabase for each archive row. If GetCurrentVersionOfDocument finds
        /// a current non-final document in folder iTargetProjectId, the method either makes a new
        /// version (bCreateNewVersion) or replaces its file; otherwise it creates a new document.
        /// An empty sSourceFullPath means an abstract document with no file. iCreatedDocumentId
        /// reports the document id that callers then use for attributes, state, dates and audit
        /// rows. Returns false when the folder id is not positive or an API step fails, and logs
        /// file and create errors.
        /// </summary>
        public static bool CreateNewDocumentOrVersionInFolder(int iTargetProjectId, string sSourceFullPath, string sName, string sFileName, string sDescription, string sVersion, bool bCreateNewVersion, ref int iCreatedDocumentId)
        {
            bool bRet = false;
            bool bAbstract = false;

            // An abstract document is created with type DT_PROJECTWISE_DOCUMENT and application 0,
            // since there is no extension to map.
            if (string.IsNullOrEmpty(sSourceFullPath))
                bAbstract = true;

            if (iTargetProjectId > 0)
            {
                int iNewestDoc = 0;
                int iVersionSeq = 0;
                String sVersionString = String.Empty;
                if (GetCurrentVersionOfDocument(iTargetProjectId, sName, sFileName, ref iNewestDoc, ref sVersionString, ref iVersionSeq))
                {
                    int iNewDoc = 0;

                    // Set before any API call, so even when the version or file change fails the
                    // caller gets the existing id back, while the result stays false.
                    iCreatedDocumentId = iNewestDoc;

                    bool bFileIsNewer = true;
                    if (bCreateNewVersion)
                    {
                        Console.WriteLine("Document '{0}' exists. Creating new version.", sName);
                        // NEW_VERSION_REPLACE_FILE makes a version from iNewestDoc and writes the
                        // new id into iNewDoc. The following steps act on iNewestDoc, and
                        // iCreatedDocumentId keeps that id.
                        if (PWWrapper.aaApi_NewDocumentVersion(PWWrapper.NewVersionCreationFlags.NEW_VERSION_REPLACE_FILE, iTargetProjectId, iNewestDoc, sVersion, "New version from PowerShell", ref iNewDoc))
                        {
                            // Clears the final status with the import comment; the result of this
                            // call is not checked.
                            PWWrapper.aaApi_SetDocumentFinalStatus(iTargetProjectId, iNewestDoc, false, "Removed by import process");

                            // With no source file, a successful version call alone makes the
                            // result true.
                            if (!string.IsNullOrEmpty(sSourceFullPath))
                            {
                                if (!PWWrapper.aaApi_ChangeDocumentFile(iTargetProjectId, iNewestDoc, sSourceFullPath))
                                {
                                    BPSUtilities.WriteLog(string.Format("Error {0} {1}", PWWrapper.aaApi_GetLastErrorId(), sSourceFullPath));
                                }
                                else
                                {
                                    bRet = true;
                                }
                            }
                            else
                            {
                                bRet = true;
                            }
                        }
                    }
                    else
                    {
                        // Without versioning, the existing document keeps its id and only its file
                        // is swapped; an abstract row simply reports success.
                        Console.WriteLine("Document '{0}' exists. Replacing file.", sName);
                        if (!string.IsNullOrEmpty(sSourceFullPath))
                        {
                            if (!PWWrapper.aaApi_ChangeDocumentFile(iTargetProjectId, iNewestDoc, sSourceFullPath))
                            {
                                BPSUtilities.WriteLog(string.Format("Error {0} {1}", PWWrapper.aaApi_GetLastErrorId(), sSourceFullPath));
                            }
                            else
                            {
                                bRet = true;
                            }
                        }
                        else
                        {
                            bRet = true;
                        }
                    }
                }
                else
                {
                    int iNewDoc = 0;
                    Console.WriteLine("Creating new document '{0}'", sName);
                    // Buffer of 1024 characters that the create call receives with its capacity,
                    // alongside iPathLength passed by ref.
                    StringBuilder r = new StringBuilder(1024);
                    int iPathLength = 0;
                    // The application id comes from the file extension through
                    // aaApi_GetFExtensionApplication, and every document created here uses the
                    // CVF_EXTERN_AFTER_CKIN flag. Name, file name, description and version come
                    // from the caller unchanged.
                    if (!PWWrapper.aaApi_CreateDocument(
                        ref iNewDoc,
                        iTargetProjectId,
                        0,
                        0,
                        (bAbstract ? PWWrapper.DocumentType.DT_PROJECTWISE_DOCUMENT : PWWrapper.DocumentType.DT_PROJECTWISE),
                        bAbstract ? 0 : PWWrapper.aaApi_GetFExtensionApplication(Path.GetExtension(sSourceFullPath)),
                        0,
                        0,
                        sSourceFullPath,
                        sFileName,
                        sName,
                        sDescription,
                        sVersion,
                        false,
                        PWWrapper.DocumentCreationFlag.CVF_EXTERN_AFTER_CKIN,
                        r,
                        r.Capacity,
                        ref iPathLength))
                    {
                        // The placeholders are out of order: {1} is the folder path, {2} the
                        // document name and {0} the last error id.
                        BPSUtilities.WriteLog("Error creating document '{1}\\{2}', {0}", PWWrapper.aaApi_GetLastErrorId(), PWWrapper.GetProjectNamePath2(iTargetProjectId), sName);
                    }
                    else
                    {
                        iCreatedDocumentId = iNewDoc;
                        bRet = true;
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// Writes creator, creation time, updater and update time into the v_dms_proj row of a
        /// folder, matched on o_projectno. Each pair has its own statement and runs only when the
        /// date parses and the user id is positive, so either half can be written alone. Dates are
        /// formatted as MM/DD/YYYY HH:MM:SS, with two-digit parts and a four-digit year. A failed
        /// statement is logged and does not stop the other.
        /// </summary>
        static void SetDocumentDatesAndUsers(int iProjectId, int iCreator, string sCreateDateIn, int iUpdater, string sUpdateDateIn)
        {
            string sSql = string.Empty;

            // The datasource type selects the SQL dialect. JET, SQL_ANYWHERE and SQLSERVER use the
            // to_date form below, and any other type uses convert(datetime, ...). The type is
            // fetched again for each comparison.
            if (PWWrapper.aaApi_GetActiveDatasourceNativeType() == (int)PWWrapper.EAADataSourceTypes.JET || PWWrapper.aaApi_GetActiveDatasourceNativeType() == (int)PWWrapper.EAADataSourceTypes.SQL_ANYWHERE ||
                PWWrapper.aaApi_GetActiveDatasourceNativeType() == (int)PWWrapper.EAADataSourceTypes.SQLSERVER)
            {

                DateTime dt = DateTime.Now;
                // When parsing fails, TryParse sets dt to DateTime.MinValue and returns false, so
                // the initial DateTime.Now is never written.
                if (DateTime.TryParse(sCreateDateIn, out dt) && iCreator > 0)
                {
                    // create doc
                    string s1 = string.Format("{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", dt.Month, dt.Day, dt.Year, dt.Hour, dt.Minute, dt.Second);
                    // Format arguments: {0} is the formatted date, {1} the folder id and {2} the
                    // creator id.
                    sSql = string.Format("update v_dms_proj set o_creatorno = {2}, o_credatetime=to_date('{0}', 'MM/DD/YYYY HH24:MI:SS') where o_projectno = {1}",
                        s1, iProjectId, iCreator);
                    if (!PWWrapper.aaApi_ExecuteSqlStatement(sSql)) BPSUtilities.WriteLog(string.Format("SQL statement failed: {0}", sSql));
                }

                DateTime dt2 = DateTime.Now;
                if (DateTime.TryParse(sUpdateDateIn, out dt2) && iUpdater > 0)
                {
                    // update doc
                    string s2 = string.Format("{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", dt2.Month, dt2.Day, dt2.Year, dt2.Hour, dt2.Minute, dt2.Second);
                    sSql = string.Format("update v_dms_proj set o_updaterno = {2}, o_updatetime=to_date('{0}', 'MM/DD/YYYY HH24:MI:SS') where o_projectno = {1}",
                        s2, iProjectId, iUpdater);
                    if (!PWWrapper.aaApi_ExecuteSqlStatement(sSql)) BPSUtilities.WriteLog(string.Format("SQL statement failed: {0}", sSql));
                }
            }
            else
            {

                // Same two conditional updates as the branch above, written with convert(datetime,
                // '...') on the same MM/DD/YYYY HH:MM:SS text.
                DateTime dt = DateTime.Now;
                if (DateTime.TryParse(sCreateDateIn, out dt) && iCreator > 0)
                {
                    // create date
                    string s1 = string.Format("{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", dt.Month, dt.Day, dt.Year, dt.Hour, dt.Minute, dt.Second);
                    sSql = string.Format("UPDATE v_dms_proj SET o_credatetime=convert(datetime, '{0}'), o_creatorno = {2} where (o_projectno = {1})", s1, iProjectId, iCreator);

                    if (!PWWrapper.aaApi_ExecuteSqlStatement(sSql)) BPSUtilities.WriteLog(string.Format("SQL statement failed: {0}", sSql));
                }

                DateTime dt2 = DateTime.Now;
                if (DateTime.TryParse(sUpdateDateIn, out dt2) && iUpdater > 0)
                {
                    // update date
                    string s2 = string.Format("{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", dt2.Month, dt2.Day, dt2.Year, dt2.Hour, dt2.Minute, dt2.Second);
                    sSql = string.Format("update v_dms_proj set o_updaterno = {2}, o_updatetime=convert(datetime, '{0}') where o_projectno = {1}", s2, iProjectId, iUpdater);
                    if (!PWWrapper.aaApi_ExecuteSqlStatement(sSql)) BPSUtilities.WriteLog(string.Format("SQL statement failed: {0}", sSql));
                }
            }
        }

        /// <summary>
        /// Overload keyed by the disk file alone: the file name serves as document name, file name
        /// and description. An existing current version is changed only when fsd.dt is more than 10
        /// seconds later than the stored FILEUPDATETIME; it is then versioned or has its file
        /// replaced. A skipped file returns true with iCreatedDocumentId set to 0. A new document
        /// that fails to create is tried once more with names from GetUniqueFileName and
        /// GetUniqueDocumentName.
        /// </summary>
        static private bool CreateNewDocumentOrVersionInFolder(int iTargetProjectId, string sSourceFullPath, ref int iCreatedDocumentId, FileSizeAndDate fsd, bool bCreateNewVersion)
        {
            bool bRet = false;


            if (iTargetProjectId > 0)
            {
                int iNewestDoc = 0;
                int iVersionSeq = 0;
                String sVersionString = String.Empty;

                String sFileName = Path.GetFileName(sSourceFullPath);
                if (GetCurrentVersionOfDocument(iTargetProjectId, sFileName, sFileName, ref iNewestDoc, ref sVersionString, ref iVersionSeq))
                {
                    int iNewDoc = 0;
                    bool bIsNewer = false;

                    if (1 == PWWrapper.aaApi_SelectDocument(iTargetProjectId, iNewestDoc))
                    {
                        // The stored file time is read as text. If it does not parse, dtPW becomes
                        // DateTime.MinValue and any disk time counts as newer.
                        string sPWDateString = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.FILEUPDATETIME, 0);
                        DateTime dtPW = DateTime.Now;
                        DateTime.TryParse(sPWDateString, out dtPW);
                        // Only a gap of more than 10 seconds counts as newer. With a stored time
                        // of 10:00:00, a disk time of 10:00:08 is skipped and 10:00:11 is
                        // processed. If the reselect above fails, bIsNewer stays false and the
                        // file is skipped.
                        if (fsd.dt > dtPW.AddSeconds(10))
                        {
                            BPSUtilities.WriteLog("{0} (disk) > {1} (PW) for '{2}'. Will process.", fsd.dt.ToString("yyyy-MM-dd HH:mm:ss"), dtPW.ToString("yyyy-MM-dd HH:mm:ss"), sSourceFullPath);
                            bIsNewer = true;
                        }
                    }
                    iCreatedDocumentId = iNewestDoc;
                    Console.WriteLine("Document '{0}' exists", sFileName);

                    if (bIsNewer)
                    {

                        if (bCreateNewVersion)
                        {
                            // Passes null as the version string. The result is true only when both
                            // the version and the file change succeed.
                            if (PWWrapper.aaApi_NewDocumentVersion(PWWrapper.NewVersionCreationFlags.NEW_VERSION_REPLACE_FILE, iTargetProjectId, iNewestDoc, null, "New version from SolvaFenFileImportSvc", ref iNewDoc))
                            {
                                if (!PWWrapper.aaApi_ChangeDocumentFile(iTargetProjectId, iNewestDoc, sSourceFullPath))
                                {
                                    BPSUtilities.WriteLog(string.Format("Error {0} {1}", PWWrapper.aaApi_GetLastErrorId(), sSourceFullPath));
                                }
                                else
                                {
                                    bRet = true;
                                }
                            }
                        }
                        else
                        {
                            if (!PWWrapper.aaApi_ChangeDocumentFile(iTargetProjectId, iNewestDoc, sSourceFullPath))
                            {
                                BPSUtilities.WriteLog(string.Format("Error {0} {1}", PWWrapper.aaApi_GetLastErrorId(), sSourceFullPath));
                            }
                            else
                            {
                                bRet = true;
                            }
                        }
                    }
                    else
                    {
                        Console.WriteLine("File on disk is same age or older. Skipping.");
                        bRet = true;
                        // Reset to 0 after being set to the existing id above, so callers can tell
                        // that nothing was changed.
                        iCreatedDocumentId = 0;
                    }
                }
                else
                {
                    int iNewDoc = 0;
                    StringBuilder r = new StringBuilder(1024);
                    int iPathLength = 0;
                    if (!PWWrapper.aaApi_CreateDocument(
                        ref iNewDoc,
                        iTargetProjectId,
                        0,
                        0,
                        PWWrapper.DocumentType.DT_PROJECTWISE,
                        PWWrapper.aaApi_GetFExtensionApplication(Path.GetExtension(sSourceFullPath)),
                        0,
                        0,
                        sSourceFullPath,
                        sFileName,
                        sFileName,
                        sFileName,
                        null,
                        false,
                        PWWrapper.DocumentCreationFlag.CVF_EXTERN_AFTER_CKIN,
                        r,
                        r.Capacity,
                        ref iPathLength))
                    {
                        // The first failure is only logged. The retry reuses the same buffer and
                        // iNewDoc, and its outcome decides the return value.
                        BPSUtilities.WriteLog("Error creating document {0}", PWWrapper.aaApi_GetLastErrorId());
                        // try with other name

                        string sUniqueFileName = PWWrapper.GetUniqueFileName(iTargetProjectId, sFileName);
                        string sUniqueDocName = PWWrapper.GetUniqueDocumentName(iTargetProjectId, sFileName);

                        if (!PWWrapper.aaApi_CreateDocument(
                            ref iNewDoc,
                            iTargetProjectId,
                            0,
                            0,
                            PWWrapper.DocumentType.DT_PROJECTWISE,
                            PWWrapper.aaApi_GetFExtensionApplication(Path.GetExtension(sSourceFullPath)),
                            0,
                            0,
                            sSourceFullPath,
                            sUniqueFileName,
                            sUniqueDocName,
                            sUniqueDocName,
                            null,
                            false,
                            PWWrapper.DocumentCreationFlag.CVF_EXTERN_AFTER_CKIN,
                            r,
                            r.Capacity,
                            ref iPathLength))
                        {
                            BPSUtilities.WriteLog("Error creating document: {0} from {1}", PWWrapper.aaApi_GetLastErrorId(), sSourceFullPath);
                        }
                        else
                        {
                            bRet = true;
                            iCreatedDocumentId = iNewDoc;
                        }
                    }
                    else
                    {
                        iCreatedDocumentId = iNewDoc;
                        bRet = true;
                    }
                }
            }
            return bRet;
        }

		/// <summary>
		/// Copies a disk file's creation time into o_credatetime and its last write time into
		/// o_fupdatetime of the v_dms_doc row for folder iProjectId and item iDocumentId. A null
		/// FileInfo does nothing. The dialect split matches SetDocumentDatesAndUsers: the first
		/// dialect uses two statements and the other uses one combined statement.
		/// </summary>
		static void SetPWDatesToFileDates(int iProjectId, int iDocumentId, System.IO.FileInfo fi)
        {
            string sSql = string.Empty;

            if (null == fi)
                return;

            if (PWWrapper.aaApi_GetActiveDatasourceNativeType() == (int)PWWrapper.EAADataSourceTypes.JET || PWWrapper.aaApi_GetActiveDatasourceNativeType() == (int)PWWrapper.EAADataSourceTypes.SQL_ANYWHERE ||
                        PWWrapper.aaApi_GetActiveDatasourceNativeType() == (int)PWWrapper.EAADataSourceTypes.SQLSERVER)
            {
                string s1 = string.Format("{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", fi.CreationTime.Month, fi.CreationTime.Day, fi.CreationTime.Year, fi.CreationTime.Hour, fi.CreationTime.Minute, fi.CreationTime.Second);
                sSql = string.Format("update v_dms_doc set o_credatetime=to_date('{0}', 'MM/DD/YYYY HH24:MI:SS') where o_projectno = {1} and o_itemno = {2}", s1, iProjectId, iDocumentId);

                if (!PWWrapper.aaApi_ExecuteSqlStatement(sSql)) BPSUtilities.WriteLog(string.Format("SQL statement failed: {0}", sSql));

                string s2 = string.Format("{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", fi.LastWriteTime.Month, fi.LastWriteTime.Day, fi.LastWriteTime.Year, fi.LastWriteTime.Hour, fi.LastWriteTime.Minute, fi.LastWriteTime.Second);
                sSql = string.Format("update v_dms_doc set o_fupdatetime=to_date('{0}', 'MM/DD/YYYY HH24:MI:SS') where o_projectno = {1} and o_itemno = {2}", s2, iProjectId, iDocumentId);

                // On failure, the method creates the v_dms_doc view over dms_doc and tries the
                // statement once more, logging only a second failure. In the first dialect only
                // the file-time statement gets this retry.
                if (!PWWrapper.aaApi_ExecuteSqlStatement(sSql))
                {
                    PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_doc as select * from dms_doc");
                    if (!PWWrapper.aaApi_ExecuteSqlStatement(sSql))
                    {
                        BPSUtilities.WriteLog(string.Format("SQL statement failed: {0}", sSql));
                    }
                }
            }
            else
            {
                string sCreateDate = string.Format("{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", fi.CreationTime.Month, fi.CreationTime.Day, fi.CreationTime.Year, fi.CreationTime.Hour, fi.CreationTime.Minute, fi.CreationTime.Second);
                string sFileUpdateDate = string.Format("{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", fi.LastWriteTime.Month, fi.LastWriteTime.Day, fi.LastWriteTime.Year, fi.LastWriteTime.Hour, fi.LastWriteTime.Minute, fi.LastWriteTime.Second);
                sSql = string.Format("UPDATE v_dms_doc SET o_fupdatetime=convert(datetime, '{0}'), o_credatetime=convert(datetime, '{1}') where (o_projectno = {2} and o_itemno = {3})", sFileUpdateDate, sCreateDate, iProjectId, iDocumentId);

                if (!PWWrapper.aaApi_ExecuteSqlStatement(sSql))
                {
                    PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_doc as select * from dms_doc");

                    if (!PWWrapper.aaApi_ExecuteSqlStatement(sSql))
                    {
                        BPSUtilities.WriteLog(string.Format("SQL statement failed: {0}", sSql));
                    }
                }
            }
        }

        /// <summary>
        /// Writes creation, update and file-update times and the creator, updater and file-updater
        /// ids straight into a document's v_dms_doc row. In the first dialect each date must read
        /// as YYYY-MM-DD HH24:MI:SS, and everything from the first period onward is dropped, so
        /// "...12:34:56.789" becomes "...12:34:56". The other dialect inserts the strings unchanged
        /// as quoted literals. Quotes inside date texts are doubled, and the ids are inserted as
        /// numbers.
        /// </summary>
        static void UpdatePWDatesAndUsers(int iProjectId, int iDocumentId, int iCreatorId, int iUpdaterId, int iFileUpdaterId, string sCreateDate, string sUpdateDate, string sFileUpdateDate)
        {
            string sSql = string.Empty;

            if (PWWrapper.aaApi_GetActiveDatasourceNativeType() == (int)PWWrapper.EAADataSourceTypes.JET || PWWrapper.aaApi_GetActiveDatasourceNativeType() == (int)PWWrapper.EAADataSourceTypes.SQL_ANYWHERE ||
                PWWrapper.aaApi_GetActiveDatasourceNativeType() == (int)PWWrapper.EAADataSourceTypes.SQLSERVER)
            {
                // Format arguments: {0}, {3} and {4} are the three dates, {1} and {2} the folder
                // and item ids, and {5} to {7} the creator, updater and file-updater ids.
                sSql = string.Format("update v_dms_doc set o_credatetime=to_date('{0}', 'YYYY-MM-DD HH24:MI:SS')," +
                    "o_updatetime=to_date('{3}', 'YYYY-MM-DD HH24:MI:SS')," +
                    "o_fupdatetime=to_date('{4}', 'YYYY-MM-DD HH24:MI:SS'), o_creatorno={5}, o_updaterno={6}, o_fupdaterno={7} where o_projectno = {1} and o_itemno = {2}",
                    EscapeSqlQuotes(sCreateDate.Split('.')[0].Trim(".".ToCharArray())),
                    iProjectId,
                    iDocumentId,
                    EscapeSqlQuotes(sUpdateDate.Split('.')[0].Trim(".".ToCharArray())),
                    EscapeSqlQuotes(sFileUpdateDate.Split('.')[0].Trim(".".ToCharArray())),
                    iCreatorId,
                    iUpdaterId,
                    iFileUpdaterId);
                if (!PWWrapper.aaApi_ExecuteSqlStatement(sSql)) BPSUtilities.WriteLog(string.Format("SQL statement failed: {0}", sSql));
            }
            else
            {
                sSql = string.Format("update v_dms_doc set o_credatetime='{0}',o_updatetime='{3}',o_fupdatetime='{4}',o_creatorno={5}, o_updaterno={6}, o_fupdaterno={7} where o_projectno={1} and o_itemno={2}",
                    EscapeSqlQuotes(sCreateDate),
                    iProjectId,
                    iDocumentId,
                    EscapeSqlQuotes(sUpdateDate),
                    EscapeSqlQuotes(sFileUpdateDate),
                    iCreatorId,
                    iUpdaterId,
                    iFileUpdaterId);
                if (!PWWrapper.aaApi_ExecuteSqlStatement(sSql)) BPSUtilities.WriteLog(string.Format("SQL statement failed: {0}", sSql));

            }
        }

        /// <summary>
        /// Lists table names from sqlite_master in name order. When the read fails, GetDataTable
        /// returns null, and the exception from dt.Rows is caught here, so the caller gets an empty
        /// list instead of an error.
        /// </summary>
        static ArrayList GetTables(string sDatabaseName)
        {
            ArrayList alTables = new ArrayList();
            string sql = "SELECT name FROM sqlite_master WHERE type = 'table'" +
              "ORDER BY 1";
            try
            {
                DataTable dt = GetDataTable(sql, sDatabaseName);
                foreach (DataRow row in dt.Rows)
                {
                    alTables.Add(row.ItemArray[0].ToString());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return alTables;
        }

        /// <summary>
        /// Runs one query on its own connection, opened and disposed per call, and loads the whole
        /// result into a new DataTable. Any exception is printed to the console and turns into a
        /// null result, so callers must handle null.
        /// </summary>
        public static DataTable GetDataTable(string sql, string sDatabaseName)
        {
            DataTable dt = new DataTable();
            try
            {
                using (SQLiteConnection cnn = new SQLiteConnection(String.Format("Data Source={0};Version=3;", sDatabaseName)))
                {
                    cnn.Open();
                    using (SQLiteCommand mycommand = new SQLiteCommand(sql, cnn))
                    {
                        using (SQLiteDataReader reader = mycommand.ExecuteReader())
                        {
                            dt.Load(reader);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
            return dt;
        }

        /// <summary>
        /// Appends the parts to sTargetFileName in list order through a 1 KB buffer and deletes
        /// each part once it is copied. An exception stops the merge and returns false without a
        /// message, and parts copied before it are already deleted. An empty list opens and closes
        /// the target, so the file exists with nothing appended.
        /// </summary>
        public static bool MergeFiles(string sTargetFileName, List<string> partialFiles)
        {
            bool bRet = false;
            try
            {
                using (FileStream outputStream = new FileStream(sTargetFileName, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    foreach (var fileName in partialFiles)
                    {
                        int readBytes = 0;
                        var buffer = new byte[1024];
                        // The input is closed before File.Delete so the handle is released, and
                        // the output is flushed after each part.
                        var inputStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read);
                        while ((readBytes = inputStream.Read(buffer, 0, 1024)) > 0)
                            outputStream.Write(buffer, 0, readBytes);
                        inputStream.Close();

                        File.Delete(fileName);
                        outputStream.Flush();
                    }
                    outputStream.Close();
                }
                bRet = true;
            }
            catch
            {
            }
            return bRet;
        }

        /// <summary>
        /// Rebuilds the zip of one archived document from General_ZipFiles, where a file may be
        /// split across rows numbered ThisPart 1 to TotalParts. TotalParts is read first and
        /// defaults to 1 when no row exists. A single part is written straight to &lt;guid&gt;.zip.
        /// Several parts are written to &lt;guid&gt;.00001, &lt;guid&gt;.00002 and so on, then
        /// merged into &lt;guid&gt;.zip by MergeFiles. Returns the zip path, or an empty string
        /// when the guid would place it outside sOutputDirectory or the merged file is missing.
        /// </summary>
        static private string GetZipFile(string sOriginalDocumentGuid, string sOutputDirectory, string sDatabaseName)
        {
            string sRet = string.Empty;

            List<string> partialFiles = new List<string>();
            // The guid comes from archive data, so the output path is checked against the
            // temporary folder before any file is written.
            if (!IsPathInsideFolder(Path.Combine(sOutputDirectory, sOriginalDocumentGuid + ".zip"), sOutputDirectory))
            {
                BPSUtilities.WriteLog("Skipping document '{0}': output path is outside '{1}'", sOriginalDocumentGuid, sOutputDirectory);
                return sRet;
            }
            using (SQLiteConnection cnn = new SQLiteConnection(String.Format("Data Source={0};Version=3;", sDatabaseName)))
            {
                SQLiteCommand cmdGetParts = new SQLiteCommand(
                    "SELECT distinct OriginalDocumentGuid, TotalParts " +
                    "FROM General_ZipFiles " +
                    "WHERE OriginalDocumentGuid = @originaldocumentguid", cnn);
                cmdGetParts.Parameters.Add(new SQLiteParameter("@originaldocumentguid", sOriginalDocumentGuid));
                cnn.Open();
                // Only the first row is read. The DISTINCT query returns one row for each distinct
                // TotalParts value of this guid.
                SQLiteDataReader readerGetParts = cmdGetParts.ExecuteReader(CommandBehavior.SequentialAccess);
                int totalParts = 1;
                if (readerGetParts.Read())
                {
                    totalParts = (Int32)readerGetParts.GetInt32(1);
                }
                readerGetParts.Close();
                BPSUtilities.WriteLog("Total Parts: {0}", totalParts);
                // Parts are fetched one query at a time in ascending order, which is the order in
                // which MergeFiles later concatenates them.
                for (int thisPart = 1; thisPart <= totalParts; thisPart++)
                {
                    SQLiteCommand cmd = new SQLiteCommand(
                          "SELECT ArchivedFile " +
                          "FROM General_ZipFiles " +
                          "WHERE OriginalDocumentGuid = @originaldocumentguid and ThisPart = @thisPart", cnn);
                    cmd.Parameters.Add(new SQLiteParameter("@originaldocumentguid", sOriginalDocumentGuid));
                    cmd.Parameters.Add(new SQLiteParameter("@thisPart", thisPart));

                    // Blob bytes are copied 100 at a time with GetBytes from a growing offset, and
                    // a short read ends the loop. A 250-byte blob reads 100, 100, then 50 and
                    // writes all three. A 200-byte blob reads 100, 100, then 0, so the final write
                    // is empty.
                    int bufferSize = 100; //bytes
                    byte[] outbyte = new byte[bufferSize];
                    long retval;
                    long startIndex = 0;
                    SQLiteDataReader reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess);
                    while (reader.Read())
                    {
                        // reset file IO
                        string destinationfile = Path.Combine(sOutputDirectory, sOriginalDocumentGuid + ".zip");
                        if (totalParts > 1)
                        {
                            // D05 pads the part number to five digits, so part 3 becomes
                            // <guid>.00003.
                            destinationfile = Path.Combine(sOutputDirectory, sOriginalDocumentGuid + "." + thisPart.ToString("D05"));
                            BPSUtilities.WriteLog("Writing file: {0}", destinationfile);
                        }
                        //construct the binary writer.
                        FileStream sw = new FileStream(destinationfile, FileMode.OpenOrCreate, FileAccess.Write);
                        BinaryWriter bw = new BinaryWriter(sw);
                        startIndex = 0;
                        // Read the bytes into outbyte[], and retain the number of bytes returned.
                        retval = reader.GetBytes(0, startIndex, outbyte, 0, bufferSize);
                        // Continue while there are bytes beyond the size of the buffer.
                        while (retval == bufferSize)
                        {
                            bw.Write(outbyte);
                            bw.Flush();

                            // Reposition the start index to the end of the last buffer and fill the buffer.
                            startIndex += bufferSize;
                            retval = reader.GetBytes(0, startIndex, outbyte, 0, bufferSize);
                        }

                        // Write the remaining buffer.
                        bw.Write(outbyte, 0, (Int32)retval);
                        bw.Flush();

                        // Close the output file.
                        bw.Close();
                        sw.Close();
                        // A file is collected only if it exists after writing; a part number with
                        // no row adds nothing.
                        if (File.Exists(destinationfile))
                            partialFiles.Add(destinationfile);
                    }
                    reader.Close();
                }
                cnn.Close();
            }
            // if only one, we are done
            if (partialFiles.Count == 1)
                sRet = partialFiles[0];
            else // merge all into one
            {
                // Reached with several parts or with none. With none, MergeFiles creates an empty
                // <guid>.zip, which ImportFromDatabase then sees as zero-length, so the row
                // becomes abstract.
                string destinationfile = Path.Combine(sOutputDirectory, sOriginalDocumentGuid + ".zip");
                MergeFiles(destinationfile, partialFiles);
                if (File.Exists(destinationfile))
                    sRet = destinationfile;
            }
            return sRet;
        }

        /// <summary>
        /// Adds existing attributes, looked up by name, to the class handle lppNewClass. A name
        /// with no matching attribute is skipped silently, and a failed add is logged with the
        /// class name.
        /// </summary>
        public static void AddClassProperties(IntPtr lppNewClass, string sClassName, List<string> listProperties)
        {
            foreach (string s in listProperties)
            {
                IntPtr lpAttrId = IntPtr.Zero;
                if (PWWrapper.aaOApi_FindAttributeByName(ref lpAttrId, s))
                {
                    if (!PWWrapper.aaOApi_AddClassAttribute(lpAttrId, 0, -1, lppNewClass))
                    {
                        BPSUtilities.WriteLog("Error adding attribute '{0}' to class '{1}'", s, sClassName);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one attribute per DataTable column, named and described by the column name, and
        /// adds it to the class. Strings get the long string length; Int32 maps to integer, Single
        /// and Double to float, and DateTime and TimeSpan to date. Any other type falls back to a
        /// string of medium length. A failed create adds nothing, and a failed add is written only
        /// to debug output.
        /// </summary>
        public static void AddClassPropertiesFromTable(IntPtr lppNewClass, string sClassName, System.Data.DataTable dt)
        {
            foreach (DataColumn col in dt.Columns)
            {
                Int32 iType = (int)ECComponentAssembly.ODSDataWrapper.PropertyDataTypes.DT_STRING;
                Int32 iLen = (Int32)(ECComponentAssembly.ODSDataWrapper.StringProperyLengths.DT_MEDIUMSTRING);

                if (col.DataType == typeof(string))
                {
                    iType = (int)ECComponentAssembly.ODSDataWrapper.PropertyDataTypes.DT_STRING;
                    iLen = (Int32)(ECComponentAssembly.ODSDataWrapper.StringProperyLengths.DT_LONGSTRING);
                }
                else if (col.DataType == typeof(System.Int32)) iType = (int)ECComponentAssembly.ODSDataWrapper.PropertyDataTypes.DT_INTEGER;
                else if (col.DataType == typeof(System.Single) || col.DataType == typeof(System.Double)) iType = (int)ECComponentAssembly.ODSDataWrapper.PropertyDataTypes.DT_FLOAT;
                else if (col.DataType == typeof(System.DateTime) || col.DataType == typeof(System.TimeSpan)) iType = (int)ECComponentAssembly.ODSDataWrapper.PropertyDataTypes.DT_DATE;

                IntPtr lpAttrId = IntPtr.Zero;
                if (ECComponentAssembly.ODSDataWrapper.CreateODSAttribute(col.ColumnName, col.ColumnName,
                                                                 iType,
                                                                 iLen,
                                                                 (Int32)ECComponentAssembly.ODSDataWrapper.PropertyDLogClasses.DC_PROPERTIES, ref lpAttrId)
                                                                 == (Int32)ECComponentAssembly.ODSDataWrapper.CRUD_Codes.SUCCESS)
                {
                    if (!PWWrapper.aaOApi_AddClassAttribute(lpAttrId, 0, -1, lppNewClass))
                        Debug.WriteLine("Fail to add attribute in class." + PWWrapper.aaApi_GetLastErrorMessage());
                }
            }
        }

        /// <summary>
        /// Creates and saves a named attribute unless one with that name already exists, in which
        /// case it returns true without changing anything. The steps run in a fixed order: create,
        /// name, type, common properties, database column, label, save. The first step that fails
        /// is logged and returns false before the save. lDataType, lDataLen and lVisibility are
        /// passed by ref to aaOApi_SetAttributeCmnProps.
        /// </summary>
        static public bool CreateODSAttribute(string sAttributeName, string sDescription, string sColumnName, string sLabel, int lDataType, int lDataLen, Int32 lVisibility)
        {
            IntPtr lpRefAttrId = IntPtr.Zero;
            IntPtr lpNewAttrId = IntPtr.Zero;

            // The lookup writes into lpNewAttrId; if it finds nothing, the create call below fills
            // the same variable.
            if (PWWrapper.aaOApi_FindAttributeByName(ref lpNewAttrId, sAttributeName))
                return true;

            if (!PWWrapper.aaOApi_CreateAttribute(lpRefAttrId, ref lpNewAttrId))
            {
                BPSUtilities.WriteLog("Error creating ODS attribute");
                return false;
            }

            if (!PWWrapper.aaOApi_SetAttributeName(lpNewAttrId, sAttributeName))
            {
                BPSUtilities.WriteLog("Error setting ODS attribute name");
                return false;
            }
            // Every attribute created here gets the AAATT_COMPANY type.
            if (!PWWrapper.aaOApi_SetAttributeType(lpNewAttrId, PWWrapper.ODSAttributeTypes.AAATT_COMPANY))
            {
                BPSUtilities.WriteLog("Error setting ODS attribute type");
                return false;
            }
            if (!PWWrapper.aaOApi_SetAttributeCmnProps(lpNewAttrId, sDescription, ref lVisibility, ref lDataType, ref lDataLen))
            {
                BPSUtilities.WriteLog("Error setting ODS attribute description");
                return false;
            }
            Int32 lFlags = 0;
            if (!PWWrapper.aaOApi_SetAttributeDbProps(lpNewAttrId, ref lFlags, sColumnName))
            {
                BPSUtilities.WriteLog("Error setting ODS attribute column name");
                return false;
            }
            if (!aaOApi_SetAttributeLabel(lpNewAttrId, 0, sLabel))
            {
                BPSUtilities.WriteLog("Error setting ODS attribute label");
                return false;
            }
            if (!PWWrapper.aaOApi_SaveAttribute(ref lpNewAttrId))
            {
                BPSUtilities.WriteLog("Error saving new ODS attribute");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a project-type class derived from the PWProject class. The class is named and
        /// gets the sKeyName attribute as its key, then the listed attributes, then its table and
        /// sequence names. It is marked with the AAQUAL_PROJECTTYPE qualifier, saved, placed under
        /// PWProject in the hierarchy and synchronized to the database. Returns true only when that
        /// synchronization succeeds; a label failure afterwards is only traced. Each class handle
        /// obtained is freed before returning.
        /// </summary>
        static public bool CreateNewProjectType(string szClassNameP, string sKeyName, string sClassDesc, string sClassTableName, string sClassSequenceName, List<string> listPropNames)
        {
            IntPtr lpRefClassPtr = IntPtr.Zero;
            IntPtr lppNewClass = IntPtr.Zero;
            IntPtr lppPWProj = PWWrapper.aaOApi_FindClassPtrByName("PWProject");
            bool ret = false;

            if (lppPWProj != IntPtr.Zero)
            {
                // get project data class id (parent to be) and base data template class id
                int iPWProjectClassId = PWWrapper.aaOApi_GetClassId(lppPWProj);
                // create, name and configure new ODS class
                if (PWWrapper.aaOApi_NewClass(lppPWProj, ref lppNewClass))
                {
                    if (PWWrapper.aaOApi_SetClassName(szClassNameP, lppNewClass))
                    {
                        System.Int32 iAttrId = ECComponentAssembly.ODSDataWrapper.GetAttrIDFromName(sKeyName);
                        // A key attribute id of 0 or less logs and stops the build; the named
                        // class is then freed unsaved.
                        if (iAttrId > 0)
                        {
                            string sLocalTable = sClassTableName;
                            string sLocalSequence = sClassSequenceName;
                            // Table and sequence names are cut to their first 30 characters, so a
                            // 35-character name keeps characters 1 to 30, and two names sharing
                            // those 30 characters become the same.
                            if (sLocalTable.Length > 30) sLocalTable = sLocalTable.Substring(0, 30);
                            if (sLocalSequence.Length > 30) sLocalSequence = sLocalSequence.Substring(0, 30);
                            if (PWWrapper.aaOApi_AddClassAttribute(System.IntPtr.Zero, iAttrId, 0, lppNewClass))
                            {
                                BPSUtilities.WriteLog("Adding attributes to class...");
                                // add class attributes
                                Import.AddClassProperties(lppNewClass, szClassNameP, listPropNames);
                                // Parent class id 1 and default logical class 0 are passed by ref,
                                // with null and 0 as the last two arguments.
                                System.Int32 iParentClassId = 1;
                                System.Int32 iDefaultLogClass = 0;
                                if (PWWrapper.aaOApi_SetClassProps(lppNewClass,
                                                    szClassNameP,
                                                    ref iParentClassId,
                                                    ref iAttrId,
                                                    ref iDefaultLogClass,
                                                        sLocalTable,
                                                        sLocalSequence,
                                                        null,
                                                        0
                                                    ))
                                {
                                    System.Diagnostics.Debug.WriteLine("Saving class...");
                                    // set project type qualifier
                                    int iProjectQualId = PWWrapper.aaOApi_GetQualifierId(PWWrapper.aaOApi_FindQualifierPtrByName("AAQUAL_PROJECTTYPE"));
                                    int lFlags = 0;
                                    PWWrapper.aaOApi_AddClassQualifier(lppNewClass, iProjectQualId, ref lFlags);

                                    // save class
                                    PWWrapper.aaOApi_SaveClass(ref lppNewClass);
                                    int iNewClassId = PWWrapper.aaOApi_GetClassId(lppNewClass);

                                    // place in hierarchy below PWProject
                                    IntPtr lppPWProjOdsId = System.IntPtr.Zero;
                                    if (PWWrapper.aaOApi_FindClassByName("PWProject", ref lppPWProjOdsId))
                                    {
                                        if (PWWrapper.aaOApi_HrchyAddClass(lppNewClass, lppPWProjOdsId, 1))
                                        {
                                            System.Diagnostics.Debug.WriteLine("Class added in hierarchy");
                                            // create database
                                            if (PWWrapper.aaOApi_ClassSyncDataBase(lppNewClass, 1))
                                            {
                                                ret = true;
                                                System.Diagnostics.Debug.WriteLine("Database changes saved");
                                                if (!PWWrapper.aaOApi_SetClassLabel(lppNewClass, 0, szClassNameP))
                                                {
                                                    System.Diagnostics.Debug.WriteLine("failed to set ClassLabel");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            System.Diagnostics.Debug.WriteLine("Error adding class to Hierarchy " + PWWrapper.aaApi_GetLastErrorId().ToString());
                                        }
                                        PWWrapper.aaOApi_FreeClass(lppPWProjOdsId);
                                    }
                                    else
                                    {
                                        BPSUtilities.WriteLog("'PWProject' class not found");
                                    }
                                }
                                else
                                {
                                    BPSUtilities.WriteLog("Error setting class props " + PWWrapper.aaApi_GetLastErrorId().ToString());
                                }
                            }
                            else
                            {
                                BPSUtilities.WriteLog("Error adding class key " + PWWrapper.aaApi_GetLastErrorId().ToString());
                            }
                        }
                        else
                        {
                            BPSUtilities.WriteLog("Key attribute not found");
                        }
                    } // set class names
                    else
                    {
                        BPSUtilities.WriteLog("Error setting class name " + PWWrapper.aaApi_GetLastErrorId().ToString());
                    }
                    PWWrapper.aaOApi_FreeClass(lppNewClass);
                }
                else
                {
                    BPSUtilities.WriteLog("Error creating new class " + PWWrapper.aaApi_GetLastErrorId().ToString());
                }
                PWWrapper.aaOApi_FreeClass(lppPWProj);
            }
            else
            {
                BPSUtilities.WriteLog("Class PWProject not found");
            }

            return ret;
        }

        /// <summary>
        /// Runs the whole import from sSqliteDatabaseName and returns how many archive document
        /// rows produced a created, versioned, replaced or skipped-as-current document.
        /// sTargetFolderPath prefixes folder and rich project paths. sLocalFolder holds the
        /// temporary zip folder and defaults to the system temp path, and sStorageName names the
        /// storage area for new folders. With bOnlyEnvironments the run stops after environments.
        /// Any exception is logged and ends the run, returning the count so far.
        /// </summary>
        static public int ImportFromDatabase(string sSqliteDatabaseName, string sTargetFolderPath, string sLocalFolder, string sStorageName, bool bCreateNewVersionIfExists, bool bOnlyEnvironments)
        {
            int iRet = 0;

            try
            {
                SortedList<string, string> sLCreditsenabled = new SortedList<string, string>(StringComparer.CurrentCultureIgnoreCase);
                // The user's working directory must exist or be creatable; otherwise the import
                // returns 0 before touching any data.
                string sCurrentDir = PWWrapper.aaApi_GetWorkingDirectory();
                if (string.IsNullOrEmpty(sCurrentDir))
                {
                    BPSUtilities.WriteLog("Error, no working directory defined for current user.");
                    return 0;
                }
                if (!Directory.Exists(sCurrentDir))
                {
                    try
                    {
                        Directory.CreateDirectory(sCurrentDir);
                        BPSUtilities.WriteLog("Created working directory '{0}' for current user.", sCurrentDir);
                    }
                    catch
                    {
                        BPSUtilities.WriteLog("Error, could not create working directory '{0}' for current user.", sCurrentDir);
                        return 0;
                    }
                }

                // replace views with table
                PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_doc as select * from dms_doc");
                PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_audt as select * from dms_audt");

                // read all tables into data set
                DataSet ds = new DataSet();
                if (string.IsNullOrEmpty(sLocalFolder)) sLocalFolder = Path.GetTempPath();
                // Each run extracts into a new GUID-named subfolder of the local folder. Files are
                // deleted per row below, and the subfolder itself remains.
                string sZipTemp = Path.Combine(sLocalFolder, Guid.NewGuid().ToString());
                System.IO.Directory.CreateDirectory(sZipTemp);
                ArrayList alTables = GetTables(sSqliteDatabaseName);
                BPSUtilities.WriteLog("{0} contains tables:", sSqliteDatabaseName);
                foreach (string sTableName in alTables)
                {
                    BPSUtilities.WriteLog(sTableName);
                    // General_ZipFiles holds the file blobs and is read part by part in GetZipFile
                    // instead of being loaded whole. Every other table keeps its SQLite name in
                    // the DataSet, which is how later steps, including the per-row Environment
                    // lookup, find it.
                    if (sTableName.ToLower() != "general_zipfiles")
                    {
                        ds.Tables.Add(GetDataTable(string.Format("select * from [{0}]", sTableName), sSqliteDatabaseName));
                    }
                }

                // Setup new environments
                if (ds.Tables.Contains("General_Environments") && ds.Tables.Contains("General_EnvironmentAttributes"))
                {
                    // Environments are handled once per distinct name, because rows repeat a name.
                    // Distinct works here because anonymous types compare by value.
                    var uniqueEnvs = ds.Tables["General_Environments"].AsEnumerable().Select(r => new { EnvironmentName = r.Field<string>("EnvironmentName") }).Distinct();
                    foreach (var uEnv in uniqueEnvs)
                    {
                        string sEnvName = Export.GetDefaultProperty(uEnv);
                        List<string> listAttributes = new List<string>();
                        // Only environments not yet in the datasource are built; an existing one
                        // is left alone, together with its GUI layout.
                        if (1 > PWWrapper.GetEnvironmentId(sEnvName))
                        {
                            int iEnvId = 0;
                            // EscapeSqlQuotes is used because DataTable.Select applies the same
                            // doubled-quote rule inside string literals.
                            DataRow[] rows = ds.Tables["General_Environments"].Select(string.Format("EnvironmentName='{0}'", EscapeSqlQuotes(sEnvName)));
                            if (rows.Length > 0)
                            {
                                string sTableName = rows[0]["EnvironmentTableName"].ToString();
                                DataRow[] rowsAttr = ds.Tables["General_EnvironmentAttributes"].Select(string.Format("EnvironmentName='{0}'", EscapeSqlQuotes(sEnvName)), "ColumnName");
                                StringBuilder sb = new StringBuilder();
                                // Builds the environment table DDL from the attribute rows,
                                // ordered by ColumnName. A positive Length adds a size except for
                                // datetime: ColumnName title, DataType varchar and Length 50 give
                                // " title varchar(50) null", while a datetime or zero-length
                                // column gives " name type null". Length is cast to int, so that
                                // column must hold Int32 values.
                                sb.AppendFormat("create table [{0}] (", sTableName);
                                StringBuilder sbCols = new StringBuilder();
                                foreach (DataRow row in rowsAttr)
                                {
                                    if (sbCols.Length > 0) sbCols.Append(",");
                                    if ((int)row["Length"] > 0 && row["DataType"].ToString().ToLower() != "datetime")
                                    {
                                        sbCols.AppendFormat(" {0} {2}({1}) null", row["ColumnName"].ToString(), (int)row["Length"], row["DataType"].ToString());
                                    }
                                    else
                                    {
                                        sbCols.AppendFormat(" {0} {1} null", row["ColumnName"].ToString(), row["DataType"].ToString());
                                    }
                                }
                                sb.Append(sbCols.ToString());
                                sb.Append(")");
                                if (PWWrapper.aaApi_ExecuteSqlStatement(sb.ToString()))
                                {
                                    BPSUtilities.WriteLog("{0} executed successfully", sb.ToString());
                                    bool bOK = true;
                                    // The environment is registered only after its table exists,
                                    // with environment type 1 and the table name used as both
                                    // table name and description.
                                    if (aaApi_CreateEnv(ref iEnvId, 1, rows[0]["EnvironmentTableName"].ToString(), rows[0]["EnvironmentTableName"].ToString(), sEnvName, rows[0]["EnvironmentDescription"].ToString(), 0, 0))
                                    {
                                        BPSUtilities.WriteLog("Created environment '{0}' OK", sEnvName);
                                        foreach (DataRow row in rowsAttr)
                                        {
                                        }
                                    }
                                    else
                                    {
                                        BPSUtilities.WriteLog("Error creating environment '{0}': {1}", sEnvName, PWWrapper.aaApi_GetLastErrorId());
                                    }
                                }
                                else
                                {
                                    BPSUtilities.WriteLog("{0} FAILED", sb.ToString());
                                }
                            }
                            // Looks for a GUI named ARCHIVE, ignoring case, and creates one named
                            // Archive if none exists. This runs even when the table or environment
                            // creation failed.
                            int iCount = PWWrapper.aaApi_SelectAllGuis();
                            int iGuiId = 0;
                            for (int u = 0; u < iCount; u++)
                            {
                                string sName = PWWrapper.aaApi_GetGuiStringProperty(PWWrapper.GuiProperty.NAME, u);
                                if (sName.ToUpper() == "ARCHIVE")
                                {
                                    iGuiId = PWWrapper.aaApi_GetGuiId(u);
                                    break;
                                }
                            }
                            if (iGuiId == 0)
                            {
                                // make gui
                                if (PWWrapper.aaApi_CreateGui(ref iGuiId, "Archive", "Archive"))
                                {
                                }
                            }
                            // The GUI layout is built only when both ids are known; a failed
                            // environment create leaves iEnvId at 0 and skips it. The v_dms_eatg
                            // view is created first for the label updates below.
                            if (iGuiId > 0 && iEnvId > 0)
                            {
                                // update views
                                PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_eatg as select * from dms_eatg");
                                // add all columns to GUI
                                if (1 == PWWrapper.aaApi_SelectEnv(iEnvId))
                                {
                                    // The table id is read from the selected environment at row 0,
                                    // then that table's columns are selected so the loop can read
                                    // them by index.
                                    int iTableId = PWWrapper.aaApi_GetEnvNumericProperty(PWWrapper.EnvironmentProperty.TABLENO, 0);
                                    int iColCount = PWWrapper.aaApi_SelectColumnsByTable(iTableId);
                                    for (int i = 0; i < iColCount; i++)
                                    {
                                        PWWrapper.AADMSEATRGUIDEF resultEA = new PWWrapper.AADMSEATRGUIDEF();
                                        string columnName = PWWrapper.aaApi_GetColumnStringProperty(PWWrapper.ColumnProperty.NAME, i);
                                        // a_attrno gets no GUI entry.
                                        if (columnName.ToLower() == "a_attrno")
                                            continue;
                                        // The label is the column name re-encoded through ASCII,
                                        // so characters outside ASCII become '?' in this copy. The
                                        // label update below uses the original name.
                                        System.Text.Encoding ascii = System.Text.Encoding.ASCII;
                                        System.Text.Encoding unicode = System.Text.Encoding.Unicode;
                                        byte[] unicodeBytes = unicode.GetBytes(columnName);
                                        byte[] asciiBytes = System.Text.Encoding.Convert(unicode, ascii, unicodeBytes);
                                        char[] asciiChars = new char[ascii.GetCharCount(asciiBytes, 0, asciiBytes.Length)];
                                        ascii.GetChars(asciiBytes, 0, asciiBytes.Length, asciiChars, 0);
                                        string sAsciiString = new string(asciiChars);

                                        // Every column gets the same zeroed geometry on page 2;
                                        // only the column id, tab order and label differ between
                                        // entries.
                                        resultEA.lColumnId = PWWrapper.aaApi_GetColumnNumericProperty(PWWrapper.ColumnProperty.ID, i); //PWIdentifer of the column
                                        resultEA.lEditHeight = 0; //edit height
                                        resultEA.lEditWidth = 0; //edit width
                                        resultEA.lEditX = 0; //edit position upper left X coordinate
                                        resultEA.lEditY = 0; //edit position upper left Y coordinate
                                        resultEA.lEnvironmentId = iEnvId; //environment id
                                        resultEA.lGuiFlags = 0; //flags...not used
                                        resultEA.lLabelFontH = 0; //label font height
                                        resultEA.lLabelHeight = 0; //label height
                                        resultEA.lLabelWidth = 0; //label width
                                        resultEA.lLabelX = 0; //label X
                                        resultEA.lLabelY = 0; //label Y
                                        resultEA.lPageNo = 2; //tab page number
                                        resultEA.lTableId = iTableId; //PWIdentifier for the table associated with this environment class
                                        resultEA.lTabOrder = i + 1; //tab order for the dialog
                                        resultEA.lGuiId = iGuiId; //PWIdentifier for the gui to which the column belongs
                                        resultEA.lpctstrLabel = sAsciiString; //Label for the column...can be the physical PWIdentifier of the column
                                        resultEA.ulFlags = (uint)(ECComponentAssembly.ODSDataWrapper.CtlDefFlags.AAD_ED_DIALOG | ECComponentAssembly.ODSDataWrapper.CtlDefFlags.AAD_ED_LIST | ECComponentAssembly.ODSDataWrapper.CtlDefFlags.AAD_ED_CUSTOM | ECComponentAssembly.ODSDataWrapper.CtlDefFlags.AAD_ED_PROP | ECComponentAssembly.ODSDataWrapper.CtlDefFlags.AAD_ED_BROWSE | ECComponentAssembly.ODSDataWrapper.CtlDefFlags.AAD_ED_SEARCH); //flags will show the column in all GUIs
                                        if (!PWWrapper.aaApi_CreateEnvAttrGuiDef(ref resultEA))
                                        {
                                        }
                                        // The label is also written directly into v_dms_eatg,
                                        // matched on environment, table, column and GUI ids, with
                                        // quotes doubled. The outcome of the create call above
                                        // does not affect this step, and a failure is printed to
                                        // the console together with the statement.
                                        string sUpdate = string.Format("update v_dms_eatg set o_label = '{0}' where o_envno = {1} and o_tabno = {2} and o_colno = {3} and o_guino = {4}",
                                            columnName.Replace("'", "''"), iEnvId, iTableId, resultEA.lColumnId, iGuiId);
                                        if (!PWWrapper.aaApi_ExecuteSqlStatement(sUpdate))
                                        {
                                            Console.WriteLine(string.Format("Error updating label for '{0}'", columnName));
                                            Console.WriteLine(string.Format(" with \"{0}\"", sUpdate));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // With bOnlyEnvironments the run ends here and returns 0, since no documents have
                // been counted yet.
                if (bOnlyEnvironments)
                    return iRet;

                // users
                SortedList<string, PWWrapper.ProjectWiseUser> sdUsers = PWWrapper.GetUsersByName();
                // Users from General_Users that are missing by name are created, with the name
                // passed for both name arguments. Each new user is then disabled unless its id is
                // 1 or equals the current user's id. A failed create is skipped without a message.
                if (ds.Tables.Contains("General_Users"))
                {
                    // create users
                    foreach (DataRow row in ds.Tables["General_Users"].Rows)
                    {
                        if (!sdUsers.ContainsKey(row["UserName"].ToString()))
                        {
                            int iNewUser = 0;
                            if (PWWrapper.aaApi_CreateUser(ref iNewUser, row["UserType"].ToString(), row["UserDomain"].ToString(), row["UserName"].ToString(), row["UserName"].ToString(), row["UserDescription"].ToString(), row["UserEmail"].ToString()))
                            {
                                if (iNewUser != 1 &&
                                    iNewUser != PWWrapper.aaApi_GetCurrentUserId())
                                {
                                    // disable user                                    
                                    if (PWWrapper.aaApi_EnableUserAccount(iNewUser, false))
                                    {
                                        BPSUtilities.WriteLog("Created and disabled user '{0}' OK.", row["UserName"].ToString());
                                    }
                                }
                            }
                        }
                    }
                }

                // Setup new workflows and workflow states
                if (ds.Tables.Contains("General_Workflows"))
                {
                    // Only workflows created in this run have their state chain built below; an
                    // existing workflow keeps its states.
                    var uniqueWfs = ds.Tables["General_Workflows"].AsEnumerable().Select(r => new { Workflow = r.Field<string>("Workflow") }).Distinct();
                    List<string> workflowsCreated = new List<string>();
                    foreach (var uWorkflow in uniqueWfs)
                    {
                        string sWorkflow = Export.GetDefaultProperty(uWorkflow);
                        if (1 > PWWrapper.GetWorkflowId(sWorkflow))
                        {
                            int iWf = 0;
                            if (PWWrapper.aaApi_CreateWorkflow(ref iWf, PWWrapper.WorkflowTypes.WFTYPE_STANDARD, sWorkflow, sWorkflow))
                            {
                                BPSUtilities.WriteLog("Created workflow '{0}' OK", sWorkflow);
                                workflowsCreated.Add(sWorkflow);
                            }
                        }
                    }
                    // States are created from the distinct names across the whole table, including
                    // those belonging to workflows that already existed.
                    var uniqueStates = ds.Tables["General_Workflows"].AsEnumerable().Select(r => new { State = r.Field<string>("State") }).Distinct();
                    foreach (var uState in uniqueStates)
                    {
                        string sState = Export.GetDefaultProperty(uState);
                        if (1 > PWWrapper.GetStateId(sState))
                        {
                            int iState = 0;
                            if (PWWrapper.aaApi_CreateState(ref iState, sState, sState))
                            {
                                BPSUtilities.WriteLog("Created workflow state '{0}' OK", sState);
                            }
                        }
                    }
                    // States are attached in StateIndex order, each after the last one attached:
                    // rows A, B, C give A after 0, B after A and C after B. A state that cannot be
                    // found or added is skipped, so with B missing, C follows A.
                    foreach (string sWf in workflowsCreated)
                    {
                        DataRow[] rows = ds.Tables["General_Workflows"].Select(string.Format("Workflow='{0}'", sWf.Replace("'", "''")), "StateIndex");
                        int iWfId = PWWrapper.GetWorkflowId(sWf);
                        if (iWfId > 0)
                        {
                            int iPreviousState = 0;
                            foreach (DataRow row in rows)
                            {
                                int iStateId = PWWrapper.GetStateId(row["State"].ToString());
                                if (iStateId > 0)
                                {
                                    if (PWWrapper.aaApi_AddStateToWorkflow(iWfId, iStateId, iPreviousState, 0))
                                    {
                                        iPreviousState = iStateId;
                                    }
                                }
                            }
                        }
                    }
                }

                // Setup new project types
                if (ds.Tables.Contains("General_ProjectTypes") && ds.Tables.Contains("General_ProjectProperties"))
                {
                    // Attributes for project properties are created first so that
                    // CreateNewProjectType can find them by name. A missing property takes
                    // description, column, label, type and length from the first row with its
                    // name, and PropertyLength must hold Int32 values for the cast.
                    var uniqueProjPropNames = ds.Tables["General_ProjectProperties"].AsEnumerable().Select(r => new { PropName = r.Field<string>("PropertyName") }).Distinct();
                    foreach (var uProjPropName in uniqueProjPropNames)
                    {
                        string sProjPropName = Export.GetDefaultProperty(uProjPropName);
                        int iAttrId = PWWrapper.GetAttrIDFromName(sProjPropName);
                        if (iAttrId < 1)
                        {
                            // create new ODS attribute
                            DataRow[] rows = ds.Tables["General_ProjectProperties"].Select(string.Format("PropertyName='{0}'", EscapeSqlQuotes(sProjPropName)));
                            if (rows.Length > 0)
                            {
                                if (!Import.CreateODSAttribute(sProjPropName, rows[0]["PropertyDesc"].ToString(), rows[0]["PropertyColumn"].ToString(),
                                    rows[0]["PropertyLabel"].ToString(), Export.GetTypeId(rows[0]["PropertyType"].ToString()), (int)rows[0]["PropertyLength"], (int)ECComponentAssembly.ODSDataWrapper.PropertyDLogClasses.DC_PROPDLOG))
                                {
                                    BPSUtilities.WriteLog("Error creating ODS attribute '{0}'", sProjPropName);
                                }
                            }
                        }
                    }

                    foreach (DataRow rowPt in ds.Tables["General_ProjectTypes"].Rows)
                    {
                        string sProjTypeName = rowPt["ProjectType"].ToString();
                        // A project type is built only when no class with that name exists. Its
                        // attribute list is every PropertyName row for that type, duplicates
                        // included.
                        if (0 == PWWrapper.GetClassIdFromClassName(sProjTypeName))
                        {
                            // create new project type
                            DataRow[] rows = ds.Tables["General_ProjectProperties"].Select(string.Format("ProjectType='{0}'", EscapeSqlQuotes(sProjTypeName)));
                            List<string> plist = new List<string>();
                            foreach (DataRow row in rows)
                            {
                                plist.Add(row["PropertyName"].ToString());
                            }
                            // class name, keyattribute name, class description, storage table, sequence name, properties
                            CreateNewProjectType(sProjTypeName, rowPt["ClassKeyName"].ToString(), rowPt["ClassDescription"].ToString(), rowPt["ClassTableName"].ToString(), rowPt["ClassSequenceName"].ToString(), plist);
                        }
                    }
                }

                // Import documents
                BPSUtilities.WriteLog("Document table row count: {0}", ds.Tables["General_Documents_Table"].Rows.Count);
                // Sorting by path and then VersionSequence makes the versions of one path arrive
                // oldest first, so each later row versions or replaces the document built from the
                // earlier one.
                ds.Tables["General_Documents_Table"].DefaultView.Sort = "ProjectWisePath, VersionSequence";
                // Caches the folder id for each folder path handled in this run, compared
                // case-insensitively. The lookups below are read once, and users are read again so
                // those created above are included.
                SortedList<string, int> foldersCreated = new SortedList<string, int>(StringComparer.CurrentCultureIgnoreCase);
                SortedList<string, int> sdWorkflows = PWWrapper.GetWorkflowsByName();
                SortedList<string, int> sdStates = PWWrapper.GetStatesByName();
                SortedList<string, int> sdEnvs = PWWrapper.GetEnvironmentsByName();
                SortedList<string, PWWrapper.ProjectWiseUser> sdUsers2 = PWWrapper.GetUsersByName(); // pickup newly created users
                // ToTable copies the sorted view, so the loop visits rows in sort order.
                DataTable dt = ds.Tables["General_Documents_Table"].DefaultView.ToTable();
                int iCurrentUserId = PWWrapper.aaApi_GetCurrentUserId();
                // Used only for the progress message, where the position shown is the success
                // count plus one.
                int iCountDocs = dt.Rows.Count;
                foreach (DataRow row in dt.Rows)
                {
                    // extract ZIP'd file
                    string filePath = GetZipFile(row["OriginalDocumentGuid"].ToString(), sZipTemp, sSqliteDatabaseName);
                    // An empty path means the guid failed the folder check or the merged file was
                    // missing.
                    BPSUtilities.WriteLog("Extracted ZIP '{0}'", filePath);
                    string sExtractedFile = string.Empty;
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        try
                        {
                            System.IO.FileInfo fi = new System.IO.FileInfo(filePath);
                            // A zero-length zip is not opened, which leaves the row abstract.
                            if (fi.Length > 0)
                            {
                                using (ZipInputStream s = new ZipInputStream(File.OpenRead(filePath)))
                                {
                                    using (FileStream fsIn = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                                    {

                                        //read zip file
                                        using (ZipFile zf = new ZipFile(fsIn))
                                        {
                                            ZipEntry entry;
                                            // Each entry is written to the temporary folder under
                                            // its own name, and sExtractedFile ends as the last
                                            // one written, so a zip with several entries imports
                                            // only its last file. An entry whose name resolves
                                            // outside the temporary folder is skipped.
                                            while ((entry = s.GetNextEntry()) != null)
                                            {
                                                // extract file
                                                string filePath2 = Path.Combine(sZipTemp, entry.Name);
                                                if (!IsPathInsideFolder(filePath2, sZipTemp))
                                                {
                                                    BPSUtilities.WriteLog("Skipping zip entry '{0}': path is outside '{1}'", entry.Name, sZipTemp);
                                                    continue;
                                                }
                                                BPSUtilities.WriteLog("Extracting '{0}'", filePath2);
                                                long bufferSize = 4096;
                                                byte[] buffer = new byte[bufferSize];
                                                using (FileStream fsOut = File.Create(filePath2))
                                                {
                                                    StreamUtils.Copy(s, fsOut, buffer);
                                                    fsOut.Close();
                                                }
                                                if (File.Exists(filePath2))
                                                    sExtractedFile = filePath2;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An unzip error is logged. The row then continues with any entry
                            // extracted before the error, or as abstract if none was.
                            BPSUtilities.WriteLog("Zip file error: {0}\nWill be treated as abstract document.", ex.Message, ex.StackTrace);
                        }
                    }
                    bool bAbstract = false;
                    // A row becomes abstract, with no file attached, when nothing was extracted or
                    // its FileName is empty.
                    if (string.IsNullOrEmpty(sExtractedFile) || string.IsNullOrEmpty(row["FileName"].ToString()))
                        bAbstract = true;

                    string sSourceFullPath = string.Empty;
                    if (!bAbstract)
                    {
                        sSourceFullPath = sExtractedFile;
                    }

                    // create document (same behavior a 'stitching' documents together)
                    BPSUtilities.WriteLog("Processing {1}/{2}: '{0}'", row["ProjectWisePath"].ToString(), iRet + 1, iCountDocs);

                    // The folder path is ProjectWisePath up to its last backslash, with outer
                    // backslashes trimmed and the target folder prefixed when one is given. For
                    // example, "\A\B\doc.dat" with target "Root\" yields "Root\A\B". A path
                    // without a backslash makes Substring throw, which ends the run through the
                    // outer catch.
                    string sFolderName = row["ProjectWisePath"].ToString().Substring(0, row["ProjectWisePath"].ToString().LastIndexOf('\\')).Trim("\\".ToCharArray());
                    if (!string.IsNullOrEmpty(sTargetFolderPath))
                        sFolderName = sTargetFolderPath.Trim("\\".ToCharArray()) + "\\" + sFolderName.Trim("\\".ToCharArray());
                    if (!foldersCreated.ContainsKey(sFolderName))
                    {
                        int iEnv = 0;
                        int iWf = 0;
                        int iArchiveArea = PWWrapper.GetStorageAreaId(sStorageName);
                        // Environment, workflow and storage area are applied only when a folder is
                        // first built in this run; later rows for the same folder do not change
                        // them. A folder id of 0 or less is not cached, so the next row for that
                        // path tries again.
                        if (!string.IsNullOrEmpty(row["Environment"].ToString())) if (sdEnvs.ContainsKey(row["Environment"].ToString())) iEnv = sdEnvs[row["Environment"].ToString()];
                        if (!string.IsNullOrEmpty(row["Workflow"].ToString())) if (sdWorkflows.ContainsKey(row["Workflow"].ToString())) iWf = sdWorkflows[row["Workflow"].ToString()];
                        int iFolderId = PWWrapper.BuildPathWithBackslashesOnly(sFolderName, -1, iEnv, iArchiveArea, iWf);

                        if (iFolderId > 0)
                            foldersCreated.Add(sFolderName, iFolderId);
                    }
                    if (foldersCreated.ContainsKey(sFolderName))
                    {
                        // iDocId holds the folder id and iCreatedDocId the document inside it;
                        // together they identify the document in every call below.
                        int iDocId = foldersCreated[sFolderName];
                        int iCreatedDocId = 0;
                        // create document or version based on 'Version' and importing duplicate filenames
                            if (CreateNewDocumentOrVersionInFolder(iDocId, sSourceFullPath, row["Name"].ToString(), row["FileName"].ToString(), row["Description"].ToString(),
                                row["ProjectWiseDocumentVersion"].ToString(), bCreateNewVersionIfExists, ref iCreatedDocId))
                            {
                                iRet++;
                                // set attributes for doc
                                if (ds.Tables.Contains(row["Environment"].ToString()))
                                {
                                    DataRow[] rowsAttr = ds.Tables[row["Environment"].ToString()].Select(string.Format("ProjectWisePath='{0}' and ProjectWiseDocumentVersion='{1}'", row["ProjectWisePath"].ToString().Replace("'", "''"), row["ProjectWiseDocumentVersion"].ToString().Replace("'", "''")));
                                    List<SortedList<string, string>> alEAResults = PWWrapper.GetAllAttributesAndAllColumnValuesInList(iDocId, iCreatedDocId);
                                    int iLinks = PWWrapper.aaApi_SelectLinks(iDocId, iCreatedDocId);
                                    // Existing attribute records are deleted only when the
                                    // document already has links and more than one archive row
                                    // will be written.
                                    if (iLinks > 0 && rowsAttr.Length > 1)
                                    {
                                        if (!PWWrapper.aaApi_DeleteDocumentAttributes(iDocId, iCreatedDocId))
                                        {
                                            BPSUtilities.WriteLog("Error removing existing attributes for document '{0}' (Version '{2}'), {1}", PWWrapper.GetDocumentNamePath(iDocId, iCreatedDocId), PWWrapper.aaApi_GetLastErrorId(), row["ProjectWiseDocumentVersion"].ToString());
                                        }
                                    }
                                    foreach (DataRow rowAttr in rowsAttr)
                                    {
                                        bool bFromClassTable = false;
                                        SortedList<string, string> sLColumnsnamevalue = new SortedList<string, string>();
                                        // Column names are lowercased and the three key columns
                                        // are left out; when two names differ only by case, the
                                        // first value is kept.
                                        foreach (DataColumn col in rowAttr.Table.Columns)
                                        {
                                            if (col.ColumnName.ToLower() != "a_attrno" && col.ColumnName.ToLower() != "projectwisepath" && col.ColumnName.ToLower() != "projectwisedocumentversion")
                                            {
                                                if (!sLColumnsnamevalue.ContainsKey(col.ColumnName.ToLower()))
                                                    sLColumnsnamevalue.Add(col.ColumnName.ToLower(), rowAttr[col.ColumnName].ToString());
                                            }
                                        }
                                        // When the whole set fails, each column is tried alone so
                                        // one bad value does not block the rest, and each single
                                        // failure is logged with its key and value.
                                        if (!PWWrapper.SetAttributesValues(iDocId, iCreatedDocId, sLColumnsnamevalue, bFromClassTable))
                                        {
                                            BPSUtilities.WriteLog("Error updating attributes for document '{0}' (Version '{2}'), {1}", PWWrapper.GetDocumentNamePath(iDocId, iCreatedDocId), PWWrapper.aaApi_GetLastErrorId(), row["ProjectWiseDocumentVersion"].ToString());
                                            // if all attributes fail, backup and go column by column. I.E., it 'should' be able to check the attribute data type
                                            Console.WriteLine("Attempting to update a column at a time...");
                                            foreach (KeyValuePair<string, string> kvp in sLColumnsnamevalue)
                                            {
                                                if (!PWWrapper.SetAttributeValue(iDocId, iCreatedDocId, kvp.Key.ToLower(), kvp.Value))
                                                {
                                                    BPSUtilities.WriteLog("Error updating '{0}' to '{1}'", kvp.Key, kvp.Value);
                                                }
                                            }
                                        }
                                        bFromClassTable = true;
                                    }
                                }

                                // set states (if first state isn't the first state that was found, it will be attached to the correct workflow/state
                                if (!string.IsNullOrEmpty(row["State"].ToString()))
                                {
                                    // The state is set only when both the state and workflow names
                                    // resolve. If the API call refuses, only o_stateno is written
                                    // directly into v_dms_doc.
                                    if (sdStates.ContainsKey(row["State"].ToString()))
                                    {
                                        int iStateId = sdStates[row["State"].ToString()];
                                        if (!string.IsNullOrEmpty(row["Workflow"].ToString()))
                                        {
                                            if (sdWorkflows.ContainsKey(row["Workflow"].ToString()))
                                            {
                                                int iWfId = sdWorkflows[row["Workflow"].ToString()];
                                                if (!PWWrapper.aaApi_SetDocumentState(0, iDocId, iCreatedDocId, iWfId, iStateId, "Set by PowerShell Import"))
                                                {
                                                    // get access to the DMS_DOC table
                                                    string sQuery = string.Format("update v_dms_doc set o_stateno={0} where o_projectno={1} and o_itemno={2}",
                                                        iStateId, iDocId, iCreatedDocId);
                                                    PWWrapper.aaApi_ExecuteSqlStatement(sQuery);
                                                }
                                            }
                                        }
                                    }
                                }

                                // set final status
                                if ((int)row["HasFinalStatus"] > 0)
                                {
                                    // HasFinalStatus must hold an Int32 for the cast above, and
                                    // any positive value sets the final status.
                                    PWWrapper.aaApi_SetDocumentFinalStatus(iDocId, iCreatedDocId, true, "Final status set by import process");

                                }

                                // users
                                int iCreateUserId = iCurrentUserId;
                                // Each of the three user roles defaults to the importing user and
                                // is replaced by the archive user of that name when it is in the
                                // reloaded list.
                                int iUpdateUserId = iCurrentUserId;
                                int iFileUpdateUserId = iCurrentUserId;
                                if (!string.IsNullOrEmpty(row["Creator"].ToString())) if (sdUsers2.ContainsKey(row["Creator"].ToString())) iCreateUserId = sdUsers2[row["Creator"].ToString()].ID;
                                if (!string.IsNullOrEmpty(row["Updater"].ToString())) if (sdUsers2.ContainsKey(row["Updater"].ToString())) iUpdateUserId = sdUsers2[row["Updater"].ToString()].ID;
                                if (!string.IsNullOrEmpty(row["FileUpdater"].ToString())) if (sdUsers2.ContainsKey(row["FileUpdater"].ToString())) iFileUpdateUserId = sdUsers2[row["FileUpdater"].ToString()].ID;
                                // Dates and users are written after state and final status, so
                                // these raw values are the last ones written to the document row
                                // before the audit inserts.
                                UpdatePWDatesAndUsers(iDocId, iCreatedDocId, iCreateUserId, iUpdateUserId, iFileUpdateUserId,
                                    row["CreateDate"].ToString(), row["UpdateDate"].ToString(), row["FileUpdateDate"].ToString());


                                // audit trail
                                if (ds.Tables.Contains("General_AuditTrail"))
                                {
                                    // Audit rows are matched by path and version. The document
                                    // guid and its folder guid are looked up once per document.
                                    DataRow[] rowsAud = ds.Tables["General_AuditTrail"].Select(string.Format("ProjectWisePath='{0}' and ProjectWiseDocumentVersion='{1}'", row["ProjectWisePath"].ToString().Replace("'", "''"), row["ProjectWiseDocumentVersion"].ToString().Replace("'", "''")));
                                    string sDocGuid = PWWrapper.GetGuidStringFromIds(iDocId, iCreatedDocId);
                                    string sProjGuid = PWWrapper.GetProjectGuidStringFromId(iDocId);
                                    foreach (DataRow rowAud in rowsAud)
                                    {
                                        // Each audit row becomes one insert into v_dms_audt. The
                                        // action text maps through GetAuditTrailActionId, and an
                                        // unknown user name falls back to the current user.
                                        // Comments goes to the first info field, and Info is
                                        // decoded by action type below.
                                        int iActionTypeId = GetAuditTrailActionId(rowAud["ActionType"].ToString());
                                        string sActionDate = rowAud["ActionDate"].ToString().Trim("'".ToCharArray());
                                        string sAuditProjGuid = sProjGuid;
                                        int iUser = PWWrapper.aaApi_GetCurrentUserId();
                                        if (sdUsers2.ContainsKey(rowAud["User"].ToString())) iUser = sdUsers2[rowAud["User"].ToString()].ID;
                                        string sInfo = rowAud["Comments"].ToString();
                                        string sInfo2 = rowAud["Info"].ToString();
                                        int iStateIdOld = 0;
                                        int iStateIdNew = 0;
                                        string sFileName = string.Empty;

                                        if (iActionTypeId == (int)PWWrapper.AuditTrailActionType.CHANGE_STATE)
                                        {
                                            // oldstate --> newstate
                                            if (!string.IsNullOrEmpty(sInfo2))
                                            {
                                                // Info of the form "Draft --> Released" is split on
                                                // the arrow. With exactly two parts, each name found
                                                // in sdStates supplies the old or new state id, and
                                                // an unknown name stays 0.
                                                string[] sStates = sInfo2.Split(new string[] { " --> " }, StringSplitOptions.RemoveEmptyEntries);
                                                if (sStates.Length == 2)
                                                {
                                                    if (sdStates.ContainsKey(sStates[0]))
                                                        iStateIdOld = sdStates[sStates[0]];
                                                    if (sdStates.ContainsKey(sStates[1]))
                                                        iStateIdNew = sdStates[sStates[1]];
                                                }
                                            }
                                        }
                                        else if (iActionTypeId == (int)PWWrapper.AuditTrailActionType.CREATE)
                                        {
                                            // Info of the form In folder '<path>' yields the
                                            // source folder; when that path resolves, its guid
                                            // replaces the document's folder guid in this audit
                                            // row.
                                            string sFromFolder = sInfo2.Replace("In folder '", "").Trim("'".ToCharArray());
                                            int iFromFolderId = PWWrapper.GetProjectNoFromPath(sFromFolder);
                                            if (iFromFolderId > 0)
                                            {
                                                sAuditProjGuid = PWWrapper.GetProjectGuidStringFromId(iFromFolderId);
                                            }
                                        }
                                        else if (iActionTypeId == (int)PWWrapper.AuditTrailActionType.CHECK_IN)
                                        {
                                            if (sInfo2 == "File not changed")
                                                iStateIdOld = 0x10000010;    // resolves as 'Check In Complete'
                                        }
                                        else if (iActionTypeId == (int)PWWrapper.AuditTrailActionType.ATTR_UPDATE)
                                        {
                                            // These Info texts map to the create, touch and erase
                                            // stitch event ids, stored in the new-state field; any
                                            // other text leaves it 0.
                                            if (sInfo2 == "New sheet")
                                            {
                                                iStateIdNew = (int)ECComponentAssembly.ODSDataWrapper.AuditStitchEvents.Create;
                                            }
                                            else if (sInfo2 == "Sheet modified")
                                            {
                                                iStateIdNew = (int)ECComponentAssembly.ODSDataWrapper.AuditStitchEvents.Touch;
                                            }
                                            else if (sInfo2 == "Sheet deleted")
                                            {
                                                iStateIdNew = (int)ECComponentAssembly.ODSDataWrapper.AuditStitchEvents.Erase;
                                            }
                                        }
                                        else
                                        {
                                            // For every remaining action, the Info text goes into
                                            // the file name field.
                                            sFileName = sInfo2;
                                        }
                                        string sQuery = string.Empty;
                                        // The insert lists values by position, so their order must
                                        // match the v_dms_audt columns. The first dialect converts
                                        // the action date with to_date and expects YYYY-MM-DD
                                        // HH24:MI:SS text, and the other inserts it as a quoted
                                        // literal. Index {0} appears in neither template.
                                        if (PWWrapper.aaApi_GetActiveDatasourceNativeType() == (int)PWWrapper.EAADataSourceTypes.JET || PWWrapper.aaApi_GetActiveDatasourceNativeType() == (int)PWWrapper.EAADataSourceTypes.SQL_ANYWHERE ||
                                            PWWrapper.aaApi_GetActiveDatasourceNativeType() == (int)PWWrapper.EAADataSourceTypes.SQLSERVER)
                                        {
                                            sQuery = "insert into v_dms_audt values (0,2,'{1}',0,{2},{3},to_date('{4}', 'YYYY-MM-DD HH24:MI:SS'),'{5}',{6},{7},'{8}',null,'{9}','{10}','{11}','{12}','{13}')";
                                            sQuery = string.Format(sQuery,
                                                "",                             // ?
                                                sDocGuid,                       // AT_DOC_GUID,
                                                iActionTypeId,                  // AT_ACTION
                                                iUser,                          // AT_USERNO
                                                sActionDate.Replace("'", "''"), // AT_ACTION_DATE
                                                sInfo.Replace("'", "''"),       // AT_INFO1
                                                iStateIdOld,                    // AT_INFO2
                                                iStateIdNew,                    // AT_INFO3
                                                sFileName.Replace("'", "''"),   // AT_INFO4
                                                rowAud["SaveUserName"].ToString().Replace("'", "''"),
                                                rowAud["SaveUserDesc"].ToString().Replace("'", "''"),
                                                rowAud["SaveItemName"].ToString().Replace("'", "''"),
                                                rowAud["SaveItemDesc"].ToString().Replace("'", "''"),
                                                sAuditProjGuid                  // PROJECT_GUID
                                               );
                                        }
                                        else
                                        {
                                            sQuery = "insert into v_dms_audt values (0,2,'{1}',0,{2},{3},'{4}','{5}',{6},{7},'{8}',null,'{9}','{10}','{11}','{12}','{13}')";
                                            sQuery = string.Format(sQuery,
                                                "",                             // ?
                                                sDocGuid,                       // AT_DOC_GUID,
                                                iActionTypeId,                  // AT_ACTION
                                                iUser,                          // AT_USERNO
                                                sActionDate.Replace("'", "''"), // AT_ACTION_DATE
                                                sInfo.Replace("'", "''"),       // AT_INFO1
                                                iStateIdOld,                    // AT_INFO2
                                                iStateIdNew,                    // AT_INFO3
                                                sFileName.Replace("'", "''"),   // AT_INFO4
                                                rowAud["SaveUserName"].ToString().Replace("'", "''"),
                                                rowAud["SaveUserDesc"].ToString().Replace("'", "''"),
                                                rowAud["SaveItemName"].ToString().Replace("'", "''"),
                                                rowAud["SaveItemDesc"].ToString().Replace("'", "''"),
                                                sAuditProjGuid                  // PROJECT_GUID
                                                );
                                        }

                                        if (!PWWrapper.aaApi_ExecuteSqlStatement(sQuery))
                                            BPSUtilities.WriteLog("{0} failed", sQuery);
                                    }
                                }
                            }
                    }
                    else
                    {
                        BPSUtilities.WriteLog("Folder '{0}' not found.", sFolderName);
                    }
                    // delete extracted files
                    try
                    {
                        // The zip and the extracted file are deleted after every row, whatever the
                        // row's outcome. A delete error is logged and the loop goes on.
                        if (!string.IsNullOrEmpty(filePath)) File.Delete(filePath);
                        if (!string.IsNullOrEmpty(sExtractedFile)) File.Delete(sExtractedFile);
                    }
                    catch (Exception exi)
                    {
                        BPSUtilities.WriteLog("Error: {0}\n{1}", exi.Message, exi.StackTrace);
                    }
                }

                // Setup rich projects
                if (ds.Tables.Contains("General_RichProjects") && ds.Tables.Contains("General_RichProjectProperties"))
                {
                    // Rich projects come after documents, once their folders exist. The lookup
                    // path gets the target prefix through Path.Combine, while properties are
                    // matched on the unprefixed ProjectPath. An unresolved path is logged and
                    // skipped. Properties are set only when the upgrade to the given project type
                    // succeeds, with the first value per property name kept.
                    foreach (DataRow rowRp in ds.Tables["General_RichProjects"].Rows)
                    {
                        string sProjPath = rowRp["ProjectPath"].ToString();
                        if (!string.IsNullOrEmpty(sTargetFolderPath))
                            sProjPath=System.IO.Path.Combine(sTargetFolderPath, sProjPath);
                        int iProjResult = PWWrapper.GetProjectNoFromPath(sProjPath);
                        if (iProjResult > 0)
                        {
                            string sProjectType = rowRp["ProjectType"].ToString();
                            if (ECComponentAssembly.ODSDataWrapper.UpgradeFolderToRichProject(iProjResult, sProjectType))
                            {
                                DataRow[] rows = ds.Tables["General_RichProjectProperties"].Select(string.Format("ProjectPath='{0}'", EscapeSqlQuotes(rowRp["ProjectPath"].ToString())));
                                SortedList<string, string> sLanguelProps = new SortedList<string, string>();
                                foreach (DataRow row in rows)
                                {
                                    string sPropName = row["ProjectPropertyName"].ToString();
                                    string sPropValue = row["ProjectPropertyValue"].ToString();
                                    if (!sLanguelProps.ContainsKey(sPropName))
                                        sLanguelProps.Add(sPropName, sPropValue);
                                }
                                PWWrapper.SetRichProjectProperties(iProjResult, sLanguelProps);
                            }
                        }
                        else
                        {
                            BPSUtilities.WriteLog("Rich project path '{0}' not found", sProjPath);
                        }
                    }
                }
            }
            catch (Exception exo)
            {
                // Any error in the run ends up here; only its message and stack trace are logged,
                // and files of the row in progress may remain in the temporary folder.
                BPSUtilities.WriteLog(exo.Message);
                BPSUtilities.WriteLog(exo.StackTrace);
            }
            return iRet;
        }

        /// <summary>
        /// Maps an audit action's display text to its action id by exact, case-sensitive match. Two
        /// names map to ids from ECComponentAssembly enums instead of PWWrapper's. Any other text,
        /// including an empty string, returns 0, and the insert then uses 0 as the action.
        /// </summary>
        static private int GetAuditTrailActionId(string sActionName)
        {
            switch (sActionName)
            {
                case "Created": return (int)PWWrapper.AuditTrailActionType.CREATE;
                case "Modified": return (int)PWWrapper.AuditTrailActionType.MODIFY;
                case "Attribute Update": return (int)PWWrapper.AuditTrailActionType.ATTR_UPDATE;
                case "Added File": return (int)PWWrapper.AuditTrailActionType.ADD_FILE;
                case "Removed File": return (int)PWWrapper.AuditTrailActionType.REMOVE_FILE;
                case "Replaced File": return (int)PWWrapper.AuditTrailActionType.REPLACE_FILE;
                case "Checked In": return (int)PWWrapper.AuditTrailActionType.CHECK_IN;
                case "Viewed": return (int)PWWrapper.AuditTrailActionType.VIEW;
                case "Checked Out": return (int)PWWrapper.AuditTrailActionType.CHECK_OUT;
                case "Copied Out": return (int)PWWrapper.AuditTrailActionType.COPY_OUT;
                case "Changed State": return (int)PWWrapper.AuditTrailActionType.CHANGE_STATE;
                case "Set Final Status": return (int)PWWrapper.AuditTrailActionType.SET_FINAL;
                case "Removed Final Status": return (int)PWWrapper.AuditTrailActionType.CLR_FINAL;
                case "Versioned": return (int)PWWrapper.AuditTrailActionType.VERSION;
                case "Moved": return (int)PWWrapper.AuditTrailActionType.MOVED;
                case "Copied": return (int)PWWrapper.AuditTrailActionType.COPY;
                case "Changed Security": return (int)PWWrapper.AuditTrailActionType.CHANGE_RIGHTS;
                case "Redlined": return (int)PWWrapper.AuditTrailActionType.REDLINE;
                case "Deleted": return (int)PWWrapper.AuditTrailActionType.DELETE;
                case "Exported": return (int)PWWrapper.AuditTrailActionType.EXPORT;
                case "Freed": return (int)PWWrapper.AuditTrailActionType.FREE;
                case "Extracted": return (int)PWWrapper.AuditTrailActionType.EXTRACT;
                case "Distributed": return (int)ECComponentAssembly.ODSDataWrapper.AuditTrailDistributeActivity.Distributed;
                case "Connection Count": return (int)ECComponentAssembly.ODSDataWrapper.IManAuditTrailDeliveryType.PW;
                case "Logged In": return (int)PWWrapper.AuditTrailActionType.PW_LOGIN;
                case "Logged Out": return (int)PWWrapper.AuditTrailActionType.PW_LOGOUT;
            }
            return 0;
        }

    }
}
