/*
 * Describes a database entry: id, name, version, title, and flags for disabled and event engine.
 */
namespace Braremex.Domain
{
    public class Database
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public short Version { get; set; }

        public string Title { get; set; }

        public bool IsDisabled { get; set; }

        public bool IsEventEngineEnabled { get; set; }
    }
}
