/*
 * Contract over the engine's system object. Most calls name the server explicitly, and many also
 * take the database, application name, user group or company. List queries come back as untyped
 * DataSets that callers must map themselves. Access and company checks return the engine's own
 * enum types, so callers depend on those types directly.
 */
using System.Data;
using MELRETIXNet = MELRETIXNetObjects;

namespace Braremex.Application
{
    /// <summary>
    /// System-level calls of the legacy engine (sign-in, users, groups, databases, companies, settings, roles),
    /// implemented by <see cref="BusinessObjects.BusinessObject_System"/>.
    /// </summary>
    public interface IPSFNetSystem
    {
        int ValidateUserPassword(string server, string userId, string password);

        string GetUsersGroup(string server, string userId);

        MELRETIXNet.MELRETIXNetSystem.PSFALLOWED_ACCESS GetAllowedAccess(string server, string database, string applicationName, string userGroup, string company);

        string GetUsersDefaultCompany(string server, string database, string applicationName, string userId, string preferredCompany);

        int GetGroupAccessLevel(string server, string database, string applicationName, string userGroup, string company);

        bool ServerExists(string server, int timeoutInSeconds);

        /// <summary>
        /// Because databaseId is passed by ref, the call can write the database's id back to the
        /// caller alongside the returned version.
        /// </summary>
        int GetDatabaseVersion(string server, string database, ref int databaseId);

        bool UserIsWA(string server, string userId);

        /// <summary>
        /// The allowInactiveUsers argument is optional and takes the value false when a caller
        /// passes only the server and user.
        /// </summary>
        bool UserExists(string server, string userId, bool allowInactiveUsers = false);

        int GetLastWindowsError(ref string messageText);

        string Settings(string server, string database, string settingClass, string setting, string companyCode, string userId);

        /// <summary>
        /// SetSettings has one overload with userId and one without it, and in both the value to
        /// store comes last.
        /// </summary>
        void SetSettings(string server, string database, string settingClass, string setting, string companyCode, string userId, string value);

        void SetSettings(string server, string database, string settingClass, string setting, string companyCode, string value);

        bool AuditLogons(string server);

        void SetAuditLogons(string server, bool value);

        bool AuditFailedLogons(string server);

        void SetAuditFailedLogons(string server, bool value);

        bool ChangeUserTitle(string server, string userId, string newTitle);

        string GetUserTitle(string server, string userId);

        /// <summary>
        /// The CompanyList overloads shorten from the right, so the size limit, then the user
        /// group, then the application name can be left out.
        /// </summary>
        DataSet CompanyList(string server, string database, string applicationName, string userGroup, int sizeLimit);

        DataSet CompanyList(string server, string database, string applicationName, string userGroup);

        DataSet CompanyList(string server, string database, string applicationName);

        DataSet CompanyList(string server, string database);

        /// <summary>
        /// Maps an engine application mode and an engine table enum to the table's name as a
        /// string.
        /// </summary>
        string TableName(MELRETIXNet.MELRETIXNetSystem.AppModes mode, MELRETIXNet.MELRETIXNetSystem.TableNames tableOrdinal);

        int SoftwareBuild { get; }

        DataSet DatabaseList(string databaseServer, string applicationName, string userGroup);

        DataSet DatabaseList(string databaseServer, string applicationName);

        DataSet UserList(string databaseServer, bool activeUsersOnly);

        DataSet UserList(string databaseServer);

        string Reserved1(int p1, string p2, int p3);

        string Reserved2(int p1, string p2, int p3);

        /// <summary>
        /// The trailing int magic argument also appears on AddCompany, AddUser, AddUserGroup and
        /// DeleteCompany, and callers must supply it on each one.
        /// </summary>
        void SetUserPwd(string serverName, string userId, string newPassword, bool mustChange, bool forceExpire, int magic);

        void SystemCheck(bool autoFix);

        string DatabaseFromId(string serverName, int databaseId);

        /// <summary>
        /// A sequence number is scoped by server, database code and sequence name, and
        /// UndoSequenceNumber takes the same three plus the value to release.
        /// </summary>
        int GetSequenceNumber(string serverName, string databaseCode, string sequenceName);

        bool UndoSequenceNumber(string serverName, string databaseCode, string sequenceName, int valueToRelease);

        /// <summary>
        /// Returns the engine's CompanyCheckStatus enum rather than a bool, so callers must examine
        /// its members.
        /// </summary>
        MELRETIXNet.MELRETIXNetSystem.CompanyCheckStatus CheckCompany(string serverName, string databaseCode, string companyCode);

        void AddCompany(string serverName, string databaseCode, string companyCode, string title, int magic);

        void AddUser(string serverName, string userIdCode, string title, string password, string userGroupCode, bool windowsAuthenticated, int magic);

        void AddUserGroup(string serverName, string userGroupCode, string title, int passwordExpiry, int passwordWarningExpiry, int magic);

        void DeleteCompany(string serverName, string databaseCode, string companyCode, int magic);

        DataSet SecurityRoleList(string serverName);

        string SecurityRoleDescription(string serverName, string roleName);

        void SetSecurityRoleDescription(string serverName, string roleName, string value);

        DataSet UsergroupRoleList(string serverName, string database, string userGroup);

        void AddRoleToGroup(string serverName, string database, string userGroup, string role);

        void RemoveRoleFromGroup(string serverName, string database, string usergroup, string role);

        /// <summary>
        /// The shortest IsCodeValidPattern overload takes only a maximum length, the next adds a
        /// minimum length, and this one also adds a secondary regex pattern string.
        /// </summary>
        bool IsCodeValidPattern(string code, int minimumLength, int maximumLength, string secondaryRegexToMatch);

        bool IsCodeValidPattern(string code, int minimumLength, int maximumLength);

        bool IsCodeValidPattern(string code, int maximumLength);

        bool IsEventEngineEnabled(string serverName, string databaseName);

        bool ValidateIBAN(string codeToValidate);

        bool ValidateMod97(string textToValidate);

        string FixIBAN(string codeToFix);

        string FormatIBAN(string codeToFormat);
    }
}
