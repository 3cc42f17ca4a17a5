/*
 * Attachment service for the Nominal type. It confirms a parent nominal exists by loading it
 * through the injected nominal service. That service is owned here and disposed before the base
 * class disposes the data context.
 */
using System;
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Common;
using Braremex.Domain.Exceptions;
using Braremex.Data.Common;

namespace Braremex.Application.Services.Attachments
{

    public class NominalAttachmentService : AttachmentService, Application.Common.Attachments.INominalAttachmentService
    {
        private readonly INominalService _nominalService;

        public NominalAttachmentService(INominalService nominalService, IStandardDataContext dataContext) : base(AttachmentTypes.Nominal, dataContext)        {
            this._nominalService = nominalService ?? throw new ArgumentNullException(nameof(nominalService));
        }

        public override AttachmentTypes SupportedType { get; } = AttachmentTypes.Nominal;

        /// <summary>
        /// The id is formatted into a filter such as "Id = 7" and sent with SecurityFilters.None.
        /// Both a null result and an empty result lead to the exception.
        /// </summary>
        public override void EnsureCanViewParent(int id)        {
            var result = _nominalService.LoadAll(new LoadOptions { Filter = $"Id = {id}", SecurityFilter = SecurityFilters.None });

            if (result is null || result.Count == 0)
            {                throw new FrameworkException($"You do not have access to the nominal with id '{id}'.");            }        }

        /// <summary>
        /// Disposing this service also disposes the injected nominal service, so a caller sharing
        /// that instance loses it too.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Log.Verbose("Disposing nominal service");

                _nominalService?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
