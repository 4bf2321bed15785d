// Stand-in for the datasource client API (PWWrapper): datasource settings by number
// (dms_setting), the generic datasource settings, and the system variables that attribute
// defaults name ($USER$, $DATE$ ...).
using System;
using System.Globalization;
using System.Text;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        /// <summary>Generic datasource settings: the audit trail's second table is where older audit records go.</summary>
        public enum DatasourceGenericSettings { PW_DSGENERICSET_AUDTTRL_LOC = 1, AuditTrailSecondaryTableName = 1, DSGSI_AUDIT_TABLE_2 = 1, eDatasourceGenericSetting_ArchiveDSN = 1, DGS_PROJECTWISE_SERVER = 1, DBObjNamePrefix = 2 }

        public static int GetPWNumericSetting(int settingId)
        {
            return ScalarInt("select o_numval from dms_setting where o_settingno = @p0", settingId);
        }

        public static string GetPWStringSetting(int settingId)
        {
            return Convert.ToString(Scalar("select o_textval from dms_setting where o_settingno = @p0", settingId));
        }

        private static void SetSetting(int settingId, object number, string text)
        {
            if (Db != null)
                Execute(Db, "insert into dms_setting (o_settingno, o_numval, o_textval) values (@p0, @p1, @p2) " +
                    "on conflict (o_settingno) do update set o_numval = coalesce(@p1, o_numval), o_textval = coalesce(@p2, o_textval)", settingId, number, text);
        }

        public static void SetPWNumericSetting(int settingId, int value)
        {
            SetSetting(settingId, value, null);
        }

        public static void SetPWStringSetting(int settingId, string value)
        {
            SetSetting(settingId, null, value);
        }

        /// <summary>The value of a generic setting: unless set, the audit trail's second table is dms_aud2 and the database objects have no prefix.</summary>
        public static bool aaApi_GetStringSetting(DatasourceGenericSettings setting, StringBuilder value, ref int capacity)
        {
            if (Db == null)
                return false;
            string text = GetPWStringSetting(-(int)setting);
            value.Clear().Append(!string.IsNullOrEmpty(text) ? text : setting == DatasourceGenericSettings.PW_DSGENERICSET_AUDTTRL_LOC ? "dms_aud2" : "");
            capacity = value.Length + 1;
            return Ok();
        }

        /// <summary>The value of a system variable of the session: $USER$, $USER.DESC$, $DATASOURCE$, $DATE$, $TIME$.</summary>
        public static bool aaApi_SystemVariableGet(string name, StringBuilder value, int length)
        {
            if (s_current == null)
                return SetError(ERR_NOT_LOGGED_IN);
            string text;
            switch ((name ?? "").Trim('$').ToUpperInvariant())
            {
                case "USER": text = s_current.UserName; break;
                case "USER.DESC": text = Convert.ToString(Scalar("select o_userdesc from dms_user where o_userno = @p0", s_current.UserId)); break;
                case "DATASOURCE": text = s_current.Datasource; break;
                case "DATE": text = DateTime.Now.ToString("d", CultureInfo.CurrentCulture); break;
                case "TIME": text = DateTime.Now.ToString("T", CultureInfo.CurrentCulture); break;
                default: return SetError(ERR_NOT_FOUND, name);
            }
            value.Clear().Append(text);
            return Ok();
        }
    }
}
