/*
 * Serves sales document types to callers as full objects, as code and title headers, or as search
 * results. Every path starts from RestrictedSalesDocumentTypes and is narrowed with LoadOptions.
 * Full-object loads pass the query through ApplyJoins, which runs it and attaches each type's
 * comment from DataContext.Comments. Header loads project to GenericHeader instead and skip the
 * comment join. Search only rewrites the request's Filter and hands it to LoadHeaders, so
 * searching and header loading share one validation and query path.
 */
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using Braremex.Domain.Exceptions;
using MELRETIXNetObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braremex.Application.Services
{
    public class SalesDocumentTypeService : BaseDocumentTypeService<DistributionDocumentType>, ISalesDocumentTypeService
    {
        public SalesDocumentTypeService(IPSFSession melretixNetSession, IPSFBO_Documents businessObject, IParameterService parameterService, IStandardDataContext dataContext)
            : base(melretixNetSession, businessObject, parameterService, dataContext)
        {
            // Sets sales-order mode once, at construction, so every load in this service happens
            // after the switch.
            ChangeApplicationMode(ApplicationModes.SalesOrder);
        }

        protected override Log Log
        {
            // Calls Log.CreateFor on each access rather than holding a logger in a field.
            get { return Log.CreateFor<SalesDocumentTypeService>(); }
        }

        #region Implementation of ILoadSalesDocumentTypes<out SalesDocumentType>

        public List<DistributionDocumentType> LoadAll()
        {
            Log.Debug("Loading all document types...");

            // The parameterless overload uses LoadOptions.ViewOnly() and skips ValidateFor, unlike
            // the overload below.
            var salesDocTypes = RestrictedSalesDocumentTypes().ApplyLoadOptions(LoadOptions.ViewOnly());
            List<DistributionDocumentType> salesDocumentTypes = ApplyJoins(salesDocTypes);

            Log.Debug(string.Format("{0} document types loaded.", salesDocumentTypes.Count));

            return salesDocumentTypes;
        }

        public List<DistributionDocumentType> LoadAll(LoadOptions options)
        {
            if (options == null)
                throw new ArgumentNullException("options");

            // Options are validated against DistributionDocumentType before they are applied to
            // the query.
            options.ValidateFor<DistributionDocumentType>();

            Log.Debug(string.Format("Loading all document types with filter '{0}' order: '{1}' security: '{2}'",
                                     options.Filter,
                                     options.Order,
                                     options.SecurityFilter));

            var salesDocTypes = RestrictedSalesDocumentTypes().ApplyLoadOptions(options);

            var salesDocumentTypes = ApplyJoins(salesDocTypes);

            Log.Debug(string.Format("{0} document types loaded.", salesDocumentTypes.Count));

            return salesDocumentTypes;
        }

        #endregion

        #region Implementation of ILoadSalesDocumentTypeHeaders

        public List<GenericHeader> LoadHeaders()
        {
            // Routes through the options overload, so the default ViewOnly options are validated
            // here, unlike in the parameterless LoadAll.
            return LoadHeaders(LoadOptions.ViewOnly());
        }

        public List<GenericHeader> LoadHeaders(LoadOptions options)
        {
            if (options == null)
                throw new ArgumentNullException("options");

            options.ValidateFor<DistributionDocumentType>();

            Log.Debug(string.Format("Loading all document type headers with filter '{0}' order: '{1}' security: '{2}'",
                                     options.Filter,
                                     options.Order,
                                     options.SecurityFilter));

            // Projects to Code and Title before ToList, so no comment join runs and a header
            // carries no other fields.
            var salesDocumentTypes = RestrictedSalesDocumentTypes()
                .ApplyLoadOptions(options)
                .Select(x => new GenericHeader
                {
                    Code = x.Code,
                    Title = x.Title
                })
                .ToList();

            Log.Debug(string.Format("{0} document types headers loaded.", salesDocumentTypes.Count));

            return salesDocumentTypes;
        }

        #endregion

        #region Implementation of ILoadSalesDocumentType

        public DistributionDocumentType Load(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new EmptyArgumentException("code");
            }

            Log.Debug("Loading document type with code '" + code + "'...");

            var salesDocTypes = RestrictedSalesDocumentTypes().ApplyLoadOptions(LoadOptions.ViewOnly());
            // ApplyJoins materialises every visible type first; the match on code is then done in
            // memory, and the first match wins if codes repeat.
            var salesDocumentType = ApplyJoins(salesDocTypes).FirstOrDefault(t => t.Code == code);
            // A code outside the restricted set is reported the same way as one that does not
            // exist.
            if (salesDocumentType == null)
            {
                string error = "The document type '" + code + "' could not be found.";
                Log.Debug(error);
                throw new FrameworkException(error);
            }

            Log.Debug("Document type '" + code + "' loaded successfully.");

            return salesDocumentType;
        }

        #endregion

        #region Implementation of ISearchSalesDocumentTypes

        public List<GenericHeader> Search(SearchRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // Wraps an existing filter in parentheses and appends && only when a search term
            // follows, e.g. Filter "Active" with term "AB" becomes (Active) &&
            // (Code.Contains("AB") || Title.Contains("AB")).
            if (!String.IsNullOrWhiteSpace(request.Filter) && !String.IsNullOrWhiteSpace(request.SearchTerm))
                request.Filter = "(" + request.Filter + ") && ";

            // With no search term the Filter is left as given; with an empty or null Filter the
            // term clause stands alone, since appending a string to null yields just that string.
            if (!String.IsNullOrWhiteSpace(request.SearchTerm))
            {
                var searchTerm = ToFilterStringLiteral(request.SearchTerm);
                if (request.CodeOnly)
                    request.Filter += "Code.Contains(\"" + searchTerm + "\")";
                else
                    request.Filter += "(Code.Contains(\"" + searchTerm + "\") || Title.Contains(\"" + searchTerm + "\"))";
            }

            // The caller's request object is passed on with its Filter rewritten in place, and
            // LoadHeaders accepts it as its LoadOptions.
            return LoadHeaders(request);
        }

        #endregion

        private static string ToFilterStringLiteral(string value)
        {
            // Doubles each double quote so the term sits inside the quoted literal that Search
            // builds; for example a"b becomes a""b.
            return value.Replace("\"", "\"\"");
        }

        private List<DistributionDocumentType> ApplyJoins(IQueryable<DistributionDocumentType> documentTypes)
        {
            // The group join acts as a left join: a type with no matching comment gets null, and
            // of several matches only the first is kept.
            var commentJoin =
                        from docType in documentTypes
                        join comment in DataContext.Comments on docType.CommentId equals comment.Id into comments
                        select new { DocType = docType, Comment = comments.FirstOrDefault() };
            // The query runs here; Comment is then assigned on the materialised objects, outside
            // the query.
            var joinForSalesDocumentTypes = commentJoin.ToList();
            joinForSalesDocumentTypes.ForEach(x => x.DocType.Comment = x.Comment);

            return joinForSalesDocumentTypes
                .Select(x => x.DocType)
                .ToList();
        }
    }
}
