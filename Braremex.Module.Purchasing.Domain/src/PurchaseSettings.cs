/*
 * Holds the purchasing configuration as one tree: general options, one section per document kind,
 * label texts, authorisation and budget settings. The requisition, order, goods received and
 * invoice sections each implement IHaveUserFieldSettings, so code can read their Document and
 * Details settings without knowing which section it holds. Each UserFieldSettings has three
 * UserFieldSetting slots, and each slot carries its own enabled flag, title, validation, mandatory
 * flag and carry-forward flag. The classes hold data only, and no member has a default beyond its
 * type's own.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using Braremex.Domain.Accounting;
    using Braremex.Domain.Common;
    using Braremex.Domain.Headers;

    public class PurchaseSettings
    {
        public PurchaseSettingsGeneral General { get; set; }

        public PurchaseSettingsRequisition Requisition { get; set; }

        public PurchaseSettingsOrder Order { get; set; }

        public PurchaseSettingsGoodsReceived GoodsReceived { get; set; }

        public PurchaseSettingsInvoice Invoice { get; set; }

        public WhiteLabels WhiteLabels { get; set; }

        public Authorisation Authorisation { get; set; }

        public BudgetSettings Budget { get; set; }
    }

    /// <summary>
    /// Holds no user field settings and does not implement IHaveUserFieldSettings, unlike the four
    /// document sections.
    /// </summary>
    public class PurchaseSettingsGeneral
    {
        public KeyList TaxCodesKeylist { get; set; }

        public KeyListKey DefaultTaxRate { get; set; }

        /// <summary>
        /// Written to JSON as camel-case text through the converter attribute on DiscountMode.
        /// </summary>
        public DiscountMode DiscountMode { get; set; }

        public string StockUserfield { get; set; }

        public int DecimalPlaces { get; set; }

        public bool AllowDefaultCostCentre { get; set; }

        /// <summary>
        /// Typed as an object array, so this class fixes no element type.
        /// </summary>
        public object[] FieldsToDisable { get; set; }

        public string ReportingUrl { get; set; }

        public bool UseCurrencies { get; set; }

        public bool UpdateAccountingPeriod { get; set; }

        public bool RequireRequiredDate { get; set; }
    }

    /// <summary>
    /// This is the only section with an Enabled flag. The order, goods received and invoice
    /// sections have no such switch.
    /// </summary>
    public class PurchaseSettingsRequisition : IHaveUserFieldSettings
    {
        public bool RequireSupplier { get; set; }

        public bool RequiredDelivery { get; set; }

        public bool RequiredReference { get; set; }

        public UserFieldSettings Document { get; set; }

        public UserFieldSettings Details { get; set; }

        public bool Enabled { get; set; }
    }

    public class PurchaseSettingsOrder : IHaveUserFieldSettings
    {
        public bool RequiredReference { get; set; }

        public bool RequiredDelivery { get; set; }

        public string ReportUrl { get; set; }

        public UserFieldSettings Document { get; set; }

        public UserFieldSettings Details { get; set; }
    }

    public class PurchaseSettingsGoodsReceived: IHaveUserFieldSettings
    {
        public bool RequiredReference { get; set; }

        public UserFieldSettings Document { get; set; }

        public UserFieldSettings Details { get; set; }
    }

    public class PurchaseSettingsInvoice : IHaveUserFieldSettings
    {
        public bool PostMultiLineVat { get; set; }

        public AccountingDocumentType InvoiceDocument { get; set; }

        public string BarcodeUrl { get; set; }

        /// <summary>
        /// Nullable, so an unset destination is null rather than the enum's first value.
        /// </summary>
        public PostingDestinations? PostingDestination { get; set; }

        public UserFieldSettings Document { get; set; }

        public UserFieldSettings Details { get; set; }
    }

    public class WhiteLabels
    {
        public string Nominal { get; set; }

        public string Account { get; set; }

        public string Stock { get; set; }
    }

    /// <summary>
    /// Holds one status string each under Req and Pord. No other document kind has an entry here.
    /// </summary>
    public class AcceptedStatus
    {
        public string Req { get; set; }

        public string Pord { get; set; }
    }

    public class Authorisation
    {
        public AcceptedStatus AcceptedStatus { get; set; }

        public bool UseMelretixWorkflow { get; set; }
    }

    public class UserFieldSettings
    {
        public UserFieldSetting UserField1 { get; set; }

        public UserFieldSetting UserField2 { get; set; }

        public UserFieldSetting UserField3 { get; set; }
    }

    /// <summary>
    /// Value is object, so its runtime type is not fixed by this class.
    /// </summary>
    public class Validation
    {
        public string Type { get; set; }

        public object Value { get; set; }
    }

    public class UserFieldSetting
    {
        public bool IsEnabled { get; set; }

        public string Title { get; set; }

        public Validation Validation { get; set; }

        public bool Mandatory { get; set; }

        public bool CarryForward { get; set; }
    }

    public class BudgetSettings
    {
        public bool DisplayBudgetCheck { get; set; }
    }
}
