/*
 * Exposes nominal lookups, balance calculations, access checks and maintenance as HTTP routes
 * under Accounting/Nominals. Each action passes its route or body values to one INominalService
 * call and returns that result unchanged. The constructor checks the injected service for null and
 * switches it to normal application mode, so every action runs against a service in that mode. The
 * controller owns the service and disposes it in Dispose. Lookups by code or id take route
 * segments, while requests that carry objects arrive as POST bodies.
 */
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
	/// Nominal management web API controller.
	/// </summary>
	[RoutePrefix("Accounting/Nominals")]
	public class SolverenAccountingNominalsController : ApiController
	{
		/// <summary>
		/// Set once in the constructor and never reassigned; every action uses it, and Dispose
		/// releases it.
		/// </summary>
		private readonly INominalService _nominalService;

		/// <summary>
		/// Initializes a new instance of the <see cref="SolverenAccountingNominalsController"/> class.
		/// </summary>
		public SolverenAccountingNominalsController(INominalService nominalService)
		{
			// Fails construction with ArgumentNullException rather than leaving a null service for
			// the actions to hit.
			_nominalService = nominalService ?? throw new ArgumentNullException(nameof(nominalService));
			// Runs on each construction, before any action, so every request is served with the
			// service in Normal mode.
			_nominalService.ChangeApplicationMode(ApplicationModes.Normal);
		}
		
		/// <summary>
		/// The service method behind this route is AccountNominal; the account code comes from the
		/// optional trailing segment.
		/// </summary>
		[HttpGet]
		[Route("NominalForAccount/{accountCode=}")]
		public string NominalForAccount(string accountCode) => _nominalService.AccountNominal(accountCode);

		/// <summary>
		/// The three balance actions each read a BalanceCalculationRequest from the request body.
		/// They differ only in which service calculation they call, and each returns that decimal
		/// as is.
		/// </summary>
		[HttpPost]
		[Route("CalculateBalance")]
		public decimal CalculateBalance(BalanceCalculationRequest request) => _nominalService.CalculateBalance(request);
		
		/// <summary>
		/// Takes the same request shape as CalculateBalance and forwards it to the currency balance
		/// calculation.
		/// </summary>
		[HttpPost]
		[Route("CalculateCurrencyBalance")]
		public decimal CalculateCurrencyBalance(BalanceCalculationRequest request) => _nominalService.CalculateCurrencyBalance(request);
		
		/// <summary>
		/// Takes the same request shape again and forwards it to the user value balance
		/// calculation.
		/// </summary>
		[HttpPost]
		[Route("CalculateUserValueBalance")]
		public decimal CalculateUserValueBalance(BalanceCalculationRequest request) => _nominalService.CalculateUserValueBalance(request);
		
		/// <summary>
		/// Reads the access check request from the body and returns the service's NominalAccess
		/// result unchanged.
		/// </summary>
		[HttpPost]
		[Route("CheckNominalAccess")]
		public NominalAccess CheckNominalAccess(NominalAccessCheckRequest request) => _nominalService.CheckNominalAccess(request);

		/// <summary>
		/// Checks the access to a nominal account.
		/// </summary>
		/// <param name="request">A <see cref="NominalAccountAccessCheckRequest"/>.</param>
		/// <returns><see cref="NominalAccountAccess"/>.</returns>
		[HttpPost]
		[Route("CheckNominalAccountAccess")]
		public NominalAccountAccess CheckNominalAccountAccess(NominalAccountAccessCheckRequest request) => _nominalService.CheckNominalAccountAccess(request);

		/// <summary>
		/// All three segments are optional in the template. When the last segment is present, the
		/// datetime constraint lets the route match only if it parses as a DateTime.
		/// </summary>
		[HttpGet]
		[Route("CheckTaxDate/{taxNominalCode=}/{taxAccountCode=}/{documentDate:datetime=}")]
		public bool CheckTaxDate(string taxNominalCode, string taxAccountCode, DateTime documentDate) => _nominalService.CheckTaxDate(taxNominalCode, taxAccountCode, documentDate);
		
		/// <summary>
		/// The int constraint keeps a non-numeric segment from matching this route.
		/// </summary>
		[HttpGet]
		[Route("CompanyFromNominalId/{nominalId:int=}")]
		public string CompanyFromNominalId(int nominalId) => _nominalService.CompanyFromNominalId(nominalId);

		/// <summary>
		/// Passes both codes to the service in route order, nominal code first and then account
		/// code.
		/// </summary>
		[HttpGet]
		[Route("CouldBeUsedAsCrossReference/{nominalCode=}/{accountCode=}")]
		public bool CouldBeUsedAsCrossReference
		(
			string nominalCode,
			string accountCode
		) => _nominalService.CouldBeUsedAsCrossReference(nominalCode, accountCode);

		/// <summary>
		/// The URL uses CurrencyRate, while the action and the service method use
		/// NominalCurrencyRate.
		/// </summary>
		[HttpGet]
		[Route("CurrencyRate/{nominalCode=}")]
		public decimal NominalCurrencyRate(string nominalCode) => _nominalService.NominalCurrencyRate(nominalCode);

		/// <summary>
		/// Both currency code actions call the service's CurrencyCode. The one-code route and the
		/// two-code route decide which overload runs.
		/// </summary>
		[HttpGet]
		[Route("NominalCurrencyCode/{nominalCode=}")]
		public string NominalCurrencyCode(string nominalCode) => _nominalService.CurrencyCode(nominalCode);

		[HttpGet]
		[Route("NominalAccountCurrencyCode/{nominalCode=}/{accountCode=}")]
		public string NominalAccountCurrencyCode(string nominalCode, string accountCode) => _nominalService.CurrencyCode(nominalCode, accountCode);

		[HttpGet]
		[Route("DefaultTaxNominal/{documentDate:datetime=}")]
		public string DefaultTaxNominal(DateTime documentDate) => _nominalService.DefaultTaxNominal(documentDate);

		[HttpGet]
		[Route("NominalDetailStatus/{nominalCode=}")]
		public string NominalDetailStatus(string nominalCode) => _nominalService.DetailStatus(nominalCode);

		/// <summary>
		/// This action has the same C# name as the one-code NominalDetailStatus. The separate route
		/// templates, not the overload, decide which one a URL reaches.
		/// </summary>
		[HttpGet]
		[Route("NominalAccountDetailStatus/{nominalCode=}/{accountCode=}")]
		public string NominalDetailStatus(string nominalCode, string accountCode) => _nominalService.DetailStatus(nominalCode, accountCode);

		/// <summary>
		/// Web API binds the route value to the LedgerType enum before the service is called.
		/// </summary>
		[HttpGet]
		[Route("FirstOfType/{ledgerType=}")]
		public string FirstOfType(LedgerType ledgerType) => _nominalService.FirstOfType(ledgerType);
		
		[HttpGet]
		[Route("Id/{nominalCode=}")]
		public int Id(string nominalCode) => _nominalService.Id(nominalCode);

		[HttpGet]
		[Route("IsInterCompany/{nominalCode=}")]
		public bool IsInterCompany(string nominalCode) => _nominalService.IsInterCompany(nominalCode);
		
		/// <summary>
		/// The route and action are named IsInUse, but the service call is IsNominalInUse.
		/// </summary>
		[HttpGet]
		[Route("IsInUse/{nominalCode=}")]
		public bool IsInUse(string nominalCode) => _nominalService.IsNominalInUse(nominalCode);

		[HttpGet]
		[Route("IsTaxNominal/{nominalCode=}")]
		public bool IsTaxNominal(string nominalCode) => _nominalService.IsTaxNominal(nominalCode);

		[HttpGet]
		[Route("IsUserValueRequired/{nominalCode=}")]
		public IsRequired IsUserValueRequired(string nominalCode) => _nominalService.IsUserValueRequired(nominalCode);
		
		/// <summary>
		/// The two Ledger overloads use separate LedgerById and LedgerByCode routes, so an id and a
		/// code never compete for one template.
		/// </summary>
		[HttpGet]
		[Route("LedgerById/{nominalId:int=}")]
		public string Ledger(int nominalId) => _nominalService.Ledger(nominalId);

		[HttpGet]
		[Route("LedgerByCode/{nominalCode=}")]
		public string Ledger(string nominalCode) => _nominalService.Ledger(nominalCode);

		/// <summary>
		/// Returns the code for a numeric id, the reverse of the Id action's lookup from code to
		/// id.
		/// </summary>
		[HttpGet]
		[Route("Code/{nominalId:int=}")]
		public string Code(int nominalId) => _nominalService.NominalCode(nominalId);
		
		[HttpGet]
		[Route("InterCompanySettings/{nominalCode=}")]
		public NominalInterCompanySettings InterCompanySettings(string nominalCode) => _nominalService.NominalInterCompanySettings(nominalCode);
		
		[HttpGet]
		[Route("Title/{nominalCode=}")]
		public string Title(string nominalCode) => _nominalService.NominalTitle(nominalCode);
		
		/// <summary>
		/// Loads all nominals.
		/// </summary>
		/// <returns>A collection of <see cref="Nominal"/></returns>
		[HttpGet]
		[Route("LoadAll")]
		public List<Nominal> LoadAll() => _nominalService.LoadAll();

		/// <summary>
		/// Loads all nominals.
		/// </summary>
		/// <returns>A collection of <see cref="Nominal"/></returns>
		[HttpPost]
		[Route("LoadAll")]
		public List<Nominal> LoadAll(LoadOptions options) => _nominalService.LoadAll(options);
		
		/// <summary>
		/// GET and POST share the LoadHeaders route, as they do for LoadAll. The HTTP verb decides
		/// whether the options-free overload runs or the one that reads LoadOptions from the body.
		/// </summary>
		[HttpGet]
		[Route("LoadHeaders")]
		public List<NominalHeader> LoadHeaders() => _nominalService.LoadHeaders();
		
		[HttpPost]
		[Route("LoadHeaders")]
		public List<NominalHeader> LoadHeaders(LoadOptions options) => _nominalService.LoadHeaders(options);
		
		/// <summary>
		/// The Load overloads are split by route into LoadById and LoadByCode, in the same way as
		/// Ledger.
		/// </summary>
		[HttpGet]
		[Route("LoadById/{nominalId:int=}")]
		public Nominal Load(int nominalId) => _nominalService.Load(nominalId);

		[HttpGet]
		[Route("LoadByCode/{nominalCode=}")]
		public Nominal Load(string nominalCode) => _nominalService.Load(nominalCode);
		
		/// <summary>
		/// Add a new nomin.
		/// </summary>
		/// <param name="nominal">An instance of a <see cref="Nominal"/>.</param>
		/// <returns>An instance of a <see cref="Nominal"/>.</returns>
		[HttpPost]
		[Route("Add")]
		public async Task<Nominal> Add(Nominal nominal) => await _nominalService.Add(nominal);

		/// <summary>
		/// Updates the specified nominal.
		/// </summary>
		/// <param name="nominal">An instance of <see cref="Nominal"/>.</param>
		/// <returns>An instance of <see cref="Nominal"/>.</returns>
		[HttpPost]
		[Route("Update")]
		public async Task<Nominal> Update(Nominal nominal) => await _nominalService.Update(nominal);

		/// <summary>
		/// Validates the specified nominal.
		/// </summary>
		/// <param name="nominal">An instance of <see cref="Nominal"/>.</param>
		/// <returns>An instance of <see cref="ValidationResult"/>.</returns>
		[HttpPost]
		[Route("Validate")]
		public async Task<ValidationResult> Validate(Nominal nominal) => await _nominalService.Validate(nominal);

		/// <summary>
		/// Searches the nominals.
		/// </summary>
		/// <param name="request">A instance of <see cref="SearchRequest"/> to use for searching the nominals.</param>
		/// <returns>A list of <see cref="NominalHeader"/>.</returns>
		[HttpPost]
		[Route("Search")]
		public List<NominalHeader> Search(SearchRequest request) => _nominalService.Search(request);
		
		/// <summary>
		/// Deletes a Nominal with the specified Nominal Code.
		/// </summary>
		/// <param name="nominalCode">The nominal code.</param>
		[HttpGet]
		[Route("Delete/{nominalCode=}")]
		public void Delete(string nominalCode) => _nominalService.Delete(nominalCode);

		/// <summary>
		/// Web API disposes the controller after the request. With disposing true, the controller
		/// first releases the service it holds and then lets the base class release its own
		/// resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only the Dispose() path releases the service; a call with false leaves it alone.
			if (disposing)
			{
				_nominalService?.Dispose();
			}
			
			// Runs in both cases so that ApiController always gets its own cleanup.
			base.Dispose(disposing);
		}
	}
}
