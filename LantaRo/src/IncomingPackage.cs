/*
 * Models an incoming package received by a project, with its recipients, folders, items,
 * responses, files, attributes and recipient statistics, as entities for the WSGSharp client. Each
 * navigation property carries a RelatedClass attribute naming a relationship, the class at the
 * other end and a direction. The opposite end declares the same relationship name with the reverse
 * direction: for example, IP_IPFlds is Forward here and Backward on IncomingPackageFolder.Package.
 * Item attribute templates are read from JSON using one- or two-letter property keys.
 * IncomingPackageClass exposes get and update operations for IncomingPackage through its base
 * class.
 */
using System;
using WSGSharp;
using Newtonsoft.Json;

namespace LantaRo
{
    public class IncomingPackage : Package
    {
        public DateTime IssuedDate;

        public DateTime? RecalledDate;

        public DateTime AcknowledgeDueDate;

        public DateTime ResponseDueDate;

        public Bentley.Bts.ServiceProvider._1v0.OperationsModel.ExternalRecipientInfo IssuedBy;
        /// <summary>
        /// Raw sender text, returned only when IssuedBy is null; assigning IssuedBy directly leaves
        /// this string unchanged.
        /// </summary>
        private string m_issuedByInfo;
        /// <summary>
        /// Reading prefers IssuedBy.Email and falls back to the stored string. Writing stores the
        /// string and replaces IssuedBy with whatever ExternalRecipientInfo.GetObject returns for
        /// it. A later read therefore gives that object's Email if GetObject produced one, and
        /// otherwise the string just written.
        /// </summary>
        public string IssuedByInfo
        {
            get
            {
                if (this.IssuedBy == null)
                    return this.m_issuedByInfo;
                else
                    return this.IssuedBy.Email;
            }
            set
            {
                this.m_issuedByInfo = value;
                this.IssuedBy = Bentley.Bts.ServiceProvider._1v0.OperationsModel.ExternalRecipientInfo.GetObject(m_issuedByInfo);
            }
        }
        public Bentley.Bts.ServiceProvider._1v0.OperationsModel.ExternalRecipientInfo RecalledBy;
        private string m_recalledByInfo;
        /// <summary>
        /// Same pairing as IssuedByInfo, applied to RecalledBy and its own stored string.
        /// </summary>
        public string RecalledByInfo
        {
            get
            {
                if (this.RecalledBy == null)
                    return this.m_recalledByInfo;
                else
                    return this.RecalledBy.Email;
            }
            set
            {
                this.m_recalledByInfo = value;
                this.RecalledBy = Bentley.Bts.ServiceProvider._1v0.OperationsModel.ExternalRecipientInfo.GetObject(m_recalledByInfo);
            }
        }

        public int? AcknowledgeDueReminderDaysCount { get; set; }

        public int? ResponseDueReminderDaysCount { get; set; }

        public string PurposeName;

        public string RecallReason { get; set; }

        public bool IsArchived { get; set; }

        public bool IsConfidential { get; set; }

        [RelatedClass("Proj_IPs", "Proj", Direction.Backward, false)]
        public Project Project { get; set; }

        [RelatedClass("IP_IPRecps", "IPRecip", Direction.Forward, false)]
        public IncomingPackageRecipient[] Recipients { get; set; }

        /// <summary>
        /// Unlike the neighbouring collections, this has no RelatedClass attribute, so it is not
        /// declared as a relationship.
        /// </summary>
        public IncomingPackageItemAttributeTemplate[] ItemAttributeTemplates { get; set; }

        [RelatedClass("IP_IPFlds", "IPFld", Direction.Forward, false)]
        public IncomingPackageFolder[] Folders { get; set; }

        [RelatedClass("IP_IPItems", "IPItem", Direction.Forward, false)]
        public IncomingPackageItem[] Items { get; set; }

        [RelatedClass("IP_IPResps", "IPResp", Direction.Forward, false)]
        public IncomingPackagePossibleItemResponse[] PossibleResponses { get; set; }

        [RelatedClass("File_IP", "File", Direction.Backward, false)]
        public IncomingPackageFile File { get; set; }

        [RelatedClass("File_IP_CovLet", "File", Direction.Backward, false)]
        public IncomingPackageCoverLetterFile CoverLetterFile { get; set; }

        [RelatedClass("IP_Attrs", "Attr", Direction.Forward, false)]
        public IncomingPackageAttribute[] Attributes { get; set; }

        [RelatedClass("IP_IPRecipStats", "IPRecipStats", Direction.Forward, false)]
        public IncomingPackageRecipientsStats Stats { get; set; }

        [RelatedClass("IP_OP", "OP", Direction.Forward, false)]
        public OutgoingPackage[] ForwardedPackages { get; set; }
    }

    /// <summary>
    /// Describes one item attribute slot, and the short JsonProperty keys are the names it carries
    /// in JSON. IncomingPackageItemAttribute reuses the s and d keys for its sequence number and
    /// data type.
    /// </summary>
    public class IncomingPackageItemAttributeTemplate
    {
        [JsonProperty("s")]
        public int SequenceNumber { get; set; }

        [JsonProperty("n")]
        public string Name { get; set; }

        [JsonProperty("d")]
        public BRIRIBEX.Model.Enum.AttributeDataType DataType { get; set; }

        [JsonProperty ("r")]
        public bool IsValueRequired { get; set; }

        [JsonProperty("fs")]
        public BRIRIBEX.Model.Enum.FileSystemAttributeType FileSystemAttributeType { get; set; }

        [JsonProperty("pv")]
        public System.Collections.Generic.ICollection<PredefinedValue> PredefinedValues { get; set; } 

        [JsonProperty("as")]
        public IncomingPackageItemAttributeTemplateAttribute[] Attributes { get; set; }

        /// <summary>
        /// Starts PredefinedValues as an empty list, so a template built in code has a non-null
        /// collection before any values are added.
        /// </summary>
        public IncomingPackageItemAttributeTemplate()
        {
            this.PredefinedValues = new System.Collections.Generic.List<PredefinedValue>();
        }
    }

    /// <summary>
    /// Overrides the base Attribute members only to give them the short JSON keys n, d and v.
    /// </summary>
    public class IncomingPackageItemAttributeTemplateAttribute:Attribute
    {
        [JsonProperty("n")]
        public override string Name { get; set; }

        [JsonProperty("d")]
        public override BRIRIBEX.Model.Enum.AttributeDataType DataType { get; set; }

        [JsonProperty ("v")]
        public override string Value { get; set; }
    }

    /// <summary>
    /// Per-package recipient counts, reached from IncomingPackage.Stats as a single object rather
    /// than an array.
    /// </summary>
    public class IncomingPackageRecipientsStats
    {
        [RelatedClass("IP_IPRecipStats", "IP", Direction.Backward, false)]
        public IncomingPackage Package { get; set; }
        public int Acknowledged { get; set; }
        public int ToAcknowledge { get; set; }
        public int Responded { get; set; }
        public int ToRespond { get; set; }
    }

    public class IncomingPackageAttribute : Attribute
    {
        [RelatedClass("IP_Attrs", "IP", Direction.Backward, false)]
        public IncomingPackage Package { get; set; }
    }

    public class IncomingPackageFile : File
    {
        [RelatedClass("File_IP", "IP", Direction.Forward, false)]
        public IncomingPackage Package { get; set; }
    }

    public class IncomingPackageCoverLetterFile : File
    {
        [RelatedClass("File_IP_CovLet", "IP", Direction.Forward, false)]
        public IncomingPackage Package { get; set; }
    }

    public class IncomingPackageClass : GetUpdateClass<IncomingPackage>
    {
        public IncomingPackageClass(Client client, string className) : base(client, className) { }
    }
}
