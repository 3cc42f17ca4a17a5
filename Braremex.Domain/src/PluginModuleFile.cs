/*
 * Pairs a file name with its path, printed as "name - path".
 */
namespace Braremex.Domain
{
    public class PluginModuleFile
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public override string ToString()
        {
            return $"{Name} - {Path}";
        }
    }
}
