using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;using System.Data;

namespace Bentley.ProjectWise.PowerShell.Common
{
    using PWWrapper = DALVERIO.PWWrapper;
    #region User
    /// <summary>
    /// Represents a user object from older SELTETOR based API
    /// </summary>
    public class User
    {
        /// <summary>
        /// This method loads the User object with values from the database.
        /// </summary>
        /// <param name="userID">User ID of user.</param>
        /// <param name="userName">User name</param>
        /// <param name="description">User description</param>
        /// <param name="email">User email</param>
        /// <param name="secProvider">User security provider (None or Windows)</param>
        /// <param name="type">Windows or Logical</param>
        /// <param name="isConnected">True if the user is currently connected, otherwise false</param>
        /// <param name="isDisabled">True if the user is disabled, otherwise false</param>
        /// <param name="creationDate">The user account's creation date</param>
        /// <param name="lastLogin">The user's last login, if known</param>
        public User(int userID, string userName, string description, string email,
                    string secProvider, UserType type,
                    bool isConnected, bool isDisabled, Nullable<DateTime> creationDate, Nullable<DateTime> lastLogin)
        {
            // Get the user from the database

            PopulateUser(userID);

            // Only a supplied login time replaces the stored one; a null argument keeps whatever
            // value the field already holds.
            if (lastLogin.HasValue)
                this._lastLogin = lastLogin;
        }
        private DateTime? _lastLogin = null;
        public DateTime? LastLogin
        {
            get{ return _lastLogin; }
        }
        /// <summary>
        /// Queries the audit trail for the newest login record of this user, caches it in LastLogin
        /// and returns it, or null when no row is found.
        /// </summary>
        public DateTime? GetLastLogin()
        {
            DataTable lastLogins;

            lastLogins =
                PWWrapper.CreateDataTableFromSQLSelect(
                string.Format(
                "select max(o_acttime) as max_o_acttime from dms_audt where o_action = 3001 and o_userno={0}",
                this.ID), "Logins");

            // An aggregate max query normally yields one row even with no matching records, so
            // this branch is reached only when the first query returns no rows at all.
            if (lastLogins.Rows.Count == 0)
            {
                StringBuilder sb = new StringBuilder(256);
                int buffSize = sb.Capacity;
                // The setting value is used as the table name for the retry query, so the retry
                // runs only when the setting is non-empty.
                PWWrapper.aaApi_GetStringSetting(PWWrapper.DatasourceGenericSettings.DGS_PROJECTWISE_SERVER, sb,
                    ref buffSize);
                if (sb.Length > 0)
                {
                    DataTable lastLogins1 =
                        PWWrapper.CreateDataTableFromSQLSelect(
                            string.Format(
                                "select max(o_acttime) as max_o_acttime from {1} where o_action = 3001 and o_userno={0}",
                                this.ID, sb.ToString()), "Logins");
                    if (lastLogins1.Rows.Count > 0)
                    {
                        string dt = lastLogins1.Rows[0][0].ToString();
                        DateTime creationDate;
                        // A failed parse, including a null max from a user with no login records,
                        // leaves DateTime.MinValue, which is cached and returned rather than null.
                        DateTime.TryParse(dt, out creationDate);
                        _lastLogin = creationDate;
                        return creationDate;
                    }
                }

            }
            else
            {

                string dt = lastLogins.Rows[0][0].ToString();
                DateTime creationDate;
                DateTime.TryParse(dt, out creationDate);
                _lastLogin = creationDate;
                return creationDate;
            }

            return null;
        }
        /// <summary>
        /// Load the user from the database with the specified user ID
        /// </summary>
        /// <param name="userID">User ID of user</param>
        private void PopulateUser(int userID)
        {
            // When the user cannot be selected, every field keeps its default: ID 0, empty name
            // and no creation date.
            if (1 != PWWrapper.aaApi_SelectUser(userID))
                return;
            this._id = userID;
            // The property getters read from the user selected just above, so they must follow the
            // select call.
            this._name = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.USER_PROP_NAME, 0);
            Description = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.USER_PROP_DESCRIPTION, 0);
            Email = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.USER_PROP_EMAIL, 0);
            SecProvider = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.USER_PROP_DOMAIN, 0);
            string cd = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.USER_PROP_DATECREATED, 0);

            DateTime creationDate;
            // An unparseable creation date is stored as DateTime.MinValue rather than left null.
            DateTime.TryParse(cd, out creationDate);
            _creationDate = creationDate;
            _isConnected = PWWrapper.aaApi_IsUserConnected(userID);
            // Disabled is true when the enabled property equals 0, so it holds the raw comparison
            // result.
            Disabled = PWWrapper.aaApi_GetUserNumericProperty(PWWrapper.UserProperty.USER_PROP_ENABLED, 0) == 0;
            string authmode = PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.USER_PROP_AUTHTYPE, 0);
            // Auth modes other than "W" or "D" leave Type at the enum default.
            if (authmode.ToUpper() == "W")
                Type = UserType.Windows;
            else if (authmode.ToUpper() == "D")
                Type = UserType.Logical;
        }

        /// <summary>
        /// Only the user ID is used; the other arguments are ignored and every value is reloaded
        /// from the datasource.
        /// </summary>
        public User(int userID, string userName, string description, string email, string secProvider, UserType type)
        {
            PopulateUser(userID);
        }

        #region Properties
        private Nullable<DateTime> _creationDate = null;
        public Nullable<DateTime> CreationDate
        {
            get { return _creationDate; }
        }

        public string Description { get; set; }

        public bool Disabled { get; set; }

        /// <summary>
        /// Alias of Disabled; both read and write the same value.
        /// </summary>
        public bool IsDisabled
        {
            get { return Disabled; }
            set { Disabled = value; }
        }

        public string Email { get; set; }

        private int _id = 0;
        public int ID { get { return _id; } }

        /// <summary>
        /// Same value as ID, exposed under a second name.
        /// </summary>
        public int UserID { get { return _id; } }

        private bool _isConnected = false;
        public bool IsConnected { get { return _isConnected; } }

        private string _name = string.Empty;
        public string Name { get { return _name; } }

        /// <summary>
        /// Same value as Name, exposed under a second name.
        /// </summary>
        public string UserName { get { return _name; } }

        public string SecProvider { get; set; }

        public UserType Type { get; set; }

        public string Identity { get; set; }

        public string IdentityProvider { get; set; }

        #endregion
    }
    #endregion
}
