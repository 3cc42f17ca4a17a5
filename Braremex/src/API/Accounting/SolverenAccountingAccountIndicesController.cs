using Braremex.Application.Common.Accounting;
using Braremex.Application.Common.Generics;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;

namespace Braremex.API.Accounting
{
	/// <summary>
	/// Account Index management web API controller.
	/// </summary>
	[RoutePrefix("Accounting/Accounts/Indices")]
	public class SolverenAccountingAccountIndicesController : ApiController
	{
		/// <summary>
		/// The service belongs to this controller and is disposed with it, so the injected instance
		/// must not be shared with anything that outlives the controller.
		/// </summary>
		private readonly IAccountIndexService _accountIndexService;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SolverenAccountingAccountIndicesController"/> class.
		/// </summary>
		public SolverenAccountingAccountIndicesController(IAccountIndexService accountIndexService)
		{
			_accountIndexService = accountIndexService ?? throw new ArgumentNullException(nameof(accountIndexService));
			// Runs on every construction, so each controller instance puts the service in
			// ApplicationModes.Normal before any action runs.
			_accountIndexService.ChangeApplicationMode(ApplicationModes.Normal);
		}
		
		[HttpGet]
		[Route("LoadAllForAccount/{accountId:int=}")]
		public List<AccountIndex> LoadAllForAccount(int accountId) => _accountIndexService.LoadAllForAccount(accountId);

		/// <summary>
		/// The two-segment template keeps the ledger and account code pair apart from the numeric
		/// id route above.
		/// </summary>
		[HttpGet]
		[Route("LoadAllForAccount/{ledgerCode=}/{accountCode=}")]
		public List<AccountIndex> LoadAllForAccount(string ledgerCode, string accountCode) => _accountIndexService.LoadAllForAccount(ledgerCode, accountCode);

		/// <summary>
		/// Deletes the specified account index.
		/// </summary>
		/// <param name="accountIndex">An instance of <see cref="AccountIndex"/>.</param>
		[HttpPost]
		[Route("Delete")]
		public void Delete(AccountIndex accountIndex) => _accountIndexService.Delete(accountIndex);

		/// <summary>
		/// Adds the specified account index.
		/// </summary>
		/// <param name="accountIndex">An instance of <see cref="AccountIndex"/>.</param>
		/// <returns>
		/// An instance of <see cref="AccountIndex"/>.
		/// </returns>
		[HttpPost]
		[Route("Add")]
		public async Task<AccountIndex> Add(AccountIndex accountIndex) => await _accountIndexService.Add(accountIndex);

		/// <summary>
		/// Updates the specified account index.
		/// </summary>
		/// <param name="accountIndex">An instance of <see cref="AccountIndex"/>.</param>
		/// <returns>
		/// An instance of <see cref="AccountIndex"/>.
		/// </returns>
		[HttpPost]
		[Route("Update")]
		public async Task<AccountIndex> Update(AccountIndex accountIndex) => await _accountIndexService.Update(accountIndex);

		protected override void Dispose(bool disposing)
		{
			// The service is released only on an explicit dispose; the base class cleanup runs
			// either way.
			if (disposing)
			{
				_accountIndexService?.Dispose();
			}
			
			base.Dispose(disposing);
		}
	}
}
