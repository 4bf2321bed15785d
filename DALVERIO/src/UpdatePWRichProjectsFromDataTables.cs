/*
 * Updates rich project properties from data tables, one table per project type. Each table's name
 * must match a known project type, and each row names an existing folder in its
 * ExistingProjectPath column. For every row, the folder is upgraded to that type if it is not yet
 * a rich project, and cells are matched to the type's class properties by column name. Date values
 * are then normalized and all values are written by property id. Failures are only logged, and an
 * exception in one row does not stop the remaining rows.
 */
using static DALVERIO.CommonTypes;
using ECComponentAssembly;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management.Automation;

namespace DALVERIO  
{
    [Cmdlet("Update", "PWRichProjectsFromDataTables", DefaultParameterSetName = "Data")]
    public class UpdatePWRichProjectsFromDataTables : Cmdlet
    {
        /// <summary>
        /// Mandatory and bound from the pipeline, so each piped object arrives in its own
        /// ProcessRecord call.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true,
                   ValueFromPipeline = true,
                   ParameterSetName = "Data")]
        public DataTable[] Data { get; set; }

        protected override void ProcessRecord()
        {
            if (Data != null)
            {
              if (Data.Length > 0)
              {
                // GeoProperties is new and setting lat/long so hard-code for now.
                string cstrLatitude = "ProjectLatitude";
                string cstrLongitude = "ProjectLongitude";



                foreach (DataTable dt in Data)
                {
                    BPSUtilities.WriteLog("Input TableName: {0}", dt.TableName);
                }

                // The type list is fetched once per record and reused for every table.
                SortedList<string, int> projectTypes = ODSDataWrapper.GetListOfProjectTypes();

                for (int nTable = 0; nTable < Data.Length; nTable++)
                {
                    bool hasGeoProps = false;
                    string projectType = Data[nTable].TableName;
                    // A table whose name is not a key in this list is logged and skipped entirely.
                    if (projectTypes.ContainsKey(projectType) == false)
                    {
                        BPSUtilities.WriteLog(string.Format("Project Type '{0}' not found (see table name)", projectType));
                        continue;
                    }

                    SortedList<string, string> columns = new SortedList<string, string>();
                    for (int col = 0; col < Data[nTable].Columns.Count; col++)
                    {
                        // Lowercased column names make the later lookups case-insensitive. Two
                        // columns that differ only in case make Add throw, and that happens
                        // outside the per-row try block.
                        columns.Add(Data[nTable].Columns[col].ColumnName.ToLower(), Data[nTable].Columns[col].ColumnName.ToLower());
                    }
                    if (!string.IsNullOrEmpty(cstrLatitude) && !string.IsNullOrEmpty(cstrLongitude))
                    {
                        if (Data[nTable].Columns.Contains(cstrLatitude) && Data[nTable].Columns.Contains(cstrLongitude))
                        {
                            hasGeoProps = true;
                        }
                    }

                    SortedList<string, int> propertyIdList = new SortedList<string, int>();
                    SortedList<int, int> dataTypes = new SortedList<int, int>();
                    // Tables whose type has no class, or whose class has no properties, are
                    // skipped without a log message.
                    int prjClassId = PWWrapper.GetClassIdFromClassName(projectType);
                    if (prjClassId > 0)
                    {
                        propertyIdList = PWWrapper.GetClassPropertyIdsInList(prjClassId);
                        if (propertyIdList.Count > 0)
                        {
                            // Each property's attribute data type is cached once per table, so the
                            // date check below needs no lookups per row.
                            foreach (int propId in propertyIdList.Values)
                                dataTypes.Add(propId, RichProjectData.GetAttributeDataType(propId));

                            BPSUtilities.WriteLog("Processing table '{0}'.", Data[nTable].TableName);
                            foreach (DataRow drRow in Data[nTable].Rows)
                            {
                                try
                                {
                                    // A missing ExistingProjectPath column throws here and is
                                    // caught per row; a path that does not resolve skips the row
                                    // silently.
                                    string existingProjectPath = drRow["ExistingProjectPath"].ToString();
                                    int prjId = PWWrapper.GetProjectNoFromPath(existingProjectPath);
                                    if (prjId > 0)
                                    {
                                        BPSUtilities.WriteLog("Found folder: '{0}'", existingProjectPath);
                                        if (1 == PWWrapper.aaApi_SelectProject(prjId))
                                        {
                                            int cid = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.PJ_PROP_RICH_CLASSID, 0);
                                            int inst = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.PJ_PROP_RICH_INSTANCEID, 0);

                                            bool upgraded = false;
                                            // Both ids zero means the folder is not a rich project
                                            // yet. Any other combination is taken as already
                                            // upgraded, even if it belongs to a different project
                                            // type than the table.
                                            if (cid == 0 && inst == 0)
                                            {
                                                upgraded = ODSDataWrapper.UpgradeFolderToRichProject(prjId, projectType);
                                            }
                                            else
                                            {
                                                upgraded = true;
                                            }
                                            if (upgraded)
                                            {
                                                // this resolves combinations of lower/upper case and inclusion/omission of 'Project_' prefix
                                                SortedList<int, string> idValues = new SortedList<int, string>();
                                                // Each class property takes the first matching
                                                // column among three spellings. For example,
                                                // property PROJECT_Start_Date tries
                                                // project_start_date, then start_date, then
                                                // startdate. Only an uppercase PROJECT_ prefix is
                                                // removed, because Replace runs before ToLower.
                                                // Properties without a matching column are left out
                                                // and are not written.
                                                foreach (string ppSchemaName in propertyIdList.Keys) 
                                                {
                                                    if (columns.ContainsKey(ppSchemaName.ToLower()))
                                                    {
                                                        idValues.Add(propertyIdList[ppSchemaName], drRow[ppSchemaName].ToString());
                                                        continue;
                                                    }
                                                    string sTest = ppSchemaName.Replace("PROJECT_", "").ToLower();
                                                    if (columns.ContainsKey(sTest)) 
                                                    {
                                                        // The row is indexed with the lowercased name, which
                                                        // resolves because DataRow column lookup by name
                                                        // falls back to a case-insensitive match.
                                                        idValues.Add(propertyIdList[ppSchemaName], drRow[sTest].ToString());
                                                        continue;
                                                    }
                                                    sTest = sTest.Replace("_", "");
                                                    if (columns.ContainsKey(sTest))
                                                        idValues.Add(propertyIdList[ppSchemaName], drRow[sTest].ToString());
                                                }

                                                // An index loop is used because values are replaced
                                                // in place; updating the values of existing keys
                                                // keeps count and order unchanged.
                                                for (int pi = 0; pi < idValues.Count; pi++) 
                                                {
                                                    int iPId = idValues.Keys[pi];
                                                    // Properties of attribute data type 9 or 6 are
                                                    // handled as dates; blank values are passed on
                                                    // unchanged.
                                                    if (dataTypes[iPId] == 9 || dataTypes[iPId] == 6) 
                                                    {
                                                        DateTime dResult = System.DateTime.Now;
                                                        if (!string.IsNullOrEmpty(idValues[iPId].Trim())) 
                                                        {
                                                            // Parsing uses the current culture. A parsed value
                                                            // is rewritten as yyyy-MM-dd HH:mm:ss with a fixed
                                                            // .000 millisecond part, so any fractional seconds
                                                            // are dropped.
                                                            if (DateTime.TryParse(idValues[iPId], out dResult)) 
                                                            {
                                                                string sDate = string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}.000", 
                                                                    dResult.Year, dResult.Month, 
                                                                    dResult.Day, dResult.Hour, 
                                                                    dResult.Minute, dResult.Second);
                                                                idValues[iPId] = sDate;                                                           
                                                            } 
                                                            else 
                                                            {
                                                                // An unparsable date is logged and is still written
                                                                // with its original text.
                                                                BPSUtilities.WriteLog(string.Format("Error parsing '{0}' as date", idValues[iPId]));
                                                            }
                                                        }
                                                    }
                                                }
                                                
                                                // All matched values for the row are written in one
                                                // call, keyed by property id.
                                                CreateProject.SetRichProjectPropertiesByIds(prjId, idValues);
                                            }
                                            else 
                                            {
                                                BPSUtilities.WriteLog(string.Format("Error upgrading '{0}' to rich project", PWWrapper.GetProjectNamePath(prjId)));
                                            }
                                        }
                                    }

                                    if (prjId > 0)
                                    {
                                        if (hasGeoProps)
                                        {
                                            double fLatitude = 0.0;
                                            double fLongitude = 0.0;

                                            if (Data[nTable].Columns.Contains(cstrLatitude) && Data[nTable].Columns.Contains(cstrLongitude))
                                            {
                                                if (double.TryParse(drRow[cstrLatitude].ToString(), out fLatitude) &&
                                                    double.TryParse(drRow[cstrLongitude].ToString(), out fLongitude))
                                                {
                                                    if (fLatitude != 0.0 && fLongitude != 0.0)
                                                    {
                                                        if (fLatitude > -90.0 && fLatitude < 90.0)
                                                            if (fLongitude > -180.0 && fLongitude < 180.0)
                                                            {
                                                                // not yet exposed.
                                                            }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Errors are only logged, with message and stack trace, and
                                    // processing continues with the next row.
                                    BPSUtilities.WriteLog("Error: " + ex.Message);
                                    BPSUtilities.WriteLog(ex.StackTrace);
                                }
                            }
                        }
                    }
                }
              }
            }
            else BPSUtilities.WriteLog("No data tables passed in to cmdlet.");
        }
    }
}
