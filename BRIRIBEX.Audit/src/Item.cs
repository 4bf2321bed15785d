/*
 * Describes a package item in a folder, tied to a file, with an optional origin file id, a name,
 * an item type and an external id.
 */
using BRIRIBEX.Model.Enum;
using System;

namespace BRIRIBEX.Audit
{
    public class Item
    {
        public Guid Id { get; set; }

        public Guid FolderId { get; set; }

        public Guid FileId { get; set; }

        public Guid? OriginFileId { get; set; }

        public string Name { get; set; }

        public PackageItemType Type { get; set; }
        
        public string ExternalId { get; set; }
    }
}
