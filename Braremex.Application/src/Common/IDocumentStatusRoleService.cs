using System;
using Braremex.Domain;
using Braremex.Domain.Accounting;

namespace Braremex.Application.Common
{
    /// <summary>
    /// Contract of DocumentStatusRoleService: application level services for manipulating document
    /// status roles.
    /// </summary>
    public interface IDocumentStatusRoleService : IDisposable
    {
        DocumentStatusRole Load(DocumentStatusRoleRequest request);
        bool CanUserGroupAmend(DocumentStatusRoleRequest request);
        bool CanUserGroupView(DocumentStatusRoleRequest request);
        string BudgetCheckForUserGroup(DocumentStatusRoleRequest request);
    }
}
