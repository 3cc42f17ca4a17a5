/*
 * Describes one uploaded file: its Guid key, module, directory and file name. It also holds the
 * parent id, attachment type, notes and description used when the file is attached to a record.
 */
using System;

namespace Braremex.Domain.Requests {
   public class UploadRequest {
      public Guid Key { get; set; }
      public string ModuleName { get; set; }
      public string DirectoryPath { get; set; }
      public string FileName { get; set; }
      public int ParentId { get; set; }
      public Braremex.Domain.Common.AttachmentTypes AttachmentType { get; set; }
      public string Notes { get; set; }
      public string Description { get; set; }
   }
}
