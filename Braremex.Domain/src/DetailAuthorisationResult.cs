/*
 * Holds the processing status, its title and the authorising user for one detail, identified by
 * id.
 */
namespace Braremex.Domain
{
    public class DetailAuthorisationResult
    {
        public int Id { get; set; }

        public string OrderProcessingStatus { get; set; }

        public string ProcessingStatusTitle { get; set; }

        public string AuthorisationUserId { get; set; }
    }
}
