using System.Collections.Generic;
using System.Threading.Tasks;
using Braremex.Domain;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of TaskService: reads go through the Entity Framework context, while add, update,
    /// delete and validate go through the business object, so its own rules and status results apply to
    /// every write.
    /// </summary>
    public interface ITaskService : IBusinessObjectServiceBase
    {
        Domain.Accounting.Task Load(int id);
        void Delete(int id);
        List<Domain.Accounting.Task> LoadAll();
        List<Domain.Accounting.Task> LoadAll(LoadOptions options);
        Task<Domain.Accounting.Task> Add(Domain.Accounting.Task task);
        Task<Domain.Accounting.Task> Update(Domain.Accounting.Task task);
        Task<ValidationResult> Validate(Domain.Accounting.Task task);
    }
}
