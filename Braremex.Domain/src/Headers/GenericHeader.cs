/*
 * Base header with Id, Code and Title that implements IHeader. Most headers in this folder extend
 * it.
 */
using Braremex.Domain.Common;

namespace Braremex.Domain.Headers {
   public class GenericHeader : IHeader {
      public int Id { get; set; }
      public string Code { get; set; }
      public string Title { get; set; }
   }
}
