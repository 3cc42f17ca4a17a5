using System.Threading.Tasks;

namespace Braremex.Application.Common.Generics
{
    /// <summary>
    /// A service that adds a new entity through its business object and returns it as saved.
    /// </summary>
    public interface IAdd<T>
    {
        Task<T> Add(T entity);
    }
}
