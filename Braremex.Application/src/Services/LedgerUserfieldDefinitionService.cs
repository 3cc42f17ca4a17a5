/*
 * Manages the userfield definitions attached to ledgers. Reads come from the standard data
 * context, looked up by ledger code. Changes go through the ledger business object. Add, Update
 * and Delete fetch the ledger by Id and require it to be in the Current state. They then change an
 * item in the ledger's userfield-definition association list and save the whole ledger with
 * UpdateData. The returned status is checked by EnsureBusinessObjectSuccess. Add and Update wrap
 * this synchronous sequence in Task.Run, while Delete runs it directly on the caller's thread.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain.Accounting;
using Braremex.Domain.Exceptions;
using MELRETIXNetObjects;

namespace Braremex.Application.Services
{
    /// <summary>
    /// The generic arguments tie the base class to three things: the domain type, the field-index
    /// enum of the business item, and the ledger business object that every change goes through.
    /// </summary>
    public class LedgerUserfieldDefinitionService : NetDataItemServiceBase<LedgerUserfieldDefinition,
        PSFCI_LedgerUFDefn.FieldIndices, IPSFBO_Ledgers>, ILedgerUserfieldDefinitionService
    {
        public LedgerUserfieldDefinitionService(IPSFSession melretixNetSession, IPSFBO_Ledgers businessObject,
            IStandardDataContext dataContext) : base(melretixNetSession, businessObject, dataContext)
        {
        }

        /// <summary>
        /// Expression-bodied, so a logger for this type is created on each access rather than held
        /// in a field.
        /// </summary>
        protected override Log Log => Log.CreateFor<LedgerUserfieldDefinitionService>();

        public List<LedgerUserfieldDefinition> LoadAllForLedger(string ledgerCode)
        {
            // Null, empty and whitespace-only codes are rejected before any query runs.
            if (string.IsNullOrWhiteSpace(ledgerCode))
            {
                throw new EmptyArgumentException(nameof(ledgerCode));
            }

            Log.Debug($"Loading userfield definitions for ledger '{ledgerCode}'...");

            // Codes are matched exactly. SingleOrDefault throws if more than one ledger shares the
            // code, and returns null when none does, which the next check turns into a
            // FrameworkException.
            var ledger = DataContext.Ledgers.AsQueryable().SingleOrDefault(x => x.Code == ledgerCode);
            if (ledger == null)
            {
                var message = $"The ledger '{ledgerCode}' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            // Definitions are filtered by the ledger's Id read straight from the data context, not
            // through the business object. A ledger with no definitions yields an empty list, not
            // an error.
            var ledgerUserfieldDefintions = DataContext.LedgerUserfieldDefinitions.AsQueryable()
                .Where(x => x.LedgerId == ledger.Id).ToList();

            Log.Debug($"{ledgerUserfieldDefintions.Count} userfield definitions loaded for ledger '{ledgerCode}'.");
            return ledgerUserfieldDefintions;
        }

        public async Task<LedgerUserfieldDefinition> Add(LedgerUserfieldDefinition ledgerUserfieldDefinition)
        {
            if (ledgerUserfieldDefinition == null)
            {
                throw new System.ArgumentNullException(nameof(ledgerUserfieldDefinition));
            }

            // The business-object calls are synchronous, so they run on a pool thread. Any
            // exception thrown inside, including the FrameworkException for a missing ledger,
            // surfaces when the returned task is awaited.
            return await Task.Run(() =>
                {
                    Log.Debug("Adding a new ledger userfield definition");

                    var ledger = BusinessObject.Ledger(ledgerUserfieldDefinition.LedgerId);
                    // A ledger that is missing, or whose State is anything other than Current, is
                    // refused before any item is created.
                    if (ledger == null || ledger.State != DataStates.Current)
                    {
                        throw new FrameworkException(
                            $"Unable to find ledger associated with this ledger userfield definition.");
                    }

                    // The new item is filled from the domain object and appended to the ledger's
                    // association list. It reaches storage only through the ledger save that
                    // follows.
                    var newLedgerUfDefn = new PSFCI_LedgerUFDefn();
                    PopulateNetDataItemProperties(newLedgerUfDefn, ledgerUserfieldDefinition);
                    ledger.AssocList(DataTypes.BO_LedgerUFDefns).Append(newLedgerUfDefn);

                    // The whole ledger is saved, not just the new item. The item is converted back
                    // only after EnsureBusinessObjectSuccess has accepted the status, so the
                    // result reflects the item's state after the save.
                    var statusResult = BusinessObject.UpdateData(ledger);
                    EnsureBusinessObjectSuccess(statusResult);

                    return ConvertFromNetDataItem<LedgerUserfieldDefinition>(newLedgerUfDefn);
                }
            );
        }

        public async Task<LedgerUserfieldDefinition> Update(LedgerUserfieldDefinition ledgerUserfieldDefinition)
        {
            if (ledgerUserfieldDefinition == null)
            {
                throw new System.ArgumentNullException(nameof(ledgerUserfieldDefinition));
            }

            return await Task.Run(() =>
                {
                    Log.Debug("Updating existing ledger userfield definition");
                    var ledger = BusinessObject.Ledger(ledgerUserfieldDefinition.LedgerId);
                    if (ledger == null || ledger.State != DataStates.Current)
                    {
                        var message =
                            $"The ledger with ID '{ledgerUserfieldDefinition.LedgerId}' could not be found.";
                        Log.Debug(message);
                        throw new FrameworkException(message);
                    }

                    // The definition is found by UserFieldId within this ledger's own association
                    // list, so the same userfield id under another ledger is never matched.
                    var existingLedgerUfDefn = ledger.AssocList(DataTypes.BO_LedgerUFDefns)
                        .FindItem((int) PSFCI_LedgerUFDefn.FieldIndices.UserFieldId,
                            ledgerUserfieldDefinition.UserFieldId);
                    // A definition that exists but is not Current is reported the same way as one
                    // that is absent.
                    if (existingLedgerUfDefn == null || existingLedgerUfDefn.State != DataStates.Current)
                    {
                        var message =
                            $"A definition for userfield ID '{ledgerUserfieldDefinition.UserFieldId}' could " +
                            $"not be found for ledger ID '{ledgerUserfieldDefinition.LedgerId}'.";
                        Log.Debug(message);
                        throw new FrameworkException(message);
                    }

                    // Overwrites the existing item in place from the incoming object. The change
                    // takes effect only when the ledger is saved below.
                    PopulateNetDataItemProperties(existingLedgerUfDefn, ledgerUserfieldDefinition);

                    var statusResult = BusinessObject.UpdateData(ledger);
                    EnsureBusinessObjectSuccess(statusResult);

                    return ConvertFromNetDataItem<LedgerUserfieldDefinition>(existingLedgerUfDefn);
                }
            );
        }

        /// <summary>
        /// Uses the same ledger and definition lookups as Update, but runs synchronously and
        /// returns nothing.
        /// </summary>
        public void Delete(LedgerUserfieldDefinition ledgerUserfieldDefinition)
        {
            if (ledgerUserfieldDefinition == null)
            {
                throw new System.ArgumentNullException(nameof(ledgerUserfieldDefinition));
            }

            Log.Debug("Updating existing ledger userfield definition");
            var ledger = BusinessObject.Ledger(ledgerUserfieldDefinition.LedgerId);
            if (ledger == null || ledger.State != DataStates.Current)
            {
                var message =
                    $"The ledger with ID '{ledgerUserfieldDefinition.LedgerId}' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            var existingLedgerUfDefn = ledger.AssocList(DataTypes.BO_LedgerUFDefns)
                .FindItem((int) PSFCI_LedgerUFDefn.FieldIndices.UserFieldId,
                    ledgerUserfieldDefinition.UserFieldId);
            if (existingLedgerUfDefn == null || existingLedgerUfDefn.State != DataStates.Current)
            {
                var message =
                    $"A definition for userfield ID '{ledgerUserfieldDefinition.UserFieldId}' could " +
                    $"not be found for ledger ID '{ledgerUserfieldDefinition.LedgerId}'.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            // The item is marked rather than removed from the list, and the deletion reaches
            // storage through the ledger save that follows.
            existingLedgerUfDefn.MarkDeleted();

            var statusResult = BusinessObject.UpdateData(ledger);
            EnsureBusinessObjectSuccess(statusResult);
        }
    }
}
