/*
 * Turns an existing purchasing document into a fresh copy by changing the passed object in place.
 * CopyDocument resets numbering, authorisation and source fields, and stamps the current user,
 * date and latest period. It reloads the detail lines and gives them the default budget. The
 * response bundles the document with its period, delivery location and supplier.
 */
#region Usings

using System;
using Braremex.Application.Common;
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Module.Purchasing.Application.Common;
using Braremex.Module.Purchasing.Domain;
using Session = Braremex.Domain.Session;
using Braremex.Domain.Common;

#endregion

namespace Braremex.Module.Purchasing.Application
{
	public class DocumentService : IDocumentService
	{
		#region Fields

		private readonly IPurchasingDocumentService _purchasingDocumentService;
		private readonly IPeriodService _periodService;
		private readonly ISalesLocationService _salesLocationService;
		private readonly IPurchaseLocationService _purchaseLocationService;
		private readonly IParameterService _parameterService;
		private readonly Session _session;

		#endregion
		#region Constructor and Destructor

		public DocumentService(
			IPurchasingDocumentService purchasingDocumentService,
			IPeriodService periodService, 
			ISalesLocationService salesLocationService,
			IPurchaseLocationService purchaseLocationService, 
			IParameterService parameterService,
			Session session)
		{
			_purchasingDocumentService = purchasingDocumentService ?? throw new ArgumentNullException("purchasingDocumentService");
			_periodService = periodService ?? throw new ArgumentNullException("periodService");
			_salesLocationService = salesLocationService ?? throw new ArgumentNullException("salesLocationService");
			_purchaseLocationService = purchaseLocationService ?? throw new ArgumentNullException("purchaseLocationService");
			_parameterService = parameterService;
			_session = session ?? throw new ArgumentNullException("session");
		}

		#endregion
		#region Methods
		/// <summary>
		/// Throws on a null document. Delivery and Supplier stay unset when the document has no
		/// location or account code.
		/// </summary>
		public Braremex.Module.Purchasing.Domain.CopyDocumentResponse CopyDocument(PurchasingDocument document)
		{
			if (document == null)
			{
				throw new ArgumentNullException("document");
			}

			var copyDocumentResponse = new Braremex.Module.Purchasing.Domain.CopyDocumentResponse();
			
			// The copy restarts at the type's initial status. Detail lines take this value later,
			// so this assignment must run before the line loop.
			document.OrderProcessingStatus = _purchasingDocumentService.InitialStatusForType(document.Type);
			document.DocumentDate = DateTime.Now;
			document.UserId = _session.UserId;
			document.RequiredDate = null;
			document.Number = null;
			document.AuthorisationStatus = null;
			document.AttachmentCount = 0;
			document.SourceReference = null;
			document.AuthorisationUserId = null;

			// Get Accounting Period
			copyDocumentResponse.Period = _periodService.LatestPeriod(DateTime.Now);
			document.PeriodCode = copyDocumentResponse.Period.Code;
			document.YearCode = copyDocumentResponse.Period.YearCode;

			if (document.LocationCode != null)
			{
				copyDocumentResponse.Delivery = _salesLocationService.Load(document.LocationCode);
			}

			if (document.AccountCode != null)
			{
				copyDocumentResponse.Supplier = _purchaseLocationService.Load(document.AccountCode);
			}

			// Lines are reloaded by the document's unchanged Id, replacing any lines already on
			// the passed object.
			document.DetailLines = _purchasingDocumentService.LoadDetailLines(document.Id);

			// Every line gets this one default budget, overwriting the budget it was stored with.
			var budgetCode = _parameterService.GetStringParameter(new StringParameter { Key = StringParameters.DefaultBudget });

			foreach (var detailLine in document.DetailLines)
			{
				detailLine.BudgetCode = budgetCode;
				detailLine.OrderProcessingStatus = document.OrderProcessingStatus;
				detailLine.UserId = document.UserId;
				detailLine.AuthorisationUserId = null;
			}

			copyDocumentResponse.Document = document;

			return copyDocumentResponse;
		}
		#endregion
	}
}
