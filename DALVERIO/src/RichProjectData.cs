/*
 * Works with project-wise projects that carry a class (rich projects) through the PWWrapper API.
 * It creates a project by copying a named template, and it reads rich projects under a folder into
 * DataTables: the projects with their properties, per-project document attribute sums and
 * averages, per workflow-and-state document counts, and one export table per project type.
 * GetRichProjectsTable supplies the project list for both document summaries. Many PWWrapper calls
 * act on a selection made by an earlier select call, so the select call must come before the
 * index-based property reads that follow it. Failures are written to the log and the methods
 * return 0, -1, false or an empty or partial result rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PWWrapper;
using System.Data;

namespace DALVERIO
{
    class RichProjectData
    {
        /// <summary>
        /// Returns the project id of the child of the template root whose name equals
        /// sTemplateName, compared case-insensitively, and which has a project type above zero. It
        /// returns 0 when the root has no children or none match. The loop does not stop at a
        /// match, so if several children match, the last one in selection order wins.
        /// </summary>
        private static int GetTemplateProjectId(string sTemplateName)
        {
            // The template root id comes from numeric setting 144. Its children are selected next
            // and read back by index 0 to cParRet-1.
            int iTemplateRoot = PWWrapper.GetPWNumericSetting(144);

            int cParRet = PWWrapper.aaApi_SelectChildProjects(iTemplateRoot);
            int iTemplateProjectId = 0;
            if (cParRet > 0)
            {
                for (int iChildProjects = 0; iChildProjects < cParRet; iChildProjects++)
                {
                    if (sTemplateName.ToLower() == PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.Name, iChildProjects).ToLower() // Found template
                        && PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.iProjectType, iChildProjects) > 0    // It is a project rather than folder
                        )
                    {
                        iTemplateProjectId = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.ProjectID, iChildProjects);
                    }
                }
            }
            return iTemplateProjectId;
        }
        /// <summary>
        /// Selects the template project and compares its class id with the requested project type.
        /// It returns false when the select does not yield exactly one row.
        /// </summary>
        private static bool IsCorrectProjectType(int iTemplateProjectId, int iProjectTypeId)
        {
            // Check out the template project type
            if (1 == PWWrapper.aaApi_SelectProject(iTemplateProjectId))
            {
                // After a single-project select, index 0 addresses that project's row.
                return iProjectTypeId == PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.PJCLASS_ID, 0);
            }
            return false;
        }
        /// <summary>
        /// Copies the source project under lParentProjectId. It then finds the copy among the
        /// parent's children and renames it to szProjectNameP, setting its name and description. It
        /// returns true only when the copy, the lookup and the rename all succeed.
        /// lCreatedProjectIdP is set as soon as the copy is found, so it may hold an id even when
        /// the method returns false. iEnvId, iStorageId and iWorkflowId are not used in the body.
        /// </summary>
        private static bool CopyProject(int lSourceProjectId, string sSourceName, int lParentProjectId, string szProjectNameP, ref int lCreatedProjectIdP, bool bCopyDocuments, int iEnvId, int iStorageId, int iWorkflowId)
        {
            int lCopiedProjectId = 0;
            // With bCopyDocuments the copy takes all files and their logical relations. Without
            // it, the integrity-check flag is set instead. User rights and the change-propagation
            // file flag are requested in both cases.
            if (PWWrapper.aaApi_CopyProject(lSourceProjectId, lParentProjectId, (bCopyDocuments ? PWWrapper.ProjectCopyDeleteAndExportFlags.CopyAllFilesAndRelogicals : 0)
                                                                | PWWrapper.ProjectCopyDeleteAndExportFlags.CopyUserRights | PWWrapper.ProjectCopyDeleteAndExportFlags.CreateChangePropaFile
                                                                | (bCopyDocuments? 0: PWWrapper.ProjectCopyDeleteAndExportFlags.CheckFilesForIntegrity)
                                                                , IntPtr.Zero, IntPtr.Zero, ref lCopiedProjectId))
            {
                // After the copy, the parent's children are selected again and the new project is
                // found by the template's name. The copy still carries the source name at this
                // point and only gets its new name in the rename below. This lookup must therefore match
                // sSourceName, not szProjectNameP.
                int cParRet = PWWrapper.aaApi_SelectChildProjects(lParentProjectId);

                // If the parent already held a child with the template's name, the first such
                // child in selection order is taken as the copy.
                for (int iChildProjects = 0; iChildProjects < cParRet; iChildProjects++)
                {
                    if (sSourceName.ToLower() == PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.Name, iChildProjects).ToLower()) // Found our new copied project id
                    {
                        lCreatedProjectIdP = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.ProjectID, iChildProjects);
                        // A failed rename is logged and the method returns false, so the
                        // caller does not take the copy that still has the template's name as
                        // the new project.
                        if (!PWWrapper.aaApi_ModifyProject(lCreatedProjectIdP, -1, -1, -1, szProjectNameP, szProjectNameP))
                        {
                            BPSUtilities.WriteLog(string.Format("Error renaming project '{0}' to '{1}'. {2}.",
                                PWWrapper.GetProjectNamePath(lCreatedProjectIdP),
                                szProjectNameP,
                                PWWrapper.aaApi_GetLastErrorId()));
                            return false;
                        }
                        return true;
                    }
                }

            }
            return false;
        }
        /// <summary>
        /// Creates a project at sProjectPath by copying the named template and returns the new
        /// project id, or 0 on any failure. The template must exist and be of class iProjectTypeId.
        /// The last path segment becomes the new name and the rest becomes the parent path, which
        /// is built when missing.
        /// </summary>
        public static int CreateProjectFromTemplate(string sProjectPath, string sTemplateName, int iProjectTypeId, int iEnvId, int iStorageId, int iWorkflowId)
        {
            int iCreatedProjectNo = 0;
            int iTemplateProjectId = RichProjectData.GetTemplateProjectId(sTemplateName);
            if (iTemplateProjectId > 0)
            {
                if (RichProjectData.IsCorrectProjectType(iTemplateProjectId, iProjectTypeId))
                {
                    int lParentNewProjectId = 0;

                    // Splits on backslashes and drops empty entries, so leading, trailing or
                    // doubled separators are ignored. For example, "\A\\B\C\" gives A, B, C.
                    string[] arDirectories = sProjectPath.Split("\\".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    string sProjectName = string.Empty;
                    string sParentPath = string.Empty;
                    if (arDirectories.Length > 1)
                    {
                        // With A, B, C the name is "C" and the loop rebuilds the parent as "A\B",
                        // joining segments with single backslashes.
                        sProjectName = arDirectories[arDirectories.Length - 1];
                        for (int i = 0; i < arDirectories.Length - 1; i++)
                        {
                            if (i > 0)
                            {
                                sParentPath += "\\";
                                sParentPath += arDirectories[i];
                            }
                            else
                            {
                                sParentPath = arDirectories[i];
                            }
                        }
                    }
                    else if (arDirectories.Length == 1)
                    {
                        // A single segment leaves sParentPath empty, so lParentNewProjectId stays
                        // 0 and the copy is placed under parent id 0. An empty path leaves the
                        // name empty as well.
                        sProjectName = arDirectories[0];
                    }

                    if (!string.IsNullOrEmpty(sParentPath))
                    {
                        // A workflow id of 0 selects the overload that takes no workflow. Any
                        // other value is passed on to the folders that get built.
                        if (iWorkflowId == 0)
                            lParentNewProjectId = PWWrapper.BuildPathWithBackslashesOnly(sParentPath, -1, iEnvId, iStorageId);
                        else
                            lParentNewProjectId = PWWrapper.BuildPathWithBackslashesOnly(sParentPath, -1, iEnvId, iStorageId, iWorkflowId);
                    }
                    int iCreatedProjId = 0;

                    // The template's own name is passed so CopyProject can find the copy before
                    // renaming it. Whether documents are copied comes from the CopyDocuments
                    // setting.
                    if (CopyProject(iTemplateProjectId, sTemplateName, lParentNewProjectId, sProjectName, ref iCreatedProjId, BPSUtilities.GetBooleanSetting("CopyDocuments"), iEnvId, iStorageId, iWorkflowId))
                    {
                        iCreatedProjectNo = iCreatedProjId;
                    }
                }
                else
                {
                    BPSUtilities.WriteLog(string.Format("Template project '{0}' is not project of type '{1}'",
                        sTemplateName,
                        ECComponentAssembly.ODSDataWrapper.GetClassNameFromClassId(iProjectTypeId)));
                }
            }
            else
            {
                BPSUtilities.WriteLog(string.Format("Template project '{0}' not found", sTemplateName));
            }
            return iCreatedProjectNo;
        }
        /// <summary>
        /// Returns the attribute's association type as its data type, or -1 when the attribute is
        /// not found or its common properties cannot be read. The name and prompt buffers hold 256
        /// characters. iAttrId is passed by reference, so the call may overwrite the local copy.
        /// </summary>
        public static int GetAttributeDataType(int iAttrId)
        {
            int iDataType = -1;
            IntPtr m_AttributeHandle = IntPtr.Zero;
            if (PWWrapper.aaOApi_FindAttribute(ref m_AttributeHandle, iAttrId))
            {
                StringBuilder sAttributeName = new StringBuilder(256);
                StringBuilder sAttributePrompt = new StringBuilder(256);
                int iLength = 0, iAssociationType = 0, iDataMapping = 0;
                if (PWWrapper.aaOApi_GetAttributeCmnProps(m_AttributeHandle, 
                        ref iAttrId, sAttributeName, sAttributePrompt, ref iLength, ref iAssociationType, ref iDataMapping))
                    iDataType = iAssociationType;
            }
            return iDataType;
        }
        /// <summary>
        /// Returns a DataSet with the rich-project table and a DocumentValues table holding one row
        /// per project. Each row has the project's document count and, when an attribute name is
        /// given, the sum and average of that attribute across the project's documents. The key
        /// property column is added only when sProjectProperty is not empty.
        /// </summary>
        public static DataSet GetDocumentValuesFromProjects(string sSourceFolder, bool bOriginalsOnly, string sProjectProperty, string sDocumentAttributeName)
        {
            DataTable dtbProjects = GetRichProjectsTable(sSourceFolder, sProjectProperty);

            List<string> lsDocumentAttributeNames = new List<string>();
            lsDocumentAttributeNames.Add(sDocumentAttributeName);

            DataTable dtbDocumentValues = new DataTable("DocumentValues");
            if (!string.IsNullOrEmpty(sProjectProperty))
                dtbDocumentValues.Columns.Add(new DataColumn(sProjectProperty, typeof(string)));
            dtbDocumentValues.Columns.Add(new DataColumn("ProjectId", typeof(int)));
            dtbDocumentValues.Columns.Add(new DataColumn("PWPath", typeof(string)));
            dtbDocumentValues.Columns.Add(new DataColumn("CurrentTime", typeof(string)));
            dtbDocumentValues.Columns.Add(new DataColumn("DocumentCount", typeof(int)));
            if (!string.IsNullOrEmpty(sDocumentAttributeName))
            {
                // The column names are derived from the attribute name. For the attribute
                // "Weight", they are SumOfWeight and AverageOfWeight.
                dtbDocumentValues.Columns.Add(new DataColumn("SumOf" + sDocumentAttributeName, typeof(double)));
                dtbDocumentValues.Columns.Add(new DataColumn("AverageOf" + sDocumentAttributeName, typeof(double)));
            }

            foreach (DataRow dtrProject in dtbProjects.Rows)
            {
                int iProjectId = (int)dtrProject["ProjectId"];
                // The timestamp is taken per project just before its search. Rows can therefore
                // differ by the time the earlier searches took.
                string sCurrentTime = "'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); // to store the time used in the document search, with a '
                // Each project is searched, and lsDocumentAttributeNames asks the search to return
                // the single requested attribute as a column.
                DataTable dtbDocuments = PWSearchAssembly.PWSearch.SearchForDocumentsWithStatesAndDatesAndReturnColumns(iProjectId, true,
                    string.Empty, false, false, false, String.Empty, String.Empty, String.Empty, bOriginalsOnly, 0, new SortedList<string, string>(),
                    new List<int>(), string.Empty, string.Empty, false, lsDocumentAttributeNames);

                double dSumValue = 0.0;

                DataRow drNewValue = dtbDocumentValues.NewRow();
                if (!string.IsNullOrEmpty(sProjectProperty))
                    drNewValue[sProjectProperty] = dtrProject[sProjectProperty].ToString();

                drNewValue["ProjectId"] = iProjectId;
                drNewValue["PWPath"] = dtrProject["PWPath"];
                drNewValue["DocumentCount"] = dtbDocuments.Rows.Count;
                drNewValue["CurrentTime"] = sCurrentTime;

                if (!string.IsNullOrEmpty(sDocumentAttributeName))
                {
                    if (dtbDocuments.Rows.Count > 0)
                    {
                        foreach (DataRow dtrDocument in dtbDocuments.Rows)
                        {
                            // Values that do not parse count as 0 but still count as documents in
                            // the average. For example, "2", "4" and "x" give a sum of 6 and an
                            // average of 6 / 3 = 2.
                            string sValue = dtrDocument[sDocumentAttributeName].ToString();
                            double dValue = 0.0;
                            double.TryParse(sValue, out dValue);
                            dSumValue = dSumValue + dValue;
                        }
                        drNewValue["SumOf" + sDocumentAttributeName] = dSumValue;
                        // The average divides by the number of rows the search returned. A project
                        // with no documents skips this block and leaves both columns as DBNull.
                        drNewValue["AverageOf" + sDocumentAttributeName] = dSumValue = dSumValue / dtbDocuments.Rows.Count;
                    }
                }
                dtbDocumentValues.Rows.Add(drNewValue);
            }

            DataSet dSet = new DataSet();
            dSet.Tables.Add(dtbProjects);
            dSet.Tables.Add(dtbDocumentValues);
            return dSet;
        }
        /// <summary>
        /// Returns the rich-project table and a DocumentStateCounts table. The second table has one
        /// row for each workflow-and-state pair found among a project's documents, with the
        /// workflow and state names and the number of documents in that pair. A project with no
        /// documents adds no rows.
        /// </summary>
        public static DataSet GetDocumentStateCountsFromProjects(string sSourceFolder, bool bOriginalsOnly, string sProjectProperty)
        {
            DataTable dtbProjects = GetRichProjectsTable(sSourceFolder, sProjectProperty);

            // Get the states Ids and names because they don't seem to be available through document properties
            int iAllStates = PWWrapper.aaApi_SelectAllStates();
            // Id-to-name lookups are seeded with 0 as "None". The ContainsKey check keeps a
            // repeated id from making SortedList.Add throw, and the first name seen for an id is
            // kept.
            SortedList<int, string> slStates = new SortedList<int, string>();
            slStates.Add(0, "None");
            for (int iCurrentState = 0; iCurrentState < iAllStates; iCurrentState++)
            {
                if (!slStates.ContainsKey(PWWrapper.aaApi_GetStateId(iCurrentState)))
                {
                    slStates.Add(PWWrapper.aaApi_GetStateId(iCurrentState), PWWrapper.aaApi_GetStateStringProperty(PWWrapper.StateProperty.Name, iCurrentState));
                }
            }

            int iAllWorkflows = PWWrapper.aaApi_SelectAllWorkflows();
            SortedList<int, string> slWorkflows = new SortedList<int, string>();
            slWorkflows.Add(0, "None");
            for (int iCurrentWorkflow = 0; iCurrentWorkflow < iAllWorkflows; iCurrentWorkflow++)
            {
                if (!slWorkflows.ContainsKey(PWWrapper.aaApi_GetWorkflowId(iCurrentWorkflow)))
                {
                    slWorkflows.Add(PWWrapper.aaApi_GetWorkflowId(iCurrentWorkflow), PWWrapper.aaApi_GetWorkflowStringProperty(PWWrapper.WorkflowProperty.WF_WORKFLOW_NAME, iCurrentWorkflow));
                }
            }

            DataTable dtbDocumentStateCounts = new DataTable("DocumentStateCounts");
            if (!string.IsNullOrEmpty(sProjectProperty))
                dtbDocumentStateCounts.Columns.Add(new DataColumn(sProjectProperty, typeof(string)));
            dtbDocumentStateCounts.Columns.Add(new DataColumn("ProjectId", typeof(int)));
            dtbDocumentStateCounts.Columns.Add(new DataColumn("PWPath", typeof(string)));
            dtbDocumentStateCounts.Columns.Add(new DataColumn("CurrentTime", typeof(string)));
            dtbDocumentStateCounts.Columns.Add(new DataColumn("DocumentCount", typeof(int)));
            dtbDocumentStateCounts.Columns.Add(new DataColumn("WorkflowName", typeof(string)));
            dtbDocumentStateCounts.Columns.Add(new DataColumn("StateName", typeof(string)));
            dtbDocumentStateCounts.Columns.Add(new DataColumn("DocumentsInStateCount", typeof(int)));

            foreach (DataRow dtrProject in dtbProjects.Rows)
            {
                int iProjectId = (int)dtrProject["ProjectId"];

                string sCurrentTime = "'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); // to store the time used in the document search, with a '
                DataTable dtbDocumentDetails = PWSearchAssembly.PWSearch.SearchForDocumentsReturningWorkflowsStatesFileSizes(iProjectId, true,
                    string.Empty, false, false, false, String.Empty, String.Empty, String.Empty, bOriginalsOnly, 0, new SortedList<string, string>(), false);
                // Groups the project's documents by workflow id and state id. Both columns are
                // read as int, so the search result must hold non-null ints there. For example, 5
                // documents with 3 in workflow 1 and state 2 and 2 in workflow 1 and state 3 give
                // two groups, with counts 3 and 2.
                var query =
                    from document in dtbDocumentDetails.AsEnumerable()
                    group document by new
                    {
                        WorkflowId = document.Field<int>("DocumentWorkflowId"),
                        StateId = document.Field<int>("DocumentStateId")
                    } into g
                    select new
                    {
                        WorkflowID = g.Key.WorkflowId,
                        StateID = g.Key.StateId,
                        DocumentsInStateCount = g.Count()
                    };

                foreach (var grouping in query)
                {
                    DataRow drNewValue = dtbDocumentStateCounts.NewRow();
                    if (!string.IsNullOrEmpty(sProjectProperty))
                        drNewValue[sProjectProperty] = dtrProject[sProjectProperty].ToString();
                    // DocumentCount is the project's total document count and is repeated on every
                    // group row. In the 5-document example, both rows carry 5.
                    drNewValue["DocumentCount"] = dtbDocumentDetails.Rows.Count;
                    drNewValue["CurrentTime"] = sCurrentTime;

                    drNewValue["ProjectId"] = iProjectId;
                    drNewValue["PWPath"] = dtrProject["PWPath"];
                    drNewValue["DocumentCount"] = dtbDocumentDetails.Rows.Count;
                    drNewValue["CurrentTime"] = sCurrentTime;


                    // An id missing from the lookup, such as a state deleted after the lookup was
                    // built, is shown as "None".
                    drNewValue["WorkflowName"] = slWorkflows.ContainsKey(grouping.WorkflowID) ? slWorkflows[grouping.WorkflowID] : "None";
                    drNewValue["StateName"] = slStates.ContainsKey(grouping.StateID) ? slStates[grouping.StateID] : "None";
                    drNewValue["DocumentsInStateCount"] = grouping.DocumentsInStateCount;

                    dtbDocumentStateCounts.Rows.Add(drNewValue);
                }
            }
            DataSet dSet = new DataSet();
            dSet.Tables.Add(dtbProjects);
            dSet.Tables.Add(dtbDocumentStateCounts);
            return dSet;
        }
        /// <summary>
        /// Returns a RichProjects table with one row per project under sSourceFolder that has a
        /// class id above 0. Each row gets its value for sKeyPropertyName when the project has that
        /// property, and its PWPath. An empty source folder searches from project id 0. Errors on
        /// one project are logged and that project is left out. An error outside the loop is logged
        /// and returns whatever was built so far.
        /// </summary>
        public static DataTable GetRichProjectsTable(string sSourceFolder, string sKeyPropertyName)
        {
            int iSourceProjectId = 0;
            DataTable dtProjects = new DataTable("RichProjects");
            try
            {
                BPSUtilities.WriteLog("Source folder is '{0}'", sSourceFolder);
                if (!string.IsNullOrEmpty(sSourceFolder))
                    iSourceProjectId = PWWrapper.GetProjectNoFromPath(sSourceFolder);
                BPSUtilities.WriteLog("Begin searching for projects...");
                DataTable dtProjectList = PWSearchAssembly.PWSearch.GetAllProjectsInBranch(iSourceProjectId, false);
                // The key property column is added before the clone, so dtProjects inherits it
                // together with the search result's columns.
                dtProjectList.Columns.Add(new DataColumn(sKeyPropertyName, typeof(string)));
                DataRow[] drRichProjects = dtProjectList.Select("ClassID > 0");
                BPSUtilities.WriteLog("Found {0} rich projects.", drRichProjects.Length);
                // Clone copies only the schema. Rows are then added from their ItemArray values,
                // so dtProjects gets its own rows rather than rows that belong to the search
                // result table.
                dtProjects = dtProjectList.Clone();
                foreach (DataRow dtrProject in drRichProjects)
                {
                    try
                    {
                        int iProjectId = (int)dtrProject["ProjectID"];
                        int iProjectType = (int)dtrProject["ClassID"];
                        int iEnvId = (int)dtrProject["InstanceID"];

                        if (!string.IsNullOrEmpty(sKeyPropertyName))
                        {
                            SortedList<string, string> ProjectPropertyValues = PWWrapper.GetProjectPropertyValuesInList(iProjectId);
                            if (ProjectPropertyValues.ContainsKey(sKeyPropertyName))
                            {
                                dtrProject[sKeyPropertyName] = ProjectPropertyValues[sKeyPropertyName];
                            }
                        }
                        // PWPath is written into the search row before its values are copied, so
                        // the copied row carries the path too.
                        dtrProject["PWPath"] = PWWrapper.GetProjectNamePath2(iProjectId);
                        dtProjects.Rows.Add(dtrProject.ItemArray);
                    }
                    catch (Exception ex)
                    {
                        BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
                    }

                }
            }
            catch (Exception ex)
            {
                BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            }
            return dtProjects;
        }
        /// <summary>
        /// Builds one DataTable per rich project type, named after the type, or only for
        /// sTargetProjectType when it is given, matched case-insensitively. Each project of that
        /// type under the source folder is exported as a row holding its existing path, folder name
        /// and description, class property values and, in o_projectno, its source id. It returns an
        /// empty DataSet when no project types exist.
        /// </summary>
        public static DataSet DoExport(string sSourceFolder, string sTargetProjectType)
        {
            SortedList<int, string> ProjectTypesByIds = ECComponentAssembly.ODSDataWrapper.GetListOfProjectTypesByIds();
            if (ProjectTypesByIds.Count == 0)
            {
                BPSUtilities.WriteLog("No rich project types found");
                return new DataSet();
            }
            DataSet dTableProjects = new DataSet();
            foreach (int ProjectTypeId in ProjectTypesByIds.Keys)
            {
                if (!string.IsNullOrEmpty(sTargetProjectType))
                {
                    if (sTargetProjectType.ToLower() != ProjectTypesByIds[ProjectTypeId].ToLower())
                    {
                        continue;
                    }

                }
                DataTable dtProjects = new DataTable(ProjectTypesByIds[ProjectTypeId]);
                SortedList<string, int> ProjectProperties = PWWrapper.GetClassPropertyIdsInList(ProjectTypeId);
                // Column order is fixed: the path and folder columns come first, then one string
                // column per class property, then coordinates, CopyDocuments,
                // TemplateSecurityColumn and o_projectno. Several of these columns are left empty
                // here.
                dtProjects.Columns.Add(new DataColumn("ExistingProjectPath", System.Type.GetType("System.String")));
                dtProjects.Columns.Add(new DataColumn("FolderName", System.Type.GetType("System.String")));
                dtProjects.Columns.Add(new DataColumn("FolderDescription", System.Type.GetType("System.String")));
                dtProjects.Columns.Add(new DataColumn("NewParentPath", System.Type.GetType("System.String")));
                dtProjects.Columns.Add(new DataColumn("TemplateName", System.Type.GetType("System.String")));
                dtProjects.Columns.Add(new DataColumn("NewStorage", System.Type.GetType("System.String")));
                foreach (string sPropertyName in ProjectProperties.Keys)
                {
                    // The projecttypeid property gets no column, and the Contains check keeps a
                    // property name that matches an earlier column from being added twice.
                    if (sPropertyName.ToLower() == "projecttypeid")
                    {
                        continue;
                    }
                    else if (!dtProjects.Columns.Contains(sPropertyName))
                        dtProjects.Columns.Add(new DataColumn(sPropertyName, System.Type.GetType("System.String")));
                }
                dtProjects.Columns.Add(new DataColumn("ProjectLatitude", System.Type.GetType("System.String")));
                dtProjects.Columns.Add(new DataColumn("ProjectLongitude", System.Type.GetType("System.String")));
                dtProjects.Columns.Add(new DataColumn("CopyDocuments", typeof(int)));
                dtProjects.Columns.Add(new DataColumn("TemplateSecurityColumn", typeof(string)));
                dtProjects.Columns.Add(new DataColumn("o_projectno", typeof(int)));
                dTableProjects.Tables.Add(dtProjects);
            }
            BPSUtilities.WriteLog("Found project types:");
            foreach (DataTable dt in dTableProjects.Tables)
            {
                BPSUtilities.WriteLog(string.Format("\t{0}", dt.TableName));
            }
            int iSourceProjectId = 0;
            try
            {
                BPSUtilities.WriteLog("Source folder is '{0}'", sSourceFolder);
                if (!string.IsNullOrEmpty(sSourceFolder))
                    iSourceProjectId = PWWrapper.GetProjectNoFromPath(sSourceFolder);
                BPSUtilities.WriteLog("Begin searching for projects...");
                DataTable dtProjects = PWSearchAssembly.PWSearch.GetAllProjectsInBranch(iSourceProjectId, false);
                SortedList<int, int> dtProjectsLookUp = new SortedList<int, int>();
                DataRow[] drRichProjects = dtProjects.Select("ClassID > 0");
                BPSUtilities.WriteLog("Found {0} rich projects.", drRichProjects.Length);
                foreach (DataRow dtrProject in drRichProjects)
                {
                    try
                    {
                        int iProjectId = (int)dtrProject["ProjectID"];
                        int iProjectType = (int)dtrProject["ClassID"];
                        int iEnvId = (int)dtrProject["InstanceID"];
                        // A project is skipped when its class is not a known project type, when it
                        // does not match the target type, or when it has no property values.
                        if (iProjectType > 0 && ProjectTypesByIds.ContainsKey(iProjectType))
                        {
                            if (!string.IsNullOrEmpty(sTargetProjectType))
                            {
                                if (sTargetProjectType.ToLower() != ProjectTypesByIds[iProjectType].ToLower())
                                {
                                    continue;
                                }

                            }
                            SortedList<string, string> ProjectPropertyValues = PWWrapper.GetProjectPropertyValuesInList(iProjectId);
                            if (ProjectPropertyValues.Count > 0)
                            {
                                string sProjectPath = PWWrapper.GetProjectNamePath(iProjectId);
                                // A type filtered out by sTargetProjectType has no table, so the
                                // Contains check keeps its projects from being looked up.
                                if (!dTableProjects.Tables.Contains(ProjectTypesByIds[iProjectType]))
                                {
                                    continue;
                                }
                                DataRow dtProjectCopy = dTableProjects.Tables[ProjectTypesByIds[iProjectType]].NewRow();
                                dtProjectCopy["o_projectno"] = iProjectId;
                                dtProjectCopy["ExistingProjectPath"] = sProjectPath;


                                // Name and description are read only when selecting the single
                                // project succeeds, and otherwise stay DBNull.
                                if (PWWrapper.aaApi_SelectProject(iProjectId) == 1)
                                {
                                    dtProjectCopy["FolderName"] = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.Name, 0);
                                    dtProjectCopy["FolderDescription"] = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.Description, 0);
                                }
                                foreach (string sPropertyName in ProjectPropertyValues.Keys)
                                {
                                    // A property with no matching column makes the assignment
                                    // throw. That throw is logged, and only that property is
                                    // skipped, not the whole row.
                                    try
                                    {
                                        if (sPropertyName.ToLower() != "projecttypeid")
                                            dtProjectCopy[sPropertyName] = ProjectPropertyValues[sPropertyName];
                                    }
                                    catch (Exception ex)
                                    {
                                        BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
                                    }
                                }


                                // With a source folder, the row is added only when the project's
                                // path starts with that folder, compared case-insensitively. With
                                // no source folder, every row is added.
                                if (!string.IsNullOrEmpty(sSourceFolder) && sProjectPath.ToLower().StartsWith(sSourceFolder.ToLower())
                                    || string.IsNullOrEmpty(sSourceFolder))
                                {
                                    if (!dTableProjects.Tables.Contains(ProjectTypesByIds[iProjectType]))
                                    {
                                        continue;
                                    }
                                    dTableProjects.Tables[ProjectTypesByIds[iProjectType]].Rows.Add(dtProjectCopy);
                                    BPSUtilities.WriteLog(string.Format("Type: {0} Record: {1}", ProjectTypesByIds[iProjectType], dTableProjects.Tables[ProjectTypesByIds[iProjectType]].Rows.Count));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            }
            return dTableProjects;
        }
        /// <summary>
        /// For each attribute id in slProps, taken from the values of its name-to-id pairs, this
        /// reads the attribute. It then removes the attribute's ForceToList qualifier row when the
        /// qualifier's value is not 0, and sets its control type to 0 when it is above 0. Both
        /// changes are made by SQL run through views over the ods_attrqualifier and ods_attrdb
        /// tables.
        /// </summary>
        static void FixProjectPropertiesForWriting(SortedList<string, int> slProps)
        {
            foreach (KeyValuePair<string, int> kvp in slProps)
            {
                int iAttrType = -1;
                IntPtr m_pAttrObj = IntPtr.Zero;
                if (PWWrapper.aaOApi_FindAttribute(ref m_pAttrObj, kvp.Value))
                {
                    StringBuilder sAttrName = new StringBuilder(256);
                    StringBuilder sAttrPrompt = new StringBuilder(256);
                    int iLength = 0;
                    int iAssociationType = 0;
                    int iDataMapping = 0;
                    int iAttrVerId = 0;
                    // The data type read here is kept in iAttrType but does not decide anything
                    // below. Only the name is logged.
                    if (PWWrapper.aaOApi_GetAttributeCmnProps(m_pAttrObj, ref iAttrVerId,
                           sAttrName, sAttrPrompt, ref iLength,
                           ref iAssociationType, ref iDataMapping))
                        iAttrType = iAssociationType;
                    BPSUtilities.WriteLog("Name: {0}", sAttrName.ToString());
                    {
                        int iControlType = 0;
                        StringBuilder sTableName = new StringBuilder(256);
                        PWWrapper.aaOApi_GetAttributeDbProps(m_pAttrObj, ref iControlType, sTableName);

                        IntPtr m_pQualifierObj = IntPtr.Zero;
                        // The qualifier is looked up by name, and a qualifier id of 0 or less
                        // skips the ForceToList step.
                        PWWrapper.aaOApi_FindQualifierByName("ForceToList", ref m_pQualifierObj);
                        int iforceToListQualId = PWWrapper.aaOApi_GetQualifierId(m_pQualifierObj);
                        if (iforceToListQualId > 0)
                        {
                            int iValue1 = 0;
                            int QualType = 0;
                            int iValue2 = 0;
                            PWWrapper.aaOApi_GetAttributeQualifierProperties(m_pAttrObj, iforceToListQualId, 0, ref iValue1, ref QualType, ref iValue2);
                            BPSUtilities.WriteLog("ForceToList, ID: {0}, Type: {1}, Val: {2}", iforceToListQualId, QualType, iValue2);
                            if (iValue2 != 0)
                            {
                                string sSql =
                                string.Format("Delete from v_ods_attrqualifier where attrid={0} and qualid={1}", kvp.Value, iforceToListQualId);
                                // The create-view result is not checked, so later passes go on to
                                // the delete statement whether or not this create succeeds. Only
                                // the delete's failure is logged.
                                PWWrapper.aaApi_ExecuteSqlStatement("create view v_ods_attrqualifier as select * from ods_attrqualifier");
                                if (!PWWrapper.aaApi_ExecuteSqlStatement(sSql))
                                    BPSUtilities.WriteLog("{0} failed", sSql);
                            }
                        }
                        // A control type above 0 is reset to 0 in the attribute's database
                        // properties through the second view.
                        if (iControlType > 0)
                        {
                            string sSql =
                                string.Format("update v_ods_attrdb set attrcontrol=0 where attrid={0}", kvp.Value);
                            PWWrapper.aaApi_ExecuteSqlStatement("create view v_ods_attrdb as select * from ods_attrdb");
                            if (!PWWrapper.aaApi_ExecuteSqlStatement(sSql))
                                BPSUtilities.WriteLog("{0} failed", sSql);
                        }
                    }

                }
            }

        }
        /// <summary>
        /// Maps an attribute data type code to a readable name, such as Double64 or String. Any
        /// code not listed in the switch returns "None".
        /// </summary>
        static string GetAttributeDataTypeName(int iType)
        {
            string sType = "None";
            switch ((PWWrapper.ODSAttributeDataType)iType)
            {
                case PWWrapper.ODSAttributeDataType.eInt16:
                    sType = "Int16";
                    break;
                case PWWrapper.ODSAttributeDataType.eLong32:
                    sType = "Long32";
                    break;
                case PWWrapper.ODSAttributeDataType.eFloat32:
                    sType = "Float32";
                    break;
                case PWWrapper.ODSAttributeDataType.eDouble64:
                    sType = "Double64";
                    break;
                case PWWrapper.ODSAttributeDataType.eDateTime:
                    sType = "DateTime";
                    break;
                case PWWrapper.ODSAttributeDataType.eTimestamp:
                    sType = "Timestamp";
                    break;
                case PWWrapper.ODSAttributeDataType.eString:
                    sType = "String";
                    break;
                case PWWrapper.ODSAttributeDataType.eRaw:
                    sType = "Raw";
                    break;
                case PWWrapper.ODSAttributeDataType.eLongRaw:
                    sType = "LongRaw";
                    break;
            }
            return sType;
        }
    }
}
