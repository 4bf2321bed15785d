// Stand-in for the datasource client API (PWWrapper): datasource statistics, counted from the
// store. A table that the datasource does not have yet holds no objects; the stand-in makes no
// thumbnails, extracts no file properties or full text and keeps no check lists, so those
// counts are the counts of nothing.
using System;
using System.Collections.Generic;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        public enum DatasourceStatisticsProperty
        {
            aaAPI_DATASRC_GET_STATS_DB_ACCESSCONTROL_COUNT, aaAPI_DATASRC_GET_STATS_DB_AFP_FPROP_DOCS_PROCESSED, aaAPI_DATASRC_GET_STATS_DB_AFP_FPROP_DOCS_PROCESSING,
            aaAPI_DATASRC_GET_STATS_DB_AFP_FPROP_DOCS_UNPROCESSED, aaAPI_DATASRC_GET_STATS_DB_AFP_FTR_DOCS_PROCESSED, aaAPI_DATASRC_GET_STATS_DB_AFP_FTR_DOCS_PROCESSING,
            aaAPI_DATASRC_GET_STATS_DB_AFP_FTR_DOCS_UNPROCESSED, aaAPI_DATASRC_GET_STATS_DB_AFP_THUMB_DOCS_PROCESSED, aaAPI_DATASRC_GET_STATS_DB_AFP_THUMB_DOCS_PROCESSING,
            aaAPI_DATASRC_GET_STATS_DB_AFP_THUMB_DOCS_UNPROCESSED, aaAPI_DATASRC_GET_STATS_DB_ATTRIBUTE_COUNT, aaAPI_DATASRC_GET_STATS_DB_AUDIT_COUNT,
            aaAPI_DATASRC_GET_STATS_DB_AVG_ATTRIBUTES_PER_ENV, aaAPI_DATASRC_GET_STATS_DB_AVG_AUDIT_RECS_PER_FOLDER, aaAPI_DATASRC_GET_STATS_DB_AVG_DOCS_PER_FOLDER,
            aaAPI_DATASRC_GET_STATS_DB_AVG_DOC_FILE_SIZE, aaAPI_DATASRC_GET_STATS_DB_AVG_FOLDER_DEPTH, aaAPI_DATASRC_GET_STATS_DB_AVG_REFERENCE_ATTACHMENTS,
            aaAPI_DATASRC_GET_STATS_DB_AVG_USERS_PER_GROUP, aaAPI_DATASRC_GET_STATS_DB_CHKL_REC_COUNT, aaAPI_DATASRC_GET_STATS_DB_DEPARTMENT_COUNT,
            aaAPI_DATASRC_GET_STATS_DB_DOCS_NOT_PROCESSED, aaAPI_DATASRC_GET_STATS_DB_DOCS_PROCESSED, aaAPI_DATASRC_GET_STATS_DB_DOCS_PROCESSING,
            aaAPI_DATASRC_GET_STATS_DB_DOCS_WITHOUT_THUMB, aaAPI_DATASRC_GET_STATS_DB_DOCS_WITH_FPROPS_COUNT, aaAPI_DATASRC_GET_STATS_DB_DOCS_WITH_THUMB,
            aaAPI_DATASRC_GET_STATS_DB_DOC_COUNT, aaAPI_DATASRC_GET_STATS_DB_EMPTY_FOLDER_COUNT, aaAPI_DATASRC_GET_STATS_DB_ENVIRONMENT_COUNT,
            aaAPI_DATASRC_GET_STATS_DB_FOLDER_COUNT, aaAPI_DATASRC_GET_STATS_DB_GROUP_COUNT, aaAPI_DATASRC_GET_STATS_DB_ITEMS_WITH_AUDIT_RECS,
            aaAPI_DATASRC_GET_STATS_DB_LAST_UPDATED, aaAPI_DATASRC_GET_STATS_DB_MASTERFILE_COUNT, aaAPI_DATASRC_GET_STATS_DB_MAX_ATTRIBUTES_PER_ENV,
            aaAPI_DATASRC_GET_STATS_DB_MAX_AUDIT_RECS_PER_FOLDER, aaAPI_DATASRC_GET_STATS_DB_MAX_DOCS_PER_FOLDER, aaAPI_DATASRC_GET_STATS_DB_MAX_DOC_FILE_SIZE,
            aaAPI_DATASRC_GET_STATS_DB_MAX_FOLDER_DEPTH, aaAPI_DATASRC_GET_STATS_DB_MAX_REFERENCE_ATTACHMENTS, aaAPI_DATASRC_GET_STATS_DB_MAX_USERS_PER_GROUP,
            aaAPI_DATASRC_GET_STATS_DB_MIN_ATTRIBUTES_PER_ENV, aaAPI_DATASRC_GET_STATS_DB_MIN_AUDIT_RECS_PER_FOLDER, aaAPI_DATASRC_GET_STATS_DB_MIN_DOCS_PER_FOLDER,
            aaAPI_DATASRC_GET_STATS_DB_MIN_DOC_FILE_SIZE, aaAPI_DATASRC_GET_STATS_DB_MIN_FOLDER_DEPTH, aaAPI_DATASRC_GET_STATS_DB_MIN_REFERENCE_ATTACHMENTS,
            aaAPI_DATASRC_GET_STATS_DB_MIN_USERS_PER_GROUP, aaAPI_DATASRC_GET_STATS_DB_ODS_CLASS_COUNT, aaAPI_DATASRC_GET_STATS_DB_ORPHANED_THUMB_COUNT,
            aaAPI_DATASRC_GET_STATS_DB_POPULATED_FOLDER_COUNT, aaAPI_DATASRC_GET_STATS_DB_PROJECT_COUNT, aaAPI_DATASRC_GET_STATS_DB_PROPERTY_COUNT,
            aaAPI_DATASRC_GET_STATS_DB_QUERY_COUNT, aaAPI_DATASRC_GET_STATS_DB_RICHPROJECT_COUNT, aaAPI_DATASRC_GET_STATS_DB_STATE_COUNT,
            aaAPI_DATASRC_GET_STATS_DB_STORAGE_COUNT, aaAPI_DATASRC_GET_STATS_DB_THUMB_COUNT, aaAPI_DATASRC_GET_STATS_DB_USER_COUNT,
            aaAPI_DATASRC_GET_STATS_DB_VIEW_COUNT, aaAPI_DATASRC_GET_STATS_DB_WORKFLOW_COUNT
        }

        private const string DocsPerFolder = "(select count(d.o_itemno) n from dms_proj p left join dms_doc d on d.o_projectno = p.o_projectno group by p.o_projectno)";
        private const string AuditPerFolder = "(select count(a.o_objno) n from dms_proj p left join dms_audt a on a.o_objtype = 1 and a.o_objno = p.o_projectno group by p.o_projectno)";
        private const string AttributesPerEnv = "(select count(d.o_colno) n from dms_env e left join dms_eatd d on d.o_envno = e.o_envno group by e.o_envno)";
        private const string UsersPerGroup = "(select count(m.o_userno) n from dms_group g left join dms_grpmem m on m.o_groupno = g.o_groupno group by g.o_groupno)";
        private const string ReferencesPerDoc = "(select count(*) n from dms_setm group by o_pdocguid)";
        private const string FolderDepth = "(with recursive t(id, depth) as (select o_projectno, 1 from dms_proj where o_parentno = 0 " +
            "union all select p.o_projectno, t.depth + 1 from dms_proj p join t on p.o_parentno = t.id) select depth n from t)";

        /// <summary>The SQL that counts each statistic, with the tables it reads.</summary>
        private static readonly Dictionary<DatasourceStatisticsProperty, string[]> s_statistics = new Dictionary<DatasourceStatisticsProperty, string[]>
        {
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_ACCESSCONTROL_COUNT, new[] { "select count(*) from dms_acce", "dms_acce" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_ATTRIBUTE_COUNT, new[] { "select count(*) from dms_eatd", "dms_eatd" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AUDIT_COUNT, new[] { "select count(*) from dms_audt", "dms_audt" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AVG_ATTRIBUTES_PER_ENV, new[] { "select avg(n) from " + AttributesPerEnv, "dms_eatd" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AVG_AUDIT_RECS_PER_FOLDER, new[] { "select avg(n) from " + AuditPerFolder, "dms_audt" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AVG_DOCS_PER_FOLDER, new[] { "select avg(n) from " + DocsPerFolder } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AVG_DOC_FILE_SIZE, new[] { "select avg(o_size) from dms_doc" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AVG_FOLDER_DEPTH, new[] { "select avg(n) from " + FolderDepth } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AVG_REFERENCE_ATTACHMENTS, new[] { "select avg(n) from " + ReferencesPerDoc, "dms_setm" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AVG_USERS_PER_GROUP, new[] { "select avg(n) from " + UsersPerGroup, "dms_group", "dms_grpmem" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_DEPARTMENT_COUNT, new[] { "select count(*) from dms_dept", "dms_dept" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_DOCS_WITHOUT_THUMB, new[] { "select count(*) from dms_doc" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_DOCS_NOT_PROCESSED, new[] { "select count(*) from dms_doc" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_DOC_COUNT, new[] { "select count(*) from dms_doc" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_EMPTY_FOLDER_COUNT, new[] { "select count(*) from " + DocsPerFolder + " where n = 0" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_ENVIRONMENT_COUNT, new[] { "select count(*) from dms_env" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_FOLDER_COUNT, new[] { "select count(*) from dms_proj where o_type <> 2" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_GROUP_COUNT, new[] { "select count(*) from dms_group", "dms_group" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_ITEMS_WITH_AUDIT_RECS, new[] { "select count(distinct o_objguid) from dms_audt", "dms_audt" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_LAST_UPDATED, new[] { "select cast(strftime('%s', max(t)) as integer) from (select max(o_updatetime) t from dms_doc union select max(o_updatetime) from dms_proj)" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MASTERFILE_COUNT, new[] { "select count(distinct o_pdocguid) from dms_setm", "dms_setm" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MAX_ATTRIBUTES_PER_ENV, new[] { "select max(n) from " + AttributesPerEnv, "dms_eatd" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MAX_AUDIT_RECS_PER_FOLDER, new[] { "select max(n) from " + AuditPerFolder, "dms_audt" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MAX_DOCS_PER_FOLDER, new[] { "select max(n) from " + DocsPerFolder } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MAX_DOC_FILE_SIZE, new[] { "select max(o_size) from dms_doc" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MAX_FOLDER_DEPTH, new[] { "select max(n) from " + FolderDepth } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MAX_REFERENCE_ATTACHMENTS, new[] { "select max(n) from " + ReferencesPerDoc, "dms_setm" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MAX_USERS_PER_GROUP, new[] { "select max(n) from " + UsersPerGroup, "dms_group", "dms_grpmem" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MIN_ATTRIBUTES_PER_ENV, new[] { "select min(n) from " + AttributesPerEnv, "dms_eatd" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MIN_AUDIT_RECS_PER_FOLDER, new[] { "select min(n) from " + AuditPerFolder, "dms_audt" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MIN_DOCS_PER_FOLDER, new[] { "select min(n) from " + DocsPerFolder } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MIN_DOC_FILE_SIZE, new[] { "select min(o_size) from dms_doc" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MIN_FOLDER_DEPTH, new[] { "select min(n) from " + FolderDepth } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MIN_REFERENCE_ATTACHMENTS, new[] { "select min(n) from " + ReferencesPerDoc, "dms_setm" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MIN_USERS_PER_GROUP, new[] { "select min(n) from " + UsersPerGroup, "dms_group", "dms_grpmem" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_ODS_CLASS_COUNT, new[] { "select count(*) from ods_class" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_POPULATED_FOLDER_COUNT, new[] { "select count(*) from " + DocsPerFolder + " where n > 0" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_PROJECT_COUNT, new[] { "select count(*) from dms_proj" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_PROPERTY_COUNT, new[] { "select count(*) from ods_attr", "ods_attr" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_QUERY_COUNT, new[] { "select count(*) from dms_query", "dms_query" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_RICHPROJECT_COUNT, new[] { "select count(*) from dms_proj where o_type = 2" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_STATE_COUNT, new[] { "select count(*) from dms_state" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_STORAGE_COUNT, new[] { "select count(*) from dms_stor" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_USER_COUNT, new[] { "select count(*) from dms_user" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_VIEW_COUNT, new[] { "select count(*) from dms_view", "dms_view" } },
            { DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_WORKFLOW_COUNT, new[] { "select count(*) from dms_workflow" } },
        };

        public static ulong aaApi_GetDatasourceStatisticsNumericProperty(DatasourceStatisticsProperty property)
        {
            string[] statistic;
            if (Db == null || !s_statistics.TryGetValue(property, out statistic))
                return 0;
            for (int i = 1; i < statistic.Length; i++)
                if (ScalarInt("select count(*) from sqlite_master where type = 'table' and name = @p0", statistic[i]) == 0)
                    return 0;
            object value = Scalar(statistic[0]);
            return value == null ? 0 : (ulong)Math.Round(Convert.ToDouble(value));
        }

        /// <summary>The statistics are counted from the store when read, so they are always fresh while logged in.</summary>
        public static bool aaApi_RefreshDatasourceStatistics()
        {
            return Db != null && Ok();
        }

        public static bool aaApi_SelectDatasourceStatistics()
        {
            return Db != null && Ok();
        }
    }
}
