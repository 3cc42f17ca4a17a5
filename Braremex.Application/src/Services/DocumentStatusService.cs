using System;
using System.Collections.Generic;
using System.Linq;
using Braremex.Application.Common;
using Braremex.Application.Common.Accounting;
using Braremex.Application.Common.Generics;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Exceptions;
using MELRETIXNetObjects;

namespace Braremex.Application.Services
{
    /// <summary>
    /// Allows CRUD operations on any number of Document Statuses.
    /// </summary>
    public class DocumentStatusService : NetDataItemServiceBase<DocumentStatus, PSFCI_DocumentStatus.FieldIndices,
        IPSFBO_Documents>, IDocumentStatusService
    {
        /// <summary>
        /// Constructs the DocumentStatusService.
        /// </summary>
        /// <param name="melretixNetSession">The melretix net session to use.</param>
        /// <param name="businessObject">The business object to use.</param>
        /// <param name="dataContext">The access mode to the data store.</param>
        public DocumentStatusService(IPSFSession melretixNetSession, IPSFBO_Documents businessObject,
            IStandardDataContext dataContext) : base(melretixNetSession, businessObject, dataContext)
        {
        }

        /// <summary>
        /// Gets the application logger.
        /// </summary>
        protected override Log Log => Log.CreateFor<DocumentStatusService>();

        #region IDocumentStatusService

        /// <summary>
        /// Loads all document statuses.
        /// </summary>
        /// <returns>A list of all document statuses.</returns>
        public List<DocumentStatus> LoadAll()
        {
            Log.Debug("Loading all document statuses...");

            // View-only load options are applied here with no filter, so every status row is
            // returned.
            var loadedDocumentStatuses = DataContext.DocumentStatuses.AsQueryable().ApplyLoadOptions(LoadOptions.ViewOnly())
                .ToList();

            Log.Debug($"{loadedDocumentStatuses.Count} document statuses loaded.");
            return loadedDocumentStatuses;
        }

        /// <summary>
        /// Loads all document statuses.
        /// </summary>
        /// <param name="options">The options to use when loading.</param>
        /// <returns>A list of all document statuses.</returns>
        public List<DocumentStatus> LoadAll(LoadOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            // Validation runs before the log and the query, so invalid options throw before any
            // data is read.
            options.ValidateFor<DocumentStatus>();

            Log.Debug($"Loading all document statuses with filter '{options.Filter}' order: '{options.Order}' " +
                      $"security: '{options.SecurityFilter}'");

            var loadedDocumentStatuses = DataContext.DocumentStatuses.AsQueryable().ApplyLoadOptions(options).ToList();

            Log.Debug($"{loadedDocumentStatuses.Count} document statuses loaded.");
            return loadedDocumentStatuses;
        }

        /// <summary>
        /// Loads a document status by code.
        /// </summary>
        /// <param name="code">The code of the document status.</param>
        /// <returns>The document status with the specified code, or null.</returns>
        public DocumentStatus Load(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new EmptyArgumentException(nameof(code));
            }

            Log.Debug($"Loading document status with code '{code}'...");

            // SingleOrDefault throws if more than one status shares the code, so codes are
            // expected to be unique.
            var documentStatus = DataContext.DocumentStatuses.AsQueryable()
                .Where(x => x.Code == code).ApplyLoadOptions(LoadOptions.ViewOnly()).SingleOrDefault();

            // Unlike the role lookups, a missing code throws instead of returning null, even
            // though the doc comment says null.
            if (documentStatus == null)
            {
                var errorMessage = $"The document status with code '{code}' could not be found.";
                Log.Debug(errorMessage);
                throw new FrameworkException(errorMessage);
            }

            Log.Debug($"Document status with code '{code}' loaded successfully.");
            return documentStatus;
        }

        #endregion //IDocumentStatusService
    }
}
