using System;
using System.Collections.Generic;
using System.Linq;
using Braremex.Common;
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using MELRETIXNetObjects;
using Braremex.Data.Common;

namespace Braremex.Application.Services
{
    /// <summary>
    /// Provides a service to access purchase stock items.
    /// </summary>
    public class PurchaseStockItemService : 
        DataItemSecurityBaseService<PurchaseStockItem, PSFCI_StockItem.FieldIndices, IPSFBO_Stock>, 
        IPurchaseStockItemService
    {
        /// <summary>
        /// Instantiates a new purchase stock item service.
        /// </summary>
        /// <param name="melretixNetSession">A MELRETIX.NET session.</param>
        /// <param name="businessObject">A MELRETIX.NET stock item business object.</param>
        /// <param name="parameterService">A parameter service.</param>
        /// <param name="dataContext">A data context.</param>
        public PurchaseStockItemService(IPSFSession melretixNetSession, IPSFBO_Stock businessObject, IParameterService parameterService, IStandardDataContext dataContext)
            : base(melretixNetSession, businessObject, parameterService, dataContext)
        {
            // Puts the base service into accounting mode before any member runs, so every later
            // call works in that mode.
            ChangeApplicationMode(ApplicationModes.Accounting);
        }

        /// <summary>
        /// Gets the log.
        /// </summary>
        protected override Log Log
        {
            get { return Log.CreateFor<SalesStockItemService>(); }
        }

        #region Implementation of ILoadAll<out PurchaseStockItem>

        /// <summary>
        /// Loads a list of view-only purchase stock items.
        /// </summary>
        /// <returns>A list of purchase stock items.</returns>
        public List<PurchaseStockItem> LoadAll()
        {
            Log.Debug("Loading all purchase stock items...");
            // Starts from the full set and applies the view-only load options, so a caller gets
            // every purchase stock item but none of them opened for change.
            var baseQuery = DataContext.PurchaseStockItems.AsQueryable();
            var query = baseQuery.ApplyLoadOptions(LoadOptions.ViewOnly());
            // ApplyJoins runs the query and attaches each item's comment, so the count below is of
            // rows already loaded.
            var stockItems = ApplyJoins(query);
            Log.Debug(string.Format("{0} purchase stock items loaded.", stockItems.Count));
            return stockItems;
        }

        /// <summary>
        /// Loads a list of purchase stock items.
        /// </summary>
        /// <param name="options">Load options.</param>
        /// <returns>A list of purchase stock item.</returns>
        public List<PurchaseStockItem> LoadAll(LoadOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            // Validation runs before the options build a query, so bad filter, order or security
            // settings fail here instead of inside the data layer.
            options.ValidateFor<PurchaseStockItem>();
            Log.Debug(string.Format(
                "Loading all purchase stock items with filter '{0}' order: '{1}' security: '{2}'",
                options.Filter, options.Order, options.SecurityFilter));
            var baseQuery = DataContext.PurchaseStockItems.AsQueryable();
            var query = baseQuery.ApplyLoadOptions(options);
            var stockItems = ApplyJoins(query);
            Log.Debug(string.Format("{0} purchase stock items loaded.", stockItems.Count));
            return stockItems;
        }

        #endregion

        #region Implementation of ILoadHeaders<out StockItemHeader>

        /// <summary>
        /// Loads a view-only list of purchase stock item headers.
        /// </summary>
        /// <returns>A view-only list of purchase stock item headers.</returns>
        public List<StockItemHeader> LoadHeaders()
        {
            return LoadHeaders(LoadOptions.ViewOnly());
        }

        /// <summary>
        /// Loads a list of purchase stock item headers.
        /// </summary>
        /// <param name="options">Load options.</param>
        /// <returns>A list of purchase stock item headers.</returns>
        public List<StockItemHeader> LoadHeaders(LoadOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            options.ValidateFor<PurchaseStockItem>();
            Log.Debug(string.Format(
                "Loading purchase stock item headers with filter '{0}', order: '{1}' and security: '{2}'",
                options.Filter, options.Order, options.SecurityFilter));
            // Only the four header columns are projected, so comments are not joined and the
            // header list costs one plain query.
            var items = DataContext.PurchaseStockItems.AsQueryable().ApplyLoadOptions(options);
            var headers = items.Select(x => new StockItemHeader
            {
                Code = x.Code,
                Title = x.Title,
                StockTypeCode = x.Type,
                Measurement = x.UnitOfMeasure
            })
                .ToList();
            Log.Debug(string.Format("{0} purchase stock item headers loaded.", headers.Count));
            return headers;
        }

        #endregion

        #region Implementation of ILoad<out PurchaseStockItem>

        /// <summary>
        /// Loads a view-only purchase stock item based on a stock type and stock item code.
        /// </summary>
        /// <param name="stockTypeCode">Stock type code.</param>
        /// <param name="stockItemCode">Stock item code.</param>
        /// <returns>The purchase stock item.</returns>
        public PurchaseStockItem Load(string stockTypeCode, string stockItemCode)
        {
            if (string.IsNullOrWhiteSpace(stockTypeCode))
            {
                throw new EmptyArgumentException("stockTypeCode");
            }
            if (string.IsNullOrWhiteSpace(stockItemCode))
            {
                throw new EmptyArgumentException("stockItemCode");
            }
            Log.Debug("Loading purchase stock item with code '" + stockItemCode + 
                "' and type '" + stockTypeCode + "'...");
            // Type and code together pick one stock item; the same code may occur under different
            // types.
            var baseQuery = DataContext.PurchaseStockItems.AsQueryable().Where(
                s => s.Type == stockTypeCode && s.Code == stockItemCode);
            var query = baseQuery.ApplyLoadOptions(LoadOptions.ViewOnly());
            // SingleOrDefault throws if the type and code match more than one row, and returns
            // null only when none match.
            var stockItem = ApplyJoins(query).SingleOrDefault();
            // A missing item raises an exception instead of returning null, so callers never need
            // a null check after Load.
            if (stockItem == null)
            {
                var message = "The purchase stock item with code '" + stockItemCode +
                "' and type '" + stockTypeCode + "' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }
            Log.Debug("Purchase stock item with code '" + stockItemCode + "' and type '" +
                stockTypeCode + "' loaded.");
            return stockItem;
        }

        #endregion

        #region Implementation of ISearch<out StockItemHeader>

        /// <summary>
        /// Performs a search for purchase stock item headers.
        /// </summary>
        /// <param name="request">The search request.</param>
        /// <returns>The list of matching purchase stock item headers.</returns>
        public List<StockItemHeader> Search(SearchRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            // The search term is joined to an existing filter with AND, so it narrows the caller's
            // filter rather than replacing it. This changes request.Filter on the caller's own
            // object, and LoadHeaders receives that combined text.
            if (!string.IsNullOrWhiteSpace(request.Filter) && !string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                request.Filter = "(" + request.Filter + ") && ";
            }
            if (!string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                // Inside a quoted string in the dynamic filter a quote is written twice, so a term
                // such as ab"c becomes ab""c and cannot end the string early.
                var searchTerm = request.SearchTerm.Replace("\"", "\"\"");
                // CodeOnly limits the match to the code; otherwise a term found in either code or
                // title is enough.
                if (request.CodeOnly)
                {
                    request.Filter += "Code.Contains(\"" + searchTerm + "\")";
                }
                else
                {
                    request.Filter += "(Code.Contains(\"" + searchTerm +
                    "\") || Title.Contains(\"" + searchTerm + "\"))";
                }
            }
            // The request is passed on as its load options, so its order and security filter apply
            // to the search as they do to LoadHeaders.
            return LoadHeaders(request);
        }

        #endregion

        #region Implementation of IPurchaseStockItemService

        /// <summary>
        /// Indicates whether or not a purchase stock item exists.
        /// </summary>
        /// <param name="stockTypeCode">Stock type code.</param>
        /// <param name="stockItemCode">Stock item code.</param>
        /// <returns>True if the stock item exists, otherwise false.</returns>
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
            // Existence is asked of the stock business object, not the data context, so the answer
            // follows that object's rules.
            return BusinessObject.ItemExists(stockTypeCode, stockItemCode);
        }

        /// <summary>
        /// Gets the default purchase stock item based on a stock type.
        /// </summary>
        /// <param name="stockTypeCode">A stock type code.</param>
        /// <returns>A default purchase stock item.</returns>
        public string StockItemFromType(string stockTypeCode)
        {
            if (string.IsNullOrWhiteSpace(stockTypeCode))
            {
                throw new EmptyArgumentException("stockTypeCode");
            }
            // Empty ledger and account codes ask for the default item by stock type alone; the
            // three-argument overload is used when a ledger and account are known.
            return BusinessObject.ItemFromType(stockTypeCode, string.Empty, string.Empty);
        }

        /// <summary>
        /// Gets the default purchase stock item based on a stock type and ledger/account
        /// combination.
        /// </summary>
        /// <param name="stockTypeCode">Stock type code.</param>
        /// <param name="ledgerCode">Ledger code.</param>
        /// <param name="accountCode">Account code.</param>
        /// <returns>A default stock item.</returns>
        public string StockItemFromType(string stockTypeCode, string ledgerCode, string accountCode)
        {
            // All three codes are required here; a call with only a type must use the one-argument
            // overload.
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

        /// <summary>
        /// Gets the number of items per batch for a stock code.
        /// </summary>
        /// <param name="stockTypeCode">Stock type code.</param>
        /// <param name="stockItemCode">Stock item code.</param>
        /// <returns>Number of items per batch.</returns>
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
            // The batch size is a decimal, so it may be fractional and is passed back unchanged.
            return BusinessObject.ItemsPerBatch(stockTypeCode, stockItemCode);
        }

        /// <summary>
        /// Gets the unit of measure for a stock item.
        /// </summary>
        /// <param name="stockTypeCode">Stock type code.</param>
        /// <param name="stockItemCode">Stock item code.</param>
        /// <returns>Unit of measure.</returns>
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

        #endregion

        public StockItemNominalAccount LoadDefaultStockItemNominalAccount(string stockTypeCode, string stockItemCode)
        {
            return StockItemNominalAccounts.DefaultFor(DataContext, MelretixNetSession.Company, stockTypeCode, stockItemCode);
        }

        /// <summary>
        /// Applies joins to the stock item data.
        /// </summary>
        /// <param name="purchaseStockItems">Purchase stock items without joins applied.</param>
        /// <returns>Purchase stock items with joins applied.</returns>
        private List<PurchaseStockItem> ApplyJoins(IQueryable<PurchaseStockItem> purchaseStockItems)
        {
            // The group join is a left outer join: an item with no matching comment is still
            // returned, with a null Comment.
            var joins = (from purchaseStockItem in purchaseStockItems
                        join comment in DataContext.Comments.AsQueryable()
                            on purchaseStockItem.CommentId equals comment.Id into comments
                        select new { PurchaseStockItem = purchaseStockItem, Comment = comments.DefaultIfEmpty().FirstOrDefault() }).ToList();
            // The query is already run by ToList above, so the comment is set on objects in memory
            // and not turned into SQL.
            joins.ForEach(x => x.PurchaseStockItem.Comment = x.Comment);
            return joins.Select(x => x.PurchaseStockItem).ToList();
        }
    }
}
