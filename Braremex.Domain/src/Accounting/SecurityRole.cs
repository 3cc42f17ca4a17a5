/*
 * Names one security role and describes it, as two plain strings.
 */
namespace Braremex.Domain.Accounting
{
    public class SecurityRole
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
