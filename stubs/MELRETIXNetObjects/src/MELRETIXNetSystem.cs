// Stand-in for the legacy MELRETIXNetObjects engine: system-level calls (sign-in, users, groups, databases,
// companies, settings, roles, sequences, code checks). What they read and write are rows of the system database
// and of the company databases on the server each call names (LegacyData). It grants no licence and decodes nothing.
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Braremex.Domain.Common;

namespace MELRETIXNetObjects
{
    public static class MELRETIXNetSystem
    {
        /// <summary>Application mode of a session; takes the project's ApplicationModes as well.</summary>
        public struct AppModes : IEquatable<AppModes>
        {
            private readonly int _value;
            private AppModes(int value) { _value = value; }

            public static readonly AppModes Interactive = new AppModes(-1);
            /// <summary>Purchase management (the project's ApplicationModes.Purchasing).</summary>
            public static readonly AppModes PMC = new AppModes((int)ApplicationModes.Purchasing);

            public static implicit operator AppModes(ApplicationModes mode) => new AppModes((int)mode);
            public static bool operator ==(AppModes a, AppModes b) => a._value == b._value;
            public static bool operator !=(AppModes a, AppModes b) => a._value != b._value;
            public bool Equals(AppModes other) => _value == other._value;
            public override bool Equals(object obj) => obj is AppModes other && Equals(other);
            public override int GetHashCode() => _value;
            public override string ToString() => _value == -1 ? "Interactive" : ((ApplicationModes)_value).ToString();
            internal int Value => _value;
        }

        /// <summary>Access of a user group to a company; converts to the project's AllowedAccess.</summary>
        public struct PSFALLOWED_ACCESS : IEquatable<PSFALLOWED_ACCESS>
        {
            private readonly int _value;
            private PSFALLOWED_ACCESS(int value) { _value = value; }

            public static readonly PSFALLOWED_ACCESS MelretixAccessNone = new PSFALLOWED_ACCESS(0);
            public static readonly PSFALLOWED_ACCESS MelretixAccessUnknownNotFound = new PSFALLOWED_ACCESS(int.MinValue);
            internal static PSFALLOWED_ACCESS Level(int level) => new PSFALLOWED_ACCESS(Math.Max(0, Math.Min(3, level)));

            public static implicit operator AllowedAccess(PSFALLOWED_ACCESS access) => (AllowedAccess)access._value;
            public static bool operator ==(PSFALLOWED_ACCESS a, PSFALLOWED_ACCESS b) => a._value == b._value;
            public static bool operator !=(PSFALLOWED_ACCESS a, PSFALLOWED_ACCESS b) => a._value != b._value;
            public bool Equals(PSFALLOWED_ACCESS other) => _value == other._value;
            public override bool Equals(object obj) => obj is PSFALLOWED_ACCESS other && Equals(other);
            public override int GetHashCode() => _value;
            public override string ToString() => ((AllowedAccess)_value).ToString();
        }

        /// <summary>Table of a kind of data; takes the project's TableNames.</summary>
        public struct TableNames
        {
            private readonly Braremex.Domain.Common.TableNames _value;
            private TableNames(Braremex.Domain.Common.TableNames value) { _value = value; }
            public static implicit operator TableNames(Braremex.Domain.Common.TableNames table) => new TableNames(table);
            internal Braremex.Domain.Common.TableNames Value => _value;
        }

        /// <summary>Result of CheckCompany; converts to the project's CompanyStatus.</summary>
        public struct CompanyCheckStatus
        {
            private readonly CompanyStatus _value;
            internal CompanyCheckStatus(CompanyStatus value) { _value = value; }
            public static implicit operator CompanyStatus(CompanyCheckStatus status) => status._value;
            public override string ToString() => _value.ToString();
        }

        public static int SoftwareBuild => LegacyData.SoftwareBuild;

        /// <summary>-1 = password expired, 0 = unknown user, inactive user or wrong password, else the user's id.</summary>
        public static int ValidateUserPassword(string server, string userId, string password)
        {
            var user = LegacyData.User(server, userId);
            if (user == null || !user.Active || !user.PasswordIs(password))
                return 0;
            return user.Expired ? -1 : user.Id;
        }

        public static string GetUsersGroup(string server, string userId) => LegacyData.User(server, userId)?.Group ?? string.Empty;

        /// <summary>ALLOWED_ACCESS of the group's M_DATABASEACCESS row for the database; None without a row;
        /// UnknownNotFound for an unknown group or database, or a company given that the database does not have.</summary>
        public static PSFALLOWED_ACCESS GetAllowedAccess(string server, string database, string applicationName, string userGroup, string company)
        {
            if (!FindAccess(server, database, applicationName, userGroup, company, out var access))
                return PSFALLOWED_ACCESS.MelretixAccessUnknownNotFound;
            return access == null ? PSFALLOWED_ACCESS.MelretixAccessNone : PSFALLOWED_ACCESS.Level(access.AllowedAccess);
        }

        /// <summary>ACCESS_LEVEL of the group's M_DATABASEACCESS row for the database; 0 without one.</summary>
        public static int GetGroupAccessLevel(string server, string database, string applicationName, string userGroup, string company)
        {
            FindAccess(server, database, applicationName, userGroup, company, out var access);
            return access == null ? 0 : (int)(AllowedAccess)PSFALLOWED_ACCESS.Level(access.AccessLevel);
        }

        private static bool FindAccess(string server, string database, string applicationName, string userGroup, string company, out LegacyAccess access)
        {
            access = null;
            var group = LegacyData.Group(server, userGroup);
            var db = group == null ? null : LegacyData.Database(server, database);
            if (db == null || !string.IsNullOrEmpty(company) && LegacyData.Company(server, db.Name, company) == null)
                return false;
            access = LegacyData.Access(server, db.Id, group.Id, applicationName);
            return true;
        }

        public static string GetUsersDefaultCompany(string server, string database, string applicationName, string userId, string preferredCompany)
        {
            var user = LegacyData.User(server, userId);
            var db = user == null ? null : LegacyData.Database(server, database);
            if (db == null)
                return string.Empty;
            var companies = LegacyData.Companies(server, db.Name).Select(c => c.Code).ToList();
            if (companies.Count == 0 || GetAllowedAccess(server, db.Name, applicationName, user.Group, string.Empty) == PSFALLOWED_ACCESS.MelretixAccessNone)
                return string.Empty;
            foreach (var code in new[] { LegacyData.Upper(preferredCompany), user.DefaultCompany })
                if (companies.Contains(code))
                    return code;
            return companies[0];
        }

        /// <summary>Whether a SQL Server answers at that name within the time given.</summary>
        public static bool ServerExists(string server, int timeoutInSeconds)
        {
            var builder = new SqlConnectionStringBuilder(ConnectionString(server)) { ConnectTimeout = Math.Max(1, timeoutInSeconds) };
            try
            {
                using (var connection = new SqlConnection(builder.ConnectionString))
                    connection.Open();
                return true;
            }
            catch (Exception e) when (e is SqlException || e is InvalidOperationException)
            {
                return false;
            }
        }

        public static int GetDatabaseVersion(string server, string database, ref int databaseId)
        {
            var db = LegacyData.Database(server, database);
            databaseId = db?.Id ?? int.MinValue;
            return db?.Version ?? 0;
        }

        public static bool UserIsWA(string server, string userId) => LegacyData.User(server, userId)?.Windows ?? false;

        public static bool UserExists(string server, string userId, bool allowInactiveUsers)
        {
            var user = LegacyData.User(server, userId);
            return user != null && (allowInactiveUsers || user.Active);
        }

        public static int GetLastWindowsError(ref string messageText)
        {
            var code = Marshal.GetLastWin32Error();
            messageText = new Win32Exception(code).Message;
            return code;
        }

        /// <summary>A setting of the system database (database "") or of a company database; "" when it has none.</summary>
        public static string Settings(string server, string database, string settingClass, string setting, string companyCode, string userId)
        {
            if (!LegacyData.IsSystem(database) && LegacyData.Database(server, database) == null)
                return string.Empty;
            return LegacyData.Setting(server, database, settingClass, setting, companyCode, userId) ?? string.Empty;
        }

        public static void SetSettings(string server, string database, string settingClass, string setting, string companyCode, string userId, string value)
        {
            if (string.IsNullOrWhiteSpace(settingClass) || string.IsNullOrWhiteSpace(setting))
                throw new MelretixExceptionBase("A setting needs a class and a name.");
            if (!LegacyData.IsSystem(database) && LegacyData.Database(server, database) == null)
                throw new MelretixExceptionBase($"The database '{database}' does not exist.");
            LegacyData.SetSetting(server, database, settingClass, setting, companyCode, userId, value);
        }

        public static void SetSettings(string server, string database, string settingClass, string setting, string companyCode, string value)
        {
            SetSettings(server, database, settingClass, setting, companyCode, string.Empty, value);
        }

        public static bool AuditLogons(string server) => Flag(server, "AUDITLOGONS");
        public static void SetAuditLogons(string server, bool value) => SetFlag(server, "AUDITLOGONS", value);
        public static bool AuditFailedLogons(string server) => Flag(server, "AUDITFAILEDLOGONS");
        public static void SetAuditFailedLogons(string server, bool value) => SetFlag(server, "AUDITFAILEDLOGONS", value);

        /// <summary>A flag of the system database: a global setting of class MELRETIX_SYSTEM, on when 'Y'.</summary>
        private static bool Flag(string server, string name) =>
            LegacyData.Upper(LegacyData.Setting(server, string.Empty, LegacyData.SystemSettingClass, name, string.Empty, string.Empty)) == "Y";

        private static void SetFlag(string server, string name, bool value) =>
            LegacyData.SetSetting(server, string.Empty, LegacyData.SystemSettingClass, name, string.Empty, string.Empty, value ? "Y" : "N");

        public static bool ChangeUserTitle(string server, string userId, string newTitle) =>
            !string.IsNullOrWhiteSpace(newTitle) && LegacyData.SetUserTitle(server, userId, newTitle);

        public static string GetUserTitle(string server, string userId) => LegacyData.User(server, userId)?.Title ?? string.Empty;

        public static DataSet CompanyList(string server, string database) => CompanyList(server, database, string.Empty, string.Empty, 0);
        public static DataSet CompanyList(string server, string database, string applicationName) => CompanyList(server, database, applicationName, string.Empty, 0);
        public static DataSet CompanyList(string server, string database, string applicationName, string userGroup) => CompanyList(server, database, applicationName, userGroup, 0);

        /// <summary>CODE, DESCRIPTION of the companies of a database (none when a group is given that has no access to it).</summary>
        public static DataSet CompanyList(string server, string database, string applicationName, string userGroup, int sizeLimit)
        {
            var table = new DataTable("COMPANIES");
            table.Columns.Add("CODE", typeof(string));
            table.Columns.Add("DESCRIPTION", typeof(string));
            var db = LegacyData.Database(server, database);
            if (db != null && (string.IsNullOrEmpty(userGroup) || GetGroupAccessLevel(server, db.Name, applicationName, userGroup, string.Empty) > 0))
            {
                var companies = LegacyData.Companies(server, db.Name).AsEnumerable();
                if (sizeLimit > 0)
                    companies = companies.Take(sizeLimit);
                foreach (var company in companies)
                    table.Rows.Add(company.Code, company.Title);
            }
            return Wrap(table);
        }

        public static string TableName(AppModes mode, TableNames tableOrdinal)
        {
            var m = mode.Value == (int)ApplicationModes.Purchasing ? "P" : mode.Value == (int)ApplicationModes.Sales ? "S" : string.Empty;
            switch (tableOrdinal.Value)
            {
                case Braremex.Domain.Common.TableNames.Documents: return $"M{m}_DOCUMENT";
                case Braremex.Domain.Common.TableNames.Details: return $"D{m}_DETAILS";
                case Braremex.Domain.Common.TableNames.DocumentType: return $"M{m}_DOCTYPE";
                case Braremex.Domain.Common.TableNames.DocumentTypeRanges: return $"D{m}_DOCTYPERANGE";
                case Braremex.Domain.Common.TableNames.StockTypes: return $"M{m}_STOCKTYPE";
                case Braremex.Domain.Common.TableNames.StockItems: return $"D{m}_STOCKITEM";
                case Braremex.Domain.Common.TableNames.Locations: return $"M{m}_LOCATION";
                case Braremex.Domain.Common.TableNames.Contacts: return $"D{m}_CONTACTS";
                case Braremex.Domain.Common.TableNames.DocumentDetailRefs: return $"D{m}_DETAILREF";
                case Braremex.Domain.Common.TableNames.HoldDocuments: return $"M{m}_HOLDDOC";
                case Braremex.Domain.Common.TableNames.HoldDetails: return $"D{m}_HOLDDETAILS";
                case Braremex.Domain.Common.TableNames.DetailAnalysisValues: return $"D{m}_DETAIL_USERFIELDS";
                case Braremex.Domain.Common.TableNames.HoldDetailAnalysisValues: return $"D{m}_HOLD_USERFIELDS";
                default: return string.Empty;
            }
        }

        public static DataSet DatabaseList(string databaseServer, string applicationName) => DatabaseList(databaseServer, applicationName, string.Empty);

        /// <summary>ID, NAME, TITLE of the company databases that are not disabled (those the group may use, when a group is given).</summary>
        public static DataSet DatabaseList(string databaseServer, string applicationName, string userGroup)
        {
            var table = new DataTable("DATABASES");
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("NAME", typeof(string));
            table.Columns.Add("TITLE", typeof(string));
            foreach (var db in LegacyData.Databases(databaseServer).Where(d => !d.Disabled))
                if (string.IsNullOrEmpty(userGroup) || GetGroupAccessLevel(databaseServer, db.Name, applicationName, userGroup, string.Empty) > 0)
                    table.Rows.Add(db.Id, db.Name, db.Title);
            return Wrap(table);
        }

        public static DataSet UserList(string databaseServer) => UserList(databaseServer, false);

        /// <summary>ID, USERID, GROUP_ID, TITLE, ACTIVE of the users.</summary>
        public static DataSet UserList(string databaseServer, bool activeUsersOnly)
        {
            var table = new DataTable("USERS");
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("USERID", typeof(string));
            table.Columns.Add("GROUP_ID", typeof(int));
            table.Columns.Add("TITLE", typeof(string));
            table.Columns.Add("ACTIVE", typeof(bool));
            foreach (var user in LegacyData.Users(databaseServer, activeUsersOnly))
                table.Rows.Add(user.Id, user.UserId, user.GroupId, user.Title, user.Active);
            return Wrap(table);
        }

        /// <summary>The stand-in knows no meaning for this call.</summary>
        public static string Reserved1(int p1, string p2, int p3)
        {
            throw new NotSupportedException("Reserved1 is not provided by the stand-in for the legacy engine.");
        }

        /// <summary>SqlClient connection string for the system database on the given server, with the login
        /// configured in the data file. The numbers are not used.</summary>
        public static string Reserved2(int p1, string p2, int p3) => ConnectionString(p2);

        internal static string ConnectionString(string server)
        {
            var builder = new SqlConnectionStringBuilder { DataSource = server ?? string.Empty, InitialCatalog = LegacyData.SystemDatabase };
            if (LegacyData.SqlIntegratedSecurity || string.IsNullOrEmpty(LegacyData.SqlUserId))
                builder.IntegratedSecurity = true;
            else
            {
                builder.UserID = LegacyData.SqlUserId;
                builder.Password = LegacyData.SqlPassword;
            }
            return builder.ConnectionString;
        }

        /// <summary>Sets the password; with mustChange or forceExpire it is expired at once and must be changed.</summary>
        public static void SetUserPwd(string serverName, string userId, string newPassword, bool mustChange, bool forceExpire, int magic)
        {
            if (string.IsNullOrEmpty(newPassword))
                throw new MelretixExceptionBase("The new password cannot be empty.");
            if (!LegacyData.SetPassword(serverName, userId, newPassword, mustChange || forceExpire))
                throw new MelretixExceptionBase($"The user '{userId}' does not exist.");
        }

        /// <summary>Checks, on the server the engine last reached, that users name known groups and default
        /// companies; with autoFix such users are made inactive or lose their default company.</summary>
        public static void SystemCheck(bool autoFix)
        {
            var server = LegacyData.LastServer ?? throw new MelretixExceptionBase("The system check needs a server: the engine has reached none yet.");
            lock (LegacyData.Sync)
            {
                var companies = LegacyData.Databases(server).SelectMany(d => LegacyData.Companies(server, d.Name)).Select(c => c.Code).ToList();
                var problems = new StringBuilder();
                foreach (var user in LegacyData.Users(server, false))
                {
                    if (LegacyData.Group(server, user.GroupId) == null)
                    {
                        problems.AppendLine($"User '{user.UserId}' belongs to the unknown group {user.GroupId}.");
                        if (autoFix) LegacyData.SetUserActive(server, user.UserId, false);
                    }
                    if (!string.IsNullOrEmpty(user.DefaultCompany) && !companies.Contains(user.DefaultCompany))
                    {
                        problems.AppendLine($"User '{user.UserId}' has the unknown default company '{user.DefaultCompany}'.");
                        if (autoFix) LegacyData.SetUserDefaultCompany(server, user.UserId, string.Empty);
                    }
                }
                if (problems.Length > 0 && !autoFix)
                    throw new MelretixExceptionBase(problems.ToString().TrimEnd());
            }
        }

        public static string DatabaseFromId(string serverName, int databaseId) => LegacyData.Database(serverName, databaseId)?.Name ?? string.Empty;

        public static int GetSequenceNumber(string serverName, string databaseCode, string sequenceName) =>
            LegacyStore.NextSequence(serverName, LegacyData.Upper(databaseCode), "SEQ:" + LegacyData.Upper(sequenceName));

        public static bool UndoSequenceNumber(string serverName, string databaseCode, string sequenceName, int valueToRelease) =>
            LegacyStore.UndoSequence(serverName, LegacyData.Upper(databaseCode), "SEQ:" + LegacyData.Upper(sequenceName), valueToRelease);

        /// <summary>DoesNotExist, NotInUse, or InUse while a session is open on the company.</summary>
        public static CompanyCheckStatus CheckCompany(string serverName, string databaseCode, string companyCode)
        {
            if (LegacyData.Database(serverName, databaseCode) == null || LegacyData.Company(serverName, databaseCode, companyCode) == null)
                return new CompanyCheckStatus(CompanyStatus.DoesNotExist);
            return new CompanyCheckStatus(MELRETIXNetSession.IsCompanyOpen(databaseCode, companyCode) ? CompanyStatus.InUse : CompanyStatus.NotInUse);
        }

        public static void AddCompany(string serverName, string databaseCode, string companyCode, string title, int magic)
        {
            if (!IsCodeValidPattern(companyCode, 12))
                throw new MelretixExceptionBase($"'{companyCode}' is not a valid company code.");
            lock (LegacyData.Sync)
            {
                if (LegacyData.Database(serverName, databaseCode) == null)
                    throw new MelretixExceptionBase($"The database '{databaseCode}' does not exist.");
                if (LegacyData.Company(serverName, databaseCode, companyCode) != null)
                    throw new MelretixExceptionBase($"The company '{companyCode}' already exists.");
                LegacyData.AddCompany(serverName, databaseCode, companyCode, title);
            }
        }

        public static void AddUser(string serverName, string userIdCode, string title, string password, string userGroupCode, bool windowsAuthenticated, int magic)
        {
            if (!IsCodeValidPattern(userIdCode, 24))
                throw new MelretixExceptionBase($"'{userIdCode}' is not a valid user id.");
            lock (LegacyData.Sync)
            {
                if (LegacyData.User(serverName, userIdCode) != null)
                    throw new MelretixExceptionBase($"The user '{userIdCode}' already exists.");
                var group = LegacyData.Group(serverName, userGroupCode) ?? throw new MelretixExceptionBase($"The user group '{userGroupCode}' does not exist.");
                LegacyData.AddUser(serverName, userIdCode, title, password, group.Id, windowsAuthenticated);
            }
        }

        /// <summary>Adds the group, with select access to every database.</summary>
        public static void AddUserGroup(string serverName, string userGroupCode, string title, int passwordExpiry, int passwordWarningExpiry, int magic)
        {
            if (!IsCodeValidPattern(userGroupCode, 12))
                throw new MelretixExceptionBase($"'{userGroupCode}' is not a valid user group code.");
            lock (LegacyData.Sync)
            {
                if (LegacyData.Group(serverName, userGroupCode) != null)
                    throw new MelretixExceptionBase($"The user group '{userGroupCode}' already exists.");
                LegacyData.AddGroup(serverName, userGroupCode, title, passwordExpiry, passwordWarningExpiry, (int)AllowedAccess.SelectAccess);
            }
        }

        public static void DeleteCompany(string serverName, string databaseCode, string companyCode, int magic)
        {
            var status = (CompanyStatus)CheckCompany(serverName, databaseCode, companyCode);
            if (status == CompanyStatus.InUse)
                throw new MelretixExceptionBase($"The company '{companyCode}' is in use.");
            if (status == CompanyStatus.DoesNotExist || !LegacyData.DeleteCompany(serverName, databaseCode, companyCode))
                throw new MelretixExceptionBase($"The company '{companyCode}' does not exist.");
        }

        /// <summary>ROLE, DESCRIPTION of the security roles.</summary>
        public static DataSet SecurityRoleList(string serverName)
        {
            var roles = LegacyData.RoleDescriptions(serverName);
            return RoleTable(roles.Keys.OrderBy(r => r), roles);
        }

        public static string SecurityRoleDescription(string serverName, string roleName) =>
            LegacyData.RoleDescriptions(serverName).TryGetValue(roleName ?? string.Empty, out var description) ? description : string.Empty;

        public static void SetSecurityRoleDescription(string serverName, string roleName, string value)
        {
            if (!LegacyData.RoleDescriptions(serverName).ContainsKey(roleName ?? string.Empty))
                throw new MelretixExceptionBase($"The security role '{roleName}' does not exist.");
            LegacyData.SetRoleDescription(serverName, roleName, value);
        }

        public static DataSet UsergroupRoleList(string serverName, string database, string userGroup)
        {
            var roles = LegacyData.Database(serverName, database) == null ? new System.Collections.Generic.List<string>() : LegacyData.RolesOf(serverName, database, userGroup);
            return RoleTable(roles, LegacyData.RoleDescriptions(serverName));
        }

        /// <summary>Gives the group the role in the database; a role the engine does not know is added, undescribed.</summary>
        public static void AddRoleToGroup(string serverName, string database, string userGroup, string role)
        {
            if (LegacyData.Group(serverName, userGroup) == null)
                throw new MelretixExceptionBase($"The user group '{userGroup}' does not exist.");
            if (LegacyData.Database(serverName, database) == null)
                throw new MelretixExceptionBase($"The database '{database}' does not exist.");
            lock (LegacyData.Sync)
                if (!LegacyData.RoleDescriptions(serverName).ContainsKey(role ?? string.Empty))
                    LegacyData.SetRoleDescription(serverName, role, string.Empty);
            LegacyData.AddRoleToGroup(serverName, database, userGroup, role);
        }

        public static void RemoveRoleFromGroup(string serverName, string database, string userGroup, string role)
        {
            if (LegacyData.Database(serverName, database) != null)
                LegacyData.RemoveRoleFromGroup(serverName, database, userGroup, role);
        }

        private static DataSet RoleTable(System.Collections.Generic.IEnumerable<string> roles, System.Collections.Generic.IDictionary<string, string> descriptions)
        {
            var table = new DataTable("ROLES");
            table.Columns.Add("ROLE", typeof(string));
            table.Columns.Add("DESCRIPTION", typeof(string));
            foreach (var role in roles.ToList())
                table.Rows.Add(role, descriptions.TryGetValue(role, out var d) ? d : string.Empty);
            return Wrap(table);
        }

        public static bool IsCodeValidPattern(string code, int maximumLength) => IsCodeValidPattern(code, 1, maximumLength, null);
        public static bool IsCodeValidPattern(string code, int minimumLength, int maximumLength) => IsCodeValidPattern(code, minimumLength, maximumLength, null);

        /// <summary>A code is upper-case letters, digits, '_' or '-', of the given length, and matches the extra pattern if one is given.</summary>
        public static bool IsCodeValidPattern(string code, int minimumLength, int maximumLength, string secondaryRegexToMatch)
        {
            if (code == null || code.Length < Math.Max(1, minimumLength) || code.Length > maximumLength)
                return false;
            if (!Regex.IsMatch(code, "^[A-Z0-9_-]+$"))
                return false;
            return string.IsNullOrEmpty(secondaryRegexToMatch) || Regex.IsMatch(code, secondaryRegexToMatch);
        }

        /// <summary>The event engine is on for a database when its M_DATABASE.EVENTENGINE is set.</summary>
        public static bool IsEventEngineEnabled(string serverName, string databaseName) => LegacyData.Database(serverName, databaseName)?.EventEngine ?? false;

        public static bool ValidateIBAN(string codeToValidate)
        {
            var iban = FixIBAN(codeToValidate);
            if (iban.Length < 15 || iban.Length > 34 || !Regex.IsMatch(iban, "^[A-Z]{2}[0-9]{2}[A-Z0-9]+$"))
                return false;
            return ValidateMod97(iban.Substring(4) + iban.Substring(0, 4));
        }

        /// <summary>ISO 7064 MOD 97-10: letters count as 10..35, and the number must leave 1.</summary>
        public static bool ValidateMod97(string textToValidate)
        {
            if (string.IsNullOrWhiteSpace(textToValidate))
                return false;
            var digits = new StringBuilder();
            foreach (var c in textToValidate.Trim().ToUpperInvariant())
            {
                if (char.IsDigit(c)) digits.Append(c);
                else if (c >= 'A' && c <= 'Z') digits.Append(c - 'A' + 10);
                else return false;
            }
            return BigInteger.Parse(digits.ToString()) % 97 == 1;
        }

        public static string FixIBAN(string codeToFix) => Regex.Replace(codeToFix ?? string.Empty, @"[\s-]", string.Empty).ToUpperInvariant();

        public static string FormatIBAN(string codeToFormat)
        {
            var iban = FixIBAN(codeToFormat);
            return string.Join(" ", Enumerable.Range(0, (iban.Length + 3) / 4).Select(i => iban.Substring(i * 4, Math.Min(4, iban.Length - i * 4))));
        }

        private static DataSet Wrap(DataTable table)
        {
            var set = new DataSet();
            set.Tables.Add(table);
            return set;
        }
    }
}
