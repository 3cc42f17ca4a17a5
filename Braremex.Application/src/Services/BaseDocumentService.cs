/*
 * Provides the shared document operations that concrete document services inherit. These cover
 * permission checks, document numbering, moving documents between periods, copying posting options
 * onto the business object, running SQL scripts keyed by document type and number, and checks run
 * before posting. Most public methods reject blank string arguments first and then hand off to the
 * business object held by the base class. Posting options are written onto that business object's
 * Options, so they affect later calls made through it. Document validation gathers every problem
 * and then throws them together, using the injected location and period services for its lookups.
 */
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Requests;
using MELRETIXNetObjects;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using static MELRETIXNetObjects.PSFBO_Documents_Base;
using static MELRETIXNetObjects.MELRETIXNetSystem;

namespace Braremex.Application.Services
{
    /// <summary>
    /// Base for services over one kind of document entity; the base class supplies the session, the
    /// business object and the data context, and derived classes add type-specific behaviour on top
    /// of the helpers here.
    /// </summary>
    public abstract class BaseDocumentService<TEntityImplementation> : DataItemSecurityBaseService<TEntityImplementation, PSFCI_Document.FieldIndices, IPSFBO_Documents>, IBaseDocumentService
        where TEntityImplementation : class, new()
    {
        /// <summary>
        /// Protected so that derived services can run their own SQL; ExecuteDocumentScript uses it
        /// for scripts bound to a single document.
        /// </summary>
        protected readonly ISqlExecutor SqlExecutor;
        private readonly IPurchaseLocationService _purchaseLocationService;
        private readonly ISalesLocationService _salesLocationService;
        /// <summary>
        /// Protected so that derived services can query periods; ValidateDocument uses it to reject
        /// documents whose year and period do not exist.
        /// </summary>
        protected readonly IPeriodService _periodService;
        private readonly INominalService _nominalService;
        /// <summary>
        /// Each derived service supplies its own list of document types; nothing in this class
        /// reads it.
        /// </summary>
        public abstract List<string> CreatableDocumentTypes();
        protected BaseDocumentService(IPSFSession session, IPSFBO_Documents businessObject, IParameterService parameterService, IPurchaseLocationService purchaseLocationService, ISalesLocationService salesLocationService,
            IStandardDataContext dataContext, ISqlExecutor sqlExecutor, IPeriodService periodsService, INominalService nominalService)
            : base(session, businessObject, parameterService, dataContext)
        {
            // Every dependency is checked at construction, so a missing service fails here rather
            // than later as a null reference inside a lookup or validation call.
            if (sqlExecutor == null) throw new ArgumentNullException("sqlExecutor");
            if (purchaseLocationService == null) throw new ArgumentNullException("purchaseLocationService");
            if (salesLocationService == null) throw new ArgumentNullException("salesLocationService");
            if (periodsService == null) throw new ArgumentException("periodsService");
            if (nominalService == null) throw new ArgumentException("nominalService");
            SqlExecutor = sqlExecutor;
            _purchaseLocationService = purchaseLocationService;
            _salesLocationService = salesLocationService;
            _periodService = periodsService;
            _nominalService = nominalService;
        }
        /// <summary>
        /// Each access creates a log named for this generic base type, so messages from all derived
        /// services share that category.
        /// </summary>
        protected override Log Log { get { return Log.CreateFor<BaseDocumentService<TEntityImplementation>>(); } }
        /// <summary>
        /// CanCreate reports the initial status through its ref argument, but this method discards
        /// it and returns only the permission flag; use InitialStatusForType when the status is
        /// needed.
        /// </summary>
        public bool CanCreateDocument(string documentType)
        {
            if (string.IsNullOrWhiteSpace(documentType))
            {
                throw new EmptyArgumentException("documentType");
            }
            Log.Debug($"Checking if current user can create document type: {documentType}");
            var initialStatus = string.Empty;
            return BusinessObject.CanCreate(documentType, ref initialStatus);
        }
        /// <summary>
        /// Calls the same permission check as CanCreateDocument but throws when creation is
        /// refused, so a returned status always belongs to a type the current user may create.
        /// </summary>
        public string InitialStatusForType(string documentType)
        {
            if (string.IsNullOrWhiteSpace(documentType))
            {
                throw new EmptyArgumentException("documentType");
            }
            Log.Debug($"Checking the initial status for: {documentType}");
            var initialStatus = string.Empty;
            if (!BusinessObject.CanCreate(documentType, ref initialStatus))
            {
                throw new FrameworkException($"The current user is not permitted to create documents of type: '{documentType}'");
            }

            return initialStatus;
        }
        /// <summary>
        /// Passes an empty account code so that only the nominal code is checked; a null company
        /// code is sent as an empty string.
        /// </summary>
        public bool UserCanPostToNominal(CanPostToNominalRequest request)
        {
            if (request == null) throw new ArgumentNullException("request");
            if (string.IsNullOrWhiteSpace(request.NominalCode))
            {
                throw new EmptyArgumentException("NominalCode");
            }
            Log.Debug($"Checking if current user can post to nominal: {request.NominalCode}");
            return BusinessObject.UserCanPostToNominalAccount(request.NominalCode, string.Empty, request.CompanyCode ?? string.Empty);
        }

        /// <summary>
        /// Both the nominal and the account code must be non-blank here, unlike
        /// UserCanPostToNominal, which sends an empty account code.
        /// </summary>
        public bool UserCanPostToNominalAccount(CanPostToNominalAccountRequest request)
        {
            if (request == null) throw new ArgumentNullException("request");
            if (string.IsNullOrWhiteSpace(request.NominalCode))
            {
                throw new EmptyArgumentException("NominalCode");
            }
            if (string.IsNullOrWhiteSpace(request.AccountCode))
            {
                throw new EmptyArgumentException("AccountCode");
            }
            Log.Debug($"Checking if current user can post to nominal account: {request.NominalCode}/{request.AccountCode}");
            return BusinessObject.UserCanPostToNominalAccount(request.NominalCode, request.AccountCode, request.CompanyCode ?? string.Empty);
        }
        public int NextDocumentNumber(string documentType)
        {
            if (string.IsNullOrWhiteSpace(documentType))
            {
                throw new EmptyArgumentException("documentType");
            }
            // int.MinValue serves as a sentinel, so a call that reports success but never writes a
            // number is still treated as a failure.
            int docNum = int.MinValue;

            // getNextDoc asks for the next number to use, and skipDocCheck is false, so the
            // business object's document check is not skipped.
            if (BusinessObject.GetDocNum(documentType, ref docNum, skipDocCheck: false, getNextDoc: true) != DNERR.DNERR_SUCCESS || docNum == int.MinValue)
            {
                throw new FrameworkException("Failed to retrieve next document number");
            }
            return docNum;
        }
        /// <summary>
        /// Unlike the overload below, no year or period is passed, so the business object picks the
        /// target period; only the document type is checked for blankness.
        /// </summary>
        public void MoveDocumentIntoCurrentPeriod(string documentType, int documentNumber)
        {
            if (string.IsNullOrWhiteSpace(documentType))
            {
                throw new EmptyArgumentException("documentType");
            }
            BusinessObject.MoveDocIntoPeriod(documentType, documentNumber);
        }

        /// <summary>
        /// All three codes must be non-blank; the document number is passed through without any
        /// range check.
        /// </summary>
        public void MoveDocumentIntoPeriod(string documentType, int documentNumber, string yearCode, string periodCode)
        {
            if (string.IsNullOrWhiteSpace(documentType))
            {
                throw new EmptyArgumentException("documentType");
            }
            if (string.IsNullOrWhiteSpace(yearCode))
            {
                throw new EmptyArgumentException("yearCode");
            }
            if (string.IsNullOrWhiteSpace(periodCode))
            {
                throw new EmptyArgumentException("periodCode");
            }
            BusinessObject.MoveDocIntoPeriod(documentType, documentNumber, yearCode, periodCode);
        }
        /// <summary>
        /// Copies only the options that carry a value onto the business object; any option left
        /// null keeps whatever setting the business object already has, including one written by an
        /// earlier call.
        /// </summary>
        protected void ApplyPostingOptions(DocumentPostingOptions options)
        {
            Log.Debug("Applying posting options");
            if (options.PostingDestination.HasValue)
            {
                BusinessObject.Options.PostingDestination = options.PostingDestination.Value;
                Log.Debug($"{nameof(options.PostingDestination)} set to '{options.PostingDestination.Value}'");

            }
            if (options.CheckAllDates.HasValue)
            {
                BusinessObject.Options.CheckAllDates = options.CheckAllDates.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.CheckAllDates)} set to '{options.CheckAllDates.Value}'");
            }
            if (options.AllowAfterPeriodEnd.HasValue)
            {
                BusinessObject.Options.AllowAfterPeriodEnd = options.AllowAfterPeriodEnd.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.AllowAfterPeriodEnd)} set to '{options.AllowAfterPeriodEnd.Value}'");
            }
            if (options.AllowBeforePeriodStart.HasValue)
            {
                BusinessObject.Options.AllowBeforePeriodStart = options.AllowBeforePeriodStart.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.AllowBeforePeriodStart)} set to '{options.AllowBeforePeriodStart.Value}'");
            }
            if (options.AllowBeforeOldDays.HasValue)
            {
                BusinessObject.Options.AllowBeforeOldDays = options.AllowBeforeOldDays.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.AllowBeforeOldDays)} set to '{options.AllowBeforeOldDays.Value}'");
            }
            if (options.AllowAfterToday.HasValue)
            {
                BusinessObject.Options.AllowAfterToday = options.AllowAfterToday.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.AllowAfterToday)} set to '{options.AllowAfterToday.Value}'");
            }
            if (options.AllowPostToClosedPeriod.HasValue)
            {
                BusinessObject.Options.AllowPostToClosedPeriod = options.AllowPostToClosedPeriod.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.AllowPostToClosedPeriod)} set to '{options.AllowPostToClosedPeriod.Value}'");
            }
            // Several option names differ from the business object property they set, for example
            // UseAlternateDocumentNumber feeds UseAlternateDocNum and NoCrossReference later feeds
            // NoXref.
            if (options.UseAlternateDocumentNumber.HasValue)
            {
                BusinessObject.Options.UseAlternateDocNum = options.UseAlternateDocumentNumber.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.UseAlternateDocumentNumber)} set to '{options.UseAlternateDocumentNumber.Value}'");
            }
            if (options.ComputeCurrencies.HasValue)
            {
                BusinessObject.Options.ComputeCurrencies = options.ComputeCurrencies.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.ComputeCurrencies)} set to '{options.ComputeCurrencies.Value}'");
            }
            if (options.DocumentCurrencySource.HasValue)
            {
                BusinessObject.Options.DocCurrencySource = options.DocumentCurrencySource.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.DocumentCurrencySource)} set to '{options.DocumentCurrencySource.Value}'");
            }
            if (options.IgnoreInputAllowed.HasValue)
            {
                BusinessObject.Options.IgnoreInputAllowed = options.IgnoreInputAllowed.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.IgnoreInputAllowed)} set to '{options.IgnoreInputAllowed.Value}'");
            }
            if (options.IgnoreTaxDates.HasValue)
            {
                BusinessObject.Options.IgnoreTaxDates = options.IgnoreTaxDates.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.IgnoreTaxDates)} set to '{options.IgnoreTaxDates.Value}'");
            }
            if (options.ReversePosting.HasValue)
            {
                BusinessObject.Options.ReversePosting = options.ReversePosting.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.ReversePosting)} set to '{options.ReversePosting.Value}'");
            }

            if (options.TestMode.HasValue)
            {
                BusinessObject.Options.TestMode = options.TestMode.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.TestMode)} set to '{options.TestMode.Value}'");
            }
            // String options are tested with IsNullOrWhiteSpace rather than HasValue, so an empty
            // or blank document type leaves the existing reversing type in place.
            if (!string.IsNullOrWhiteSpace(options.ReversingDocumentType))
            {
                BusinessObject.Options.ReversingDocType = options.ReversingDocumentType;
                Log.Debug($"ReversingDocumentType set to '{options.ReversingDocumentType}'");
            }
            if (options.ReversingDocumentNumber.HasValue)
            {
                BusinessObject.Options.ReversingDocNum = options.ReversingDocumentNumber.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.ReversingDocumentNumber)} set to '{options.ReversingDocumentNumber.Value}'");
            }
            if (!string.IsNullOrWhiteSpace(options.ReversingDocumentYear))
            {
                BusinessObject.Options.ReversingDocYear = options.ReversingDocumentYear;
                Log.Debug($"ReversingDocumentYear set to '{options.ReversingDocumentYear}'");
            }
            if (!string.IsNullOrWhiteSpace(options.ReversingDocumentPeriod))
            {
                BusinessObject.Options.ReversingDocPeriod = options.ReversingDocumentPeriod;
                Log.Debug($"ReversingDocumentPeriod set to '{options.ReversingDocumentPeriod}'");
            }
            if (options.ReversingDocumentDate.HasValue)
            {
                BusinessObject.Options.ReversingDocDate = options.ReversingDocumentDate.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.ReversingDocumentDate)} set to '{options.ReversingDocumentDate.Value}'");
            }
            if (options.ForceUserValues.HasValue)
            {
                BusinessObject.Options.ForceUserValues = options.ForceUserValues.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.ForceUserValues)} set to '{options.ForceUserValues.Value}'");
            }
            if (options.RelaxValidation.HasValue)
            {
                BusinessObject.Options.RelaxValidation = options.RelaxValidation.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.RelaxValidation)} set to '{options.RelaxValidation.Value}'");
            }
            if (options.PostingFromHold.HasValue)
            {
                BusinessObject.Options.PostingFromHold = options.PostingFromHold.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.PostingFromHold)} set to '{options.PostingFromHold.Value}'");
            }
            if (options.DontDeleteHoldComments.HasValue)
            {
                // The inverted name is kept: setting DontDeleteHoldComments to true sets
                // NoDeleteHoldComments to true.
                BusinessObject.Options.NoDeleteHoldComments = options.DontDeleteHoldComments.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.DontDeleteHoldComments)} set to '{options.DontDeleteHoldComments.Value}'");
            }
            if (options.DirectAllocation.HasValue)
            {
                BusinessObject.Options.DirectAllocation = options.DirectAllocation.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.DirectAllocation)} set to '{options.DirectAllocation.Value}'");
            }
            if (options.IgnorePaymentTerms.HasValue)
            {
                BusinessObject.Options.IgnorePaymentTerms = options.IgnorePaymentTerms.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.IgnorePaymentTerms)} set to '{options.IgnorePaymentTerms.Value}'");
            }
            if (options.MissingMandatoryUserfieldAction.HasValue)
            {
                BusinessObject.Options.MissingMandatoryUserfield = options.MissingMandatoryUserfieldAction.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.MissingMandatoryUserfieldAction)} set to '{options.MissingMandatoryUserfieldAction.Value}'");
            }
            if (options.PreserveInputDate.HasValue)
            {
                BusinessObject.Options.PreserveInputDate = options.PreserveInputDate.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.PreserveInputDate)} set to '{options.PreserveInputDate.Value}'");
            }
            if (options.DefaultPeriodMethod.HasValue)
            {
                BusinessObject.Options.DefaultPeriodMethod = options.DefaultPeriodMethod.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.DefaultPeriodMethod)} set to '{options.DefaultPeriodMethod.Value}'");
            }
            if (options.NoCrossReference.HasValue)
            {
                BusinessObject.Options.NoXref = options.NoCrossReference.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.NoCrossReference)} set to '{options.NoCrossReference.Value}'");
            }
            if (options.CrossReferenceMode.HasValue)
            {
                BusinessObject.Options.XRefMode = options.CrossReferenceMode.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.CrossReferenceMode)} set to '{options.CrossReferenceMode.Value}'");
            }
            if (options.DisableBudgetCheck.HasValue)
            {
                BusinessObject.Options.DisableBudgetCheck = options.DisableBudgetCheck.Value;
                Log.Debug($"{nameof(DocumentPostingOptions.DisableBudgetCheck)} set to '{options.DisableBudgetCheck.Value}'");
            }
            Log.Debug("Finished applying posting options");
        }
        /// <summary>
        /// Binds the document type and number as the DOCTYPE and DOCNUM parameters of the given SQL
        /// and returns the integer that the executor reports.
        /// </summary>
        protected int ExecuteDocumentScript(string sql, string documentType, int documentNumber)
        {
            var sqlParameters = new List<SqlParameter>
            {
                new SqlParameter
                {
                    // The type parameter is declared as NVarChar with a size of 4.
                    ParameterName = "DOCTYPE",
                    SqlDbType = System.Data.SqlDbType.NVarChar,
                    Size = 4,
                    Value = documentType
                },
                new SqlParameter
                {
                    ParameterName = "DOCNUM",
                    SqlDbType = System.Data.SqlDbType.Int,
                    Value = documentNumber
                }
            };
            return SqlExecutor.ExecuteQuery(sql, sqlParameters);
        }
        /// <summary>
        /// Runs checks before posting and throws a single BusinessObjectException listing every
        /// failure; when all checks pass it returns without doing anything.
        /// </summary>
        protected void ValidateDocument(IPSFNetDataItem document)
        {
            var errors = new List<string>();
            // A limit of 1 is enough because only existence matters. The security filter means a
            // code the current user cannot view is reported as invalid.
            var lookupOptions = new LoadOptions { SecurityFilter = Domain.Common.SecurityFilters.ApplySecurityWithView, Limit = 1 };
            // Supplier and delivery location checks run only in PMC mode; in any other mode only
            // the period is checked.
            if (MelretixNetSession.AppMode == AppModes.PMC)
            {
                if (document.Value((int)FieldIndices.DocumentIndices.idxSupplierCode) != null)
                {
                    // The supplier code goes into a quoted filter string after its double quotes
                    // are doubled, so a code of AB"C is searched as AB""C.
                    lookupOptions.Filter = $"Code.Equals(\"{QuoteFilterText(document.Value((int)FieldIndices.DocumentIndices.idxSupplierCode))}\")";
                    var supplier = _purchaseLocationService.LoadAll(lookupOptions);
                    if (!supplier.Any())
                        errors.Add($"The supplier '{document.Value((int)FieldIndices.DocumentIndices.idxSupplierCode)}' is invalid or could not be posted to.");
                }
                // The delivery location is skipped when it is null or DBNull, while the supplier
                // check above skips only null.
                if (document.Value((int)FieldIndices.DocumentIndices.idxDeliveryLocationCode) != null && document.Value((int)FieldIndices.DocumentIndices.idxDeliveryLocationCode) != System.DBNull.Value)
                {
                    // The same options object is reused, so this assignment replaces the supplier
                    // filter before the sales location lookup runs.
                    lookupOptions.Filter = $"Code.Equals(\"{QuoteFilterText(document.Value((int)FieldIndices.DocumentIndices.idxDeliveryLocationCode))}\")";
                    var customer = _salesLocationService.LoadAll(lookupOptions);
                    if (!customer.Any())
                        errors.Add($"The delivery location '{document.Value((int)FieldIndices.DocumentIndices.idxDeliveryLocationCode)}' is invalid or could not be posted to.");
                }
            }
            //validate period details
            var year = CUtils.DataValueAsStr(document, (int)FieldIndices.DocumentIndices.idxYearCode);
            var period = CUtils.DataValueAsStr(document, (int)FieldIndices.DocumentIndices.idxPeriodCode);
            // Only a result of DoesNotExist adds an error; any other period type returned by
            // CheckPeriod lets the document through this check.
            if (_periodService.CheckPeriod(year, period, true) == Domain.Common.PeriodTypes.DoesNotExist)
            {
                errors.Add($"The document period '" + year + "." + period + "' is invalid or could not be posted to.");
            }
            // Errors are joined with new lines, so a document with a bad supplier and a bad period
            // reports both messages in one exception.
            if (errors.Count > 0)
            {
                throw new BusinessObjectException(string.Join(Environment.NewLine, errors));
            }
        }
        /// <summary>
        /// Turns a field value into text for a filter literal by doubling each double quote; a null
        /// value becomes an empty string, so the lookup searches for an empty code.
        /// </summary>
        private static string QuoteFilterText(object value)
        {
            var text = Convert.ToString(value) ?? string.Empty;
            return text.Replace("\"", "\"\"");
        }
    }
}
