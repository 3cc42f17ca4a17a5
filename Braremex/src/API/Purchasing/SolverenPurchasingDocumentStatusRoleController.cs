/*
 * Serves document status role lookups for user groups: it loads the role record, tests the amend
 * and view rights, and reads the budget-check value for a group. Every action is a POST that takes
 * a DocumentStatusRoleRequest from the body and returns the service's answer directly. This
 * constructor checks that the service is present but does not change its application mode.
 */
namespace Braremex.API.Purchasing
{
    using Domain.Accounting;
    using Application.Common;
    using Domain;
    using System;
    using System.Web.Http;

    /// <summary>
    /// Provides methods for manipulating SolverenPurchasingDocumentStatusRoles
    /// </summary>
    [RoutePrefix("Purchasing/DocumentStatusRoles")]
    public class SolverenPurchasingDocumentStatusRoleController : ApiController
    {
        #region [Service Declarations]

        private readonly IDocumentStatusRoleService _documentStatusRoleService;

        #endregion [Service Declarations]

        #region [Constructors]

        public SolverenPurchasingDocumentStatusRoleController(IDocumentStatusRoleService documentStatusRoleService)
        {
            _documentStatusRoleService = documentStatusRoleService ?? throw new ArgumentNullException(nameof(documentStatusRoleService));
        }

        #endregion [Constructors]

        #region [Public API Methods]

        [HttpPost]
        [Route("Load")]
        public DocumentStatusRole Load(DocumentStatusRoleRequest request)
        {
            return _documentStatusRoleService.Load(request);
        }

        /// <summary>
        /// The controller adds no check of its own, so this permission answer and the view answer
        /// below depend wholly on the service.
        /// </summary>
        [HttpPost]
        [Route("CanUserGroupAmend")]
        public bool CanUserGroupAmend(DocumentStatusRoleRequest request)
        {
            return _documentStatusRoleService.CanUserGroupAmend(request);
        }

        [HttpPost]
        [Route("CanUserGroupView")]
        public bool CanUserGroupView(DocumentStatusRoleRequest request)
        {
            return _documentStatusRoleService.CanUserGroupView(request);
        }

        /// <summary>
        /// The route is named BudgetCheck while the action is BudgetCheckForUserGroup, so clients
        /// must call it by the route name; the result is a string, not a true/false flag.
        /// </summary>
        [HttpPost]
        [Route("BudgetCheck")]
        public string BudgetCheckForUserGroup(DocumentStatusRoleRequest request)
        {
            return _documentStatusRoleService.BudgetCheckForUserGroup(request);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _documentStatusRoleService?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion [Public API Methods]
    }
}
