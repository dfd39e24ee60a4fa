// Stand-in for WebMatrix.WebData (SimpleMembership), which is not served. Accounts are rows of the
// site's user table; password hashes and roles are in two tables of its own.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Security;

namespace WebMatrix.WebData
{
    public static class WebSecurity
    {
        private static ConnectionStringSettings settings;
        private static string userTable, userIdColumn, userNameColumn;

        public static void InitializeDatabaseConnection(string connectionStringName, string userTableName, string userIdColumn, string userNameColumn, bool autoCreateTables)
        {
            settings = ConfigurationManager.ConnectionStrings[connectionStringName];
            userTable = userTableName;
            WebSecurity.userIdColumn = userIdColumn;
            WebSecurity.userNameColumn = userNameColumn;
            // Unlike SimpleMembership, this stub never creates the user table, and it keeps role
            // names right beside user ids rather than in a separate roles table.
            if (autoCreateTables)
            {
                Query("CREATE TABLE IF NOT EXISTS webpages_Membership (UserId INTEGER PRIMARY KEY, Salt TEXT, Password TEXT);"
                    + "CREATE TABLE IF NOT EXISTS webpages_UsersInRoles (UserId INTEGER, RoleName TEXT)");
            }
        }

        public static int CurrentUserId => HttpContext.Current.Request.IsAuthenticated ? GetUserId(HttpContext.Current.User.Identity.Name) : -1;

        public static void CreateUserAndAccount(string userName, string password, object propertyValues)
        {
            // Every refusal here reports DuplicateUserName, while SimpleMembership reports an
            // empty name or password as InvalidUserName or InvalidPassword.
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password) || GetUserId(userName) != -1)
            {
                throw new MembershipCreateUserException(MembershipCreateStatus.DuplicateUserName);
            }
            var properties = propertyValues.GetType().GetProperties();
            var values = new object[] { userName }.Concat(properties.Select(p => p.GetValue(propertyValues))).ToArray();
            Query("INSERT INTO " + userTable + " (" + string.Join(", ", new[] { userNameColumn }.Concat(properties.Select(p => p.Name)))
                + ") VALUES (" + string.Join(", ", values.Select((v, i) => "@p" + i)) + ")", values);
            var salt = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            Query("INSERT INTO webpages_Membership VALUES (@p0, @p1, @p2)", GetUserId(userName), salt, Hash(password, salt));
        }

        public static bool Login(string userName, string password)
        {
            var stored = Query("SELECT Salt, Password FROM webpages_Membership WHERE UserId = @p0", GetUserId(userName));
            // This stub checks only the password, while SimpleMembership also refuses accounts
            // that are unconfirmed or locked out.
            if (stored.Count == 0 || password == null || Hash(password, stored[0]) != stored[1])
            {
                return false;
            }
            FormsAuthentication.SetAuthCookie(userName, false);
            return true;
        }

        public static void Logout() => FormsAuthentication.SignOut();

        internal static int GetUserId(string userName)
        {
            var id = Query("SELECT " + userIdColumn + " FROM " + userTable + " WHERE " + userNameColumn + " = @p0", userName);
            return id.Count == 0 ? -1 : int.Parse(id[0]);
        }

        private static string Hash(string password, string salt) =>
            Convert.ToBase64String(new Rfc2898DeriveBytes(password, Convert.FromBase64String(salt), 10000).GetBytes(32));

        // values are parameters @p0, @p1...; returns every value read, as text
        internal static List<string> Query(string sql, params object[] values)
        {
            var result = new List<string>();
            using var connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
            using var command = connection.CreateCommand();
            connection.ConnectionString = settings.ConnectionString;
            connection.Open();
            command.CommandText = sql;
            foreach (var value in values)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + command.Parameters.Count;
                parameter.Value = value;
                command.Parameters.Add(parameter);
            }
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                result.AddRange(Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i))));
            }
            return result;
        }
    }

    public class SimpleRoleProvider : RoleProvider
    {
        public override string ApplicationName { get; set; }

        public override string[] GetRolesForUser(string username) =>
            WebSecurity.Query("SELECT RoleName FROM webpages_UsersInRoles WHERE UserId = @p0", WebSecurity.GetUserId(username)).ToArray();

        public override bool IsUserInRole(string username, string roleName) => GetRolesForUser(username).Contains(roleName);

        /// <summary>
        /// These members throw in this stub, while SimpleRoleProvider carries them out; roles are
        /// granted only by writing webpages_UsersInRoles directly.
        /// </summary>
        public override void AddUsersToRoles(string[] usernames, string[] roleNames) => throw new NotSupportedException();
        public override void CreateRole(string roleName) => throw new NotSupportedException();
        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole) => throw new NotSupportedException();
        public override string[] FindUsersInRole(string roleName, string usernameToMatch) => throw new NotSupportedException();
        public override string[] GetAllRoles() => throw new NotSupportedException();
        public override string[] GetUsersInRole(string roleName) => throw new NotSupportedException();
        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames) => throw new NotSupportedException();
        public override bool RoleExists(string roleName) => throw new NotSupportedException();
    }
}
