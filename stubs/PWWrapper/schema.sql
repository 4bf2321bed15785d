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
