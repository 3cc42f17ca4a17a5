/*
 * A minimal model that holds only an integer id.
 */
namespace Braremex.Module.Purchasing.Domain
{
    public class DraftDeserialiseModel
    {
        public int Id { get; set; }
    }
}
