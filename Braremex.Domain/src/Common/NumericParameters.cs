/*
 * Keys for numeric settings, written to JSON by name. The group comments follow meaning, not
 * number order: values 0 to 25 are spread across the groups, and from 498 on the values are spaced
 * widely apart. A new member therefore needs its value checked against every group so it doesn't
 * collide with an existing one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Braremex.Domain.Common
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum NumericParameters
	{
		// System settings
		DatabaseVersion = 0,
		NextInternalId = 1,
		LastCommentId = 2,
		LastUserId = 3,
		DatabaseUserCount = 4,
		AuditInProgress = 5,
		/// <summary>
		/// ReturnsReference is 16 while its group neighbours run 0 to 5; 15 and 17 sit in other
		/// groups.
		/// </summary>
		ReturnsReference = 16,

		// System Management settings
		InhibitChange = 23,

		// Nominal Ledger settings
		DaysTillOldDocument = 6,
		DecimalPlaces = 7,
		InsertDateIntoComments = 8,
		WriteOffDate = 9,
		MaximumInputErrors = 10,
		HomeDecimalPlaces = 11,
		CurrencyConvert = 12,
		CommentFormat = 13,
		MinimumPasswordLength = 14,
		PeriodsByCompany = 19,
		InterCompanyCommitments = 21,
		AccountingDocumentChangeBarred = 25,

		// Account/Ledger settings
		ShowRulesWithoutCompany = 22,
		UseNominalSecurity = 15,
		UseDocumentSecurity = 18,
		UseLedgerAccountSecurity = 24,
		DocumentSecurityByCompany = 20,

		// Disribution numerics
		DistributionVersion = 17,

		RuleVersion = 498,

		DatabaseId = 499,

		NextStockRecordReference = 500,

		NominalUpdate = 1000,

		NextPurchaseDetailId = 2000,

		NextSalesDetailId = 3000,

		RecurringDocumentGenerationDate = 3001,

		NextStockCostingId = 4000,

		NextStockCostingXReference = 5000,

		NextBudgetAmendmentDocumentNumber = 5100,

		/// <summary>
		/// 1 limits document types by the company document security rows, 0 by access level.
		/// </summary>
		UseCompanyDocumentSecurity = 5200
	}
}
