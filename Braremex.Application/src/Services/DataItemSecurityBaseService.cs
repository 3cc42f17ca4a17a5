/*
 * Builds filtered queries that limit which accounting document types, distribution document types,
 * nominals, ledgers, core accounts, purchase document headers and sales documents the current
 * session user may query or post to. Most methods start from a data context set, return it
 * unfiltered when the session user is in the admin group, and otherwise add Where and Join
 * clauses. Those clauses use session values (user group, company, group access level, superuser
 * flag, per-entity security switch) and the user group role rows. The queries are deferred, so
 * nothing runs until the caller enumerates. RestrictedAccounts composes RestrictedLedgers, and the
 * purchase header and sales document methods build on RestrictedPurchaseDocumentHeaders() and
 * RestrictedSalesDetailLines.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Constants;
using Braremex.Domain.Headers;
using MELRETIXNetObjects;
using Serilog;

namespace Braremex.Application.Services {
    public abstract partial class DataItemSecurityBaseService<TEntityImplementation, TFieldIndices, TBusinessObject> :
        NetDataItemServiceBase<TEntityImplementation, TFieldIndices, TBusinessObject>
        where TEntityImplementation : class, new()
        where TFieldIndices : struct
        where TBusinessObject : class, IPSFBO_Base {
        /// <summary>
        /// Used only to read the company document security switch, and disposed together with this
        /// service.
        /// </summary>
        private readonly IParameterService _parameterService;

        protected DataItemSecurityBaseService(IPSFSession melretixNetSession, TBusinessObject businessObject,
            IParameterService parameterService, Data.Common.IStandardDataContext dataContext) : base(melretixNetSession,
            businessObject, dataContext) {
            // Failing fast here means RestrictedAccountingDocumentTypes never has to deal with a
            // missing parameter service.
            _parameterService = parameterService ?? throw new ArgumentNullException(nameof(parameterService));
        }

        /// <summary>
        ///     Returns an queryable collection of the accounting document types which
        ///     match the allowable accounting document types for the current company
        /// </summary>
        public IQueryable<AccountingDocumentType> RestrictedAccountingDocumentTypes(
            SecurityFilters securityFilter) {
            var accountingDocumentTypes = DataContext.AccountingDocumentTypes.AsQueryable();
            // Admin group users get every document type, and the parameter lookup below is
            // skipped.
            if (MelretixNetSession.UserIsInAdminGroup) return accountingDocumentTypes;

            // A value of 1 selects the per-group document security table and 0 selects the access
            // level rule. Any other value falls through both branches, so all types are returned
            // unfiltered.
            var useCompanyDocumentSecurity =
                _parameterService.GetNumericParameter(NumericParameters.UseCompanyDocumentSecurity,
                    MelretixNetSession.ActiveDatabase);
            if (useCompanyDocumentSecurity == 1) {
                // Grouping by DocumentType and taking the key yields distinct type codes. A
                // company row and a null-company row for the same type therefore produce one key:
                // rows (group G, company C1, INV) and (G, null, INV) give a single INV. Without
                // this, the join below would repeat the INV document type.
                var allowablesQ = DataContext.DocumentSecurity.AsQueryable().Where(s => s.UserGroup == MelretixNetSession.UserGroup
                    // either the company code matches or the security record has a null company code
                    // because null behaves like * in the system
                                               && (s.CompanyCode == MelretixNetSession.Company || s.CompanyCode == null))
                    .GroupBy(s => s.DocumentType).Select(g => g.Key);

                // The inner join keeps only types whose Code is in the allowed set. In this branch
                // securityFilter is not consulted, so the input-allowed flag is not applied.
                accountingDocumentTypes = accountingDocumentTypes.Join(allowablesQ,
                    documentType => documentType.Code,
                    security => security,
                    (documentType, security) => documentType);
            } else if (useCompanyDocumentSecurity == 0) {
                // A type with AccessLevel 5 stays visible to a group whose access level is 5 or
                // higher. A group at level 3 loses it.
                accountingDocumentTypes =
                    accountingDocumentTypes.Where(d => d.AccessLevel <= MelretixNetSession.GroupAccessLevel);

                // Posting additionally requires the type to accept input.
                if (securityFilter == SecurityFilters.DocumentPosting)
                    accountingDocumentTypes = accountingDocumentTypes.Where(document => document.InputAllowedBacking == "Y");
            }

            return accountingDocumentTypes;
        }

        /// <summary>
        /// There is no admin or session check here: every user gets exactly the types whose code is
        /// in the purchasing list.
        /// </summary>
        public IQueryable<DistributionDocumentType> RestrictedPurchasingDocumentTypes() {
            return DataContext.DistributionDocumentTypes.AsQueryable()
                .Where(t => AppConstants.PurchasingDocumentTypes.Contains(t.Code));
        }

        /// <summary>
        /// As with purchasing types, the result depends only on the fixed sales code list, not on
        /// the user.
        /// </summary>
        public IQueryable<DistributionDocumentType> RestrictedSalesDocumentTypes() {
            return DataContext.DistributionDocumentTypes.AsQueryable()
                .Where(t => AppConstants.SalesDocumentTypes.Contains(t.Code));
        }

        public IQueryable<Nominal> RestrictedNominals(SecurityFilters securityFilter) {
            // Nominals are scoped to the session company before the admin check, so even admin
            // users only see their own company's nominals.
            var nominals = DataContext.Nominals.AsQueryable().Where(n => n.CompanyCode == MelretixNetSession.Company);
            if (MelretixNetSession.UserIsInAdminGroup) return nominals;

            // The role query stays deferred and is embedded in the Any subqueries below. A role
            // name passes when any role row for the user's group has that Name.
            var securityRoles = DataContext.UserGroupRoles.AsQueryable().Where(r => r.UserGroup == MelretixNetSession.UserGroup);
            var isSecurityEnabled = MelretixNetSession.IsSecurityEnabled(MELRETIXNetSession.SecurityEntity.Nominal);

            //add security from SYFILNOM.UserGroupRoles - view rights
            if (isSecurityEnabled && securityFilter == SecurityFilters.AdHocQuery) {
                // Ad hoc queries only check the view role. A non-superuser sees a nominal whose
                // RoleView is null or one of the group's roles. A superuser sees it unless
                // RoleView equals NoAccessRole. For example, RoleView "FIN" is visible to a
                // superuser even without the role.
                nominals = !MelretixNetSession.IsSuperUser
                    ? nominals.Where(x => x.RoleView == null
                                          || securityRoles.Any(s => s.Name == x.RoleView))
                    : nominals.Where(x => x.RoleView == null || x.RoleView != AppConstants.NoAccessRole);
            } else if (isSecurityEnabled && securityFilter == SecurityFilters.IssueQuery) {
                //security doesn't apply to superuser unless that's what was specifically chosen when adding the user to the security role
                //for AdHoc queries you can query anything, for Issue Queries you are restricted by your role like everywhere else
                nominals = !MelretixNetSession.IsSuperUser
                    ? nominals.Where(x => (x.RoleView == null
                                           || securityRoles.Any(s => s.Name == x.RoleView))
                                          && (x.RoleModify == null
                                              || securityRoles.Any(s => s.Name == x.RoleModify)))
                    : nominals.Where(x => (x.RoleView == null || x.RoleView != AppConstants.NoAccessRole)
                                          && (x.RoleModify == null || x.RoleModify != AppConstants.NoAccessRole));
            } else if (securityFilter == SecurityFilters.DocumentPosting) {
                // For posting, the access level and input-allowed checks apply whether or not
                // nominal security is enabled. With security off, or for any other filter value,
                // only the company scope and these checks restrict the result.
                nominals = nominals.Where(x => x.AccessLevel <= MelretixNetSession.GroupAccessLevel
                    && x.InputAllowedBacking == "Y");
                // Without role security the posting restriction stops here.
                if (!isSecurityEnabled) return nominals;
                // The post role is checked like the view role: it must be null or held by the
                // group, or for a superuser merely not NoAccessRole.
                nominals = !MelretixNetSession.IsSuperUser
                    ? nominals.Where(x => x.RolePost == null
                                          || securityRoles.Any(s => s.Name == x.RolePost))
                    : nominals.Where(x => x.RolePost == null || x.RolePost != AppConstants.NoAccessRole);
            }

            return nominals;
        }

        public IQueryable<Ledger> RestrictedLedgers(SecurityFilters securityFilter) {
            // Unlike nominals, ledgers are not scoped to the session company.
            var ledgers = DataContext.Ledgers.AsQueryable();
            if (MelretixNetSession.UserIsInAdminGroup) return ledgers;

            var securityRoles = DataContext.UserGroupRoles.AsQueryable().Where(r => r.UserGroup == MelretixNetSession.UserGroup);
            // Ledger security is switched separately from nominal and account security, so the
            // role clauses below can be off for ledgers and on for accounts.
            var isSecurityEnabled = MelretixNetSession.IsSecurityEnabled(MELRETIXNetSession.SecurityEntity.Ledger);

            //add security from SYFILLED.UserGroupRoles - view rights
            if (isSecurityEnabled && securityFilter == SecurityFilters.AdHocQuery) {
                // Issue queries add the modify role to the view role check, and both must pass. Ad
                // hoc queries check only the view role.
                ledgers = !MelretixNetSession.IsSuperUser
                    ? ledgers.Where(x => x.RoleView == null
                                         || securityRoles.Any(s => s.Name == x.RoleView))
                    : ledgers.Where(x => x.RoleView == null || x.RoleView != AppConstants.NoAccessRole);
            } else if (isSecurityEnabled && securityFilter == SecurityFilters.IssueQuery) {
                //security doesn't apply to superuser unless that's what was specifically chosen when adding the user to the security role
                //for AdHoc queries you can query anything, for Issue Queries you are restricted by your role like everywhere else
                ledgers = !MelretixNetSession.IsSuperUser
                    ? ledgers.Where(x => (x.RoleView == null
                                          || securityRoles.Any(s => s.Name == x.RoleView))
                                         && (x.RoleModify == null
                                             || securityRoles.Any(s => s.Name == x.RoleModify)))
                    : ledgers.Where(x => (x.RoleView == null || x.RoleView != AppConstants.NoAccessRole)
                                         && (x.RoleModify == null || x.RoleModify != AppConstants.NoAccessRole));
            } else if (securityFilter == SecurityFilters.DocumentPosting) {
                // The access level and input-allowed checks for posting apply even when ledger
                // role security is off.
                ledgers = ledgers.Where(x => x.AccessLevel <= MelretixNetSession.GroupAccessLevel
                                             && x.InputAllowedBacking == "Y");
                if (!isSecurityEnabled) return ledgers;
                // Superusers are only excluded from ledgers explicitly marked with NoAccessRole.
                ledgers = !MelretixNetSession.IsSuperUser
                    ? ledgers.Where(x => x.RolePost == null
                                         || securityRoles.Any(s => s.Name == x.RolePost))
                    : ledgers.Where(x => x.RolePost == null || x.RolePost != AppConstants.NoAccessRole);
            }

            return ledgers;
        }

        public IQueryable<CoreAccount> RestrictedAccounts(SecurityFilters securityFilter) {
            var accounts = DataContext.CoreAccounts.AsQueryable();
            // Admin group users return here, before the ledger join at the end, so they get every
            // core account.
            if (MelretixNetSession.UserIsInAdminGroup) return accounts;

            var securityRoles = DataContext.UserGroupRoles.AsQueryable().Where(r => r.UserGroup == MelretixNetSession.UserGroup);
            // The account security switch only controls the role clauses. The ledger join at the
            // end still applies ledger security.
            var isSecurityEnabled = MelretixNetSession.IsSecurityEnabled(MELRETIXNetSession.SecurityEntity.Account);

            //add security from SYFILCRA.UserGroupRoles - view rights
            if (isSecurityEnabled && securityFilter == SecurityFilters.AdHocQuery) {
                accounts = !MelretixNetSession.IsSuperUser
                    ? accounts.Where(x => x.RoleView == null
                                          || securityRoles.Any(s => s.Name == x.RoleView))
                    : accounts.Where(x => x.RoleView == null || x.RoleView != AppConstants.NoAccessRole);
            } else if (isSecurityEnabled && securityFilter == SecurityFilters.IssueQuery) {
                //security doesn't apply to superuser unless that's what was specifically chosen when adding the user to the security role
                //for AdHoc queries you can query anything, for Issue Queries you are restricted by your role like everywhere else
                accounts = !MelretixNetSession.IsSuperUser
                    ? accounts.Where(x => (x.RoleView == null
                                           || securityRoles.Any(s => s.Name == x.RoleView))
                                          && (x.RoleModify == null
                                              || securityRoles.Any(s => s.Name == x.RoleModify)))
                    : accounts.Where(x => (x.RoleView == null || x.RoleView != AppConstants.NoAccessRole)
                                          && (x.RoleModify == null || x.RoleModify != AppConstants.NoAccessRole));
            } else if (securityFilter == SecurityFilters.DocumentPosting) {
                // Posting requires the account's access level within the group's level and input
                // allowed, regardless of the security switch.
                accounts = accounts.Where(x => x.AccessLevel <= MelretixNetSession.GroupAccessLevel
                    && x.InputAllowedBacking == "Y");
                // A nested block is used instead of an early return because execution must still
                // reach the ledger join below.
                if (isSecurityEnabled)
                {
                    accounts = !MelretixNetSession.IsSuperUser
                        ? accounts.Where(x => x.RolePost == null
                                              || securityRoles.Any(s => s.Name == x.RolePost))
                        : accounts.Where(x => x.RolePost == null || x.RolePost != AppConstants.NoAccessRole);
                }
            }

            //join with restricted ledgers, always. Even if security is off, you need to be
            //protected if the core account is in a ledger you don't have rights to.
            return accounts.Join(RestrictedLedgers(securityFilter), account => account.LedgerCode,
                ledger => ledger.Code,
                (account, ledger) => account);
        }

        /// <summary>
        /// When withUserFromEvent is false, the base purchase header query is returned unchanged.
        /// </summary>
        public IQueryable<DocumentHeader> RestrictedPurchaseDocumentHeaders(bool withUserFromEvent) {
            var documentHeaders = RestrictedPurchaseDocumentHeaders();
            if (!withUserFromEvent) return documentHeaders;

            // Header-level "ADD" events (detail reference 0) record who created each document.
            // AsNoTracking stops the context tracking them, since they only feed the projection.
            var docEvents = DataContext.PurchasingEvents.AsNoTracking()
                .Where(x => x.DetailReferenceNumber == 0 && x.Type == "ADD");

            // The composite keys must use the same member names and types. That is why Number is
            // cast to int to match DocumentNumber. The inner join drops headers with no ADD event
            // and repeats a header once per matching event. The projection builds new
            // DocumentHeader objects with only the listed fields, taking Person and UserId from
            // the event.
            return documentHeaders.Join(docEvents,
                    document => new { Type = document.Type, Number = (int)document.Number },
                    docEvent => new { Type = docEvent.DocumentType, Number = docEvent.DocumentNumber },
                    (document, docEvent) => new DocumentHeader() {
                        Id = document.Id,
                        Type = document.Type,
                        Number = document.Number,
                        SourceReference = document.SourceReference,
                        AccountCode = document.AccountCode,
                        AccountTitle = document.AccountTitle,
                        LocationCode = document.LocationCode,
                        DocumentDate = document.DocumentDate,
                        InputDate = document.InputDate,
                        UserField1 = document.UserField1,
                        UserField2 = document.UserField2,
                        UserField3 = document.UserField3,
                        OrderProcessingStatus = document.OrderProcessingStatus,
                        Person = docEvent.UserId,
                        UserId = docEvent.UserId,
                        AuthorisationUserId = document.AuthorisationUserId,
                        Amount = document.Amount,
                        Comment = document.Comment
                    });
        }

        /// <summary>
        /// Only admin group users skip the detail-line restriction.
        /// </summary>
        public IQueryable<SalesDocument> RestrictedSalesDocuments() {
            var documents = DataContext.SalesDocuments.AsQueryable();
            if (MelretixNetSession.UserIsInAdminGroup) return documents;

            // The group join collects each document's accessible detail lines, and the document is
            // kept only if at least one exists. A document with three lines, one of them
            // accessible, is kept. A document with no lines at all is dropped.
            return from document in documents
                join details in RestrictedSalesDetailLines()
                    on document.Id equals details.DocumentId into joinedDetails
                where joinedDetails.Any() // No detail lines mean user can't access document. It ignores distributions, cash or payments because those are null
                select document;
        }

        /// <summary>
        /// Managed resources are released only when disposing is true. The base class is disposed
        /// on both paths.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                Log.Verbose("Disposing parameter service");
                _parameterService?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
