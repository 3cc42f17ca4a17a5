/*
 * Serves stock type records from the data context and the stock business object. The LoadAll and
 * Load methods return full StockType entities with their Comment attached by ApplyJoins. The
 * LoadHeaders overloads return only Id, Code, Title and DiminishingMethod. Search turns a search
 * term into a filter expression and hands the request on to LoadHeaders. The per-code queries
 * check the code and then delegate to the business object, and RemoveCatalogue runs a stored
 * procedure through the injected SQL executor.
 */
namespace Braremex.Application.Services
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using Common;
    using Common.Accounting;
    using Common.Generics;
    using Data.Common;
    using Domain;
    using Domain.Accounting;
    using Domain.Exceptions;
    using Domain.Headers;
    using Domain.Requests;
    using MELRETIXNetObjects;

    public class StockTypeService : NetDataItemServiceBase<StockType, PSFCI_StockType.FieldIndices, IPSFBO_Stock>,
        IStockTypeService
    {
        private readonly ISqlExecutor _sqlExecutor;

        public StockTypeService(IPSFSession melretixNetSession, IPSFBO_Stock businessObject,
            IStandardDataContext dataContext, ISqlExecutor sqlExecutor) : base(melretixNetSession, businessObject, dataContext)
        {
            // A null executor fails here at construction rather than later, when RemoveCatalogue
            // first uses it.
            _sqlExecutor = sqlExecutor ?? throw new ArgumentNullException(nameof(sqlExecutor));
        }

        /// <summary>
        /// The expression body runs on every access, so each Log use calls CreateFor again.
        /// </summary>
        protected override Braremex.Common.Log Log => Braremex.Common.Log.CreateFor<StockTypeService>();

        public List<StockType> LoadAll()
        {
            Log.Debug("Loading all stock types...");

            // Without caller options, the fixed view-only options decide filtering, ordering and
            // security.
            var stockTypes = DataContext.StockTypes.AsQueryable().ApplyLoadOptions(LoadOptions.ViewOnly());
            var result = ApplyJoins(stockTypes);

            Log.Debug($"{result.Count} stock types loaded.");
            return result;
        }

        public List<StockType> LoadAll(LoadOptions options)
        {
            if (options is null) throw new ArgumentNullException(nameof(options));

            // Options are checked against StockType before they shape the query, so invalid
            // options throw before any data is read.
            options.ValidateFor<StockType>();

            Log.Debug($"Loading all stock types with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

            var stockTypes = DataContext.StockTypes.AsQueryable().ApplyLoadOptions(options);
            var result = ApplyJoins(stockTypes);

            Log.Debug($"{result.Count} stock types loaded.");
            return result;
        }

        public List<StockTypeHeader> LoadHeaders()
        {
            return LoadHeaders(LoadOptions.ViewOnly());
        }

        public List<StockTypeHeader> LoadHeaders(LoadOptions options)
        {
            if (options is null) throw new ArgumentNullException(nameof(options));

            options.ValidateFor<StockType>();

            Log.Debug($"Loading stock type headers with filter '{options.Filter}', order: '{options.Order}' and security: '{options.SecurityFilter}'");

            var stockTypes = DataContext.StockTypes.AsQueryable().ApplyLoadOptions(options);
            // The projection keeps only four columns and does no comment join, which makes headers
            // lighter than full entities.
            var result = stockTypes.Select(x => new StockTypeHeader
            {
                Id = x.Id,
                Code = x.Code,
                Title = x.Title,
                DiminishingMethod = x.DiminishingMethod
            }).ToList();

            Log.Debug($"{result.Count} stock type headers loaded.");
            return result;
        }

        public StockType Load(int id)
        {
            Log.Debug($"Loading stock type with ID '{id}'...");

            var stockType = DataContext.StockTypes.AsQueryable().Where(x => x.Id == id)
                .ApplyLoadOptions(LoadOptions.ViewOnly());

            // SingleOrDefault returns null when nothing matches, which leads to the
            // FrameworkException below. It throws if more than one row has this ID.
            var result = ApplyJoins(stockType).SingleOrDefault();
            
            if (result is null)
            {
                var message = $"A stock type with ID '{id}' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            Log.Debug($"Stock type with ID '{id}' loaded.");
            return result;
        }

        public StockType Load(string code)
        {
            // Null, empty and whitespace-only codes are all rejected before any query runs.
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new EmptyArgumentException(nameof(code));
            }

            Log.Debug($"Loading stock type with code '{code}'...");

            var stockTypes = DataContext.StockTypes.AsQueryable().Where(x => x.Code == code)
                .ApplyLoadOptions(LoadOptions.ViewOnly());

            // As with the ID lookup, no match gives a FrameworkException, and more than one row
            // with the code makes SingleOrDefault throw.
            var result = ApplyJoins(stockTypes).SingleOrDefault();
           
            if (result is null)
            {
                var message = $"A stock type with code '{code}' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            Log.Debug($"Stock type with code '{code}' loaded.");
            return result;
        }

        public List<StockTypeHeader> Search(SearchRequest request)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Adds the joining && only when both parts exist. For example, Filter "Active" with
            // term "x" gives (Active) && (Code.Contains("x") || Title.Contains("x")).
            if (!string.IsNullOrWhiteSpace(request.Filter) && !string.IsNullOrWhiteSpace(request.SearchTerm))
                request.Filter = "(" + request.Filter + ") && ";

            // With no search term the filter stays as the caller gave it. With a term and no
            // filter, the += on a null or blank Filter leaves just the Contains clause.
            if (!string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                // Each double quote is doubled so the term stays inside the quoted literal. For
                // example, ab"c is written as ab""c.
                var searchTerm = request.SearchTerm.Replace("\"", "\"\"");

                // CodeOnly limits matching to Code; otherwise a match on either Code or Title is
                // enough.
                if (request.CodeOnly)
                    request.Filter += $"Code.Contains(\"{searchTerm}\")";
                else
                    request.Filter += $"(Code.Contains(\"{searchTerm}\") || Title.Contains(\"{searchTerm}\"))";
            }

            // The request object itself carries the rewritten Filter into LoadHeaders, so the
            // caller's request is changed by this call.
            return LoadHeaders(request);
        }

        public decimal ItemsPerBatch(string stockTypeCode)
        {
            // As in Unit and StockTypeExists, the code must be non-blank before the business
            // object is asked.
            if (string.IsNullOrWhiteSpace(stockTypeCode))
            {
                throw new EmptyArgumentException(nameof(stockTypeCode));
            }

            return BusinessObject.ItemsPerBatch(stockTypeCode);
        }

        public bool StockTypeExists(string stockTypeCode)
        {
            if (string.IsNullOrWhiteSpace(stockTypeCode))
            {
                throw new EmptyArgumentException(nameof(stockTypeCode));
            }

            return BusinessObject.TypeExists(stockTypeCode);
        }

        public string Unit(string stockTypeCode)
        {
            if (string.IsNullOrWhiteSpace(stockTypeCode))
            {
                throw new EmptyArgumentException(nameof(stockTypeCode));
            }

            return BusinessObject.Unit(stockTypeCode);
        }

        public void RemoveCatalogue(string stockTypeCode)
        {
            if (string.IsNullOrWhiteSpace(stockTypeCode))
            {
                throw new EmptyArgumentException(nameof(stockTypeCode));
            }

            // This is the name of the stored procedure that the executor runs with the single
            // STOCKTYPE parameter.
            var query = "PSO_REMOVE_CATALOGUE";

            var parameters = new List<SqlParameter>
            {
                new SqlParameter
                {
                    // The parameter is typed NVarChar with size 25 to describe the procedure's
                    // input.
                    ParameterName = "STOCKTYPE",
                    SqlDbType = System.Data.SqlDbType.NVarChar,
                    Size = 25,
                    Value = stockTypeCode
                },
            };

            _sqlExecutor.ExecuteQuery(query, parameters);
        }

        private List<StockType> ApplyJoins(IQueryable<StockType> stockTypes)
        {
            // This is a left join on CommentId. A stock type with no matching comment gets null,
            // and when several comments match only the first is kept.
            var result = stockTypes.GroupJoin(DataContext.Comments.AsQueryable(), stockType => stockType.CommentId,
                comment => comment.Id,
                (stockType, comments) => new {StockType = stockType, Comment = comments.DefaultIfEmpty().FirstOrDefault()}).ToList();

            // ToList on the join has already run the query, so Comment is set on materialized
            // objects. It does not go into the query expression.
            result.ForEach(x => x.StockType.Comment = x.Comment);

            return result.Select(x => x.StockType).ToList();
        }
    }
}
