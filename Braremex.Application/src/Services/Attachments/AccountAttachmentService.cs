/*
 * Guards attachments on accounts: the base attachment service is built for the Account type, and
 * EnsureCanViewParent checks that the account is visible before any attachment work proceeds. The
 * account service passed in is owned here and is disposed along with this service.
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
    public class AccountAttachmentService : AttachmentService, IAccountAttachmentService
    {
        private readonly IAccountService _accountService;

        public AccountAttachmentService(IAccountService accountService, IStandardDataContext dataContext)
            : base(AttachmentTypes.Account, dataContext)
        {
            _accountService = accountService ?? throw new ArgumentNullException(nameof(accountService));
        }

        public override AttachmentTypes SupportedType => AttachmentTypes.Account;

        /// <summary>
        /// Loads account headers filtered to the id under the view security filter. A null or empty
        /// result counts as no access, so a missing account and a hidden one raise the same
        /// exception.
        /// </summary>
        public override void EnsureCanViewParent(int id)
        {
            var parent = _accountService.LoadHeaders(new LoadOptions
            {
                Filter = $"Id = {id}",
                SecurityFilter = SecurityFilters.View
            });

            if (parent == null || parent.Count == 0)
            {
                throw new FrameworkException($"You do not have access to the account with id '{id}'.");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Log.Verbose("Disposing account service");
                _accountService?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
