/*
 * Records a forwarded package: the new OutgoingPackage with the folders, created files, items,
 * attributes and recipients that go with it. No collection is set up here, so any of them may be
 * null.
 */
using System.Collections.Generic;

namespace BRIRIBEX.Audit
{
    public class ForwardPackage
    {
        public OutgoingPackage NewPackage { get; set; }

        public ICollection<Folder> Folders { get; set; }

        public ICollection<CreatedFile> Files { get; set; }

        public ICollection<Item> Items { get; set; }

        public ICollection<Attribute> Attributes { get; set; }

        public ICollection<OutgoingPackageRecipient> Recipients { get; set; }
    }
}
