-- Schema of a datasource of the stand-in (stubs/PWWrapper): the dms_* tables and columns that the
-- module's SQL and the stand-in's API use.
create table dms_user (
    o_userno integer primary key autoincrement,
    o_username text not null,
    o_passwd text,
    o_userdesc text,
    o_email text,
    o_type text,
    o_secprovider text,
    o_admin integer not null default 0,
    o_disable integer not null default 0,
    o_credatetime text default (datetime('now', 'localtime'))
);
create table dms_gcfg (
    o_paramno integer primary key,
    o_textval text
);
create table dms_setting (
    o_settingno integer primary key,
    o_numval integer,
    o_textval text
);
create table dms_proj (
    o_projectno integer primary key autoincrement,
    o_parentno integer not null default 0,
    o_pprjguid text,
    o_projectname text not null,
    o_projectdesc text,
    o_projguid text not null,
    o_code text,
    o_defaultstor integer not null default 0,
    o_envno integer not null default 0,
    o_workflowno integer not null default 0,
    o_stateno integer not null default 0,
    o_type integer not null default 0,
    o_containertype integer not null default 0,
    o_classid integer not null default 0,
    o_instanceid integer not null default 0,
    o_defaultwsid integer not null default 0,
    o_cdbid integer not null default 0,
    o_category integer not null default 0,
    o_subprojects text,
    o_creatorno integer,
    o_credatetime text,
    o_updaterno integer,
    o_updatetime text
);
create table dms_stor (
    o_storno integer primary key autoincrement,
    o_storname text not null,
    o_stordesc text,
    o_nodename text,
    o_path text not null,
    o_protocol text
);
create table dms_doc (
    o_itemno integer primary key autoincrement,
    o_projectno integer not null,
    o_original integer not null default 0,
    o_itemname text not null,
    o_itemdesc text,
    o_version text,
    o_versionseq integer not null default 0,
    o_filename text,
    o_size integer not null default 0,
    o_applno integer not null default 0,
    o_itemtype integer not null default 0,
    o_workflowno integer not null default 0,
    o_stateno integer not null default 0,
    o_storno integer not null default 0,
    o_status text not null default 'I',
    o_lockedby integer,
    o_lockdate text,
    o_final integer not null default 0,
    o_settype integer not null default 0,
    o_deptno integer not null default 0,
    o_deleted integer not null default 0,
    o_wsid integer not null default 0,
    o_wsrev integer not null default 0,
    o_creatorno integer,
    o_updaterno integer,
    o_fupdaterno integer,
    o_credatetime text,
    o_updatetime text,
    o_fupdatetime text,
    o_docguid text not null
);
create table dms_env (
    o_envno integer primary key autoincrement,
    o_envname text not null,
    o_envdesc text,
    o_tabno integer not null
);
create table dms_table (
    o_tabno integer primary key autoincrement,
    o_tabname text not null
);
create table dms_cols (
    o_tabno integer not null,
    o_colno integer not null,
    o_colname text not null,
    o_coldesc text,
    o_collen integer,
    o_precision integer,
    o_coltype integer
);
create table dms_eatd (
    o_envno integer not null,
    o_tabno integer not null,
    o_colno integer not null,
    o_fldlength integer,
    o_defval text,
    o_defvaltype integer not null default 0,
    o_fldflags integer not null default 0,
    o_fldaccess integer not null default 0,
    o_fldformat text,
    o_vallisttype integer not null default 0,
    o_vallistsource text
);
create table dms_workflow (
    o_workflowno integer primary key autoincrement,
    o_wfname text not null,
    o_wfdesc text
);
create table dms_state (
    o_stateno integer primary key autoincrement,
    o_statename text not null,
    o_statedesc text
);
create table ods_class (
    o_classid integer primary key autoincrement,
    o_classname text not null,
    o_classdesc text,
    o_tablename text,
    o_seqname text,
    o_catname text,
    o_modtime text,
    o_parentid integer not null default 0,
    o_keyattrid integer not null default 0,
    o_label text
);
create table ods_attr (
    o_attrid integer primary key autoincrement,
    o_attrname text not null,
    o_attrdesc text,
    o_type integer not null default 0,
    o_datatype integer not null default 0,
    o_datalen integer not null default 0,
    o_visibility integer not null default 0,
    o_label text
);
create table ods_attrdb (
    attrid integer primary key,
    attrcontrol integer not null default 0,
    colname text
);
create table ods_classattr (
    o_classid integer not null,
    o_attrid integer not null,
    o_order integer not null default 0
);
create table ods_qualifier (
    o_qualid integer primary key autoincrement,
    o_qualname text not null
);
create table ods_classqual (
    o_classid integer not null,
    o_qualid integer not null,
    o_flags integer not null default 0
);
create table ods_attrqualifier (
    attrid integer not null,
    qualid integer not null,
    qualtype integer not null default 0,
    value1 integer not null default 0,
    value2 integer not null default 0
);
create table dms_projres (
    o_projectno integer not null,
    o_restype integer not null,
    o_resid integer not null,
    o_flags integer not null default 0
);
-- The class that rich-project classes are made below, and the qualifiers the module names.
insert into ods_class (o_classname, o_classdesc) values ('PWProject', 'Project');
insert into ods_qualifier (o_qualname) values ('AAQUAL_PROJECTTYPE'), ('ForceToList');
create table dms_query (
    o_queryno integer primary key autoincrement,
    o_name text not null,
    o_projectno integer not null default 0,
    o_subfolders integer not null default 1,
    o_searchtext text,
    o_docname text,
    o_filename text
);
-- Workflows, states and environments (stubs/PWWrapper/Catalog.cs, Workflows.cs): the ordered
-- states of each workflow, the interfaces (GUIs) and the attribute labels, value lists, triggers
-- and document-code parts of the environments, applications, views and the folders' default views.
create table dms_wfstate (
    o_workflowno integer not null,
    o_stateno integer not null,
    o_seq integer not null
);
create table dms_gui (
    o_guino integer primary key autoincrement,
    o_guiname text not null
);
create table dms_eatg (
    o_envno integer not null,
    o_tabno integer not null,
    o_colno integer not null,
    o_guino integer not null,
    o_label text
);
create table dms_eatv (
    o_envno integer not null,
    o_tabno integer not null,
    o_colno integer not null,
    o_title text
);
create table dms_eatt (
    o_envno integer not null,
    o_tabno integer not null,
    o_srccolno integer not null,
    o_colno integer not null,
    o_value text
);
create table dms_ecdf (
    o_envno integer not null,
    o_tabno integer not null,
    o_colno integer not null,
    o_type integer not null,
    o_index integer not null default 0,
    o_flags integer not null default 0,
    o_serial integer not null default 0
);
create table dms_appl (
    o_applno integer primary key autoincrement,
    o_applname text not null
);
create table dms_view (
    o_viewno int primary key,
    o_viewtype text not null,
    o_userno int not null default 0,
    o_name text not null
);
create table dms_dview (
    o_userno integer not null,
    o_projectno integer not null,
    o_viewtype text not null,
    o_viewno integer not null
);
create table dms_ftypeassoc (
    o_compguid text,
    o_applno integer not null,
    o_extensionfrom text not null,
    o_extensionto text
);
-- Managed workspaces, renditions and locations (stubs/PWWrapper/Workspaces.cs, Renditions.cs,
-- Geo.cs): configuration blocks attached to folders and their variables; rendition profiles with
-- their default options, the folders' default profiles and the submitted requests; the shapes of
-- folders (o_itemno 0) and documents as well-known text.
create table dms_cfgblock (
    o_blockno integer primary key autoincrement,
    o_assoctype integer not null default 1,
    o_objectno integer not null,
    o_level integer not null default 0,
    o_name text not null,
    o_desc text
);
create table dms_cfgvar (
    o_varno integer primary key autoincrement,
    o_blockno integer not null,
    o_name text not null,
    o_values text
);
create table dms_rendprof (
    o_profileno integer primary key autoincrement,
    o_name text not null,
    o_desc text,
    o_presentation text,
    o_rendition text,
    o_filename text,
    o_destination text
);
create table dms_rendproj (
    o_projectno integer primary key,
    o_profileno integer not null
);
create table dms_rendreq (
    o_requestno integer primary key autoincrement,
    o_docguid text not null,
    o_flags integer not null default 0,
    o_presentation text,
    o_rendition text not null,
    o_filename text,
    o_destination text,
    o_outpattern text,
    o_userno integer,
    o_credatetime text
);
create table dms_geoloc (
    o_projectno integer not null,
    o_itemno integer not null default 0,
    o_wkt text not null
);
-- Users, groups, user lists, access control and the audit trail (stubs/PWWrapper/Users.cs,
-- Security.cs, Audit.cs). Columns declared int read back as Int32, as the module's casts need.
create table dms_usetting (
    o_userno integer not null,
    o_settingno integer not null,
    o_numval integer,
    primary key (o_userno, o_settingno)
);
create table dms_identity (
    o_userno int primary key,
    o_idpno int not null default 0,
    o_idname text not null
);
create table dms_idprovider (
    o_idpno int primary key,
    o_idprovider text not null
);
create table dms_group (
    o_groupno integer primary key autoincrement,
    o_groupname text not null,
    o_groupdesc text
);
create table dms_grpmem (
    o_groupno integer not null,
    o_userno integer not null,
    primary key (o_groupno, o_userno)
);
create table dms_ulist (
    o_listno integer primary key autoincrement,
    o_listname text not null,
    o_listdesc text,
    o_listtype integer not null default 1
);
create table dms_ulmem (
    o_listno integer not null,
    o_memtype integer not null,
    o_memberno integer not null,
    primary key (o_listno, o_memtype, o_memberno)
);
create table dms_acl (
    o_aclno integer primary key autoincrement,
    o_objtype integer not null,
    o_objno integer not null,
    o_objno2 integer not null default 0,
    o_workflowno integer not null default 0,
    o_stateno integer not null default 0
);
create table dms_acce (
    o_aclno integer not null,
    o_objtype integer not null,
    o_memtype integer not null,
    o_memberno integer not null,
    o_mask integer not null,
    primary key (o_aclno, o_memtype, o_memberno)
);
create table dms_audt (
    o_audtno integer primary key autoincrement,
    o_objtype int not null,
    o_objguid text,
    o_objno int,
    o_action int not null,
    o_userno int,
    o_acttime text,
    o_comments text,
    o_numparam1 int default 0,
    o_numparam2 int default 0,
    o_textparam text,
    o_guidparam text,
    o_username text,
    o_userdesc text,
    o_itemname text,
    o_itemdesc text,
    o_parentguid text
);
create table dms_auditcfg (
    o_rectype integer not null,
    o_action integer not null,
    o_enabled integer not null,
    primary key (o_rectype, o_action)
);
-- Sets and departments (stubs/PWWrapper/Sets.cs): one row for each member of a set; a set is
-- named by its set document (parent), its type is 1 for a flat set, 2 for a reference set; o_flags
-- 1: the member is checked out with the set.
create table dms_setm (
    o_memberno integer primary key autoincrement,
    o_settype integer not null,
    o_parentprojno integer not null,
    o_parentno integer not null,
    o_pdocguid text not null,
    o_childprojno integer not null,
    o_childno integer not null,
    o_cdocguid text not null,
    o_flags integer not null default 0
);
create table dms_dept (
    o_deptno integer primary key autoincrement,
    o_deptname text not null,
    o_deptdesc text
);
create table dms_cprj (
    o_projectno integer primary key,
    o_cprjguid text not null
);
