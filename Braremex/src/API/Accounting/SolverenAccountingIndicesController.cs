/*
 * Exposes indices under Accounting/Indices. GET queries ask whether an index is a closed set,
 * whether a value is valid for it and what title a value has. Other actions load, add, update,
 * validate and delete whole indices. Each action forwards to IIndexService, which is switched to
 * API mode in the constructor and disposed with the controller.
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
    [RoutePrefix("Accounting/Indices")]
    public class SolverenAccountingIndicesController : ApiController
    {
        private readonly IIndexService _indexService;

        public SolverenAccountingIndicesController(IIndexService indexService)
        {
            // Construction fails with ArgumentNullException on a null service; the mode switch
            // follows, so it runs on the stored instance.
            _indexService = indexService ?? throw new ArgumentNullException(nameof(indexService));
            _indexService.ChangeApplicationMode(ApplicationModes.API);
        }

        [HttpGet]
        [Route("IsClosedSet/{indexName=}")]
        public bool IsClosedSet(string indexName)
        {
            return _indexService.IsClosedSet(indexName);
        }

        /// <summary>
        /// ValidateIndexValue returns a bool from the service, unlike the Validate action below,
        /// which checks a whole Index and returns a ValidationResult.
        /// </summary>
        [HttpGet]
        [Route("ValidateIndexValue/{indexName=}/{value=}")]
        public bool ValidateIndexValue(string indexName, string value)
        {
            return _indexService.ValidateIndexValue(indexName, value);
        }

        [HttpGet]
        [Route("ValueTitle/{indexName=}/{value=}")]
        public string ValueTitle(string indexName, string value)
        {
            return _indexService.ValueTitle(indexName, value);
        }

        [HttpGet]
        [Route("LoadAll")]
        public List<Index> LoadAll()
        {
            return _indexService.LoadAll();
        }

        [HttpPost]
        [Route("LoadAll")]
        public List<Index> LoadAll(LoadOptions options)
        {
            return _indexService.LoadAll(options);
        }

        /// <summary>
        /// The LoadByCode route maps onto the Load action, with the index name as the code.
        /// </summary>
        [HttpGet]
        [Route("LoadByCode/{indexName=}")]
        public Index Load(string indexName)
        {
            return _indexService.Load(indexName);
        }

        [HttpPost]
        [Route("Add")]
        public async Task<Index> Add(Index index)
        {
            return await _indexService.Add(index);
        }

        [HttpPost]
        [Route("Update")]
        public async Task<Index> Update(Index index)
        {
            return await _indexService.Update(index);
        }

        [HttpPost]
        [Route("Validate")]
        public async Task<ValidationResult> Validate(Index index)
        {
            return await _indexService.Validate(index);
        }

        /// <summary>
        /// Deletion is a GET keyed by index name with no return value.
        /// </summary>
        [HttpGet]
        [Route("Delete/{indexName=}")]
        public void Delete(string indexName)
        {
            _indexService.Delete(indexName);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _indexService?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
