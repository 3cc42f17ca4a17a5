/*
 * Exposes company operations under the Companies prefix by passing each request straight to an
 * injected companies service and returning its result unchanged. The controller keeps no state
 * besides that service. The constructor refuses a missing service, and the Dispose override
 * releases it when Web API disposes the controller.
 */
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace Braremex.API
{
  [RoutePrefix("Companies")]
  public class SolverenCompaniesController : ApiController
  {
    private readonly ICompaniesService _companiesService;

    public SolverenCompaniesController(ICompaniesService companiesService)
    {
      _companiesService = companiesService ?? throw new ArgumentNullException(nameof(companiesService));
    }

    [HttpGet]
    [Route("DefaultCompany/{database=}/{userId=}")]
    public string UsersDefaultCompany(string database, string userId)
    {
      return _companiesService.DefaultCompany(database, userId);
    }

    [HttpGet]
    [Route("LoadById/{id:int=}")]
    public Company Load(int id)
    {
      return _companiesService.Load(id);
    }

    /// <summary>
    /// GET and POST share the LoadAll route, and the HTTP method picks the overload. The POST
    /// overload reads a LoadCompaniesRequest from the body and passes it on.
    /// </summary>
    [HttpGet]
    [Route("LoadAll")]
    public List<Company> LoadAll()
    {
      return _companiesService.CompanyList();
    }

    [HttpPost]
    [Route("LoadAll")]
    public List<Company> LoadAll(LoadCompaniesRequest request)
    {
      return _companiesService.CompanyList(request);
    }

    /// <summary>
    /// Same split as LoadAll: the POST overload passes load options from the body, and the GET
    /// overload calls the service with none.
    /// </summary>
    [HttpGet]
    [Route("LoadHeaders")]
    public List<GenericHeader> LoadHeaders()
    {
      return _companiesService.LoadHeaders();
    }

    [HttpPost]
    [Route("LoadHeaders")]
    public List<GenericHeader> LoadHeaders(LoadOptions options)
    {
      return _companiesService.LoadHeaders(options);
    }

    [HttpPost]
    [Route("Search")]
    public List<GenericHeader> Search(SearchRequest request)
    {
      return _companiesService.Search(request);
    }

    [HttpGet]
    [Route("Check/{companyCode=}")]
    public CompanyStatus CheckCompany(string companyCode)
    {
      return _companiesService.CheckCompany(companyCode);
    }

    [HttpGet]
    [Route("CheckAccess/{database=}/{companyCode=}/{userId=}")]
    public AllowedAccess GetCompanyAccess(string database, string companyCode, string userId)
    {
      return _companiesService.CompanyAccess(database, companyCode, userId);
    }

    [HttpPost]
    [Route("Add")]
    public void Add(Company company)
    {
      _companiesService.AddCompany(company);
    }

    /// <summary>
    /// Deletion is reached by GET, with the company code taken from the route segment.
    /// </summary>
    [HttpGet]
    [Route("Delete/{companyCode=}")]
    public void Delete(string companyCode)
    {
      _companiesService.DeleteCompany(companyCode);
    }

    /// <summary>
    /// Releases the injected service together with the controller. The null-conditional call runs
    /// even though the constructor already refuses null.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _companiesService?.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
