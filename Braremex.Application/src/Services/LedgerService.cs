using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Braremex.Application.Common.Accounting;
using Braremex.Application.Common.Generics;
using Braremex.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using Braremex.Data.Common;
using MELRETIXNetObjects;

namespace Braremex.Application.Services
{

    /// <summary>
    /// Implements the 'LedgerService' business object service.
    /// </summary>
    public class LedgerService : DataItemSecurityBaseService<Ledger, PSFCI_Ledger.FieldIndices, IPSFBO_Ledgers>, ILedgerService
    {
        public LedgerService(
            IPSFSession melretixNetSession,
            IPSFBO_Ledgers businessObject,
            IParameterService parameterService,
            IStandardDataContext dataContext)
            : base(melretixNetSession, businessObject, parameterService, dataContext)
        {
        }

        protected override Log Log
        {
            get { return Log.CreateFor<LedgerService>(); }
        }

        #region ILoadAll Members

        /// <summary>
        /// Loads all ledgers.
        /// </summary>
        /// <returns>A collection of ledgers.</returns>
        public List<Ledger> LoadAll()
        {
            Log.Debug("Loading all ledgers...");

            ///Retrieve a queryable and apply restrictions.
            var query = RestrictedLedgers();
            query = query.ApplyLoadOptions(LoadOptions.ViewOnly());

            var ledgers = ApplyJoins(query);
            Log.Debug($"{ledgers.Count} ledgers loaded.");
            return ledgers;
        }

        public List<Ledger> LoadAll(LoadOptions options)
        {
            if (options == null)
                throw new ArgumentNullException("options");

            options.ValidateFor<Ledger>();

            Log.Debug($"Loading all ledgers with filter '{options.Filter}', order: '{options.Order}' and security: '{options.SecurityFilter}'");

            ///Retrieve a queryable and apply restrictions.
            var query = RestrictedLedgers(options.SecurityFilter);
            query = query.ApplyLoadOptions(options);

            var ledgers = ApplyJoins(query);
            Log.Debug(String.Format("{0} ledgers loaded.", ledgers.Count));
            return ledgers;
        }


        # endregion

        #region ILoadHeaders Members

        /// <summary>
        /// Loads all ledger headers.
        /// </summary>
        /// <returns>All ledger headers.</returns>
        public List<GenericHeader> LoadHeaders()
        {
            return LoadHeaders(LoadOptions.ViewOnly());
        }

        public List<GenericHeader> LoadHeaders(LoadOptions options)
        {
            if (options == null)
                throw new ArgumentNullException("options");

            options.ValidateFor<Ledger>();

            Log.Debug("Loading ledger headers...");

            ///Retrieve a queryable and select headers, then 
            ///apply restrictions.
            var query = RestrictedLedgers(options.SecurityFilter)
                        .ApplyLoadOptions(options)
                        .Select(x => new GenericHeader
                        {
                            Code = x.Code,
                            Title = x.Title
                        });

            var ledgerHeaders = query.ToList();

            Log.Debug(String.Format("{0} ledger headers loaded.", ledgerHeaders.Count));
            return ledgerHeaders;
        }

        #endregion

        #region ILoadByCode Members

        /// <summary>
        /// Loads the ledger by the given ledger code.
        /// </summary>
        /// <param name="code">The ledger code.</param>
        /// <returns>The ledger that matches the ledger code.</returns>
        public Ledger Load(string code)
        {
            if (String.IsNullOrWhiteSpace(code))
                throw new EmptyArgumentException("code");

            Log.Debug("Loading ledger with code '" + code + "'");

            ///Retrieve a queryable and filter by code, then 
            ///apply restrictions.
            var query = RestrictedLedgers();
            query = query.ApplyLoadOptions(LoadOptions.ViewOnly());

            var ledger = query.SingleOrDefault(x => x.Code == code);

            if (ledger == null)
            {
                var errorMessage = "Unable to locate the ledger '" + code + "'.";
                Log.Debug(errorMessage);
                throw new FrameworkException(errorMessage);
            }

            if (MelretixNetSession.IsSuperUser)
            {
                if (!String.IsNullOrWhiteSpace(ledger.RoleView) && ledger.RoleView == AppConstants.NoAccessRole)
                {
                    var errorMessage = "You do not have permission to access the ledger '" + code + "'.";
                    Log.Debug(errorMessage);
                    throw new FrameworkException(errorMessage);
                }
                return ledger;
            }

            var roles = DataContext.UserGroupRoles
            .AsQueryable()
            .Where(r => r.UserGroup == MelretixNetSession.UserGroup);

            if (!MelretixNetSession.UserIsInAdminGroup && ledger.RoleView != null)
            {
                //If its not been checked above.
                var belongsToRole = roles.Any(s => s.Name == ledger.RoleView);
                if (!belongsToRole)
                {
                    var errorMessage = "You do not have permission to access the ledger '" + code + "'.";
                    Log.Debug(errorMessage);
                    throw new FrameworkException(errorMessage);
                }
            }
            return ledger;
        }

        #endregion

        #region ILoadById Members

        /// <summary>
        /// Loads the ledger with the given ID.
        /// </summary>
        /// <param name="id">The ledger id.</param>
        /// <returns>The ledger that matches the given ID.</returns>
        public Ledger Load(int id)
        {
            Log.Debug(String.Format("Loading ledger with ID '{0}'", id));

            ///Retrieve a queryable and filter by ID, then 
            ///apply restrictions.
            var query = RestrictedLedgers();
            query = query.ApplyLoadOptions(LoadOptions.ViewOnly());

            var ledger = query.SingleOrDefault(x => x.Id == id);

            if (ledger == null)
            {
                var errorMessage = String.Format("Unable to locate the ledger with ID '{0}'.", id);
                Log.Debug(errorMessage);
                throw new FrameworkException(errorMessage);
            }

            if (MelretixNetSession.IsSuperUser)
            {
                if (!String.IsNullOrWhiteSpace(ledger.RoleView) && ledger.RoleView == AppConstants.NoAccessRole)
                {
                    var errorMessage = String.Format("You do not have permission to access the ledger with ID '{0}'.", id);
                    Log.Debug(errorMessage);
                    throw new FrameworkException(errorMessage);
                }
                return ledger;
            }

            var roles = DataContext.UserGroupRoles
            .AsQueryable()
            .Where(r => r.UserGroup == MelretixNetSession.UserGroup);

            if (!MelretixNetSession.UserIsInAdminGroup && ledger.RoleView != null)
            {
                //If its not been checked above.
                var belongsToRole = roles.Any(s => s.Name == ledger.RoleView);
                if (!belongsToRole)
                {
                    var errorMessage = String.Format("You do not have permission to access the ledger with ID '{0}'.", id);
                    Log.Debug(errorMessage);
                    throw new FrameworkException(errorMessage);
                }
            }

            return ledger;
        }

        #endregion

        #region IAdd Members

        /// <summary>
        /// Adds a new ledger.
        /// </summary>
        /// <param name="ledger">The ledger to add.</param>
        public async Task<Ledger> Add(Ledger ledger)
        {
            if (ledger == null)
                throw new ArgumentNullException("ledger");

            return await Task.Run<Ledger>(() =>
            {
                Log.Debug("Adding new ledger");

                //Create object to hold data: 
                var netDataItem = new PSFCI_Ledger();

                //populate netdata item with the data item:
                PopulateNetDataItemProperties(netDataItem, ledger);

                //Call business object to update: 
                MELRETIXBusinessObjectBase.StatusUpdateResult updateResult = BusinessObject.UpdateData(netDataItem);

                //Ensure validation was a success:
                EnsureBusinessObjectSuccess(updateResult);

                //Re-populate data item with 
                //updated data. 
                return ConvertFromNetDataItem<Ledger>(netDataItem);
            });
        }

        #endregion

        #region IUpdate Members

        /// <summary>
        /// Update the ledger with the given value.
        /// </summary>
        /// <param name="ledger">The ledger to update.</param>
        public async Task<Ledger> Update(Ledger ledger)
        {
            if (ledger == null)
                throw new ArgumentNullException("ledger");

            return await Task.Run<Ledger>(() =>
            {
                Log.Debug("Updating existing ledger");

                //As this ledger is going to be updated,
                //retrieve the underlying net data item for the ledger.
                IPSFNetDataItem netDataItem = BusinessObject.Ledger(ledger.Code);

                if (netDataItem == null || netDataItem.State != DataStates.None)
                {
                    var errorMessage = "The ledger '" + ledger.Code + "' could not be found.";
                    Log.Debug(errorMessage);
                    throw new FrameworkException(errorMessage);
                }
                //populate net data item with changed and un-changed 
                //data: 
                PopulateNetDataItemProperties(netDataItem, ledger);

                //update ledger: 
                MELRETIXBusinessObjectBase.StatusUpdateResult updateResult = BusinessObject.UpdateData(netDataItem);

                //Ensure validation was a success:
                EnsureBusinessObjectSuccess(updateResult);

                //Re-populate data item with 
                //updated data. 
                return ConvertFromNetDataItem<Ledger>(netDataItem);
            });
        }

        #endregion

        #region IDelete Members

        /// <summary>
        /// Deletes the ledger with the given code.
        /// </summary>
        /// <param name="code">The ledger code.</param>
        public void Delete(string code)
        {
            if (String.IsNullOrWhiteSpace(code))
                throw new EmptyArgumentException("code");

            Log.Debug("Deleting ledger");

            ///Get the net data item, mark deleted, then update: 
            IPSFNetDataItem netDataItem = BusinessObject.Ledger(code);

            if (netDataItem == null || netDataItem.State != DataStates.None)
            {
                var errorMessage = "The ledger '" + code + "' could not be found.";
                Log.Debug(errorMessage);
                throw new FrameworkException(errorMessage);
            }

            //Mark the net data item for deletion: 
            netDataItem.MarkDeleted();

            MELRETIXBusinessObjectBase.StatusUpdateResult updateResult = BusinessObject.UpdateData(netDataItem);

            //Throw exception if validation failed: 
            EnsureBusinessObjectSuccess(updateResult);

        }

        #endregion

        #region ISearch Members

        /// <summary>
        /// Searches for ledgers.
        /// </summary>
        /// <param name="request">The search request.</param>
        /// <returns>Search results.</returns>
        public List<GenericHeader> Search(SearchRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            if (!String.IsNullOrWhiteSpace(request.Filter) && !String.IsNullOrWhiteSpace(request.SearchTerm))
                request.Filter = "(" + request.Filter + ") && ";

            if (!String.IsNullOrWhiteSpace(request.SearchTerm))
            {
                var searchTerm = request.SearchTerm.Replace("\"", "\"\"");
                if (request.CodeOnly)
                    request.Filter += "Code.Contains(\"" + searchTerm + "\")";
                else
                    request.Filter += "(Code.Contains(\"" + searchTerm + "\") || Title.Contains(\"" + searchTerm + "\"))";
            }

            return LoadHeaders(request);
        }

        #endregion

        #region IValidate Members

        /// <summary>
        /// Validates the given ledger.
        /// </summary>
        /// <param name="ledger">The ledger to validate.</param>
        public async Task<ValidationResult> Validate(Ledger ledger)
        {
            if (ledger == null)
                throw new ArgumentNullException("ledger");

            return await Task.Run(() =>
            {
                //Create object to hold data: 
                PSFCI_Ledger netDataItem = new PSFCI_Ledger();

                //populate netdata item with the data item:
                PopulateNetDataItemProperties(netDataItem, ledger);

                //Call the Business Object to validate: 
                MELRETIXBusinessObjectBase.StatusUpdateResult validationResult = BusinessObject.ValidateData(netDataItem);

                //Create a validation result and return: 
                return CreateValidationResult(validationResult);
            });
        }

        #endregion

        #region IIsInUse Members

        public IsInUse CheckLedger(string ledgerCode)
        {
            if (String.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException("ledgerCode");

            Log.Debug("Checking ledger: " + ledgerCode);
            return BusinessObject.CheckLedger(ledgerCode);
        }

        public IsInUse CheckLedger(int ledgerId)
        {
            Log.Debug($"Checking ledger with id: {ledgerId}");
            return BusinessObject.CheckLedger(ledgerId);
        }
        #endregion

        #region IGetLedgerTitle Members

        /// <summary>
        /// Retrieves the title of a ledger with the given code.
        /// </summary>
        /// <param name="ledgerCode">The ledger code.</param>
        /// <returns>The ledger title.</returns>
        public string LedgerTitle(string ledgerCode)
        {
            if (String.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException("ledgerCode");

            Log.Debug("Retrieving title for ledger: " + ledgerCode);
            return BusinessObject.LedgerTitle(ledgerCode);
        }

        #endregion

        #region IGetLedgerType Members

        public Braremex.Domain.Common.LedgerType LedgerType(string ledgerCode)
        {
            if (String.IsNullOrWhiteSpace(ledgerCode))
                throw new EmptyArgumentException("ledgerCode");

            Log.Debug("Retrieving type for ledger: " + ledgerCode);
            var type = BusinessObject.Type(ledgerCode);

            if (String.IsNullOrWhiteSpace(type))
                throw new FrameworkException("Unable to determing type for ledger: " + ledgerCode);

            return (Domain.Common.LedgerType)type[0];
        }

        public string Code(int id)
        {
            Log.Debug($"Loading code for ledger with ID '{id}'");

            ///Retrieve a queryable and filter by ID, then 
            ///apply restrictions.
            var query = RestrictedLedgers();
            query = query.ApplyLoadOptions(LoadOptions.ViewOnly());

            var ledger = query.SingleOrDefault(x => x.Id == id);

            if (ledger == null)
            {
                var errorMessage = $"Unable to locate the ledger with ID '{id}'.";
                Log.Debug(errorMessage);
                throw new FrameworkException(errorMessage);
            }

            return ledger.Code;
        }

        #endregion


        private List<Ledger> ApplyJoins(IQueryable<Ledger> ledgers)
        {
            var joins = ledgers
                .GroupJoin(
                    DataContext.Comments.AsQueryable(),
                    ledger => ledger.CommentId,
                    comment => comment.Id, (ledger, comments) => new
                    {
                        Ledger = ledger,
                        Comment = comments.DefaultIfEmpty().FirstOrDefault()
                    })
                .ToList();

            joins.ForEach(x => x.Ledger.Comment = x.Comment);
            return joins.Select(x => x.Ledger).ToList();
        }
    }
}
