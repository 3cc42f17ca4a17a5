/*
 * Manages the index entries attached to nominal accounts. Reads go through the data context: the
 * entries are filtered by nominal code, load options and the session's active company, then
 * left-joined to the index table to fill in titles. Writes go through the nominals business
 * object: the owning nominal is fetched by code, its index list is changed, and the whole nominal
 * is saved with UpdateData. Add, Update and Delete all need a nominal code, and Update and Delete
 * find the existing entry by its Id within that nominal.
 */
namespace Braremex.Application.Services
{
    using Common;
    using Common.Accounting;
    using Domain.Exceptions;
    using Braremex.Domain;
    using Braremex.Domain.Accounting;
    using MELRETIXNetObjects;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Task = System.Threading.Tasks.Task;
    using DataTypes = MELRETIXNetObjects.DataTypes;
    using NetIndex = MELRETIXNetObjects.PSFCI_NominalIndex;

    public class NominalIndexService : NetDataItemServiceBase<NominalIndex, NetIndex.FieldIndices, IPSFBO_Nominals>,
                                       INominalIndexService,
                                       Common.Generics.IAdd<NominalIndex>,
                                       Common.Generics.IUpdate<NominalIndex>
    {
        #region Constructors

        public NominalIndexService(IPSFSession melretixNetSession, IPSFBO_Nominals businessObject, Data.Common.IStandardDataContext dataContext) :
                 base(melretixNetSession, businessObject, dataContext)
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Calls CreateFor on every access, so callers should not expect to get the same instance
        /// back each time.
        /// </summary>
        protected override Braremex.Common.Log Log
        {
            get
            {
                return Braremex.Common.Log.CreateFor<NominalIndexService>();
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Turns the numeric nominal Id into its code and then filters on that code, because index
        /// rows are linked to nominals by code, not by Id.
        /// </summary>
        public List<NominalIndex> LoadAllForNominal(int nominalId)
        {
            Log.Debug($"Loading all indices for nominal with ID '{nominalId}'...");

            // SingleOrDefault gives null when no nominal matches, which leads to the exception
            // below. It throws if two nominals share the Id.
            var nominal = DataContext.Nominals.AsQueryable().SingleOrDefault(x => x.Id == nominalId);
            if (nominal == null)
            {
                var message = $"A nominal with the ID '{nominalId}' could not be found.";

                Log.Debug(message);

                throw new FrameworkException(message);
            }

            var queryable = DataContext.NominalIndices.AsQueryable().Where(x => x.NominalCode == nominal.Code);

            // Filtering runs before the join, so only rows for the active company, read with
            // view-only options, get an index title.
            queryable = ApplySecurityAndFilters(queryable, LoadOptions.ViewOnly());
            var indices = ApplyJoins(queryable);

            Log.Debug($"{indices.Count} indices loaded for nominal with ID '{nominalId}'.");

            return indices;
        }

        /// <summary>
        /// Skips the lookup of the nominal, so an unknown code returns an empty list rather than
        /// throwing.
        /// </summary>
        public List<NominalIndex> LoadAllForNominal(string nominalCode)
        {
            if (string.IsNullOrWhiteSpace(nominalCode)) { throw new EmptyArgumentException(nameof(nominalCode)); }
            Log.Debug($"Loading all indices for nominal '{nominalCode}'...");

            var queryable = DataContext.NominalIndices.AsQueryable().Where(x => x.NominalCode == nominalCode);

            queryable = ApplySecurityAndFilters(queryable, LoadOptions.ViewOnly());
            var indices = ApplyJoins(queryable);

            Log.Debug($"{indices.Count} indices loaded for nominal '{nominalCode}'.");

            return indices;
        }

        public async Task<NominalIndex> Add(NominalIndex nominalIndex)
        {
            if (nominalIndex == null) { throw new ArgumentNullException(nameof(nominalIndex)); }
            if (string.IsNullOrWhiteSpace(nominalIndex.NominalCode)) { throw new EmptyArgumentException(nameof(nominalIndex.NominalCode)); }

            // The business-object work runs on a thread-pool thread. The argument checks above run
            // first, and their exceptions come back through the returned task.
            return await Task.Run(() =>
            {
                Log.Debug("Adding new nominal index");

                var nominal = BusinessObject.Nominal(nominalIndex.NominalCode);

                // Only a nominal in the dsOrdinary state is accepted, so a missing nominal and one
                // in any other state fail the same way.
                if ((nominal == null) || nominal.State != DataStates.dsOrdinary)
                {
                    throw new FrameworkException($"Unable to find nominal associated with this index");
                }
                var netItem = new NetIndex();

                PopulateNetDataItemProperties(netItem, nominalIndex);

                // The new entry is only appended to the nominal's in-memory list here. It is saved
                // to the store by the UpdateData call on the parent nominal.
                nominal.AssocList(DataTypes.dtNominalIndex).Append(netItem);

                var outcome = BusinessObject.UpdateData(nominal);
                EnsureBusinessObjectSuccess(outcome);

                // The result is built from netItem after the save, not from the caller's object,
                // so it shows what the saved item holds.
                return ConvertFromNetDataItem<NominalIndex>(netItem);
            });
        }

        public async Task<NominalIndex> Update(NominalIndex nominalIndex)
        {
            if (nominalIndex == null) { throw new ArgumentNullException(nameof(nominalIndex)); }

            if (string.IsNullOrWhiteSpace(nominalIndex.NominalCode)) { throw new EmptyArgumentException(nameof(nominalIndex.NominalCode)); }

            return await Task.Run(() =>
            {
                Log.Debug("Updating existing nominal index");

                var nominal = BusinessObject.Nominal(nominalIndex.NominalCode);

                if ((nominal == null) || nominal.State != DataStates.dsOrdinary)
                {
                    throw new FrameworkException($"Unable to find nominal associated with this index");
                }
                // Matches on the Id field within this nominal's list only. An Id that belongs to
                // another nominal's index is treated as not found.
                var netItem = nominal.AssocList(DataTypes.dtNominalIndex).FindItem((int)NetIndex.FieldIndices.Id, nominalIndex.Id);

                // An item that exists but is not dsOrdinary (for example one already marked
                // deleted) is rejected as not found. The message names IndexCode even though the
                // search used Id.
                if ((netItem == null) || netItem.State != DataStates.dsOrdinary)
                {
                    var message = $"The nominal index '{nominalIndex.IndexCode}' could not be found.";

                    Log.Debug(message);

                    throw new FrameworkException(message);
                }
                PopulateNetDataItemProperties(netItem, nominalIndex);

                var outcome = BusinessObject.UpdateData(nominal);
                EnsureBusinessObjectSuccess(outcome);

                return ConvertFromNetDataItem<NominalIndex>(netItem);
            });
        }

        /// <summary>
        /// Runs synchronously, unlike Add and Update, but follows the same lookup steps as Update.
        /// </summary>
        public void Delete(NominalIndex nominalIndex)
        {
            if (nominalIndex == null) { throw new ArgumentNullException(nameof(nominalIndex)); }

            if (string.IsNullOrWhiteSpace(nominalIndex.NominalCode)) { throw new EmptyArgumentException(nameof(nominalIndex.NominalCode)); }

            Log.Debug("Deleting nominal index");

            var nominal = BusinessObject.Nominal(nominalIndex.NominalCode);

            if ((nominal == null) || nominal.State != DataStates.dsOrdinary)
            {
                throw new FrameworkException($"Unable to find nominal associated with this index");
            }
            var netItem = nominal.AssocList(DataTypes.dtNominalIndex).FindItem((int)NetIndex.FieldIndices.Id, nominalIndex.Id);

            if ((netItem == null) || netItem.State != DataStates.dsOrdinary)
            {
                var message = $"The nominal index '{nominalIndex.IndexCode}' could not be found.";

                Log.Debug(message);

                throw new FrameworkException(message);
            }
            // MarkDeleted only flags the item. Nothing is removed until UpdateData saves the
            // parent nominal.
            netItem.MarkDeleted();

            var outcome = BusinessObject.UpdateData(nominal);

            EnsureBusinessObjectSuccess(outcome);
        }

        private IQueryable<NominalIndex> ApplySecurityAndFilters(IQueryable<NominalIndex> queryable, LoadOptions loadOptions)
        {
            queryable = queryable.ApplyLoadOptions(loadOptions);
            // Scopes the results to MelretixNetSession.ActiveCompany, so the same nominal code
            // under another company is never returned.
            return queryable.Where(x => x.CompanyCode == MelretixNetSession.ActiveCompany);
        }

        private List<NominalIndex> ApplyJoins(IQueryable<NominalIndex> nominalIndices)
        {
            // The group join works as a left outer join: an entry with no matching index is kept
            // with Index null. If several indices share a code, FirstOrDefault takes one of them.
            var rawList = from nominalIndex in nominalIndices
                          join index in DataContext.Indices.AsQueryable() on nominalIndex.IndexCode equals index.Code into indexGroup
                          select new
                          {
                              NominalIndex = nominalIndex,
                              Index = indexGroup.FirstOrDefault()
                          };
            var list = rawList.ToList();

            // The titles are written onto the materialised entities in memory after ToList, so
            // IndexTitle is filled on the returned objects. An entry whose index is missing gets a
            // null title.
            list.ForEach(x =>
            {
                x.NominalIndex.IndexTitle = x.Index?.Title;
            });

            return list.Select(x => x.NominalIndex).ToList();
        }

        #endregion Methods
    }
}
