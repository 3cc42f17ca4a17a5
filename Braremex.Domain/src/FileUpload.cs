/*
 * Describes an uploaded file: an optional key, the owning user and module, directory, parent id,
 * name, description, notes, expiry and attachment type.
 */
using Braremex.Domain.Common;
using System;

namespace Braremex.Domain
{
    public class FileUpload
    {
        public Guid? Key { get; set; }

        public string UserName { get; set; }

        public string ModuleName { get; set; }

        public string DirectoryPath { get; set; }

        public int ParentId { get; set; }

        public string FileName { get; set; }

        public string Description { get; set; }

        public string Notes { get; set; }

        public DateTime Expiry { get; set; }

        public AttachmentTypes AttachmentType { get; set; }
    }
}
