/*
 * Pairs a data item of any type with a string index value.
 */
namespace Braremex.Domain
{
    public class IndexedDataItem<T>
    {
        public T DataItem { get; set; }

        public string IndexValue { get; set; }
    }
}
