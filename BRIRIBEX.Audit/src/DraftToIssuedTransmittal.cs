/*
 * Records a transmittal moving from draft to issued. It adds the package purpose, with its
 * acknowledge and response flags, to the DraftToIssuedPackage fields. It also carries the
 * attribute values, the attribute templates by name, data type and sequence, and the purpose's
 * possible responses. All of these use nested types that belong to this class.
 */
using BRIRIBEX.Model.Enum;
using System;
using System.Collections.Generic;

namespace BRIRIBEX.Audit
{
    public class DraftToIssuedTransmittal : DraftToIssuedPackage
    {
        public class AttributeTemplate
        {
            public Guid Id { get; set; }

            public string Name { get; set; }

            public AttributeDataType DataType { get; set; }

            public int SequenceNumber { get; set; }
        }

        /// <summary>
        /// Shadows BRIRIBEX.Audit.Attribute inside this class, so Attributes holds this nested
        /// type. Being nested, it is also left out of AuditDataDeserializer's lookup.
        /// </summary>
        public class Attribute
        {
            public Guid Id { get; set; }

            public Guid ItemId { get; set; }

            public Guid TemplId { get; set; }

            public string Val { get; set; }
        }

        public class Purpose
        {
            public Guid Id { get; set; }

            public string Name { get; set; }

            public bool IsAcknowledgeRequired { get; set; }

            public bool IsResponseRequired { get; set; }
        }

        public class PurposeResponse
        {
            public Guid Id { get; set; }

            public string Name { get; set; }

            public ResponseType Type { get; set; }

            public int SequenceNumber { get; set; }
        }

        /// <summary>
        /// Starts all three lists empty. Their setters are private, so Json.NET fills these
        /// instances instead of replacing them; only PackagePurpose may stay null.
        /// </summary>
        public DraftToIssuedTransmittal()
        {
            Attributes = new List<Attribute>();
            AttributeTemplates = new List<AttributeTemplate>();
            PurposeResponses = new List<PurposeResponse>();
        }

        public Purpose PackagePurpose { get; set; }
        public ICollection<Attribute> Attributes { get; private set; }
        public ICollection<AttributeTemplate> AttributeTemplates { get; private set; }
        public ICollection<PurposeResponse> PurposeResponses { get; private set; }
    }
}
