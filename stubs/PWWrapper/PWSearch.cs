// Stand-in for the search library (PWSearchAssembly.PWSearch) of the datasource client: folder
// trees and document searches, answered from the datasource stand-in's store.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PWSearchAssembly
{
    public static class PWSearch
    {
        /// <summary>
        /// The folder and all folders below it (every folder for 0), one row each with its path in
        /// PWPath; the search library's flag changes nothing here.
        /// </summary>
        public static DataTable GetAllProjectsInBranch(int projectId, bool flag)
        {
            string ids = string.Join(",", PWWrapper.PWWrapper.GetBranchProjectNos(projectId, true).Cast<int>());
            DataTable table = PWWrapper.PWWrapper.Query(string.Format(
                "select p.o_projectno as ProjectID, p.o_code as ProjectCode, p.o_projectname as ProjectName, p.o_projectdesc as ProjectDescription, " +
                "p.o_classid as ClassID, p.o_instanceid as InstanceID, p.o_envno as EnvironmentID, p.o_workflowno as WorkflowID, p.o_parentno as ParentID, " +
                "p.o_defaultstor as StorageID, (select count(*) from dms_proj c where c.o_parentno = p.o_projectno) as IsParent, " +
                "(select count(*) from dms_doc d where d.o_projectno = p.o_projectno) as DocumentCount from dms_proj p where p.o_projectno in ({0})", ids.Length == 0 ? "0" : ids));
            table = Typed(table, "ProjectID", "ClassID", "InstanceID", "EnvironmentID", "WorkflowID", "ParentID", "StorageID", "IsParent", "DocumentCount");
            table.Columns.Add("PWPath", typeof(string));
            foreach (DataRow row in table.Rows)
                row["PWPath"] = PWWrapper.PWWrapper.GetProjectNamePath2((int)row["ProjectID"]);
            return table;
        }

        /// <summary>The folders of a branch that hold no documents.</summary>
        public static DataTable GetAllEmptyProjectsInBranch(int projectId, bool flag)
        {
            DataTable table = GetAllProjectsInBranch(projectId, flag);
            foreach (DataRow row in table.Select("DocumentCount > 0"))
                table.Rows.Remove(row);
            return table;
        }

        /// <summary>
        /// Documents of a folder (every folder for 0), with its subfolders or not. The search text
        /// is looked for (* and ? are wildcards) in the name, description and file name as the
        /// three flags say; a document name or file name narrows it further; latestOnly leaves out
        /// the older versions; an environment id keeps the folders of that environment; each
        /// attribute must have the given value.
        /// </summary>
        public static DataTable SearchForDocuments(int projectId, bool subFolders, string searchText, bool inName, bool inDescription, bool inFileName,
            string documentName, string fileName, string savedQuery, bool latestOnly, int environmentId, SortedList<string, string> attributes, bool slow)
        {
            List<int> projects = projectId < 0 ? new List<int>() : PWWrapper.PWWrapper.GetBranchProjectNos(projectId, subFolders || projectId == 0).Cast<int>().ToList();
            string text = string.IsNullOrEmpty(searchText) ? "" : "%" + searchText.Replace('*', '%').Replace('?', '_') + "%";
            DataTable table = PWWrapper.PWWrapper.Query(string.Format(
                "select d.o_projectno as ProjectID, d.o_itemno as DocumentID, d.o_docguid as DocumentGUID, d.o_itemname as DocumentName, " +
                "d.o_filename as DocumentFileName, d.o_itemdesc as DocumentDescription, d.o_version as DocumentVersion, d.o_workflowno as WorkflowID, " +
                "d.o_stateno as StateID, d.o_size as FileSize, d.o_versionseq as DocumentVersionSequence, d.o_updatetime as DocumentUpdateDate, " +
                "(select o_wfname from dms_workflow w where w.o_workflowno = d.o_workflowno) as Workflow, (select o_statename from dms_state s where s.o_stateno = d.o_stateno) as State " +
                "from dms_doc d join dms_proj p on p.o_projectno = d.o_projectno where d.o_projectno in ({0}) " +
                "and (@p0 = '' or (@p1 = 1 and d.o_itemname like @p0) or (@p2 = 1 and d.o_itemdesc like @p0) or (@p3 = 1 and d.o_filename like @p0)) " +
                "and (@p4 = '' or d.o_itemname like @p4) and (@p5 = '' or d.o_filename like @p5) " +
                "and (@p6 = 0 or d.o_original = 0) and (@p7 = 0 or p.o_envno = @p7) " +
                "order by d.o_projectno, d.o_itemname", projects.Count == 0 ? "0" : string.Join(",", projects)),
                text, inName ? 1 : 0, inDescription ? 1 : 0, inFileName ? 1 : 0, (documentName ?? "").Replace('*', '%'), (fileName ?? "").Replace('*', '%'),
                latestOnly ? 1 : 0, environmentId);
            table = Typed(table, "ProjectID", "DocumentID", "WorkflowID", "StateID", "DocumentVersionSequence");
            if (attributes != null && attributes.Count > 0)
                foreach (DataRow row in table.Rows.Cast<DataRow>().ToList())
                {
                    List<SortedList<string, string>> values = PWWrapper.PWWrapper.GetAllAttributesAndAllColumnValuesInList((int)row["ProjectID"], (int)row["DocumentID"]);
                    if (!values.Any(v => attributes.All(a => v.ContainsKey(a.Key) && string.Equals(v[a.Key], a.Value, StringComparison.OrdinalIgnoreCase))))
                        table.Rows.Remove(row);
                }
            return table;
        }

        public static DataTable SearchForDocumentsMinMemory(int projectId, bool subFolders, string searchText, bool inName, bool inDescription, bool inFileName,
            string documentName, string fileName, string savedQuery, bool latestOnly, int environmentId, SortedList<string, string> attributes, bool slow)
        {
            return SearchForDocuments(projectId, subFolders, searchText, inName, inDescription, inFileName, documentName, fileName, savedQuery, latestOnly, environmentId, attributes, slow);
        }

        /// <summary>
        /// Runs a saved search (dms_query) by name: its folder (with subfolders or not), its search
        /// text in names, descriptions and file names, and its document and file name patterns.
        /// </summary>
        public static DataTable SearchForDocumentsByQueryName(string queryName, bool slow)
        {
            DataTable query = PWWrapper.PWWrapper.Query("select * from dms_query where lower(o_name) = lower(@p0)", queryName);
            if (query.Rows.Count == 0)
                return SearchForDocuments(-1, false, "", false, false, false, "", "", "", false, 0, null, slow);
            DataRow q = query.Rows[0];
            return SearchForDocuments(Convert.ToInt32(q["o_projectno"]), Convert.ToInt32(q["o_subfolders"]) != 0, q["o_searchtext"].ToString(), true, true, true,
                q["o_docname"].ToString(), q["o_filename"].ToString(), queryName, true, 0, null, slow);
        }

        public static DataTable SearchForDocumentsByQueryNameMinMemory(string queryName, bool slow)
        {
            return SearchForDocumentsByQueryName(queryName, slow);
        }

        public static DataTable SearchForDocumentsByQueryNameReturningWorkflowsStatesFileSizes(string queryName, bool slow)
        {
            return WithWorkflowsStatesFileSizes(SearchForDocumentsByQueryName(queryName, slow));
        }

        /// <summary>The search, with each document's workflow, state and file size.</summary>
        public static DataTable SearchForDocumentsReturningWorkflowsStatesFileSizes(int projectId, bool subFolders, string searchText, bool inName, bool inDescription, bool inFileName,
            string documentName, string fileName, string savedQuery, bool latestOnly, int environmentId, SortedList<string, string> attributes, bool slow)
        {
            return WithWorkflowsStatesFileSizes(SearchForDocuments(projectId, subFolders, searchText, inName, inDescription, inFileName, documentName, fileName, savedQuery, latestOnly, environmentId, attributes, slow));
        }

        private static DataTable WithWorkflowsStatesFileSizes(DataTable table)
        {
            table.Columns.Add("DocumentWorkflowId", typeof(int));
            table.Columns.Add("DocumentStateId", typeof(int));
            table.Columns.Add("DocumentFileSize", typeof(ulong));
            foreach (DataRow row in table.Rows)
            {
                row["DocumentWorkflowId"] = row["WorkflowID"];
                row["DocumentStateId"] = row["StateID"];
                row["DocumentFileSize"] = Convert.ToUInt64(row["FileSize"]);
            }
            return table;
        }

        /// <summary>
        /// The search, narrowed to the given states (any when none is given), with each document's
        /// values of the named attributes as columns.
        /// </summary>
        public static DataTable SearchForDocumentsWithStatesAndDatesAndReturnColumns(int projectId, bool subFolders, string searchText, bool inName, bool inDescription, bool inFileName,
            string documentName, string fileName, string savedQuery, bool latestOnly, int environmentId, SortedList<string, string> attributes, List<int> states,
            string fromDate, string toDate, bool slow, List<string> columns)
        {
            DataTable table = SearchForDocuments(projectId, subFolders, searchText, inName, inDescription, inFileName, documentName, fileName, savedQuery, latestOnly, environmentId, attributes, slow);
            foreach (DataRow row in table.Rows.Cast<DataRow>().Where(r => states != null && states.Count > 0 && !states.Contains((int)r["StateID"])).ToList())
                table.Rows.Remove(row);
            foreach (string column in columns ?? new List<string>())
                if (!table.Columns.Contains(column))
                    table.Columns.Add(column, typeof(string));
            foreach (DataRow row in table.Rows)
            {
                List<SortedList<string, string>> values = PWWrapper.PWWrapper.GetAllAttributesAndAllColumnValuesInList((int)row["ProjectID"], (int)row["DocumentID"]);
                foreach (string column in columns ?? new List<string>())
                    if (values.Count > 0 && values[0].ContainsKey(column))
                        row[column] = values[0][column];
            }
            return table;
        }

        /// <summary>The same table with the named columns as Int32, which is how callers read them.</summary>
        private static DataTable Typed(DataTable source, params string[] intColumns)
        {
            DataTable table = source.Clone();
            foreach (string column in intColumns)
                table.Columns[column].DataType = typeof(int);
            foreach (DataRow row in source.Rows)
                table.ImportRow(row);
            return table;
        }
    }
}
