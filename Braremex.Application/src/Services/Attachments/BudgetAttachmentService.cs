/*
 * Attachment service for the Budget type. It checks that a parent budget can be seen by loading it
 * through the injected budget service. It owns that service and disposes it before the base class
 * disposes the data context.
 */
using System;
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Common;
using Braremex.Domain.Exceptions;
using Braremex.Data.Common;

namespace Braremex.Application.Services.Attachments
{

    public class BudgetAttachmentService : AttachmentService, Application.Common.Attachments.IBudgetAttachmentService
    {
        private readonly IBudgetService _budgetService;

        public BudgetAttachmentService(IBudgetService budgetService, IStandardDataContext dataContext) : base(AttachmentTypes.Budget, dataContext)        {
            this._budgetService = budgetService ?? throw new ArgumentNullException(nameof(budgetService));
        }

        public override AttachmentTypes SupportedType { get; } = AttachmentTypes.Budget;

        /// <summary>
        /// For id 42 the filter is "Id = 42", sent with SecurityFilters.None. A null result and an
        /// empty result both throw.
        /// </summary>
        public override void EnsureCanViewParent(int id)        {
            var result = _budgetService.LoadAll(new LoadOptions { Filter = $"Id = {id}", SecurityFilter = SecurityFilters.None });

            if (result is null || result.Count == 0)
            {                throw new FrameworkException($"You do not have access to the budget with id '{id}'.");            }        }

        /// <summary>
        /// The injected budget service is disposed here, so its owner must not use it after
        /// disposing this attachment service.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Log.Verbose("Disposing budget service");

                _budgetService?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
