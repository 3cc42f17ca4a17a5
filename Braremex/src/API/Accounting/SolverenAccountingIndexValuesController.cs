/*
 * Exposes the values of an index under Accounting/IndexValues, where each single value is
 * addressed by an index code plus a value code in the URL. Reads, searches, add, update, validate
 * and delete all go straight to IIndexValueService. The constructor sets that service to API mode
 * and Dispose releases it.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using System.Collections.Generic;

namespace Braremex.API.Accounting
{
    [RoutePrefix("Accounting/IndexValues")]
    public class SolverenAccountingIndexValuesController : ApiController
    {
        private readonly IIndexValueService _indexValueService;

        public SolverenAccountingIndexValuesController(IIndexValueService indexValueService)
        {
            // A null service throws before ChangeApplicationMode is called on the stored field.
            _indexValueService = indexValueService ?? throw new ArgumentNullException(nameof(indexValueService));
            _indexValueService.ChangeApplicationMode(ApplicationModes.API);
        }

        /// <summary>
        /// LoadAll returns full IndexValue objects for one index, whereas LoadHeaders and Search
        /// return IndexValueHeader summaries.
        /// </summary>
        [HttpGet]
        [Route("LoadAll/{indexCode=}")]
        public List<IndexValue> LoadAll(string indexCode)
        {
            return _indexValueService.LoadAll(indexCode);
        }

        [HttpGet]
        [Route("Load/{indexCode=}/{valueCode=}")]
        public IndexValue Load(string indexCode, string valueCode)
        {
            return _indexValueService.Load(indexCode, valueCode);
        }

        /// <summary>
        /// Delete is a GET keyed by both codes and returns nothing, so a failure shows only as an
        /// exception from the service.
        /// </summary>
        [HttpGet]
        [Route("Delete/{indexCode=}/{valueCode=}")]
        public void Delete(string indexCode, string valueCode)
        {
            _indexValueService.Delete(indexCode, valueCode);
        }

        [HttpGet]
        [Route("LoadHeaders")]
        public List<IndexValueHeader> LoadHeaders()
        {
            return _indexValueService.LoadHeaders();
        }

        /// <summary>
        /// The POST LoadHeaders shares its route with the GET above and is chosen by verb, with
        /// LoadOptions read from the body.
        /// </summary>
        [HttpPost]
        [Route("LoadHeaders")]
        public List<IndexValueHeader> LoadHeaders(LoadOptions options)
        {
            return _indexValueService.LoadHeaders(options);
        }

        [HttpPost]
        [Route("Search")]
        public List<IndexValueHeader> Search(SearchRequest request)
        {
            return _indexValueService.Search(request);
        }

        /// <summary>
        /// Add, Update and Validate await the service and return its result as the response.
        /// </summary>
        [HttpPost]
        [Route("Add")]
        public async Task<IndexValue> Add(IndexValue indexValue)
        {
            return await _indexValueService.Add(indexValue);
        }

        [HttpPost]
        [Route("Update")]
        public async Task<IndexValue> Update(IndexValue indexValue)
        {
            return await _indexValueService.Update(indexValue);
        }

        [HttpPost]
        [Route("Validate")]
        public async Task<ValidationResult> Validate(IndexValue indexValue)
        {
            return await _indexValueService.Validate(indexValue);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _indexValueService?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
