/*
 * Exposes the system-level calls of the static MELRETIXNet.MELRETIXNetSystem class through
 * instance methods, so callers can depend on IPSFNetSystem instead of the static class. Every
 * member passes its arguments unchanged to the static member with the same name and parameter list
 * and returns that result as is. Nothing here checks, caches or catches anything. The class has no
 * fields, so all instances behave the same and any state lives behind the static class. Most calls
 * name a server, and often a database, on every call, because no connection details are stored
 * here.
 */
using System.Data;
using MELRETIXNet = MELRETIXNetObjects;
using Braremex.Application.Common;

namespace Braremex.Application.BusinessObjects
{
    /// <summary>
    /// Each interface member is met by a single forwarding method, and anything the static class
    /// throws reaches the caller unchanged.
    /// </summary>
    public class BusinessObject_System : IPSFNetSystem

    {

        /// <summary>
        /// The password is handed over exactly as given: nothing here trims, hashes or checks it,
        /// and the int result comes straight from the static call.
        /// </summary>
        public int ValidateUserPassword(string server, string userId, string password)
        {
            return MELRETIXNet.MELRETIXNetSystem.ValidateUserPassword(server, userId, password);
        }

        public string GetUsersGroup(string server, string userId)
        {
            return MELRETIXNet.MELRETIXNetSystem.GetUsersGroup(server, userId);
        }

        /// <summary>
        /// The result is the static class's own nested type, so anything calling this method also
        /// depends on that library's types.
        /// </summary>
        public MELRETIXNet.MELRETIXNetSystem.PSFALLOWED_ACCESS GetAllowedAccess(string server, string database, string applicationName, string userGroup, string company)
        {
            return MELRETIXNet.MELRETIXNetSystem.GetAllowedAccess(server, database, applicationName, userGroup, company);
        }

        public string GetUsersDefaultCompany(string server, string database, string applicationName, string userId, string preferredCompany)
        {
            return MELRETIXNet.MELRETIXNetSystem.GetUsersDefaultCompany(server, database, applicationName, userId, preferredCompany);
        }

        public int GetGroupAccessLevel(string server, string database, string applicationName, string userGroup, string company)
        {
            return MELRETIXNet.MELRETIXNetSystem.GetGroupAccessLevel(server, database, applicationName, userGroup, company);
        }

        /// <summary>
        /// timeoutInSeconds is forwarded untouched, so zero or negative values are handled, or
        /// rejected, by the static class.
        /// </summary>
        public bool ServerExists(string server, int timeoutInSeconds)
        {
            return MELRETIXNet.MELRETIXNetSystem.ServerExists(server, timeoutInSeconds);
        }

        /// <summary>
        /// databaseId is passed by ref all the way down, so whatever the static method writes to it
        /// lands in the caller's variable, alongside the returned int.
        /// </summary>
        public int GetDatabaseVersion(string server, string database, ref int databaseId)
        {
            return MELRETIXNet.MELRETIXNetSystem.GetDatabaseVersion(server, database, ref databaseId);
        }

        public bool UserIsWA(string server, string userId)
        {
            return MELRETIXNet.MELRETIXNetSystem.UserIsWA(server, userId);
        }


        /// <summary>
        /// The false default is bound at compile time from the type the caller uses. A call through
        /// this class gets false, while a call through IPSFNetSystem uses whatever default the
        /// interface declares.
        /// </summary>
        public bool UserExists(string server, string userId, bool allowInactiveUsers = false)
        {
            return MELRETIXNet.MELRETIXNetSystem.UserExists(server, userId, allowInactiveUsers);
        }

        /// <summary>
        /// messageText is passed by ref so the static call can fill in the caller's string; the int
        /// result is returned unchanged.
        /// </summary>
        public int GetLastWindowsError(ref string messageText)
        {
            return MELRETIXNet.MELRETIXNetSystem.GetLastWindowsError(ref messageText);
        }

        /// <summary>
        /// The getter and both SetSettings overloads address a setting by the same server,
        /// database, class, setting and company values; only this getter and the first SetSettings
        /// also take a userId.
        /// </summary>
        public string Settings(string server, string database, string settingClass, string setting, string companyCode, string userId)
        {
            return MELRETIXNet.MELRETIXNetSystem.Settings(server, database, settingClass, setting, companyCode, userId);
        }

        public void SetSettings(string server, string database, string settingClass, string setting, string companyCode, string userId, string value)
        {
            MELRETIXNet.MELRETIXNetSystem.SetSettings(server, database, settingClass, setting, companyCode, userId, value);
        }

        /// <summary>
        /// Calls the static six-argument overload rather than the seven-argument one, so no user id
        /// is supplied at all and the static class decides what that means.
        /// </summary>
        public void SetSettings(string server, string database, string settingClass, string setting, string companyCode, string value)
        {
            MELRETIXNet.MELRETIXNetSystem.SetSettings(server, database, settingClass, setting, companyCode, value);
        }

        public bool AuditLogons(string server)
        {
            return MELRETIXNet.MELRETIXNetSystem.AuditLogons(server);
        }

        public void SetAuditLogons(string server, bool value)
        {
            MELRETIXNet.MELRETIXNetSystem.SetAuditLogons(server, value);
        }

        public bool AuditFailedLogons(string server)
        {
            return MELRETIXNet.MELRETIXNetSystem.AuditFailedLogons(server);
        }

        public void SetAuditFailedLogons(string server, bool value)
        {
            MELRETIXNet.MELRETIXNetSystem.SetAuditFailedLogons(server, value);
        }

        public bool ChangeUserTitle(string server, string userId, string newTitle)
        {
            return MELRETIXNet.MELRETIXNetSystem.ChangeUserTitle(server, userId, newTitle);
        }

        public string GetUserTitle(string server, string userId)
        {
            return MELRETIXNet.MELRETIXNetSystem.GetUserTitle(server, userId);
        }

        /// <summary>
        /// The four CompanyList overloads each forward to the static overload with the same
        /// parameters instead of calling one another, so values for omitted arguments such as
        /// sizeLimit come from the static class.
        /// </summary>
        public DataSet CompanyList(string server, string database, string applicationName, string userGroup, int sizeLimit)
        {
            return MELRETIXNet.MELRETIXNetSystem.CompanyList(server, database, applicationName, userGroup, sizeLimit);
        }

        public DataSet CompanyList(string server, string database, string applicationName, string userGroup)
        {
            return MELRETIXNet.MELRETIXNetSystem.CompanyList(server, database, applicationName, userGroup);
        }

        public DataSet CompanyList(string server, string database, string applicationName)
        {
            return MELRETIXNet.MELRETIXNetSystem.CompanyList(server, database, applicationName);
        }

        public DataSet CompanyList(string server, string database)
        {
            return MELRETIXNet.MELRETIXNetSystem.CompanyList(server, database);
        }

        public string TableName(MELRETIXNet.MELRETIXNetSystem.AppModes mode, MELRETIXNet.MELRETIXNetSystem.TableNames tableOrdinal)
        {
            return MELRETIXNet.MELRETIXNetSystem.TableName(mode, tableOrdinal);
        }

        /// <summary>
        /// Read from the static property on every access; nothing is cached, so two reads can
        /// differ if the static value changes.
        /// </summary>
        public int SoftwareBuild { get { return MELRETIXNet.MELRETIXNetSystem.SoftwareBuild; } }

        /// <summary>
        /// As with CompanyList, each DatabaseList and UserList overload maps to the matching static
        /// overload and leaves omitted filters to the static class.
        /// </summary>
        public DataSet DatabaseList(string databaseServer, string applicationName,
           string userGroup)
        {
            return MELRETIXNet.MELRETIXNetSystem.DatabaseList(databaseServer, applicationName, userGroup);
        }

        public DataSet DatabaseList(string databaseServer, string applicationName)
        {
            return MELRETIXNet.MELRETIXNetSystem.DatabaseList(databaseServer, applicationName);
        }

        public DataSet UserList(string databaseServer,
            bool activeUsersOnly)
        {
            return MELRETIXNet.MELRETIXNetSystem.UserList(databaseServer, activeUsersOnly);
        }

        public DataSet UserList(string databaseServer)
        {
            return MELRETIXNet.MELRETIXNetSystem.UserList(databaseServer);
        }

        public string Reserved1(int p1, string p2, int p3)
        {
            return MELRETIXNet.MELRETIXNetSystem.Reserved1(p1, p2, p3);
        }

        public string Reserved2(int p1, string p2, int p3)
        {
            return MELRETIXNet.MELRETIXNetSystem.Reserved2(p1, p2, p3);
        }

        /// <summary>
        /// The new password and both flags go through unchanged. The method returns nothing, so a
        /// failure the static class signals by exception is the only way a caller hears of it.
        /// </summary>
        public void SetUserPwd(string serverName, string userId, string newPassword, bool mustChange, bool forceExpire, int magic)
        {
            MELRETIXNet.MELRETIXNetSystem.SetUserPwd(serverName, userId, newPassword, mustChange, forceExpire, magic);
        }

        public void SystemCheck(bool autoFix)
        {
            MELRETIXNet.MELRETIXNetSystem.SystemCheck(autoFix);
        }

        public string DatabaseFromId(string serverName, int databaseId)
        {
            return MELRETIXNet.MELRETIXNetSystem.DatabaseFromId(serverName, databaseId);
        }

        /// <summary>
        /// GetSequenceNumber and UndoSequenceNumber take the same server, database code and
        /// sequence name; the undo call also takes an int value and reports its outcome as a bool.
        /// </summary>
        public int GetSequenceNumber(string serverName, string databaseCode, string sequenceName)
        {
            return MELRETIXNet.MELRETIXNetSystem.GetSequenceNumber(serverName, databaseCode, sequenceName);
        }

        public bool UndoSequenceNumber(string serverName, string databaseCode, string sequenceName, int valueToRelease)
        {
            return MELRETIXNet.MELRETIXNetSystem.UndoSequenceNumber(serverName, databaseCode, sequenceName, valueToRelease);
        }

        public MELRETIXNet.MELRETIXNetSystem.CompanyCheckStatus CheckCompany(string serverName, string databaseCode,
            string companyCode)
        {
            return MELRETIXNet.MELRETIXNetSystem.CheckCompany(serverName, databaseCode, companyCode);
        }

        /// <summary>
        /// AddCompany, AddUser, AddUserGroup and DeleteCompany give no result value; any failure
        /// the static class raises as an exception propagates from here.
        /// </summary>
        public void AddCompany(string serverName, string databaseCode,
           string companyCode, string title, int magic)
        {
            MELRETIXNet.MELRETIXNetSystem.AddCompany(serverName, databaseCode, companyCode, title, magic);
        }

        public void AddUser(string serverName, string userIdCode, string title,
            string password, string userGroupCode, bool windowsAuthenticated, int magic)
        {
            MELRETIXNet.MELRETIXNetSystem.AddUser(serverName, userIdCode, title, password, userGroupCode, windowsAuthenticated, magic);
        }

        public void AddUserGroup(string serverName,
           string userGroupCode, string title, int passwordExpiry, int passwordWarningExpiry, int magic)
        {
            MELRETIXNet.MELRETIXNetSystem.AddUserGroup(serverName, userGroupCode, title, passwordExpiry, passwordWarningExpiry, magic);
        }

        public void DeleteCompany(string serverName, string databaseCode,
           string companyCode, int magic)
        {
            MELRETIXNet.MELRETIXNetSystem.DeleteCompany(serverName, databaseCode, companyCode, magic);
        }

        public DataSet SecurityRoleList(string serverName)
        {
            return MELRETIXNet.MELRETIXNetSystem.SecurityRoleList(serverName);
        }

        public string SecurityRoleDescription(string serverName, string roleName)
        {
            return MELRETIXNet.MELRETIXNetSystem.SecurityRoleDescription(serverName, roleName);
        }

        public void SetSecurityRoleDescription(string serverName,
           string roleName, string value)
        {
            MELRETIXNet.MELRETIXNetSystem.SetSecurityRoleDescription(serverName, roleName, value);
        }

        public DataSet UsergroupRoleList(string serverName, string database,
           string userGroup)
        {
            return MELRETIXNet.MELRETIXNetSystem.UsergroupRoleList(serverName, database, userGroup);
        }

        public void AddRoleToGroup(string serverName, string database,
           string userGroup, string role)
        {
            MELRETIXNet.MELRETIXNetSystem.AddRoleToGroup(serverName, database, userGroup, role);
        }

        public void RemoveRoleFromGroup(string serverName, string database,
           string usergroup, string role)
        {
            MELRETIXNet.MELRETIXNetSystem.RemoveRoleFromGroup(serverName, database, usergroup, role);
        }

        /// <summary>
        /// The three IsCodeValidPattern overloads map to the static overloads of the same shape, so
        /// how an omitted minimum length or secondary regex is treated is up to the static class.
        /// </summary>
        public bool IsCodeValidPattern(string code, int minimumLength,
             int maximumLength, string secondaryRegexToMatch)
        {
            return MELRETIXNet.MELRETIXNetSystem.IsCodeValidPattern(code, minimumLength, maximumLength, secondaryRegexToMatch);
        }

        public bool IsCodeValidPattern(string code, int minimumLength,
             int maximumLength)
        {
            return MELRETIXNet.MELRETIXNetSystem.IsCodeValidPattern(code, minimumLength, maximumLength);
        }

        public bool IsCodeValidPattern(string code, int maximumLength)
        {
            return MELRETIXNet.MELRETIXNetSystem.IsCodeValidPattern(code, maximumLength);
        }

        public bool IsEventEngineEnabled(string serverName, string databaseName)
        {
            return MELRETIXNet.MELRETIXNetSystem.IsEventEngineEnabled(serverName, databaseName);
        }

        /// <summary>
        /// Like IsCodeValidPattern, the IBAN and Mod97 helpers take no server or database, so they
        /// can be called without any connection details.
        /// </summary>
        public bool ValidateIBAN(string codeToValidate)
        {
            return MELRETIXNet.MELRETIXNetSystem.ValidateIBAN(codeToValidate);
        }

        public bool ValidateMod97(string textToValidate)
        {
            return MELRETIXNet.MELRETIXNetSystem.ValidateMod97(textToValidate);
        }

        public string FixIBAN(string codeToFix)
        {
            return MELRETIXNet.MELRETIXNetSystem.FixIBAN(codeToFix);
        }

        public string FormatIBAN(string codeToFormat)
        {
            return MELRETIXNet.MELRETIXNetSystem.FormatIBAN(codeToFormat);
        }

    }

}
