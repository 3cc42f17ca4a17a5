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

        /// <summary>Opens the session for a user on a company of a database; throws MelretixExceptionBase when the
        /// user, database or company is unknown or the user's group has no access to the company.</summary>
        public void Initialise(string applicationName, string userId, string companyCode, string serverName, string database, int magic, bool flag = false)
        {
            lock (LegacyData.Sync)
            {
                var user = LegacyData.User(userId);
                if (user == null || !user.Active)
                    throw new MelretixExceptionBase($"The user '{userId}' does not exist or is not active.");
                var group = LegacyData.Group(user.Group) ?? throw new MelretixExceptionBase($"The user group '{user.Group}' does not exist.");
                if (LegacyData.Database(database) == null)
                    throw new MelretixExceptionBase($"The database '{database}' does not exist.");
                var company = LegacyData.Company(database, companyCode) ?? throw new MelretixExceptionBase($"The company '{companyCode}' does not exist in database '{database}'.");
                var access = MELRETIXNetSystem.GetAllowedAccess(serverName, database, applicationName, group.Code, company.Code);
                if (access == MELRETIXNetSystem.PSFALLOWED_ACCESS.MelretixAccessNone)
                    throw new MelretixExceptionBase($"The user group '{group.Code}' has no access to company '{company.Code}'.");

                ServerName = serverName ?? string.Empty;
                ActiveDatabase = LegacyData.Upper(database);
                ActiveCompany = company.Code;
                ActiveCompanyId = company.Id;
                UserId = user.UserId;
                UserGroup = group.Code;
                UserTitle = user.Title;
                UserIsInAdminGroup = group.Admin;
                IsSuperUser = user.UserId == SuperUser;
                GroupAccessLevel = (int)(AllowedAccess)access;
                IsInitialised = true;
                lock (Open)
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

        public bool UserHasSecurityRole(string roleName)
        {
            if (IsSuperUser)
                return true;
            lock (LegacyData.Sync)
                return LegacyData.RolesOf(ActiveDatabase, UserGroup).Contains(roleName ?? string.Empty);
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
