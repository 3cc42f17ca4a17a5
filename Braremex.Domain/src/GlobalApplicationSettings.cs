/*
 * Groups application settings under a general section.
 */
namespace Braremex.Domain
{
    public class GlobalApplicationSettings
    {
        public GeneralApplicationSettings General { get; set; }
    }
}
