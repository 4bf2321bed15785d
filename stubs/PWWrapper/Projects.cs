// Stand-in for the datasource client API (PWWrapper): folders (projects) in dms_proj, their
// paths, GUIDs and monikers, and the datasource settings. A folder's code is the name of its
// folder in its storage area (dms00012 for folder 12).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        /// <summary>The value is the index of the column in s_projectColumns.</summary>
        public enum ProjectProperty
        {
            ProjectID = 1, ProjectId = 1, aaAPI_PJ_PROJECTID = 1,
            PJ_PROP_PARENTID = 2, aaAPI_PJ_PARENTID = 2,
            NAME = 3, Name = 3, ProjectName = 3, aaAPI_PJ_NAME = 3, PJ_PROP_PERMISSION = 3,
            Description = 4, PROJECT_DESC = 4, ProjDesc = 4, aaAPI_PJ_DESCRIPTION = 4,
            STORAGEKEY = 5, Storage = 5, StorageAreaId = 5, StorageID = 5, Storage_Area = 5, Project_storageno = 5, aaAPI_PJ_STORAGEID = 5, lStorageId = 5,
            Environment = 6, EnvironmentId = 6, MAINENVIRONMENTKEY = 6, Doc_Environment = 6,
            WorkflowId = 7, aaAPI_PJ_WORKFLOW = 7,
            CodeName = 8, aaAPI_PJ_CODE = 8, Project_foldername = 8, PW_PRJ_PROP_FILE_SYSTEM_DIR = 8,
            PROJECT_TYPE = 9, PROJECTTYPEKEY = 9, aaAPI_PJ_PROJECTTYPE = 9, SubType = 9, iProjectType = 9,
            ClassId = 10, PJCLASS_ID = 10, PJ_PROP_RICH_CLASSID = 10, ProjClassId = 10, aaAPI_PJ_RP_CLASSID = 10,
            PJ_PROP_RICH_INSTANCEID = 11, aaAPI_PJ_RP_OBJECTID = 11,
            PATH = 12, ProjectNamePath = 12, LongName = 12, ProjLongName = 12,
            Guid = 13,
            aaAPI_PJ_HAS_CHILD = 14,
            PJ_PROP_CONTAINERTYPE = 15,
            Enum_ProjProp_DefaultWSId = 16,
            lCDBId = 17,
            Doc_Category = 18,
        }

        private static readonly string[] s_projectColumns =
        {
            null, "o_projectno", "o_parentno", "o_projectname", "o_projectdesc", "o_defaultstor", "o_envno", "o_workflowno",
            "o_code", "o_type", "o_classid", "o_instanceid", "o_namepath", "o_projguid", "o_haschild", "o_containertype", "o_defaultwsid", "o_cdbid", "o_category",
            null, null, "o_envno" // 21: the copy by project hands it on as the new folders' environment
        };

        /// <summary>A folder is a rich project when its type is this.</summary>
        public enum ProjectType { FL_RICH_PROJECT = 2 }

        /// <summary>Container types: a template folder is one that new rich projects are copied from, a child of the folder that setting 144 names.</summary>
        public enum ProjectTypes { PWCT_TEMPLATE = 1 }

        /// <summary>Datasource settings by id.</summary>
        public enum PWSettings { PW_NMST_TEMPLATE_ROOTID = 144 }

        public enum VaultDescriptorFlags : uint { Create = 1, Update = 2 }

        /// <summary>
        /// What aaApi_ModifyProject2 changes: with the Update flag the environment, with
        /// VAULT_STORAGE the storage area.
        /// </summary>
        public struct VaultDescriptor
        {
            public uint Flags;
            public int VaultID;
            public int EnvironmentID;
            public int StorageID;
        }

        public const uint VAULT_STORAGE = 8;

        [Flags]
        public enum ProjectCopyDeleteAndExportFlags : uint
        {
            None = 0, NoDBAttributeCopy = 1, DoNotDefineVaultAttributes = 2, IncludeWorkflow = 4,
            DontProcessSubFolders = 8, DontProcessDocuments = 16, CopyNoDocs = 16,
            RecurseHard = 32, CopyAllFilesAndRelogicals = 64, Relinks = 128, CopyAttrRefDocs = 256, CopyAttrStateLogs = 512, CopyAttrCloaking = 1024,
            CopyAttrWorkingFolders = 2048, CopyUserRights = 4096, CreateChangePropaFile = 8192, CheckFilesForIntegrity = 16384
        }

        private const string ProjectSelect = "select p.*, (select count(*) from dms_proj c where c.o_parentno = p.o_projectno) as o_haschild, '' as o_namepath from dms_proj p";

        private static int SelectProjects(string where, params object[] args)
        {
            int count = SelectInto("project", ProjectSelect + " where " + where + " order by p.o_projectname", args);
            int templateRoot = GetPWNumericSetting((int)PWSettings.PW_NMST_TEMPLATE_ROOTID);
            if (count > 0)
                foreach (DataRow row in s_selections["project"].Rows)
                {
                    row["o_namepath"] = GetProjectNamePath2(Convert.ToInt32(row["o_projectno"]));
                    if (templateRoot > 0 && Convert.ToInt32(row["o_parentno"]) == templateRoot)
                        row["o_containertype"] = (int)ProjectTypes.PWCT_TEMPLATE;
                }
            return count;
        }

        public static int aaApi_SelectProject(int projectId)
        {
            return SelectProjects("p.o_projectno = @p0", projectId);
        }

        public static int aaApi_SelectChildProjects(int parentId)
        {
            return SelectProjects("p.o_parentno = @p0", parentId);
        }

        public static int aaApi_GUIDSelectProject(ref Guid projectGuid)
        {
            return SelectProjects("lower(p.o_projguid) = @p0", projectGuid.ToString());
        }

        private static string Like(string pattern)
        {
            return pattern.Replace('*', '%').Replace('?', '_');
        }

        /// <summary>Folders whose code, name and description match the given patterns (empty: any); * and ? are wildcards.</summary>
        public static int aaApi_SelectProjectsByProp(string code, string name, string description, string version)
        {
            return SelectProjects("(@p0 = '' or p.o_code like @p0) and (@p1 = '' or p.o_projectname like @p1) and (@p2 = '' or p.o_projectdesc like @p2)",
                Like(code ?? ""), Like(name ?? ""), Like(description ?? ""));
        }

        /// <summary>The folder and every folder below it (the whole datasource for 0).</summary>
        public static int aaApi_SelectProjectsFromBranch(int projectId, string code, string name, string description, string version)
        {
            // This stub ignores code, name, description and version and returns the whole branch.
            // The native aaApi_SelectProjectsFromBranch also filters the branch by those patterns.
            string ids = string.Join(",", GetBranchProjectNos(projectId, true).Cast<int>());
            return SelectProjects(string.Format("p.o_projectno in ({0})", ids.Length == 0 ? "0" : ids));
        }

        public static int aaApi_GetProjectId(int index)
        {
            return SelectedInt("project", "o_projectno", index);
        }

        public static int aaApi_GetProjectNumericProperty(ProjectProperty property, int index)
        {
            return SelectedInt("project", s_projectColumns[(int)property], index);
        }

        public static string aaApi_GetProjectStringProperty(ProjectProperty property, int index)
        {
            return SelectedString("project", s_projectColumns[(int)property], index);
        }

        /// <summary>The folders of a branch, the top one first; all of them, or only the top one.</summary>
        public static ArrayList GetBranchProjectNos(int projectId, bool subFolders)
        {
            ArrayList ids = new ArrayList();
            if (projectId > 0)
                ids.Add(projectId);
            if (Db == null || !subFolders)
                return ids;
            Queue<int> parents = new Queue<int>();
            parents.Enqueue(Math.Max(projectId, 0));
            while (parents.Count > 0)
                foreach (DataRow row in Select(Db, "select o_projectno from dms_proj where o_parentno = @p0 order by o_projectname", parents.Dequeue()).Rows)
                {
                    ids.Add(Convert.ToInt32(row[0]));
                    parents.Enqueue(Convert.ToInt32(row[0]));
                }
            return ids;
        }

        /// <summary>The folder's path from the top, with backslashes: A\B\C.</summary>
        public static string GetProjectNamePath2(int projectId)
        {
            List<string> names = new List<string>();
            for (int id = projectId; id > 0 && Db != null && names.Count < 1000; )
            {
                DataTable row = Select(Db, "select o_projectname, o_parentno from dms_proj where o_projectno = @p0", id);
                if (row.Rows.Count == 0)
                    break;
                names.Insert(0, row.Rows[0][0].ToString());
                id = Convert.ToInt32(row.Rows[0][1]);
            }
            return string.Join("\\", names);
        }

        public static string GetProjectNamePath(int projectId)
        {
            return GetProjectNamePath2(projectId);
        }

        /// <summary>The folder at a path of names (backslashes or slashes, case ignored); 0 when there is none.</summary>
        public static int GetProjectNoFromPath(string path)
        {
            int id = 0;
            foreach (string name in (path ?? "").Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                id = ScalarInt("select o_projectno from dms_proj where o_parentno = @p0 and lower(o_projectname) = lower(@p1)", id, name);
                if (id == 0)
                    break;
            }
            if (id == 0)
                SetError(ERR_NOT_FOUND, path);
            return id;
        }

        /// <summary>The folder's path with the given separator.</summary>
        public static bool aaApi_GetProjectNamePath(int projectId, bool withDatasource, char separator, System.Text.StringBuilder path, int length)
        {
            if (Db == null || !ProjectExists(projectId))
                return false;
            // This stub ignores length and always writes the full path, so a path longer than
            // length is never cut. The native call writes into a buffer of the given size.
            path.Clear().Append((withDatasource ? s_current.Datasource + separator : "") + GetProjectNamePath2(projectId).Replace('\\', separator));
            return Ok();
        }

        public static bool aaApi_GetProjectNamePath2(int projectId, bool withDatasource, char separator, System.Text.StringBuilder path, int length)
        {
            return aaApi_GetProjectNamePath(projectId, withDatasource, separator, path, length);
        }

        /// <summary>The active session's handle, to be made active again with SetCurrentSession2.</summary>
        public static void GetCurrentSession2(out long session)
        {
            session = aaApi_GetActiveDatasource().ToInt64();
        }

        public static bool SetCurrentSession2(long session)
        {
            return aaApi_SetCurrentSession(new IntPtr(session));
        }

        public static int ProjectNoFromPath(string path)
        {
            return GetProjectNoFromPath(path);
        }

        /// <summary>The folder's id, or -1 when no folder has that path.</summary>
        public static int aaApi_GetProjectIdByNamePath(string path)
        {
            int id = GetProjectNoFromPath(path);
            return id == 0 ? -1 : id;
        }

        private static int CreateProject(int parentId, string name, string description, int envId, int storageId, int workflowId)
        {
            if (ScalarInt("select count(*) from dms_proj where o_parentno = @p0 and lower(o_projectname) = lower(@p1)", parentId, name) > 0)
            {
                SetError(ERR_EXISTS, name);
                return 0;
            }
            Execute(Db, "insert into dms_proj (o_parentno, o_pprjguid, o_projectname, o_projectdesc, o_projguid, o_defaultstor, o_envno, o_workflowno, o_creatorno, o_credatetime, o_updaterno, o_updatetime) " +
                "values (@p0, (select o_projguid from dms_proj where o_projectno = @p0), @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p7, @p8)",
                parentId, name, description ?? "", Guid.NewGuid().ToString(), storageId, envId, workflowId, aaApi_GetCurrentUserId(), Now());
            int id = ScalarInt("select last_insert_rowid()");
            Execute(Db, "update dms_proj set o_code = @p0 where o_projectno = @p1", string.Format("dms{0:00000}", id), id);
            AddAuditRecord(AuditObjectType.Project, id, null, (int)ProjectAuditAction.Create, null);
            Ok();
            return id;
        }

        /// <summary>Makes every folder of a path that is missing, under the parent (the top for -1 or 0); returns the last one.</summary>
        public static int BuildPathWithBackslashesOnly(string path, int parentId, int envId, int storageId, int workflowId)
        {
            int id = Math.Max(parentId, 0);
            if (Db == null)
                return 0;
            foreach (string name in (path ?? "").Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int child = ScalarInt("select o_projectno from dms_proj where o_parentno = @p0 and lower(o_projectname) = lower(@p1)", id, name);
                id = child > 0 ? child : CreateProject(id, name, "", envId, storageId, workflowId);
                if (id == 0)
                    return 0;
            }
            return id;
        }

        public static int BuildPathWithBackslashesOnly(string path, int parentId, int envId, int storageId)
        {
            return BuildPathWithBackslashesOnly(path, parentId, envId, storageId, 0);
        }

        private static bool ProjectExists(int projectId)
        {
            return ScalarInt("select count(*) from dms_proj where o_projectno = @p0", projectId) == 1 || SetError(ERR_NOT_FOUND);
        }

        /// <summary>Changes a folder's storage area (when positive), name and description (when not null).</summary>
        public static bool aaApi_ModifyProject(int projectId, int storageId, int managerId, int typeId, string name, string description)
        {
            if (Db == null || !ProjectExists(projectId))
                return false;
            if (name != null && ScalarInt("select count(*) from dms_proj where o_parentno = (select o_parentno from dms_proj where o_projectno = @p0) and lower(o_projectname) = lower(@p1) and o_projectno <> @p0", projectId, name) > 0)
                return SetError(ERR_EXISTS, name);
            // This stub ignores managerId and typeId and leaves them unchanged. The native
            // aaApi_ModifyProject also sets the folder's manager and type from them.
            Execute(Db, "update dms_proj set o_defaultstor = case when @p1 > 0 then @p1 else o_defaultstor end, o_projectname = coalesce(@p2, o_projectname), " +
                "o_projectdesc = coalesce(@p3, o_projectdesc), o_updaterno = @p4, o_updatetime = @p5 where o_projectno = @p0",
                projectId, storageId, name, description, aaApi_GetCurrentUserId(), Now());
            AddAuditRecord(AuditObjectType.Project, projectId, null, (int)ProjectAuditAction.Modify, null);
            return Ok();
        }

        public static bool aaApi_ModifyProject2(ref VaultDescriptor vault)
        {
            if (Db == null || !ProjectExists(vault.VaultID))
                return false;
            if ((vault.Flags & (uint)VaultDescriptorFlags.Update) != 0)
                Execute(Db, "update dms_proj set o_envno = @p0 where o_projectno = @p1", vault.EnvironmentID, vault.VaultID);
            if ((vault.Flags & VAULT_STORAGE) != 0)
                Execute(Db, "update dms_proj set o_defaultstor = @p0 where o_projectno = @p1", vault.StorageID, vault.VaultID);
            return Ok();
        }

        /// <summary>Moves a folder under another (the top for 0), not under itself or its own branch.</summary>
        public static bool aaApi_SetParentProject(int projectId, int parentId)
        {
            if (Db == null || !ProjectExists(projectId) || (parentId != 0 && !ProjectExists(parentId)))
                return false;
            if (GetBranchProjectNos(projectId, true).Contains(parentId))
                return SetError(ERR_INVALID);
            Execute(Db, "update dms_proj set o_parentno = @p0, o_pprjguid = (select o_projguid from dms_proj where o_projectno = @p0) where o_projectno = @p1", parentId, projectId);
            return Ok();
        }

        /// <summary>Deletes an empty folder.</summary>
        public static bool aaApi_DeleteProjectById(int projectId)
        {
            if (Db == null || !ProjectExists(projectId))
                return false;
            if (ScalarInt("select (select count(*) from dms_proj where o_parentno = @p0) + (select count(*) from dms_doc where o_projectno = @p0)", projectId) > 0)
                return SetError(ERR_NOT_EMPTY);
            AddAuditRecord(AuditObjectType.Project, projectId, null, (int)ProjectAuditAction.Delete, null);
            Execute(Db, "delete from dms_proj where o_projectno = @p0", projectId);
            return Ok();
        }

        /// <summary>
        /// Copies a folder under another, with its subfolders and documents unless the flags say
        /// otherwise; the new folder's id comes back in newProjectId. A rich project's copy is a
        /// rich project of the same class with a copy of its properties.
        /// </summary>
        public static bool aaApi_CopyProjectWithHierarchy(int projectId, int parentId, ProjectCopyDeleteAndExportFlags flags, ProjectCopyDeleteAndExportFlags flags2,
            IntPtr sourceContext, IntPtr targetContext, ref int newProjectId)
        {
            if (Db == null || !ProjectExists(projectId) || (parentId != 0 && !ProjectExists(parentId)) || GetBranchProjectNos(projectId, true).Contains(parentId))
                return SetError(s_lastErrorId == 0 ? ERR_INVALID : s_lastErrorId);
            newProjectId = CopyProject(projectId, parentId, flags);
            return newProjectId > 0;
        }

        private static int CopyProject(int projectId, int parentId, ProjectCopyDeleteAndExportFlags flags)
        {
            DataRow source = Select(Db, "select * from dms_proj where o_projectno = @p0", projectId).Rows[0];
            int copy = CreateProject(parentId, source["o_projectname"].ToString(), source["o_projectdesc"].ToString(), Convert.ToInt32(source["o_envno"]),
                Convert.ToInt32(source["o_defaultstor"]), (flags & ProjectCopyDeleteAndExportFlags.IncludeWorkflow) != 0 ? Convert.ToInt32(source["o_workflowno"]) : 0);
            if (copy == 0)
                return 0;
            DataRow rich = RichProjectRow(projectId);
            if (rich != null)
            {
                string columns = string.Join(", ", Select(Db, string.Format("select name from pragma_table_info('{0}') where name <> 'o_instanceid'", rich[0])).Rows.Cast<DataRow>().Select(r => "\"" + r[0] + "\""));
                Execute(Db, columns.Length == 0 ? string.Format("insert into \"{0}\" default values", rich[0])
                    : string.Format("insert into \"{0}\" ({1}) select {1} from \"{0}\" where o_instanceid = @p0", rich[0], columns), rich[1]);
                Execute(Db, "update dms_proj set o_type = @p0, o_classid = @p1, o_instanceid = last_insert_rowid() where o_projectno = @p2", (int)ProjectType.FL_RICH_PROJECT, rich[2], copy);
            }
            if ((flags & ProjectCopyDeleteAndExportFlags.DontProcessDocuments) == 0)
                CopyDocuments(projectId, copy);
            if ((flags & ProjectCopyDeleteAndExportFlags.DontProcessSubFolders) == 0)
                foreach (DataRow child in Select(Db, "select o_projectno from dms_proj where o_parentno = @p0", projectId).Rows)
                    CopyProject(Convert.ToInt32(child[0]), copy, flags);
            return copy;
        }

        /// <summary>
        /// Copies a folder with its whole branch under another folder, with documents unless
        /// CopyNoDocs is given; the copy keeps the folder's workflow.
        /// </summary>
        public static bool aaApi_CopyProject(int projectId, int parentId, ProjectCopyDeleteAndExportFlags flags, IntPtr sourceContext, IntPtr targetContext, ref int messageId)
        {
            int copy = 0;
            return aaApi_CopyProjectWithHierarchy(projectId, parentId, (flags & ProjectCopyDeleteAndExportFlags.CopyNoDocs) | ProjectCopyDeleteAndExportFlags.IncludeWorkflow,
                ProjectCopyDeleteAndExportFlags.None, sourceContext, targetContext, ref copy);
        }

        public static string GetProjectGuidStringFromId(int projectId)
        {
            return Convert.ToString(Scalar("select o_projguid from dms_proj where o_projectno = @p0", projectId));
        }

        /// <summary>A folder's moniker: datasource and GUID.</summary>
        public static string GetMonikerStringFromProjectId(int projectId)
        {
            string guid = GetProjectGuidStringFromId(projectId);
            return string.IsNullOrEmpty(guid) ? string.Empty : string.Format("pw://{0}/Documents/P{{{1}}}/", s_current.Datasource, guid);
        }

        public static string GetProjectURL(int projectId)
        {
            return GetMonikerStringFromProjectId(projectId);
        }

        /// <summary>The nearest rich project that holds the folder (the folder itself included), or 0.</summary>
        public static int GetRichProjectId(int projectId)
        {
            for (int id = projectId; id > 0; id = ScalarInt("select o_parentno from dms_proj where o_projectno = @p0", id))
                if (ScalarInt("select o_type from dms_proj where o_projectno = @p0", id) == (int)ProjectType.FL_RICH_PROJECT)
                    return id;
            return 0;
        }

    }
}
