using Braremex.Application.Common.Accounting;
using Braremex.Application.Common.Generics;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;

namespace Braremex.API.Accounting
{
	/// <summary>
	/// Ledger management web API controller.
	/// </summary>
	[RoutePrefix("Accounting/Ledgers")]
	public class SolverenAccountingLedgersController : ApiController
	{
		/// <summary>
		/// The service belongs to this controller and is disposed with it in Dispose.
		/// </summary>
		private readonly ILedgerService _ledgerService;

		/// <summary>
		/// Initializes a new instance of the <see cref="SolverenAccountingLedgersController"/> class.
		/// </summary>
		public SolverenAccountingLedgersController(ILedgerService ledgerService)
		{
			_ledgerService = ledgerService ?? throw new ArgumentNullException(nameof(ledgerService));
			// Each instance switches the service to ApplicationModes.Normal before any action
			// runs.
			_ledgerService.ChangeApplicationMode(ApplicationModes.Normal);
		}
		
		/// <summary>
		/// The trailing '=' makes the segment optional, so the request still matches this route
		/// when the code is left out.
		/// </summary>
		[HttpGet]
		[Route("CheckCode/{ledgerCode=}")]
		public IsInUse CheckLedger(string ledgerCode) => _ledgerService.CheckLedger(ledgerCode);


		/// <summary>
		/// Separate CheckCode and CheckId prefixes keep these overloads apart; a ledger code made
		/// only of digits would otherwise also satisfy the int constraint.
		/// </summary>
		[HttpGet]
		[Route("CheckId/{ledgerId:int=}")]
		public IsInUse CheckLedger(int ledgerId) => _ledgerService.CheckLedger(ledgerId);

		[HttpGet]
		[Route("LoadByCode/{ledgerCode=}")]
		public Ledger Load(string ledgerCode) => _ledgerService.Load(ledgerCode);

		/// <summary>
		/// Loads a ledger with the specified ledger Id.
		/// </summary>
		/// <param name="ledgerId">The Id of the ledger.</param>
		[HttpGet]
		[Route("LoadById/{ledgerId:int=}")]
		public Ledger Load(int ledgerId) => _ledgerService.Load(ledgerId);
		
		[HttpGet]
		[Route("LedgerTitle/{ledgerCode=}")]
		public string LedgerTitle
		(
			string ledgerCode
		) => _ledgerService.LedgerTitle(ledgerCode);

		[HttpGet]
		[Route("LedgerType/{ledgerCode=}")]
		public LedgerType LedgerType
		(
			string ledgerCode
		) => _ledgerService.LedgerType(ledgerCode);
		
		/// <summary>
		/// The route is named Code while the method is LedgerCode; the route, not the C# name, is
		/// what clients call.
		/// </summary>
		[HttpGet]
		[Route("Code/{id:int=}")]
		public string LedgerCode
		(
			int id
		) => _ledgerService.Code(id);

		/// <summary>
		/// Loads all ledgers.
		/// </summary>
		/// <returns>A collection of <see cref="Ledger"/></returns>
		[HttpGet]
		[Route("LoadAll")]
		public List<Ledger> LoadAll() => _ledgerService.LoadAll();

		/// <summary>
		/// Loads all ledgers.
		/// </summary>
		/// <returns>A collection of <see cref="Ledger"/></returns>
		[HttpPost]
		[Route("LoadAll")]
		public List<Ledger> LoadAll(LoadOptions options) => _ledgerService.LoadAll(options);
		
		/// <summary>
		/// GET and POST share this route, as with LoadAll; the HTTP verb picks the overload, and
		/// only POST carries LoadOptions in the body.
		/// </summary>
		[HttpGet]
		[Route("LoadHeaders")]
		public List<GenericHeader> LoadHeaders() => _ledgerService.LoadHeaders();
		
		[HttpPost]
		[Route("LoadHeaders")]
		public List<GenericHeader> LoadHeaders(LoadOptions options) => _ledgerService.LoadHeaders(options);
		
		/// <summary>
		/// Add a new ledger.
		/// </summary>
		/// <param name="ledger">An instance of a <see cref="Ledger"/>.</param>
		/// <returns>An instance of a <see cref="Ledger"/>.</returns>
		[HttpPost]
		[Route("Add")]
		public async Task<Ledger> Add(Ledger ledger) => await _ledgerService.Add(ledger);

		/// <summary>
		/// Updates the specified ledger.
		/// </summary>
		/// <param name="ledger">An instance of <see cref="Ledger"/>.</param>
		/// <returns>An instance of <see cref="Ledger"/>.</returns>
		[HttpPost]
		[Route("Update")]
		public async Task<Ledger> Update(Ledger ledger) => await _ledgerService.Update(ledger);

		/// <summary>
		/// Validates the specified ledger.
		/// </summary>
		/// <param name="ledger">An instance of <see cref="Ledger"/>.</param>
		/// <returns>An instance of <see cref="ValidationResult"/>.</returns>
		[HttpPost]
		[Route("Validate")]
		public async Task<ValidationResult> Validate(Ledger ledger) => await _ledgerService.Validate(ledger);

		/// <summary>
		/// Searches the ledgers.
		/// </summary>
		/// <param name="request">A instance of <see cref="SearchRequest"/> to use for searching the ledgers.</param>
		/// <returns>A list of <see cref="GenericHeader"/>.</returns>
		[HttpPost]
		[Route("Search")]
		public List<GenericHeader> Search(SearchRequest request) => _ledgerService.Search(request);
		
		/// <summary>
		/// Deletes a Ledger with the specified Ledger Code.
		/// </summary>
		/// <param name="ledgerCode">The ledger code.</param>
		[HttpGet]
		[Route("Delete/{ledgerCode=}")]
		public void Delete(string ledgerCode) => _ledgerService.Delete(ledgerCode);

		protected override void Dispose(bool disposing)
		{
			// The service is released only on an explicit dispose, and the base class then runs
			// its own cleanup.
			if (disposing)
			{
				_ledgerService?.Dispose();
			}
			
			base.Dispose(disposing);
		}
	}
}
