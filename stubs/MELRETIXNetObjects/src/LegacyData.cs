// Stand-in for the legacy MELRETIXNetObjects engine: its store, which is the databases, as the engine's is.
// The system database (PSFSYSTEM) holds the users (M_USER), user groups (M_USERGROUP), company databases
// (M_DATABASE), the access of each group to each database (M_DATABASEACCESS) and the global settings
// (MELRETIX_SETTINGS: among them the logon-audit flags and the descriptions of security roles); each company
// database holds its companies (M_COMPANY), the security roles of its user groups (M_USERGROUP_ROLES) and its
// settings (MELRETIX_SETTINGS). Every call reads and writes these rows with SqlClient on the server it is given
// (MELRETIXNetSystem.ConnectionString); nothing of them is kept in memory. MELRETIXNetObjects.data.xml beside the
// assembly gives only what no table holds: the name of the system database, the software build, the SQL login
// and the security roles the engine comes with.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace MELRETIXNetObjects
{
    /// <summary>A row of M_USER, with the code and password expiry of its group.</summary>
    internal sealed class LegacyUser
    {
        public int Id, GroupId, PasswordExpiry;
        public string UserId, Title, Group, PasswordHash, DefaultCompany;
        public bool Active, Windows, MustChange;
        public DateTime? PasswordChanged;

        /// <summary>The password must be changed, or is older than the days its group lets a password last.</summary>
        public bool Expired => MustChange || PasswordExpiry > 0 && PasswordChanged.HasValue && PasswordChanged.Value.AddDays(PasswordExpiry) <= DateTime.Now;

        public bool PasswordIs(string password) =>
            PasswordHash.Length > 0 && string.Equals(PasswordHash, LegacyData.Hash(password), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>A row of M_USERGROUP.</summary>
    internal sealed class LegacyGroup
    {
        public int Id;
        public string Code;
        public bool Admin;
    }

    /// <summary>A row of M_DATABASE.</summary>
    internal sealed class LegacyDatabase
    {
        public int Id, Version;
        public string Name, Title;
        public bool Disabled, EventEngine;
    }

    /// <summary>A row of M_COMPANY of a company database.</summary>
    internal sealed class LegacyCompany
    {
        public int Id;
        public string Code, Title;
    }

    /// <summary>A row of M_DATABASEACCESS.</summary>
    internal sealed class LegacyAccess
    {
        public int AccessLevel, AllowedAccess;
        public string Application;
    }

    internal static class LegacyData
    {
        internal const string FileName = "MELRETIXNetObjects.data.xml";
        /// <summary>Setting class of the logon-audit flags (AUDITLOGONS, AUDITFAILEDLOGONS) in the system database.</summary>
        internal const string SystemSettingClass = "MELRETIX_SYSTEM";
        /// <summary>Setting class of the security roles' descriptions (the setting is the role) in the system database.</summary>
        internal const string RoleSettingClass = "MELRETIX_SECURITYROLE";
        /// <summary>Serialises the engine's calls that read rows and then write what they found missing.</summary>
        internal static readonly object Sync = new object();
        /// <summary>The security roles the engine comes with, and their descriptions until one is set.</summary>
        internal static readonly IReadOnlyDictionary<string, string> Roles;
        internal static readonly string SystemDatabase = "PSFSYSTEM";
        internal static readonly int SoftwareBuild;
        internal static readonly bool SqlIntegratedSecurity = true;
        internal static readonly string SqlUserId = string.Empty, SqlPassword = string.Empty;
        /// <summary>The server the last call reached: SystemCheck, which is given none, checks that one.</summary>
        internal static string LastServer;

        static LegacyData()
        {
            var root = XDocument.Load(FindFile()).Root;
            SystemDatabase = (string)root.Attribute("systemDatabase") ?? SystemDatabase;
            SoftwareBuild = (int?)root.Attribute("softwareBuild") ?? 0;
            var sql = root.Element("sql");
            if (sql != null)
            {
                SqlIntegratedSecurity = (bool?)sql.Attribute("integratedSecurity") ?? true;
                SqlUserId = (string)sql.Attribute("userId") ?? string.Empty;
                SqlPassword = (string)sql.Attribute("password") ?? string.Empty;
            }
            var roles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var r in root.Elements("roles").Elements("role"))
                roles[(string)r.Attribute("name")] = (string)r.Attribute("description") ?? string.Empty;
            Roles = roles;
        }

        private static string FindFile()
        {
            var assembly = typeof(LegacyData).Assembly;
            var places = new List<string> { AppDomain.CurrentDomain.BaseDirectory };
            if (Uri.TryCreate(assembly.CodeBase, UriKind.Absolute, out var codeBase) && codeBase.IsFile)
                places.Insert(0, Path.GetDirectoryName(codeBase.LocalPath));
            if (!string.IsNullOrEmpty(assembly.Location))
                places.Add(Path.GetDirectoryName(assembly.Location));
            var file = places.Where(p => p != null).Select(p => Path.Combine(p, FileName)).FirstOrDefault(File.Exists);
            if (file == null)
                throw new MelretixExceptionBase($"The data file '{FileName}' of the legacy engine was not found beside it.");
            return file;
        }

        internal static string Upper(string value) => (value ?? string.Empty).Trim().ToUpperInvariant();

        /// <summary>SHA-256 of the password's UTF-8 bytes, in lower-case hex: what M_USER.PWHASH keeps.</summary>
        internal static string Hash(string password)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty)).Select(b => b.ToString("x2")));
        }

        /// <summary>Whether the name stands for the system database ("" or PSFSYSTEM or its configured name).</summary>
        internal static bool IsSystem(string database) =>
            string.IsNullOrWhiteSpace(database) || Upper(database) == "PSFSYSTEM" || Upper(database) == Upper(SystemDatabase);

        // ---------------- users (system database, M_USER) ----------------

        private const string UserSelect = "SELECT u.Id, u.USERID, u.TITLE, u.GROUP_ID, g.USERGROUP, g.PWEXP, u.ACTIVE, u.WINAUTH, "
            + "u.PWHASH, u.PWCHANGED, u.PWEXPIRED, u.DEFCOMPANY FROM M_USER u LEFT JOIN M_USERGROUP g ON g.ID = u.GROUP_ID";

        internal static LegacyUser User(string server, string userId) =>
            Query(server, null, UserSelect + " WHERE u.USERID = @user", ReadUser, P("@user", Upper(userId))).FirstOrDefault();

        internal static List<LegacyUser> Users(string server, bool activeOnly) =>
            Query(server, null, UserSelect + (activeOnly ? " WHERE u.ACTIVE = 1" : string.Empty) + " ORDER BY u.Id", ReadUser);

        private static LegacyUser ReadUser(IDataRecord r) => new LegacyUser
        {
            Id = Int(r, "Id"), UserId = Str(r, "USERID"), Title = Str(r, "TITLE"), GroupId = Int(r, "GROUP_ID"), Group = Str(r, "USERGROUP"),
            PasswordExpiry = Int(r, "PWEXP"), Active = Bool(r, "ACTIVE"), Windows = Bool(r, "WINAUTH"), PasswordHash = Str(r, "PWHASH"),
            PasswordChanged = r["PWCHANGED"] is DBNull ? (DateTime?)null : Convert.ToDateTime(r["PWCHANGED"]),
            MustChange = Bool(r, "PWEXPIRED"), DefaultCompany = Upper(Str(r, "DEFCOMPANY"))
        };

        internal static void AddUser(string server, string userId, string title, string password, int groupId, bool windows) =>
            Execute(server, null, "INSERT INTO M_USER (USERID, GROUP_ID, TITLE, EMAILADDR, WINAUTH, ACTIVE, PWHASH, PWCHANGED, PWEXPIRED, DEFCOMPANY) "
                    + "VALUES (@user, @group, @title, NULL, @windows, 1, @hash, @changed, 0, '')",
                P("@user", Upper(userId)), P("@group", groupId), P("@title", title ?? string.Empty), P("@windows", windows),
                P("@hash", Hash(password)), P("@changed", DateTime.Now));

        /// <summary>Sets the password (its hash) and the time it was set; with <paramref name="mustChange"/> it is expired at once.</summary>
        internal static bool SetPassword(string server, string userId, string password, bool mustChange) =>
            Execute(server, null, "UPDATE M_USER SET PWHASH = @hash, PWCHANGED = @changed, PWEXPIRED = @expired WHERE USERID = @user",
                P("@hash", Hash(password)), P("@changed", DateTime.Now), P("@expired", mustChange), P("@user", Upper(userId))) > 0;

        internal static bool SetUserTitle(string server, string userId, string title) =>
            Execute(server, null, "UPDATE M_USER SET TITLE = @title WHERE USERID = @user", P("@title", title ?? string.Empty), P("@user", Upper(userId))) > 0;

        internal static void SetUserActive(string server, string userId, bool active) =>
            Execute(server, null, "UPDATE M_USER SET ACTIVE = @active WHERE USERID = @user", P("@active", active), P("@user", Upper(userId)));

        internal static void SetUserDefaultCompany(string server, string userId, string company) =>
            Execute(server, null, "UPDATE M_USER SET DEFCOMPANY = @company WHERE USERID = @user", P("@company", Upper(company)), P("@user", Upper(userId)));

        // ---------------- user groups (system database, M_USERGROUP) ----------------

        private const string GroupSelect = "SELECT ID, USERGROUP, ADMIN FROM M_USERGROUP";

        internal static LegacyGroup Group(string server, string code) =>
            Query(server, null, GroupSelect + " WHERE USERGROUP = @group", ReadGroup, P("@group", Upper(code))).FirstOrDefault();

        internal static LegacyGroup Group(string server, int id) =>
            Query(server, null, GroupSelect + " WHERE ID = @id", ReadGroup, P("@id", id)).FirstOrDefault();

        private static LegacyGroup ReadGroup(IDataRecord r) => new LegacyGroup { Id = Int(r, "ID"), Code = Upper(Str(r, "USERGROUP")), Admin = Bool(r, "ADMIN") };

        /// <summary>Adds the group, not an administrator, with the access level given to every database.</summary>
        internal static void AddGroup(string server, string code, string title, int passwordExpiry, int warnExpiry, int accessLevel) =>
            Execute(server, null, "INSERT INTO M_USERGROUP (USERGROUP, TITLE, PWEXP, WARNEXPIRY, ADMIN) VALUES (@group, @title, @expiry, @warn, 0); "
                    + "INSERT INTO M_DATABASEACCESS (DATABASE_ID, GROUP_ID, APPLICATION, ACCESS_LEVEL, ALLOWED_ACCESS) "
                    + "SELECT d.Id, (SELECT g.ID FROM M_USERGROUP g WHERE g.USERGROUP = @group), '', @level, @level FROM M_DATABASE d",
                P("@group", Upper(code)), P("@title", title ?? string.Empty), P("@expiry", passwordExpiry), P("@warn", warnExpiry), P("@level", accessLevel));

        // ---------------- databases and access (system database, M_DATABASE, M_DATABASEACCESS) ----------------

        private const string DatabaseSelect = "SELECT Id, NAME, TITLE, VERSION, DISABLED, EVENTENGINE FROM M_DATABASE";

        internal static LegacyDatabase Database(string server, string name) =>
            Query(server, null, DatabaseSelect + " WHERE NAME = @name", ReadDatabase, P("@name", Upper(name))).FirstOrDefault();

        internal static LegacyDatabase Database(string server, int id) =>
            Query(server, null, DatabaseSelect + " WHERE Id = @id", ReadDatabase, P("@id", id)).FirstOrDefault();

        internal static List<LegacyDatabase> Databases(string server) => Query(server, null, DatabaseSelect + " ORDER BY Id", ReadDatabase);

        private static LegacyDatabase ReadDatabase(IDataRecord r) => new LegacyDatabase
        {
            Id = Int(r, "Id"), Name = Upper(Str(r, "NAME")), Title = Str(r, "TITLE"), Version = Int(r, "VERSION"),
            Disabled = Bool(r, "DISABLED"), EventEngine = Bool(r, "EVENTENGINE")
        };

        /// <summary>The group's access to the database for the application: its own row, else the row for every
        /// application (APPLICATION ''); null when there is neither.</summary>
        internal static LegacyAccess Access(string server, int databaseId, int groupId, string application)
        {
            var rows = Query(server, null, "SELECT APPLICATION, ACCESS_LEVEL, ALLOWED_ACCESS FROM M_DATABASEACCESS "
                             + "WHERE DATABASE_ID = @database AND GROUP_ID = @group AND (APPLICATION = @application OR APPLICATION = '')",
                r => new LegacyAccess { Application = Str(r, "APPLICATION"), AccessLevel = Int(r, "ACCESS_LEVEL"), AllowedAccess = Int(r, "ALLOWED_ACCESS") },
                P("@database", databaseId), P("@group", groupId), P("@application", application ?? string.Empty));
            return rows.OrderBy(a => a.Application.Length == 0).FirstOrDefault();
        }

        // ---------------- companies (company database, M_COMPANY) ----------------

        private const string CompanySelect = "SELECT ID, COMPANYCODE, TITLE FROM M_COMPANY";

        internal static LegacyCompany Company(string server, string database, string code) =>
            Query(server, database, CompanySelect + " WHERE COMPANYCODE = @company", ReadCompany, P("@company", Upper(code))).FirstOrDefault();

        internal static List<LegacyCompany> Companies(string server, string database) =>
            Query(server, database, CompanySelect + " ORDER BY ID", ReadCompany);

        private static LegacyCompany ReadCompany(IDataRecord r) => new LegacyCompany { Id = Int(r, "ID"), Code = Upper(Str(r, "COMPANYCODE")), Title = Str(r, "TITLE") };

        /// <summary>Adds the company, with tax in use.</summary>
        internal static void AddCompany(string server, string database, string code, string title) =>
            Execute(server, database, "INSERT INTO M_COMPANY (COMPANYCODE, TITLE, USE_TAX) VALUES (@company, @title, 1)",
                P("@company", Upper(code)), P("@title", title ?? string.Empty));

        internal static bool DeleteCompany(string server, string database, string code) =>
            Execute(server, database, "DELETE FROM M_COMPANY WHERE COMPANYCODE = @company", P("@company", Upper(code))) > 0;

        // ---------------- security roles of user groups (company database, M_USERGROUP_ROLES) ----------------

        internal static List<string> RolesOf(string server, string database, string group) =>
            Query(server, database, "SELECT DISTINCT ROLE_NAME FROM M_USERGROUP_ROLES WHERE USERGROUP = @group ORDER BY ROLE_NAME",
                r => Str(r, "ROLE_NAME"), P("@group", Upper(group)));

        internal static bool HasRole(string server, string database, string group, string role) =>
            Query(server, database, "SELECT 1 AS FOUND FROM M_USERGROUP_ROLES WHERE USERGROUP = @group AND ROLE_NAME = @role",
                r => true, P("@group", Upper(group)), P("@role", role ?? string.Empty)).Count > 0;

        internal static void AddRoleToGroup(string server, string database, string group, string role) =>
            Execute(server, database, "INSERT INTO M_USERGROUP_ROLES (USERGROUP, ROLE_NAME) SELECT @group, @role "
                    + "WHERE NOT EXISTS (SELECT 1 FROM M_USERGROUP_ROLES WHERE USERGROUP = @group AND ROLE_NAME = @role)",
                P("@group", Upper(group)), P("@role", role ?? string.Empty));

        internal static void RemoveRoleFromGroup(string server, string database, string group, string role) =>
            Execute(server, database, "DELETE FROM M_USERGROUP_ROLES WHERE USERGROUP = @group AND ROLE_NAME = @role",
                P("@group", Upper(group)), P("@role", role ?? string.Empty));

        /// <summary>The security roles and their descriptions: the engine's own, and those described or added in the
        /// system database (settings of class MELRETIX_SECURITYROLE), which win.</summary>
        internal static Dictionary<string, string> RoleDescriptions(string server)
        {
            var roles = Roles.ToDictionary(r => r.Key, r => r.Value, StringComparer.OrdinalIgnoreCase);
            foreach (var row in Query(server, null, "SELECT SETTING, SETTINGVALUE FROM MELRETIX_SETTINGS WHERE SETTINGCLASS = @class AND USERID = ''",
                         r => new KeyValuePair<string, string>(Str(r, "SETTING"), Str(r, "SETTINGVALUE")), P("@class", RoleSettingClass)))
                roles[row.Key] = row.Value;
            return roles;
        }

        internal static void SetRoleDescription(string server, string role, string description) =>
            SetSetting(server, null, RoleSettingClass, role, null, null, description);

        // ---------------- settings (MELRETIX_SETTINGS of the system or of a company database) ----------------

        /// <summary>The value of a setting, or null when it has none. Database "" (or the system database's name)
        /// is the system database, whose settings have no company; any other is that company database.</summary>
        internal static string Setting(string server, string database, string settingClass, string setting, string company, string userId)
        {
            var system = IsSystem(database);
            var sql = "SELECT SETTINGVALUE FROM MELRETIX_SETTINGS WHERE SETTINGCLASS = @class AND SETTING = @setting AND USERID = @user"
                      + (system ? string.Empty : " AND COMPANYCODE = @company");
            return Query(server, database, sql, r => Str(r, "SETTINGVALUE"), SettingParameters(null, settingClass, setting, company, userId)).FirstOrDefault();
        }

        internal static void SetSetting(string server, string database, string settingClass, string setting, string company, string userId, string value)
        {
            var where = " WHERE SETTINGCLASS = @class AND SETTING = @setting AND USERID = @user" + (IsSystem(database) ? string.Empty : " AND COMPANYCODE = @company");
            var insert = IsSystem(database)
                ? "INSERT INTO MELRETIX_SETTINGS (SETTINGCLASS, SETTING, USERID, SETTINGVALUE) VALUES (@class, @setting, @user, @value)"
                : "INSERT INTO MELRETIX_SETTINGS (SETTINGCLASS, SETTING, COMPANYCODE, USERID, SETTINGVALUE) VALUES (@class, @setting, @company, @user, @value)";
            lock (Sync)
                if (Execute(server, database, "UPDATE MELRETIX_SETTINGS SET SETTINGVALUE = @value" + where, SettingParameters(value, settingClass, setting, company, userId)) == 0)
                    Execute(server, database, insert, SettingParameters(value, settingClass, setting, company, userId));
        }

        private static SqlParameter[] SettingParameters(string value, string settingClass, string setting, string company, string userId) => new[]
        {
            P("@value", value ?? string.Empty), P("@class", (settingClass ?? string.Empty).Trim()), P("@setting", (setting ?? string.Empty).Trim()),
            P("@company", Upper(company)), P("@user", Upper(userId))
        };

        // ---------------- SQL ----------------

        /// <summary>An open connection to the system database (database null, "" or its name) or to the company database named.</summary>
        private static SqlConnection Open(string server, string database)
        {
            var connection = MELRETIXNetDal.Open(server, IsSystem(database) ? null : Upper(database));
            LastServer = server;
            return connection;
        }

        private static List<T> Query<T>(string server, string database, string sql, Func<IDataRecord, T> read, params SqlParameter[] parameters)
        {
            var rows = new List<T>();
            using (var connection = Open(server, database))
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(read(reader));
            }
            return rows;
        }

        /// <summary>Runs the statements in one transaction; answers the rows they touched.</summary>
        private static int Execute(string server, string database, string sql, params SqlParameter[] parameters)
        {
            using (var connection = Open(server, database))
            using (var transaction = connection.BeginTransaction())
            using (var command = new SqlCommand(sql, connection, transaction))
            {
                command.Parameters.AddRange(parameters);
                var count = command.ExecuteNonQuery();
                transaction.Commit();
                return count;
            }
        }

        private static SqlParameter P(string name, object value) => new SqlParameter(name, value ?? DBNull.Value);

        private static string Str(IDataRecord r, string column) => r[column] is DBNull ? string.Empty : Convert.ToString(r[column]);

        private static int Int(IDataRecord r, string column) => r[column] is DBNull ? 0 : Convert.ToInt32(r[column]);

        private static bool Bool(IDataRecord r, string column) => !(r[column] is DBNull) && Convert.ToBoolean(r[column]);
    }
}
