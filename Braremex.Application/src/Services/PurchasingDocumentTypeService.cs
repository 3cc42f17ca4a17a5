/*
 * Loads purchasing document types, as full entities or as code-and-title headers, from a
 * restricted query over the data context. Each load applies LoadOptions for filter, order and
 * security to that query. Full loads then go through ApplyJoins, which attaches each type's
 * comment; header loads skip that join. Search turns a search term into filter text and hands the
 * request to LoadHeaders. The constructor switches the application mode before any load method can
 * be called.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using MELRETIXNetObjects;
using Braremex.Common;
using Braremex.Domain;
using Braremex.Domain.Common;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using Braremex.Data.Common;
using Braremex.Application.Common.Accounting;
using Braremex.Domain.Accounting;


namespace Braremex.Application.Services
{   
    public class PurchasingDocumentTypeService : BaseDocumentTypeService<DistributionDocumentType>, IPurchasingDocumentTypeService
    {
        public PurchasingDocumentTypeService(IPSFSession melretixNetSession, IPSFBO_Documents businessObject,
                                         IParameterService parameterService,
                                         IStandardDataContext dataContext) : base(melretixNetSession, businessObject, parameterService, dataContext)
        {            
          // The mode switch happens at construction, so it is in place before any query in this
          // service runs.
          ChangeApplicationMode(ApplicationModes.F4Distribution);
        }

        protected override Log Log
        {
            // Each access calls CreateFor again rather than keeping a value in a field.
            get { return Log.CreateFor<PurchasingDocumentTypeService>(); }
        }
        
        #region ILoadAll<DistributionDocumentType> Members
        public List<DistributionDocumentType> LoadAll()
        {
            Log.Debug("Loading all document types...");
            // This overload uses view-only defaults and skips the validation that the
            // caller-supplied overload performs.
            var query = RestrictedPurchasingDocumentTypes().ApplyLoadOptions(LoadOptions.ViewOnly());
            var docTypes = ApplyJoins(query);
            Log.Debug(string.Format("{0} document types loaded.", docTypes.Count));

            return docTypes;
        }

        public List<DistributionDocumentType> LoadAll(LoadOptions options)
        {
            if (options == null) throw new ArgumentNullException("options");

            // Options are checked against DistributionDocumentType before they are logged or
            // applied to the query.
            options.ValidateFor<DistributionDocumentType>();

            Log.Debug(string.Format("Loading all document types with filter '{0}' order: '{1}' security: '{2}'",
                options.Filter, options.Order, options.SecurityFilter));

            var query = RestrictedPurchasingDocumentTypes().ApplyLoadOptions(options);
            var docTypes = ApplyJoins(query);
            Log.Debug(string.Format("{0} document types loaded.", docTypes.Count));

            return docTypes;
        }
        #endregion

        #region ILoadHeaders
        public List<GenericHeader> LoadHeaders()
        {
            return LoadHeaders(LoadOptions.ViewOnly());
        }

        public List<GenericHeader> LoadHeaders(LoadOptions options)
        {
            if (options == null) throw new ArgumentNullException("options");
                    
            options.ValidateFor<DistributionDocumentType>();

            Log.Debug(string.Format("Loading all document type headers with filter '{0}' order: '{1}' security: '{2}'",
                options.Filter, options.Order, options.SecurityFilter));
            
            // Headers skip ApplyJoins, so no comments are loaded. The projection sits inside the
            // query, so only Code and Title are selected.
            var docTypes = RestrictedPurchasingDocumentTypes()
                .ApplyLoadOptions(options)
                .Select(x => new GenericHeader
                                 {
                                     Code = x.Code, 
                                     Title = x.Title
                                 }).ToList();
            
            Log.Debug(string.Format("{0} document types headers loaded.", docTypes.Count));

            return docTypes;
        }
        #endregion

        #region ILoadByCode<DistributionDocumentType> Members
        public DistributionDocumentType Load(string code)
        {
            if (String.IsNullOrWhiteSpace(code)) throw new EmptyArgumentException("code");

            Log.Debug("Loading document type with code '" + code + "'...");

            var query = RestrictedPurchasingDocumentTypes().ApplyLoadOptions(LoadOptions.ViewOnly());
            // ApplyJoins has already loaded every restricted type into a list, so this lookup runs
            // in memory with ordinal, case-sensitive equality. For example, "po" does not match
            // "PO", and a miss throws rather than returning null.
            var docType = ApplyJoins(query).FirstOrDefault(t => t.Code == code);
            if (docType == null)
            {
                string msg = "The document type '" + code + "' could not be found.";
                Log.Debug(msg);
                throw new FrameworkException(msg);
            } 
            Log.Debug("Document type '" + code + "' loaded successfully.");

            return docType;
        }
        #endregion

        #region ISearch<GenericHeader> Members
        public List<GenericHeader> Search(SearchRequest request)
        {
            if (request == null) throw new ArgumentNullException("request");

            // The caller's request object is changed in place. With filter "Active" and a term,
            // the filter becomes "(Active) && ". With a filter but no term, the filter stays
            // unchanged.
            if (!String.IsNullOrWhiteSpace(request.Filter) && !String.IsNullOrWhiteSpace(request.SearchTerm))
                request.Filter = "(" + request.Filter + ") && ";
            
            if (!String.IsNullOrWhiteSpace(request.SearchTerm))
            {
                // Each double quote is doubled before the term goes inside a quoted literal, so
                // A"B is embedded as A""B.
                var searchTerm = request.SearchTerm.Replace("\"", "\"\"");
                // With filter "Active", term "AB" and CodeOnly, the result is (Active) &&
                // Code.Contains("AB").
                if (request.CodeOnly) { request.Filter += "Code.Contains(\"" + searchTerm + "\")"; }
                else
                {
                    // The Code/Title alternative is wrapped in parentheses so it binds as one
                    // clause after " && ". Example: filter "Active" and term "AB" give (Active) &&
                    // (Code.Contains("AB") || Title.Contains("AB")).
                    request.Filter += "(" + "Code.Contains(\"" + searchTerm + "\") || " 
                        + "Title.Contains(\"" + searchTerm + "\"))";
                }
            }
            
            // The request is passed as the options, so it is validated and its order and security
            // filter apply as well.
            return LoadHeaders(request);
        }

        #endregion
        private List<DistributionDocumentType> ApplyJoins(IQueryable<DistributionDocumentType> documentTypes)
        {

            // The join into a group with DefaultIfEmpty is a left outer join. Types without a
            // matching comment are kept and paired with a null Comment. ToList runs the query once
            // before comments are assigned.
            var items = (from docType in documentTypes
                         join comment in DataContext.Comments.AsQueryable() on docType.CommentId equals comment.Id
                         into comments
                         from comment in comments.DefaultIfEmpty()
                         select new
                         {
                             DocType = docType,
                             Comment = comment
                         }).ToList();

            // The comment is assigned in memory after the query has run. The list keeps the
            // query's order.
            items.ForEach(x => { x.DocType.Comment = x.Comment; });
            return items.Select(x => x.DocType).ToList();
        }
        


    }
}
