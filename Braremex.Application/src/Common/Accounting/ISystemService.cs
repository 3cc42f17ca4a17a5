/*
 * System-level contract covering sign-in, user and group lookups, database access, global or
 * database settings, logon auditing, sequence numbers, security roles and code or IBAN checks.
 * Unlike IPSFNetSystem its methods take no server argument, and results come back as domain types
 * such as AllowedAccess, Database and SecurityRole lists rather than DataSets.
 */
using System;
using System.Collections.Generic;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Requests;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of SystemService: thin service over the business object: it checks arguments, adds the
    /// session's server name, and maps data sets to domain lists.
    /// </summary>
    public interface ISystemService : IDisposable
    {
        int ValidateCredentials(Credentials credentials);
        string GetUsersGroup(string userId);
        AllowedAccess DatabaseAccess(string database, string userGroup);
        int GroupAccessLevel(string database, string userGroup);
        int GroupAccessLevel(string database, string userGroup, string company);
        bool ServerExists(string server, int timeoutSecs);
        int DatabaseVersion(string database);
        bool IsUserWindowsAuthenticated(string userId);
        bool CheckUserExists(string userId);
        bool CheckUserExistsAndIsActive(string userId);
        /// <summary>
        /// Setting reads and writes come in global and database-scoped pairs, and each is driven by
        /// a request object rather than loose arguments.
        /// </summary>
        string LoadGlobalSetting(LoadSettingRequest request);
        string LoadDatabaseSetting(LoadSettingRequest request);
        void SaveGlobalSetting(SaveSettingRequest request);
        void SaveDatabaseSetting(SaveSettingRequest request);
        bool AuditLogons();
        void SetAuditLogons(bool value);
        bool AuditFailedLogons();
        void SetAuditFailedLogons(bool value);
        bool ChangeUserTitle(string userId, string newTitle);
        string UserTitle(string userId);
        string TableName(ApplicationModes applicationMode, TableNames tableName);
        int SoftwareBuild();
        List<Database> DatabaseList();
        List<Database> DatabaseList(string userGroup);
        string DatabaseFromId(int id);
        /// <summary>
        /// A number taken here can be handed back through UndoSequenceNumber using the same
        /// sequence name, and that call's bool result gives the outcome to the caller.
        /// </summary>
        int GetSequenceNumber(string sequenceName);
        bool UndoSequenceNumber(string sequenceName, int valueToRelease);
        void AddUserGroup(UserGroup usergroup);
        List<SecurityRole> SecurityRoleList();
        string SecurityRoleDescription(string roleName);
        void SetSecurityRoleDescription(string roleName, string description);
        List<UserGroup> UsergroupList();
        List<SecurityRole> UsergroupRoleList(string userGroup);
        void AddRoleToGroup(string database, string userGroup, string role);
        void RemoveRoleFromGroup(string database, string userGroup, string role);
        bool IsCodeValid(CodeValidationRequest request);
        bool IsEventEngineEnabled(string databaseName);
        /// <summary>
        /// IsIBANValid checks an IBAN while IsValidMod97 checks any text by the mod-97 rule;
        /// FixIBAN and FormatIBAN return new strings, since .NET strings cannot be changed in
        /// place.
        /// </summary>
        bool IsIBANValid(string codeToValidate);
        bool IsValidMod97(string textToValidate);
        string FixIBAN(string codeToFix);
        string FormatIBAN(string codeToFormat);
        bool CurrentUserHasRole(string roleName);
    }
}
