/*
 * Serves userfield definitions. Reads run as queries against the data context's
 * UserfieldDefinitions set, while add, update, delete and validate go through the injected
 * business object. Each write fills a data item from the domain object and hands it to UpdateData.
 * It then passes the result to EnsureBusinessObjectSuccess before converting the item back.
 * LoadAllForLedger joins the two paths: it asks the ledger userfield definition service for the
 * ledger's links and turns their userfield IDs into a filter for LoadAll. The ledger service is
 * disposed together with this service.
 */
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Exceptions;
using MELRETIXNetObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Braremex.Application.Services
{
	public class UserfieldDefinitionService : NetDataItemServiceBase<UserfieldDefinition, PSFCI_UserFieldDefinition.FieldIndices, IPSFBO_Misc>, IUserfieldDefinitionService
	{
		/// <summary>
		/// Supplies the ledger-to-userfield links that LoadAllForLedger turns into an ID filter,
		/// and is disposed in Dispose.
		/// </summary>
		private readonly ILedgerUserfieldDefinitionService _ledgerUserfieldDefinitionService;

		public UserfieldDefinitionService(IPSFSession melretixNetSession, IPSFBO_Misc businessObject, ILedgerUserfieldDefinitionService ledgerUserfieldDefinitionService, IStandardDataContext dataContext) : base(melretixNetSession, businessObject, dataContext)
		{
			// Rejects a missing ledger service at construction, because LoadAllForLedger calls it
			// without a null check of its own.
			_ledgerUserfieldDefinitionService = ledgerUserfieldDefinitionService ?? throw new ArgumentNullException("ledgerUserfieldDefinitionService");
		}

		protected override Log Log => Log.CreateFor<UserfieldDefinitionService>();

		public List<UserfieldDefinition> LoadAll()
		{
			Log.Debug("Loading all userfield definitions...");
			// Materialises the whole set with no filter, ordering or security options; use the
			// LoadOptions overload to narrow it.
			var definitions = DataContext.UserfieldDefinitions.AsQueryable().ToList();
			Log.Debug($"{definitions.Count} userfield definitions loaded.");
			return definitions;
		}

		public List<UserfieldDefinition> LoadAll(LoadOptions options)
		{
			if(options == null)
			{
				throw new ArgumentNullException(nameof(options));
			}

			// The options are checked against UserfieldDefinition before their filter, order and
			// security filter are applied to the query.
			options.ValidateFor<UserfieldDefinition>();
			Log.Debug($"Loading all userfield definitions with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");
            var userfieldDefinitions = DataContext.UserfieldDefinitions.AsQueryable().ApplyLoadOptions(options).ToList();
			Log.Debug($"{userfieldDefinitions.Count} userfield definitions loaded.");
			return userfieldDefinitions;
		}

		public UserfieldDefinition Load(string code)
		{
			if(string.IsNullOrWhiteSpace(code))
			{
				throw new EmptyArgumentException(nameof(code));
			}

			Log.Debug($"Loading userfield definition with code '{code}'...");
			// The code is matched against Title. SingleOrDefault returns null when nothing
			// matches, which is handled below, but it throws if two definitions share the same
			// title.
			var userfieldDefinition = DataContext.UserfieldDefinitions.AsQueryable().SingleOrDefault(x => x.Title == code);
			if(userfieldDefinition == null)
			{
				var message = $"A userfield definition with code '{code}' could not be found.";
				Log.Debug(message);
				throw new FrameworkException(message);
			}

			Log.Debug($"Userfield definition with code '{code}' loaded.");
			return userfieldDefinition;
		}

		/// <summary>
		/// Unlike the code overload, this one has no argument check: any int, including zero or a
		/// negative, is queried, and a miss ends in FrameworkException.
		/// </summary>
		public UserfieldDefinition Load(int id)
		{
			Log.Debug($"Loading userfield definition with ID {id}...");
			var userfieldDefinition = DataContext.UserfieldDefinitions.AsQueryable().SingleOrDefault(x => x.Id == id);
			if(userfieldDefinition == null)
			{
				var message = $"A userfield definition with ID '{id}' could not be found.";
				Log.Debug(message);
				throw new FrameworkException(message);
			}

			Log.Debug($"Userfield definition with ID '{id}' loaded.");
			return userfieldDefinition;
		}

		public List<UserfieldDefinition> LoadAllForLedger(string ledgerCode)
		{
			if(string.IsNullOrWhiteSpace(ledgerCode))
			{
				throw new EmptyArgumentException(nameof(ledgerCode));
			}

			Log.Debug($"Loading all userfield definitions for ledger '{ledgerCode}'");
			var ledgerUserfieldDefinitions = _ledgerUserfieldDefinitionService.LoadAllForLedger(ledgerCode);
			// A null or empty link list returns an empty list at once, so the filter below is
			// never built as an empty 'ID IN ()'.
			if(ledgerUserfieldDefinitions == null || !ledgerUserfieldDefinitions.Any())
			{
				return new List<UserfieldDefinition>();
			}

			// Joins the linked IDs into a comma list. For UserFieldId values 3, 7 and 12 the fold
			// gives '3,7,12,' and TrimEnd leaves '3,7,12', so the filter becomes 'ID IN (3,7,12)'.
			// Duplicate IDs are kept as they come.
			var userfieldString = ledgerUserfieldDefinitions.Aggregate(string.Empty, (current, definition) => current + definition.UserFieldId + ",").TrimEnd(',');
			var options = LoadOptions.ViewOnly();
			options.Filter = "ID IN (" + userfieldString + ")";
			// Goes through the options overload, so this filter is validated and applied like one
			// supplied by a caller.
			return LoadAll(options);
		}

		public async Task<UserfieldDefinition> Add(UserfieldDefinition userfieldDefinition)
		{
			if(userfieldDefinition == null)
			{
				throw new ArgumentNullException(nameof(userfieldDefinition));
			}

			// The synchronous business-object work is queued on a thread-pool task; the null check
			// above runs before anything is queued.
			return await Task.Run(() =>
			{
				Log.Debug("Adding new userfield definition");
				// A fresh data item is filled from the domain object, and after UpdateData the
				// returned definition is converted from this same item rather than reloaded from
				// the data context.
				var ci = new PSFCI_UserFieldDefinition();
				PopulateNetDataItemProperties(ci, userfieldDefinition);
				var result = BusinessObject.UpdateData(ci);
				EnsureBusinessObjectSuccess(result);
				return ConvertFromNetDataItem<UserfieldDefinition>(ci);
			});
		}

		public async Task<UserfieldDefinition> Update(UserfieldDefinition userfieldDefinition)
		{
			if(userfieldDefinition == null)
			{
				throw new ArgumentNullException(nameof(userfieldDefinition));
			}

			return await Task.Run(() =>
			{
                Log.Debug("Updating existing userfield definition");
                // Loads the existing item by Id from the business object and edits it in place. A
                // null result and an item whose State is anything other than None are both
                // reported as not found.
                var item = BusinessObject.UserfieldDefinition(userfieldDefinition.Id);
                if(item == null || item.State != DataStates.None)
                {
                    var message = $"The userfield definition '{userfieldDefinition.Title}' could not be found.";
                    Log.Debug(message);
                    throw new FrameworkException(message);
                }

                PopulateNetDataItemProperties(item, userfieldDefinition);
                var result = BusinessObject.UpdateData(item);
                EnsureBusinessObjectSuccess(result);
                return ConvertFromNetDataItem<UserfieldDefinition>(item);
			});
		}

		/// <summary>
		/// Runs synchronously, unlike Add and Update. The existing item is fetched and checked the
		/// same way as in Update, and MarkDeleted is followed by UpdateData, which submits the
		/// marked item.
		/// </summary>
		public void Delete(int id)
		{
			Log.Debug("Deleting userfield definition");
            var item = BusinessObject.UserfieldDefinition(id);
            if(item == null || item.State != DataStates.None)
            {
                var message = $"The userfield definition with id {id}' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }
                
            item.MarkDeleted();
            var result = BusinessObject.UpdateData(item);
            EnsureBusinessObjectSuccess(result);
		}

		public async Task<ValidationResult> Validate(UserfieldDefinition userfieldDefinition)
		{
			if(userfieldDefinition == null)
			{
				throw new ArgumentNullException(nameof(userfieldDefinition));
			}

			return await Task.Run(() =>
			{
				// Builds a separate data item from the definition and calls ValidateData in place
				// of UpdateData; the outcome is wrapped by CreateValidationResult.
				var ci = new PSFCI_UserFieldDefinition();
				PopulateNetDataItemProperties(ci, userfieldDefinition);
				var result = BusinessObject.ValidateData(ci);
				return CreateValidationResult(result);
			});
		}

		/// <summary>
		/// Gets the ID of a userfield.
		/// </summary>
		/// <param name="title">The title/code.</param>
		/// <returns></returns>
		public int UserfieldId(string title)
		{
			if(string.IsNullOrWhiteSpace(title))
			{
				throw new EmptyArgumentException(nameof(title));
			}

			// The ID is taken from the business object rather than from the data context.
			return BusinessObject.GetUserfieldId(title);
		}

		/// <summary>
		///  Releases all resources used by this <see cref="T:Braremex.Application.Services.UserfieldDefinitionService" />.
		/// </summary>
		/// <param name="disposing">
		///  <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only
		///  unmanaged resources.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				Log.Verbose("Disposing ledger userfield definition service");
				// The injected ledger service is disposed here, so callers must not keep using
				// that instance after this service is disposed.
				_ledgerUserfieldDefinitionService?.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
