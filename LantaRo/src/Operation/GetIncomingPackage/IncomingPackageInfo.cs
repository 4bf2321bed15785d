/*
 * Describes one incoming package in full: header fields, issuer and recall details, due dates, and
 * collections of recipients, folders, items, possible responses, attribute templates, related
 * versioned packages and forwarded packages. Items point to their folder by FolderId and folders
 * to a parent by ParentFolderId, so the folder tree is held as flat lists linked by ids. Responses
 * hang off items and additional reviews off responses, each carrying a RecipientId Guid. Every
 * collection property starts as an empty list, so it can be enumerated without a null check unless
 * null is assigned later.
 */
using System;
using System.Collections.Generic;
using BRIRIBEX.Model.Enum;
using LantaRo.Operation.GetOutgoingPackage;

namespace LantaRo.Operation.GetIncomingPackage
{
    /// <summary>
    /// Package information
    /// </summary>
    public class IncomingPackageInfo
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public bool IsArchived { get; set; }
        public string ClassificationLabel { get; set; }
        /// <summary>
        /// Not nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime IssuedDate { get; set; }
        /// <summary>
        /// PersonInfo holds name, surname, email and company only, with no id; RecalledBy uses the
        /// same shape.
        /// </summary>
        public PersonInfo IssuedBy { get; set; }
        public string PurposeName { get; set; }
        public string Comment { get; set; }
        public FileInfo CoverLetterFile { get; set; }
        public DateTime? AcknowledgeDueDate { get; set; }
        public int? AcknowledgeDueReminderDaysCount { get; set; }
        /// <summary>
        /// Not nullable, unlike AcknowledgeDueDate; an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime ResponseDueDate { get; set; }
        public int? ResponseDueReminderDaysCount { get; set; }
        public DateTime? RecalledDate { get; set; }
        public string RecallReason { get; set; }
        public PersonInfo RecalledBy { get; set; }
        public int PackageVersion { get; set; }
        /// <summary>
        /// Refers to the IncomingRecipientInfo class below, not the list-row class of the same name
        /// in LantaRo.Objects.
        /// </summary>
        public ICollection<IncomingRecipientInfo> Recipients { get; set; } = new List<IncomingRecipientInfo>();
        public ICollection<FolderInfo> Folders { get; set; } = new List<FolderInfo>();
        public ICollection<ItemInfo> Items { get; set; } = new List<ItemInfo>();
        public ICollection<PossibleResponseInfo> PossibleResponses { get; set; } = new List<PossibleResponseInfo>();
        public ICollection<PackageItemAttributeTemplateInfo> PackageItemAttributeTemplates { get; set; } = new List<PackageItemAttributeTemplateInfo>();
        public ICollection<RelatedVersionedPackageInfo> RelatedVersionedPackages { get; set; } = new List<RelatedVersionedPackageInfo>();
        public ICollection<ForwardedPackageInfo> ForwardedPackages { get; set; } = new List<ForwardedPackageInfo>();
    }
    /// <summary>
    /// A package forwarded from this incoming package; its Id is what CopyForwardedResponses takes.
    /// </summary>
    public sealed class ForwardedPackageInfo
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
    public sealed class PersonInfo
    {
        public string PersonName { get; set; }
        public string PersonSurname { get; set; }
        public string PersonEmail { get; set; }
        public string PersonCompanyName { get; set; }
    }
    /// <summary>
    /// Mirrors ResponseInfo for one additional review, but with a non-nullable ResponseDueDate and
    /// no nested reviews, so nesting stops at two levels.
    /// </summary>
    public sealed class AdditionalReviewsInfo
    {
        public Guid Id { get; set; }
        public string Comment { get; set; }
        public DateTime? CommitedDate { get; set; }
        public DateTime ResponseDueDate { get; set; }
        /// <summary>
        /// Nullable, so it can be left unset as well as true or false.
        /// </summary>
        public bool? IsChangedAfterIncludeInResponse { get; set; }
        public bool IsDeleted { get; set; }
        public ICollection<ResponseFileInfo> Files { get; set; } = new List<ResponseFileInfo>();
        public Guid RecipientId { get; set; }
        public ResponseTypeInfo ResponseType { get; set; }
    }
    /// <summary>
    /// Incoming recipient info
    /// </summary>
    public sealed class IncomingRecipientInfo
    {
        public Guid Id { get; set; }
        public bool IsAcknowledgeRequired { get; set; }
        public DateTime? AcknowledgedDate { get; set; }
        public bool IsResponseRequired { get; set; }
        public bool IsAdvisoryRecipient { get; set; }
        public bool IsStandartRecipient { get; set; }
        public DateTime? RespondedDate { get; set; }
        public Guid PersonId { get; set; }
        public string PersonName { get; set; }
        public string PersonSurname { get; set; }
        public string PersonEmail { get; set; }
        /// <summary>
        /// Nullable, so a recipient can carry no role; PersonRoleTitle is a separate free-text
        /// field.
        /// </summary>
        public ProjectParticipantRole? PersonRole { get; set; }
        /// <summary>
        /// Person role title in the project
        /// </summary>
        public string PersonRoleTitle { get; set; }
        public string Comment { get; set; }
        public DateTime? RejectedDate { get; set; }
        public string RejectReason { get; set; }
        public string PersonCompanyName { get; set; }
        /// <summary>
        /// Project name of the account that the project participant belongs to
        /// </summary>
        public string ProjectName { get; set; }
    }
    /// <summary>
    /// Inside this namespace the name Attribute binds to this class rather than System.Attribute,
    /// since namespace members take precedence over using directives; code elsewhere importing both
    /// namespaces would see an ambiguous name.
    /// </summary>
    public sealed class Attribute
    {
        public string Name { get; set; }
        public AttributeDataType DataType { get; set; }
        public string Value { get; set; }
    }
    /// <summary>
    /// Carries no template Id; its SequenceNumber is the only field it shares with
    /// PackageItemAttributeTemplateInfo.
    /// </summary>
    public sealed class ItemAttributeInfo
    {
        public int SequenceNumber { get; set; }
        public string Value { get; set; }
        public AttributeDataType DataType { get; set; }
    }
    /// <summary>
    /// One response on an item, owning its files and the additional reviews made under it.
    /// </summary>
    public sealed class ResponseInfo
    {
        public Guid Id { get; set; }
        public string Comment { get; set; }
        public DateTime? CommitedDate { get; set; }
        public DateTime? DueDate { get; set; }
        public ResponseTypeInfo ResponseType { get; set; }
        public ICollection<AdditionalReviewsInfo> AdditionalReviews { get; set; } = new List<AdditionalReviewsInfo>();
        public ICollection<ResponseFileInfo> Files { get; set; } = new List<ResponseFileInfo>();
        public Guid RecipientId { get; set; }
    }
    /// <summary>
    /// Id is not nullable here, unlike AARResponseType.Id.
    /// </summary>
    public sealed class ResponseTypeInfo
    {
        public Guid Id { get; set; }
        public ResponseType Type { get; set; }
    }
    public sealed class ResponseFileInfo
    {
        public Guid Id { get; set; }
        public FileInfo File { get; set; }
    }
    /// <summary>
    /// Possible response information
    /// </summary>
    public sealed class PossibleResponseInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public ResponseType Type { get; set; }
        public int SequenceNumber { get; set; }
    }
    /// <summary>
    /// Package item attribute template information
    /// </summary>
    public sealed class PackageItemAttributeTemplateInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public AttributeDataType DataType { get; set; }
        public int SequenceNumber { get; set; }
        public bool IsValueRequired { get; set; }
        /// <summary>
        /// Starts empty, as does Attributes, unlike PropertyTemplate, whose Attributes starts null.
        /// </summary>
        public ICollection<PredefinedValue> PredefinedValues { get; set; } = new List<PredefinedValue>();
        public ICollection<Attribute> Attributes { get; set; } = new List<Attribute>();
    }
    /// <summary>
    /// Folder information
    /// </summary>
    public sealed class FolderInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public PackageFolderType Type { get; set; }
        /// <summary>
        /// Nullable; a folder with null here has no parent folder.
        /// </summary>
        public Guid? ParentFolderId { get; set; }
    }
    public sealed class ItemInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public PackageItemType Type { get; set; }
        public FileInfo File { get; set; }
        /// <summary>
        /// Not nullable, so every item carries a folder id, Guid.Empty when unset.
        /// </summary>
        public Guid FolderId { get; set; }
        public ICollection<ResponseInfo> Responses { get; set; } = new List<ResponseInfo>();
        public ICollection<ItemAttributeInfo> Attributes { get; set; } = new List<ItemAttributeInfo>();
    }
}
