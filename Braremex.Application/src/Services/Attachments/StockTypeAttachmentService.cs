/*
 * Attachment service for stock types. Unlike the other attachment services, it checks the parent
 * through the stock type service's LoadHeaders call rather than LoadAll. The injected service is
 * owned here and is disposed before the base class disposes the data context.
 */
using System;
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Common;
using Braremex.Domain.Exceptions;
using Braremex.Data.Common;

namespace Braremex.Application.Services.Attachments
{

    public class StockTypeAttachmentService : AttachmentService, Application.Common.Attachments.IStockTypeAttachmentService
    {
        private readonly IStockTypeService _stockTypeService;

        public StockTypeAttachmentService(IStockTypeService stockTypeService, IStandardDataContext dataContext) : base(AttachmentTypes.StockType, dataContext)        {
            this._stockTypeService = stockTypeService ?? throw new ArgumentNullException(nameof(stockTypeService));
        }

        public override AttachmentTypes SupportedType { get; } = AttachmentTypes.StockType;

        /// <summary>
        /// LoadHeaders gets a filter such as "Id = 9" and SecurityFilters.None. If it returns null
        /// or no rows, the method throws.
        /// </summary>
        public override void EnsureCanViewParent(int id)        {
            var result = _stockTypeService.LoadHeaders(new LoadOptions { Filter = $"Id = {id}", SecurityFilter = SecurityFilters.None });

            if (result is null || result.Count == 0)
            {                throw new FrameworkException($"You do not have access to the stock type with id '{id}'.");            }        }

        /// <summary>
        /// The stock type service is disposed first, then the base call releases the data context.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Log.Verbose("Disposing stock type service");

                _stockTypeService?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
