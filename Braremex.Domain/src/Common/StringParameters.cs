using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Braremex.Domain.Common
{
	/// <summary>
	/// Values run from 2000, clear of the NumericParameters ranges below it; JSON carries names.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum StringParameters
	{
		/// <summary>
		/// The auto selection nominal.
		/// </summary>
		SalesNominal = 2000,

		/// <summary>
		/// The sales ledger.
		/// </summary>
		SalesLedger = 2001,

		/// <summary>
		/// Type of the sales invoice document.
		/// </summary>
		SalesInvoiceDocumentType = 2002,

		/// <summary>
		/// Values 2012, 2013, 2016 and 2017 are not used; reusing one would clash with any stored
		/// setting of that number.
		/// </summary>
		DefaultSalesNominal = 2003,

		DefaultSalesAccount = 2004,

		/// <summary>
		/// The status of Purchase Order when Created from Sales Order
		/// </summary>
		SalesToPurchaseOrderStatus = 2005,

		/// <summary>
		/// Type of the Purchase Order created from Sales Order
		/// </summary>
		SalesToPurchaseOrderDocumentType = 2006,

		/// <summary>
		/// Output tax nominal
		/// </summary>
		OutputTaxNominal = 2007,

		/// <summary>
		/// Input tax nominal
		/// </summary>
		InputTaxNominal = 2008,

		/// <summary>
		/// Type of the purchase invoice document.
		/// </summary>
		PurchaseInvoiceDocumentType = 2009,

		/// <summary>
		/// The purchase nominal.
		/// </summary>
		PurchaseNominal = 2010,

		/// <summary>
		/// The purchase ledger.
		/// </summary>
		PurchaseLedger = 2011,

		/// <summary>
		/// Gaps mean values cannot be derived from position; each must be given explicitly.
		/// </summary>
		DiscountMethod = 2014,

		PriceListIndex = 2015,

		SalesCreditNoteDocumentType = 2018,

		PurchaseCreditNoteDocumentType = 2019,

		PurchaseCommitmentDocumentType = 2020,

		InternalDefaultNominal = 2021,

		InternalDefaultAccount = 2022,

		InternalCrossChargeDocumentType = 2023,

		InternalCreditDocumentType = 2024,

		InternalToPurchaseOrderDocumentType = 2025,

		InternalToPurchaseOrderStatus = 2026,

		InternalCommitmentDocumentType = 2027,

		/// <summary>
		/// Although named like a flag, this is read as a string parameter.
		/// </summary>
		DisplayOrderQuantitiesOnGoodsReceived = 2028,

		StockCostingMethod = 2029,

		DefaultBudget = 2030,

		EnforceRequiredSupplier = 2031,

		CreateRequisitionNominalAnalysisCode = 2032,

		CreateRequisitionKeylistStatus = 2033,

		AuthoriseRequisitionUserStatus = 2034,

		SubContractorTaxNominal = 2035,

		/// <summary>
		/// Names the keylist holding tax codes, in the sense of TaxCode.
		/// </summary>
		TaxCodeKeylist = 2036,

		DefaultTaxCode = 2037,

		AccrualNominal = 2038,

		PurchaseAccrualNominalDocumentType = 2039,

		InterCompanyNominal = 2040,

		AccountingAccrualDocumentType = 2041,

		DefaultStockImageLocation = 2042,

		/// <summary>
		/// New entries continue from 2044 to keep existing numbers unchanged.
		/// </summary>
		ManualStockAllocation = 2043
	}
}
