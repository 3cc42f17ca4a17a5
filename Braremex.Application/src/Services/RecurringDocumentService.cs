/*
 * Reads recurring documents from the data context and validates them through the business object.
 * The list loaders return every row shaped by load options; the caller's options are checked
 * before use, and the parameterless overload uses view-only options. Load by name fails with a
 * FrameworkException instead of returning null. Validate copies the document into a
 * PSFCI_RecurringDocument data item, has the business object validate it and converts that result
 * into a ValidationResult.
 */
namespace Braremex.Application.Services
{
  using Common;
  using Common.Accounting;
  using Braremex.Common;
  using Data.Common;
  using Domain;
  using Domain.Accounting;
  using Domain.Common;
  using Domain.Exceptions;
  using MELRETIXNetObjects;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using Task = System.Threading.Tasks.Task;

  public class RecurringDocumentService : NetDataItemServiceBase<RecurringDocument, PSFCI_RecurringDocument.FieldIndices, MELRETIXNetObjects.IPSFBO_Documents>,
    IRecurringDocumentService
  {
    public RecurringDocumentService(IPSFSession melretixNetSession, IPSFBO_Documents businessObject, IStandardDataContext dataContext)
      : base(melretixNetSession, businessObject, dataContext)
    {
      // This is used when doing validation.
      ChangeApplicationMode(ApplicationModes.Data);
    }

    protected override Log Log
    {
      get { return Log.CreateFor<RecurringDocumentService>(); }
    }

    public List<RecurringDocument> LoadAll()
    {
      Log.Debug("Loading all recurring documents...");

      // View-only options are used because these rows are only read here.
      var recurringDocuments = DataContext.RecurringDocuments.AsQueryable().ApplyLoadOptions(LoadOptions.ViewOnly()).ToList();

      Log.Debug(string.Format("{0} recurring documents loaded.", recurringDocuments.Count));
      return recurringDocuments;
    }

    public List<RecurringDocument> LoadAll(LoadOptions options)
    {
      if (options == null)
      {
        throw new ArgumentNullException("options");
      }

      // Options are checked against RecurringDocument before their filter, order and security
      // filter are logged and applied.
      options.ValidateFor<RecurringDocument>();

      Log.Debug(string.Format("Loading all recurring documents with filter '{0}' order: '{1}' security: '{2}'", options.Filter, options.Order, options.SecurityFilter));

      var recurringDocuments = DataContext.RecurringDocuments.AsQueryable().ApplyLoadOptions(options).ToList();

      Log.Debug(string.Format("{0} recurring documents loaded.", recurringDocuments.Count));
      return recurringDocuments;
    }

    public RecurringDocument Load(string name)
    {
      if (string.IsNullOrWhiteSpace(name))
      {
        throw new EmptyArgumentException("name");
      }

      Log.Debug("Loading recurring document with name '" + name + "'...");

      // SingleOrDefault throws if two recurring documents share the same name.
      var recurringDocument = DataContext.RecurringDocuments.AsQueryable().ApplyLoadOptions(LoadOptions.ViewOnly()).SingleOrDefault(x => x.Name == name);

      if (recurringDocument == null)
      {
        var notFoundMessage = "A recurring document with name '" + name + "' could not be found.";
        Log.Debug(notFoundMessage);

        // A missing name is an error here, so callers never receive null from this method.
        throw new FrameworkException(notFoundMessage);
      }

      Log.Debug("Recurring document with name '" + name + "' loaded.");
      return recurringDocument;
    }

    public async Task<ValidationResult> Validate(RecurringDocument recurringDocument)
    {
      if (recurringDocument == null)
      {
        throw new ArgumentNullException("recurringDocument");
      }

      return await Task.Run(() =>
      {
        // The business object validates its own data-item type, so a fresh PSFCI_RecurringDocument
        // is filled from the domain object before the check.
        var recurringDocumentDataItem = new PSFCI_RecurringDocument();
        PopulateNetDataItemProperties(recurringDocumentDataItem, recurringDocument);

        var result = BusinessObject.ValidateData(recurringDocumentDataItem);
        // The business object's raw result is converted into the service-level ValidationResult
        // that callers await.
        return this.CreateValidationResult(result);
      });
    }
  }
}
