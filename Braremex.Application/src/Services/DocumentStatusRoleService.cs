using System;
using System.Linq;
using Braremex.Application.Common;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Exceptions;

namespace Braremex.Application.Services
{
    /// <summary>
    /// Application level services for manipulating document status roles.
    /// </summary>
    public class DocumentStatusRoleService : IDocumentStatusRoleService, IDisposable
    {
        /// <summary>
        /// The service owns this context, and Dispose releases it, so callers must not reuse it
        /// after disposing the service.
        /// </summary>
        private readonly IStandardDataContext _dataContext;

        /// <summary>
        /// Constructs the DocumentStatusRoleService.
        /// </summary>
        /// <param name="dataContext">The data context to load from.</param>
        public DocumentStatusRoleService(IStandardDataContext dataContext)
        {
            _dataContext = dataContext ?? throw new ArgumentNullException("dataContext");
        }

        /// <summary>
        /// Gets the application logger.
        /// </summary>
        protected Log Log => Log.CreateFor<DocumentStatusRoleService>();

        /// <summary>
        /// Loads a DocumentStatusRole.
        /// </summary>
        /// <param name="request">The request to fulfil.</param>
        /// <returns>The DocumentStatusRole.</returns>
        public DocumentStatusRole Load(DocumentStatusRoleRequest request)
        {
            // The four checks below repeat in every method of this class. Whitespace-only values
            // are rejected the same way as empty ones.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            if (string.IsNullOrWhiteSpace(request.DocumentType))
            {
                throw new EmptyArgumentException("DocumentType");
            }
            if (string.IsNullOrWhiteSpace(request.Status))
            {
                throw new EmptyArgumentException(nameof(request.Status));
            }
            if (string.IsNullOrWhiteSpace(request.UserGroup))
            {
                throw new EmptyArgumentException(nameof(request.UserGroup));
            }

            // Returns null when no role matches; the lookup needs all three of document type,
            // status and user group to be equal, and if more than one row matches, the first one
            // found is used.
            return _dataContext.DocumentStatusRoles.AsQueryable().FirstOrDefault(d =>
                d.DocumentType == request.DocumentType && d.OrderProcessingStatus == request.Status &&
                d.UserGroup == request.UserGroup);
        }

        /// <summary>
        /// Checks whether a user group can amend a given document within a given status.
        /// </summary>
        /// <param name="request">The request to fulfil.</param>
        /// <returns>True if the user group can amend a given document within a given
        /// status; otherwise, false.</returns>
        public bool CanUserGroupAmend(DocumentStatusRoleRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            if (string.IsNullOrWhiteSpace(request.DocumentType))
            {
                throw new EmptyArgumentException("DocumentType");
            }
            if (string.IsNullOrWhiteSpace(request.Status))
            {
                throw new EmptyArgumentException(nameof(request.Status));
            }
            if (string.IsNullOrWhiteSpace(request.UserGroup))
            {
                throw new EmptyArgumentException(nameof(request.UserGroup));
            }

            var role = _dataContext.DocumentStatusRoles.AsQueryable().FirstOrDefault(d =>
                d.DocumentType == request.DocumentType && d.OrderProcessingStatus == request.Status &&
                d.UserGroup == request.UserGroup);

            // Only the value "A" grants amend. A missing role gives false, not an exception,
            // because the null-conditional yields null and null never equals "A".
            return role?.ViewDocument == "A";
        }

        /// <summary>
        /// Checks whether a user group can view a given document within a given status.
        /// </summary>
        /// <param name="request">The request to fulfil.</param>
        /// <returns>True if the user group can view a given document within a given
        /// status; otherwise, false.</returns>
        public bool CanUserGroupView(DocumentStatusRoleRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            if (string.IsNullOrWhiteSpace(request.DocumentType))
            {
                throw new EmptyArgumentException("DocumentType");
            }
            if (string.IsNullOrWhiteSpace(request.Status))
            {
                throw new EmptyArgumentException(nameof(request.Status));
            }
            if (string.IsNullOrWhiteSpace(request.UserGroup))
            {
                throw new EmptyArgumentException(nameof(request.UserGroup));
            }

            var role = _dataContext.DocumentStatusRoles.AsQueryable().FirstOrDefault(d =>
                d.DocumentType == request.DocumentType && d.OrderProcessingStatus == request.Status &&
                d.UserGroup == request.UserGroup);

            // Both "A" and "V" grant view, so any group that can amend can also view. A missing
            // role gives false.
            return (role?.ViewDocument == "A" || role?.ViewDocument == "V");
        }

        /// <summary>
        /// Gets the budget check for a user group for a given document type and status.
        /// </summary>
        /// <param name="request">The request to fulfil.</param>
        /// <returns>Whether to perform a budget check for the user group and document
        /// status.</returns>
        public string BudgetCheckForUserGroup(DocumentStatusRoleRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            if (string.IsNullOrWhiteSpace(request.DocumentType))
            {
                throw new EmptyArgumentException("DocumentType");
            }
            if (string.IsNullOrWhiteSpace(request.Status))
            {
                throw new EmptyArgumentException(nameof(request.Status));
            }
            if (string.IsNullOrWhiteSpace(request.UserGroup))
            {
                throw new EmptyArgumentException(nameof(request.UserGroup));
            }

            var role = _dataContext.DocumentStatusRoles.AsQueryable().FirstOrDefault(d =>
                d.DocumentType == request.DocumentType && d.OrderProcessingStatus == request.Status &&
                d.UserGroup == request.UserGroup);

            // An empty string comes back both when no role matches and when the role has no budget
            // check value, so callers can't tell the two cases apart.
            return role?.BudgetCheck ?? string.Empty;
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            Log.Verbose("Disposing");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Only the explicit dispose path releases the data context. This class passes false
            // from nowhere, so the guard matters only if a finalizer is added.
            if (!disposing)
            {
                return;
            }

            Log.Verbose("Disposing data context");
            _dataContext?.Dispose();
        }
    }
}
