// Stand-in for the datasource client API (PWWrapper): users of the datasource (dms_user).
using System;
using System.Collections.Generic;
using System.Data;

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
    }
}
