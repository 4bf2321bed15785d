/*
 * Builds a spreadsheet that lists, for each parent document, every distinct document it
 * references. ReferenceReport finds parents through a SQL query over dms_setm for each project in
 * a branch, while ReferenceReportDocuments starts from a given document list. Both then select
 * each parent by GUID, walk its nested references, and add one row per distinct referenced
 * document, filled from index-0 document getters that read the current selection. Both sort the
 * finished table, try XLSX first, and fall back to an XML spreadsheet with the same base name.
 * Errors are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace DALVERIO
{
    /// <summary>
    /// Holds only static methods and no instance state. Each call builds its own table and its own
    /// caches of project paths, workflow names and state names.
    /// </summary>
    public class ReferenceReporting
    {
        /// <summary>
        /// Reports each document in the branch rooted at iProjectId that has rows in dms_setm as a
        /// parent, with one row per distinct referenced document. Writes nothing when no rows are
        /// found. All exceptions are caught and logged, so the caller gets no error signal.
        /// </summary>
        public static void ReferenceReport(int iProjectId, string sOutFileName)
        {
            try
            {
                // Defines 18 string columns. ParentFileName and ReferenceFileName hold
                // "moniker|name", while the two Bare columns hold the plain names used as sort
                // keys.
                System.Data.DataTable dtOut = new DataTable("References");
                dtOut.Columns.Add(new DataColumn("ParentFolder", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ParentFileName", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ParentVersion", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ParentIsActiveVersion", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ParentWorkflow", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ParentState", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ParentFileUpdated", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ParentUpdated", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ReferenceFolder", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ReferenceFileName", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ReferenceVersion", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ReferenceIsActiveVersion", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ReferenceWorkflow", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ReferenceState", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ReferenceFileUpdated", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ReferenceUpdated", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ParentFileNameBare", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ReferenceFileNameBare", Type.GetType("System.String")));

                // Get all projects in the branch
                System.Data.DataTable dtProjects = PWSearchAssembly.PWSearch.GetAllProjectsInBranch(iProjectId, false);
                // Maps project id to the path from GetProjectNamePath2. Parents and references
                // share it, so each project's path is fetched once per report even when many rows
                // point into it.
                System.Collections.Generic.SortedList<int, string> sortedProjects = new System.Collections.Generic.SortedList<int, string>();

                // Iterate through projects
                foreach (System.Data.DataRow row in dtProjects.Rows)
                {
                    // The cast requires the ProjectId column to hold a boxed int. Any other type
                    // throws InvalidCastException outside the per-row try, so the outer catch logs
                    // it and the whole report ends.
                    int iParentProjectId = (int)row["ProjectId"];

                    // Query for documents with references in this project
                    string sParentFilesQuery = string.Format("SELECT distinct o_pdocguid from dms_setm where o_parentprojno={0}", iParentProjectId);

                    // The path is added on first sight. After the add the second ContainsKey
                    // always holds, so sParentPath ends up as the cached path of this parent
                    // project.
                    if (!sortedProjects.ContainsKey(iParentProjectId))
                        sortedProjects.Add(iParentProjectId, PWWrapper.GetProjectNamePath2(iParentProjectId));
                    string sParentPath = string.Empty;
                    if (sortedProjects.ContainsKey(iParentProjectId))
                        sParentPath = sortedProjects[iParentProjectId];

                    int numRecords = 0;
                    // Runs the distinct-GUID query for this project. The loop below reads row i,
                    // column 0 through aaApi_SqlSelectGetData, bounded by the count this call
                    // returns.
                    int selectResults = PWWrapper.aaApi_SqlSelect(sParentFilesQuery, System.IntPtr.Zero, ref numRecords);

                    // Get workflows by ID
                    SortedList<int, string> workflowsById = PWWrapper.GetWorkflowsById();

                    // Get states by ID
                    SortedList<int, string> statesById = PWWrapper.GetStatesById();

                    // Each SQL row has its own try block. A bad GUID string or a failing API call
                    // for one parent is logged, and the loop moves on to the next row.
                    for (int iRecords = 0; iRecords < selectResults; iRecords++)
                    {
                        try
                        {
                            // new Guid throws FormatException on text that is not a GUID and
                            // ArgumentNullException on null. Both land in the catch below.
                            System.Guid parentDocumentGuid = new System.Guid(PWWrapper.aaApi_SqlSelectGetData(iRecords, 0));

                            // Only a return of 1 counts as a successful select. Any other value
                            // skips this parent with no log entry.
                            if (1 == PWWrapper.aaApi_GUIDSelectDocument(ref parentDocumentGuid))
                            {
                                // Get document properties
                                string sParentDocName = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.WSdName, 0);
                                // The document id pairs with iParentProjectId to build the moniker
                                // used in ParentFileName.
                                int iParentDocId = PWWrapper.aaApi_GetDocumentId(0);
                                string sParentVersionNumber = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.WSdVersionNumber, 0);
                                int iParentWorkflowId = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.WSdWorkflowId, 0);
                                int iParentStateId = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.WSdStateId, 0);
                                // The property is a not-current flag. 0 later becomes "Yes" in
                                // ParentIsActiveVersion, and any other value becomes "No".
                                int iParentIsActive = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.WSdIsNotCurrentVersion, 0);
                                // Both parent dates are stored with a leading apostrophe, so a
                                // property value X is written as 'X. The reference dates below get
                                // the same prefix.
                                string dtParentFileUpdated = "'" + PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.WSdLastModifyDate, 0);
                                // WSdSavedSet feeds ParentUpdated, which is kept separate from the
                                // last-modify date in ParentFileUpdated.
                                string dtParentUpdated = "'" + PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.WSdSavedSet, 0);
                                string sParentMonikerString = PWWrapper.GetMonikerStringFromDocumentIds(iParentProjectId, iParentDocId);
                                string sParentWorkflowName = string.Empty; ;
                                string sParentStateName = string.Empty;

                                // Workflow or state ids missing from the lookups leave the name
                                // empty instead of failing the row.
                                if (workflowsById.ContainsKey(iParentWorkflowId))
                                    sParentWorkflowName = workflowsById[iParentWorkflowId];
                                if (statesById.ContainsKey(iParentStateId))
                                    sParentStateName = statesById[iParentStateId];

                                // Create reference list
                                System.IntPtr refList = PWWrapper.aaApi_GUIDSelectNestedReferencesDataBuffer(ref parentDocumentGuid, PWWrapper.ReferenceListFlags.eRlDocument | PWWrapper.ReferenceListFlags.eRlEntireTree, -1);
                                // The buffer is requested with eRlDocument | eRlEntireTree and -1.
                                // Its count is the number of reference records walked below, and
                                // one document may show up in several records.
                                int iRecordCount = PWWrapper.aaApi_DmsDataBufferGetCount(refList);

                                // A parent whose buffer has no records adds nothing to the report.
                                if (iRecordCount > 0)
                                {
                                    // Save our references
                                    SortedList<Guid, Guid> sortedGuids = new SortedList<System.Guid, System.Guid>();

                                    // Add our search document
                                    sortedGuids.Add(parentDocumentGuid, parentDocumentGuid);


                                    // sortedGuids is seeded with the parent and lives for this
                                    // parent only. A GUID seen again, including a reference back
                                    // to the parent, is skipped. A document shared by two parents
                                    // still gets a row under each.
                                    for (int iReferenceIndex = 0; iReferenceIndex < iRecordCount; iReferenceIndex++)
                                    {
                                        // Get the reference GUID
                                        Guid referenceGuid = PWWrapper.aaApi_DmsDataBufferGetGuidProperty(refList, 4, iReferenceIndex);

                                        // Check if we have already processed this document
                                        if (!sortedGuids.ContainsKey(referenceGuid))
                                        {
                                            // Not added so add it
                                            sortedGuids.Add(referenceGuid, referenceGuid);

                                            // Get the reference type
                                            int eReferenceType = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(refList, 6, iReferenceIndex);

                                            // Selecting the reference replaces the selection that
                                            // the index-0 getters read, which is why the parent's
                                            // values were copied into locals first. A failed
                                            // select drops the reference, but its GUID stays in
                                            // sortedGuids.
                                            if (1 == PWWrapper.aaApi_GUIDSelectDocument(ref referenceGuid))
                                            {
                                                // Get properties
                                                int iReferenceProjectId = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.WSdProjectId, 0);
                                                string sReferenceDocName = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.WSdName, 0);
                                                int iReferenceDocId = PWWrapper.aaApi_GetDocumentId(0);
                                                string sReferenceVersionNumber = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.WSdVersionNumber, 0);
                                                int iReferenceWorkflowId = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.WSdWorkflowId, 0);
                                                int iReferenceStateId = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.WSdStateId, 0);
                                                // Same not-current flag as the parent: 0 becomes
                                                // "Yes" in ReferenceIsActiveVersion.
                                                int iReferenceIsActive = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.WSdIsNotCurrentVersion, 0);
                                                string dtReferenceFileUpdated = "'" + PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.WSdLastModifyDate, 0);
                                                string dtReferenceUpdated = "'" + PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.WSdSavedSet, 0);
                                                string sReferenceWorkflowName = string.Empty;
                                                string sReferenceStateName = string.Empty;

                                                if (workflowsById.ContainsKey(iReferenceWorkflowId))
                                                    sReferenceWorkflowName = workflowsById[iReferenceWorkflowId];
                                                if (statesById.ContainsKey(iReferenceStateId))
                                                    sReferenceStateName = statesById[iReferenceStateId];
                                                // One row pairs the parent's cached values with this
                                                // reference's freshly read values.
                                                DataRow newDataRow = dtOut.NewRow();

                                                newDataRow["ParentFolder"] = sParentPath;
                                                // With moniker M and name a.dgn, the cell reads
                                                // "M|a.dgn", while ParentFileNameBare gets just
                                                // "a.dgn".
                                                newDataRow["ParentFileName"] = string.Format("{0}|{1}", sParentMonikerString, sParentDocName);
                                                newDataRow["ParentVersion"] = sParentVersionNumber;
                                                newDataRow["ParentIsActiveVersion"] = (0 == iParentIsActive) ? "Yes" : "No";
                                                newDataRow["ParentWorkflow"] = sParentWorkflowName;
                                                newDataRow["ParentState"] = sParentStateName;
                                                newDataRow["ParentFileUpdated"] = dtParentFileUpdated;
                                                newDataRow["ParentUpdated"] = dtParentUpdated;
                                                newDataRow["ParentFileNameBare"] = sParentDocName;
                                                newDataRow["ReferenceVersion"] = sReferenceVersionNumber;
                                                newDataRow["ReferenceIsActiveVersion"] = (0 == iReferenceIsActive) ? "Yes" : "No";
                                                newDataRow["ReferenceWorkflow"] = sReferenceWorkflowName;
                                                newDataRow["ReferenceState"] = sReferenceStateName;
                                                newDataRow["ReferenceFileUpdated"] = dtReferenceFileUpdated;
                                                newDataRow["ReferenceUpdated"] = dtReferenceUpdated;

                                                // A reference may sit in a project outside the
                                                // branch, so its path is cached on first sight. The
                                                // following ContainsKey then always holds and
                                                // ReferenceFolder is always set.
                                                if (!sortedProjects.ContainsKey(iReferenceProjectId))
                                                    sortedProjects.Add(iReferenceProjectId, PWWrapper.GetProjectNamePath2(iReferenceProjectId));

                                                if (sortedProjects.ContainsKey(iReferenceProjectId))
                                                    newDataRow["ReferenceFolder"] = sortedProjects[iReferenceProjectId];

                                                // The reference moniker is built per row, whereas
                                                // the parent's moniker is built once per parent.
                                                newDataRow["ReferenceFileName"] = string.Format("{0}|{1}", PWWrapper.GetMonikerStringFromDocumentIds(iReferenceProjectId, iReferenceDocId), sReferenceDocName);
                                                newDataRow["ReferenceFileNameBare"] = sReferenceDocName;
                                                dtOut.Rows.Add(newDataRow);
                                            }
                                        }
                                    }

                                    // Free the buffer
                                    PWWrapper.aaApi_DmsDataBufferFree(refList);
                                }
                            }
                        }
                        catch (Exception exsql)
                        {
                            // Logs the failure and continues with the next GUID from the SQL
                            // result.
                            BPSUtilities.WriteLog("Error: {0}\n{1}", exsql.Message, exsql.StackTrace);
                        }
                    }
                }

                // An empty table writes no file and prints nothing.
                if (dtOut.Rows.Count > 0)
                {
                    try
                    {
                        System.Data.DataSet dataSet = new DataSet();
                        // Sorting uses the folder paths and Bare names, not the "moniker|name"
                        // columns. Rows therefore group by parent folder and file, then by
                        // reference folder and file, and ToTable copies them in that order into a
                        // new table.
                        dtOut.DefaultView.Sort = "ParentFolder, ParentFileNameBare, ReferenceFolder, ReferenceFileNameBare";
                        System.Data.DataTable sortedTable = dtOut.DefaultView.ToTable();
                        dataSet.Tables.Add(sortedTable );

                        // If DataSetToXLSX returns false, an XML spreadsheet is written beside the
                        // requested path, so reports\refs.xlsx becomes reports\refs.xml. A false
                        // from that writer as well produces no message.
                        if (!XLSXDataSetTools.DataSetToXLSX(dataSet, sOutFileName))
                        {
                            // Path.GetDirectoryName returns an empty string for a bare file name,
                            // so refs.xlsx falls back to refs.xml in the current directory.
                            string sCsvFileName = Path.Combine(Path.GetDirectoryName(sOutFileName), Path.GetFileNameWithoutExtension(sOutFileName) + ".xml");
                            if (XMLSpreadsheetDatasetTools.WriteDatasetToXMLSpreadsheet(dataSet, sCsvFileName))
                            {
                                BPSUtilities.WriteLog("Wrote " + sCsvFileName + ". (Writing XLSX file failed so XML spreadsheet format was used).");
                            }
                        }
                        else
                        {
                            // Success is reported on the console, while the fallback and any
                            // errors go to BPSUtilities.WriteLog.
                            System.Console.WriteLine("Wrote '{0}'", sOutFileName);
                        }
                    }
                    catch (Exception exsave)
                    {
                        // A save failure is logged, and the method returns normally.
                        BPSUtilities.WriteLog("Error: {0}\n{1}", exsave.Message, exsave.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure outside the per-row try, such as in the branch query, the SQL select
                // or the lookup fetches, ends the report here with only a log entry.
                BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Produces the same report, but from a given document list instead of a project branch.
        /// Each parent's project comes from its own WSdProjectId, references come from a GUID list
        /// instead of a data buffer, and the workflow and state lookups are fetched once for the
        /// whole run. Failures are logged, never thrown.
        /// </summary>
        public static void ReferenceReportDocuments(List<CommonTypes.ProjectWiseDocument> matchingDocs,
              string sOutFileName )
        {
            try
            {
                // The columns and their order match ReferenceReport, so both methods produce the
                // same sheet layout.
                System.Data.DataTable dtOut = new DataTable("References");
                dtOut.Columns.Add(new DataColumn("ParentFolder", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ParentFileName", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ParentVersion", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ParentIsActiveVersion", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ParentWorkflow", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ParentState", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ParentFileUpdated", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ParentUpdated", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ReferenceFolder", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ReferenceFileName", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ReferenceVersion", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ReferenceIsActiveVersion", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ReferenceWorkflow", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ReferenceState", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ReferenceFileUpdated", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ReferenceUpdated", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ParentFileNameBare", Type.GetType("System.String")));
                dtOut.Columns.Add(new DataColumn("ReferenceFileNameBare", Type.GetType("System.String")));

                // Project paths by ID
                System.Collections.Generic.SortedList<int, string> sortedProjects = new System.Collections.Generic.SortedList<int, string>();

                // Get workflows by ID
                SortedList<int, string> workflowsById = PWWrapper.GetWorkflowsById();

                // Get states by ID
                SortedList<int, string> statesById = PWWrapper.GetStatesById();

                // Iterate through documents
                foreach (CommonTypes.ProjectWiseDocument pwDoc in matchingDocs)
                {
                    // An unparseable or null DocumentGUIDString is logged, and that document is
                    // skipped. Only this parse is guarded per document.
                    System.Guid parentDocumentGuid = new Guid();
                    try
                    {
                        parentDocumentGuid = new System.Guid(pwDoc.DocumentGUIDString);
                    }
                    catch (Exception exsql)
                    {
                        BPSUtilities.WriteLog("Error: {0}\n{1}", exsql.Message, exsql.StackTrace);
                        continue;
                    }

                    // A select result other than 1 skips the document with no log entry.
                    if (1 == PWWrapper.aaApi_GUIDSelectDocument(ref parentDocumentGuid))
                    {
                        string sParentDocName = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.WSdName, 0);
                        int iParentDocId = PWWrapper.aaApi_GetDocumentId(0);
                        // The parent's project is read from the document itself, so parents drawn
                        // from different folders each get their own ParentFolder.
                        int iParentProjectId = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.WSdProjectId, 0);


                        string sParentVersionNumber = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.WSdVersionNumber, 0);
                        int iParentWorkflowId = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.WSdWorkflowId, 0);
                        int iParentStateId = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.WSdStateId, 0);
                        int iParentIsActive = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.WSdIsNotCurrentVersion, 0);
                        string dtParentFileUpdated = "'" + PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.WSdLastModifyDate, 0);
                        string dtParentUpdated = "'" + PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.WSdSavedSet, 0);
                        string sParentMonikerString = PWWrapper.GetMonikerStringFromDocumentIds(iParentProjectId, iParentDocId);

                        

                        string sParentWorkflowName = string.Empty; ;
                        string sParentStateName = string.Empty;

                        if (workflowsById.ContainsKey(iParentWorkflowId))
                            sParentWorkflowName = workflowsById[iParentWorkflowId];
                        if (statesById.ContainsKey(iParentStateId))
                            sParentStateName = statesById[iParentStateId];

                        // Same cache-then-read pattern as for references. The second ContainsKey
                        // always holds after the add.
                        string sParentPath = string.Empty;
                        if (!sortedProjects.ContainsKey(iParentProjectId))
                            sortedProjects.Add(iParentProjectId, PWWrapper.GetProjectNamePath2(iParentProjectId));
                        if (sortedProjects.ContainsKey(iParentProjectId))
                            sParentPath = sortedProjects[iParentProjectId];

                        // Create reference list
                        System.IntPtr refList = PWWrapper.aaApi_GUIDSelectNestedReferencesList(ref parentDocumentGuid, 3, -1);
                        // The GUID list is requested with the arguments 3 and -1, and its size
                        // bounds the loop below.
                        int iRecordCount = PWWrapper.aaApi_GuidListGetSize(refList);
                        

                        // An empty list adds no rows, but the list is still destroyed after this
                        // block.
                        if (iRecordCount > 0)
                        {
                            // Save our references
                            SortedList<Guid, Guid> sortedGuids = new SortedList<System.Guid, System.Guid>();

                            // Add our search document
                            sortedGuids.Add(parentDocumentGuid, parentDocumentGuid);


                            // As in ReferenceReport, sortedGuids starts with the parent and is
                            // kept per parent. Repeats in the list and references back to the
                            // parent add no extra row.
                            for (int iReferenceIndex = 0; iReferenceIndex < iRecordCount; iReferenceIndex++)
                            {
                                // Get the reference GUID
                                Guid referenceGuid = PWWrapper.aaApi_GuidListGetAt(refList, iReferenceIndex);

                                // Check if we have already processed this document
                                if (!sortedGuids.ContainsKey(referenceGuid))
                                {
                                    // Not added so add it
                                    sortedGuids.Add(referenceGuid, referenceGuid);
                                    

                                    // This select replaces the parent's selection, and the
                                    // parent's values are already held in locals. A failed select
                                    // skips the reference with no log entry.
                                    if (1 == PWWrapper.aaApi_GUIDSelectDocument(ref referenceGuid))
                                    {
                                        // Get properties
                                        int iReferenceProjectId = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.WSdProjectId, 0);

                                        // The path is cached on first sight, so the ContainsKey
                                        // check before ReferenceFolder always holds.
                                        if (!sortedProjects.ContainsKey(iReferenceProjectId))
                                            sortedProjects.Add(iReferenceProjectId, PWWrapper.GetProjectNamePath2(iReferenceProjectId));

                                        string sReferenceDocName = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.WSdName, 0);
                                        int iReferenceDocId = PWWrapper.aaApi_GetDocumentId(0);
                                        string sReferenceVersionNumber = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.WSdVersionNumber, 0);
                                        int iReferenceWorkflowId = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.WSdWorkflowId, 0);
                                        int iReferenceStateId = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.WSdStateId, 0);
                                        int iReferenceIsActive = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.WSdIsNotCurrentVersion, 0);
                                        string dtReferenceFileUpdated = "'" + PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.WSdLastModifyDate, 0);
                                        string dtReferenceUpdated = "'" + PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.WSdSavedSet, 0);

                                        string sReferenceWorkflowName = string.Empty;
                                        string sReferenceStateName = string.Empty;

                                        if (workflowsById.ContainsKey(iReferenceWorkflowId))
                                            sReferenceWorkflowName = workflowsById[iReferenceWorkflowId];
                                        if (statesById.ContainsKey(iReferenceStateId))
                                            sReferenceStateName = statesById[iReferenceStateId];
                                        DataRow newDataRow = dtOut.NewRow();

                                        newDataRow["ParentFolder"] = sParentPath;
                                        newDataRow["ParentFileName"] = string.Format("{0}|{1}", sParentMonikerString, sParentDocName);
                                        newDataRow["ParentVersion"] = sParentVersionNumber;
                                        newDataRow["ParentIsActiveVersion"] = (0 == iParentIsActive) ? "Yes" : "No";
                                        newDataRow["ParentWorkflow"] = sParentWorkflowName;
                                        newDataRow["ParentState"] = sParentStateName;
                                        newDataRow["ParentFileUpdated"] = dtParentFileUpdated;
                                        newDataRow["ParentUpdated"] = dtParentUpdated;
                                        newDataRow["ParentFileNameBare"] = sParentDocName;
                                        newDataRow["ReferenceVersion"] = sReferenceVersionNumber;
                                        newDataRow["ReferenceIsActiveVersion"] = (0 == iReferenceIsActive) ? "Yes" : "No";
                                        newDataRow["ReferenceWorkflow"] = sReferenceWorkflowName;
                                        newDataRow["ReferenceState"] = sReferenceStateName;
                                        newDataRow["ReferenceFileUpdated"] = dtReferenceFileUpdated;
                                        newDataRow["ReferenceUpdated"] = dtReferenceUpdated;

                                        if (sortedProjects.ContainsKey(iReferenceProjectId))
                                            newDataRow["ReferenceFolder"] = sortedProjects[iReferenceProjectId];

                                        // The moniker is built from the reference's own project
                                        // and document ids, giving "moniker|name" as for the
                                        // parent.
                                        newDataRow["ReferenceFileName"] = string.Format("{0}|{1}", PWWrapper.GetMonikerStringFromDocumentIds(iReferenceProjectId, iReferenceDocId), sReferenceDocName);
                                        newDataRow["ReferenceFileNameBare"] = sReferenceDocName;
                                        dtOut.Rows.Add(newDataRow);

                                    }
                                }
                            }
                        }

                        // Free the guid list
                        PWWrapper.aaApi_GuidListDestroy(refList);
                        

                    }

                    
                }

                // The output stage matches ReferenceReport: nothing is written for an empty table,
                // XLSX is tried first, then the .xml fallback.
                if (dtOut.Rows.Count > 0)
                {
                    try
                    {
                        System.Data.DataSet dataSet = new DataSet();
                        dtOut.DefaultView.Sort = "ParentFolder, ParentFileNameBare, ReferenceFolder, ReferenceFileNameBare";
                        System.Data.DataTable sortedTable = dtOut.DefaultView.ToTable();
                        dataSet.Tables.Add(sortedTable);

                        if (!XLSXDataSetTools.DataSetToXLSX(dataSet, sOutFileName))
                        {
                            string sCsvFileName = Path.Combine(Path.GetDirectoryName(sOutFileName), Path.GetFileNameWithoutExtension(sOutFileName) + ".xml");
                            if (XMLSpreadsheetDatasetTools.WriteDatasetToXMLSpreadsheet(dataSet, sCsvFileName))
                            {
                                BPSUtilities.WriteLog("Wrote " + sCsvFileName + ". (Writing XLSX file failed so XML spreadsheet format was used).");
                            }
                        }
                        else
                        {
                            System.Console.WriteLine("Wrote '{0}'", sOutFileName);
                        }
                    }
                    catch (Exception exsave)
                    {
                        // A save failure is written to the log, and the method still returns
                        // normally.
                        BPSUtilities.WriteLog("Error: {0}\n{1}", exsave.Message, exsave.StackTrace);
                        BPSUtilities.WriteLog(string.Format("Error: {0}\n{1}", exsave.Message, exsave.StackTrace));
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything escaping the per-document code, such as a failing API call
                // after the GUID parse. Documents after the one that failed are not processed.
                BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            }
        }
    }
}
