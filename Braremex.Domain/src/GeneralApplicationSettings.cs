/*
 * Holds the attachment upload directory setting.
 */
namespace Braremex.Domain
{
    public class GeneralApplicationSettings
    {
        public string AttachmentUploadDirectory { get; set; }
    }
}
