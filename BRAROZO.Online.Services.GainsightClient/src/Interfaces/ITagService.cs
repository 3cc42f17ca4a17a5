/*
 * Contract for loading a single tag value as a string.
 */
namespace BRAROZO.Online.Services.GainsightClient.Interfaces
{
    public interface ITagService
    {
        string LoadTag();
    }
}
