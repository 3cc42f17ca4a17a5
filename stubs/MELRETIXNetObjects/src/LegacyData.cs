// Stand-in for the legacy MELRETIXNetObjects engine: the system database (users, user groups, databases,
// companies, roles, settings). It starts from MELRETIXNetObjects.data.xml beside the assembly and is then
// kept in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MELRETIXNetObjects
{
    internal sealed class LegacyUser
    {
        public int Id;
        public string UserId, Title, Group, Password, DefaultCompany;
        public bool Active = true, Windows, Expired;
    }

    internal sealed class LegacyGroup
    {
        public int Id, AccessLevel, PasswordExpiry, WarnExpiry;
        public string Code, Title;
        public bool Admin;
    }

    internal sealed class LegacyDatabase
    {
        public int Id, Version;
        public string Name, Title;
        public readonly List<LegacyCompany> Companies = new List<LegacyCompany>();
    }

    internal sealed class LegacyCompany
    {
        public int Id;
        public string Code, Title;
    }

    internal static class LegacyData
    {
        internal const string FileName = "MELRETIXNetObjects.data.xml";
        internal static readonly object Sync = new object();
        internal static readonly List<LegacyUser> Users = new List<LegacyUser>();
        internal static readonly List<LegacyGroup> Groups = new List<LegacyGroup>();
        internal static readonly List<LegacyDatabase> Databases = new List<LegacyDatabase>();
        internal static readonly Dictionary<string, string> Roles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Roles of a user group in a database, keyed "DATABASE|GROUP".</summary>
        internal static readonly Dictionary<string, HashSet<string>> GroupRoles = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<string, string> Settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal static string SystemDatabase = "PSFSYSTEM";
        internal static int SoftwareBuild;
        internal static bool SqlIntegratedSecurity = true;
        internal static string SqlUserId = string.Empty, SqlPassword = string.Empty;
        internal static bool AuditLogons, AuditFailedLogons;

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
            foreach (var g in root.Elements("groups").Elements("group"))
                Groups.Add(new LegacyGroup
                {
                    Id = (int)g.Attribute("id"), Code = Upper((string)g.Attribute("code")), Title = (string)g.Attribute("title") ?? string.Empty,
                    AccessLevel = (int?)g.Attribute("access") ?? 0, Admin = (bool?)g.Attribute("admin") ?? false,
                    PasswordExpiry = (int?)g.Attribute("passwordExpiry") ?? 0, WarnExpiry = (int?)g.Attribute("warnExpiry") ?? 0
                });
            foreach (var u in root.Elements("users").Elements("user"))
                Users.Add(new LegacyUser
                {
                    Id = (int)u.Attribute("id"), UserId = Upper((string)u.Attribute("userId")), Title = (string)u.Attribute("title") ?? string.Empty,
                    Group = Upper((string)u.Attribute("group")), Password = (string)u.Attribute("password") ?? string.Empty,
                    DefaultCompany = Upper((string)u.Attribute("company")), Active = (bool?)u.Attribute("active") ?? true,
                    Windows = (bool?)u.Attribute("windows") ?? false, Expired = (bool?)u.Attribute("expired") ?? false
                });
            foreach (var d in root.Elements("databases").Elements("database"))
            {
                var database = new LegacyDatabase
                {
                    Id = (int)d.Attribute("id"), Name = Upper((string)d.Attribute("name")), Title = (string)d.Attribute("title") ?? string.Empty,
                    Version = (int?)d.Attribute("version") ?? 0
                };
                foreach (var c in d.Elements("company"))
                    database.Companies.Add(new LegacyCompany { Id = (int)c.Attribute("id"), Code = Upper((string)c.Attribute("code")), Title = (string)c.Attribute("title") ?? string.Empty });
                Databases.Add(database);
            }
            foreach (var r in root.Elements("roles").Elements("role"))
                Roles[(string)r.Attribute("name")] = (string)r.Attribute("description") ?? string.Empty;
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

        internal static LegacyUser User(string userId) => Users.FirstOrDefault(u => u.UserId == Upper(userId));
        internal static LegacyGroup Group(string code) => Groups.FirstOrDefault(g => g.Code == Upper(code));
        internal static LegacyDatabase Database(string name) => Databases.FirstOrDefault(d => d.Name == Upper(name));

        internal static LegacyCompany Company(string database, string company) =>
            Database(database)?.Companies.FirstOrDefault(c => c.Code == Upper(company));

        internal static HashSet<string> RolesOf(string database, string group)
        {
            var key = Upper(database) + "|" + Upper(group);
            if (!GroupRoles.TryGetValue(key, out var roles))
                GroupRoles[key] = roles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            return roles;
        }
    }
}
