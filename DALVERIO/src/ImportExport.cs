/*
 * Moves documents between a local folder tree, an xlsx workbook and the document repository that
 * PWWrapper exposes, and reports what the repository holds. Import walks a monitored folder and
 * maps each file to a repository folder by its relative path. It creates or versions a document
 * there and can delete repository documents that have no file on disk. ImportFromSpreadsheet does
 * the same from the rows of a "General" sheet and also restores attributes, states, users, dates
 * and audit rows from the other sheets. Export and Report search the repository and fill a DataSet
 * with "General", per-environment and "AuditTrail" tables; Export also copies the files out. Many
 * calls read properties at index 0, so they must follow a successful aaApi_SelectDocument or
 * link-data select for the same document.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Security;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Management.Automation.Runspaces;
using System.Management.Automation;

namespace DALVERIO
{
    /// <summary>
    /// Stateless helper class: every member is static and keeps nothing between calls. The only
    /// shared state is the repository API's current selection, which each aaApi_Select call
    /// replaces, and the SQL views that the entry points create before other methods query them.
    /// </summary>
    internal class ImportExport
    {
        /// <summary>
        /// Turns a repository path into a usable local path by replacing each character Windows
        /// forbids in file names with a brace token. The backslash is left alone, so it still
        /// separates folders. Example: "A/B:C?" becomes "A{slash}B{colon}C{question}". Nothing in
        /// this class turns the tokens back into characters. A null sPath throws at the first
        /// Replace.
        /// </summary>
        private static string FixPath( string sPath )
        {
            string sOut = sPath;
            sOut = sOut.Replace( "/", "{slash}" );
            sOut = sOut.Replace( ":", "{colon}" );
            sOut = sOut.Replace( "*", "{asterisk}" );
            sOut = sOut.Replace( "?", "{question}" );
            sOut = sOut.Replace( "\"", "{quote}" );
            sOut = sOut.Replace( "<", "{lt}" );
            sOut = sOut.Replace( ">", "{gt}" );
            sOut = sOut.Replace( "|", "{pipe}" );

            return sOut;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal or a
        /// DataTable.Select filter, where a doubled quote stands for one quote. Example: "O'Neil"
        /// becomes "O''Neil". Null gives an empty string, so the caller's literal becomes ''.
        /// </summary>
        private static string EscapeSqlString( string sValue )
        {
            if( sValue == null )
                return string.Empty;

            return sValue.Replace( "'", "''" );
        }

        /// <summary>
        /// Creates sTargetDir and then each nested level of sProjectPath below it, using the "\\?\"
        /// long-path prefix so that folders past the normal path length limit can be made. It
        /// returns false if sTargetDir does not exist afterwards, or if any level's CreateDirectory
        /// call returned false. sCreatedFolder is written only on success and holds the deepest
        /// long-form path.
        /// </summary>
        private static bool BuildLongPath( string sTargetDir, string sProjectPath, ref string sCreatedFolder )
        {
            bool bRet = true;

            string sLongFolderSoFar = string.Empty;

            // An exception here is only logged. The Directory.Exists test below decides whether
            // the method goes on.
            try
            {
                Directory.CreateDirectory( sTargetDir );
            }
            catch( Exception x )
            { BPSUtilities.WriteLog( "Error: {0}\n{1}", x.Message, x.StackTrace ); }

            if( !Directory.Exists( sTargetDir ) )
            {
                BPSUtilities.WriteLog( "Error creating target folder '{0}'", sTargetDir );
                return false;
            }

            // FixPath runs before the split so that '/' and ':' become tokens while backslashes
            // still separate the segments. RemoveEmptyEntries drops the empty segments that a
            // leading, trailing or doubled backslash would give.
            string sFixedPath = FixPath( sProjectPath );
            string[] arDirs = sFixedPath.Split( "\\".ToCharArray(), StringSplitOptions.RemoveEmptyEntries );

            StringBuilder sb = new StringBuilder();
            // Each pass adds one segment to sb, so a parent is always requested before its child.
            // Example: target "D:\Out" and path "A\B" request "\\?\D:\Out\A" and then
            // "\\?\D:\Out\A\B".
            foreach( string sDir in arDirs )
            {
                if( sb.Length > 0 )
                    sb.Append( "\\" );

                sb.Append( sDir );

                // A UNC target such as "\\srv\share" takes the "\\?\UNC\" form, which drops the
                // target's own two leading backslashes. Example: "\\srv\share" plus "A" gives
                // "\\?\UNC\srv\share\A".
                if( sTargetDir.StartsWith( @"\\" ) )
                {
                    sLongFolderSoFar = string.Format( @"\\?\UNC\{0}\{1}", sTargetDir.Substring( 2 ), sb.ToString() );
                }
                else
                {
                    sLongFolderSoFar = string.Format( @"\\?\{0}\{1}", sTargetDir, sb.ToString() );
                }

                // A failed level does not stop the loop, so deeper levels are still attempted, but
                // the method's result becomes false.
                if( !Win32FileIOExport.CreateDirectory( sLongFolderSoFar, IntPtr.Zero ) )
                    bRet = false;
            }

            // When the path has no segments the loop never runs, bRet stays true and
            // sCreatedFolder is set to an empty string. On failure the caller's value is left as
            // it was, and Export then builds its own folder path instead.
            if( bRet )
                sCreatedFolder = sLongFolderSoFar;

            return bRet;
        }

        /// <summary>
        /// Resolves a folder reference to a repository project id, or returns 0 when it cannot.
        /// Input that does not start with "pw:" (in any case) is passed whole to
        /// GetProjectNoFromPath. A "pw:" reference is handled in one of three forms: a GUID after
        /// "/Documents/P%7b", a path after "\Documents\", or a path after "/Documents/". A "pw:"
        /// reference in none of these forms returns 0, and a null argument throws at ToLower.
        /// </summary>
        private static int EvaluateProjectIdFromURLorURN( string sSourceFolder )
        {
            int iSourceFolderProjectId = 0;
            if( !sSourceFolder.ToLower().StartsWith( "pw:" ) )
            {
                iSourceFolderProjectId = PWWrapper.GetProjectNoFromPath( sSourceFolder );
            }
            else if( sSourceFolder.Contains( @"/Documents/P%7b" ) )
            {
                // "%7b" and "%7d" are the percent-escaped braces around the project GUID. The code
                // takes the text after the marker, removes the closing "%7d" and any slashes, and
                // parses what is left. Text that is not a GUID makes the Guid constructor throw;
                // the catch logs it and the method returns 0.
                int iPos = sSourceFolder.IndexOf( @"/Documents/P%7b" );
                string sGUID = sSourceFolder.Substring( iPos + @"/Documents/P%7b".Length ).Replace( "%7d", "" );
                sGUID = sGUID.Replace( "/", "" );
                try
                {
                    Guid gProject = new Guid( sGUID );
                    // Only a return of 1 counts as found. aaApi_GetProjectId(0) then reads the id
                    // of the project this GUID select has just put at index 0.
                    if( 1 != PWWrapper.aaApi_GUIDSelectProject( ref gProject ) )
                        BPSUtilities.WriteLog( "Source folder '{0}' not found", sSourceFolder );
                    else
                    {
                        iSourceFolderProjectId = PWWrapper.aaApi_GetProjectId( 0 );
                    }
                }
                catch( Exception x )
                {
                    BPSUtilities.WriteLog( "Error: {0}\n{1}", x.Message, x.StackTrace );
                }
            }
            else if( sSourceFolder.Contains( @"\Documents\" ) )
            {
                int iPos = sSourceFolder.IndexOf( @"\Documents\" );
                // The tail after the marker is percent-decoded, and "&space;" tokens become
                // spaces. Example: "...\Documents\My%20Proj\Sub" gives "My Proj\Sub", which is
                // looked up as a backslash path.
                string sPWPath = Uri.UnescapeDataString( sSourceFolder.Substring( iPos + @"\Documents\".Length ) ).Replace( "&space;", " " );

                iSourceFolderProjectId = PWWrapper.GetProjectNoFromPath( sPWPath );
            }
            else if( sSourceFolder.Contains( @"/Documents/" ) )
            {
                int iPos = sSourceFolder.IndexOf( @"/Documents/" );
                string sPWPath = Uri.UnescapeDataString( sSourceFolder.Substring( iPos + @"/Documents/".Length ) ).Replace( "&space;", " " );

                // Slashes in the URL tail become backslashes, because every other call to
                // GetProjectNoFromPath in this class passes backslash paths. Example:
                // "/Documents/A/B" gives "A\B".
                iSourceFolderProjectId = PWWrapper.GetProjectNoFromPath( sPWPath.Replace( "/", "\\" ) );
            }

            return iSourceFolderProjectId;
        }

        /// <summary>
        /// Finds the current version of a document in folder vaultID and reports its id, version
        /// string and version sequence through the ref parameters. The lookup is by file name first
        /// and falls back to document name; with no file name it uses only the name. It returns
        /// true only when the chosen document can be selected again and is not an old version.
        /// iDocId is set before those last checks, so on a false return it can still hold an id;
        /// DeleteFile relies on this.
        /// </summary>
        private static bool GetCurrentVersionOfDocument( int vaultID, string sDocumentName, string sFileName, ref int iDocId, ref string sVersionString, ref int iVersionSeq )
        {
            int iMatches = 0;

            if( !string.IsNullOrEmpty( sFileName ) )
            {
                // A return of -1 from the name-and-property select is treated as an outright
                // failure, and no fallback by document name is tried.
                iMatches = PWWrapper.aaApi_SelectDocumentsByNameProp( vaultID, sFileName, null, null, null );

                if( iMatches == -1 )  // vault is MODELVIEW?
                {
                    return false;
                }
                else if( iMatches == 0 )
                {
                    // No file-name match makes the method retry by document name. If that also
                    // finds nothing, the lookup fails.
                    iMatches = PWWrapper.aaApi_SelectDocumentsByNameProp( vaultID, null, sDocumentName, null, null );

                    if( iMatches == 0 )
                    {
                        return false;
                    }
                }
            }
            else
            {
                // With no file name, only the document name is searched. Zero matches means
                // failure.
                iMatches = PWWrapper.aaApi_SelectDocumentsByNameProp( vaultID, null, sDocumentName, null, null );
                if( iMatches == 0 )
                {
                    return false;
                }
            }

            //
            // See what docnames matched and find the newest
            //
            int iHighestVersionSequence = -1;
            // The loop walks the selection buffer from index 0 to iMatches-1 and keeps the entry
            // with the highest version sequence. Example: matches with sequences 0, 2 and 1 keep
            // the entry with 2. That entry's PW_DOC_PROP_ACTIVE_VERSION value is then used as the
            // document id.
            int iCurrentDocNo = -1; 
            string sCurrentVersionString = string.Empty;
            int iDocCounter;
            for( iDocCounter = 0; iDocCounter < iMatches; iDocCounter++ ) 
            {
                //
                // is this the newest version?
                //
                int iVersionSequenceHere = PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_VERSION_SEQUENCE, iDocCounter );

                // A negative sequence on any match aborts the whole lookup with false, even if a
                // valid entry was already found.
                if( iVersionSequenceHere < 0 )
                {
                    return false;
                }
                else if( iVersionSequenceHere > iHighestVersionSequence )
                {
                    // see it it's the Active Version
                    int iIsCurrentVer = PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_ACTIVE_VERSION, iDocCounter );

                    // An entry that beats the current highest sequence but has an active-version
                    // value of 0 also aborts the lookup. It is not skipped.
                    if( iIsCurrentVer == 0 )
                    {
                        return false;
                    }
                    else
                    {
                        iCurrentDocNo = iIsCurrentVer;
                        iHighestVersionSequence = iVersionSequenceHere;
                        sCurrentVersionString = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_VERSION_STRING, iDocCounter );
                    }
                }
            }

            // Only a positive id from the loop is used. If no entry set one, the method returns
            // false and iDocId is left as it was.
            if( iCurrentDocNo > 0 )
            {
                iDocId = iCurrentDocNo;
                //
                // get the current version
                //
                if( 1 == PWWrapper.aaApi_SelectDocument( vaultID, iDocId ) ) 
                {
                    // The select by id above replaced the selection buffer, so index 0 now refers
                    // to this one document. An IS_OLD_VERSION value of 0 confirms it is the
                    // current edition before the version string and sequence are read.
                    int iNotCurrentVersion = PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_IS_OLD_VERSION, 0 );

                    if( iNotCurrentVersion == 0 )  // it IS the current edition
                    {
                        sVersionString = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_VERSION_STRING, 0 );
                        iVersionSeq = PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_VERSION_SEQUENCE, 0 );
                        return true;
                    }
                }
            }

            // This is reached when the re-select does not return 1 or the document is an old
            // version. iDocId may still have been updated above.
            return false;
        }

        /// <summary>
        /// Creates or updates the document sName / sFileName in folder iTargetProjectId for a
        /// spreadsheet import. An empty sSourceFullPath makes the document abstract: it has no file
        /// and is created as PW_DOCTYPE_EMPTY with application 0. When a current version already
        /// exists, its id is returned and either a new version is made and its file replaced, or
        /// the file is replaced in place. It returns false when the folder id is not positive or
        /// any API call fails.
        /// </summary>
        public static bool CreateNewDocumentOrVersionInFolder( int iTargetProjectId, string sSourceFullPath, string sName, string sFileName, string sDescription, string sVersion, bool bCreateNewVersion, ref int iCreatedDocumentId )
        {
            bool bRet = false;

            bool bIsAbstract = false;

            if( string.IsNullOrEmpty( sSourceFullPath ) ) bIsAbstract = true;

            // A folder id of 0 or less skips all work, and the method returns false with
            // iCreatedDocumentId unchanged.
            if( iTargetProjectId > 0 )
            {
                int iExistingDocumentId = 0;
                int iVersionSeq = 0;
                string sOldVersion = string.Empty;
                if( GetCurrentVersionOfDocument( iTargetProjectId, sName, sFileName, ref iExistingDocumentId, ref sOldVersion, ref iVersionSeq ) )
                {
                    int iNewDocNo = 0;

                    // The caller always gets the id of the existing document here. The version and
                    // file calls below also act on iExistingDocumentId.
                    iCreatedDocumentId = iExistingDocumentId;

                    if( bCreateNewVersion )
                    {
                        Console.WriteLine( "Document '{0}' exists. Creating new version.", sName );
                        // The two creation flags are combined with a bitwise OR. sVersion becomes
                        // the new version's string, and the comment text is fixed. If this call
                        // fails nothing is logged and bRet stays false.
                        if( PWWrapper.aaApi_NewDocumentVersion( PWWrapper.NewVersionCreationFlags.PW_NEW_VERSION_CF_NEW_ITEM_VERSION_NO | PWWrapper.NewVersionCreationFlags.PW_NEW_VERSION_CF_COPY_PROPERTIES, iTargetProjectId, iExistingDocumentId, sVersion, "New version from PowerShell", ref iNewDocNo ) )
                        {
                            // An abstract row has no file to attach, so creating the version alone
                            // counts as success.
                            if( !string.IsNullOrEmpty( sSourceFullPath ) )
                            {
                                if( !PWWrapper.aaApi_ChangeDocumentFile( iTargetProjectId, iExistingDocumentId, sSourceFullPath ) )
                                {
                                    BPSUtilities.WriteLog( string.Format( "Error {0} {1}", PWWrapper.aaApi_GetLastErrorId(), sSourceFullPath ) );
                                }
                                else
                                    bRet = true;
                            }
                            else
                                bRet = true;
                        }
                    }
                    else
                    {
                        // Without versioning, the existing document's file is replaced in place.
                        // For an abstract row nothing changes, and the call still returns true.
                        Console.WriteLine( "Document '{0}' exists. Replacing file.", sName );

                        if( !string.IsNullOrEmpty( sSourceFullPath ) )
                        {
                            if( !PWWrapper.aaApi_ChangeDocumentFile( iTargetProjectId, iExistingDocumentId, sSourceFullPath ) )
                            {
                                BPSUtilities.WriteLog( string.Format( "Error {0} {1}", PWWrapper.aaApi_GetLastErrorId(), sSourceFullPath ) );
                            }
                            else
                                bRet = true;
                        }
                        else
                            bRet = true;
                    }
                }
                else
                {
                    // No current version was found, so a new document is created. For a file, the
                    // application id is looked up from the extension including its dot, for
                    // example ".pdf".
                    int iDocumentNumber = 0;
                    Console.WriteLine( "Creating new document '{0}'", sName );

                    // The buffer takes the path the create call returns. Its capacity is passed
                    // next to it so the call knows how much room there is.
                    StringBuilder sbUNCPathCreated = new StringBuilder( 1024 );
                    int ilength = 0;

                    if( !PWWrapper.aaApi_CreateDocument( ref iDocumentNumber,
                        iTargetProjectId,
                        0,
                        0,
                        bIsAbstract ? PWWrapper.DocumentType.PW_DOCTYPE_EMPTY : PWWrapper.DocumentType.PW_DOCTYPE_PRIME,
                        bIsAbstract ? 0 : PWWrapper.aaApi_GetFExtensionApplication( Path.GetExtension( sSourceFullPath ) ),
                        0,
                        0,
                        sSourceFullPath,
                        sFileName,
                        sName,
                        sDescription,
                        sVersion,
                        false,
                        PWWrapper.DocumentCreationFlag.PW_CREATE_TO_ONLINE,
                        sbUNCPathCreated,
                        sbUNCPathCreated.Capacity,
                        ref ilength
                        ) )
                    {
                        // The placeholders are used out of order: {1} is the folder path, {2} the
                        // document name and {0} the API's last error id.
                        BPSUtilities.WriteLog( "Error creating document '{1}\\{2}', {0}", PWWrapper.aaApi_GetLastErrorId(), PWWrapper.GetProjectNamePath2( iTargetProjectId ), sName );
                    }
                    else
                    {
                        iCreatedDocumentId = iDocumentNumber;
                        bRet = true;
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Overwrites the creator and create time, and the updater and update time, on the
        /// v_dms_proj row whose o_projectno is iProjectId. Each half runs only when its date string
        /// parses with DateTime.TryParse and its user id is above 0, so either half can be skipped
        /// on its own. A failed statement is only logged. The native datasource types 5, 20 and 1
        /// get to_date with an explicit mask; every other type gets convert(datetime, ...).
        /// </summary>
        private static void SetDocumentDatesAndUsers( int iProjectId, int iCreator, string sCreateDateIn, int iUpdater, string sUpdateDateIn )
        {
            string statementBuilder = string.Empty;
            if( PWWrapper.aaApi_GetActiveDatasourceNativeType() == 5 ||
                PWWrapper.aaApi_GetActiveDatasourceNativeType() == 20 ||
                PWWrapper.aaApi_GetActiveDatasourceNativeType() == 1 )
            {
                DateTime sCreateDate = DateTime.Now;
                if( DateTime.TryParse( sCreateDateIn, out sCreateDate ) && iCreator > 0 )
                {
                    // Each part is zero-padded to fit the 'MM/DD/YYYY HH24:MI:SS' mask; {2:d4}
                    // gives a four-digit year. Example: a parsed time of 5:06:07 in the morning
                    // comes out as "05:06:07" after the date part.
                    string sMonth3 = string.Format( "{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", sCreateDate.Month, sCreateDate.Day, sCreateDate.Year, sCreateDate.Hour, sCreateDate.Minute, sCreateDate.Second );
                    statementBuilder = string.Format( "update v_dms_proj set o_creatorno = {2}, o_credatetime=to_date('{0}', 'MM/DD/YYYY HH24:MI:SS') where o_projectno = {1}", sMonth3, iProjectId, iCreator );
                    if( !PWWrapper.aaApi_ExecuteSqlStatement( statementBuilder ) )
                        BPSUtilities.WriteLog( string.Format( "SQL statement failed: {0}", statementBuilder ) );
                }

                DateTime sUpdateDate = DateTime.Now;
                if( DateTime.TryParse( sUpdateDateIn, out sUpdateDate ) && iUpdater > 0 )
                {
                    string sMonth3 = string.Format( "{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", sUpdateDate.Month, sUpdateDate.Day, sUpdateDate.Year, sUpdateDate.Hour, sUpdateDate.Minute, sUpdateDate.Second );
                    statementBuilder = string.Format( "update v_dms_proj set o_updaterno = {2}, o_updatetime=to_date('{0}', 'MM/DD/YYYY HH24:MI:SS') where o_projectno = {1}", sMonth3, iProjectId, iUpdater );
                    if( !PWWrapper.aaApi_ExecuteSqlStatement( statementBuilder ) )
                        BPSUtilities.WriteLog( string.Format( "SQL statement failed: {0}", statementBuilder ) );
                }
            }
            else
            {
                // This branch builds the same month-first text, but convert(datetime, ...) gets no
                // format mask. The database server's own date conversion settings therefore decide
                // how the text is read.
                DateTime sCreateDate = DateTime.Now;
                if( DateTime.TryParse( sCreateDateIn, out sCreateDate ) && iCreator > 0 )
                {
                    string sMonth3 = string.Format( "{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", sCreateDate.Month, sCreateDate.Day, sCreateDate.Year, sCreateDate.Hour, sCreateDate.Minute, sCreateDate.Second );
                    statementBuilder = string.Format( "UPDATE v_dms_proj SET o_credatetime=convert(datetime, '{0}'), o_creatorno = {2} where (o_projectno = {1})", sMonth3, iProjectId, iCreator );
                    if( !PWWrapper.aaApi_ExecuteSqlStatement( statementBuilder ) )
                        BPSUtilities.WriteLog( string.Format( "SQL statement failed: {0}", statementBuilder ) );
                }

                DateTime sUpdateDate = DateTime.Now;
                if( DateTime.TryParse( sUpdateDateIn, out sUpdateDate ) && iUpdater > 0 )
                {
                    string sMonth3 = string.Format( "{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", sUpdateDate.Month, sUpdateDate.Day, sUpdateDate.Year, sUpdateDate.Hour, sUpdateDate.Minute, sUpdateDate.Second );
                    statementBuilder = string.Format( "update v_dms_proj set o_updaterno = {2}, o_updatetime=convert(datetime, '{0}') where o_projectno = {1}", sMonth3, iProjectId, iUpdater );
                    if( !PWWrapper.aaApi_ExecuteSqlStatement( statementBuilder ) )
                        BPSUtilities.WriteLog( string.Format( "SQL statement failed: {0}", statementBuilder ) );
                }
            }
        }

        /// <summary>
        /// Used by the folder Import. It creates or updates the document named after the file's
        /// base name, and that name also serves as its file name and description. An existing
        /// document is updated only when the disk time fsd.dt is more than 10 seconds after the
        /// repository's file update time. Otherwise the method returns true with iCreatedDocumentId
        /// set to 0, so callers can tell "unchanged" from failure. If creating a new document
        /// fails, one more try is made with unique names.
        /// </summary>
        private static bool CreateNewDocumentOrVersionInFolder( int iTargetProjectId, string sSourceFullPath, ref int iCreatedDocumentId, FileSizeAndDate fsd, bool bCreateNewVersion )
        {
            bool bRet = false;

            if( iTargetProjectId > 0 )
            {
                int iExistingDocumentId = 0;
                int iVersionSeq = 0;
                string sOldVersion = string.Empty;
                // Path.GetFileName keeps the extension. Example: "C:\In\A\plan.pdf" gives
                // "plan.pdf", which is used for both the file-name and document-name lookup.
                string sVersionToUse = System.IO.Path.GetFileName( sSourceFullPath );

                if( GetCurrentVersionOfDocument( iTargetProjectId, sVersionToUse, sVersionToUse, ref iExistingDocumentId, ref sOldVersion, ref iVersionSeq ) )
                {
                    int iNewDocNo = 0;

                    bool bProcessFile = false;

                    //
                    // See if FSD.dt is newer (+10 seconds) than current doc
                    //
                    if( 1 == PWWrapper.aaApi_SelectDocument( iTargetProjectId, iExistingDocumentId ) )
                    {
                        // If the date text does not parse, TryParse leaves dtDocDate at
                        // DateTime.MinValue, so any disk time counts as newer. If the select does
                        // not return 1, bProcessFile stays false and the file is skipped.
                        string sDocDate = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_FILE_UPDATE_TIME, 0 );
                        DateTime dtDocDate = DateTime.Now;
                        DateTime.TryParse( sDocDate, out dtDocDate );
                        // Example: repository time 12:00:00 plus 10 seconds is 12:00:10. A disk
                        // time of 12:00:15 is later, so the file is processed. A disk time of
                        // 12:00:08 is not, so it is skipped.
                        if( fsd.dt > dtDocDate.AddSeconds(10) )
                        {
                            BPSUtilities.WriteLog( "{0} (disk) > {1} (PW) for '{2}'. Will process.", fsd.dt.ToString( "yyyy-MM-dd HH:mm:ss" ), dtDocDate.ToString( "yyyy-MM-dd HH:mm:ss" ), sSourceFullPath );
                            bProcessFile = true;
                        }
                    }

                    iCreatedDocumentId = iExistingDocumentId;
                    Console.WriteLine( "Document '{0}' exists", sVersionToUse );
                    
                    if( bProcessFile )
                    {
                        if( bCreateNewVersion )
                        {
                            // The new version gets a null version string, and its creation comment
                            // is fixed. The file change that follows goes to iExistingDocumentId.
                            if( PWWrapper.aaApi_NewDocumentVersion( PWWrapper.NewVersionCreationFlags.PW_NEW_VERSION_CF_NEW_ITEM_VERSION_NO | PWWrapper.NewVersionCreationFlags.PW_NEW_VERSION_CF_COPY_PROPERTIES, iTargetProjectId, iExistingDocumentId, null, "New version from SolvaFenFileImportSvc", ref iNewDocNo ) )
                            {
                                if( !PWWrapper.aaApi_ChangeDocumentFile( iTargetProjectId, iExistingDocumentId, sSourceFullPath ) )
                                {
                                    BPSUtilities.WriteLog( string.Format( "Error {0} {1}", PWWrapper.aaApi_GetLastErrorId(), sSourceFullPath ) );
                                }
                                else
                                    bRet = true;
                            }
                        }
                        else
                        {
                            if( !PWWrapper.aaApi_ChangeDocumentFile( iTargetProjectId, iExistingDocumentId, sSourceFullPath ) )
                            {
                                BPSUtilities.WriteLog( string.Format( "Error {0} {1}", PWWrapper.aaApi_GetLastErrorId(), sSourceFullPath ) );
                            }
                            else
                                bRet = true;
                        }
                    }
                    else
                    {
                        Console.WriteLine( "File on disk is same age or older. Skipping." );
                        bRet = true;
                        // The id is reset to 0 after being set above, so that ProcessFile neither
                        // stamps dates on an unchanged document nor adds it to the result list.
                        iCreatedDocumentId = 0;
                    }
                }
                else
                {
                    int iDocumentNo = 0;

                    StringBuilder sbUNCPathCreated = new StringBuilder( 1024 );
                    int ilength = 0;

                    // The new document uses the base file name as file name, document name and
                    // description, with no version string.
                    if( !PWWrapper.aaApi_CreateDocument( ref iDocumentNo,
                        iTargetProjectId,
                        0,
                        0,
                        PWWrapper.DocumentType.PW_DOCTYPE_PRIME,
                        PWWrapper.aaApi_GetFExtensionApplication( Path.GetExtension( sSourceFullPath ) ),
                        0,
                        0,
                        sSourceFullPath,
                        sVersionToUse,
                        sVersionToUse,
                        sVersionToUse,
                        null,
                        false,
                        PWWrapper.DocumentCreationFlag.PW_CREATE_TO_ONLINE,
                        sbUNCPathCreated,
                        sbUNCPathCreated.Capacity,
                        ref ilength
                        ) )
                    {
                        BPSUtilities.WriteLog( "Error creating document {0}", PWWrapper.aaApi_GetLastErrorId() );

                        //
                        // Maybe collision with some other name?
                        //
                        string sUniqueFileName = PWWrapper.GetUniqueFileName( iTargetProjectId, sVersionToUse );
                        // The retry changes only the names: the file name and document name are
                        // each made unique in the folder, the document name doubles as the
                        // description, and the source file and type stay the same. The error
                        // logged above is the first attempt's.
                        string sUniqueDocName = PWWrapper.GetUniqueDocumentName( iTargetProjectId, sVersionToUse );

                        if( !PWWrapper.aaApi_CreateDocument( ref iDocumentNo,
                        iTargetProjectId,
                        0,
                        0,
                        PWWrapper.DocumentType.PW_DOCTYPE_PRIME,
                        PWWrapper.aaApi_GetFExtensionApplication( Path.GetExtension( sSourceFullPath ) ),
                        0,
                        0,
                        sSourceFullPath,
                        sUniqueFileName,
                        sUniqueDocName,
                        sUniqueDocName,
                        null,
                        false,
                        PWWrapper.DocumentCreationFlag.PW_CREATE_TO_ONLINE,
                        sbUNCPathCreated,
                        sbUNCPathCreated.Capacity,
                        ref ilength
                        ) )
                        {
                            BPSUtilities.WriteLog( "Error creating document: {0} from {1}", PWWrapper.aaApi_GetLastErrorId(), sSourceFullPath );
                        }
                        else
                        {
                            bRet = true;
                            iCreatedDocumentId = iDocumentNo;
                        }

                    }
                    else
                    {
                        iCreatedDocumentId = iDocumentNo;
                        bRet = true;
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Copies a local file's creation time and last write time onto the v_dms_doc row for this
        /// document: the creation time goes to o_credatetime and the last write time to
        /// o_fupdatetime. FileInfo gives these in local time. A null fi makes the method do
        /// nothing. When an update fails, the code runs "create view v_dms_doc as select * from
        /// dms_doc" and retries once, so the method works on a datasource where that view does not
        /// exist yet.
        /// </summary>
        private static void SetPWDatesToFileDates( int iProjectId, int iDocumentId, FileInfo fi )
        {
            string identifyprojectdates = string.Empty;
            if( fi == null )
                return;

            if( PWWrapper.aaApi_GetActiveDatasourceNativeType() == 5 ||
                PWWrapper.aaApi_GetActiveDatasourceNativeType() == 20 ||
                PWWrapper.aaApi_GetActiveDatasourceNativeType() == 1 )
            {
                // In the first branch the two columns are updated by separate statements. Only the
                // o_fupdatetime statement gets the create-view retry; a failed o_credatetime
                // update is only logged.
                string PWCreateTime = string.Format( "{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", fi.CreationTime.Month, fi.CreationTime.Day, fi.CreationTime.Year, fi.CreationTime.Hour, fi.CreationTime.Minute, fi.CreationTime.Second );
                identifyprojectdates = string.Format( "update v_dms_doc set o_credatetime=to_date('{0}', 'MM/DD/YYYY HH24:MI:SS') where o_projectno = {1} and o_itemno = {2}", PWCreateTime, iProjectId, iDocumentId );
                if( !PWWrapper.aaApi_ExecuteSqlStatement( identifyprojectdates ) )
                    BPSUtilities.WriteLog( string.Format( "SQL statement failed: {0}", identifyprojectdates ) );

                string PWFileUpdateTime = string.Format( "{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", fi.LastWriteTime.Month, fi.LastWriteTime.Day, fi.LastWriteTime.Year, fi.LastWriteTime.Hour, fi.LastWriteTime.Minute, fi.LastWriteTime.Second );
                identifyprojectdates = string.Format( "update v_dms_doc set o_fupdatetime=to_date('{0}', 'MM/DD/YYYY HH24:MI:SS') where o_projectno = {1} and o_itemno = {2}", PWFileUpdateTime, iProjectId, iDocumentId );
                if( !PWWrapper.aaApi_ExecuteSqlStatement( identifyprojectdates ) )
                {
                    // The result of the create-view statement is ignored. If the view already
                    // existed, the retry fails the same way and is logged.
                    PWWrapper.aaApi_ExecuteSqlStatement( "create view v_dms_doc as select * from dms_doc" );
                    if( !PWWrapper.aaApi_ExecuteSqlStatement( identifyprojectdates ) )
                    {
                        BPSUtilities.WriteLog( string.Format( "SQL statement failed: {0}", identifyprojectdates ) );
                    }
                }
            }
            else
            {
                // In the convert(datetime, ...) branch both columns are set by one statement, so a
                // single retry covers both.
                string PWCreateTime = string.Format( "{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", fi.CreationTime.Month, fi.CreationTime.Day, fi.CreationTime.Year, fi.CreationTime.Hour, fi.CreationTime.Minute, fi.CreationTime.Second );
                string PWFileUpdateTime = string.Format( "{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", fi.LastWriteTime.Month, fi.LastWriteTime.Day, fi.LastWriteTime.Year, fi.LastWriteTime.Hour, fi.LastWriteTime.Minute, fi.LastWriteTime.Second );
                identifyprojectdates = string.Format( "UPDATE v_dms_doc SET o_fupdatetime=convert(datetime, '{0}'), o_credatetime=convert(datetime, '{1}') where (o_projectno = {2} and o_itemno = {3})", PWFileUpdateTime, PWCreateTime, iProjectId, iDocumentId );
                if( !PWWrapper.aaApi_ExecuteSqlStatement( identifyprojectdates ) )
                {
                    PWWrapper.aaApi_ExecuteSqlStatement( "create view v_dms_doc as select * from dms_doc" );
                    if( !PWWrapper.aaApi_ExecuteSqlStatement( identifyprojectdates ) )
                    {
                        BPSUtilities.WriteLog( string.Format( "SQL statement failed: {0}", identifyprojectdates ) );
                    }
                }
            }
        }

        /// <summary>
        /// Writes all three dates and all three user ids onto the v_dms_doc row for this document
        /// in one statement. The date strings come straight from the spreadsheet. Every string
        /// value goes through EscapeSqlString, but a null date string would throw at Split in the
        /// first branch. ImportFromSpreadsheet passes DataRow.ToString() results, which are never
        /// null. A failed statement is only logged.
        /// </summary>
        private static void UpdatePWDatesAndUsers( int iProjectId, int iDocumentId, int iCreatorId, int iUpdaterId, int iFileUpdaterId, string sCreateDate, string sUpdateDate, string sFileUpdateDate )
        {
            string sqlUpdate = string.Empty;
            if( PWWrapper.aaApi_GetActiveDatasourceNativeType() == 5 ||
                PWWrapper.aaApi_GetActiveDatasourceNativeType() == 20 ||
                PWWrapper.aaApi_GetActiveDatasourceNativeType() == 1 )
            {
                // Each date string is cut at its first '.', which drops fractional seconds to fit
                // the 'YYYY-MM-DD HH24:MI:SS' mask: "YYYY-MM-DD HH:MM:SS.fff" becomes "YYYY-MM-DD
                // HH:MM:SS". A value with no '.' is used as it is.
                sqlUpdate = string.Format( "update v_dms_doc set o_credatetime=to_date('{0}', 'YYYY-MM-DD HH24:MI:SS'),o_updatetime=to_date('{3}', 'YYYY-MM-DD HH24:MI:SS'),o_fupdatetime=to_date('{4}', 'YYYY-MM-DD HH24:MI:SS'), o_creatorno={5}, o_updaterno={6}, o_fupdaterno={7} where o_projectno = {1} and o_itemno = {2}",
                  EscapeSqlString( sCreateDate.Split( '.' )[ 0 ].Trim( ".".ToCharArray() ) ),
                  iProjectId,
                  iDocumentId,
                  EscapeSqlString( sUpdateDate.Split( '.' )[ 0 ].Trim( ".".ToCharArray() ) ),
                  EscapeSqlString( sFileUpdateDate.Split( '.' )[ 0 ].Trim( ".".ToCharArray() ) ),
                  iCreatorId,
                  iUpdaterId,
                  iFileUpdaterId
                );
                // The to_date mask needs year-first text, 'YYYY-MM-DD HH24:MI:SS', so the sheet's
                // dates must already be in that order, as the export side writes them.
                if( !PWWrapper.aaApi_ExecuteSqlStatement( sqlUpdate ) )
                    BPSUtilities.WriteLog( string.Format( "SQL statement failed: {0}", sqlUpdate ) );
            }
            else
            {
                // Here each date is quoted as it is, fractional part included, and the database's
                // implicit conversion reads it.
                sqlUpdate = string.Format(
                    "update v_dms_doc set o_credatetime='{0}',o_updatetime='{3}',o_fupdatetime='{4}',o_creatorno={5}, o_updaterno={6}, o_fupdaterno={7} where o_projectno={1} and o_itemno={2}",
                  EscapeSqlString( sCreateDate ),
                  iProjectId,
                  iDocumentId,
                  EscapeSqlString( sUpdateDate ),
                  EscapeSqlString( sFileUpdateDate ),
                  iCreatorId,
                  iUpdaterId,
                  iFileUpdaterId
                );

                if( !PWWrapper.aaApi_ExecuteSqlStatement( sqlUpdate ) )
                    BPSUtilities.WriteLog( string.Format( "SQL statement failed: {0}", sqlUpdate ) );
            }
        }

        /// <summary>
        /// Imports one file found under sSourceFolder and returns a list with at most one document;
        /// the list is empty when the file is skipped or fails. The file's folder relative to
        /// sSourceFolder is appended to iProjectId's repository path, and that folder is found or
        /// created and cached in slProjects. The document is then created or versioned, and a new
        /// or changed one gets the file's disk dates. Example: source "C:\In", file
        /// "C:\In\A\B\x.txt" and project path "Proj" give the target folder "Proj\A\B".
        /// </summary>
        private static List<CommonTypes.ProjectWiseDocument> ProcessFile( string sFileName, FileSizeAndDate fsd, string sSourceFolder, int iProjectId, ref SortedList<string, int> slProjects, int iStorageId, int iEnvId, int iWfId, bool bCreateNewVersion )
        {
            List<CommonTypes.ProjectWiseDocument> lstRet = new List<CommonTypes.ProjectWiseDocument>();

            // An empty name or a missing file is logged and returns the empty list; nothing else
            // is tried.
            if( string.IsNullOrEmpty( sFileName ) || !File.Exists( sFileName ) )
            {
                BPSUtilities.WriteLog( string.Format( "File '{0}' not found.", sFileName ) );
                return lstRet;
            }

            Console.WriteLine( string.Format( "Found file '{0}'", sFileName ) );

            string sBaseDirectory = Path.GetDirectoryName( sFileName );
            // The test is a case-insensitive prefix check. A file outside sSourceFolder is only
            // logged and gives an empty list.
            if( sFileName.ToLower().StartsWith( sSourceFolder.ToLower() ) )
            {
                string sRelativePath = string.Empty;
                // Trailing backslashes are ignored on both sides, so "C:\In\" and "C:\In" both
                // count as the top level and the relative path stays empty.
                if( sSourceFolder.ToLower().TrimEnd( "\\".ToCharArray() ) == sBaseDirectory.ToLower().TrimEnd( "\\".ToCharArray() ) )
                {
                    // top level, leave blank
                }
                else
                {
                    try
                    {
                        // Example: source "C:\In" (5 characters) and directory "C:\In\A\B" give
                        // "\A\B", which becomes "A\B" once the leading backslash is trimmed. If
                        // Substring throws, the whole source folder path is used as the relative
                        // path.
                        sRelativePath = sBaseDirectory.Substring( sSourceFolder.Length ).TrimStart( "\\".ToCharArray() );
                    }
                    catch( Exception x )
                    {
                        BPSUtilities.WriteLog( "Error: {0}\n{1}", x.Message, x.StackTrace );
                        sRelativePath = sSourceFolder;
                    }
                }

                string sCalculatedTargetProjectWisePath = PWWrapper.GetProjectNamePath2( iProjectId );
                string sPWFolderPathToLookFor = sCalculatedTargetProjectWisePath;

                if( !string.IsNullOrEmpty( sRelativePath ) )
                    sPWFolderPathToLookFor = Path.Combine( sCalculatedTargetProjectWisePath, sRelativePath );

                Console.WriteLine( "Looking for ProjectWise folder '{0}'...", sPWFolderPathToLookFor );

                int iTargetProjectId = 0;
                // slProjects is shared by reference across every file of one Import run. Each
                // repository folder is therefore looked up or created once. Import builds the list
                // with a case-insensitive comparer, so key matches ignore case.
                if( slProjects.ContainsKey( sPWFolderPathToLookFor ) )
                    iTargetProjectId = slProjects[ sPWFolderPathToLookFor ];
                else
                {
                    iTargetProjectId = PWWrapper.GetProjectNoFromPath( sPWFolderPathToLookFor );
                    if( iTargetProjectId > 0 )
                        slProjects.Add( sPWFolderPathToLookFor, iTargetProjectId );
                }

                //
                //  Create folders if need necessary...
                //
                if( iTargetProjectId < 1 )
                {
                    // The folder does not exist yet, so it is built from its backslash path, with
                    // -1 as the second argument and the environment, storage and workflow ids
                    // passed in. A result of 0 or less leaves the file unimported, without a log
                    // line.
                    iTargetProjectId = PWWrapper.BuildPathWithBackslashesOnly( sPWFolderPathToLookFor, -1, iEnvId, iStorageId, iWfId );
                    // SortedList.Add throws on a duplicate key, so the key is checked first; only
                    // a positive id is cached.
                    if( !slProjects.ContainsKey( sPWFolderPathToLookFor ) && iTargetProjectId > 0 )
                        slProjects.Add( sPWFolderPathToLookFor, iTargetProjectId );
                }

                if( iTargetProjectId > 0 )
                {
                    //
                    //  This is the one that finds whether a document exists and creates a new version if appropriate, or creates the document if not found...
                    //
                    int iCreatedDocumentId = 0;
                    if( CreateNewDocumentOrVersionInFolder( iTargetProjectId, sFileName, ref iCreatedDocumentId, fsd, bCreateNewVersion ) )
                    {
                        // A true result with id 0 means the disk file was not newer than the
                        // repository copy, so nothing is logged, stamped or returned.
                        if( iCreatedDocumentId > 0 )
                        {
                            BPSUtilities.WriteLog( "Created '{0}' in '{1}' in ProjectWise", Path.GetFileName( sFileName ), sPWFolderPathToLookFor );

                            // The document gets the file's own creation and write times, not the
                            // time of the import.
                            SetPWDatesToFileDates( iTargetProjectId, iCreatedDocumentId, new FileInfo( sFileName ) );

                            CommonTypes.ProjectWiseDocument pwd = new CommonTypes.ProjectWiseDocument( iTargetProjectId, iCreatedDocumentId, false );
                            lstRet.Add( pwd );
                        }
                    }
                    else
                    {
                        BPSUtilities.WriteLog( "Error {2} creating '{0}' in '{1}' in ProjectWise", Path.GetFileName( sFileName ), sPWFolderPathToLookFor, PWWrapper.aaApi_GetLastErrorId() );
                    }

                }
            }
            else BPSUtilities.WriteLog( "File not from for '{0}'", sSourceFolder );

            return lstRet;
        }

        /// <summary>
        /// Deletes the current version of sFileName from a repository folder. The caller's folder
        /// id is used when it is positive; otherwise the folder is resolved from sPWPath. The
        /// document name is passed empty, so the lookup is by file name. iDocNum is tested instead
        /// of the lookup's return value, because the lookup can set the id and still return false.
        /// </summary>
        private static void DeleteFile( string sPWPath, string sFileName, int iDeleteProjectId )
        {
            if( iDeleteProjectId < 1 )
                iDeleteProjectId = PWWrapper.GetProjectNoFromPath( sPWPath );

            if( iDeleteProjectId > 0 )
            {
                //
                // find the file...
                //
                int iDocNum = 0;
                int iVerSeq = 0;
                string sVersion = string.Empty;

                GetCurrentVersionOfDocument( iDeleteProjectId, string.Empty, sFileName, ref iDocNum, ref sVersion, ref iVerSeq );

                if( iDocNum > 0 )
                {
                    // PW_DOCDEL_DELETE_ITEM is the only mask passed. A failure logs the path and
                    // the API's last error id.
                    if( PWWrapper.aaApi_DeleteDocument( PWWrapper.DocumentDeleteMasks.PW_DOCDEL_DELETE_ITEM, iDeleteProjectId, iDocNum ) )
                    {
                        BPSUtilities.WriteLog( "Deleted '{0}\\{1}' OK.", sPWPath, sFileName );
                    }
                    else
                    {
                        BPSUtilities.WriteLog( "Error deleting '{0}\\{1}' {2}.", sPWPath, sFileName, PWWrapper.aaApi_GetLastErrorId() );
                    }
                }
                else
                {
                    BPSUtilities.WriteLog( "'{0}\\{1}' not found.", sPWPath, sFileName );
                }
            }
            else
            {
                BPSUtilities.WriteLog( "ProjectWise path '{0}' not found", sPWPath );
            }
        }

        /// <summary>
        /// Imports the rows of a workbook whose "General" sheet lists documents. Each row can carry
        /// a source file, folder, name, version, environment, workflow, state, users and dates;
        /// other sheets carry attribute rows and audit rows. Rows are processed in ProjectWisePath,
        /// VersionSequence order, so with bCreateNewVersionIfExists the older versions of a
        /// document are created first and each later row adds a newer version. Each successful row
        /// gets a "url|name" link, and the workbook is overwritten at the end. An exception stops
        /// the remaining rows and skips the rewrite, and the method returns only the documents
        /// imported so far.
        /// </summary>
        public static List<CommonTypes.ProjectWiseDocument> ImportFromSpreadsheet( string sInputSpreadsheet, string sTargetFolderPath, int iProjectId, int iStorageId, int iEnvironmentId, int iWorkflowId, bool bCreateNewVersionIfExists )
        {
            List<CommonTypes.ProjectWiseDocument> lstRet = new List<CommonTypes.ProjectWiseDocument>();

            //
            //  rewrite spreadsheet and add link column...
            //
            try
            {
                // These views are read or written by later statements: v_dms_doc by the date, user
                // and state updates, and v_dms_audt by the audit inserts. Results are ignored, so
                // a view that already exists is no problem.
                PWWrapper.aaApi_ExecuteSqlStatement( "create view v_dms_doc as select * from dms_doc" );
                PWWrapper.aaApi_ExecuteSqlStatement( "create view v_dms_audt as select * from dms_audt" );

                System.Data.DataSet ds = XLSXDataSetTools.DataSetFromXSLX( sInputSpreadsheet );

                // A fresh folder named by a new GUID receives this run's copies of the source
                // files, so two runs never share it.
                string sTemp = Path.Combine( System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() );
                Directory.CreateDirectory( sTemp );

                // The sort order is a DataView expression; it only takes effect in the ToTable
                // call below.
                ds.Tables[ "General" ].DefaultView.Sort = "ProjectWisePath, VersionSequence";
                // Folder ids are cached by full path, ignoring case, so rows in the same folder
                // build it once.
                SortedList<string, int> slCreatedFolders = new SortedList<string, int>( StringComparer.CurrentCultureIgnoreCase );

                //get the workflows, states, environments, and users into sorted lists based on its name
                SortedList<string, int> lstWorkflows = PWWrapper.GetWorkflowsByName();
                // These name-to-id maps turn the sheet's text into ids. A name that is missing
                // from a map leaves a default: environment and workflow 0, users the current user,
                // and no state change.
                SortedList<string, int> lstStates = PWWrapper.GetStatesByName();
                SortedList<string, int> lstEnvironments = PWWrapper.GetEnvironmentsByName();
                SortedList<string, PWWrapper.ProjectWiseUser> lstUsers = PWWrapper.GetUsersByName();

                // ToTable makes a new, sorted table that belongs to no DataSet. Link values are
                // written to this copy, which is what gets saved back later.
                System.Data.DataTable temporaryTable = ds.Tables[ "General" ].DefaultView.ToTable();

                // The link and path columns are added when missing, so the assignments and reads
                // below do not throw for workbooks that lack them.
                if( !temporaryTable.Columns.Contains( "ProjectWiseURNLink" ) )
                    temporaryTable.Columns.Add( new DataColumn( "ProjectWiseURNLink", typeof( string ) ) );

                if( !temporaryTable.Columns.Contains( "FileSystemPath" ) )
                    temporaryTable.Columns.Add( new DataColumn( "FileSystemPath", typeof( string ) ) );

                // Export writes the document name under "Name" and Report under
                // "ProjectWiseDocumentName", so either form is accepted. If neither column exists,
                // the first read of the name throws and the outer catch ends the run.
                string sNameColumnName = "Name";
                if( !temporaryTable.Columns.Contains( sNameColumnName ) )
                    if( temporaryTable.Columns.Contains( "ProjectWiseDocumentName" ) )
                        sNameColumnName = "ProjectWiseDocumentName";

                // This user id is the default creator, updater, file updater and audit user for
                // any name that does not resolve.
                int currentuser = PWWrapper.aaApi_GetCurrentUserId();
                foreach( DataRow drProcess in temporaryTable.Rows )
                {
                    // A row is abstract, with no file, when either FileSystemPath or FileName is
                    // empty. sExtractedTempFile then stays empty, which the document creator takes
                    // as abstract.
                    string sFileSystemPath = drProcess[ "FileSystemPath" ].ToString();
                    bool bAbstract = false;
                    bool bExceptionTrap = false;
                    if( string.IsNullOrEmpty( sFileSystemPath ) || string.IsNullOrEmpty( drProcess[ "FileName" ].ToString() ) )
                        bAbstract = true;

                    string sExtractedTempFile = string.Empty;
                    if( !bAbstract )
                    {
                        // The copy keeps the sheet's FileName, so the document's file gets that
                        // name and not the one in FileSystemPath.
                        sExtractedTempFile = Path.Combine( sTemp, drProcess[ "FileName" ].ToString() );
                        // The trailing separator stops a sibling folder that shares the temp
                        // folder's name as a prefix from passing the check.
                        string sTempRoot = Path.GetFullPath( sTemp ).TrimEnd( Path.DirectorySeparatorChar ) + Path.DirectorySeparatorChar;
                        // Example: a FileName of "..\x.txt" resolves to the temp folder's parent,
                        // fails this test and skips the row; "sub\x.txt" stays inside and passes.
                        if( !Path.GetFullPath( sExtractedTempFile ).StartsWith( sTempRoot, StringComparison.OrdinalIgnoreCase ) )
                        {
                            BPSUtilities.WriteLog( "File name '{0}' does not resolve inside '{1}'", drProcess[ "FileName" ].ToString(), sTemp );
                            bExceptionTrap = true;
                        }
                        // try to copy out file...
                        else if( !Win32FileIOExport.Copy( sFileSystemPath, sExtractedTempFile, false ) )
                        {
                            // A failed copy also sets bExceptionTrap, so the row is skipped
                            // without further logging here.
                            bExceptionTrap = true;
                        }
                    }

                    if( !bExceptionTrap )
                    {
                        BPSUtilities.WriteLog( "Processing: '{0}'", drProcess[ "ProjectWisePath" ].ToString() );

                        //
                        // Make sure all the directory structure is there...
                        //
                        string sProjectWiseFolderToCreateIfNeeded = drProcess[ "ProjectWisePath" ].ToString().Substring( 0, drProcess[ "ProjectWisePath" ].ToString().LastIndexOf( '\\' ) ).Trim( "\\".ToCharArray() );
                        // Example: a target path of "\Target\" and a folder of "Proj\A" give
                        // "Target\Proj\A".
                        if( !string.IsNullOrEmpty( sTargetFolderPath ) )
                            sProjectWiseFolderToCreateIfNeeded = sTargetFolderPath.Trim( "\\".ToCharArray() ) + "\\" + sProjectWiseFolderToCreateIfNeeded.Trim( "\\".ToCharArray() );
                        if( !slCreatedFolders.ContainsKey( sProjectWiseFolderToCreateIfNeeded ) )
                        {
                            // The first row that reaches a new folder decides that folder's
                            // environment and workflow. Later rows for the same folder reuse the
                            // cached id and their own Environment and Workflow values are not
                            // applied to the folder.
                            int iEnvironment = 0;
                            int iWorkflow = 0;
                            if( !string.IsNullOrEmpty( drProcess[ "Environment" ].ToString() ) )
                                if( lstEnvironments.ContainsKey( drProcess[ "Environment" ].ToString() ) )
                                    iEnvironment = lstEnvironments[ drProcess[ "Environment" ].ToString() ];

                            if( !string.IsNullOrEmpty( drProcess[ "Workflow" ].ToString() ) )
                                if( lstWorkflows.ContainsKey( drProcess[ "Workflow" ].ToString() ) )
                                    iWorkflow = lstWorkflows[ drProcess[ "Workflow" ].ToString() ];

                            int iLocalTargetProject = PWWrapper.BuildPathWithBackslashesOnly( sProjectWiseFolderToCreateIfNeeded,
                                 -1, // iEmulationProject
                                 iEnvironment,
                                 iStorageId,
                                 iWorkflow );

                            // An id of 0 or less is not cached, so the next row for this folder
                            // tries to build it again, and this row is logged as "Folder not
                            // found".
                            if( iLocalTargetProject > 0 )
                                slCreatedFolders.Add( sProjectWiseFolderToCreateIfNeeded, iLocalTargetProject );
                        }

                        if( slCreatedFolders.ContainsKey( sProjectWiseFolderToCreateIfNeeded ) )
                        {
                            int iLocalTargetProject = slCreatedFolders[ sProjectWiseFolderToCreateIfNeeded ];

                            int iCreatedDocumentNumber = 0;
                            // The row's name, FileName, Description and version string are passed
                            // through. A name clash with an existing current version updates that
                            // document instead of creating a new one.
                            if( CreateNewDocumentOrVersionInFolder( iLocalTargetProject, sExtractedTempFile, drProcess[ sNameColumnName ].ToString(), drProcess[ "FileName" ].ToString(), drProcess[ "Description" ].ToString(), drProcess[ "ProjectWiseDocumentVersion" ].ToString(), bCreateNewVersionIfExists, ref iCreatedDocumentNumber ) )
                            {
                                // The link is stored as "url|name", the same form Report writes
                                // into ProjectWiseDocumentName when it is not in fast mode.
                                drProcess[ "ProjectWiseURNLink" ] = string.Format( "{0}|{1}", PWWrapper.GetDocumentURL( iLocalTargetProject, iCreatedDocumentNumber ), drProcess[ sNameColumnName ].ToString() );
                                //
                                // build attributes
                                //
                                string sEnvToUse = drProcess[ "Environment" ].ToString();
                                // Only the first 30 characters of the environment name are used to
                                // look up the attribute sheet, so sheets are expected under that
                                // truncated name.
                                if( sEnvToUse.Length > 30 ) sEnvToUse = sEnvToUse.Substring( 0, 30 );
                                if( ds.Tables.Contains( sEnvToUse ) )
                                {
                                    // Attribute rows belong to this document version when both key
                                    // columns match. Quotes inside the values are doubled for the
                                    // filter expression; example "O'Neil" becomes 'O''Neil'.
                                    DataRow [] ar = ds.Tables[ sEnvToUse ].Select( string.Format( "ProjectWisePath='{0}' and ProjectWiseDocumentVersion='{1}'", EscapeSqlString( drProcess[ "ProjectWisePath" ].ToString() ), EscapeSqlString( drProcess[ "ProjectWiseDocumentVersion" ].ToString() ) ) );
                                    List<SortedList<string, string>> lslcurrentAttributeValues = PWWrapper.GetAllAttributesAndAllColumnValuesInList( iLocalTargetProject, iCreatedDocumentNumber );

                                    int iCurrentAttrs = PWWrapper.aaApi_SelectLinks( iLocalTargetProject, iCreatedDocumentNumber );
                                    // Existing attribute rows are removed only when the document
                                    // already has links and the sheet holds more than one row for
                                    // it. A single sheet row is written over whatever exists.
                                    if( iCurrentAttrs>0 && ar.Length > 1 )
                                    {
                                        if( !PWWrapper.aaApi_DeleteDocumentAttributes( iLocalTargetProject, iCreatedDocumentNumber ) )
                                        {
                                            BPSUtilities.WriteLog( "Error removing existing attributes for document '{0}' (Version '{2}'), {1}", PWWrapper.GetDocumentNamePath( iLocalTargetProject, iCreatedDocumentNumber ), PWWrapper.aaApi_GetLastErrorId(), drProcess[ "ProjectWiseDocumentVersion" ].ToString() );
                                        }
                                    }

                                    // bAlreadyAdded is false for the first sheet row and true for
                                    // every later row, and SetAttributesValues receives it with
                                    // each row.
                                    bool bAlreadyAdded = false;
                                    foreach( DataRow dr in ar )
                                    {
                                        SortedList<string, string> slColumnNamesAndValues = new SortedList<string, string>();

                                        // The key columns and a_attrno are left out; names are
                                        // lower-cased. If two columns differ only in case, the
                                        // first one's value is kept.
                                        foreach( DataColumn drColumn in dr.Table.Columns )
                                        {
                                            if( drColumn.ColumnName.ToLower() != "a_attrno"
                                                && drColumn.ColumnName.ToLower() != "projectwisepath"
                                                && drColumn.ColumnName.ToLower() != "projectwisedocumentversion" )
                                            {
                                                if( !slColumnNamesAndValues.ContainsKey( drColumn.ColumnName.ToLower() ) )
                                                    slColumnNamesAndValues.Add( drColumn.ColumnName.ToLower(), dr[ drColumn.ColumnName ].ToString() );
                                            }
                                        }

                                        // When the whole-row write fails, each column is written
                                        // on its own, so one rejected value does not lose the
                                        // others; failures are logged per column.
                                        if( !PWWrapper.SetAttributesValues( iLocalTargetProject, iCreatedDocumentNumber, slColumnNamesAndValues, bAlreadyAdded ) )
                                        {
                                            BPSUtilities.WriteLog( "Error updating attributes for document '{0}' (Version '{2}'), {1}", PWWrapper.GetDocumentNamePath( iLocalTargetProject, iCreatedDocumentNumber ), PWWrapper.aaApi_GetLastErrorId(), drProcess[ "ProjectWiseDocumentVersion" ].ToString() );

                                            Console.WriteLine( "Attempting to update a column at a time..." );
                                            foreach( KeyValuePair<string, string> pair in slColumnNamesAndValues )
                                            {
                                                if( !PWWrapper.SetAttributeValue( iLocalTargetProject, iCreatedDocumentNumber, pair.Key.ToLower(), pair.Value ) )
                                                {
                                                    BPSUtilities.WriteLog( "Error updating '{0}' to '{1}'", pair.Key, pair.Value );
                                                }
                                            }
                                        }

                                        bAlreadyAdded = true;
                                    }
                                }

                                // A state is applied only when the row names both a known state
                                // and a known workflow. If the API call fails, o_stateno is
                                // written directly through the v_dms_doc view.
                                if( !string.IsNullOrEmpty( drProcess[ "State" ].ToString() ) )
                                {
                                    if( lstStates.ContainsKey( drProcess[ "State" ].ToString() ) )
                                    {
                                        int iStateId = lstStates[ drProcess[ "State" ].ToString() ];
                                        if( !string.IsNullOrEmpty( drProcess[ "Workflow" ].ToString() ) )
                                        {
                                            if( lstWorkflows.ContainsKey( drProcess[ "Workflow" ].ToString() ) )
                                            {
                                                int iWorkflowIdForState = lstWorkflows[ drProcess[ "Workflow" ].ToString() ];
                                                if( !PWWrapper.aaApi_SetDocumentState( 0, iLocalTargetProject, iCreatedDocumentNumber, iWorkflowIdForState, iStateId, "Set by PowerShell Import" ) )
                                                {
                                                    string sql = string.Format( "update v_dms_doc set o_stateno={0} where o_projectno={1} and o_itemno={2}", iStateId, iLocalTargetProject, iCreatedDocumentNumber );
                                                    PWWrapper.aaApi_ExecuteSqlStatement( sql );
                                                }
                                            }
                                        }
                                    }
                                }

                                // Each user id starts as the importing user and is replaced only
                                // by a name found in the user list.
                                int iCreator = currentuser;
                                int iUpdater = currentuser;
                                int iFileUpdater = currentuser;

                                if( !string.IsNullOrEmpty( drProcess[ "Creator" ].ToString() ) )
                                    if( lstUsers.ContainsKey( drProcess[ "Creator" ].ToString() ) )
                                        iCreator = lstUsers[ drProcess[ "Creator" ].ToString() ].ID;

                                if( !string.IsNullOrEmpty( drProcess[ "Updater" ].ToString() ) )
                                    if( lstUsers.ContainsKey( drProcess[ "Updater" ].ToString() ) )
                                        iUpdater = lstUsers[ drProcess[ "Updater" ].ToString() ].ID;

                                if( !string.IsNullOrEmpty( drProcess[ "FileUpdater" ].ToString() ) )
                                    if( lstUsers.ContainsKey( drProcess[ "FileUpdater" ].ToString() ) )
                                        iFileUpdater = lstUsers[ drProcess[ "FileUpdater" ].ToString() ].ID;

                                // The dates go to SQL as the sheet's text, so they must be in a
                                // form the datasource's branch accepts; see UpdatePWDatesAndUsers.
                                UpdatePWDatesAndUsers(
                                        iLocalTargetProject,
                                        iCreatedDocumentNumber,
                                        iCreator,
                                        iUpdater,
                                        iFileUpdater,
                                        drProcess[ "CreateDate" ].ToString(),
                                        drProcess[ "UpdateDate" ].ToString(),
                                        drProcess[ "FileUpdateDate" ].ToString()
                                    );

                                // For each AuditTrail row matching this document version, a raw
                                // row is inserted into v_dms_audt. The sheet's text is turned back
                                // into the numeric codes and parameters that the export side
                                // decoded. A failed insert is logged and the next row is tried.
                                if( ds.Tables.Contains( "AuditTrail" ) )
                                {
                                    DataRow[] arRows = ds.Tables[ "AuditTrail" ].Select( string.Format( "ProjectWisePath='{0}' and ProjectWiseDocumentVersion='{1}'", EscapeSqlString( drProcess[ "ProjectWisePath" ].ToString() ), EscapeSqlString( drProcess[ "ProjectWiseDocumentVersion" ].ToString() ) ) );

                                    // Every inserted row carries this document's GUID. The folder
                                    // GUID defaults to the target folder and is replaced only for
                                    // "Created" rows that name a folder that can be found.
                                    string sBuilderAudt = PWWrapper.GetGuidStringFromIds( iLocalTargetProject, iCreatedDocumentNumber );
                                    string sFolderIdGuidToUse = PWWrapper.GetProjectGuidStringFromId( iLocalTargetProject );
                                    foreach( DataRow dr in arRows )
                                    {
                                        // Action names map back to codes through
                                        // GetAuditTrailActionId; an unknown name gives 0.
                                        int iAudtType = GetAuditTrailActionId( dr[ "ActionType" ].ToString() );
                                        // Report prefixes dates with a single quote unless run in
                                        // fast mode, so quotes at either end are trimmed before
                                        // the date reaches SQL.
                                        string sAudtActionDate = dr[ "ActionDate" ].ToString().Trim( "'".ToCharArray() );
                                        string sFolderGuidForRow = sFolderIdGuidToUse;
                                        string sAudtComments = dr[ "Comments" ].ToString();
                                        int iAudtUserId = currentuser;
                                        string sWhatUser = dr[ "User" ].ToString();

                                        if( lstUsers.ContainsKey( sWhatUser ) )
                                            iAudtUserId = lstUsers[ sWhatUser ].ID;

                                        string sAudtInfo = dr[ "Info" ].ToString();
                                        int iAudtNumParam1 = 0;
                                        int iAudtNumParam2 = 0;
                                        string sAudtTextParam = string.Empty;
                                        if( iAudtType == 1012 /* Changed State */ )
                                        {
                                            if( !string.IsNullOrEmpty( sAudtInfo ) )
                                            {
                                                // This is the reverse of the export's "Old --> New"
                                                // Info text. Example: "Draft --> Approved" gives
                                                // both state ids when both names are known. A name
                                                // that is not found leaves that parameter at 0.
                                                string[] arStates = sAudtInfo.Split( new string[] { " --> " }, StringSplitOptions.RemoveEmptyEntries );
                                                if( arStates.Length == 2 )
                                                {
                                                    if( lstStates.ContainsKey( arStates[ 0 ] ) )
                                                        iAudtNumParam1 = lstStates[ arStates[ 0 ] ];
                                                    if( lstStates.ContainsKey( arStates[ 1 ] ) )
                                                        iAudtNumParam2 = lstStates[ arStates[ 1 ] ];
                                                }
                                            }
                                        }
                                        else if( iAudtType == 1001 /* Created */ )
                                        {
                                            // The export writes "In folder 'path'". Removing the
                                            // prefix and the quotes leaves the path, and a folder
                                            // that resolves supplies its GUID to this row.
                                            string sFolder = sAudtInfo.Replace( "In folder '", "" ).Trim( "'".ToCharArray() );
                                            int iFolderId = PWWrapper.GetProjectNoFromPath( sFolder );
                                            if( iFolderId > 0 )
                                            {
                                                sFolderGuidForRow = PWWrapper.GetProjectGuidStringFromId( iFolderId );
                                            }
                                        }
                                        else if( iAudtType == 1007 /* Checked In */ )
                                        {
                                            // The export writes "File not changed" for this
                                            // numeric parameter, so the same value goes back in.
                                            if( sAudtInfo == "File not changed" )
                                                iAudtNumParam1 = 268435472;
                                        }
                                        else if( iAudtType == 1003 /* Attribute Update */ )
                                        {
                                            // The sheet texts map back to numeric parameter 2:
                                            // "New sheet" gives 1, "Sheet modified" 2 and "Sheet
                                            // deleted" 3. Any other text leaves it at 0.
                                            if( sAudtInfo == "New sheet" )
                                            {
                                                iAudtNumParam2 = 1;
                                            }
                                            else if( sAudtInfo == "Sheet modified" )
                                            {
                                                iAudtNumParam2 = 2;
                                            }
                                            else if( sAudtInfo == "Sheet deleted" )
                                            {
                                                iAudtNumParam2 = 3;
                                            }
                                        }
                                        else
                                            sAudtTextParam = sAudtInfo;

                                        // For every other action, the Info text goes back
                                        // unchanged as the text parameter.
                                        string sql = string.Empty;
                                        if( PWWrapper.aaApi_GetActiveDatasourceNativeType() == 5 ||
                                            PWWrapper.aaApi_GetActiveDatasourceNativeType() == 20 ||
                                            PWWrapper.aaApi_GetActiveDatasourceNativeType() == 1 )
                                        {
                                            // The placeholders start at {1}; the empty string
                                            // passed first fills no slot. ActionDate goes through
                                            // to_date with a year-first mask, which matches the
                                            // "yyyy-MM-dd HH:mm:ss" text the export methods write.
                                            string sqlAudt = @"insert into v_dms_audt values (0,2,'{1}',0,{2},{3},to_date('{4}', 'YYYY-MM-DD HH24:MI:SS'),'{5}',{6},{7},'{8}',null,'{9}','{10}','{11}','{12}','{13}')";
                                            sql = string.Format( sqlAudt, "",
                                                                                       sBuilderAudt,
                                                                                        iAudtType,
                                                                                        iAudtUserId,
                                                                                        EscapeSqlString( sAudtActionDate ),
                                                                                        EscapeSqlString( sAudtComments ),
                                                                                        iAudtNumParam1,
                                                                                        iAudtNumParam2,
                                                                                        EscapeSqlString( sAudtTextParam ),
                                                                                        EscapeSqlString( dr[ "SaveUserName" ].ToString() ),
                                                                                        EscapeSqlString( dr[ "SaveUserDesc" ].ToString() ),
                                                                                        EscapeSqlString( dr[ "SaveItemName" ].ToString() ),
                                                                                        EscapeSqlString( dr[ "SaveItemDesc" ].ToString() ),
                                                                                        sFolderGuidForRow
                                                                                    );
                                        }
                                        else
                                        {
                                            // In this branch the date is a plain quoted literal;
                                            // the other values are placed the same way.
                                            string sqlAudt = @"insert into v_dms_audt values (0,2,'{1}',0,{2},{3},'{4}','{5}',{6},{7},'{8}',null,'{9}','{10}','{11}','{12}','{13}')";
                                            sql = string.Format( sqlAudt, "",
                                                                                        sBuilderAudt,
                                                                                        iAudtType,
                                                                                        iAudtUserId,
                                                                                        EscapeSqlString( sAudtActionDate ),
                                                                                        EscapeSqlString( sAudtComments ),
                                                                                        iAudtNumParam1,
                                                                                        iAudtNumParam2,
                                                                                        EscapeSqlString( sAudtTextParam ),
                                                                                        EscapeSqlString( dr[ "SaveUserName" ].ToString() ),
                                                                                        EscapeSqlString( dr[ "SaveUserDesc" ].ToString() ),
                                                                                        EscapeSqlString( dr[ "SaveItemName" ].ToString() ),
                                                                                        EscapeSqlString( dr[ "SaveItemDesc" ].ToString() ),
                                                                                        sFolderGuidForRow
                                                                                    );
                                        }
                                        if( !PWWrapper.aaApi_ExecuteSqlStatement( sql ) )
                                            BPSUtilities.WriteLog( "{0} failed", sql );
                                    }
                                }

                                // Only documents whose create or version step succeeded reach this
                                // list. Later failures in attributes, state, dates or audit rows
                                // are logged and do not remove them.
                                CommonTypes.ProjectWiseDocument pwd = new CommonTypes.ProjectWiseDocument( iLocalTargetProject, iCreatedDocumentNumber, false );
                                lstRet.Add( pwd );
                            }
                        }
                        else
                        {
                            BPSUtilities.WriteLog( "Folder '{0}' not found.", sProjectWiseFolderToCreateIfNeeded );
                        }
                    }
                }

                // temporaryTable belongs to no DataSet, so it can be added directly. Every other
                // table still belongs to ds and must be copied. The loop starts at index 1 because
                // index 0 is taken to be "General".
                DataSet dsNew = new DataSet();
                dsNew.Tables.Add( temporaryTable );
                for( int i = 1; i < ds.Tables.Count; ++i )
                {
                    dsNew.Tables.Add( ds.Tables[ i ].Copy() );
                }

                // The input workbook is overwritten with the rows in their sorted order, now
                // including the ProjectWiseURNLink column.
                XLSXDataSetTools.DataSetToXLSX( dsNew, sInputSpreadsheet );

                BPSUtilities.WriteLog( "Rewrote '{0}' with links to imported files.", sInputSpreadsheet );
            }
            catch( Exception x )
            {
                BPSUtilities.WriteLog( x.Message );
                BPSUtilities.WriteLog( x.StackTrace );
            }

            return lstRet;
        }

        /// <summary>
        /// Imports every file under sMonitoredFolder into the folder tree under project iProjectId,
        /// then looks for repository documents that have no matching disk file. slExts limits the
        /// files by extension; an empty list allows all of them. Matching documents are deleted
        /// only when bDoDeleteProcessing is set, but they are logged in any case. An exception is
        /// logged, and the documents collected so far are returned.
        /// </summary>
        public static List<CommonTypes.ProjectWiseDocument> Import( SortedList<string, string> slExts, string sMonitoredFolder, int iProjectId, int iStorageId, int iEnvironmentId, int iWorkflowId, bool bDoDeleteProcessing, bool bCreateNewVersion )
        {
            List<CommonTypes.ProjectWiseDocument> lstRet = new List<CommonTypes.ProjectWiseDocument>();

            // Both the folder and file dictionaries ignore case, so later look-ups by full disk
            // path match regardless of case.
            Dictionary<string, FileCountAndSize> dictFolders = new Dictionary<string, FileCountAndSize>( StringComparer.CurrentCultureIgnoreCase );
            Dictionary<string, FileSizeAndDate> dict = new Dictionary<string, FileSizeAndDate>( StringComparer.CurrentCultureIgnoreCase );
            try
            {
                BPSUtilities.WriteLog( "Searching '{0}'...", sMonitoredFolder );

                Win32FileIOImport.ListLongDirectoriesAndFiles( sMonitoredFolder, "*", ref dictFolders, ref dict );

                BPSUtilities.WriteLog( "Found {0} files", dict.Count );

                SortedList<string, int> slCreatedFolders = new SortedList<string, int>( StringComparer.CurrentCultureIgnoreCase );

                //
                //  Put files in proper folders...
                //
                foreach( KeyValuePair<string, FileSizeAndDate> pair in dict )
                {
                    // Path.GetExtension includes the dot, so slExts keys must look like ".pdf".
                    // Whether case is ignored depends on the comparer of the list the caller
                    // passes.
                    if( slExts.Count > 0 )
                    {
                        string sFileExtension = Path.GetExtension( pair.Key );
                        if( !slExts.ContainsKey( sFileExtension ) )
                        {
                            continue;
                        }
                    }

                    // The folder cache filled here is used again during delete processing, to find
                    // folder ids without another lookup.
                    List<CommonTypes.ProjectWiseDocument> tempVersion = ProcessFile( pair.Key, pair.Value, sMonitoredFolder, iProjectId, ref slCreatedFolders, iStorageId, iEnvironmentId, iWorkflowId, bCreateNewVersion );
                    if( tempVersion.Count > 0 )
                    {
                        lstRet.AddRange( tempVersion );
                    }
                }

                //
                //  Process deletes...
                //
                DataTable dtAllFilesInProject = PWSearchAssembly.PWSearch.SearchForDocuments( iProjectId,
                    true,
                    string.Empty,
                    false,
                    false,
                    false,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    true,
                    0,
                    new SortedList<string, string>(),
                    true );

                SortedList<string, string> slDeletedProjectFiles = new SortedList<string, string>( StringComparer.CurrentCultureIgnoreCase );

                // Each repository file path under this project path is mapped back to the disk
                // path it would have come from.
                string sTargetPWPath = PWWrapper.GetProjectNamePath2( iProjectId );
                foreach( DataRow dr in dtAllFilesInProject.Rows )
                {
                    // The expected repository path joins the folder path and the document's file
                    // name, not its document name.
                    string sPWExistingFilePath = Path.Combine( dr[ "ProjectPath" ].ToString(), dr[ "DocumentFileName" ].ToString() );

                    if( sPWExistingFilePath.StartsWith( sTargetPWPath ) )
                    {
                        // Example: target path "Proj" and document "Proj\A\x.txt" give "A\x.txt",
                        // checked as "C:\In\A\x.txt" against the disk listing. The StartsWith test
                        // before this is case-sensitive.
                        string sRelativePath = Path.Combine( sMonitoredFolder, sPWExistingFilePath.Substring( sTargetPWPath.Length ).TrimStart( "\\".ToCharArray() ) );

                        if( !dict.ContainsKey( sRelativePath ) )
                        {
                            BPSUtilities.WriteLog( "Delete '{0}' because '{1}' not found", sPWExistingFilePath, sRelativePath );
                            // Each file path is recorded once. The value kept is its repository
                            // folder path, which is used for the folder lookup and the log line.
                            if( !slDeletedProjectFiles.ContainsKey( sPWExistingFilePath ) )
                            {
                                slDeletedProjectFiles.Add( sPWExistingFilePath, Path.GetDirectoryName( sPWExistingFilePath ) );
                            }
                        }
                    }
                }

                if( bDoDeleteProcessing )
                {
                    BPSUtilities.WriteLog( "Starting delete processing..." );

                    foreach( KeyValuePair<string, string> pair in slDeletedProjectFiles )
                    {
                        int iDeleteProjectId = 0;
                        // Folders this run created or found are reused; any other folder is
                        // resolved by DeleteFile from its path.
                        if( slCreatedFolders.ContainsKey( pair.Value ) )
                            iDeleteProjectId = slCreatedFolders[ pair.Value ];

                        DeleteFile( pair.Value, Path.GetFileName( pair.Key ), iDeleteProjectId );
                    }

                    BPSUtilities.WriteLog( "Delete processing complete." );
                }
            }
            catch( Exception x )
            {
                BPSUtilities.WriteLog( "Error: {0}\n{1}", x.Message, x.StackTrace );
            }

            return lstRet;
        }

        /// <summary>
        /// Appends a child element named sNodeName with text sValue, adding the attribute only when
        /// sAttributeName is non-empty. Exceptions are written only to debug output, so a failed
        /// node is silently missing from the document.
        /// </summary>
        private static void AddSubNode( ref XmlElement parentElement, string sNodeName, string sAttributeName, string sAttributeValue, string sValue )
        {
            try
            {
                XmlElement elem = parentElement.OwnerDocument.CreateElement( sNodeName );
                if( sAttributeName != null && sAttributeName.Length > 0 )
                {
                    elem.SetAttribute( sAttributeName, sAttributeValue );
                }
                elem.InnerText = sValue;
                parentElement.AppendChild( elem );
            }
            catch( Exception e )
            {
                System.Diagnostics.Debug.WriteLine( e.Message );
            }
        }

        /// <summary>
        /// Writes values from XML nodes onto the matching attribute columns of each link of a
        /// document. Nodes are matched to columns by their "Name" attribute, ignoring case, and
        /// nodes with no text are skipped, so blanks never overwrite a value. A link's changes are
        /// committed only when at least one column was updated. The method returns true for any
        /// non-empty node list, whatever the updates did, and false for an empty one.
        /// </summary>
        private static bool UpdateAttributesFromNodeList( XmlNodeList attrNodes, int iProjectNo, int iDocumentNo )
        {
            //
            //  Update attributes (if any in file) in provided datasource
            //
            if( attrNodes.Count > 0 )
            {
                int iEnvTableId = 0;
                int iObjTypeDoc = 0;
                int iObjTypeProj = 0;

                // The environment table lookup gives the object type ids that the link-data calls
                // below need; if it fails nothing is updated, but the method still returns true.
                if( PWWrapper.aaApi_GetEnvTableInfoByProject( iProjectNo, ref iEnvTableId, ref iObjTypeDoc, ref iObjTypeProj ) )
                {
                    int iLinks = PWWrapper.aaApi_SelectLinks( iProjectNo, iDocumentNo );
                    for( int iLinkInx = 0; iLinkInx < iLinks; iLinkInx++ )
                    {
                        string sCurrentLinkValue = PWWrapper.aaApi_GetLinkStringProperty( PWWrapper.LinkProperty.PW_LINK_PROP_LINK_TABLE, iLinkInx );

                        int iColumnCount = 0;
                        // This select fills iColumnCount and the column properties read by index
                        // below. aaApi_FreeLinkDataUpdateDesc is called after it and before any
                        // column value is staged.
                        PWWrapper.aaApi_SelectLinkDataByObject( iObjTypeDoc, PWWrapper.ObjectTypeForLinkData.PW_OBJTYPE_FORLINK_DOCUMENT, iProjectNo, iDocumentNo, null, ref iColumnCount, null, PWWrapper.LinkDataSelectFlags.None );
                        PWWrapper.aaApi_FreeLinkDataUpdateDesc();

                        bool bUpdatesAreMade = false;

                        foreach( XmlNode attrNode in attrNodes )
                        {
                            if( attrNode.Attributes[ "Name" ] != null )
                            {
                                if( attrNode.InnerText != null && attrNode.InnerText.Length > 0 )
                                {
                                    //
                                    //  Find names of attributes so we can locate existing attribute row
                                    //
                                    for( int iColumnsInx = 0; iColumnsInx < iColumnCount; iColumnsInx++ )
                                    {
                                        string sName = PWWrapper.aaApi_GetLinkDataColumnStringProperty( PWWrapper.LinkDataProperty.PW_LINKDATA_PROP_COLUMN_NAME, iColumnsInx );
                                        if( sName.ToLower() == attrNode.Attributes[ "Name" ].Value.ToLower() )
                                        {
                                            int iAttributeRowNo = PWWrapper.aaApi_GetLinkDataColumnNumericProperty( PWWrapper.LinkDataProperty.PW_LINKDATA_PROP_COLUMN_ATTR_ROWNO, iColumnsInx );
                                            // Columns whose attribute row number equals
                                            // iObjTypeProj are not updated.
                                            if( iAttributeRowNo != iObjTypeProj )
                                            {
                                                if( PWWrapper.aaApi_UpdateLinkDataColumnValue( iObjTypeDoc, iAttributeRowNo, attrNode.InnerText ) )
                                                {
                                                    bUpdatesAreMade = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if( bUpdatesAreMade )
                        {
                            PWWrapper.aaApi_UpdateLinkData( iObjTypeDoc, iObjTypeProj, sCurrentLinkValue );
                        }
                    }
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Adds one "General" row for a document to ds, plus its attribute rows in a table named
        /// after its environment and, when asked, its audit rows, for Report.
        /// slProjectsWithProjectWiseFolderPaths must already hold iCurrProjectId; a missing key
        /// throws and the method returns false. bFast keeps the plain document name and leaves
        /// dates without a leading quote. The "General" row is added last, so a duplicate (path,
        /// version) key throws after the attribute and audit rows are already in.
        /// </summary>
        public static bool WriteAttributesToDatasetNoFileExport( int iCurrProjectId, int iCurrDocumentId, string sDSName, ref DataSet ds, bool bIncludeAuditTrail, SortedList<int, string> slProjectsWithProjectWiseFolderPaths, SortedList<int, string> slProjectsToFilePaths, SortedList<int, PWWrapper.ProjectWiseUser> listPWUsersById, SortedList<int, string> listWorkflowsById, SortedList<int, string> listStatesById, SortedList<int, string> listEnvironmentsById, bool bFast, string sReportDate, bool bAuditTrailDateValid, DateTime auditTrailDate, bool bAuditTrailEndDateValid, DateTime auditTrailEndDate )
        {
            try
            {
                DataRow newRow = ds.Tables[ "General" ].NewRow();
                newRow[ "ReportDate" ] = sReportDate;

                string sProjectPathToUse = slProjectsWithProjectWiseFolderPaths[ iCurrProjectId ];
                // The URL and GUID are read before the select and reused for every row written for
                // this document.
                string sURN = PWWrapper.GetDocumentURL( iCurrProjectId, iCurrDocumentId, sDSName );
                string sGuidId = PWWrapper.GetGuidStringFromIds( iCurrProjectId, iCurrDocumentId );
                // If the select does not return 1, nothing is added and the method still returns
                // true.
                if( 1 == PWWrapper.aaApi_SelectDocument( iCurrProjectId, iCurrDocumentId ) )
                {
                    string sProcessedDocumentName = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_ITEMNAME, 0 );
                    // Outside fast mode, the name cell holds "url|name", the same link form that
                    // ImportFromSpreadsheet writes.
                    if( !bFast )
                        sProcessedDocumentName = string.Format( "{0}|{1}", sURN, PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_ITEMNAME, 0 ) );

                    // The path joins the folder path and the document's item name, with exactly
                    // one backslash between them. Example: "Proj\A\" and "plan" give
                    // "Proj\A\plan".
                    string sProcessedPath = sProjectPathToUse.TrimEnd( "\\".ToCharArray() ) + "\\" + PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_ITEMNAME, 0 );
                    newRow[ "ProjectWisePath" ] = sProcessedPath;
                    newRow[ "ProjectWiseDocumentName" ] = sProcessedDocumentName;
                    newRow[ "ProjectWiseDocumentGuid" ] = sGuidId;
                    newRow[ "ProjectWiseURN" ] = sURN;
                    newRow[ "FileName" ] = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_DOCUMENT_NAME, 0 );
                    // A document with no file name is reported as abstract.
                    if( string.IsNullOrEmpty( PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_DOCUMENT_NAME, 0 ) ) )
                        newRow[ "IsAbstract" ] = true;
                    else
                        newRow[ "IsAbstract" ] = false;

                    // IsActiveDocument is true when IS_OLD_VERSION reads 0.
                    newRow[ "IsActiveDocument" ] = ( PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_IS_OLD_VERSION, 0 ) == 0 );

                    string sFileName = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_DOCUMENT_NAME, 0 );
                    newRow[ "Description" ] = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_DESCR, 0 );
                    newRow[ "ProjectWiseDocumentVersion" ] = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_VERSION_STRING, 0 );
                    string sVersion = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_VERSION_STRING, 0 );
                    newRow[ "VersionSequence" ] = PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_VERSION_SEQUENCE, 0 );
                    int iVersionSeq = PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_VERSION_SEQUENCE, 0 );

                    int iWorkflowNumber = PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_WORKFLOW, 0 );
                    int iStateNumber = PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_STATE, 0 );
                    int iCreatorNumber = PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_CREATE_USER, 0 );
                    int iUpdateNumber = PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_UPDATE_USER, 0 );
                    int iFileUpdater = PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_UPDATE_USER_NO_FILE_TOUCH, 0 );

                    // Ids missing from the lookup lists leave their cells as DBNull and do not
                    // throw.
                    if( listWorkflowsById.ContainsKey( iWorkflowNumber ) )
                        newRow[ "Workflow" ] = listWorkflowsById[ iWorkflowNumber ];

                    if( listStatesById.ContainsKey( iStateNumber ) )
                        newRow[ "State" ] = listStatesById[ iStateNumber ];

                    if( listPWUsersById.ContainsKey( iCreatorNumber ) )
                        newRow[ "Creator" ] = listPWUsersById[ iCreatorNumber ].Name;

                    if( listPWUsersById.ContainsKey( iUpdateNumber ) )
                        newRow[ "Updater" ] = listPWUsersById[ iUpdateNumber ].Name;

                    if( listPWUsersById.ContainsKey( iFileUpdater ) )
                        newRow[ "FileUpdater" ] = listPWUsersById[ iFileUpdater ].Name;

                    // Outside fast mode each date gets a leading single quote. The import side
                    // trims that quote from audit dates.
                    newRow[ "CreateDate" ] = ( bFast ? string.Empty : "'" ) + PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_CREATE_TIME, 0 );
                    newRow[ "FileUpdateDate" ] = ( bFast ? string.Empty : "'" ) + PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_FILE_UPDATE_TIME, 0 );
                    newRow[ "UpdateDate" ] = ( bFast ? string.Empty : "'" ) + PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_UPDATE_TIME, 0 );
                    int iEnvTableId = 0;
                    int iObjTypeDoc = 0;
                    int iObjTypeProj = 0;
                    if( PWWrapper.aaApi_GetEnvTableInfoByProject( iCurrProjectId, ref iEnvTableId, ref iObjTypeDoc, ref iObjTypeProj ) )
                    {
                        int iColumnCount = 0;
                        string sTableNameToUse = string.Empty;

                        // The environment's name is also the attribute table's name. An unknown
                        // environment id leaves it empty, so no attribute rows are written.
                        if( listEnvironmentsById.ContainsKey( iEnvTableId ) )
                        {
                            sTableNameToUse = listEnvironmentsById[ iEnvTableId ];
                            newRow[ "Environment" ] = listEnvironmentsById[ iEnvTableId ];
                        }

                        int iNumRows = PWWrapper.aaApi_SelectLinkDataByObject( iObjTypeDoc, PWWrapper.ObjectTypeForLinkData.PW_OBJTYPE_FORLINK_DOCUMENT, iCurrProjectId, iCurrDocumentId, null, ref iColumnCount, null, PWWrapper.LinkDataSelectFlags.None );
                        if( iNumRows > 0 )
                        {
                            if( !string.IsNullOrEmpty( sTableNameToUse ) )
                            {
                                // The attribute table's columns are fixed by the first document
                                // that has link rows. Columns that later documents have and it did
                                // not are dropped.
                                if( !ds.Tables.Contains( sTableNameToUse ) )
                                {
                                    ds.Tables.Add( new DataTable( sTableNameToUse ) );
                                    ds.Tables[ sTableNameToUse ].Columns.Add( new DataColumn( "ProjectWisePath", typeof( string ) ) );
                                    ds.Tables[ sTableNameToUse ].Columns.Add( new DataColumn( "ProjectWiseDocumentVersion", typeof( string ) ) );
                                    ds.Tables[ sTableNameToUse ].Columns.Add( new DataColumn( "ProjectWiseDocumentName", typeof( string ) ) );
                                    ds.Tables[ sTableNameToUse ].Columns.Add( new DataColumn( "ProjectWiseDocumentGuid", typeof( string ) ) );
                                    ds.Tables[ sTableNameToUse ].Columns.Add( new DataColumn( "ReportDate", typeof( string ) ) );

                                    string sAdd = string.Empty;
                                    for( int iColumnsInx = 0; iColumnsInx < iColumnCount; iColumnsInx++ )
                                    {
                                        sAdd = PWWrapper.aaApi_GetLinkDataColumnStringProperty( PWWrapper.LinkDataProperty.PW_LINKDATA_PROP_COLUMN_NAME, iColumnsInx );

                                        if( !ds.Tables[ sTableNameToUse ].Columns.Contains( sAdd ) )
                                            ds.Tables[ sTableNameToUse ].Columns.Add( sAdd, typeof( string ) );
                                    }
                                }

                                // Each link-data row becomes one table row. Values are read by
                                // (row, column) from the selection just made, so no other select
                                // may run inside this loop.
                                for( int iRowsInx = 0; iRowsInx < iNumRows; iRowsInx++ )
                                {
                                    DataRow drLink = ds.Tables[ sTableNameToUse ].NewRow();
                                    drLink[ "ReportDate" ] = sReportDate;
                                    drLink[ "ProjectWisePath" ] = sProcessedPath;
                                    drLink[ "ProjectWiseDocumentVersion" ] = sVersion;
                                    drLink[ "ProjectWiseDocumentName" ] = sProcessedDocumentName;
                                    drLink[ "ProjectWiseDocumentGuid" ] = sGuidId;

                                    for( int iColumnsInx = 0; iColumnsInx < iColumnCount; iColumnsInx++ )
                                    {
                                        string sName = PWWrapper.aaApi_GetLinkDataColumnStringProperty( PWWrapper.LinkDataProperty.PW_LINKDATA_PROP_COLUMN_NAME, iColumnsInx );

                                        string sValue = PWWrapper.aaApi_GetLinkDataColumnValue( iRowsInx, iColumnsInx );

                                        // Columns with an empty name are skipped, as are names the
                                        // table does not have.
                                        if( sName.Length > 0 )
                                        {
                                            if( ds.Tables[ sTableNameToUse ].Columns.Contains( sName ) )
                                                drLink[ sName ] = sValue;
                                        }
                                    }

                                    ds.Tables[ sTableNameToUse ].Rows.Add( drLink );
                                }
                            }
                        }
                    }

                    if( bIncludeAuditTrail )
                    {
                        //
                        // Output audit trail
                        //
                        if( !ds.Tables.Contains( "AuditTrail" ) )
                        {
                            // The audit table and its columns are created once, by the first
                            // document that asks for an audit trail.
                            DataTable dataTableAudt = new DataTable( "AuditTrail" );
                            dataTableAudt.Columns.Add( new DataColumn( "ProjectWisePath", typeof( string ) ) );
                            dataTableAudt.Columns.Add( new DataColumn( "ProjectWiseDocumentVersion", typeof( string ) ) );
                            dataTableAudt.Columns.Add( new DataColumn( "ProjectWiseDocumentName", typeof( string ) ) );
                            dataTableAudt.Columns.Add( new DataColumn( "ProjectWiseDocumentGuid", typeof( string ) ) );

                            dataTableAudt.Columns.Add( new DataColumn( "ActionType", Type.GetType( "System.String" ) ) );
                            dataTableAudt.Columns.Add( new DataColumn( "ActionDate", Type.GetType( "System.String" ) ) );
                            dataTableAudt.Columns.Add( new DataColumn( "User", Type.GetType( "System.String" ) ) );
                            dataTableAudt.Columns.Add( new DataColumn( "Comments", Type.GetType( "System.String" ) ) );
                            dataTableAudt.Columns.Add( new DataColumn( "Info", Type.GetType( "System.String" ) ) );

                            dataTableAudt.Columns.Add( new DataColumn( "SaveItemName", Type.GetType( "System.String" ) ) );
                            dataTableAudt.Columns.Add( new DataColumn( "SaveItemDesc", Type.GetType( "System.String" ) ) );
                            dataTableAudt.Columns.Add( new DataColumn( "SaveUserName", Type.GetType( "System.String" ) ) );
                            dataTableAudt.Columns.Add( new DataColumn( "SaveUserDesc", Type.GetType( "System.String" ) ) );

                            dataTableAudt.Columns.Add( new DataColumn( "ReportDate", Type.GetType( "System.String" ) ) );
                            ds.Tables.Add( dataTableAudt );
                        }

                        if( ds.Tables.Contains( "AuditTrail" ) )
                        {
                            // The default query takes every audit row for this document's GUID
                            // from v_dms_audt_psexport, newest first. Export and Report create
                            // that view before calling here.
                            DataTable dtAudt = ds.Tables[ "AuditTrail" ];

                            // get the audit trail
                            string sqlAudt = string.Format( "select d.o_itemname,d.o_version,a.o_objtype,a.o_objguid,a.o_objno,a.o_action,a.o_userno,a.o_acttime,a.o_comments,a.o_numparam1,a.o_numparam2,a.o_textparam,a.o_guidparam,a.o_username,a.o_userdesc,a.o_itemdesc from v_dms_audt_psexport a,dms_doc d where a.o_objtype < 10000 and d.o_docguid = a.o_objguid AND d.o_docguid = '{0}' order by a.o_acttime desc", sGuidId );
                            // A start date alone keeps rows after it; a start and end keep rows
                            // strictly between them. An end date without a start falls back to the
                            // unfiltered query.
                            if( bAuditTrailDateValid && !bAuditTrailEndDateValid )
                            {
                                if( PWWrapper.aaApi_GetActiveDatasourceNativeType() == 5 ||
                                    PWWrapper.aaApi_GetActiveDatasourceNativeType() == 20 ||
                                    PWWrapper.aaApi_GetActiveDatasourceNativeType() == 1 )
                                {
                                    // The to_date branch uses month-first text with a matching
                                    // mask. Example: 5:06:07 in the morning is written as
                                    // "05:06:07" after the "MM/DD/YYYY" part.
                                    string sMonth3 = string.Format( "{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", auditTrailDate.Month, auditTrailDate.Day, auditTrailDate.Year, auditTrailDate.Hour, auditTrailDate.Minute, auditTrailDate.Second );
                                    sqlAudt = string.Format( "select d.o_itemname,d.o_version,a.o_objtype,a.o_objguid,a.o_objno,a.o_action,a.o_userno,a.o_acttime,a.o_comments,a.o_numparam1,a.o_numparam2,a.o_textparam,a.o_guidparam,a.o_username,a.o_userdesc,a.o_itemdesc from v_dms_audt_psexport a,dms_doc d where a.o_objtype < 10000 and d.o_docguid = a.o_objguid AND d.o_docguid = '{0}' AND a.o_acttime > to_date('{1}', 'MM/DD/YYYY HH24:MI:SS') order by a.o_acttime desc", sGuidId, sMonth3 );
                                    if( !PWWrapper.aaApi_ExecuteSqlStatement( sqlAudt ) )
                                        BPSUtilities.WriteLog( string.Format( "SQL statement failed: {0}", sqlAudt ) );
                                }
                                else
                                {
                                    // "{2:d4}-{0:d2}-{1:d2}" reorders the arguments so year, month
                                    // and day come out year-first for convert(datetime, ...).
                                    string sMonth3 = string.Format( "{2:d4}-{0:d2}-{1:d2} {3:d2}:{4:d2}:{5:d2}", auditTrailDate.Month, auditTrailDate.Day, auditTrailDate.Year, auditTrailDate.Hour, auditTrailDate.Minute, auditTrailDate.Second );
                                    sqlAudt = string.Format( "select d.o_itemname,d.o_version,a.o_objtype,a.o_objguid,a.o_objno,a.o_action,a.o_userno,a.o_acttime,a.o_comments,a.o_numparam1,a.o_numparam2,a.o_textparam,a.o_guidparam,a.o_username,a.o_userdesc,a.o_itemdesc from v_dms_audt_psexport a,dms_doc d where a.o_objtype < 10000 and d.o_docguid = a.o_objguid AND d.o_docguid = '{0}' AND a.o_acttime > convert(datetime, '{1}') order by a.o_acttime desc", sGuidId, sMonth3 );
                                    if( !PWWrapper.aaApi_ExecuteSqlStatement( sqlAudt ) )
                                        BPSUtilities.WriteLog( string.Format( "SQL statement failed: {0}", sqlAudt ) );
                                }
                            }
                            else if( bAuditTrailDateValid & bAuditTrailEndDateValid )
                            {
                                if( PWWrapper.aaApi_GetActiveDatasourceNativeType() == 5 ||
                                    PWWrapper.aaApi_GetActiveDatasourceNativeType() == 20 ||
                                    PWWrapper.aaApi_GetActiveDatasourceNativeType() == 1 )
                                {
                                    string sMonth3 = string.Format( "{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", auditTrailDate.Month, auditTrailDate.Day, auditTrailDate.Year, auditTrailDate.Hour, auditTrailDate.Minute, auditTrailDate.Second );
                                    string sMonthEnd2 = string.Format( "{0:d2}/{1:d2}/{2:d4} {3:d2}:{4:d2}:{5:d2}", auditTrailEndDate.Month, auditTrailEndDate.Day, auditTrailEndDate.Year, auditTrailEndDate.Hour, auditTrailEndDate.Minute, auditTrailEndDate.Second );
                                    sqlAudt = string.Format( "select d.o_itemname,d.o_version,a.o_objtype,a.o_objguid,a.o_objno,a.o_action,a.o_userno,a.o_acttime,a.o_comments,a.o_numparam1,a.o_numparam2,a.o_textparam,a.o_guidparam,a.o_username,a.o_userdesc,a.o_itemdesc from v_dms_audt_psexport a,dms_doc d where a.o_objtype < 10000 and d.o_docguid = a.o_objguid AND d.o_docguid = '{0}' AND a.o_acttime > to_date('{1}', 'MM/DD/YYYY HH24:MI:SS') AND a.o_acttime < to_date('{2}', 'MM/DD/YYYY HH24:MI:SS') order by a.o_acttime desc", sGuidId, sMonth3, sMonthEnd2 );
                                    if( !PWWrapper.aaApi_ExecuteSqlStatement( sqlAudt ) )
                                        BPSUtilities.WriteLog( string.Format( "SQL statement failed: {0}", sqlAudt ) );
                                }
                                else
                                {
                                    string sMonth3 = string.Format( "{2:d4}-{0:d2}-{1:d2} {3:d2}:{4:d2}:{5:d2}", auditTrailDate.Month, auditTrailDate.Day, auditTrailDate.Year, auditTrailDate.Hour, auditTrailDate.Minute, auditTrailDate.Second );
                                    string sMonthEnd2 = string.Format( "{2:d4}-{0:d2}-{1:d2} {3:d2}:{4:d2}:{5:d2}", auditTrailEndDate.Month, auditTrailEndDate.Day, auditTrailEndDate.Year, auditTrailEndDate.Hour, auditTrailEndDate.Minute, auditTrailEndDate.Second );
                                    sqlAudt = string.Format( "select d.o_itemname,d.o_version,a.o_objtype,a.o_objguid,a.o_objno,a.o_action,a.o_userno,a.o_acttime,a.o_comments,a.o_numparam1,a.o_numparam2,a.o_textparam,a.o_guidparam,a.o_username,a.o_userdesc,a.o_itemdesc from v_dms_audt_psexport a,dms_doc d where a.o_objtype < 10000 and d.o_docguid = a.o_objguid AND d.o_docguid = '{0}' AND a.o_acttime > convert(datetime, '{1}') AND a.o_acttime < convert(datetime, '{2}') order by a.o_acttime desc", sGuidId, sMonth3, sMonthEnd2 );
                                    if( !PWWrapper.aaApi_ExecuteSqlStatement( sqlAudt ) )
                                        BPSUtilities.WriteLog( string.Format( "SQL statement failed: {0}", sqlAudt ) );
                                }
                            }

                            // The (int) casts below need integer columns. Any other type throws
                            // InvalidCastException, which the catch logs, and it stops the rest of
                            // this document's audit rows.
                            DataTable dtAudt2 = PWWrapper.CreateDataTableFromSQLSelect( sqlAudt, "AuditTrail" );
                            if( dtAudt2.Rows.Count > 0 )
                            {
                                try
                                {
                                    foreach( DataRow dr3 in dtAudt2.Rows )
                                    {
                                        DataRow dr = dtAudt.NewRow();
                                        dr[ "ReportDate" ] = sReportDate;
                                        dr[ "ProjectWisePath" ] = sProcessedPath;
                                        dr[ "ProjectWiseDocumentVersion" ] = sVersion;
                                        dr[ "ProjectWiseDocumentName" ] = sProcessedDocumentName;
                                        dr[ "ProjectWiseDocumentGuid" ] = sGuidId;
                                        dr[ "SaveItemName" ] = dr3[ "o_itemname" ].ToString();
                                        dr[ "SaveItemDesc" ] = dr3[ "o_itemdesc" ].ToString();
                                        dr[ "SaveUserName" ] = dr3[ "o_username" ].ToString();
                                        dr[ "SaveUserDesc" ] = dr3[ "o_userdesc" ].ToString();
                                        // Action codes become names through GetAuditTrailAction,
                                        // and the import side maps them back.
                                        dr[ "ActionType" ] = GetAuditTrailAction( ( int )dr3[ "o_action" ] );
                                        DateTime dtAudtTrl = DateTime.Now;
                                        // A time that does not parse leaves ActionDate empty; one
                                        // that parses is written year-first, with a leading quote
                                        // outside fast mode.
                                        if( DateTime.TryParse( dr3[ "o_acttime" ].ToString(), out dtAudtTrl ) )
                                            dr[ "ActionDate" ] = ( bFast ? string.Empty: "'" ) + dtAudtTrl.ToString( "yyyy-MM-dd HH:mm:ss" );
                                        if( listPWUsersById.ContainsKey( ( int )dr3[ "o_userno" ] ) )
                                        {
                                            dr[ "User" ] = listPWUsersById[ ( int )dr3[ "o_userno" ] ].Name;
                                        }
                                        dr[ "Comments" ] = dr3[ "o_comments" ];
                                        // The Info text depends on the action code, and for each
                                        // code it is the inverse of the import side's parsing.
                                        // State changes become "Old --> New" only when both state
                                        // ids are known.
                                        if( ( int )dr3[ "o_action" ] == 1012 /* Changed State */ )
                                        {
                                            if( listStatesById.ContainsKey( ( int )dr3[ "o_numparam1" ] ) && listStatesById.ContainsKey( ( int )dr3[ "o_numparam2" ] ) )
                                            {
                                                dr[ "Info" ] = string.Format( "{0} --> {1}", listStatesById[ ( int )dr3[ "o_numparam1" ] ], listStatesById[ ( int )dr3[ "o_numparam2" ] ] );
                                            }
                                        }
                                        else if( ( int )dr3[ "o_action" ] == 1001 /* Created */ )
                                        {
                                            try
                                            {
                                                // A "Created" row with a folder GUID is shown as the
                                                // folder's path. A GUID that does not parse only
                                                // reaches debug output and leaves Info empty.
                                                if( !string.IsNullOrEmpty( dr3[ "o_guidparam" ].ToString() ) )
                                                {
                                                    Guid gFolder = new Guid( dr3[ "o_guidparam" ].ToString() );
                                                    if( 1 == PWWrapper.aaApi_GUIDSelectProject( ref gFolder ) )
                                                    {
                                                        dr[ "Info" ] = string.Format( "In folder '{0}'", PWWrapper.GetProjectNamePath2( PWWrapper.aaApi_GetProjectId( 0 ) ) );
                                                    }
                                                }
                                            }
                                            catch( Exception x )
                                            {
                                                System.Diagnostics.Debug.WriteLine( string.Format( "Error: {0}\n{1}", x.Message, x.StackTrace ) );
                                            }
                                        }
                                        else if( ( int )dr3[ "o_action" ] == 1007 /* Checked In */ )
                                        {
                                            // This single numeric parameter value is written as
                                            // "File not changed"; any other value leaves Info
                                            // empty.
                                            if( ( int )dr3[ "o_numparam1" ] == 268435472 )
                                                dr[ "Info" ] = "File not changed";
                                        }
                                        else if( ( int )dr3[ "o_action" ] == 1003 /* Attribute Update */ )
                                        {
                                            // Parameter 2 values 1, 2 and 3 become the sheet texts
                                            // that the import side turns back into numbers.
                                            if( ( int )dr3[ "o_numparam2" ] == 1 )
                                            {
                                                dr[ "Info" ] = "New sheet";
                                            }
                                            else if( ( int )dr3[ "o_numparam2" ] == 2 )
                                            {
                                                dr[ "Info" ] = "Sheet modified";
                                            }
                                            else if( ( int )dr3[ "o_numparam2" ] == 3 )
                                            {
                                                dr[ "Info" ] = "Sheet deleted";
                                            }
                                        }
                                        else
                                            dr[ "Info" ] = dr3[ "o_textparam" ];
                                        dtAudt.Rows.Add( dr );
                                    }
                                }
                                catch( Exception x )
                                {
                                    BPSUtilities.WriteLog( "Error: {0}\n{1}", x.Message, x.StackTrace );
                                }
                            }
                        }
                    }

                    // The row is added after the attribute and audit rows, so a primary-key clash
                    // throws only here.
                    ds.Tables[ "General" ].Rows.Add( newRow );
                }

                return true;
            }
            catch( Exception x )
            {
                // Any exception, such as a missing folder path key or a duplicate key, is printed
                // and turns into false.
                Console.WriteLine( x.Message );
            }

            return false;
        }

        /// <summary>
        /// Export's version of the metadata writer: it adds one "General" row, attribute rows and
        /// audit rows for a document, including the columns ImportFromSpreadsheet reads back. It
        /// differs from the report version in using "Name", writing FileSystemPath, always
        /// including the audit trail, never filtering by date and never prefixing quotes.
        /// sTargetFileNameToUse can be rewritten so that an old version goes to its own file name.
        /// </summary>
        public static bool WriteAttributesToDataset( int iCurrProjectId, int iCurrDocumentId, ref DataSet ds, ref string sTargetFileNameToUse, SortedList<int, string> slProjectsWithProjectWiseFolderPaths, SortedList<int, string> slProjectsToFilePaths, SortedList<int, PWWrapper.ProjectWiseUser> listPWUsersById, SortedList<int, string> listWorkflowsById, SortedList<int, string> listStatesById, SortedList<int, string> listEnvironmentsById, bool bIsAbstract )
        {
            try
            {
                DataRow newRow = ds.Tables[ "General" ].NewRow();

                // The folder path must already be in the list; a missing key throws and the method
                // returns false.
                string sProjectPathToUse = slProjectsWithProjectWiseFolderPaths[ iCurrProjectId ];

                if( 1 == PWWrapper.aaApi_SelectDocument( iCurrProjectId, iCurrDocumentId ) )
                {
                    string sPWPath = sProjectPathToUse.TrimEnd( "\\".ToCharArray() ) + "\\" + PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_ITEMNAME, 0 );
                    newRow[ "ProjectWisePath" ] = sPWPath;
                    newRow[ "Name" ] = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_ITEMNAME, 0 );
                    newRow[ "FileName" ] = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_DOCUMENT_NAME, 0 );
                    newRow[ "IsAbstract" ] = bIsAbstract;

                    string sFileName = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_DOCUMENT_NAME, 0 );
                    newRow[ "Description" ] = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_DESCR, 0 );
                    newRow[ "ProjectWiseDocumentVersion" ] = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_VERSION_STRING, 0 );
                    string sVersion = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_VERSION_STRING, 0 );
                    newRow[ "VersionSequence" ] = PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_VERSION_SEQUENCE, 0 );
                    int iVersionSeq = PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_VERSION_SEQUENCE, 0 );
                    newRow["IsActiveDocument"] = (PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.PW_DOC_PROP_IS_OLD_VERSION, 0) == 0);

                    // The three ifs without braces nest into a single condition: an old version,
                    // with a file name, in a folder that has a local path.
                    if( PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_IS_OLD_VERSION, 0 ) != 0 )
                    if( !string.IsNullOrEmpty(sFileName))
                    if( slProjectsToFilePaths.ContainsKey(iCurrProjectId))
                    {
                        string sRootPath4File = slProjectsToFilePaths[ iCurrProjectId ];
                        string sExtension = Path.GetExtension( sFileName );
                        string sBasename = Path.GetFileNameWithoutExtension( sFileName );
                        // Old versions get the version sequence as six digits before the
                        // extension, so they do not overwrite the current file. Example:
                        // "plan.pdf" with sequence 3 becomes "<folder>\plan.000003.pdf".
                        string sCombinedPath = sRootPath4File.TrimEnd( "\\".ToCharArray() ) + "\\" + sBasename + "." + iVersionSeq.ToString( "D6" ) + sExtension;

                        sTargetFileNameToUse = sCombinedPath;
                    }

                    // Abstract documents get no FileSystemPath, and an empty path is what makes
                    // ImportFromSpreadsheet treat a row as abstract.
                    if( !bIsAbstract )
                        newRow[ "FileSystemPath" ] = sTargetFileNameToUse;

                    int iWorkflowNumber = PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_WORKFLOW, 0 );
                    int iStateNumber = PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_STATE, 0 );
                    int iCreatorNumber = PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_CREATE_USER, 0 );
                    int iUpdateNumber = PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_UPDATE_USER, 0 );
                    int iFileUpdater = PWWrapper.aaApi_GetDocumentNumericProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_UPDATE_USER_NO_FILE_TOUCH, 0 );

                    if( listWorkflowsById.ContainsKey( iWorkflowNumber ) )
                        newRow[ "Workflow" ] = listWorkflowsById[ iWorkflowNumber ];

                    if( listStatesById.ContainsKey( iStateNumber ) )
                        newRow[ "State" ] = listStatesById[ iStateNumber ];

                    if( listPWUsersById.ContainsKey( iCreatorNumber ) )
                        newRow[ "Creator" ] = listPWUsersById[ iCreatorNumber ].Name;

                    if( listPWUsersById.ContainsKey( iUpdateNumber ) )
                        newRow[ "Updater" ] = listPWUsersById[ iUpdateNumber ].Name;

                    if( listPWUsersById.ContainsKey( iFileUpdater ) )
                        newRow[ "FileUpdater" ] = listPWUsersById[ iFileUpdater ].Name;

                    newRow[ "CreateDate" ] = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_CREATE_TIME, 0 );
                    newRow[ "FileUpdateDate" ] = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_FILE_UPDATE_TIME, 0 );
                    newRow[ "UpdateDate" ] = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_UPDATE_TIME, 0 );
                    int iEnvTableId = 0;
                    int iObjTypeDoc = 0;
                    int iObjTypeProj = 0;
                    // The attribute table's columns are fixed by the first document that has link
                    // rows; values in columns the table lacks are dropped.
                    if( PWWrapper.aaApi_GetEnvTableInfoByProject( iCurrProjectId, ref iEnvTableId, ref iObjTypeDoc, ref iObjTypeProj ) )
                    {
                        int iColumnCount = 0;
                        string sTableNameToUse = string.Empty;

                        if( listEnvironmentsById.ContainsKey( iEnvTableId ) )
                        {
                            sTableNameToUse = listEnvironmentsById[ iEnvTableId ];
                            newRow[ "Environment" ] = listEnvironmentsById[ iEnvTableId ];
                        }

                        int iNumRows = PWWrapper.aaApi_SelectLinkDataByObject( iObjTypeDoc, PWWrapper.ObjectTypeForLinkData.PW_OBJTYPE_FORLINK_DOCUMENT, iCurrProjectId, iCurrDocumentId, null, ref iColumnCount, null, PWWrapper.LinkDataSelectFlags.None );
                        if( iNumRows > 0 )
                        {
                            if( !string.IsNullOrEmpty( sTableNameToUse ) )
                            {
                                // Here the key columns are only path and version, which is the
                                // pair ImportFromSpreadsheet filters attribute sheets on.
                                if( !ds.Tables.Contains( sTableNameToUse ) )
                                {
                                    ds.Tables.Add( new DataTable( sTableNameToUse ) );
                                    ds.Tables[ sTableNameToUse ].Columns.Add( new DataColumn( "ProjectWisePath", typeof( string ) ) );
                                    ds.Tables[ sTableNameToUse ].Columns.Add( new DataColumn( "ProjectWiseDocumentVersion", typeof( string ) ) );

                                    string sAdd = string.Empty;
                                    for( int iColumnsInx = 0; iColumnsInx < iColumnCount; iColumnsInx++ )
                                    {
                                        sAdd = PWWrapper.aaApi_GetLinkDataColumnStringProperty( PWWrapper.LinkDataProperty.PW_LINKDATA_PROP_COLUMN_NAME, iColumnsInx );

                                        if( !ds.Tables[ sTableNameToUse ].Columns.Contains( sAdd ) )
                                            ds.Tables[ sTableNameToUse ].Columns.Add( sAdd, typeof( string ) );
                                    }
                                }

                                for( int iRowsInx = 0; iRowsInx < iNumRows; iRowsInx++ )
                                {
                                    DataRow drLink = ds.Tables[ sTableNameToUse ].NewRow();
                                    drLink[ "ProjectWisePath" ] = sPWPath;
                                    drLink[ "ProjectWiseDocumentVersion" ] = sVersion;

                                    for( int iColumnsInx = 0; iColumnsInx < iColumnCount; iColumnsInx++ )
                                    {
                                        string sName = PWWrapper.aaApi_GetLinkDataColumnStringProperty( PWWrapper.LinkDataProperty.PW_LINKDATA_PROP_COLUMN_NAME, iColumnsInx );

                                        string sValue = PWWrapper.aaApi_GetLinkDataColumnValue( iRowsInx, iColumnsInx );

                                        if( sName.Length > 0 )
                                        {
                                            if( ds.Tables[ sTableNameToUse ].Columns.Contains( sName ) )
                                                drLink[ sName ] = sValue;
                                        }
                                    }

                                    ds.Tables[ sTableNameToUse ].Rows.Add( drLink );
                                }
                            }
                        }
                    }

                    //
                    // Output audit trail
                    //
                    if( !ds.Tables.Contains( "AuditTrail" ) )
                    {
                        // Created once for the whole export; every document appends to it, whether
                        // or not it has audit rows.
                        DataTable dataTableAudt = new DataTable( "AuditTrail" );
                        dataTableAudt.Columns.Add( new DataColumn( "ProjectWisePath", typeof( string ) ) );
                        dataTableAudt.Columns.Add( new DataColumn( "ProjectWiseDocumentVersion", typeof( string ) ) );

                        dataTableAudt.Columns.Add( new DataColumn( "ActionType", Type.GetType( "System.String" ) ) );
                        dataTableAudt.Columns.Add( new DataColumn( "ActionDate", Type.GetType( "System.String" ) ) );
                        dataTableAudt.Columns.Add( new DataColumn( "User", Type.GetType( "System.String" ) ) );
                        dataTableAudt.Columns.Add( new DataColumn( "Comments", Type.GetType( "System.String" ) ) );
                        dataTableAudt.Columns.Add( new DataColumn( "Info", Type.GetType( "System.String" ) ) );

                        dataTableAudt.Columns.Add( new DataColumn( "SaveItemName", Type.GetType( "System.String" ) ) );
                        dataTableAudt.Columns.Add( new DataColumn( "SaveItemDesc", Type.GetType( "System.String" ) ) );
                        dataTableAudt.Columns.Add( new DataColumn( "SaveUserName", Type.GetType( "System.String" ) ) );
                        dataTableAudt.Columns.Add( new DataColumn( "SaveUserDesc", Type.GetType( "System.String" ) ) );
                        ds.Tables.Add( dataTableAudt );
                    }

                    if( ds.Tables.Contains( "AuditTrail" ) )
                    {
                        DataTable dtAudt = ds.Tables[ "AuditTrail" ];

                        // get the audit trail
                        string sGuidId = PWWrapper.GetGuidStringFromIds( iCurrProjectId, iCurrDocumentId );
                        // No date filter is applied: every audit row for the document GUID is
                        // read, newest first, from the view Export created.
                        string sqlAudt = string.Format( "select d.o_itemname,d.o_version,a.o_objtype,a.o_objguid,a.o_objno,a.o_action,a.o_userno,a.o_acttime,a.o_comments,a.o_numparam1,a.o_numparam2,a.o_textparam,a.o_guidparam,a.o_username,a.o_userdesc,a.o_itemdesc from v_dms_audt_psexport a,dms_doc d where a.o_objtype < 10000 and d.o_docguid = a.o_objguid AND d.o_docguid = '{0}' order by a.o_acttime desc", sGuidId );

                        // The (int) casts below need integer columns; a cast failure ends this
                        // document's audit rows through the catch.
                        DataTable dtAudt2 = PWWrapper.CreateDataTableFromSQLSelect( sqlAudt, "AuditTrail" );
                        if( dtAudt2.Rows.Count > 0 )
                        {
                            try
                            {
                                foreach( DataRow dr3 in dtAudt2.Rows )
                                {
                                    DataRow dr = dtAudt.NewRow();
                                    dr[ "ProjectWisePath" ] = sPWPath;
                                    dr[ "ProjectWiseDocumentVersion" ] = sVersion;
                                    dr[ "SaveItemName" ] = dr3[ "o_itemname" ].ToString();
                                    dr[ "SaveItemDesc" ] = dr3[ "o_itemdesc" ].ToString();
                                    dr[ "SaveUserName" ] = dr3[ "o_username" ].ToString();
                                    dr[ "SaveUserDesc" ] = dr3[ "o_userdesc" ].ToString();
                                    dr[ "ActionType" ] = GetAuditTrailAction( ( int )dr3[ "o_action" ] );
                                    DateTime dtAudtTrl = DateTime.Now;
                                    if( DateTime.TryParse( dr3[ "o_acttime" ].ToString(), out dtAudtTrl ) )
                                        dr[ "ActionDate" ] = dtAudtTrl.ToString( "yyyy-MM-dd HH:mm:ss" );
                                    if( listPWUsersById.ContainsKey( ( int )dr3[ "o_userno" ] ) )
                                    {
                                        dr[ "User" ] = listPWUsersById[ ( int )dr3[ "o_userno" ] ].Name;
                                    }
                                    dr[ "Comments" ] = dr3[ "o_comments" ];
                                    if( ( int )dr3[ "o_action" ] == 1012 /* Changed State */ )
                                    {
                                        if( listStatesById.ContainsKey( ( int )dr3[ "o_numparam1" ] ) && listStatesById.ContainsKey( ( int )dr3[ "o_numparam2" ] ) )
                                        {
                                            dr[ "Info" ] = string.Format( "{0} --> {1}", listStatesById[ ( int )dr3[ "o_numparam1" ] ], listStatesById[ ( int )dr3[ "o_numparam2" ] ] );
                                        }
                                    }
                                    else if( ( int )dr3[ "o_action" ] == 1001 /* Created */ )
                                    {
                                        try
                                        {
                                            // An empty or invalid GUID throws FormatException. The
                                            // catch logs it, and the row is still added with Info
                                            // left empty.
                                            Guid gFolder = new Guid( dr3[ "o_guidparam" ].ToString() );
                                            if( 1 == PWWrapper.aaApi_GUIDSelectProject( ref gFolder ) )
                                            {
                                                dr[ "Info" ] = string.Format( "In folder '{0}'", PWWrapper.GetProjectNamePath2( PWWrapper.aaApi_GetProjectId( 0 ) ) );
                                            }
                                        }
                                        catch( Exception x )
                                        {
                                            BPSUtilities.WriteLog( "Error: {0}\n{1}", x.Message, x.StackTrace );
                                        }
                                    }
                                    else if( ( int )dr3[ "o_action" ] == 1007 /* Checked In */ )
                                    {
                                        if( ( int )dr3[ "o_numparam1" ] == 268435472 )
                                            dr[ "Info" ] = "File not changed";
                                    }
                                    else if( ( int )dr3[ "o_action" ] == 1003 /* Attribute Update */ )
                                    {
                                        if( ( int )dr3[ "o_numparam2" ] == 1 )
                                        {
                                            dr[ "Info" ] = "New sheet";
                                        }
                                        else if( ( int )dr3[ "o_numparam2" ] == 2 )
                                        {
                                            dr[ "Info" ] = "Sheet modified";
                                        }
                                        else if( ( int )dr3[ "o_numparam2" ] == 3 )
                                        {
                                            dr[ "Info" ] = "Sheet deleted";
                                        }
                                    }
                                    else
                                        dr[ "Info" ] = dr3[ "o_textparam" ];
                                    dtAudt.Rows.Add( dr );
                                }
                            }
                            catch( Exception x )
                            {
                                BPSUtilities.WriteLog( "Error: {0}\n{1}", x.Message, x.StackTrace );
                            }
                        }
                    }

                    ds.Tables[ "General" ].Rows.Add( newRow );
                }

                return true;
            }
            catch( Exception x )
            {
                Console.WriteLine( x.Message );
            }

            return false;
        }

        /// <summary>
        /// Writes one document's general properties and link-data rows to the XML file sXMLFile.
        /// The root "Document" element carries the local file name, ids, datasource name and, when
        /// it can be found, the '/'-separated project path. Under it go a "General" element with
        /// eight named values and one "Custom" element per link-data row. It returns false only on
        /// an exception, which reaches debug output alone. If the document cannot be selected, the
        /// file still holds the root element with its attributes.
        /// </summary>
        public static bool WriteAttributesToXML( int iProjectNo, int iDocumentNo, string sXMLFile, string sCopiedOutFile, string sDatasourceName )
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml( "<Document></Document>" );

                doc.DocumentElement.SetAttribute( "LocalFile", sCopiedOutFile );
                doc.DocumentElement.SetAttribute( "ProjectNumber", string.Format( "{0}", iProjectNo ) );
                doc.DocumentElement.SetAttribute( "DocumentNumber", string.Format( "{0}", iDocumentNo ) );
                doc.DocumentElement.SetAttribute( "DatasourceName", sDatasourceName );

                StringBuilder sbProjectPath = new StringBuilder( 2048 );
                // The 2048 passed with the buffer matches its capacity. If the call fails, the
                // ProjectPath attribute is left out.
                if( PWWrapper.aaApi_GetProjectNamePath( iProjectNo, false, '/', sbProjectPath, 2048 ) )
                {
                    doc.DocumentElement.SetAttribute( "ProjectPath", sbProjectPath.ToString() );
                }

                //
                // Set the document properties...
                //
                if( 1 == PWWrapper.aaApi_SelectDocument( iProjectNo, iDocumentNo ) )
                {
                    XmlElement generalElement = doc.CreateElement( "General" );
                    AddSubNode( ref generalElement, "GeneralAttribute", "Name", "DocumentName", PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_ITEMNAME, 0 ) );
                    AddSubNode( ref generalElement, "GeneralAttribute", "Name", "Description", PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_DESCR, 0 ) );
                    AddSubNode( ref generalElement, "GeneralAttribute", "Name", "FileName", PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_DOCUMENT_NAME, 0 ) );
                    AddSubNode( ref generalElement, "GeneralAttribute", "Name", "Version", PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_VERSION_STRING, 0 ) );

                    AddSubNode( ref generalElement, "GeneralAttribute", "Name", "CreateTime", PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_CREATE_TIME, 0 ) );
                    // DMSDate is filled from the document's lock date property.
                    AddSubNode( ref generalElement, "GeneralAttribute", "Name", "DMSDate", PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_LOCK_DATE, 0 ) );
                    AddSubNode( ref generalElement, "GeneralAttribute", "Name", "FileUpdateTime", PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_FILE_UPDATE_TIME, 0 ) );
                    AddSubNode( ref generalElement, "GeneralAttribute", "Name", "UpdateTime", PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_UPDATE_TIME, 0 ) );
                    doc.DocumentElement.AppendChild( generalElement );

                    int iEnvTableId = 0;
                    int iObjTypeDoc = 0;
                    int iObjTypeProj = 0;
                    if( PWWrapper.aaApi_GetEnvTableInfoByProject( iProjectNo, ref iEnvTableId, ref iObjTypeDoc, ref iObjTypeProj ) )
                    {
                        int iColumnCount = 0;
                        int iNumRows = PWWrapper.aaApi_SelectLinkDataByObject( iObjTypeDoc, PWWrapper.ObjectTypeForLinkData.PW_OBJTYPE_FORLINK_DOCUMENT, iProjectNo, iDocumentNo, null, ref iColumnCount, null, PWWrapper.LinkDataSelectFlags.None );

                        // Values are read by (row, column) from the link-data selection just made.
                        // Each row becomes one "Custom" element, and columns with empty names are
                        // skipped.
                        for( int iRowsInx = 0; iRowsInx < iNumRows; iRowsInx++ )
                        {
                            XmlElement attrElement = doc.CreateElement( "Custom" );

                            for( int iColumnsInx = 0; iColumnsInx < iColumnCount; iColumnsInx++ )
                            {
                                string sName = PWWrapper.aaApi_GetLinkDataColumnStringProperty( PWWrapper.LinkDataProperty.PW_LINKDATA_PROP_COLUMN_NAME, iColumnsInx );

                                string sValue = PWWrapper.aaApi_GetLinkDataColumnValue( iRowsInx, iColumnsInx );

                                if( sName.Length > 0 )
                                {
                                    AddSubNode( ref attrElement, "CustomAttribute", "Name", sName, sValue );
                                }
                            }

                            doc.DocumentElement.AppendChild( attrElement );
                        }
                    }
                }

                // Save overwrites any existing file at sXMLFile.
                doc.Save( sXMLFile );

                return true;
            }
            catch( Exception x )
            {
                System.Diagnostics.Debug.WriteLine( x.Message );
            }

            return false;
        }

        /// <summary>
        /// Maps a numeric audit action to the text the export sheets use. Codes 1010 and 1011 both
        /// become "Copied Out", so after a round trip through GetAuditTrailActionId both come back
        /// as 1010. An unlisted code returns its number as text, which the reverse map turns into
        /// 0.
        /// </summary>
        private static string GetAuditTrailAction( int action )
        {
            switch( action )
            {
                case 1001: return "Created";
                case 1002: return "Modified";
                case 1003: return "Attribute Update";
                case 1004: return "Added File";
                case 1005: return "Removed File";
                case 1006: return "Replaced File";
                case 1007: return "Checked In";
                case 1008: return "Viewed";
                case 1009: return "Checked Out";
                case 1010: return "Copied Out";
                case 1011: return "Copied Out";
                case 1012: return "Changed State";
                case 1013: return "Set Final Status";
                case 1014: return "Removed Final Status";
                case 1015: return "Versioned";
                case 1016: return "Moved";
                case 1017: return "Copied";
                case 1018: return "Changed Security";
                case 1019: return "Redlined";
                case 1020: return "Deleted";
                case 1021: return "Exported";
                case 1022: return "Freed";
                case 1023: return "Extracted";
                case 1024: return "Distributed";
                case -671: return "Connection Count";
                case 3001: return "Logged In";
                case 3002: return "Logged Out";
            }

            return action.ToString();
        }

        /// <summary>
        /// Reverse of GetAuditTrailAction for the import side. The match is exact and
        /// case-sensitive, and any other text gives 0.
        /// </summary>
        private static int GetAuditTrailActionId( string sActionName )
        {
            switch( sActionName )
            {
                case "Created": return 1001;
                case "Modified": return 1002;
                case "Attribute Update": return 1003;
                case "Added File": return 1004;
                case "Removed File": return 1005;
                case "Replaced File": return 1006;
                case "Checked In": return 1007;
                case "Viewed": return 1008;
                case "Checked Out": return 1009;
                case "Copied Out": return 1010;
                case "Changed State": return 1012;
                case "Set Final Status": return 1013;
                case "Removed Final Status": return 1014;
                case "Versioned": return 1015;
                case "Moved": return 1016;
                case "Copied": return 1017;
                case "Changed Security": return 1018;
                case "Redlined": return 1019;
                case "Deleted": return 1020;
                case "Exported": return 1021;
                case "Freed": return 1022;
                case "Extracted": return 1023;
                case "Distributed": return 1024;
                case "Connection Count": return -671;
                case "Logged In": return 3001;
                case "Logged Out": return 3002;
            }

            return 0;
        }

        /// <summary>
        /// Copies repository documents into sMonitoredFolder and returns the ones it copied out,
        /// plus abstract ones. Documents come from a saved search when sSearchName is given,
        /// otherwise from the folder that sProjectWisePath resolves to. Each document gets a local
        /// path and is copied when it is missing on disk or its time differs from the repository's;
        /// copies get the repository's time. With bExportMetadata a workbook is written, and with
        /// delete processing local files no document matched are deleted.
        /// </summary>
        public static List<CommonTypes.ProjectWiseDocument> Export( string sMonitoredFolder, string sProjectWisePath, string sSearchName, bool bUseDMSFolders, int iNumberOfSearches, bool bDoDeleteProcessing, bool bExportMetadata, bool bExportVersions, string sOutputMetatdataFileName, bool bSearchSubfolders, bool bUseUTC )
        {
            List<CommonTypes.ProjectWiseDocument> lstRet = new List<CommonTypes.ProjectWiseDocument>();

            // The disk listing ignores case; later existence checks and delete processing match
            // paths through it.
            Dictionary<string, FileCountAndSize> dictFolders = new Dictionary<string, FileCountAndSize>( StringComparer.CurrentCultureIgnoreCase );
            Dictionary<string, FileSizeAndDate> dict = new Dictionary<string, FileSizeAndDate>( StringComparer.CurrentCultureIgnoreCase );
            
            try
            {
                BPSUtilities.WriteLog( "Searching '{0}'...", sMonitoredFolder );

                // The folder is created first so that listing it works on a first run.
                Directory.CreateDirectory( sMonitoredFolder );
                Win32FileIOImport.ListLongDirectoriesAndFiles( sMonitoredFolder, "*", ref dictFolders, ref dict );

                BPSUtilities.WriteLog( "Found {0} files in folder '{1}'", dict.Count, sMonitoredFolder );

                SortedList<int, string> dictProjectWisePathSeenFromPW = new SortedList<int, string>();
                SortedList<int, string> slProjectsWithProjectWiseFolderPaths = new SortedList<int, string>();

                //
                //  Check for settings (Audit Trail Location)
                //
                StringBuilder sbAuditTrailLocation = new StringBuilder( 256 );
                // The audit trail location setting is read into this buffer; its length, not the
                // call's return value, decides what comes next.
                int isbAudtTrlLocCap = sbAuditTrailLocation.Capacity;
                if( PWWrapper.aaApi_GetStringSetting( PWWrapper.DatasourceGenericSettings.PW_DSGENERICSET_AUDTTRL_LOC, sbAuditTrailLocation, ref isbAudtTrlLocCap ) )
                {
                }

                // The audit view starts as dms_audt alone. When a location is set and "select
                // count(*)" on it returns one cell, that table is added with union.
                string sql = "create view v_dms_audt_psexport as select * from dms_audt";
                if( sbAuditTrailLocation.Length > 0 )
                {
                    DataTable dtOldAuditTrails = PWWrapper.CreateDataTableFromSQLSelect( string.Format( "select count(*) from {0}", sbAuditTrailLocation.ToString() ), sbAuditTrailLocation.ToString() );
                    if( dtOldAuditTrails.Columns.Count == 1 && dtOldAuditTrails.Rows.Count == 1 )
                        sql = string.Format( "create view v_dms_audt_psexport as select * from dms_audt union select * from {0}", sbAuditTrailLocation.ToString() );
                }
                
                // The view is dropped and created again, so it reflects the current setting;
                // errors from both statements are ignored.
                PWWrapper.aaApi_ExecuteSqlStatement( "drop view v_dms_audt_psexport" );
                PWWrapper.aaApi_ExecuteSqlStatement( sql );

                DataTable dtResults = new DataTable();
                int iProjectNumberToEvaluate = 0;
                string sEvalName = string.Empty;

                bool bFreeFormSearch = false;

                // A search name wins over a path. When neither is given, dtResults stays empty:
                // nothing is copied and, if delete processing runs, no local file counts as found
                // in the repository.
                if( !string.IsNullOrEmpty( sSearchName ) )
                {
                    dtResults = PWSearchAssembly.PWSearch.SearchForDocumentsByQueryNameReturningWorkflowsStatesFileSizes( sSearchName, false );
                    bFreeFormSearch = true;
                    BPSUtilities.WriteLog( "Found {0} files in ProjectWise with search '{1}'", dtResults.Rows.Count, sSearchName );
                }
                else if( !string.IsNullOrEmpty( sProjectWisePath ) )
                {
                    // The path can be a plain backslash path or one of the "pw:" URL forms that
                    // EvaluateProjectIdFromURLorURN accepts.
                    iProjectNumberToEvaluate = EvaluateProjectIdFromURLorURN( sProjectWisePath );

                    if( iProjectNumberToEvaluate < 1 )
                    {
                        BPSUtilities.WriteLog( "Could not evaluate '{0}'", sProjectWisePath );
                        return lstRet;
                    }

                    // bSearchSubfolders and the negated bExportVersions are the only search
                    // arguments that vary here.
                    dtResults = PWSearchAssembly.PWSearch.SearchForDocuments( iProjectNumberToEvaluate,
                    bSearchSubfolders,
                    string.Empty,
                    false,
                    false,
                    false,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    !bExportVersions,
                    0,
                    new SortedList<string, string>(),
                    false );
                    sEvalName = PWWrapper.GetProjectNamePath2( iProjectNumberToEvaluate );
                }

                int iCopiedOutCount = 0;
                SortedList<string, string> dictFoundFilesInPWProject = new SortedList<string, string>( StringComparer.CurrentCultureIgnoreCase );

                // The "General" columns are the ones ImportFromSpreadsheet reads back. The key
                // (ProjectWisePath, ProjectWiseDocumentVersion) makes a second row for the same
                // version throw inside WriteAttributesToDataset, which catches it.
                DataSet dataSet2 = new DataSet();
                DataTable dtGeneral = new DataTable( "General" );
                dtGeneral.Columns.Add( new DataColumn( "ProjectWisePath", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "FileSystemPath", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "Name", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "FileName", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "Description", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "ProjectWiseDocumentVersion", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "VersionSequence", typeof( int ) ) );
                dtGeneral.Columns.Add( new DataColumn( "Creator", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "CreateDate", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "Updater", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "UpdateDate", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "FileUpdater", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "FileUpdateDate", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "Workflow", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "State", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "Environment", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "IsAbstract", typeof( bool ) ) );
                dtGeneral.Columns.Add( new DataColumn( "IsActiveDocument", typeof( bool ) ) );
                DataColumn[] keyColumns = new DataColumn[ 2 ];
                keyColumns[ 0 ] = dtGeneral.Columns[ "ProjectWisePath" ];
                keyColumns[ 1 ] = dtGeneral.Columns[ "ProjectWiseDocumentVersion" ];
                dtGeneral.PrimaryKey = keyColumns;

                dataSet2.Tables.Add( dtGeneral );
                SortedList<int, PWWrapper.ProjectWiseUser> listPWUsersById = PWWrapper.GetUsersById();
                SortedList<int, string> listWorkflowsById = PWWrapper.GetWorkflowsById();
                SortedList<int, string> listStatesById = PWWrapper.GetStatesById();
                SortedList<int, string> listEnvironmentsById = PWWrapper.GetEnvironmentsById();
                //
                //  Go through each document in the project and copy out to 
                //  proper folder structure (if needed)
                //
                foreach( DataRow dr in dtResults.Rows )
                {
                    // ProjectId and DocumentId must be int columns in the search result, or the
                    // casts throw and the outer catch ends the export.
                    int iCurrProjectId = ( int )dr[ "ProjectId" ];
                    int iCurrDocumentId = ( int )dr[ "DocumentId" ];
                    // A document without a file name is abstract; it always counts as to be
                    // processed and no file is copied for it.
                    bool bFileIsAbstract = string.IsNullOrEmpty(dr["DocumentFileName"].ToString());

                    string sCalculatedTargetProjectWisePath = string.Empty;
                    // Folder paths are looked up once per project id and cached for the rest of
                    // the loop and for WriteAttributesToDataset.
                    if( !slProjectsWithProjectWiseFolderPaths.ContainsKey( iCurrProjectId ) )
                    {
                        sCalculatedTargetProjectWisePath = PWWrapper.GetProjectNamePath2( iCurrProjectId );
                        slProjectsWithProjectWiseFolderPaths.Add( iCurrProjectId, sCalculatedTargetProjectWisePath );
                    }
                    else
                    {
                        sCalculatedTargetProjectWisePath = slProjectsWithProjectWiseFolderPaths[ iCurrProjectId ];
                    }

                    string sCalculatedDocumentNamePath = string.Format( @"{0}\{1}", sCalculatedTargetProjectWisePath.TrimEnd( "\\".ToCharArray() ), dr[ "DocumentFileName" ].ToString() );

                    //
                    //  Make sure what we are looking for is relative path to the source project
                    //  and not simply appears within the path
                    //
                    if( sCalculatedDocumentNamePath.StartsWith( sEvalName ) | bFreeFormSearch )
                    {
                        // The bitwise | above evaluates both sides; for a saved search the path
                        // test is not needed.
                        string sRelativePath = string.Empty;
                        if( bFreeFormSearch )
                        {
                            // A saved search keeps the whole repository path, so the local tree
                            // mirrors the repository from its root.
                            sRelativePath = sCalculatedDocumentNamePath;
                        }
                        else
                        {
                            // Example: sEvalName "Proj\A" and a document "Proj\A\B\x.pdf" give
                            // "B\x.pdf".
                            sRelativePath = sCalculatedDocumentNamePath.Substring( sEvalName.Length ).TrimStart( "\\".ToCharArray() );
                        }

                        // The relative path goes through FixPath, so "B:C\x.pdf" becomes
                        // "B{colon}C\x.pdf" under the monitored folder.
                        string sTragetAbsoluteFolderPath = Path.Combine( sMonitoredFolder, FixPath( sRelativePath ) );

                        // The GUID column must parse; a bad value throws and ends the export
                        // through the outer catch.
                        Guid docGuid = new Guid( dr[ "DocumentGUID" ].ToString() );
                        string sTargetFileNameToUse = string.Empty;

                        // The local folder is prepared once per repository folder; later documents
                        // in the same folder reuse the cached path.
                        if( !dictProjectWisePathSeenFromPW.ContainsKey( iCurrProjectId ) )
                        {
                            //
                            // Make sure folder is there...
                            //
                            string sCalculatedProjectDestinationFolder = string.Empty;
                            // The folder is the relative path without its file name. A document at
                            // the top of the evaluated folder has no backslash and stays in the
                            // monitored folder itself.
                            if( sRelativePath.Contains( "\\" ) )
                                sCalculatedProjectDestinationFolder = FixPath( sRelativePath.Substring( 0, sRelativePath.LastIndexOf( '\\' ) ) );

                            // With bUseDMSFolders the project's own file-system directory property
                            // replaces the mirrored folder path, when the project can be selected.
                            if( bUseDMSFolders )
                            {
                                if( 1 == PWWrapper.aaApi_SelectProject( iCurrProjectId ) )
                                    sCalculatedProjectDestinationFolder = PWWrapper.aaApi_GetProjectStringProperty( PWWrapper.ProjectProperty.PW_PRJ_PROP_FILE_SYSTEM_DIR, 0 );
                            }

                            //
                            //  Create directory...
                            //
                            if( sMonitoredFolder.Length + sCalculatedProjectDestinationFolder.Length < 240 )
                            {
                                //Short path, fine to do regardless
                                sTargetFileNameToUse = Path.Combine( sMonitoredFolder, sCalculatedProjectDestinationFolder.TrimStart( "\\".ToCharArray() ) );

                                // Combined lengths under 240 use a plain
                                // Directory.CreateDirectory. If it throws, the document is skipped
                                // and nothing is cached, so the next document in this folder tries
                                // again.
                                try
                                {
                                    Directory.CreateDirectory( sTargetFileNameToUse );
                                }
                                catch( Exception x )
                                {
                                    BPSUtilities.WriteLog( "Error: {0}\n{1}", x.Message, x.StackTrace );
                                    continue;
                                }

                                dictProjectWisePathSeenFromPW.Add( iCurrProjectId, sTargetFileNameToUse );
                            }
                            else
                            {
                                // Longer paths are built with BuildLongPath. If that fails, the
                                // plain joined path is cached anyway and the copy is attempted
                                // there.
                                string sCreatedLongName = string.Empty;

                                if( BuildLongPath( sMonitoredFolder,
                                    sCalculatedProjectDestinationFolder,
                                    ref sCreatedLongName ) )
                                {
                                    dictProjectWisePathSeenFromPW.Add( iCurrProjectId, sCreatedLongName );
                                }
                                else
                                {
                                    sCreatedLongName = string.Format( "{0}\\{1}", sMonitoredFolder.TrimEnd( "\\".ToCharArray() ), sCalculatedProjectDestinationFolder.TrimStart( "\\".ToCharArray() ) );
                                    dictProjectWisePathSeenFromPW.Add( iCurrProjectId, sCreatedLongName );
                                }
                            }
                        }

                        // With DMS folders the document goes straight into the cached folder under
                        // its file name, replacing the mirrored path.
                        if( bUseDMSFolders )
                        {
                            if( dictProjectWisePathSeenFromPW.ContainsKey( iCurrProjectId ) )
                            {
                                sTragetAbsoluteFolderPath = Path.Combine( dictProjectWisePathSeenFromPW[ iCurrProjectId ], dr[ "DocumentFileName" ].ToString() );
                            }
                        }

                        bool bProcess = false;

                        // Every expected local path is recorded, copied or not, so delete
                        // processing keeps files that are already up to date.
                        if( !dictFoundFilesInPWProject.ContainsKey( sTragetAbsoluteFolderPath ) )
                            dictFoundFilesInPWProject.Add( sTragetAbsoluteFolderPath, sTragetAbsoluteFolderPath );

                        string sReason = string.Empty;
                        DateTime docUpdateDateFromProjectWise = DateTime.Now;
                        // The bitwise | evaluates both tests; a missing local file or an abstract
                        // document is always processed.
                        if( !dict.ContainsKey(sTragetAbsoluteFolderPath) | bFileIsAbstract )
                        {
                            bProcess = true;
                            sReason = "Did not exist on disk";
                        }
                        else
                        {
                            // The search row's update date is used only if the document cannot be
                            // selected; otherwise the file update time is read from the selection.
                            string sDocUpdateDate = dr["DocumentUpdateDate"].ToString();

                            if( 1 == PWWrapper.aaApi_SelectDocument( (int)dr["ProjectID"], (int)dr["DocumentId"] ) )
                            {
                                sDocUpdateDate = PWWrapper.aaApi_GetDocumentStringProperty( PWWrapper.DocumentProperty.PW_DOC_PROP_FILE_UPDATE_TIME, 0 );
                            }
                            
                            // A time that does not parse means no copy for a file that exists
                            // locally.
                            if( DateTime.TryParse( sDocUpdateDate, out docUpdateDateFromProjectWise ) )
                            {
                                if( bUseUTC )
                                {
                                    try
                                    {
                                        // In UTC mode the disk time is read fresh from the file as
                                        // UTC, and the repository time is compared as parsed.
                                        DateTime wmgioFileWriteTime = File.GetLastWriteTimeUtc( sTragetAbsoluteFolderPath );
                                        if( wmgioFileWriteTime > docUpdateDateFromProjectWise.AddMinutes( 1 ) )
                                        {
                                            bProcess = true;
                                            sReason = "File on disk has been changed";
                                        }

                                        // Example: a repository time of 12:00:00 copies the file
                                        // when the disk shows later than 12:01:00 or earlier than
                                        // 11:59:59. A disk time of 12:00:30 is left alone.
                                        if( wmgioFileWriteTime.AddSeconds( 1 ) < docUpdateDateFromProjectWise )
                                        {
                                            // PW copy is newer
                                            bProcess = true;
                                            sReason = "File in PW is newer";
                                        }
                                    }
                                    catch( Exception x )
                                    {
                                        // If the disk time cannot be read, the file is copied
                                        // again.
                                        BPSUtilities.WriteLog( "Error: {0}\n{1}", x.Message, x.StackTrace );
                                        bProcess = true;
                                        sReason = "Could not determine Last Write Time from disk file";
                                    }
                                }
                                else
                                {
                                    // Without UTC the time recorded in the disk listing is used,
                                    // with the same one-minute and one-second margins.
                                    if( dict[ sTragetAbsoluteFolderPath ].dt > docUpdateDateFromProjectWise.AddMinutes( 1 ) )
                                    {
                                        // has been changed locally...
                                        bProcess = true;
                                        sReason = "File on disk has been changed";
                                    }

                                    if( dict[ sTragetAbsoluteFolderPath ].dt.AddSeconds( 1 ) < docUpdateDateFromProjectWise )
                                    {
                                        // PW copy is newer
                                        bProcess = true;
                                        sReason = "File in PW is newer";
                                    }
                                }
                            }
                        }

                        if( bProcess )
                        {
                            //
                            //  Make sure the folder we calculated exists on the disk, if we
                            //  cound find it in ProjectWise
                            //
                            if( dictProjectWisePathSeenFromPW.ContainsKey( iCurrProjectId ) )
                            {
                                // The copy goes ahead only when a folder was cached for this
                                // project; a document whose folder failed is skipped without a log
                                // line.
                                sTargetFileNameToUse = dictProjectWisePathSeenFromPW[ iCurrProjectId ];
                                string sCODocName = string.Empty;

                                //
                                //  Copy out the files
                                //
                                if( bFileIsAbstract )
                                {
                                    // Abstract documents give only a metadata row, with an empty
                                    // file name, and are returned without a local file name.
                                    if( bExportMetadata )
                                        WriteAttributesToDataset( iCurrProjectId, iCurrDocumentId, ref dataSet2, ref sCODocName, slProjectsWithProjectWiseFolderPaths, dictProjectWisePathSeenFromPW, listPWUsersById, listWorkflowsById, listStatesById, listEnvironmentsById, true );

                                    CommonTypes.ProjectWiseDocument pwdCopyOut = new CommonTypes.ProjectWiseDocument(docGuid, false);
                                    lstRet.Add( pwdCopyOut );
                                }
                                else
                                {
                                    // The document is first copied out read-only to a working file
                                    // whose path comes back in sCODocName, and that file is then
                                    // copied to its final place.
                                    if( PWWrapper.CopyOutDocument( docGuid, true, PWWrapper.FetchDocumentFlags.PW_FETCH_AS_READONLY, ref sCODocName ) )
                                    {
                                        if( bUseUTC )
                                        {
                                            // The working file takes the repository time, so the
                                            // next run's comparison sees matching times. For a
                                            // file that was missing on disk, no time was parsed
                                            // and DateTime.Now from its declaration is used.
                                            File.SetLastWriteTimeUtc( sCODocName, docUpdateDateFromProjectWise );
                                            File.SetLastAccessTimeUtc( sCODocName, docUpdateDateFromProjectWise );
                                        }
                                        else
                                        {
                                            File.SetLastWriteTime( sCODocName, docUpdateDateFromProjectWise );
                                            File.SetLastAccessTime( sCODocName, docUpdateDateFromProjectWise );
                                        }
                                        // WriteAttributesToDataset may change this path so that an
                                        // old version gets its own file name. The copy then uses
                                        // the changed path.
                                        string sTargetFileToUse = sTragetAbsoluteFolderPath;

                                        if( bExportMetadata )
                                            WriteAttributesToDataset( iCurrProjectId, iCurrDocumentId, ref dataSet2, ref sTargetFileToUse, slProjectsWithProjectWiseFolderPaths, dictProjectWisePathSeenFromPW, listPWUsersById, listWorkflowsById, listStatesById, listEnvironmentsById, false );

                                        if( Win32FileIOExport.Copy( sCODocName, sTargetFileToUse, false ) )
                                        {
                                            BPSUtilities.WriteLog( "Copied out '{0}' ({1})", sTargetFileToUse, sReason );
                                            iCopiedOutCount++;

                                            CommonTypes.ProjectWiseDocument pwdCopyOut = new CommonTypes.ProjectWiseDocument(docGuid, false);
                                            pwdCopyOut.CopiedOutLocalFileName = sTargetFileToUse;
                                            lstRet.Add( pwdCopyOut );
                                        }
                                        else
                                        {
                                            BPSUtilities.WriteLog( "Error on copy out of '{0}' which was being copied out because {1}", sTargetFileToUse, sReason );
                                        }

                                        // The working file is deleted whether or not the final
                                        // copy worked.
                                        if( File.Exists( sCODocName ) ) File.Delete( sCODocName );
                                    }
                                }
                            }
                        }
                    }
                }

                if( bExportMetadata)
                {
                    //
                    //  Save metadata
                    //
                    if( string.IsNullOrEmpty( sOutputMetatdataFileName ) )
                    {
                        // With no name given, the workbook goes to the current directory with a
                        // time-stamped name.
                        sOutputMetatdataFileName = string.Format( "Export_{0}.xlsx", DateTime.Now.ToString( "yyyy-MM-dd HHmmss" ) );
                    }

                    XLSXDataSetTools.DataSetToXLSXFast( dataSet2, sOutputMetatdataFileName );
                    Console.WriteLine( "Wrote '{0}' OK", sOutputMetatdataFileName );
                }

                //
                //  See if anything has been deleted in ProjectWise...
                //
                if( bDoDeleteProcessing && (!bFreeFormSearch || (bFreeFormSearch && iNumberOfSearches == 1) ) )
                {
                    // A folder export always gets delete processing when asked; a saved search
                    // gets it only when iNumberOfSearches is 1.
                    BPSUtilities.WriteLog( "Starting delete processing..." );

                    foreach( string sProcessedDocumentNameInLocalFolder in dict.Keys )
                    {
                        // A local file from the starting listing is deleted when no document
                        // mapped to its path; the match ignores case. Files added during this run
                        // are not in that listing.
                        if( !dictFoundFilesInPWProject.ContainsKey( sProcessedDocumentNameInLocalFolder ) )
                        {
                            BPSUtilities.WriteLog( "'{0}' does not exist in ProjectWise. Deleting from disk.", sProcessedDocumentNameInLocalFolder );
                            try
                            {
                                File.Delete( sProcessedDocumentNameInLocalFolder );
                            }
                            catch( Exception x )
                            {
                                BPSUtilities.WriteLog( "Error: {0}\n{1}", x.Message, x.StackTrace );
                            }
                        }
                    }

                    BPSUtilities.WriteLog( "Delete processing complete" );
                }
            }
            catch( Exception x )
            {
                BPSUtilities.WriteLog( "Error: {0}\n{1}", x.Message, x.StackTrace );
            }

            return lstRet;
        }

        /// <summary>
        /// Builds a report DataSet of documents and, optionally, their audit trails, and unless
        /// bSuppressOutputFile is set saves it to a file. The documents are chosen, in order of
        /// precedence, by folder id iCurrentProject, then saved search, then folder path, and
        /// otherwise from the whole datasource. Each document goes through
        /// WriteAttributesToDatasetNoFileExport with one shared report date. Output names ending in
        /// ".xlsx" go to a workbook and any other name to SQLiteTools. On an exception the partly
        /// filled DataSet is still returned.
        /// </summary>
        public static DataSet Report( int iCurrentProject, string sProjectWisePath, string sSearchName, bool bIncludeVersions, bool bRecurse, bool bIncludeAuditTrail, bool bFast, string sOutputMetatdataFileName, bool bSuppressOutputFile, bool bAuditTrailDateSet, DateTime auditTrailDate, bool bAuditTrailEndDateSet, DateTime auditTrailEndDate )
        {
            DataSet dataSetOut = new DataSet();

            try
            {
                // The active datasource's name goes into every document URL written by the row
                // builder.
                StringBuilder sbDbName = new StringBuilder( 1024 );
                PWWrapper.aaApi_GetActiveDatasourceName( sbDbName, sbDbName.Capacity );
                SortedList<int, string> slFoldersCreatedPath = new SortedList<int, string>();
                SortedList<int, string> slProjectsWithProjectWiseFolderPaths = new SortedList<int, string>();

                //
                //  Check for settings (Audit Trail Location)
                //
                StringBuilder sbAuditTrailLocation = new StringBuilder( 256 );
                int isbAudtTrlLocCap = sbAuditTrailLocation.Capacity;
                // The audit view is set up as in Export: dms_audt alone, or with the configured
                // location added by union when that table answers "select count(*)".
                if( PWWrapper.aaApi_GetStringSetting( PWWrapper.DatasourceGenericSettings.PW_DSGENERICSET_AUDTTRL_LOC, sbAuditTrailLocation, ref isbAudtTrlLocCap ) )
                {
                }

                string sql = "create view v_dms_audt_psexport as select * from dms_audt";
                if( sbAuditTrailLocation.Length > 0 )
                {
                    DataTable dtOldAuditTrails = PWWrapper.CreateDataTableFromSQLSelect( string.Format( "select count(*) from {0}", sbAuditTrailLocation.ToString() ), sbAuditTrailLocation.ToString() );
                    if( dtOldAuditTrails.Columns.Count == 1 && dtOldAuditTrails.Rows.Count == 1 )
                        sql = string.Format( "create view v_dms_audt_psexport as select * from dms_audt union select * from {0}", sbAuditTrailLocation.ToString() );
                }
                
                PWWrapper.aaApi_ExecuteSqlStatement( "drop view v_dms_audt_psexport" );
                PWWrapper.aaApi_ExecuteSqlStatement( sql );

                DataTable dtResults = new DataTable();
                int iProjectNumberToEvaluate = 0;
                string sEvalName = string.Empty;

                bool bFreeFormSearch = false;

                // A positive folder id wins over both a search name and a path.
                if( iCurrentProject > 0 )
                {
                    iProjectNumberToEvaluate = iCurrentProject;
                    dtResults = PWSearchAssembly.PWSearch.SearchForDocumentsMinMemory( iCurrentProject,
                    bRecurse,
                    string.Empty,
                    false,
                    false,
                    false,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    !bIncludeVersions,
                    0,
                    new SortedList<string, string>(),
                    false );
                    sEvalName = PWWrapper.GetProjectNamePath2( iCurrentProject );
                }
                else if( !string.IsNullOrEmpty( sSearchName ) )
                {
                    dtResults = PWSearchAssembly.PWSearch.SearchForDocumentsByQueryNameReturningWorkflowsStatesFileSizes( sSearchName, false );
                    bFreeFormSearch = true;
                    BPSUtilities.WriteLog( "Found {0} files in ProjectWise with search '{1}'", dtResults.Rows.Count, sSearchName );
                }
                else if( !string.IsNullOrEmpty( sProjectWisePath ) )
                {
                    // Unlike Export, only a plain backslash path is resolved here; an unresolved
                    // path returns the empty DataSet.
                    iProjectNumberToEvaluate = PWWrapper.GetProjectNoFromPath( sProjectWisePath );

                    if( iProjectNumberToEvaluate < 1 )
                    {
                        BPSUtilities.WriteLog( "Could not evaluate '{0}'", sProjectWisePath );
                        return dataSetOut;
                    }

                    dtResults = PWSearchAssembly.PWSearch.SearchForDocumentsMinMemory( iProjectNumberToEvaluate,
                    bRecurse,
                    string.Empty,
                    false,
                    false,
                    false,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    !bIncludeVersions,
                    0,
                    new SortedList<string, string>(),
                    false );
                    sEvalName = PWWrapper.GetProjectNamePath2( iProjectNumberToEvaluate );
                }
                else
                {
                    iProjectNumberToEvaluate = 0;
                    // A folder id of 0 searches from the top, and the empty sEvalName lets every
                    // document through the filter below.
                    dtResults = PWSearchAssembly.PWSearch.SearchForDocumentsMinMemory( 0 /* for all */,
                    bRecurse,
                    string.Empty,
                    false,
                    false,
                    false,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    !bIncludeVersions,
                    0,
                    new SortedList<string, string>(),
                    false );
                    sEvalName = string.Empty;
                }

                // One time stamp is shared by every row, so all rows of one report carry the same
                // ReportDate.
                string sReportDate = DateTime.Now.ToString( "yyyy-MM-dd HH:mm:ss" );
                DataTable dtGeneral = new DataTable( "General" );
                dtGeneral.Columns.Add( new DataColumn( "ProjectWisePath", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "ProjectWiseDocumentName", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "ProjectWiseDocumentVersion", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "ProjectWiseDocumentGuid", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "FileName", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "Description", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "VersionSequence", typeof( int ) ) );
                dtGeneral.Columns.Add( new DataColumn( "Creator", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "CreateDate", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "Updater", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "UpdateDate", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "FileUpdater", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "FileUpdateDate", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "Workflow", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "State", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "Environment", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "ProjectWiseURN", typeof( string ) ) );
                dtGeneral.Columns.Add( new DataColumn( "IsAbstract", typeof( bool ) ) );
                dtGeneral.Columns.Add( new DataColumn( "IsActiveDocument", typeof( bool) ) );
                dtGeneral.Columns.Add( new DataColumn( "ReportDate", typeof( string ) ) );
                // The (path, version) primary key makes a duplicate row throw inside the row
                // builder, which catches it and returns false.
                DataColumn[] keyColumns = new DataColumn[ 2 ];
                keyColumns[ 0 ] = dtGeneral.Columns[ "ProjectWisePath" ];
                keyColumns[ 1 ] = dtGeneral.Columns[ "ProjectWiseDocumentVersion" ];
                dtGeneral.PrimaryKey = keyColumns;
                dataSetOut.Tables.Add( dtGeneral );
                SortedList<int, PWWrapper.ProjectWiseUser> listPWUsersById = PWWrapper.GetUsersById();
                SortedList<int, string> listWorkflowsById = PWWrapper.GetWorkflowsById();
                SortedList<int, string> listStatesById = PWWrapper.GetStatesById();
                SortedList<int, string> listEnvironmentsById = PWWrapper.GetEnvironmentsById();

                int iCounter = 0; int iRowCount = dtResults.Rows.Count;
                foreach( DataRow dr in dtResults.Rows )
                {
                    // Progress is printed every 20 documents. Example: with 45 results, lines
                    // appear at 20/45 and 40/45.
                    if( ++iCounter%20 == 0 )
                    {
                        Console.WriteLine( string.Format( "{0}/{1} Writing...", iCounter, iRowCount ) );
                    }
                    int iCurrProjectId = ( int )dr[ "ProjectId" ];
                    int iCurrDocumentId = ( int )dr[ "DocumentId" ];

                    string sCalculatedTargetProjectWisePath = string.Empty;
                    if( !slProjectsWithProjectWiseFolderPaths.ContainsKey( iCurrProjectId ) )
                    {
                        sCalculatedTargetProjectWisePath = PWWrapper.GetProjectNamePath2( iCurrProjectId );
                        slProjectsWithProjectWiseFolderPaths.Add( iCurrProjectId, sCalculatedTargetProjectWisePath );
                    }
                    else
                    {
                        sCalculatedTargetProjectWisePath = slProjectsWithProjectWiseFolderPaths[ iCurrProjectId ];
                    }

                    string sCalculatedDocumentNamePath = string.Format( @"{0}\{1}", sCalculatedTargetProjectWisePath.TrimEnd( "\\".ToCharArray() ), dr[ "DocumentFileName" ].ToString() );

                    // A document is reported when no folder filter is set, when its path starts
                    // with the evaluated folder's path, or for any saved-search result.
                    if( ( string.IsNullOrEmpty( sEvalName ) || sCalculatedDocumentNamePath.StartsWith( sEvalName ) ) | bFreeFormSearch )
                    {
                        WriteAttributesToDatasetNoFileExport( iCurrProjectId, iCurrDocumentId, sbDbName.ToString(), ref dataSetOut, bIncludeAuditTrail, slProjectsWithProjectWiseFolderPaths, slFoldersCreatedPath, listPWUsersById, listWorkflowsById, listStatesById, listEnvironmentsById, bFast, sReportDate, bAuditTrailDateSet, auditTrailDate, bAuditTrailEndDateSet, auditTrailEndDate );
                    }
                }

                // The default name is time-stamped with underscores instead of spaces or colons,
                // and it is chosen only when output is not suppressed.
                if( string.IsNullOrEmpty( sOutputMetatdataFileName ) && !bSuppressOutputFile )
                {
                    sOutputMetatdataFileName = string.Format( "Export_{0}.xlsx", DateTime.Now.ToString( "yyyy-MM-dd_HH_mm_ss" ) );
                }

                if( !bSuppressOutputFile )
                {
                    if( !string.IsNullOrEmpty( sOutputMetatdataFileName ) )
                    {
                        // The extension test ignores case: "Out.XLSX" goes to a workbook, while
                        // any other name, such as "out.db", goes to the database writer.
                        if( !sOutputMetatdataFileName.ToLower().EndsWith( ".xlsx" ) )
                        {
                            SQLiteTools.DataSetToDatabase( dataSetOut, sOutputMetatdataFileName );
                        }
                        else
                        {
                            if( bFast )
                                XLSXDataSetTools.DataSetToXLSXFast( dataSetOut, sOutputMetatdataFileName );
                            else
                                XLSXDataSetTools.DataSetToXLSX( dataSetOut, sOutputMetatdataFileName );
                        }
                        Console.WriteLine( "Wrote '{0}' OK", sOutputMetatdataFileName );
                    }
                }
            }
            catch( Exception x )
            {
                // The exception is logged, and whatever rows were added before it are still
                // returned.
                BPSUtilities.WriteLog( "Error: {0}\n{1}", x.Message, x.StackTrace );
            }
            return dataSetOut;
        }
    }
}
