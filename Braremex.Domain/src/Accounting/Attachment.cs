/*
 * Describes one attached file or link that belongs to a parent record of the given AttachmentTypes
 * kind. IsUrl marks whether FilePath is read as a URL.
 */
using Braremex.Domain.Common;
using System;

namespace Braremex.Domain.Accounting {
   public class Attachment {
      public int Id { get; set; }
      public AttachmentTypes Type { get; set; }
      public int ParentId { get; set; }
      public string FilePath { get; set; }
      public string Description { get; set; }
      public string Notes { get; set; }
      public bool IsUrl { get; set; }
   }
}
