/*
 * Guards attachments on accounting documents: the base attachment service is built for the
 * Document type, and EnsureCanViewParent confirms the document can be viewed before attachment
 * work goes on. The document service passed in is owned here and is disposed along with this
 * service.
 */
using System;
using Braremex.Application.Common.Accounting;
using Braremex.Application.Common.Attachments;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Common;
using Braremex.Domain.Exceptions;

namespace Braremex.Application.Services.Attachments
{
    public class AccountingDocumentAttachmentService : AttachmentService, IAccountingDocumentAttachmentService
    {
        private readonly IAccountingDocumentService _documentService;

        public AccountingDocumentAttachmentService(IAccountingDocumentService documentService, IStandardDataContext dataContext)
            : base(AttachmentTypes.Document, dataContext)
        {
            _documentService = documentService ?? throw new ArgumentNullException(nameof(documentService));
        }

        public override AttachmentTypes SupportedType => AttachmentTypes.Document;

        /// <summary>
        /// Loads full documents rather than headers, filtered to the id under the view security
        /// filter. A null result or no rows means the caller is refused, whether the document is
        /// absent or only hidden.
        /// </summary>
        public override void EnsureCanViewParent(int id)
        {
            var parent = _documentService.LoadAll(new LoadOptions
            {
                Filter = $"Id = {id}",
                SecurityFilter = SecurityFilters.View
            });

            if (parent == null || parent.Count == 0)
            {
                throw new FrameworkException($"You do not have access to the document with id '{id}'.");
            }
        }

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
