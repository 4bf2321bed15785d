/*
 * Builds a report of environments as two tables. One lists each environment's ID, name, backing
 * table and report time. The other has one row per attribute column, giving GUI titles, data type,
 * length, flags, default value, value list, triggers and document-code role. EnvironmentReport
 * selects environments and GUIs, builds both schemas, and calls PopulateEnvironmentReport once per
 * environment row, which fills the attribute table in place. Each aaApi_Select* call is followed
 * by getters that take only an index, so they read the results of that latest select. The finished
 * DataSet goes to an .xlsx file, a SQLite file or the pipeline.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Management.Automation;
using System.Data;
using System.Diagnostics;
using System.Text;

namespace DALVERIO
{
    /// <summary>
    /// Both parameters are optional: without Environment every environment is reported, and without
    /// OutputFileName the tables go to the pipeline.
    /// </summary>
    [Cmdlet(VerbsCommon.New, "PWEnvironmentsReport")]
    public class NewPWEnvironmentsReport : PSCmdlet
    {
        /// <summary>
        /// A name ending in .xlsx, in any case, selects spreadsheet output; any other non-empty
        /// name is handed to SQLiteTools.DataSetToDatabase.
        /// </summary>
        [Parameter(Position = 1)]
        public string OutputFileName
        { get; set; }

        /// <summary>
        /// Matched against environment names case-insensitively, and only the first match is
        /// reported.
        /// </summary>
        [Parameter(Position = 2)]
        public string Environment
        { get; set; }

        

        /// <summary>
        /// Populates the specific environment's attributes. The method populates dtAttrs by reference.
        /// </summary>
        /// <param name="sEnvName">Name of the Environment</param>
        /// <param name="iEnvId">Project Wise environment ID</param>
        /// <param name="iTableId">Project Wise table id</param>
        /// <param name="slGuis">The full list of GUIs in the system</param>
        /// <param name="reportDate">The date of the report</param>
        /// <param name="dtAttrs">DataTable of attribute rows already collected (by reference to actual object - this method populates it!)</param>
        /// <returns>The number of attribute rows added</returns>
        public static int PopulateEnvironmentReport(string sEnvName, int iEnvId, int iTableId, SortedList<int, string> slGuis, DateTime reportDate, ref DataTable dtAttrs)
        {            
            // Rows are created from the table's columns first and then revisited, so every lookup
            // below works on rows already in dtAttrs.
            BPSUtilities.WriteLog("Environment '{0}'", sEnvName);

            // Keyed by column ID; a column with no code definition gets no DocumentCode value and
            // stays DBNull.
            System.Collections.Generic.SortedList<int, string> slDocCodeParts = DocumentCodeParts(iEnvId, iTableId);
            // Row count before this call, so the return value counts only the rows added here.
            Int32 iBaseCount = dtAttrs.Rows.Count;


            // This map serves twice: it supplies the rows to create, and later it turns trigger
            // column IDs into names.
            Hashtable htColumnNameById = PWWrapper.GetColumnNamesKeyedByIdFromTable(iTableId);
            foreach (DictionaryEntry de in htColumnNameById)
            {
                // A row is built for every column, but the one named a_attrno in any case is never
                // added, so it gets no attribute details. Hashtable order is unspecified, which is
                // why the output is sorted later.
                DataRow row = dtAttrs.NewRow();                

                row["ColumnId"] = (int)de.Key;
                row["ColumnName"] = de.Value.ToString();
                row["ReportDate"] = reportDate;
                row["EnvironmentName"] = sEnvName;

                if (de.Value.ToString().ToLower() != "a_attrno")
                    dtAttrs.Rows.Add(row);
            }

            

            int i = 0;
            // Single quotes are doubled for the filter expression, so an environment named Env's
            // filters on 'Env''s'. The filter returns every row with this name already in dtAttrs,
            // not only the rows just added.
            DataRow[] attrRows = dtAttrs.Select(string.Format("EnvironmentName='{0}'", sEnvName.Replace("'", "''")));
            foreach (DataRow row in attrRows)
            {
                int iColumnId = (int)row["ColumnId"];

                // Document Code parts
                if (slDocCodeParts.ContainsKey(iColumnId))
                    row["DocumentCode"] = slDocCodeParts[iColumnId];                

                // i only numbers the log lines.
                BPSUtilities.WriteLog("Index: {0} ColumnId: {1}", i++, iColumnId);

                // GUI attributes
                System.Text.StringBuilder sbGuis = new System.Text.StringBuilder();
                // For each known GUI, every title defined for this column is appended as
                // GuiName:Title, comma-separated. GUIs Main and Web with titles Title and Doc
                // Title give Main:Title,Web:Doc Title; a column with no titles gets an empty
                // string.
                foreach(KeyValuePair<int, string> kp in slGuis)
                {
                    // The selection is repeated for each GUI, and its titles are read by index j
                    // straight after it.
                    int iSqlItemCount = PWWrapper.aaApi_SelectEnvAttrGuiDefs(iEnvId, iTableId, iColumnId, kp.Key, -1);
                    for (int j = 0; j < iSqlItemCount; j++)
                    {
                        string sGui = PWWrapper.aaApi_GetEnvAttrGuiDefStringProperty(PWWrapper.EnvAttrGuiProps.GuiTitle, j);

                        if (sbGuis.Length == 0)
                            sbGuis.Append(string.Format("{0}:{1}", kp.Value, sGui));
                        else
                            sbGuis.Append(string.Format(",{0}:{1}", kp.Value, sGui));
                    }
                }

                row["AttrName"] = sbGuis.ToString();
                BPSUtilities.WriteLog(sbGuis.ToString());


                // Stays 0 unless exactly one column is selected, in which case DataType is also
                // left DBNull.
                int iColLength = 0;
                if (1 == PWWrapper.aaApi_SelectColumn(iTableId, iColumnId))
                {
                    row["DataType"] = GetColumnType(PWWrapper.aaApi_GetColumnNumericProperty(PWWrapper.ColumnProperty.Type, 0));
                    iColLength = PWWrapper.aaApi_GetColumnNumericProperty(PWWrapper.ColumnProperty.Length, 0);                    
                }

                // When the column has attribute definitions, the first one, at index 0, supplies
                // all the values below.
                if (PWWrapper.aaApi_SelectEnvAttrDefs(iEnvId, iTableId, iColumnId) > 0)
                {
                    string sDefaultValue = PWWrapper.aaApi_GetEnvAttrDefStringProperty(PWWrapper.AttributeDefinitionProperty.DefaultValue, 0);
                    row["DefaultValue"] = sDefaultValue;
                                        

                    // Database lists store their source text as-is. Custom lists join non-empty
                    // item titles with semicolons, so titles A, empty and B give A;B. Any other
                    // list type leaves ValueList DBNull.
                    int iValueList = PWWrapper.aaApi_GetEnvAttrDefNumericProperty(PWWrapper.AttributeDefinitionProperty.ValueListType, 0);

                    if (((int)PWWrapper.AttributeListType.Database) == iValueList)
                    {
                        string sSqlStatement = PWWrapper.aaApi_GetEnvAttrDefStringProperty(PWWrapper.AttributeDefinitionProperty.ValueListSource, 0);
                        row["ValueList"] = sSqlStatement;
                    }
                    else if (((int)PWWrapper.AttributeListType.Custom) == iValueList)
                    {
                        int iCount = PWWrapper.aaApi_SelectEnvValListItems(iEnvId, iTableId, iColumnId, -1);
                        StringBuilder sb = new StringBuilder();
                        for(int j=0; j< iCount; j++)
                        {
                            string sVal = PWWrapper.aaApi_GetEnvValListStringProperty(PWWrapper.ValueListProperty.Title, j);

                            if (!string.IsNullOrEmpty(sVal))
                            {
                                if (sb.Length == 0)
                                    sb.Append(sVal);
                                else
                                    sb.Append(";" + sVal);
                            }
                        }

                        row["ValueList"] = sb.ToString();
                    }

                    // Only a definition Type of 2 is reported as read-only.
                    int iIsReadOnly = PWWrapper.aaApi_GetEnvAttrDefNumericProperty(PWWrapper.AttributeDefinitionProperty.Type, 0);
                    if (2 == iIsReadOnly)
                        row["ReadOnly"] = "True";
                    else
                        row["ReadOnly"] = "False";


                    StringBuilder sbFlags = new StringBuilder();
                    // Bits are tested in a fixed order and joined with commas: 2 Required, 1
                    // Unique, 128 Limit To List, 64 Multiselect. Flags 67 (64+2+1) give
                    // Required,Unique,Multiselect; no bits give an empty string.
                    int iFlags = PWWrapper.aaApi_GetEnvAttrDefNumericProperty(PWWrapper.AttributeDefinitionProperty.Flags, 0);
                    if ((iFlags & 2) == 2)
                    {
                        sbFlags.Append("Required");
                    }
                    if ((iFlags & 1) == 1)
                    {
                        sbFlags.Append(string.Format("{0}Unique", sbFlags.Length > 0 ? "," : ""));
                    }
                    if ((iFlags & 128) == 128)
                    {
                        sbFlags.Append(string.Format("{0}Limit To List", sbFlags.Length > 0 ? "," : ""));
                    }
                    if ((iFlags & 64) == 64)
                    {
                        sbFlags.Append(string.Format("{0}Multiselect", sbFlags.Length > 0 ? "," : ""));
                    }

                    row["Flags"] = sbFlags.ToString();


                    // A definition length of 0 falls back to the column length, so 0 with a column
                    // length of 50 reports 50.
                    int iLength = PWWrapper.aaApi_GetEnvAttrDefNumericProperty(PWWrapper.AttributeDefinitionProperty.Length, 0);
                    if(iLength == 0)
                    {
                        iLength = iColLength;
                    }
                    row["Length"] = iLength;
                    
                    row["Format"] = PWWrapper.aaApi_GetEnvAttrDefStringProperty(PWWrapper.AttributeDefinitionProperty.Format, 0);
                }
                else
                {
                    // Without definitions only ReadOnly and Length are set; Format, Flags,
                    // DefaultValue and ValueList stay DBNull.
                    row["ReadOnly"] = "False";
                    row["Length"] = iColLength;
                }

                // ColumnsThisChanges
                int iTriggerRecordCount = PWWrapper.aaApi_SelectEnvTriggerDefs(iEnvId, iTableId, iColumnId, -1);
                // Walks the triggers where this column is passed as the source; the ColumnID of
                // each names a column it changes. A value is skipped when its lowercase text is
                // already contained in the list, so Yes, yes and No give Yes;No, and B is dropped
                // after ABC. Names are not de-duplicated, and IDs missing from htColumnNameById
                // are left out. With no triggers both columns stay DBNull.
                if (iTriggerRecordCount > 0)
                {
                    StringBuilder sbColChanges = new StringBuilder();
                    StringBuilder sbColChangeValues = new StringBuilder();

                    for (int j = 0; j < iTriggerRecordCount; j++)
                    {
                        int iColId = PWWrapper.aaApi_GetEnvTriggerDefNumericProperty(PWWrapper.EnvTriggerProperty.ColumnID, j);
                        string sColValue = PWWrapper.aaApi_GetEnvTriggerDefStringProperty(PWWrapper.EnvTriggerProperty.Value, j); 

                        if (sbColChangeValues.Length == 0)
                            sbColChangeValues.Append(sColValue);
                        else
                        {
                            if(!sbColChangeValues.ToString().ToLower().Contains(sColValue.ToString().ToLower()))
                                sbColChangeValues.Append(";" + sColValue);
                        }

                        if (htColumnNameById.ContainsKey(iColId))
                        {
                            if (sbColChanges.Length == 0)
                                sbColChanges.Append(htColumnNameById[iColId].ToString());
                            else
                                sbColChanges.Append(";" + htColumnNameById[iColId].ToString());
                        }
                    }

                    row["ColumnsThisChanges"] = sbColChanges.ToString();
                    row["ColumnsThisChangesValue"] = sbColChangeValues.ToString();
                }
                // UpdatedByColumns
                iTriggerRecordCount = PWWrapper.aaApi_SelectEnvTriggerDefs(iEnvId, iTableId, -1, iColumnId);
                // The same walk with this column passed as the target, reading SourceColumnID to
                // name the columns that update it.
                if (iTriggerRecordCount > 0)
                {
                    StringBuilder sbUpdateByCols = new StringBuilder();
                    StringBuilder sbUpdateByValue = new StringBuilder();
                    for (int j = 0; j < iTriggerRecordCount; j++)
                    {
                        int iColId = PWWrapper.aaApi_GetEnvTriggerDefNumericProperty(PWWrapper.EnvTriggerProperty.SourceColumnID, j);
                        string sColValue = PWWrapper.aaApi_GetEnvTriggerDefStringProperty(PWWrapper.EnvTriggerProperty.Value, j);
                        
                        if (sbUpdateByValue.Length == 0)
                            sbUpdateByValue.Append(sColValue);
                        else
                        {
                            if(!sbUpdateByValue.ToString().ToLower().Contains(sColValue.ToString().ToLower()))
                                sbUpdateByValue.Append(";" + sColValue);
                        }

                        if (htColumnNameById.ContainsKey(iColId))
                        {
                            if (sbUpdateByCols.Length == 0)
                                sbUpdateByCols.Append(htColumnNameById[iColId].ToString());
                            else
                                sbUpdateByCols.Append(";" + htColumnNameById[iColId].ToString());
                        }
                    }

                    row["UpdatedByColumns"] = sbUpdateByCols.ToString();
                    row["UpdatedByValue"] = sbUpdateByValue.ToString();
                }

            }

            // Excludes the a_attrno row, since it was never added.
            return dtAttrs.Rows.Count - iBaseCount;
        }

        /// <summary>
        /// Create report of PW Environments
        /// </summary>
        /// <param name="sOutFileName"></param>
        private void EnvironmentReport(string sOutFileName)
        {
            // The count bounds the index loop below, and each environment's properties are read by
            // that index.
            int iResult = PWWrapper.aaApi_SelectAllEnvs(false);
            // Taken once so every row in both tables carries the same report time.
            DateTime reportDate = DateTime.Now;

            DataSet ds = new DataSet();

            DataTable dt = new DataTable("Environments");
            dt.Columns.Add(new DataColumn("Id", Type.GetType("System.Int32")));
            dt.Columns.Add(new DataColumn("EnvName", Type.GetType("System.String")));
            dt.Columns.Add(new DataColumn("TableId", Type.GetType("System.Int32")));
            dt.Columns.Add(new DataColumn("TableName", Type.GetType("System.String")));
            dt.Columns.Add(new DataColumn("ReportDate", typeof(System.DateTime)));

            BPSUtilities.WriteLog("Found {0} environments", iResult);            
            for (int i=0; i<iResult; i++)
            {
                int iEnvId = PWWrapper.aaApi_GetEnvId(i);
                string sEnvName = PWWrapper.aaApi_GetEnvStringProperty(PWWrapper.EnvironmentProperty.Name, i);
                int iTableId = PWWrapper.aaApi_GetEnvNumericProperty(PWWrapper.EnvironmentProperty.TableID, i);

                string sTableName = string.Empty;
                // TableName stays empty unless exactly one table is selected for the ID.
                if (1 == PWWrapper.aaApi_SelectTable(iTableId))
                {
                    sTableName = PWWrapper.aaApi_GetTableStringProperty(PWWrapper.TableProperty.DmsName, 0);
                }

                DataRow row = dt.NewRow();
                row["Id"] = iEnvId;
                row["TableId"] = iTableId;
                row["EnvName"] = sEnvName;
                row["TableName"] = sTableName;
                row["ReportDate"] = reportDate;

                // With a filter, the loop stops at the first case-insensitive match. With no match
                // the Environments table is empty and no attribute rows are produced.
                if (!string.IsNullOrEmpty(Environment))
                {
                    if (sEnvName.ToLower() == Environment.ToLower())
                    {
                        dt.Rows.Add(row);
                        WriteVerbose(string.Format("Found environment '{0}'.", sEnvName));
                        break;
                    }
                }
                else
                {
                    dt.Rows.Add(row);
                }
            }
            ds.Tables.Add(dt);

            // GUI names keyed by ID; a repeated ID keeps its first name. The sorted order is the
            // order of titles in each AttrName.
            SortedList<int, string> slInterface = new SortedList<int, string>();            
            int iGuis = PWWrapper.aaApi_SelectAllGuis();
            BPSUtilities.WriteLog("Found {0} interfaces", iGuis);
            for(int i=0; i< iGuis; i++)
            {
                int iGuiId = PWWrapper.aaApi_GetGuiId(i);
                string sGuiName = PWWrapper.aaApi_GetGuiStringProperty(PWWrapper.GuiProperty.Name, i);

                if (!slInterface.ContainsKey(iGuiId))
                    slInterface.Add(iGuiId, sGuiName);
            }

            // Column names here must match the ones PopulateEnvironmentReport writes, or its row
            // assignments throw.
            DataTable dtAttrs = new DataTable("EnvironmentAttributes");            
            dtAttrs.Columns.Add(new DataColumn("EnvironmentName", Type.GetType("System.String")));
            dtAttrs.Columns.Add(new DataColumn("ColumnId", Type.GetType("System.Int32")));
            dtAttrs.Columns.Add(new DataColumn("ColumnName", Type.GetType("System.String")));
            dtAttrs.Columns.Add(new DataColumn("AttrName", Type.GetType("System.String")));
            dtAttrs.Columns.Add(new DataColumn("DataType", Type.GetType("System.String")));
            dtAttrs.Columns.Add(new DataColumn("Length", Type.GetType("System.Int32")));
            dtAttrs.Columns.Add(new DataColumn("ReadOnly", Type.GetType("System.String")));
            dtAttrs.Columns.Add(new DataColumn("Flags", Type.GetType("System.String")));
            dtAttrs.Columns.Add(new DataColumn("Format", Type.GetType("System.String")));
            dtAttrs.Columns.Add(new DataColumn("DefaultValue", Type.GetType("System.String")));
            dtAttrs.Columns.Add(new DataColumn("ValueList", Type.GetType("System.String")));
            dtAttrs.Columns.Add(new DataColumn("UpdatedByColumns", Type.GetType("System.String")));
            dtAttrs.Columns.Add(new DataColumn("UpdatedByValue", Type.GetType("System.String")));
            dtAttrs.Columns.Add(new DataColumn("ColumnsThisChanges", Type.GetType("System.String")));
            dtAttrs.Columns.Add(new DataColumn("ColumnsThisChangesValue", Type.GetType("System.String")));            
            dtAttrs.Columns.Add(new DataColumn("DocumentCode", Type.GetType("System.String")));
            dtAttrs.Columns.Add(new DataColumn("ReportDate", typeof(System.DateTime)));
            

            // Each environment row feeds one call; the row count it returns is not used here.
            foreach (DataRow row in dt.Rows)
            {
                BPSUtilities.WriteLog("Environment '{0}'", row["EnvName"].ToString());

                string sEnvName = row["EnvName"].ToString();
                int iEnvId = (int)row["Id"];
                int iTableId = (int)row["TableId"];

                PopulateEnvironmentReport(sEnvName, iEnvId, iTableId, slInterface, reportDate, ref dtAttrs);
            }

            // dtAttrs was never added to ds, so this runs. The DataSet receives a copy sorted by
            // environment and then column name, not dtAttrs itself.
            if (!ds.Tables.Contains(dtAttrs.TableName))
            {
                dtAttrs.DefaultView.Sort = "EnvironmentName ASC, ColumnName ASC";
                ds.Tables.Add(dtAttrs.DefaultView.ToTable());
            }

            try
            {
                // ProcessRecord passes OutputFileName as sOutFileName, so the check and the
                // writers see the same path. Without a name, each table is written to the pipeline
                // as a separate object.
                if (!string.IsNullOrEmpty(sOutFileName))
                {
                    if (sOutFileName.ToLower().EndsWith(".xlsx"))
                    {
                        XLSXDataSetTools.DataSetToXLSX(ds, OutputFileName);
                    }
                    else
                    {
                        SQLiteTools.DataSetToDatabase(ds, OutputFileName);
                    }
                }
                else
                {
                    WriteObject(ds.Tables, true);
                }
            }
            catch (Exception ex)
            {
                // Export errors are logged and reported as a non-terminating error record.
                BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
                WriteError(new ErrorRecord(ex, "EnvironmentReportExportFailed", ErrorCategory.WriteError, sOutFileName));
            }
        }

        /// <summary>
        /// Maps a column type code to a display name. Several codes share a name (1, 2 and 5 all
        /// give Float), and an unmapped code is returned as its number, so 7 gives "7".
        /// </summary>
        private static string GetColumnType(int iType)
        {
            string sColumnType = string.Empty;

            switch (iType)
            {
                case 1: sColumnType = "Float"; break;
                case 2: sColumnType = "Float"; break;
                case 17: sColumnType = "Datetime"; break;
                case 3: sColumnType = "Int"; break;
                case 5: sColumnType = "Float"; break;
                case 6: sColumnType = "Double"; break;
                case 10: sColumnType = "VarChar"; break;
                case 9: sColumnType = "Char"; break;
                case 12: sColumnType = "nchar"; break;
                case 13: sColumnType = "nvarchar"; break;
                case 22: sColumnType = "int"; break;
                case 23: sColumnType = "int"; break;
                case 24: sColumnType = "int"; break;
                case 25: sColumnType = "int"; break;
                case 26: sColumnType = "int"; break;
                case 21: sColumnType = "uniqueidentifier"; break;
                default: sColumnType = string.Format("{0}", iType); break;
            }

            return sColumnType;
        }


        /// <summary>
        /// Describes each column's document-code role. Flag bit 2 marks a part as not required;
        /// type 2 gives the placeholder text, type 1 a required or not-required part with its
        /// index, and a serial value of 1 adds serial text. For example, type 1, flags 2, index 3
        /// and serial 1 give Part of document code (not required) (index: 3),serial number. A
        /// serial entry of another type gives Document code serial number (index: 3).
        /// SortedList.Add throws if two definitions share a column ID.
        /// </summary>
        private static SortedList<int, string> DocumentCodeParts(int targetEnvironmentID, int iTableId)
        {
            SortedList<int, string> result = new SortedList<int, string>();

            int count = PWWrapper.aaApi_SelectEnvCodeDefs(targetEnvironmentID, iTableId, -1, (PWWrapper.CodeDefinitionType)(-1));
            for(int i=0; i<count; i++)
            {
                StringBuilder sb = new StringBuilder();
                int flags = PWWrapper.aaApi_GetEnvCodeDefNumericProperty(PWWrapper.DocumentCodeDefinitionProperty.Flags, i);
                bool not_required = (flags & 2) == 2;

                int iColumnId = PWWrapper.aaApi_GetEnvCodeDefNumericProperty(PWWrapper.DocumentCodeDefinitionProperty.ColumnID, i);
                int iIndex = PWWrapper.aaApi_GetEnvCodeDefNumericProperty(PWWrapper.DocumentCodeDefinitionProperty.Index, i);
                int iType = PWWrapper.aaApi_GetEnvCodeDefNumericProperty(PWWrapper.DocumentCodeDefinitionProperty.Type, i);               

                if (iType == 2)
                    sb.Append("Document code place holder");

                if(iType == 1)
                {
                    if (not_required)                    
                        sb.Append(string.Format("Part of document code (not required) (index: {0})", iIndex));                    
                    else                    
                        sb.Append(string.Format("Part of document code (required) (index: {0})", iIndex));                    
                }

                int iIsSerial = PWWrapper.aaApi_GetEnvCodeDefNumericProperty(PWWrapper.DocumentCodeDefinitionProperty.Serial, i);
                if(iIsSerial == 1)
                {
                    sb.Append(
                        sb.Length > 0 
                        ? ",serial number" 
                        : string.Format("Document code serial number (index: {0})", iIndex)
                        );
                }

                result.Add(iColumnId, sb.ToString());
            }

            return result;
        }

        /// <summary>
        /// Gathers the values a column's lists can offer. For each attribute definition, a Database
        /// list runs its SQL unless the SQL contains $EDIT#, keeping the non-empty first-column
        /// value of each result row, while a Custom list keeps non-empty item titles. Values from
        /// several definitions are appended in turn without de-duplication. The Debug.WriteLine
        /// calls are compiled only into debug builds.
        /// </summary>
        private static List<string> GetValuesForComboBox(int iEnvId, int iTableId, int iColumnId, string sColumnName)
        {
            int iCount = PWWrapper.aaApi_SelectEnvAttrDefs(iEnvId, iTableId, iColumnId);
            Debug.WriteLine(string.Format("ColumnName: {0}", sColumnName));

            List<string> liResult = new List<string>();
            for (int i=0; i< iCount; i++)
            {
                string sDefaultValue = PWWrapper.aaApi_GetEnvAttrDefStringProperty(PWWrapper.AttributeDefinitionProperty.DefaultValue, i);
                Debug.WriteLine(string.Format("--DefaultValue: {0}", sDefaultValue));

                int iDefValueType = PWWrapper.aaApi_GetEnvAttrDefNumericProperty(PWWrapper.AttributeDefinitionProperty.DefaultValueType, i);

                Debug.WriteLine(string.Format("--DefValueType: {0}", iDefValueType));

                string sValueListSource = PWWrapper.aaApi_GetEnvAttrDefStringProperty(PWWrapper.AttributeDefinitionProperty.ValueListSource, i);

                Debug.WriteLine(string.Format("--ValueListSource: {0}", sValueListSource));

                int iValueListType = PWWrapper.aaApi_GetEnvAttrDefNumericProperty(PWWrapper.AttributeDefinitionProperty.ValueListType, i);
                Debug.WriteLine(string.Format("--ValueListType: {0}", iValueListType));

                int iType = PWWrapper.aaApi_GetEnvAttrDefNumericProperty(PWWrapper.AttributeDefinitionProperty.ValueListType, i);
                if(((int)PWWrapper.AttributeListType.Database) == iType)
                {
                    string sSqlStatement = PWWrapper.aaApi_GetEnvAttrDefStringProperty(PWWrapper.AttributeDefinitionProperty.ValueListSource, i);

                    if (!sSqlStatement.Contains("$EDIT#"))
                    {
                        int iResultCode = 0;
                        int iValues = PWWrapper.aaApi_SqlSelect(sSqlStatement, IntPtr.Zero, ref iResultCode);

                        for (int SqlValue = 0; SqlValue < iValues; SqlValue++)
                        {
                            string sValue = PWWrapper.aaApi_SqlSelectGetData(SqlValue, 0);

                            if (!string.IsNullOrEmpty(sValue))
                                liResult.Add(sValue);
                        }
                    }
                }
                else if (((int)PWWrapper.AttributeListType.Custom) == iType)
                {
                    int iCount2 = PWWrapper.aaApi_SelectEnvValListItems(iEnvId, iTableId, iColumnId, -1);
                    for (int i2 = 0; i2 < iCount2; i2++)
                    {
                        string sVal = PWWrapper.aaApi_GetEnvValListStringProperty(PWWrapper.ValueListProperty.Title, i2);

                        if (!string.IsNullOrEmpty(sVal))
                            liResult.Add(sVal);
                    }
                }
            }            

            return liResult;
        }

        /// <summary>
        /// Each pipeline record runs the whole report once.
        /// </summary>
        protected override void ProcessRecord()
        {
            EnvironmentReport(OutputFileName);
        }
    }
}
