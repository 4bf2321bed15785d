/*
 * Describes one save of a package draft as a change set: the package fields, then separate lists
 * of folders, files, items, attributes and recipients that were created, renamed, moved, updated
 * or deleted, and which template the draft started from. The constructor creates empty lists for
 * the created, moved, attribute and recipient collections, so callers can add to them at once.
 * FoldersDeleted, FoldersRenamed, ItemsDeleted and AttributesDeleted start null and must be
 * assigned before use.
 */
using BRIRIBEX.Model.Enum;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BRIRIBEX.Audit
{
    public class SaveDraft
    {
        /// <summary>
        /// When Package is null, Newtonsoft.Json leaves the key out, so the JSON then holds only
        /// the list members.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public OutgoingPackageDraft Package { get; set; }

        public ICollection<Guid> FoldersDeleted { get; set; }

        public ICollection<RenamedFolder> FoldersRenamed { get; set; }

        public ICollection<Guid> ItemsDeleted { get; set; }

        public ICollection<MovedItem> ItemsMoved { get; set; }

        public ICollection<Guid> AttributesDeleted { get; set; }

        public ICollection<Guid> RecipientsDeleted { get; set; }

        /// <summary>
        /// These six have private setters, so only the constructor assigns them and outside code
        /// can change only their contents.
        /// </summary>
        public ICollection<CreatedFolder> FoldersCreated { get; private set; }

        public ICollection<CreatedFile> FilesCreated { get; private set; }

        public ICollection<CreatedItem> ItemsCreated { get; private set; }

        public ICollection<Attribute> Attributes { get; private set; }

        public ICollection<OutgoingPackageRecipient> RecipientsCreated { get; private set; }

        public ICollection<OutgoingPackageRecipient> RecipientsUpdated { get; private set; }

        public UsedTemplateType TemplateType { get; set; }

        public Guid? TemplateId { get; set; }

        public String TemplateSubject { get; set; }

        public String TemplateCode { get; set; }

        public SaveDraft()
        {
            this.FoldersCreated = new List<CreatedFolder>();
            this.FilesCreated = new List<CreatedFile>();
            this.ItemsCreated = new List<CreatedItem>();
            this.ItemsMoved = new List<MovedItem>();
            this.Attributes = new List<Attribute>();
            this.RecipientsUpdated = new List<OutgoingPackageRecipient>();
            this.RecipientsCreated = new List<OutgoingPackageRecipient>();
            this.RecipientsDeleted = new List<Guid>();
        }

        /// <summary>
        /// Casts RecipientsDeleted to List&lt;Guid&gt; and returns that same instance, so edits
        /// through it change the property; it returns null if the property was set to null and
        /// throws InvalidCastException if it holds any other collection type.
        /// </summary>
        public List<Guid> RecipientsDeletedList()
        {
            return ((List<Guid>)this.RecipientsDeleted);
        }

        public class RenamedFolder
        {
            public Guid Id { get; set; }

            public string Name { get; set; }
        }

        public class MovedItem
        {
            public Guid Id { get; set; }

            public Guid FolderId { get; set; }

            public PackageItemType? Type { get; set; }
        }

        public class CreatedFolder
        {
            public Guid Id { get; set; }

            public Guid? ParentId { get; set; }

            public string Name { get; set; }

            public PackageFolderType Type { get; set; }
        }
        
        public class CreatedItem
        {
            public Guid Id { get; set; }

            public Guid FolderId { get; set; }

            public Guid FileId { get; set; }

            public Guid? OriginFileId { get; set; }

            public string Name { get; set; }

            public PackageItemType Type { get; set; }

            public string ExternalId { get; set; }
        }

        public class Attribute
        {
            public Guid Id { get; set; }

            public Guid ItemId { get; set; }

            public Guid TemplId { get; set; }

            public string Val { get; set; }
        }

        /// <summary>
        /// NoTemplate is 0 and the rest follow as 1 to 4, so a new SaveDraft reports NoTemplate
        /// until TemplateType is set.
        /// </summary>
        public enum UsedTemplateType
        {
            NoTemplate = 0,
            ForwardIncoming,
            CopyIncoming,
            CopyOutgoing,
            NewVersion
        };
    }
}
