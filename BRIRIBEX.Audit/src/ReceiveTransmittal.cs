/*
 * Records the receipt of a transmittal: the IncomingTransmittal package with the files, folders,
 * items, attribute values and recipients created for it, plus its attribute templates and purpose
 * responses. The nested Folder and Recipient mirror the audit-wide shapes, with participant and
 * account ids added to Recipient. CreatedItem keeps a link to its outgoing counterpart and carries
 * its attribute values by template sequence number. File is the shape IncomingTransmittal uses for
 * its cover letter and package files.
 */
using BRIRIBEX.Model.Enum;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BRIRIBEX.Audit
{
    public class ReceiveTransmittal
    {
        /// <summary>
        /// Same shape as BRIRIBEX.Audit.Folder; inside this class the name Folder means this nested
        /// type.
        /// </summary>
        public class Folder
        {
            public Guid Id { get; set; }

            public Guid? ParentId { get; set; }

            public string Name { get; set; }

            public PackageFolderType Type { get; set; }
        }

        public class Recipient
        {
            public Guid Id { get; set; }

            public Guid ProjectParticipantId { get; set; }

            public Guid AccountId { get; set; }

            /// <summary>
            /// Null-valued optional fields are left out of the JSON, while the three ids are always
            /// written.
            /// </summary>
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string Name { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string Surname { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string Email { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public ProjectParticipantRole? Role { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public bool? IsAckRequired { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public bool? IsRespRequired { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string Comment { get; set; }
        }

        /// <summary>
        /// Carries OutgoingPackageItemId alongside its own Id, and its FileId is nullable, unlike
        /// Item.FileId.
        /// </summary>
        public class CreatedItem
        {
            public Guid Id { get; set; }

            public Guid FolderId { get; set; }

            public Guid? FileId { get; set; }

            public string Name { get; set; }

            public PackageItemType Type { get; set; }

            public Guid OutgoingPackageItemId { get; set; }
            
            public ICollection<Attribute> Attributes { get; set; }
            /// <summary>
            /// Refers to its template only by SequenceNumber and DataType, the same pair that
            /// AttributeTemplate below carries, and not by a template id.
            /// </summary>
            public class Attribute
            {
                public int SequenceNumber { get; set; }

                public AttributeDataType DataType { get; set; }

                public string Value { get; set; }
            }
        }

        public class File
        {
            public Guid Id { get; set; }

            public string Url { get; set; }

            public string Name { get; set; }
        }

        public class PurposeResponse
        {
            public Guid Id { get; set; }

            public string Name { get; set; }

            public ResponseType Type { get; set; }

            public int SequenceNumber { get; set; }
        }

        /// <summary>
        /// Has no id, so a template is matched by SequenceNumber together with DataType and Name.
        /// </summary>
        public class AttributeTemplate
        {
            public int SequenceNumber { get; set; }
            public AttributeDataType DataType { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Five of the seven collections start empty and have private setters, so Json.NET fills
        /// these lists in place. AttributeTemplates and PurposeResponses have public setters, get
        /// no list here and may be null.
        /// </summary>
        public ReceiveTransmittal()
        {
            Recipients = new List<Recipient>();
            FilesCreated = new List<CreatedFile>();
            Folders = new List<Folder>();
            Items = new List<CreatedItem>();
            Attributes = new List<Attribute>();
        }

        public IncomingTransmittal Package { get; set; }

        public ICollection<CreatedFile> FilesCreated { get; private set; }

        public ICollection<Folder> Folders { get; private set; }

        public ICollection<CreatedItem> Items { get; private set; }

        /// <summary>
        /// This Attribute is BRIRIBEX.Audit.Attribute, linked by ItemId and TemplId, and not the
        /// nested CreatedItem.Attribute.
        /// </summary>
        public ICollection<Attribute> Attributes { get; private set; }

        public ICollection<Recipient> Recipients { get; private set; }

        public ICollection<AttributeTemplate> AttributeTemplates { get; set; }

        public ICollection<PurposeResponse> PurposeResponses { get; set; }
    }
}
