/*
 * Pairs a numeric error code with its message.
 */
namespace Braremex.Domain
{
    public class ValidationError
    {
        public int Code { get; set; }

        public string Message { get; set; }
    }
}
