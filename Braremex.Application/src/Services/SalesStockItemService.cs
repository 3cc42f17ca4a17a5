/*
 * Serves read access to sales stock items: the list, header, single-item and search loads query
 * the data context, while the existence, type, batch-size and unit lookups go to the injected
 * business object. The full-entity loads build a queryable, narrow it with ApplyLoadOptions, then
 * hand it to ApplyJoins, which attaches each item's comment after the rows are read. The header
 * loads skip that join and project only code, title and type. Search rewrites the request's filter
 * string and then calls LoadHeaders, so the same option validation runs for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using Newtonsoft.Json;
using MELRETIXNetObjects;

namespace Braremex.Application.Services
{
    /// <summary>
    /// DataContext, BusinessObject and MelretixNetSession, used throughout, reach the base class
    /// through the constructor below.
    /// </summary>
    public class SalesStockItemService: NetDataItemServiceBase<SalesStockItem, PSFCI_StockItem.FieldIndices, IPSFBO_Stock>, ISalesStockItemService
    {
        public SalesStockItemService(IPSFSession melretixNetSession, IPSFBO_Stock businessObject, IStandardDataContext dataContext)
            : base(melretixNetSession, businessObject, dataContext)
        {
            // Sets view mode as soon as the service is built, which matches the query-only methods
            // in this class.
            ChangeApplicationMode( ApplicationModes.View );
        }

        protected override Log Log
        {
            // A new Log is created on every access rather than stored in a field.
            get { return Log.CreateFor<SalesStockItemService>(); }
        }

        public List<SalesStockItem> LoadAll()
        {
            Log.Debug("Loading all sales stock items...");
            var salesStockItems = DataContext.SalesStockItems.AsQueryable();
            // ViewOnly supplies the default options, since this overload takes none from the
            // caller.
            salesStockItems = salesStockItems.ApplyLoadOptions(LoadOptions.ViewOnly());
            var salesStockItemsList = ApplyJoins(salesStockItems);
            Log.Debug(string.Format("{0} sales stock items loaded.", salesStockItemsList.Count));
            return salesStockItemsList;
        }

        public List<SalesStockItem> LoadAll(LoadOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            // Options are checked against SalesStockItem before any query is built; a null options
            // object has already been rejected above.
            options.ValidateFor<SalesStockItem>();

            Log.Debug(string.Format("Loading all sales stock items with filter '{0}' order: '{1}' security: '{2}'", options.Filter, options.Order, options.SecurityFilter));

            var salesStockItems = DataContext.SalesStockItems.AsQueryable();
            // Applies the same filter, order and security filter that the line above logs.
            salesStockItems = salesStockItems.ApplyLoadOptions(options);

            List<SalesStockItem> salesStockItemsList = ApplyJoins(salesStockItems);

            Log.Debug(string.Format("{0} sales stock items loaded.", salesStockItemsList.Count));

            return salesStockItemsList;
        }

        public List<StockItemHeader> LoadHeaders()
        {
            return LoadHeaders(LoadOptions.ViewOnly());
        }

        public List<StockItemHeader> LoadHeaders(LoadOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            options.ValidateFor<SalesStockItem>();

            Log.Debug(string.Format("Loading sales stock item headers with filter '{0}', order: '{1}' and security: '{2}'", options.Filter, options.Order, options.SecurityFilter));

            var salesStockItems = DataContext.SalesStockItems
                // We do not include the comment here because we dont need it currently
                .AsQueryable<SalesStockItem>()
                .ApplyLoadOptions(options);

            // The projection is part of the query, so only code, title and type are read; the
            // entity's Type becomes StockTypeCode.
            var salesStockItemHeaders = salesStockItems
                .Select(x => new StockItemHeader
                {
                    Code = x.Code,
                    Title = x.Title,
                    StockTypeCode = x.Type
                })
                .ToList();

            Log.Debug(string.Format("{0} sales stock item headers loaded.", salesStockItemHeaders.Count));

            return salesStockItemHeaders;
        }

        public SalesStockItem Load(string stockTypeCode, string stockItemCode)
        {
            if (string.IsNullOrWhiteSpace(stockTypeCode))
            {
                throw new EmptyArgumentException("stockTypeCode");
            }

            if (string.IsNullOrWhiteSpace(stockItemCode))
            {
                throw new EmptyArgumentException("stockItemCode");
            }

            Log.Debug("Loading sales stock item with code '" + stockItemCode + "' and type '" + stockTypeCode + "'...");

            // The type and code filter goes in before the view-only options, so both narrow the
            // same query.
            var query = DataContext.SalesStockItems.AsQueryable<SalesStockItem>()
                                            .Where(s => s.Type == stockTypeCode && s.Code == stockItemCode)
                                            .ApplyLoadOptions(LoadOptions.ViewOnly());

            var salesStockItemsList = ApplyJoins(query);

            // SingleOrDefault gives null for no match and throws if more than one item shares this
            // type and code.
            var salesStockItem = salesStockItemsList.SingleOrDefault();

            // A missing item raises FrameworkException rather than returning null; callers that
            // only need to check should use StockItemExists.
            if (salesStockItem == null)
            {
                string message = "The sales stock item with code '" + stockItemCode + "' and type '" + stockTypeCode + "' could not be found.";

                Log.Debug(message);

                throw new FrameworkException(message);
            }

            Log.Debug("Sales stock item with code '" + stockItemCode + "' and type '" + stockTypeCode + "' loaded.");

            return salesStockItem;
        }

        public List<StockItemHeader> Search(SearchRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // Adds the joining operator only when both an existing filter and a search term are
            // present, so neither part is left with a dangling "&&". Example: filter 'Type == "A"'
            // and term "x" become '(Type == "A") && (Code.Contains("x") || Title.Contains("x"))'.
            if (!string.IsNullOrWhiteSpace(request.Filter) && !string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                request.Filter = "(" + request.Filter + ") && ";
            }

            if (!string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                // Doubles each quote so the term stays inside the quoted literal of the filter,
                // e.g. 5"x becomes 5""x.
                var searchTerm = request.SearchTerm.Replace("\"", "\"\"");

                // With CodeOnly set, only the code is matched; otherwise a match in either code or
                // title is enough.
                if (request.CodeOnly)
                {
                    request.Filter += "Code.Contains(\"" + searchTerm + "\")";
                }
                else
                {
                    request.Filter += "(Code.Contains(\"" + searchTerm + "\") || Title.Contains(\"" + searchTerm + "\"))";
                }
            }

            // The filter is changed on the caller's request object itself, so a reused request
            // carries the combined filter into its next call.
            return LoadHeaders(request);
        }

        public bool StockItemExists(string stockTypeCode, string stockItemCode)
        {
            if (string.IsNullOrWhiteSpace(stockTypeCode))
            {
                throw new EmptyArgumentException("stockTypeCode");
            }

            if (string.IsNullOrWhiteSpace(stockItemCode))
            {
                throw new EmptyArgumentException("stockItemCode");
            }

            // Unlike Load, this asks the business object and returns a flag instead of raising an
            // error for a missing item.
            return BusinessObject.ItemExists(stockTypeCode, stockItemCode);
        }

        public string StockItemFromType(string stockTypeCode)
        {
            if (string.IsNullOrWhiteSpace(stockTypeCode))
            {
                throw new EmptyArgumentException("stockTypeCode");
            }

            // The one-argument overload passes empty ledger and account codes, which the
            // three-argument overload below would reject as blank.
            return BusinessObject.ItemFromType(stockTypeCode, string.Empty, string.Empty);
        }

        public string StockItemFromType(string stockTypeCode, string ledgerCode, string accountCode)
        {
            if (string.IsNullOrWhiteSpace(stockTypeCode))
            {
                throw new EmptyArgumentException("stockTypeCode");
            }

            if (string.IsNullOrWhiteSpace(ledgerCode))
            {
                throw new EmptyArgumentException("ledgerCode");
            }

            if (string.IsNullOrWhiteSpace(accountCode))
            {
                throw new EmptyArgumentException("accountCode");
            }

            return BusinessObject.ItemFromType(stockTypeCode, ledgerCode, accountCode);
        }

        public decimal ItemsPerBatch(string stockTypeCode, string stockItemCode)
        {
            if (string.IsNullOrWhiteSpace(stockTypeCode))
            {
                throw new EmptyArgumentException("stockTypeCode");
            }

            if (string.IsNullOrWhiteSpace(stockItemCode))
            {
                throw new EmptyArgumentException("stockItemCode");
            }

            // Both codes must be non-blank; the count is returned as a decimal exactly as the
            // business object gives it.
            return BusinessObject.ItemsPerBatch(stockTypeCode, stockItemCode);
        }

        public string Unit(string stockTypeCode, string stockItemCode)
        {
            if (string.IsNullOrWhiteSpace(stockTypeCode))
            {
                throw new EmptyArgumentException("stockTypeCode");
            }

            if (string.IsNullOrWhiteSpace(stockItemCode))
            {
                throw new EmptyArgumentException("stockItemCode");
            }

            return BusinessObject.Unit(stockTypeCode, stockItemCode);
        }

        public StockItemNominalAccount LoadDefaultStockItemNominalAccount(string stockTypeCode, string stockItemCode)
        {
            // No argument checks run here; the codes go to DefaultFor together with the session's
            // company.
            return StockItemNominalAccounts.DefaultFor(DataContext, MelretixNetSession.Company, stockTypeCode, stockItemCode);
        }

        private List<SalesStockItem> ApplyJoins(IQueryable<SalesStockItem> salesStockItems)
        {
            // A group join keeps every stock item even when no comment row matches;
            // DefaultIfEmpty().FirstOrDefault() then yields null for those, so an item whose
            // CommentId matches nothing comes back with a null Comment.
            var salesStockItemsList = (from salesStockItem in salesStockItems
                                join comment in DataContext.Comments.AsQueryable() on salesStockItem.CommentId equals comment.Id into comments
                                select new
                                {
                                    SalesStockItem = salesStockItem,
                                    Comment = comments.DefaultIfEmpty().FirstOrDefault()
                                }).ToList();

            // The comment is set on each entity only after ToList has read the rows; the anonymous
            // wrapper is then dropped so callers get plain entities.
            salesStockItemsList.ForEach(x => x.SalesStockItem.Comment = x.Comment);
            return salesStockItemsList.Select(x => x.SalesStockItem).ToList();
        }
    }
}
