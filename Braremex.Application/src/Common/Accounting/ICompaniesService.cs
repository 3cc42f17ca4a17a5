/*
 * Provides company operations through IDisposable instead of IBusinessObjectServiceBase, so
 * whoever obtains an instance should dispose it when finished. Default company lookups take a
 * database name and a user id, optionally with a preferred company. Company listings come either
 * as full Company objects, optionally filtered by a LoadCompaniesRequest, or as GenericHeader
 * rows.
 */
using System;
using System.Collections.Generic;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of CompaniesService: company operations delegate to the system business object for the
    /// current session's server.
    /// </summary>
    public interface ICompaniesService : IDisposable
    {
        string DefaultCompany(string database, string userId);
        string DefaultCompany(string database, string userId, string preferredCompany);
        Company Load(int id);
        List<Company> CompanyList();
        List<Company> CompanyList(LoadCompaniesRequest request);
        List<GenericHeader> LoadHeaders();
        List<GenericHeader> LoadHeaders(LoadOptions options);
        List<GenericHeader> Search(SearchRequest request);
        CompanyStatus CheckCompany(string companyCode);
        /// <summary>
        /// Access is resolved from the database, company and user group together.
        /// </summary>
        AllowedAccess CompanyAccess(string database, string company, string userGroup);
        void AddCompany(Company company);
        void DeleteCompany(string companyCode);
    }
}
