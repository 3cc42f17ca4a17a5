/*
 * Gives a user group an access level, held as an integer, to one document type and user-defined
 * interface within a company.
 */
namespace Braremex.Domain.Accounting {
   public class DocumentSecurity {
      public int Id { get; set; }
      public string UserGroup { get; set; }
      public string DocumentType { get; set; }
      public string UserDefinedInterface { get; set; }
      public int AllowedAccess { get; set; }
      public string CompanyCode { get; set; }
   }
}
