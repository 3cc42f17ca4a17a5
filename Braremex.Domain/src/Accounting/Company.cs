/*
 * Plain company record with a code, a title and a tax flag, and no FieldIndex tags.
 */
namespace Braremex.Domain.Accounting
{
    public class Company
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        public bool UseTax { get; set; }
    }
}
