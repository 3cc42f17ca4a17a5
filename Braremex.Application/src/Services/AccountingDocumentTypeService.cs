using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Braremex.Application.Common.Accounting;
using Braremex.Domain.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using Braremex.Application.Common.Generics;
using MELRETIXNetObjects;
using Braremex.Domain.Common;
using Newtonsoft;
using Newtonsoft.Json;
using System.Data.SqlClient;

namespace Braremex.Application.Services
{
  /// <summary>
  /// The accounting document type service. Provides basic CRUD operations for the AccountingDocumentType entity.
  /// </summary>
  public class AccountingDocumentTypeService : BaseDocumentTypeService<AccountingDocumentType>, IAccountingDocumentTypeService
  {
    public AccountingDocumentTypeService(IPSFSession melretixNetSession, IPSFBO_Documents businessObject, IParameterService parameterService, IStandardDataContext dataContext)
      : base(melretixNetSession, businessObject, parameterService, dataContext)
    {
      // The service always runs in basic application mode, whatever mode the base class would
      // otherwise start in.
      ChangeApplicationMode(ApplicationModes.Basic);
    }

    protected override Log Log
    {
      // A new logger is created on every access rather than cached.
      get { return Log.CreateFor<AccountingDocumentTypeService>(); }
    }

    #region Public Methods

    /// <summary>
    /// Gets all document types according to the current user's document type access level.
    /// </summary>
    /// <returns>A non-null list of document types.</returns>
    public List<AccountingDocumentType> LoadAll()
    {
      Log.Debug("Loading all document types...");

      var query = RestrictedAccountingDocumentTypes(SecurityFilters.Any);

      query = query.ApplyLoadOptions(LoadOptions.ViewOnly());

      var documentTypes = ApplyJoins(query);

      Log.Debug($"{documentTypes.Count} document types loaded.");

      return documentTypes;
    }

    /// <summary>
    /// Gets all document types according to the current user's document type access level and the parameters provided.
    /// </summary>
    /// <param name="options">The parameters of query.</param>
    /// <returns>A non-null list of document types.</returns>
    public List<AccountingDocumentType> LoadAll(LoadOptions options)
    {
      Arg.ThrowIfNull(options, "options");

      // Validation runs before the query is built, so invalid options fail before any database
      // access.
      options.ValidateFor<AccountingDocumentType>();

      Log.Debug($"Loading all document types with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

      var query = RestrictedAccountingDocumentTypes(options.SecurityFilter);

      query = query.ApplyLoadOptions(options);

      var documentTypes = ApplyJoins(query);

      Log.Debug($"{documentTypes.Count} document types loaded.");

      return documentTypes;
    }

    /// <summary>
    /// Gets all document type headers according to the current user's document type access level.
    /// </summary>
    /// <returns>A non-null list of document type headers.</returns>
    public List<GenericHeader> LoadHeaders()
    {
      return LoadHeaders(LoadOptions.ViewOnly());
    }

    /// <summary>
    /// Gets all document type headers according to the current user's document type access level and the parameters provided.
    /// </summary>
    /// <param name="options">The parameters of query.</param>
    /// <returns>A non-null list of document type headers.</returns>
    public List<GenericHeader> LoadHeaders(LoadOptions options)
    {
      Arg.ThrowIfNull(options, "options");

      options.ValidateFor<AccountingDocumentType>();

      Log.Debug($"Loading all document type headers with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

      var query = RestrictedAccountingDocumentTypes(options.SecurityFilter);

      query = query.ApplyLoadOptions(options);

      // Projects only Id, Code and Title in the query, so the headers skip the comment join that
      // ApplyJoins performs.
      var headers = query.Select(x => new GenericHeader { Id = x.Id, Code = x.Code, Title = x.Title }).ToList();

      Log.Debug($"{headers.Count} document types headers loaded.");

      return headers;
    }

    /// <summary>
    /// Gets a document type by code.
    /// </summary>
    /// <param name="code">The doc type code.</param>
    /// <returns>The <see cref="AccountingDocumentType"/> entity. It will never return null.</returns>
    /// <exception cref="EmptyArgumentException">Thrown when the code is empty.</exception>
    public AccountingDocumentType Load(string code)
    {
      if (string.IsNullOrWhiteSpace(code))
        throw new EmptyArgumentException("code");

      Log.Debug("Loading document type with code '" + code + "'...");

      var query = RestrictedAccountingDocumentTypes(SecurityFilters.Any);

      query = query.ApplyLoadOptions(LoadOptions.ViewOnly());

      // The code match runs in memory after every restricted document type and its comment have
      // been loaded, not in the database query.
      var documentType = ApplyJoins(query).FirstOrDefault(t => t.Code == code);

      if (documentType == null)
      {
        var message = "The document type '" + code + "' could not be found.";

        Log.Debug(message);

        throw new FrameworkException(message);
      }

      // A document type whose access level is higher than the user's group access level is
      // rejected even though the query already applied the security filter, so Load never returns
      // a type above the user's level.
      if (documentType.AccessLevel > MelretixNetSession.GroupAccessLevel)
      {
        var message = "You do not have permission to access the document type '" + code + "'.";

        Log.Debug(message);

        throw new FrameworkException(message);
      }

      Log.Debug("Document type '" + code + "' loaded successfully.");

      return documentType;
    }

    /// <summary>
    /// Search for document type headers.
    /// </summary>
    /// <param name="request">The search request, containing search term.</param>
    /// <returns></returns>
    public List<GenericHeader> Search(SearchRequest request)
    {
      Arg.ThrowIfNull(request, "request");

      // The joiner is added only when both an existing filter and a search term are present; with
      // no term the caller's filter passes through unchanged.
      if (!string.IsNullOrWhiteSpace(request.Filter) && !string.IsNullOrWhiteSpace(request.SearchTerm))
        request.Filter = "(" + request.Filter + ") && ";

      if (!string.IsNullOrWhiteSpace(request.SearchTerm))
      {
        // Doubling each double quote keeps the term inside the quoted string literal of the
        // dynamic filter expression, so a term containing a quote cannot end the literal early.
        var term = request.SearchTerm.Replace("\"", "\"\"");

        if (request.CodeOnly)
          request.Filter += "Code.Contains(\"" + term + "\")";
        else
          request.Filter += "(Code.Contains(\"" + term + "\") || Title.Contains(\"" + term + "\"))";
      }

      // The search request is passed on as load options, so its validation, security filter and
      // ordering apply to the combined filter.
      return LoadHeaders(request);
    }

    /// <summary>
    /// Выбирает курс валюты документа
    /// </summary>
    /// <param name="documentTypeCode">Код типа документа</param>
    /// <returns></returns>
    public decimal DocumentTypeCurrencyRate(string documentTypeCode)
    {
      if (string.IsNullOrWhiteSpace(documentTypeCode))
        throw new EmptyArgumentException("documentTypeCode");

      // Load applies the access level check, so asking for the rate of a restricted or unknown
      // document type throws instead of returning a rate.
      var documentType = Load(documentTypeCode);

      // Picks the rate with the latest start date that is not in the future, e.g. rates starting
      // on the 1st and 10th give the 10th's rate from the 10th onward. With no matching rate the
      // result is zero, not an exception.
      return DataContext.CurrencyRates.AsQueryable()
                .Where(r => r.CurrencyCode == documentType.CurrencyCode)
                .Where(r => r.StartDate <= DateTime.Now)
                .OrderByDescending(r => r.StartDate)
                .FirstOrDefault()?.Rate ?? decimal.Zero;
    }

    /// <summary>
    /// Left-joins each document type to its comment and sets the Comment property on the loaded
    /// entity. A type without a matching comment gets a null Comment.
    /// </summary>
    private List<AccountingDocumentType> ApplyJoins(IQueryable<AccountingDocumentType> documentTypes)
    {

      var query = from docType in documentTypes
                  join comment in DataContext.Comments.AsQueryable() on docType.CommentId equals comment.Id into comments
                  select new { DocType = docType, Comment = comments.DefaultIfEmpty().FirstOrDefault() };

      var results = query.ToList();

      // The comment is assigned after materialization because the projection returns the entity
      // and its comment as separate values.
      results.ForEach(x => x.DocType.Comment = x.Comment);

      return results.Select(x => x.DocType).ToList();
    }

    #endregion
  }
}
