/*
 * Builds the composable queries that limit what document and location screens can read for the
 * current session. Each document set is first cut to the session company. Admin group members stop
 * there. Other users keep only detail lines whose nominal code is among the nominals
 * RestrictedNominals returns for an ad hoc query, and only documents that one of those lines
 * points at. The header methods project those document queries into DocumentHeader. The location
 * methods keep shared and company-owned rows, join account index values for filtering, and then
 * order and page the result. Nothing runs until a caller enumerates the result, so each chain
 * becomes one database statement.
 */
using System.Linq;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Headers;

namespace Braremex.Application.Services {
    /// <summary>
    /// Restrictions the document and location services use: the no-filter forms view with ad hoc
    /// security, documents are limited to the session company and to those with a detail line on a
    /// nominal the user may view, locations to the session company.
    /// </summary>
    public abstract partial class DataItemSecurityBaseService<TEntityImplementation, TFieldIndices, TBusinessObject> {
        /// <summary>
        /// The parameterless forms pass SecurityFilters.AdHocQuery to the overloads that take a
        /// filter.
        /// </summary>
        public IQueryable<Ledger> RestrictedLedgers() {
            return RestrictedLedgers(SecurityFilters.AdHocQuery);
        }

        public IQueryable<CoreAccount> RestrictedAccounts() {
            return RestrictedAccounts(SecurityFilters.AdHocQuery);
        }

        public IQueryable<AccountingDetailLine> RestrictedAccountingDetailLines() {
            // The company filter is applied before the admin shortcut, so admin users also see
            // only the session company's lines. Admins just skip the nominal check.
            var lines = DataContext.AccountingDetailLines.AsQueryable().Where(d => d.CompanyCode == MelretixNetSession.Company);
            if (MelretixNetSession.UserIsInAdminGroup) return lines;

            // nominalCodes stays an IQueryable, so Contains becomes a subquery in the same SQL
            // statement rather than a list loaded into memory first.
            var nominalCodes = RestrictedNominals(SecurityFilters.AdHocQuery).Select(n => n.Code);
            return lines.Where(d => nominalCodes.Contains(d.NominalCode));
        }

        public IQueryable<AccountingDocument> RestrictedAccountingDocuments() {
            var documents = DataContext.AccountingDocuments.AsQueryable().Where(d => d.CompanyCode == MelretixNetSession.Company);
            if (MelretixNetSession.UserIsInAdminGroup) return documents;

            // A document qualifies when at least one permitted line refers to it. A document with
            // no detail lines at all is therefore hidden from non-admin users, while admins still
            // see it.
            var documentIds = RestrictedAccountingDetailLines().Select(d => d.DocumentId);
            return documents.Where(d => documentIds.Contains(d.Id));
        }

        public IQueryable<DocumentHeader> RestrictedAccountingDocumentHeaders() {
            // Because the projection is part of the query, only the listed columns are read.
            // DocumentHeader members not set here keep their default values.
            return RestrictedAccountingDocuments().Select(document => new DocumentHeader {
                Id = document.Id,
                Type = document.Type,
                Number = document.Number,
                DocumentDate = document.DocumentDate,
                InputDate = document.InputDate,
                UserField1 = document.UserField1,
                UserField2 = document.UserField2,
                UserField3 = document.UserField3,
                UserId = document.UserId,
                AuthorisationUserId = document.AuthorisationUserId,
                AuthorisationStatus = document.AuthorisationStatus,
                YearCode = document.YearCode,
                PeriodCode = document.PeriodCode
            });
        }

        public IQueryable<PurchasingDetailLine> RestrictedPurchasingDetailLines() {
            var lines = DataContext.PurchasingDetailLines.AsQueryable().Where(d => d.CompanyCode == MelretixNetSession.Company);
            if (MelretixNetSession.UserIsInAdminGroup) return lines;

            var nominalCodes = RestrictedNominals(SecurityFilters.AdHocQuery).Select(n => n.Code);
            return lines.Where(d => nominalCodes.Contains(d.NominalCode));
        }

        public IQueryable<PurchasingDocument> RestrictedPurchasingDocuments() {
            var documents = DataContext.PurchasingDocuments.AsQueryable().Where(d => d.CompanyCode == MelretixNetSession.Company);
            if (MelretixNetSession.UserIsInAdminGroup) return documents;

            // The purchasing chain follows the same order as the accounting one: company filter,
            // then the admin shortcut, then only documents referenced by a permitted purchasing
            // line.
            var documentIds = RestrictedPurchasingDetailLines().Select(d => d.DocumentId);
            return documents.Where(d => documentIds.Contains(d.Id));
        }

        public IQueryable<DocumentHeader> RestrictedPurchaseDocumentHeaders() {
            // comments is never enumerated on its own. The FirstOrDefault inside the projection
            // becomes a correlated lookup for each document, and it gives null when CommentId
            // matches no comment.
            var comments = DataContext.Comments.AsQueryable();
            return RestrictedPurchasingDocuments().Select(document => new DocumentHeader {
                Id = document.Id,
                Type = document.Type,
                Number = document.Number,
                SourceReference = document.SourceReference,
                AccountCode = document.AccountCode,
                // The members and their order match the header projection of RestrictedPurchaseDocumentHeaders(true),
                // as EF needs when it meets both in one query; the account title is not a column of MP_DOCUMENT.
                AccountTitle = null,
                LocationCode = document.LocationCode,
                DocumentDate = document.DocumentDate,
                InputDate = document.InputDate,
                UserField1 = document.UserField1,
                UserField2 = document.UserField2,
                UserField3 = document.UserField3,
                OrderProcessingStatus = document.OrderProcessingStatus,
                Person = document.Person,
                UserId = document.UserId,
                AuthorisationUserId = document.AuthorisationUserId,
                Amount = document.Amount,
                Comment = comments.FirstOrDefault(c => c.Id == document.CommentId)
            });
        }

        public IQueryable<SalesDetailLine> RestrictedSalesDetailLines() {
            var lines = DataContext.SalesDetailLines.AsQueryable();
            // Admins get every sales line. Other users get only lines whose nominal code is among
            // the permitted nominals.
            if (MelretixNetSession.UserIsInAdminGroup) return lines;

            var nominalCodes = RestrictedNominals(SecurityFilters.AdHocQuery).Select(n => n.Code);
            return lines.Where(d => nominalCodes.Contains(d.NominalCode));
        }

        public IQueryable<PurchaseLocation> RestrictedPurchaseLocations(SecurityFilters securityFilter) {
            // Rows with a null CompanyCode are shared, so they appear for every company alongside
            // the session company's own rows.
            return DataContext.PurchaseLocations.AsQueryable()
                .Where(l => l.CompanyCode == null || l.CompanyCode == MelretixNetSession.Company);
        }

        public IQueryable<SalesLocation> RestrictedSalesLocations() {
            return RestrictedSalesLocations(SecurityFilters.AdHocQuery);
        }

        public IQueryable<SalesLocation> RestrictedSalesLocations(SecurityFilters securityFilter) {
            // The same shared-or-own-company rule as purchase locations applies to sales
            // locations.
            return DataContext.SalesLocations.AsQueryable()
                .Where(l => l.CompanyCode == null || l.CompanyCode == MelretixNetSession.Company);
        }

        /// <summary>
        /// Joins the locations to the index values of their accounts, filters on the flattened
        /// item, then orders and pages the locations, as AccountService does for accounts.
        /// </summary>
        public IQueryable<PurchaseLocation> IndexedLocations(IQueryable<PurchaseLocation> locations, LoadOptions options) {
            // The group join with DefaultIfEmpty is a left outer join. A location with no index
            // row still appears once with a null IndexValue, and a location with several index
            // rows appears once per row.
            var results = from location in locations
                          join index in DataContext.AccountIndices.AsQueryable() on location.AccountCode equals index.AccountCode into indexCheck
                          from index in indexCheck.DefaultIfEmpty()
                          select new IndexedDataItem<PurchaseLocation> { DataItem = location, IndexValue = index.Value };

            // Filtering runs on the joined rows, and GroupBy on DataItem then folds them back to
            // one row per location, so ordering and paging count distinct locations. For example,
            // location L has index values X and Y and the filter asks for IndexValue Y: one row
            // survives and L is returned once. If no row matches, L is dropped.
            return results.ApplyFilter(options).GroupBy(q => q.DataItem).Select(g => g.Key).ApplyOrder(options).ApplyPagination(options);
        }

        public IQueryable<SalesLocation> IndexedLocations(LoadOptions options) {
            // Unlike the purchase form, this form builds its own source set from
            // RestrictedSalesLocations, using the security filter carried in the options.
            var results = from location in RestrictedSalesLocations(options.SecurityFilter)
                          join index in DataContext.AccountIndices.AsQueryable() on location.AccountCode equals index.AccountCode into indexCheck
                          from index in indexCheck.DefaultIfEmpty()
                          select new IndexedDataItem<SalesLocation> { DataItem = location, IndexValue = index.Value };

            return results.ApplyFilter(options).GroupBy(q => q.DataItem).Select(g => g.Key).ApplyOrder(options).ApplyPagination(options);
        }
    }
}
