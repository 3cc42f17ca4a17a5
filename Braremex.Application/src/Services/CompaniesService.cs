/*
 * Manages companies through the system business object. Each call passes the session's server name
 * and, when no database is given, the session's active database. Company lists come back as a
 * DataSet whose first table is mapped to Company objects; LoadHeaders and Search build on that
 * list, and Search filters it in memory. Load by ID is the only read that uses the data context.
 * Adding and deleting companies also go through the business object, and deleting the session's
 * active company is refused. Dispose releases the injected session and data context.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Braremex.Application.Common.Accounting;
using Braremex.Application.Common.Generics;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;
using Braremex.Domain.ExtentionMethods;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using MELRETIXNetObjects;

namespace Braremex.Application.Services
{
    public class CompaniesService : ICompaniesService
    {
        private readonly IPSFSession _session;
        private readonly IPSFNetSystem _businessObject;
        private readonly IStandardDataContext _dataContext;

        public CompaniesService(IPSFSession session, IPSFNetSystem businessObject, IStandardDataContext dataContext)
        {
            _session = session ?? throw new ArgumentNullException(nameof(session));
            _businessObject = businessObject ?? throw new ArgumentNullException(nameof(businessObject));
            _dataContext = dataContext ?? throw new ArgumentNullException(nameof(dataContext));
        }

        /// <summary>
        /// A new logger is created on every read of this property. It is tagged with the
        /// SystemService type.
        /// </summary>
        private Braremex.Common.Log Log => Braremex.Common.Log.CreateFor<SystemService>();

        public string DefaultCompany(string database, string userId)
        {
            if (string.IsNullOrWhiteSpace(database)) { throw new EmptyArgumentException("database"); }
            if (string.IsNullOrWhiteSpace(userId)) { throw new EmptyArgumentException("userId"); }

            // An empty string stands in for the preferred company that the other overload passes.
            return _businessObject.GetUsersDefaultCompany(_session.ServerName, database, AppConstants.MelretixApplicationName, userId, string.Empty);
        }

        public string DefaultCompany(string database, string userId, string preferredCompany)
        {
            if (string.IsNullOrWhiteSpace(database)) { throw new EmptyArgumentException("database"); }
            if (string.IsNullOrWhiteSpace(userId)) { throw new EmptyArgumentException("userId"); }
            if (string.IsNullOrWhiteSpace(preferredCompany)) { throw new EmptyArgumentException("preferredCompany"); }

            return _businessObject.GetUsersDefaultCompany(_session.ServerName, database, AppConstants.MelretixApplicationName, userId, preferredCompany);
        }

        public Company Load(int id)
        {
            Log.Debug($"Loading company with ID '{id}'...");

            // FirstOrDefault returns the first company with this ID. When there is none,
            // FrameworkException is thrown with the ID in its message.
            var company = _dataContext.Companies.AsQueryable().FirstOrDefault(x => x.Id == id);
            if (company == null)
            {
                var message = $"Unable to locate the company with ID '{id}'.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            return company;
        }

        public List<GenericHeader> LoadHeaders()
        {
            // Headers get only Code and Title from the company list; Id keeps its default value.
            return CompanyList().Select(c => new GenericHeader { Code = c.Code, Title = c.Title }).ToList();
        }

        public List<GenericHeader> LoadHeaders(LoadOptions options)
        {
            if (options == null) { throw new ArgumentNullException(nameof(options)); }

            return LoadHeaders();
        }

        public List<GenericHeader> Search(SearchRequest request)
        {
            if (request == null) { throw new ArgumentNullException(nameof(request)); }

            // The full company list is loaded on every search and then filtered in memory.
            // string.Contains is ordinal, so the term "ab" does not match the code "AB".
            var headers = LoadHeaders();
            if (string.IsNullOrWhiteSpace(request.SearchTerm) == false)
            {
                if (request.CodeOnly)
                {
                    headers = headers.Where(h => h.Code.Contains(request.SearchTerm)).ToList();
                }
                else
                {
                    headers = headers.Where(h => h.Code.Contains(request.SearchTerm) || h.Title.Contains(request.SearchTerm)).ToList();
                }
            }

            return headers;
        }

        public List<Company> CompanyList()
        {
            return CompanyList(new LoadCompaniesRequest());
        }

        public List<Company> CompanyList(LoadCompaniesRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            Log.Debug("Loading all companies");

            // A blank database falls back to the session's active database. A blank or null user
            // group is sent as an empty string.
            var database = string.IsNullOrWhiteSpace(request.Database) ? _session.ActiveDatabase : request.Database;
            var userGroup = string.IsNullOrWhiteSpace(request.UserGroup) ? string.Empty : request.UserGroup;

            var companyDataSet = _businessObject.CompanyList(_session.ServerName, database, AppConstants.MelretixApplicationName, userGroup);

            // A null DataSet, or one with no tables, is an error. A first table with no rows gives
            // an empty list.
            if (companyDataSet == null ||
                companyDataSet.Tables.Count == 0)
            {
                throw new FrameworkException("Failed to load companies");
            }

            // Each row of the first table becomes one Company, with column CODE mapped to Code and
            // column DESCRIPTION mapped to Title.
            return companyDataSet.Tables[0].ToList(row => new Company
            {
                Code = row.Field<string>("CODE"),
                Title = row.Field<string>("DESCRIPTION")
            });
        }

        public CompanyStatus CheckCompany(string companyCode)
        {
            if (string.IsNullOrWhiteSpace(companyCode)) { throw new EmptyArgumentException("companyCode"); }

            // The check always runs against the session's active database.
            return _businessObject.CheckCompany(_session.ServerName, _session.ActiveDatabase, companyCode);
        }

        public AllowedAccess CompanyAccess(string database, string company, string userGroup)
        {
            if (string.IsNullOrWhiteSpace(database)) throw new EmptyArgumentException("database");
            if (string.IsNullOrWhiteSpace(company)) throw new EmptyArgumentException("company");
            if (string.IsNullOrWhiteSpace(userGroup)) throw new EmptyArgumentException("userGroup");

            return _businessObject.GetAllowedAccess(_session.ServerName, database, AppConstants.MelretixApplicationName, userGroup, company);
        }

        public void AddCompany(Company company)
        {
            if (company == null) throw new ArgumentNullException(nameof(company));
            if (string.IsNullOrWhiteSpace(company.Code)) throw new EmptyArgumentException(nameof(company.Code));
            if (string.IsNullOrWhiteSpace(company.Title)) throw new EmptyArgumentException(nameof(company.Title));

            // The company is added to the session's active database; AppConstants.Magic2 is passed
            // as it stands.
            _businessObject.AddCompany(_session.ServerName, _session.ActiveDatabase, company.Code, company.Title, AppConstants.Magic2);
        }

        public void DeleteCompany(string companyCode)
        {
            if (string.IsNullOrWhiteSpace(companyCode)) throw new EmptyArgumentException(nameof(companyCode));

            // Equals is an ordinal, case-sensitive comparison against the session's active company
            // code.
            if (companyCode.Equals(_session.ActiveCompany))
            {
                throw new FrameworkException("Unable to delete the active company");
            }

            _businessObject.DeleteCompany(_session.ServerName, _session.ActiveDatabase, companyCode, AppConstants.Magic2);
        }

        #region Dispose

        /// <summary>
        /// Releases the owned resources and then suppresses finalization for this instance.
        /// </summary>
        public void Dispose()
        {
            Log.Verbose("Disposing");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // When disposing is true, the injected session and data context are disposed in that
            // order; the null-conditional calls skip any that are null.
            if (disposing)
            {
                Log.Verbose("Disposing session");
                _session?.Dispose();

                Log.Verbose("Disposing data context");
                _dataContext?.Dispose();
            }
        }

        #endregion
    }
}
