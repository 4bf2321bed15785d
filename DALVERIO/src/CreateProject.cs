using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Security.Principal;

namespace DALVERIO
{
    /// <summary>
    /// This class contains the logic implementing the Enterprise Components required to 
    /// create a ProjectWise project, and for visibility purposes should be executed internally.
    /// </summary>
    class CreateProject
    {
        /// <summary>
        /// Project creation helpers that copy template folders and set their properties.
        /// </summary>
        private static string m_sUnencryptedPassword = string.Empty;

        /// <summary>
        /// Reparents a project, then writes the parent's subprojects flag and the parent number and
        /// GUID straight to the table through a view. The view creation result is ignored, so it
        /// may already exist.
        /// </summary>
        public static bool SetNewParentFor32Bit(int iProjectId, int iNewParentId)
        {
            string sNewParentGuid = PWWrapper.GetProjectGuidStringFromId(iNewParentId);
            PWWrapper.aaApi_ExecuteSqlStatement("create view v_dms_proj as select * from dms_proj");
             PWWrapper.aaApi_SetParentProject(iProjectId, iNewParentId);
            // The parent is marked as having subprojects before the child row is repointed; if
            // this step fails, the child is left as it is.
            string oSQL = string.Format("update v_dms_proj set o_subprojects='Y' where o_projectno={0}", iNewParentId);
                if (!PWWrapper.aaApi_ExecuteSqlStatement(oSQL))
                {
                    BPSUtilities.WriteLog(string.Format("Error setting subprojects flag: {0}", PWWrapper.aaApi_GetLastErrorId()));
                    return false;
                }
                else
                {
                    oSQL = string.Format("update v_dms_proj set o_parentno={0}, o_pprjguid='{1}' where o_projectno={2}",
                       iNewParentId, sNewParentGuid.ToLower(), iProjectId);
                    if (!PWWrapper.aaApi_ExecuteSqlStatement(oSQL))
                    {
                        BPSUtilities.WriteLog(string.Format("Error changing parent: {0}", PWWrapper.aaApi_GetLastErrorId()));
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            
        }

        /// <summary>
        /// Templates are children of the folder stored in numeric setting 144, matched by name
        /// without case. If several match, the last one wins; none found returns 0.
        /// </summary>
        private static int GetTemplateProjectId(string sTemplateName)
        {
            int iQueryProjectId = PWWrapper.GetPWNumericSetting(144);
            int iTemplateCount = PWWrapper.aaApi_SelectChildProjects(iQueryProjectId);
            int iTemplateId = 0;
            for (int i = 0; i < iTemplateCount; i++)
            {
                if (sTemplateName.ToLower() == PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.Name, i).ToLower())
                {
                    iTemplateId = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.ProjectId, i);
                }
            }
            return iTemplateId;
        }

        private static bool IsCorrectProjectType(int iTemplateProjectId, int iProjectTypeId)
        {
            // Selecting must return exactly one project before the class id is read from row 0.
            if (1 == PWWrapper.aaApi_SelectProject(iTemplateProjectId))
            {
                return iProjectTypeId == PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.ClassId, 0);
            }
            return false;
        }

        private static int GetClassIdFromTemplateProjectId(int iTemplateProjectId)
        {
            if (1 == PWWrapper.aaApi_SelectProject(iTemplateProjectId))
            {
                return PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.ClassId, 0);
            }
            return 0;
        }

        /// <summary>
        /// Succeeds when, after the copy, the parent holds a child still named after the template;
        /// the newest such child is taken as the copy and renamed. A failed rename yields false.
        /// </summary>
        private static bool CopyProject(int lSourceProjectId, string sSourceName, int lParentProjectId, string szProjectNameP, int iStorageAreaId, ref int lCreatedProjectIdP, bool bCopyDocuments)
        {
            int iMessageId = 0;
            if (PWWrapper.aaApi_CopyProject(
                 lSourceProjectId,
                 lParentProjectId,
                 PWWrapper.ProjectCopyDeleteAndExportFlags.RecurseHard |
                        PWWrapper.ProjectCopyDeleteAndExportFlags.Relinks |
                        PWWrapper.ProjectCopyDeleteAndExportFlags.CopyAttrRefDocs |
                        PWWrapper.ProjectCopyDeleteAndExportFlags.CopyAttrStateLogs |
                        PWWrapper.ProjectCopyDeleteAndExportFlags.CopyAttrCloaking |
                        PWWrapper.ProjectCopyDeleteAndExportFlags.CopyAttrWorkingFolders |
                        (bCopyDocuments == true ? PWWrapper.ProjectCopyDeleteAndExportFlags.None : PWWrapper.ProjectCopyDeleteAndExportFlags.CopyNoDocs),
                IntPtr.Zero, IntPtr.Zero, ref iMessageId))
            {

                // The child folder still carrying the template's name is the copy (the
                // newest one if several); rename it to the requested project name.
                int iCopyId = 0;
                int iChildCount = PWWrapper.aaApi_SelectChildProjects(lParentProjectId);
                for (int i = 0; i < iChildCount; i++)
                {
                    if (sSourceName.ToLower() == PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.Name, i).ToLower())
                    {
                        int iChildId = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.ProjectId, i);
                        if (iChildId > iCopyId)
                            iCopyId = iChildId;
                    }
                }
                if (iCopyId > 0)
                {
                    lCreatedProjectIdP = iCopyId;
                    // A failed rename is logged and counts as failure, as the copy still has
                    // the template's name.
                    if (!PWWrapper.aaApi_ModifyProject(lCreatedProjectIdP, -1, -1, -1, szProjectNameP, szProjectNameP))
                    {
                        BPSUtilities.WriteLog(string.Format("Error renaming project '{0}' to '{1}'. {2}.",
                                PWWrapper.GetProjectNamePath(lCreatedProjectIdP), szProjectNameP, PWWrapper.aaApi_GetLastErrorId()));
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a ProjectWise folder from a template definition. Returns the id
        /// of the newly created folder.
        /// </summary>
        /// <param name="sParentProjectPath">The full folder path of the parent (the path to the folder that will contain the new folder).</param>
        /// <param name="sNewProjectName">The name given to the new folder. This value must be unique in relation to all the other folders that share the same parent folder.</param>
        /// <param name="sTemplateName">The name of the folder (project) to copy. This value must be abailable in the "Project templates" folder [Folder name: 144].</param>
        /// <param name="iEnvId">The environment Id used when building the parent path.</param>
        /// <param name="iStorageId">The Id of the File Storage Area.</param>
        /// <param name="iWorkflowId">The workflow Id used when building the parent path.</param>
        /// <param name="bCopyDocuments">Determines if documents should be copied or not when copying the template.</param>
        /// <returns>Returns the id of the newly created folder.</returns>
        public static int CreateProjectFromTemplate(string sParentProjectPath, string sNewProjectName,
             string sTemplateName, int iEnvId, int iStorageId, int iWorkflowId, bool bCopyDocuments)
        {
            int iCreatedProjectId = 0;
            int lSourceProjectId = GetTemplateProjectId(sTemplateName);
            if (lSourceProjectId > 0)
            {
                int lClassId = GetClassIdFromTemplateProjectId(lSourceProjectId);
                int lParentProjectId = 0;
                if (!string.IsNullOrEmpty(sParentProjectPath))
                {
                    // A workflow id of 0 builds the parent path without a workflow.
                    if (iWorkflowId == 0)
                        lParentProjectId = PWWrapper.BuildPathWithBackslashesOnly(sParentProjectPath, -1,
                         iEnvId, iStorageId);
                    else
                        lParentProjectId = PWWrapper.BuildPathWithBackslashesOnly(sParentProjectPath, -1,
                         iEnvId, iStorageId, iWorkflowId);
                }

                int createdId = 0;
                if (CopyProject(lSourceProjectId, sTemplateName, lParentProjectId, sNewProjectName, iStorageId, ref createdId, bCopyDocuments))
                {
                    iCreatedProjectId = createdId;
                }
            }
            else
            {
                BPSUtilities.WriteLog(string.Format("Template project '{0}' not found", sTemplateName));
            }
            return iCreatedProjectId;
        }

        /// <summary>
        /// Idempotent: if the parent already holds a folder with the new name, its id is returned
        /// and nothing is copied. An empty parent path copies under id 0.
        /// </summary>
        private static int CreateProjectFromTemplateWithExistingParent(string sParentProjectPath,
            string sNewProjectName, string sTemplateName, bool bCopyDocuments, int iStorageAreaId)
        {
            int iCreatedProjectId = 0;
            string sProjectPathFull = string.Format("{0}\\{1}", sParentProjectPath, sNewProjectName);
            int iProjectId = PWWrapper.GetProjectNoFromPath(sProjectPathFull);
            if (iProjectId > 0)
            {
                return iProjectId;
            }
            int lSourceProjectId = GetTemplateProjectId(sTemplateName);
            if (lSourceProjectId > 0)
            {
                int lClassId = GetClassIdFromTemplateProjectId(lSourceProjectId);

                int iParentProjectId = 0;
                if (!string.IsNullOrEmpty(sParentProjectPath))
                {
                    // Get the path to the folder where the project must be created.
                    iParentProjectId = PWWrapper.GetProjectNoFromPath(sParentProjectPath);
                }

                int createdId = 0;
                if (CopyProject(lSourceProjectId, sTemplateName, iParentProjectId, sNewProjectName, iStorageAreaId, ref createdId, bCopyDocuments))
                {
                    iCreatedProjectId = createdId;
                }
            }
            else
            {
                BPSUtilities.WriteLog(string.Format("Template project '{0}' not found", sTemplateName));
            }
            return iCreatedProjectId;
        }

        /// <summary>
        /// Returns the attribute's table value as its data type, or -1 if the attribute is not
        /// found; the rest only logs details.
        /// </summary>
        private static int GetAttributeDataType(int iAttrId)
        {
            int iDataType = -1;
            IntPtr pODSAttribute = IntPtr.Zero;
            if (PWWrapper.aaOApi_FindAttribute(ref pODSAttribute, iAttrId))
            {
                StringBuilder szName = new StringBuilder(256);
                StringBuilder szDescription = new StringBuilder(256);
                int iAttrId2 = 0;
                int iTable = 0;
                int iLongFlag = 0;
                if (PWWrapper.aaOApi_GetAttributeCmnProps(pODSAttribute, ref iAttrId, szName, szDescription, ref iAttrId2, ref iTable, ref iLongFlag))
                {
                    iDataType = iTable;
                }
                BPSUtilities.WriteLog("Name: {0}", szName.ToString());
                BPSUtilities.WriteLog("Control: {0}",
                    PWWrapper.aaOApi_GetAttributeNumericProperty(pODSAttribute,
                    PWWrapper.ODSAttributeProperty.Control));
                BPSUtilities.WriteLog("UIType: {0}",
                   PWWrapper.aaOApi_GetAttributeNumericProperty(pODSAttribute,
                   PWWrapper.ODSAttributeProperty.UIType));

                int iDBControl = 0;
                StringBuilder szColumn = new StringBuilder(256);
                PWWrapper.aaOApi_GetAttributeDbProps(pODSAttribute, ref iDBControl, szColumn);
                BPSUtilities.WriteLog("DBControl: {0}", iDBControl);
                BPSUtilities.WriteLog("Column: {0}", szColumn.ToString());

                IntPtr pODSQualifier = IntPtr.Zero;
                PWWrapper.aaOApi_FindQualifierByName("ForceToList", ref pODSQualifier);
                int iQualifierId = PWWrapper.aaOApi_GetQualifierId(pODSQualifier);

                int iLen = 0;
                int iType = 0;
                int iVal = 0;
                PWWrapper.aaOApi_GetAttributeQualifierProperties(pODSAttribute,
                   iQualifierId, 0, ref iLen, ref iType, ref iVal);
                BPSUtilities.WriteLog("ForceToList, ID: {0}, Type: {1}, Val: {2}", iQualifierId, iType, iVal);
            }
            return iDataType;
        }

        /// <summary>
        /// For each attribute id, clears a set ForceToList qualifier and resets a positive DB
        /// control to 0 by writing the ODS tables directly. Each view is created before use and the
        /// creation result is ignored.
        /// </summary>
        private static void FixProjectPropertiesForWriting(SortedList<string, int> slProps)
        {
            foreach (KeyValuePair<string, int> kvp in slProps)
            {
                int iDataType = -1;
                IntPtr pODSAttribute = IntPtr.Zero;
                if (PWWrapper.aaOApi_FindAttribute(ref pODSAttribute, kvp.Value))
                {
                    StringBuilder szName = new StringBuilder(256);
                    StringBuilder szDescription = new StringBuilder(256);
                    int iAttrId2 = 0;
                    int iTable = 0;
                    int iLongFlag = 0;
                    int iAttrId = 0;
                    if (PWWrapper.aaOApi_GetAttributeCmnProps(pODSAttribute, ref iAttrId, szName, szDescription, ref iAttrId2, ref iTable, ref iLongFlag))
                    {
                        iDataType = iTable;
                    }
                    BPSUtilities.WriteLog("Name: {0}", szName.ToString());

                    int iDBControl = 0;
                    StringBuilder szColumn = new StringBuilder(256);
                    PWWrapper.aaOApi_GetAttributeDbProps(pODSAttribute, ref iDBControl, szColumn);

                    IntPtr pODSQualifier = IntPtr.Zero;
                    PWWrapper.aaOApi_FindQualifierByName("ForceToList", ref pODSQualifier);
                    int iQualifierId = PWWrapper.aaOApi_GetQualifierId(pODSQualifier);
                    if (iQualifierId > 0)
                    {
                        int iLen = 0;
                        int iType = 0;
                        int iVal = 0;
                        PWWrapper.aaOApi_GetAttributeQualifierProperties(pODSAttribute,
                           iQualifierId, 0, ref iLen, ref iType, ref iVal);
                        BPSUtilities.WriteLog("ForceToList, ID: {0}, Type: {1}, Val: {2}", iQualifierId, iType, iVal);
                        // The qualifier row is deleted only when its value is non-zero.
                        if (iVal != 0)
                        {
                            string sSql = string.Format("Delete from v_ods_attrqualifier where attrid={0} and qualid={1}",
                                kvp.Value, iQualifierId);
                            PWWrapper.aaApi_ExecuteSqlStatement("create view v_ods_attrqualifier as select * from ods_attrqualifier");
                            if (!PWWrapper.aaApi_ExecuteSqlStatement(sSql))
                                BPSUtilities.WriteLog("{0} failed", sSql);
                        }
                    }

                    // Fix attribute control to be allow for update
                    if (iDBControl > 0)
                    {
                        string sSql = string.Format("update v_ods_attrdb set attrcontrol=0 where attrid={0}", kvp.Value);
                        PWWrapper.aaApi_ExecuteSqlStatement("create view v_ods_attrdb as select * from ods_attrdb");
                        if (!PWWrapper.aaApi_ExecuteSqlStatement(sSql))
                            BPSUtilities.WriteLog("{0} failed", sSql);
                    }
                }
            }
        }

        /// <summary>
        /// Unknown codes give "None".
        /// </summary>
        private static string GetAttributeDataTypeName(int iType)
        {
            string sTypeName = "None";
            switch ((PWWrapper.ODSAttributeDataType)iType)
            {
                case PWWrapper.ODSAttributeDataType.Int16:
                    sTypeName = "Int16"; break;
                case PWWrapper.ODSAttributeDataType.Long32:
                    sTypeName = "Long32"; break;
                case PWWrapper.ODSAttributeDataType.Float32:
                    sTypeName = "Float32"; break;
                case PWWrapper.ODSAttributeDataType.Double64:
                    sTypeName = "Double64"; break;
                case PWWrapper.ODSAttributeDataType.DateTime:
                    sTypeName = "DateTime"; break;
                case PWWrapper.ODSAttributeDataType.Timestamp:
                    sTypeName = "Timestamp"; break;
                case PWWrapper.ODSAttributeDataType.String:
                    sTypeName = "String"; break;
                case PWWrapper.ODSAttributeDataType.Raw:
                    sTypeName = "Raw"; break;
                case PWWrapper.ODSAttributeDataType.LongRaw:
                    sTypeName = "LongRaw"; break;
                default:
                    break;
            }
            return sTypeName;
        }

        /// <summary>
        /// Sets attributes on the single rich-project instance of the folder and saves once at the
        /// end; true only if that save succeeds. Individual set failures are only traced and do not
        /// change the result.
        /// </summary>
        public static bool SetRichProjectPropertiesByIds(int iProjectId, SortedList<int, string> slPropertyIdsPropertyValues)
        {
            bool bSuccess = false;
            // Select the rich project
            IntPtr pBuffer = PWWrapper.aaApi_SelectRichProjectOfFolder(iProjectId);
            if (pBuffer != IntPtr.Zero)
            {
                // Set the properties and save the instances
                if (1 == PWWrapper.aaApi_DmsDataBufferGetCount(pBuffer))
                {
                    int iClassId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pBuffer, (int)28, 0);
                    int iInstanceId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pBuffer, (int)31, 0);

                    IntPtr pInstance = PWWrapper.aaOApi_LoadInstanceByIds(iClassId, iInstanceId, 0);
                    if (pInstance != IntPtr.Zero)
                    {
                        foreach (int iPropId in slPropertyIdsPropertyValues.Keys)
                        {
                            // Property ids of 0 or less are skipped.
                            if (iPropId > 0)
                            {
                                string szPropVal = slPropertyIdsPropertyValues[iPropId];
                                if (!PWWrapper.aaOApi_SetInstanceAttrStrValueExt(pInstance, szPropVal, iPropId, 0, true))
                                {
                                    System.Diagnostics.Debug.WriteLine(string.Format("Error setting {0} to {1}", iPropId, szPropVal));
                                }
                                else
                                {
                                    System.Diagnostics.Debug.WriteLine(string.Format("Set {0} to '{1}'", iPropId, szPropVal));
                                }
                            }
                        }
                        if (!PWWrapper.aaOApi_SaveInstance(pInstance))
                        {
                            System.Diagnostics.Debug.WriteLine("Error saving instance");
                        }
                        else
                        {
                            bSuccess = true;
                        }
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine(string.Format("Error loading instance for {0},{1}", iClassId, iInstanceId));
                    }
                }

                PWWrapper.aaApi_DmsDataBufferFree(pBuffer);
            }
            return bSuccess;
        }

        /// <summary>
        /// Create a ProjectWise Project from a template project and fill out its properties from
        /// the supplied values.
        /// </summary>
        /// <param name="sParentPath">The ProjectWise parent path to the location where the project should be created</param>
        /// <param name="sProjectName">And arbitrary name for the new project</param>
        /// <param name="sTemplateName">The name of the template project to use (it must exist as a child of "Project Templates" folder.</param>
        /// <param name="iStorageAreaId">The Storage Area for the project</param>
        /// <param name="bCopyDocuments">Whether to copy the templates documents to this new structure</param>
        /// <param name="sUserListPrefix">Is specified, it will overwrite the name of the user list IDs with this name and as well update the child "<user list>/Leader" lists</param>
        /// <param name="userListTemplatePrefix">When not null (only used when sUserListPrefix is specifed as well), keep Id for those user lists and children lists that have names that run through the test StartsWith(userListTemplatePrefix), while the other ones are replaced with a new Id.</param>
        /// <param name="slProjectPropValues">A sorted list containing property to be set on the tempalte folder. The key is the property name and the item is the value to apply.</param>
        /// <param name="iProjectId">The ProjectWise folder id of the folder to create from the provided template.</param>
        /// <param name="slCurrentProps">A sorted list containing all properties values of the created folder (using properties in the ProjecWithtCustomProperties virtual view).</param>
        /// <returns></returns>
        public static string CreateProjectFromSpreadsheetData(string sParentPath, string sProjectName, string sTemplateName,
            int iStorageAreaId, bool bCopyDocuments, string sUserListPrefix, string userListTemplatePrefix, Dictionary<string, string> slProjectPropValues, ref int iProjectId, ref SortedList<string, string> slCurrentProps)
        {
            // Returns the moniker of the folder, or an empty string when it is not created or an
            // exception occurs; iProjectId is then left unchanged.
            string szMoniker = string.Empty;
            try
            {
                string sParentPathTemp = sParentPath;
                // An already existing folder with this name is reused, and its properties are
                // overwritten below.
                int iProjectCreatedId = CreateProjectFromTemplateWithExistingParent(sParentPathTemp, sProjectName,
                        sTemplateName, bCopyDocuments, iStorageAreaId);

                if (iProjectCreatedId > 0)
                {
                    // Copy properties over
                    SortedList<string, string> slPropValues = new SortedList<string, string>();
                    // Copying into a SortedList throws on duplicate keys, which a Dictionary
                    // cannot hold, so none are expected here.
                    foreach (KeyValuePair<string, string> kvp in slProjectPropValues)
                        slPropValues.Add(kvp.Key, kvp.Value);
                    PWWrapper.SetRichProjectProperties(iProjectCreatedId, slPropValues);

                    szMoniker = PWWrapper.GetMonikerStringFromProjectId(iProjectCreatedId); // The response moniker
                    slCurrentProps = PWWrapper.GetProjectPropertyValuesInList(iProjectCreatedId);

                    // Replicate ID to a new one or change a prefix of an existing Id
                    if (!string.IsNullOrEmpty(sUserListPrefix))
                        SecurityReplication.ReplicateUserListSecurity(iProjectCreatedId, sUserListPrefix, userListTemplatePrefix);

                    iProjectId = iProjectCreatedId;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(string.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
            }
            return szMoniker;
        }
    }
}
