/*
 * Two outcomes for an authorisation decision: Accept or Reject.
 */
namespace Braremex.Module.Purchasing.Domain
{
    public enum AuthorisationTypes
    {
        Accept,
        Reject
    }
}
