/*
 * Reads sales commitments for the session's company, either for one account or for one account on
 * one nominal code. Each query starts from the data context's commitments, keeps only the session
 * company and the sales document types, and then narrows by the given codes. Users who are neither
 * in the admin group nor super users get one more filter: only commitments whose nominal Id is
 * among the headers the nominal service loads under the normal and ignore-suspended security
 * flags. Disposing this service also disposes the session, nominal service and data context it was
 * given.
 */
using Braremex.Application.Common.Accounting;
using Braremex.Application.Common.Generics;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Headers;
using MELRETIXNetObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braremex.Application.Services
{
    public class SalesCommitmentService : ISalesCommitmentService, IDisposable
    {
        private readonly IPSFSession _session;
        private readonly INominalService _nominalService;
        private readonly IStandardDataContext _dataContext;
        private readonly Log _log = Log.CreateFor<SalesCommitmentService>();

        public SalesCommitmentService(IPSFSession melretixNetSession,
            INominalService nominalService,
            IStandardDataContext dataContext)
        {
            // Each dependency is required, so a null one fails here rather than at the first
            // query.
            _session = melretixNetSession ?? throw new ArgumentNullException(nameof(melretixNetSession));
            _nominalService = nominalService ?? throw new ArgumentNullException(nameof(nominalService));
            _dataContext = dataContext ?? throw new ArgumentNullException(nameof(dataContext));
        }

        public List<Commitment> CommitmentsForNominalAccount(string nominalCode,
            string accountCode)
        {
            // Null, empty or whitespace-only codes are rejected before any query is built.
            if (string.IsNullOrWhiteSpace(nominalCode))
            {
                throw new EmptyArgumentException(nameof(nominalCode));
            }

            if (string.IsNullOrWhiteSpace(accountCode))
            {
                throw new EmptyArgumentException(nameof(accountCode));
            }

            var commitmentsQuery = _dataContext.Commitments.AsQueryable().Where(c => c.CompanyCode == _session.Company && AppConstants.SalesDocumentTypes.Contains(c.DocumentType));

            commitmentsQuery = commitmentsQuery.Where(c => c.NominalCode == nominalCode && c.AccountCode == accountCode);

            // The filter applies only when both flags are false, so admins and super users see
            // every sales commitment of the company.
            if (!_session.UserIsInAdminGroup && !_session.IsSuperUser)
            {
                // Apply a security filter to the query.
                var nominals = _nominalService.LoadHeaders(new LoadOptions { SecurityFilter = SecurityFilters.IgnoreSuspended | SecurityFilters.Normal });

                // The Ids are held in a list so the query can test each commitment's nominal Id
                // with Contains.
                List<int> nominalIds = nominals.Select(n => n.Id).ToList();

                commitmentsQuery = commitmentsQuery.Where(c => nominalIds.Contains(c.NominalId));
            }

            // Nothing runs against the data context until this call, because every Where above
            // only adds to the query.
            return commitmentsQuery.ToList();
        }

        /// <summary>
        /// Matches the nominal variant but without the nominal code condition, so it returns the
        /// account's commitments across all nominals.
        /// </summary>
        public List<Commitment> CommitmentsForAccount(string accountCode)
        {
            if (string.IsNullOrWhiteSpace(accountCode))
            {
                throw new EmptyArgumentException(nameof(accountCode));
            }

            var commitmentsQuery = _dataContext.Commitments.AsQueryable().Where(c => c.CompanyCode == _session.Company && AppConstants.SalesDocumentTypes.Contains(c.DocumentType));

            commitmentsQuery = commitmentsQuery.Where(c => c.AccountCode == accountCode);

            if (!_session.UserIsInAdminGroup && !_session.IsSuperUser)
            {
                // Apply a security filter to the query.
                var nominals = _nominalService.LoadHeaders(new LoadOptions { SecurityFilter = SecurityFilters.IgnoreSuspended | SecurityFilters.Normal });

                List<int> nominalIds = nominals.Select(n => n.Id).ToList();

                commitmentsQuery = commitmentsQuery.Where(c => nominalIds.Contains(c.NominalId));
            }

            return commitmentsQuery.ToList();
        }

        public void Dispose()
        {
            _log.Verbose("Disposing");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With false nothing is released, because only the disposing branch touches the
        /// dependencies.
        /// </summary>
        private void Dispose(bool disposing)
        {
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
