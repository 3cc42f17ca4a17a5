/*
 * Describes a folder in a key list, tied to it by KeylistCode and to an optional company, with
 * FieldIndex positions 0 to 4.
 */
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting
{
    public class KeyListFolder
    {
        [FieldIndex(0)]
        public int Id { get; set; }

        [FieldIndex(1)]
        public string KeylistCode { get; set; }
                
        /// <summary>
        /// A null CompanyId leaves the folder with no company.
        /// </summary>
        [FieldIndex(2)]
        public int? CompanyId { get; set; }
        
        [FieldIndex(3)]
        public string  Title { get; set; }
        
        [FieldIndex(4)]
        public string Key { get; set; }
    }
}
