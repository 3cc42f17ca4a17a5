/*
 * Routes detail-line requests under the DetailLine prefix to an injected detail-line service and
 * returns its results unchanged. Two GET routes for analysis fields differ only by a trailing
 * integer detailId segment. A three-segment request reaches the overload that forwards the id, and
 * a two-segment request reaches the one without it. POST bodies are null-checked before
 * forwarding, and the write-off action awaits the service asynchronously. The service is disposed
 * with the controller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Braremex.Domain.Accounting;
using Braremex.Module.Purchasing.Application.Common;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.API
{
    [RoutePrefix("DetailLine")]
    public class DetailLineController : ApiController
    {
        private readonly IDetailLineService _detailLineService;

        public DetailLineController(IDetailLineService detailLineService)
        {
            _detailLineService = detailLineService ?? throw new ArgumentNullException(nameof(detailLineService));
        }

        [HttpGet]
        [Route("LoadLinks/{refNo}")]
        public List<DetailLinks> LoadLinks(int refNo)
        {
            return _detailLineService.LoadLinks(refNo);
        }

        [HttpGet]
        [Route("AnalysisFields/{nominalCode}/{isAccountingDocument}")]
        public List<DetailLineAnalysisField> GetAnalysisFields(string nominalCode, bool isAccountingDocument)
        {
            return _detailLineService.GetAnalysisFields(nominalCode, isAccountingDocument);
        }

        [HttpPost]
        [Route("GetAllAnalysisFields")]
        public List<DocumentDetailLineAnalysisFields> GetAllAnalysisFields(List<int> ids)
        {
            if (ids == null){ throw new ArgumentNullException(nameof(ids));}
            return _detailLineService.GetAllAnalysisFields(ids);
        }

        [HttpPost]
        [Route("WriteOffDetailLines")]
        public async Task<PurchasingDocument> WriteOffDetailLine(WriteOffRequest writeOffRequest)
        {
            if (writeOffRequest == null) { throw new ArgumentNullException(nameof(writeOffRequest)); }
            // A request whose Document is null is rejected here, before the service runs, and the
            // exception names the property Document.
            if (writeOffRequest.Document == null) { throw new ArgumentNullException(nameof(writeOffRequest.Document)); }
            return await _detailLineService.WriteOffDetailLines(writeOffRequest);
        }

        [HttpGet]
        [Route("AnalysisFields/{nominalCode}/{isAccountingDocument}/{detailId:int}")]
        public List<DetailLineAnalysisField> GetAnalysisFields(string nominalCode, bool isAccountingDocument, int? detailId)
        {
            // detailId is declared nullable, but the :int route constraint lets this action match
            // only when the segment is an integer, so through this route it always arrives with a
            // value.
            return _detailLineService.GetAnalysisFields(nominalCode, isAccountingDocument, detailId);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _detailLineService?.Dispose();
        }
    }
}
