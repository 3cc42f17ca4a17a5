/*
 * Attachment service for sales documents. The injected sales document service is used to confirm
 * that a parent document can be loaded. This class owns that service and disposes it before the
 * base class disposes the data context.
 */
using System;
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Common;
using Braremex.Domain.Exceptions;
using Braremex.Data.Common;

namespace Braremex.Application.Services.Attachments
{

    public class SalesDocumentAttachmentService : AttachmentService, Application.Common.Attachments.ISalesDocumentAttachmentService
    {
        private readonly ISalesDocumentService _documentService;

        public SalesDocumentAttachmentService(ISalesDocumentService documentService, IStandardDataContext dataContext) : base(AttachmentTypes.SalesDocument, dataContext)        {
            this._documentService = documentService ?? throw new ArgumentNullException(nameof(documentService));
        }

        public override AttachmentTypes SupportedType { get; } = AttachmentTypes.SalesDocument;

        /// <summary>
        /// The check builds "Id = {id}", for example "Id = 3", and passes SecurityFilters.None.
        /// Throwing on a null or empty result is the only failure signal.
        /// </summary>
        public override void EnsureCanViewParent(int id)        {
            var result = _documentService.LoadAll(new LoadOptions { Filter = $"Id = {id}", SecurityFilter = SecurityFilters.None });

            if (result is null || result.Count == 0)
            {                throw new FrameworkException($"You do not have access to the document with id '{id}'.");            }        }

        /// <summary>
        /// The injected document service is disposed here and not by its creator, so it must not be
        /// shared with code that outlives this service.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Log.Verbose("Disposing document service");

                _documentService?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
