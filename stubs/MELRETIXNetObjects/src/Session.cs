// Stand-in for the legacy MELRETIXNetObjects engine: a signed-in session on one company of one database.
using System;
using System.Collections.Generic;
using System.Linq;
using Braremex.Domain.Common;

namespace MELRETIXNetObjects
{
    public class MelretixExceptionBase : Exception
    {
        public MelretixExceptionBase(string message) : base(message) { }
    }

    public interface IPSFSession : IDisposable
    {
        MELRETIXNetSystem.AppModes AppMode { get; set; }
        string ServerName { get; }
        string ActiveDatabase { get; }
        string ActiveCompany { get; }
        int ActiveCompanyId { get; }
        string Company { get; }
        string UserId { get; }
        string UserGroup { get; }
        string UserTitle { get; }
        bool UserIsInAdminGroup { get; }
        bool IsSuperUser { get; }
        int GroupAccessLevel { get; }
        bool IsSecurityEnabled(MELRETIXNetSession.SecurityEntity entity);
        bool UserHasSecurityRole(string roleName);
    }

    public class MELRETIXNetSession : IPSFSession
    {
        public enum SecurityEntity { Nominal, Ledger, Account, BankAccounts }

        /// <summary>User who is the super user of the system.</summary>
        internal const string SuperUser = "SUPADMIN";
        private static readonly List<MELRETIXNetSession> Open = new List<MELRETIXNetSession>();

        public MELRETIXNetSystem.AppModes AppMode { get; set; } = ApplicationModes.Accounting;
        public string ServerName { get; private set; } = string.Empty;
        public string ActiveDatabase { get; private set; } = string.Empty;
        public string ActiveCompany { get; private set; } = string.Empty;
        public int ActiveCompanyId { get; private set; }
        public string Company => ActiveCompany;
        public string UserId { get; private set; } = string.Empty;
        public string UserGroup { get; private set; } = string.Empty;
        public string UserTitle { get; private set; } = string.Empty;
        public bool UserIsInAdminGroup { get; private set; }
        public bool IsSuperUser { get; private set; }
        public int GroupAccessLevel { get; private set; }
        public bool IsInitialised { get; private set; }

        /// <summary>Opens the session for a user on a company of a database, as the system database (M_USER, M_USERGROUP,
        /// M_DATABASE, M_DATABASEACCESS) and the company database (M_COMPANY) have them; throws MelretixExceptionBase when
        /// the user, database or company is unknown or the user's group has no access to the company.</summary>
        public void Initialise(string applicationName, string userId, string companyCode, string serverName, string database, int magic, bool flag = false)
        {
            var user = LegacyData.User(serverName, userId);
            if (user == null || !user.Active)
                throw new MelretixExceptionBase($"The user '{userId}' does not exist or is not active.");
            var group = LegacyData.Group(serverName, user.GroupId) ?? throw new MelretixExceptionBase($"The user group of '{user.UserId}' does not exist.");
            var db = LegacyData.Database(serverName, database);
            if (db == null || db.Disabled)
                throw new MelretixExceptionBase($"The database '{database}' does not exist.");
            var company = LegacyData.Company(serverName, db.Name, companyCode) ?? throw new MelretixExceptionBase($"The company '{companyCode}' does not exist in database '{database}'.");
            var access = MELRETIXNetSystem.GetAllowedAccess(serverName, db.Name, applicationName, group.Code, company.Code);
            if (access == MELRETIXNetSystem.PSFALLOWED_ACCESS.MelretixAccessNone)
                throw new MelretixExceptionBase($"The user group '{group.Code}' has no access to company '{company.Code}'.");

            ServerName = serverName ?? string.Empty;
            ActiveDatabase = db.Name;
            ActiveCompany = company.Code;
            ActiveCompanyId = company.Id;
            UserId = user.UserId;
            UserGroup = group.Code;
            UserTitle = user.Title;
            UserIsInAdminGroup = group.Admin;
            IsSuperUser = user.UserId == SuperUser;
            GroupAccessLevel = MELRETIXNetSystem.GetGroupAccessLevel(serverName, db.Name, applicationName, group.Code, company.Code);
            IsInitialised = true;
            // A user counts in the company of its newest session only.
            lock (Open)
            {
                Open.RemoveAll(s => s.UserId == UserId);
                Open.Add(this);
            }
        }

        /// <summary>Security of an entity is on when its numeric parameter (UseNominalSecurity, UseLedgerAccountSecurity) is not 0.</summary>
        public bool IsSecurityEnabled(SecurityEntity entity)
        {
            var parameter = entity == SecurityEntity.Ledger || entity == SecurityEntity.Account
                ? NumericParameters.UseLedgerAccountSecurity
                : NumericParameters.UseNominalSecurity;
            return CUtils.VarAsInt(LegacyStore.GetParameter(this, ActiveDatabase, (int)parameter)) != 0;
        }

        /// <summary>The super user has every role; another user those of its group in M_USERGROUP_ROLES of the session's database.</summary>
        public bool UserHasSecurityRole(string roleName)
        {
            if (IsSuperUser)
                return true;
            return LegacyData.HasRole(ServerName, ActiveDatabase, UserGroup, roleName);
        }

        internal static bool IsCompanyOpen(string database, string company)
        {
            lock (Open)
                return Open.Any(s => s.ActiveDatabase == LegacyData.Upper(database) && s.ActiveCompany == LegacyData.Upper(company));
        }

        public void Dispose()
        {
            lock (Open)
                Open.Remove(this);
        }
    }
}
