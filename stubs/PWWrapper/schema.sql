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
    o_disable integer not null default 0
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
    o_tablename text not null,
    o_catname text,
    o_modtime text
);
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
