/*
 * Loads a purchasing accounting document by type and number and builds a response holding its
 * control account, reference and net, VAT and total values. LoadDetailLines supplies pairs whose
 * first item marks a VAT line and whose second item is the detail line, with the control line
 * first. LoadParameterNominal reads one user field value from the VAT input account in the
 * parameters ledger. The injected data context is shared by every method and is disposed with the
 * service.
 */
using System;
using System.Linq;
using Braremex.Application.Common.Generics;
using Braremex.Data.Common;
using Braremex.Domain.Accounting;
using Braremex.Domain.Exceptions;
using Braremex.Module.Purchasing.Application.Common;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.Application
{
    public partial class AccountingDocumentDisplayService:IAccountingDocumentDisplayService
    {
        private readonly IStandardDataContext _standardDataContext;
        private const string ParametersLedger = "PARAMETERS";
        private const string VatInputAccount = "VATINPUTREG";
        private const string ParameterNominal = "Parameter Nominal";
        private const string ElementNominal = "Element Nominal";

        public AccountingDocumentDisplayService(IStandardDataContext standardDataContext)
        {
            _standardDataContext = standardDataContext ?? throw new ArgumentNullException(nameof(standardDataContext));
        }


        /// <summary>
        /// Throws ArgumentNullException for a null type and FrameworkException when the document,
        /// its detail lines or its control account cannot be found.
        /// </summary>
        public AccountingDocumentResponse LoadAccountingDocument(string documentType, int documentNumber)
        {
            if (documentType == null)
            {
                throw new ArgumentNullException(nameof(documentType));
            }
            var accountingDocument = _standardDataContext.AccountingDocuments.AsQueryable().FirstOrDefault(x => x.Type == documentType && x.Number == documentNumber);
            if (accountingDocument == null)
            {
                throw new FrameworkException($"Could not find '{documentType}.{documentNumber}'");
            }
            accountingDocument.Comment = _standardDataContext.Comments.AsQueryable()
                                             .FirstOrDefault(x => x.Id == accountingDocument.CommentId);
            var detailLines = LoadDetailLines(accountingDocument.Id);
            if (detailLines == null || detailLines.Count == 0)
            {
                throw new FrameworkException($"Could not load detail lines on '{documentType}.{documentNumber}'");
            }
            // The first detail line is the control line: its ledger and account codes locate the
            // control account, and it supplies the authorisation user, the reference and the
            // status.
            var control = detailLines[0].Item2;
            var controlAccount = _standardDataContext.NameAccounts.AsQueryable().FirstOrDefault(x => x.LedgerCode == control.LedgerCode && x.Code == control.AccountCode);
            if (controlAccount == null)
            {
                throw new FrameworkException($"Could not locate the control account for '{documentType}'.{documentNumber}");
            }
            accountingDocument.AuthorisationUserId = control.AuthorisationUserId;
            var response = new AccountingDocumentResponse
            {
                ControlAccount = controlAccount,
                Document = accountingDocument,
                Reference = control.Description
            };
            // Starts at 1 so the control line is kept out of the totals.
            for (int i = 1; i < detailLines.Count; i++)
            {
                var detailLine = detailLines[i].Item2;
                if (detailLines[i].Item1)
                {
                    // Documents with no currency are totalled in home currency values; all others
                    // are totalled in document currency values.
                    response.TotalVat += string.IsNullOrEmpty(accountingDocument.Currency) ? detailLine.ValueInHomeCurrency : detailLine.ValueInDocumentCurrency;
                }
                else
                {
                    response.TotalNet += string.IsNullOrEmpty(accountingDocument.Currency) ? detailLine.ValueInHomeCurrency : detailLine.ValueInDocumentCurrency;
                    // Net lines take the control line's status unless that status is "O".
                    if (control.Status != "O")
                    {
                        detailLines[i].Item2.Status = control.Status;
                    }

                }
            }

            // For example, net lines of 100 and 50 and a VAT line of 30 give a TotalNet of 150, a
            // TotalVat of 30 and a TotalValue of 180.
            response.TotalValue = response.TotalNet + response.TotalVat;
            // Only non-VAT lines are exposed on the document, and RemoveAt(0) then drops the first
            // of them, the control line when it is unflagged.
            response.Document.DetailLines = detailLines.Where(x=>!x.Item1).Select(x=>x.Item2).ToList();
            response.Document.DetailLines.RemoveAt(0);
            return response;
        }      
        
        /// <summary>
        /// Takes the first user field definition titled either nominal name, joins that field's
        /// values to the VATINPUTREG account in the PARAMETERS ledger by account id, and returns
        /// the first value or null.
        /// </summary>
        private string LoadParameterNominal()
        {
            var coreAccounts = _standardDataContext.CoreAccounts.AsQueryable();
            var parameterNominalFieldId = _standardDataContext.UserfieldDefinitions.AsQueryable()
                .FirstOrDefault(x => x.Title == ParameterNominal || x.Title == ElementNominal)?.Id;
            var nominalFieldValues = _standardDataContext.AccountUserfieldValues.AsQueryable().Where(x => x.UserFieldId == parameterNominalFieldId);
            return coreAccounts.Where(account => account.LedgerCode == ParametersLedger && account.Code == VatInputAccount)
                .Join
                (
                    nominalFieldValues,
                    account => new { AccountId = account.Id },
                    userField => new { userField.AccountId },
                    (account, userField) => userField.Value
                )
                .FirstOrDefault();
        }

        /// <summary>
        /// Disposes the data context passed to the constructor, so callers should not use it after
        /// this.
        /// </summary>
        public void Dispose()
        {
            _standardDataContext?.Dispose();
        }
    }
}
