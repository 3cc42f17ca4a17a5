/*
 * Turns a purchasing invoice into a balanced accounting document, posts both and links their
 * detail lines. PostInvoice validates the purchasing document, resolves the supplier's tax nominal
 * with a parameter fallback, and rejects periods that end after today's period. It then loads the
 * invoice settings and builds the lines: a negative creditor line, tax lines (one total or one per
 * purchase line), and one accounting line per purchase line. After the accounting document
 * validates, it posts the purchasing document, posts the accounting document under the purchasing
 * number, and matches lines into detail links. Decimal places are loaded once in the constructor;
 * invoice settings are reloaded on each PostInvoice call. CarryForwardAttachments separately
 * copies an invoice's attachments onto an accounting document.
 */
using Braremex.Application.Common;
using Braremex.Application.Common.Accounting;
using Braremex.Application.Common.Attachments;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Requests;
using Braremex.Module.Purchasing.Application.Common;
using Braremex.Module.Purchasing.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Braremex.Module.Purchasing.Application
{
    /// <summary>
    /// Invoice service
    /// </summary>
    public class InvoiceService : IInvoiceService, IDisposable
    {
        private readonly IPurchasingDocumentService _purchasingDocumentService;
        private readonly IAccountingDocumentService _accountingDocumentService;
        private readonly IModuleSettingService _moduleSettingService;
        private readonly IPurchaseLocationService _purchaseLocationService;
        private readonly IAccountService _accountService;
        private readonly INominalService _nominalService;
        private readonly IAccountingDocumentAttachmentService _accountingDocumentAttachmentService;
        private readonly IPurchasingDocumentAttachmentService _purchasingDocumentAttachmentService;
        private readonly IParameterService _parameterService;
        private readonly IPeriodService _periodService;

        /// <summary>
        /// Rounding precision for every monetary value and VAT calculation in this class; set once
        /// by LoadDecimalPlaces during construction and never changed afterwards.
        /// </summary>
        private int _decimalPlaces;
        /// <summary>
        /// Stays null until LoadInvoiceSettings runs inside PostInvoice; both
        /// CarryForwardUserfieldValues overloads and the line-building code read it, so they only
        /// work after that load.
        /// </summary>
        private PurchaseSettingsInvoice _invoiceSettings;

        public InvoiceService(
            IPurchasingDocumentService purchasingDocumentService,
            IModuleSettingService moduleSettingService,
            IPurchaseLocationService purchaseLocationService,
            IAccountService accountService,
            INominalService nominalService,
            IAccountingDocumentService accountingDocumentService,
            IAccountingDocumentAttachmentService accountingDocumentAttachmentService,
            IPurchasingDocumentAttachmentService purchasingDocumentAttachmentService,
            IParameterService parameterService,
            IPeriodService periodService)
        {
            _purchasingDocumentService = purchasingDocumentService ?? throw new ArgumentNullException(nameof(purchasingDocumentService));
            _accountingDocumentService = accountingDocumentService ?? throw new ArgumentNullException(nameof(accountingDocumentService));
            _moduleSettingService = moduleSettingService ?? throw new ArgumentNullException(nameof(moduleSettingService));
            _purchaseLocationService = purchaseLocationService ?? throw new ArgumentNullException(nameof(purchaseLocationService));
            _nominalService = nominalService ?? throw new ArgumentNullException(nameof(nominalService));
            _accountService = accountService ?? throw new ArgumentNullException(nameof(accountService));
            _accountingDocumentAttachmentService = accountingDocumentAttachmentService ?? throw new ArgumentNullException(nameof(accountingDocumentAttachmentService));
            _purchasingDocumentAttachmentService = purchasingDocumentAttachmentService ?? throw new ArgumentNullException(nameof(purchasingDocumentAttachmentService));
            _parameterService = parameterService ?? throw new ArgumentNullException(nameof(parameterService));
            _periodService = periodService ?? throw new ArgumentNullException(nameof(periodService));
            // Loading here means a missing or unreadable decimal places parameter stops
            // construction with a FrameworkException, instead of surfacing later part way through
            // a posting.
            LoadDecimalPlaces();
        }

        /// <summary>
        /// //Carry the user fields header forward if required
        /// </summary>
        /// <param name="purchasingDocument"></param>
        /// <param name="accountingDocument"></param>
        private void CarryForwardUserfieldValues(PurchasingDocument purchasingDocument, AccountingDocument accountingDocument)
        {
            // Each header user field is copied only when its setting is both enabled and marked to
            // carry forward; otherwise the new accounting document keeps whatever value it was
            // created with.
            if (_invoiceSettings.Document.UserField1.CarryForward && _invoiceSettings.Document.UserField1.IsEnabled)
            {
                accountingDocument.UserField1 = purchasingDocument.UserField1;
            }
            if (_invoiceSettings.Document.UserField2.CarryForward && _invoiceSettings.Document.UserField2.IsEnabled)
            {
                accountingDocument.UserField2 = purchasingDocument.UserField2;
            }
            if (_invoiceSettings.Document.UserField3.CarryForward && _invoiceSettings.Document.UserField3.IsEnabled)
            {
                accountingDocument.UserField3 = purchasingDocument.UserField3;
            }
        }

        /// <summary>
        /// Carry the user field detail forward if required
        /// </summary>
        /// <param name="purchasingDetailLine"></param>
        /// <param name="accountingDetailLine"></param>
        private void CarryForwardUserfieldValues(PurchasingDetailLine purchasingDetailLine, AccountingDetailLine accountingDetailLine)
        {
            // Same rule as the header overload, but driven by the Details section of the invoice
            // settings rather than the Document section.
            if (_invoiceSettings.Details.UserField1.CarryForward && _invoiceSettings.Details.UserField1.IsEnabled)
            {
                accountingDetailLine.UserField1 = purchasingDetailLine.UserField1;
            }
            if (_invoiceSettings.Details.UserField2.CarryForward && _invoiceSettings.Details.UserField2.IsEnabled)
            {
                accountingDetailLine.UserField2 = purchasingDetailLine.UserField2;
            }
            if (_invoiceSettings.Details.UserField3.CarryForward && _invoiceSettings.Details.UserField3.IsEnabled)
            {
                accountingDetailLine.UserField3 = purchasingDetailLine.UserField3;
            }
        }

        /// <summary>
        /// Post invoice
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<PostedInvoiceResponse> PostInvoice(InvoicePostRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            // These relaxed options let the purchasing document pass validation regardless of
            // period start, tax dates and document age, and keep its input date. The same object
            // is extended further down and reused to validate and post the accounting document.
            DocumentPostingOptions postingOptions = new DocumentPostingOptions
            {
                AllowBeforePeriodStart = true,
                IgnoreTaxDates = true,
                AllowBeforeOldDays = true,
                PreserveInputDate = true
            };
            ValidationResult purchaseValidationResult =
                 await _purchasingDocumentService.Validate(
                      request.Document,
                      postingOptions);
            // A non-Ok outcome is reported through a failed response carrying the validation
            // errors, not by throwing, and this happens before any posting call is made.
            if (purchaseValidationResult.Outcome != ValidationResultOutcomes.Ok)
            {
                return PostedInvoiceResponse.Failed(purchaseValidationResult.Errors);
            }
            //Check for a nominal
            PurchaseLocation supplierAccount = _purchaseLocationService.Load(request.Document.AccountCode);
            // When the supplier has no VAT nominal, the input tax nominal parameter is used
            // instead; the substitute id is only assigned on the supplier object loaded here.
            if (supplierAccount.VatNominalId is null)
            {
                //fallback to the default
                string defaultTaxNominalCode = _parameterService.GetStringParameter(new StringParameter { Key = StringParameters.InputTaxNominal });
                if (string.IsNullOrWhiteSpace(defaultTaxNominalCode))
                {
                    throw new FrameworkException("Supplier is missing tax nominal and parameter fallback failed.");
                }
                Nominal defaultTaxNominal = _nominalService.Load(defaultTaxNominalCode);
                if (defaultTaxNominal is not null)
                {
                    supplierAccount.VatNominalId = defaultTaxNominal.Id;
                }
            }
            //Prevent posting to future periods
            Period todaysPeriod = _periodService.TodaysPeriod();
            // The comparison uses nullable DateTime, so if either period end is null the lifted >
            // yields false and the check passes. Example: an invoice period ending a month after
            // today's period end throws; an equal or earlier end is allowed.
            DateTime? invoicePeriodEnd = _periodService.Load(request.Document.YearCode, request.Document.PeriodCode).PeriodEnd;
            DateTime? todayPeriodEnd = todaysPeriod.PeriodEnd;
            if (invoicePeriodEnd > todayPeriodEnd)
            {
                throw new FrameworkException("Posting to future periods is not allowed.");
            }
            // Reloaded on every post, so changes to the purchasing module settings apply without
            // recreating the service; it must run before CarryForwardUserfieldValues and every
            // read of _invoiceSettings below.
            LoadInvoiceSettings();
            // Type is taken from the configured invoice document and is null when none is
            // configured. Number is provisional: it is overwritten with the posted purchasing
            // document's number just before the accounting post.
            AccountingDocument newAccountingDocument = new AccountingDocument
            {
                DocumentDate = request.Document.DocumentDate,
                Number = request.Document.Number,
                Type = this._invoiceSettings.InvoiceDocument?.Code,
                PeriodCode = request.Document.PeriodCode,
                YearCode = request.Document.YearCode,
                Comment = request.Document.Comment,
                Currency = request.CurrencyCode
            };
            CarryForwardUserfieldValues(request.Document, newAccountingDocument);
            //Roll of VAT lines if we do not post multi line
            //First, decide the Nominal Code to use
            Nominal vatNominal = null;
            // Only a FrameworkException from the load is rethrown with a clearer message; any
            // other exception propagates unchanged.
            try
            {
                vatNominal = _nominalService.Load(supplierAccount.VatNominalId.Value);
            }
            catch (FrameworkException)
            {
                throw new FrameworkException("Unable to access the VAT nominal.");
            }
            LedgerAccount taxAccount = null;
            // The tax account is looked up only when the VAT nominal has a ledger code; otherwise
            // every tax line built below has a null AccountCode.
            if (!string.IsNullOrEmpty(vatNominal?.LedgerCode))
            {
                taxAccount = _accountService.TaxAccountCode(
                     vatNominal.Code,
                     request.Document.DocumentDate);
            }
            // Each line is rounded before summing so the total matches the per-line values posted
            // below. Example at 2 places: costs 10.004 and 10.004 give 10.00 + 10.00 = 20.00,
            // whereas summing first would give 20.01.
            decimal totalNet = request.Document.DetailLines
                 .Sum(x => Extensions.Value(x.TotalCost).RoundTo(_decimalPlaces));
            // VAT is likewise computed and rounded per line, so this total equals the sum of the
            // tax lines in multi-line mode. Example: net 100.00 at rate 20 adds 20.00.
            decimal totalTax = request.Document.DetailLines.Sum(detailLine =>
                 CalculateVat(detailLine.TotalCost, detailLine.TaxRate));
            // Credits the supplier with the gross amount as a negative value, balancing the
            // positive net and tax lines. Example: net 100.00 plus tax 20.00 posts -120.00 here,
            // +20.00 in tax and +100.00 across the detail lines.
            AccountingDetailLine creditorLine = new AccountingDetailLine
            {
                AccountCode = supplierAccount.AccountCode,
                ValueInDocumentCurrency = (totalNet + totalTax) * -1,
                Status = "O",
                YearCode = request.Document.YearCode,
                PeriodCode = request.Document.PeriodCode,
                NominalCode = supplierAccount.NominalCode,
                Description = request.Document.SourceReference
            };
            newAccountingDocument.DetailLines.Add(creditorLine);
            //Post vat as single lines if required
            if (!_invoiceSettings.PostMultiLineVat)
            {
                AccountingDetailLine taxLine = new AccountingDetailLine
                {
                    NominalCode = vatNominal.Code,
                    AccountCode = taxAccount?.AccountCode,
                    DocumentDate = request.Document.DocumentDate,
                    YearCode = request.Document.YearCode,
                    PeriodCode = request.Document.PeriodCode,
                    ValueInDocumentCurrency = totalTax,
                    UserValue = totalNet,
                    Status = "O"
                };
                newAccountingDocument.DetailLines.Add(taxLine);
            }
            //Add details into current accounting document
            foreach (PurchasingDetailLine documentDetailLine in request.Document.DetailLines)
            {
                //Create a detail line
                var userValue = _invoiceSettings.PostMultiLineVat
                     ? CalculateVat(documentDetailLine.TotalCost, documentDetailLine.TaxRate)
                     : documentDetailLine.Quantity.GetValueOrDefault();
                AccountingDetailLine accountingDetailLine = new AccountingDetailLine
                {
                    NominalCode = documentDetailLine.NominalCode,
                    AccountCode = documentDetailLine.AccountCode,
                    DocumentDate = request.Document.DocumentDate,
                    YearCode = documentDetailLine.YearCode,
                    PeriodCode = documentDetailLine.PeriodCode,
                    ValueInDocumentCurrency = Extensions.Value(documentDetailLine.TotalCost).RoundTo(_decimalPlaces),
                    Description = documentDetailLine.Description,
                    TaxCode = documentDetailLine.TaxCode,
                    Status = "O",
                    Comment = documentDetailLine.Comment,
                    UserValue = userValue
                };
                CarryForwardUserfieldValues(documentDetailLine, accountingDetailLine);
                //Has the detail line got analysis fields
                if (documentDetailLine.DetailAnalysisFields.Any())
                {
                    accountingDetailLine.DetailAnalysisFields = ConvertToAccountingDetailAnalyses(documentDetailLine.DetailAnalysisFields);
                }
                newAccountingDocument.DetailLines.Add(accountingDetailLine);
            }
            //Post multi lines if required
            if (_invoiceSettings.PostMultiLineVat)
            {
                foreach (PurchasingDetailLine documentDetailLine in request.Document.DetailLines)
                {
                    decimal taxValue = CalculateVat(documentDetailLine.TotalCost, documentDetailLine.TaxRate);
                    AccountingDetailLine taxLine = new AccountingDetailLine
                    {
                        NominalCode = vatNominal?.Code,
                        AccountCode = taxAccount?.AccountCode,
                        DocumentDate = request.Document.DocumentDate,
                        Description = documentDetailLine.Description,
                        YearCode = documentDetailLine.YearCode,
                        PeriodCode = documentDetailLine.PeriodCode,
                        UserValue = Extensions.Value(documentDetailLine.TotalCost).RoundTo(_decimalPlaces),
                        Status = "O",
                        ValueInDocumentCurrency = taxValue,
                        TaxCode = documentDetailLine.TaxCode,
                        UserField1 = documentDetailLine.NominalCode,
                        UserField2 = documentDetailLine.AccountCode
                    };
                    newAccountingDocument.DetailLines.Add(taxLine);
                }
            }
            //Validate the accounting document then post it if it passes
            postingOptions.PostingDestination = this._invoiceSettings.PostingDestination;
            //Force the document currency source to document setting
            postingOptions.DocumentCurrencySource = DocumentCurrencySources.DocumentType;
            postingOptions.ComputeCurrencies = true;
            var accountingDocumentValidationResult = await _accountingDocumentService.Validate(newAccountingDocument, postingOptions);
            // A failed accounting validation returns before either document is posted.
            if (accountingDocumentValidationResult.Outcome != ValidationResultOutcomes.Ok)
            {
                return PostedInvoiceResponse.Failed(accountingDocumentValidationResult.Errors);
            }
            //Now lets post our purchasing doc, and then our accounting doc and then match them
            PurchasingDocument postedPurchasingDocument = await PostPurchasingDocument(request.Document);
            newAccountingDocument.Number = postedPurchasingDocument.Number;
            AccountingDocument postedAccountingDocument = await PostAccountingDocument(newAccountingDocument, postingOptions);
            MatchPurchasingToAccountingDocument(postedAccountingDocument, postedPurchasingDocument);
            return PostedInvoiceResponse.Successful(postedPurchasingDocument, postedAccountingDocument);
        }

        /// <summary>
        /// Carry forward the attachments from purchase order into accounting document
        /// </summary>
        /// <param name="purchasingDocumentId"></param>
        /// <param name="accountingDocumentId"></param>
        /// <returns></returns>
        /// <exception cref="FrameworkException"></exception>
        public async Task CarryForwardAttachments(int purchasingDocumentId, int accountingDocumentId)
        {
            // Only purchasing documents of type INV are accepted; any other type throws before any
            // attachment is loaded or added.
            PurchasingDocument invoice = _purchasingDocumentService.Load(purchasingDocumentId);
            if (invoice.Type != "INV")
            {
                throw new FrameworkException("Cannot progress attachments for type: " + invoice.Type);
            }
            // Access to the target accounting document is checked before any attachment is loaded
            // or added.
            _accountingDocumentAttachmentService.EnsureCanViewParent(accountingDocumentId);
            List<Braremex.Domain.Accounting.Attachment> attachmentsToAdd = _purchasingDocumentAttachmentService.LoadAttachmentsWithFilePath(purchasingDocumentId);
            foreach (Braremex.Domain.Accounting.Attachment attachment in attachmentsToAdd)
            {
                // Each attachment is re-pointed at the accounting document and added one at a
                // time, so an exception part way through leaves the earlier ones added.
                attachment.Type = AttachmentTypes.AccountingDocument;
                attachment.ParentId = accountingDocumentId;
                await _accountingDocumentAttachmentService.Add(attachment);
            }
        }

        /// <summary>
        /// Convert ot accounting document
        /// </summary>
        /// <param name="analysisFields"></param>
        /// <returns></returns>
        private static List<AccountingDetailAnalysisValue> ConvertToAccountingDetailAnalyses(
             List<PurchasingDetailAnalysisValue> analysisFields)
        {
            // Copies every field, including Id and DetailId, so the accounting analysis values
            // carry the purchasing identifiers unchanged.
            return analysisFields.Select(s =>
                      new AccountingDetailAnalysisValue
                      {
                          Id = s.Id,
                          DetailId = s.DetailId,
                          UserFieldId = s.UserFieldId,
                          UserfieldTitle = s.UserfieldTitle,
                          Value = s.Value
                      })
                      .ToList();
        }

        /// <summary>
        /// Post accounting document
        /// </summary>
        /// <param name="document"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        private async Task<AccountingDocument> PostAccountingDocument(AccountingDocument document, DocumentPostingOptions options)
        {
            // Switches the accounting service to normal mode before adding; the purchasing service
            // is switched separately, to MELRETIX, by the purchasing post and the matching step.
            _accountingDocumentService.ChangeApplicationMode(ApplicationModes.Normal);
            PostDocumentRequest<AccountingDocument> postDocumentRequest = new PostDocumentRequest<AccountingDocument>
            {
                Document = document,
                Options = options
            };
            AccountingDocument postedDocument = await _accountingDocumentService.Add(postDocumentRequest);
            // Detail lines are reloaded by the new document id so that matching works on the lines
            // as the service returns them, including the ReferenceNumber used for links.
            postedDocument.DetailLines = _accountingDocumentService.LoadDetailLines(postedDocument.Id);
            return postedDocument;
        }

        /// <summary>
        /// Post purchasing document
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        private async Task<PurchasingDocument> PostPurchasingDocument(PurchasingDocument document)
        {
            // Posts with its own options, equal to those PostInvoice first validated with, without
            // the destination and currency settings added later for the accounting document.
            _purchasingDocumentService.ChangeApplicationMode(ApplicationModes.MELRETIX);
            PostDocumentRequest<PurchasingDocument> postDocumentRequest = new PostDocumentRequest<PurchasingDocument>
            {
                Document = document,
                Options = new DocumentPostingOptions
                {
                    AllowBeforePeriodStart = true,
                    IgnoreTaxDates = true,
                    AllowBeforeOldDays = true,
                    PreserveInputDate = true
                }
            };
            PurchasingDocument postedDocument = await _purchasingDocumentService.Add(postDocumentRequest);
            postedDocument.DetailLines = _purchasingDocumentService.LoadDetailLines(postedDocument.Id);
            return postedDocument;
        }

        /// <summary>
        /// Inject links between accounting and PO
        /// </summary>
        /// <param name="accountingDocument"></param>
        /// <param name="purchasingDocument"></param>
        private void MatchPurchasingToAccountingDocument(AccountingDocument accountingDocument, PurchasingDocument purchasingDocument)
        {
            // Greedy one-to-one matching: each accounting line takes the first purchasing line not
            // yet matched whose nominal code, value and tax code are equal. matchedIds prevents a
            // purchasing line from being linked twice when several lines are identical, and
            // purchasing line ids must be non-null.
            this._purchasingDocumentService.ChangeApplicationMode(ApplicationModes.MELRETIX);
            List<int> matchedIds = new List<int>();
            foreach (AccountingDetailLine accountingDetailLine in accountingDocument.DetailLines)
            {
                PurchasingDetailLine foundDetailLine = null;
                // Lines with a ledger code must also match on account code, with a null accounting
                // account code compared as an empty string; lines without one skip the account
                // check.
                if (accountingDetailLine.LedgerCode != null)
                {
                    foundDetailLine = purchasingDocument.DetailLines
                         .Where(x => !matchedIds.Contains(x.Id.Value))
                         .FirstOrDefault(p =>
                              p.NominalCode.Equals(accountingDetailLine.NominalCode) &&
                              p.TotalCost.Equals(accountingDocument.Currency == null
                                   ? accountingDetailLine.ValueInHomeCurrency
                                   : accountingDetailLine.ValueInDocumentCurrency) &&
                              p.TaxCode.Equals(accountingDetailLine.TaxCode) &&
                              p.AccountCode.Equals(accountingDetailLine.AccountCode != null
                                   ? accountingDetailLine.AccountCode
                                   : string.Empty));
                }
                else
                {
                    foundDetailLine = purchasingDocument
                         .DetailLines.Where(x => !matchedIds.Contains(x.Id.Value))
                         .FirstOrDefault(p =>
                              (p.NominalCode.Equals(accountingDetailLine.NominalCode) &&
                               (p.TotalCost.Equals(accountingDocument.Currency == null
                                        ? accountingDetailLine.ValueInHomeCurrency
                                        : accountingDetailLine.ValueInDocumentCurrency)) &&
                               p.TaxCode.Equals(accountingDetailLine.TaxCode)));
                }
                // Each match records a link from the purchasing line's reference to the accounting
                // line's reference carrying the purchase quantity; accounting lines without a
                // match get no link.
                if (foundDetailLine is not null)
                {
                    //We matched so match them
                    matchedIds.Add(foundDetailLine.Id.Value);
                    PurchasingDetailLink newPurchasingDetailLink = new PurchasingDetailLink
                    {
                        Quantity = foundDetailLine.Quantity,
                        SourceReferenceNumber = foundDetailLine.ReferenceNumber,
                        TargetReferenceNumber = accountingDetailLine.ReferenceNumber
                    };
                    this._purchasingDocumentService.AddDetailLink(newPurchasingDetailLink);
                }
            }
        }

        /// <summary>
        /// Calculate the vat charge
        /// </summary>
        /// <param name="net"></param>
        /// <param name="rate"></param>
        /// <returns></returns>
        private decimal CalculateVat(decimal? net, decimal? rate)
        {
            // Rounds the net first and the product again; rate is a percentage and must be
            // non-null. Example at 2 places: net 45.504 rounds to 45.50, times 0.175 gives 7.9625,
            // rounding to 7.96.
            decimal netValue = Extensions.Value(net).RoundTo(this._decimalPlaces);
            decimal rateValue = rate.Value / 100M;
            return (netValue * rateValue).RoundTo(this._decimalPlaces);
        }

        /// <summary>
        /// Load legacy purchase invoice settings
        /// </summary>
        private void LoadInvoiceSettings()
        {
            // Reads the purchasing module's stored settings; a missing settings object or a
            // missing Invoice section throws rather than leaving _invoiceSettings null.
            LoadModuleSettingRequest loadSettingRequest = new LoadModuleSettingRequest
            {
                ModuleName = "purchasing",
                SettingName = "PurchasingSettings"
            };
            PurchaseSettings purchaseSettings = this._moduleSettingService.LoadSetting<PurchaseSettings>(loadSettingRequest);
            if (purchaseSettings == null)
            {
                throw new FrameworkException("Could not find purchasing settings");
            }
            if (purchaseSettings.Invoice == null)
            {
                throw new FrameworkException("Could not find invoice settings");
            }
            _invoiceSettings = purchaseSettings.Invoice;
        }

        /// <summary>
        /// Get decimal settings from the flat db
        /// </summary>
        private void LoadDecimalPlaces()
        {
            try
            {
                // Any failure reading the parameter, not only a missing key, is wrapped in a
                // FrameworkException that keeps the original as its inner exception.
                _decimalPlaces = _parameterService.GetNumericParameter(new NumericParameter
                {
                    Key = NumericParameters.DecimalPlaces
                });
            }
            catch (Exception ex)
            {
                throw new FrameworkException("Failed to load decimal places", ex);
            }
        }

        /// <summary>
        /// Disposes each held service except the parameter and period services, which are left
        /// untouched.
        /// </summary>
        public void Dispose()
        {
            this._purchasingDocumentService?.Dispose();
            this._accountingDocumentService?.Dispose();
            this._moduleSettingService?.Dispose();
            this._purchaseLocationService?.Dispose();
            this._accountService?.Dispose();
            this._nominalService?.Dispose();
            this._accountingDocumentAttachmentService?.Dispose();
            this._purchasingDocumentAttachmentService?.Dispose();
        }
    }
}
