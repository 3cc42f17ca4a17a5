using System.Threading.Tasks;

namespace Braremex.Application.Common.Generics
{
    /// <summary>
    /// A service that updates an existing entity through its business object and returns it as saved.
    /// </summary>
    public interface IUpdate<T>
    {
        Task<T> Update(T entity);
    }
}
