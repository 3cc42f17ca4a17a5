/*
 * Manages the entries of userfield sets. Reads query the data context's UserfieldSetEntries,
 * filtered by set ID with view-only load options. Writes never save an entry on its own. Add,
 * Update and Delete load the parent set from the business object and change the entry inside the
 * set's association list. They then pass the whole parent to UpdateData and check the result with
 * EnsureBusinessObjectSuccess. The parent must exist with State equal to None, and so must the
 * entry for Update and Delete; otherwise a FrameworkException is thrown.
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
	public class UserfieldSetEntryService : NetDataItemServiceBase<UserfieldSetEntry, PSFCI_UserfieldSetEntry.FieldIndices, IPSFBO_Misc>, IUserfieldSetEntryService
	{
		public UserfieldSetEntryService(IPSFSession melretixNetSession, IPSFBO_Misc businessObject, IStandardDataContext dataContext) : base(melretixNetSession, businessObject, dataContext)
		{
		}

		protected override Log Log => Log.CreateFor<UserfieldSetEntryService>();

		public List<UserfieldSetEntry> LoadAllForSet(string setName)
		{
			if(string.IsNullOrWhiteSpace(setName))
			{
				throw new EmptyArgumentException(nameof(setName));
			}

			Log.Debug($"Loading all entries for userfield set '{setName}'...");
			// The set name is resolved to its Id first. SingleOrDefault throws if two sets share
			// the name, and a missing set raises FrameworkException rather than returning an empty
			// list.
			var userfieldSet = DataContext.UserfieldSets.AsQueryable().SingleOrDefault(x => x.Name == setName);
			if(userfieldSet == null)
			{
				var message = $"The userfield set '{setName}' could not be found.";
				Log.Debug(message);
				throw new FrameworkException(message);
			}

			var options = LoadOptions.ViewOnly();
			// The SetId filter is applied first, then the view-only default options, before the
			// query is materialised.
			var entries = DataContext.UserfieldSetEntries.AsQueryable().Where(x => x.SetId == userfieldSet.Id).ApplyLoadOptions(options).ToList();
			Log.Debug($"{entries.Count} entries loaded for userfield set '{setName}'.");
			return entries;
		}

		/// <summary>
		/// No existence check is made on the set here: an unknown ID gives an empty list, whereas
		/// the name overload throws.
		/// </summary>
		public List<UserfieldSetEntry> LoadAllForSet(int id)
		{
			Log.Debug($"Loading all entries for userfield set with ID '{id}'...");
			var options = LoadOptions.ViewOnly();
			var entries = DataContext.UserfieldSetEntries.AsQueryable().Where(x => x.SetId == id).ApplyLoadOptions(options).ToList();
			Log.Debug($"{entries.Count} entries loaded for userfield set with ID '{id}'.");
			return entries;
		}

		public async Task<UserfieldSetEntry> Add(UserfieldSetEntry userfieldSetEntry)
		{
			if(userfieldSetEntry == null)
			{
				throw new ArgumentNullException(nameof(userfieldSetEntry));
			}

			return await Task.Run(() =>
			{
				Log.Debug("Adding new userfield set entry");
				var parent = BusinessObject.UserfieldSet(userfieldSetEntry.SetId);
				if(parent == null || parent.State != DataStates.None)
				{
					throw new FrameworkException($"Unable to find userfield set with id '{userfieldSetEntry.SetId}'");
				}

				var ci = new PSFCI_UserfieldSetEntry();
				PopulateNetDataItemProperties(ci, userfieldSetEntry);
				// The new entry is appended to the parent's association list, and the parent is
				// saved rather than the entry itself; the entry's SetId is what locates that
				// parent.
				parent.AssocList(DataTypes.UserfieldSetEntry).Append(ci);
				var result = BusinessObject.UpdateData(parent);
				EnsureBusinessObjectSuccess(result);
				return ConvertFromNetDataItem<UserfieldSetEntry>(ci);
			});
		}

		public async Task<UserfieldSetEntry> Update(UserfieldSetEntry userfieldSetEntry)
		{
			if(userfieldSetEntry == null)
			{
				throw new ArgumentNullException(nameof(userfieldSetEntry));
			}

			return await Task.Run(() =>
			{
				Log.Debug("Updating userfield set entry");
				var parent = BusinessObject.UserfieldSet(userfieldSetEntry.SetId);
				if(parent == null || parent.State != DataStates.None)
				{
					throw new FrameworkException($"Unable to find userfield set with id '{userfieldSetEntry.SetId}'");
				}

				// The entry is looked up by its ID field within the loaded set's list, so an entry
				// whose SetId points at a different set is reported as not found.
				var item = parent.AssocList(DataTypes.UserfieldSetEntry).FindItem((int) PSFCI_UserfieldSetEntry.FieldIndices.ID, userfieldSetEntry.Id);
				if(item == null || item.State != DataStates.None)
				{
					throw new FrameworkException($"Unable to find userfield set entry with id '{userfieldSetEntry.Id}'");
				}

				// Edits the child item in place and then saves the parent, which carries the
				// changed entry.
				PopulateNetDataItemProperties(item, userfieldSetEntry);
				var result = BusinessObject.UpdateData(parent);
				EnsureBusinessObjectSuccess(result);
				return ConvertFromNetDataItem<UserfieldSetEntry>(item);
			});
		}

		public void Delete(int setId, int userfieldId)
		{
			Log.Debug("Deleting userfield set entry");
            var parent = BusinessObject.UserfieldSet(setId);
            if(parent == null || parent.State != DataStates.None)
            {
                throw new FrameworkException($"Unable to find userfield set with id '{setId}'");
            }

            // Matches the entry by its UserfieldID field rather than by the entry's own ID as
            // Update does. If several entries share that userfield, FindItem decides which one is
            // taken.
            var child = parent.AssocList(DataTypes.UserfieldSetEntry).FindItem((int) PSFCI_UserfieldSetEntry.FieldIndices.UserfieldID, userfieldId);
            if(child == null || child.State != DataStates.None)
            {
                throw new FrameworkException($"Unable to find userfield with id '{userfieldId}' in set with id '{setId}'");
            }

            // The child is only marked here; the removal is submitted by saving the parent, and
            // that save's result goes through EnsureBusinessObjectSuccess.
            child.MarkDeleted();
            var result = BusinessObject.UpdateData(parent);
            EnsureBusinessObjectSuccess(result);
		}
	}
}
