/*
 * Holds one static lock object shared by every derived service type.
 */
namespace Braremex.Application
{
    public abstract class BusinessObjectServiceBaseLock
    {
        protected static object _lock = new object();
    }
}
