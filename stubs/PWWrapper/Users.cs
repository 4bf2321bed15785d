// Stand-in for the datasource client API (PWWrapper): users of the datasource (dms_user): the
// user selection and its properties, account changes (type, provider, name, password, enabled)
// and the per-user settings (dms_usetting).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        /// <summary>A user account as the module lists it.</summary>
        public class ProjectWiseUser
        {
            public int ID { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string EMail { get; set; }
            public string SecurityProvider { get; set; }
            public string UserType { get; set; }
            public bool Disabled { get; set; }
        }

        private static List<ProjectWiseUser> Users()
        {
            List<ProjectWiseUser> users = new List<ProjectWiseUser>();
            if (Db != null)
                foreach (DataRow row in Select(Db, "select * from dms_user order by o_userno").Rows)
                    users.Add(new ProjectWiseUser
                    {
                        ID = Convert.ToInt32(row["o_userno"]),
                        Name = row["o_username"].ToString(),
                        Description = row["o_userdesc"].ToString(),
                        EMail = row["o_email"].ToString(),
                        SecurityProvider = row["o_secprovider"].ToString(),
                        UserType = row["o_type"].ToString(),
                        Disabled = Convert.ToInt32(row["o_disable"]) != 0
                    });
            return users;
        }

        public static SortedList<int, ProjectWiseUser> GetUsersById()
        {
            SortedList<int, ProjectWiseUser> list = new SortedList<int, ProjectWiseUser>();
            foreach (ProjectWiseUser user in Users())
                list[user.ID] = user;
            return list;
        }

        public static SortedList<string, ProjectWiseUser> GetUsersByName()
        {
            SortedList<string, ProjectWiseUser> list = new SortedList<string, ProjectWiseUser>(StringComparer.OrdinalIgnoreCase);
            foreach (ProjectWiseUser user in Users())
                list[user.Name] = user;
            return list;
        }
    
        /// <summary>Keyed "provider\name" for accounts of a security provider, else by the name alone.</summary>
        public static SortedList<string, ProjectWiseUser> GetUsersByDomainAndUsername()
        {
            SortedList<string, ProjectWiseUser> list = new SortedList<string, ProjectWiseUser>(StringComparer.OrdinalIgnoreCase);
            foreach (ProjectWiseUser user in Users())
                list[string.IsNullOrEmpty(user.SecurityProvider) ? user.Name : user.SecurityProvider + "\\" + user.Name] = user;
            return list;
        }

        /// <summary>The value is the index of the column in s_userColumns.</summary>
        public enum UserProperty
        {
            NAME = 1, Name = 1, USER_NAME = 1, USER_PROP_NAME = 1, UserName = 1, UserDirName = 1,
            Description = 2, USER_PROP_DESCRIPTION = 2,
            EMAIL = 3, USER_PROP_EMAIL = 3,
            SecurityProvider = 4, SecurityProviders = 4, USER_PROP_DOMAIN = 4,
            UserType = 5, USER_PROP_AUTHTYPE = 5,
            CreateTime = 6, USER_PROP_DATECREATED = 6,
            USER_PROP_ENABLED = 7,
        }

        private static readonly string[] s_userColumns = { "o_userno", "o_username", "o_userdesc", "o_email", "o_secprovider", "o_type", "o_credatetime", "o_enabled" };

        private static int SelectUsers(string where, params object[] args)
        {
            return SelectInto("user", "select u.*, 1 - u.o_disable as o_enabled from dms_user u where " + where + " order by u.o_username", args);
        }

        public static int aaApi_SelectAllUsers()
        {
            return SelectUsers("1 = 1");
        }

        public static int aaApi_SelectUser(int userId)
        {
            return SelectUsers("u.o_userno = @p0", userId);
        }

        /// <summary>Users whose name, description and e-mail match the patterns given (null or empty: any); * and ? are wildcards.</summary>
        public static int aaApi_SelectUsersByProp(string name, string description, string email)
        {
            return SelectUsers("(@p0 = '' or u.o_username like @p0) and (@p1 = '' or u.o_userdesc like @p1) and (@p2 = '' or u.o_email like @p2)",
                Like(name ?? ""), Like(description ?? ""), Like(email ?? ""));
        }

        public static int aaApi_GetUserId(int index)
        {
            return SelectedInt("user", "o_userno", index);
        }

        public static string aaApi_GetUserStringProperty(UserProperty property, int index)
        {
            return SelectedString("user", s_userColumns[(int)property], index);
        }

        public static int aaApi_GetUserNumericProperty(UserProperty property, int index)
        {
            return SelectedInt("user", s_userColumns[(int)property], index);
        }

        /// <summary>A user is connected while a session of this process is logged in to the datasource as that user.</summary>
        public static bool aaApi_IsUserConnected(int userId)
        {
            foreach (Session session in s_sessions.Values)
                if (s_current != null && session.Datasource == s_current.Datasource && session.UserId == userId)
                    return true;
            return false;
        }

        private static bool UserExists(int userId)
        {
            return Db != null && (ScalarInt("select count(*) from dms_user where o_userno = @p0", userId) > 0 || SetError(ERR_NOT_FOUND, userId.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Changes an account; a null argument keeps the value. The type is W (Windows), D
        /// (logical, with a password of its own) or S (synced with an identity provider).
        /// </summary>
        public static bool aaApi_ModifyUserExt(int userId, string type, string securityProvider, string name, string password, string description, string email)
        {
            if (!aaApi_IsCurrentUserAdmin() || !UserExists(userId))
                return false;
            if (name != null && ScalarInt("select count(*) from dms_user where lower(o_username) = lower(@p0) and o_userno <> @p1", name, userId) > 0)
                return SetError(ERR_EXISTS, name);
            Execute(Db, "update dms_user set o_type = coalesce(@p1, o_type), o_secprovider = coalesce(@p2, o_secprovider), o_username = coalesce(@p3, o_username), " +
                "o_passwd = coalesce(@p4, o_passwd), o_userdesc = coalesce(@p5, o_userdesc), o_email = coalesce(@p6, o_email) where o_userno = @p0",
                userId, type, securityProvider, name, password == null ? null : HashPassword(password), description, email);
            return Ok();
        }

        public static bool aaApi_EnableUserAccount(int userId, bool enable)
        {
            if (!aaApi_IsCurrentUserAdmin() || !UserExists(userId))
                return false;
            Execute(Db, "update dms_user set o_disable = @p1 where o_userno = @p0", userId, enable ? 0 : 1);
            return Ok();
        }

        /// <summary>Per-user numeric settings by id.</summary>
        public enum UserSetting { UseClientLicense = 1 }

        public static bool aaApi_SetUserNumericSettingByUser(int userId, int setting, int value)
        {
            if (!UserExists(userId))
                return false;
            Execute(Db, "insert into dms_usetting (o_userno, o_settingno, o_numval) values (@p0, @p1, @p2) " +
                "on conflict (o_userno, o_settingno) do update set o_numval = @p2", userId, setting, value);
            return Ok();
        }
    
        /// <summary>Creates an account of a name not yet taken; its id comes back in userId.</summary>
        public static bool aaApi_CreateUser(ref int userId, string type, string securityProvider, string name, string password, string description, string email)
        {
            if (Db == null)
                return false;
            if (ScalarInt("select count(*) from dms_user where lower(o_username) = lower(@p0)", name) > 0)
                return SetError(ERR_EXISTS, name);
            Execute(Db, "insert into dms_user (o_username, o_passwd, o_type, o_secprovider, o_userdesc, o_email) values (@p0, @p1, @p2, @p3, @p4, @p5)",
                name, string.IsNullOrEmpty(password) ? null : HashPassword(password), type, securityProvider, description, email);
            userId = ScalarInt("select last_insert_rowid()");
            return Ok();
        }
    }
}
