using System.Collections.Generic;
using Braremex.Common;
using Braremex.Application.Common.Accounting;
using Braremex.Application.Common.Generics;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Headers;
using MELRETIXNetObjects;
using System;
using System.Linq;
using Braremex.Data.Common;

namespace Braremex.Application.Services
{
    /// <summary>
    /// Provides a service for managing purchasing commitments.
    /// </summary>
    public class PurchasingCommitmentService : IPurchasingCommitmentService
    {
        /// <summary>
        /// Private members.
        /// </summary>
        private readonly IPSFSession _session;
        private readonly INominalService _nominalService;
        private readonly IStandardDataContext _dataContext;
        private readonly ISqlExecutor _sqlExecutor;
        private readonly Log _log = Log.CreateFor<PurchasingCommitmentService>();

        /// <summary>
        /// Instantiates a new purchasing commitment service.
        /// </summary>
        /// <param name="melretixNetSession">A MELRETIX.NET session.</param>
        /// <param name="nominalService">A nominal ledger service</param>
        /// <param name="dataContext">A data context.</param>
        /// <param name="sqlExecutor">An SQL executor.</param>
        public PurchasingCommitmentService(
            IPSFSession melretixNetSession,
            INominalService nominalService,
            IStandardDataContext dataContext,
            ISqlExecutor sqlExecutor)
        {
            // Every dependency is required; a null one fails here at construction rather than at
            // first use.
            _session = melretixNetSession ?? throw new ArgumentNullException("melretixNetSession");
            _nominalService = nominalService ?? throw new ArgumentNullException("nominalService");
            _dataContext = dataContext ?? throw new ArgumentNullException("dataContext");
            _sqlExecutor = sqlExecutor ?? throw new ArgumentNullException("sqlExecutor");
        }

        /// <summary>
        /// Gets a list of unfulfilled commitments (order lines) that have been made to a specific nominal/account
        /// combination by the Purchasing ledger.
        /// </summary>
        /// <param name="nominalCode">Nominal code.</param>
        /// <param name="accountCode">Account code.</param>
        /// <returns>A list of commitments (order lines).</returns>
        public List<Commitment> CommitmentsForNominalAccount(string nominalCode, string accountCode)
        {
            if (string.IsNullOrWhiteSpace(nominalCode))
            {
                throw new EmptyArgumentException("nominalCode");
            }
            if (string.IsNullOrWhiteSpace(accountCode))
            {
                throw new EmptyArgumentException("accountCode");
            }
            // Rows are limited to the session's company and purchasing document types before the
            // nominal and account match, so other ledgers' commitments never appear.
            var query = _dataContext.Commitments
                .AsQueryable()
                .Where(c => c.CompanyCode == _session.Company
                    && AppConstants.PurchasingDocumentTypes.Contains(c.DocumentType))
                .Where(c => c.NominalCode == nominalCode && c.AccountCode == accountCode);
            // Admins and super users see every commitment; other users only see those on nominals
            // they may change.
            if (!_session.UserIsInAdminGroup && !_session.IsSuperUser)
            {
                // The allowed nominal ids are loaded into memory first, and Contains on that list
                // becomes an IN clause. An empty list returns no commitments.
                var nominalIds = _nominalService
                    .LoadHeaders(new LoadOptions { SecurityFilter = SecurityFilters.ChangeOnly })
                    .Select(n => n.Id).ToList();
                query = query.Where(c => nominalIds.Contains(c.NominalId));
            }
            return query.ToList();
        }

        /// <summary>
        /// Gets a list of unfulfilled commitments (order lines) that have been made to a specific account
        /// by the Purchasing ledger.
        /// </summary>
        /// <param name="accountCode">Account code.</param>
        /// <returns>A list of commitments (order lines).</returns>
        public List<Commitment> CommitmentsForAccount(string accountCode)
        {
            if (string.IsNullOrWhiteSpace(accountCode))
            {
                throw new EmptyArgumentException("accountCode");
            }
            // Same filters as the nominal/account query, but without the nominal code, so one
            // account's commitments across all nominals are returned.
            var query = _dataContext.Commitments
                .AsQueryable()
                .Where(c => c.CompanyCode == _session.Company
                    && AppConstants.PurchasingDocumentTypes.Contains(c.DocumentType))
                .Where(c => c.AccountCode == accountCode);
            // The same rights filter applies here: non-admin users only see lines on nominals they
            // may change.
            if (!_session.UserIsInAdminGroup && !_session.IsSuperUser)
            {
                var nominalIds = _nominalService
                    .LoadHeaders(new LoadOptions { SecurityFilter = SecurityFilters.ChangeOnly })
                    .Select(n => n.Id).ToList();
                query = query.Where(c => nominalIds.Contains(c.NominalId));
            }
            return query.ToList();
        }

        /// <summary>
        /// Rebuilds the commitments for the current company.
        /// </summary>
        public void RebuildCommitments()
        {
            _log.Debug("Rebuilding commitments");
            // Only admins and super users may rebuild; everyone else gets an exception before any
            // SQL runs.
            if (!_session.UserIsInAdminGroup && !_session.IsSuperUser)
            {
                throw new FrameworkException("This functionality is only available for admins and super users");
            }
            var sql = "PSO_REBUILD_PURCHASING_COMMITMENTS";
            // The rebuild runs as one stored procedure with a 30-second command timeout, so a
            // longer run fails with a timeout.
            _sqlExecutor.CommandTimeout = 30;
            _sqlExecutor.ExecuteQuery(sql);
        }

        /// <summary>
        /// Disposes resources being used.
        /// </summary>
        public void Dispose()
        {
            _log.Verbose("Disposing");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs disposal of resources being used.
        /// </summary>
        /// <param name="disposing">Indicates whether or not to dispose.</param>
        private void Dispose(bool disposing)
        {
            // Disposes the session, nominal service and data context passed to the constructor, so
            // they must not be used elsewhere after this service is disposed.
            if (disposing)
            {
                _log.Verbose("Disposing nominal service");
                _nominalService?.Dispose();
                _log.Verbose("Disposing session");
                _session?.Dispose();
                _log.Verbose("Disposing data context");
                _dataContext?.Dispose();
            }
        }
    }
}
