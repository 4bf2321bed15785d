/*
 * Plain data classes describing an outgoing package. OutgoingPackageInfo holds the package's own
 * fields plus collections of recipients, folders, items, possible responses, item attribute
 * templates and related versioned packages. Folders nest through ParentFolderId, and items carry a
 * FolderId and their own attributes and responses. No class has behaviour. Most collection
 * properties start as empty lists so entries can be added without a null check, but the two
 * collections on PackageItemAttributeTemplateInfo start as null.
 */
using System;
using System.Collections.Generic;
using BRIRIBEX.Model.Enum;

namespace LantaRo.Operation.GetOutgoingPackage
{
    public class OutgoingProjectInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public bool IsEnabled { get; set; }
        public string BentleyConnectKey { get; set; }
    }

    public class OutgoingPackageInfo
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public bool IsArchived { get; set; }
        /// <summary>
        /// The matrix is reached through DxMatrixRow.Matrix, and its document through Matrix.File.
        /// </summary>
        public DistributionMatrixRow DxMatrixRow { get; set; }
        public string ClassificationLabel { get; set; }
        public IssueStatus IssueStatus { get; set; }
        /// <summary>
        /// IssuedDate is non-nullable, unlike the other dates on this class, so when unset it holds
        /// default(DateTime) rather than null.
        /// </summary>
        public DateTime IssuedDate { get; set; }
        public PersonInfo IssuedBy { get; set; }
        public string PurposeName { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Inside this namespace, FileInfo means the class declared below, not System.IO.FileInfo,
        /// which this file does not import.
        /// </summary>
        public FileInfo CoverLetterFile { get; set; }
        public FileInfo ResponsesFile { get; set; }
        public DateTime? IssueDueDate { get; set; }
        public bool IsAcknowledgeRequired { get; set; } = false;
        public DateTime? AcknowledgeDueDate { get; set; }
        /// <summary>
        /// The due dates and reminder day counts are separate nullable values; nothing here checks
        /// that a reminder count has a matching due date.
        /// </summary>
        public int? AcknowledgeDueReminderDaysCount { get; set; }
        public bool IsResponseRequired { get; set; } = false;
        public DateTime? ResponseDueDate { get; set; }
        public int? ResponseDueReminderDaysCount { get; set; }
        public int? IssueDueReminderDaysCount { get; set; }
        public DateTime? RecalledDate { get; set; }
        public string RecallReason { get; set; }
        public PersonInfo RecalledBy { get; set; }
        public int PackageVersion { get; set; }

        /// <summary>
        /// Starts as an empty List so callers can add entries at once; the setter still allows
        /// replacing it with null.
        /// </summary>
        public ICollection<OutgoingRecipientInfo> Recipients { get; set; } =
            new List<OutgoingRecipientInfo>();

        public ICollection<FolderInfo> Folders { get; set; } = new List<FolderInfo>();
        public ICollection<ItemInfo> Items { get; set; } = new List<ItemInfo>();

        public ICollection<PossibleResponseInfo> PossibleResponses { get; set; } =
            new List<PossibleResponseInfo>();

        public ICollection<PackageItemAttributeTemplateInfo> PackageItemAttributeTemplates { get; set; }
            = new List<PackageItemAttributeTemplateInfo>();
        public ICollection<RelatedVersionedPackageInfo> RelatedVersionedPackages { get; set; } =
            new List<RelatedVersionedPackageInfo>();
    }

    public sealed class PersonInfo
    {
        public string PersonName { get; set; }
        public string PersonSurname { get; set; }
        public string PersonUri { get; set; }
        public string PersonEmail { get; set; }
        public string PersonRoleTitle { get; set; }
        /// <summary>
        /// PersonRole is non-nullable here but nullable on OutgoingRecipientInfo. A missing role
        /// therefore shows as the enum's default value for issuing or recalling persons, but as
        /// null for recipients.
        /// </summary>
        public ProjectParticipantRole PersonRole { get; set; }
        public bool IsInternal { get; set; }
    }
    public sealed class FileInfo
    {
        public string Name { get; set; }
        
        /// <summary>
        /// Type is nullable, so a file may have no type, while Size falls back to 0 when unset.
        /// </summary>
        public FileType? Type { get; set; }
        public string Url { get; set; }
        public string ThumbnailUrl { get; set; }
        public long Size { get; set; }
    }
    public sealed class OutgoingRecipientInfo
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Per-recipient flags and dates sit beside the package-level IsAcknowledgeRequired and
        /// IsResponseRequired; the two levels are not linked in this code.
        /// </summary>
        public bool IsAcknowledgeRequired { get; set; } = false;
        public DateTime? AcknowledgedDate { get; set; }
        public bool IsResponseRequired { get; set; } = false;
        public DateTime? RespondedDate { get; set; }
        public string PersonName { get; set; }
        public string PersonSurname { get; set; }
        public string PersonEmail { get; set; }
        public ProjectParticipantRole? PersonRole { get; set; }
        public string PersonRoleTitle { get; set; }
        public string Comment { get; set; }
        public DateTime? RejectedDate { get; set; }
        public string RejectReason { get; set; }
        public string PersonCompanyName { get; set; }
        public string ProjectName { get; set; }
        /// <summary>
        /// LinkInviteStatus is non-nullable, unlike PersonRole above it, so it always holds some
        /// enum value.
        /// </summary>
        public ProjectLinkStatus LinkInviteStatus { get; set; }
    }
    public sealed class DistributionMatrixRow
    {
        public string RowName { get; set; }
        public DistributionMatrix Matrix { get; set; }
    }
    /// <summary>
    /// Types in the enclosing namespace win over using directives, so within this namespace
    /// Attribute means this class, not System.Attribute.
    /// </summary>
    public sealed class Attribute
    {
        public string Name { get; set; }
        public AttributeDataType DataType { get; set; }
        public string Value { get; set; }
    }
    public sealed class DistributionMatrix
    {
        public FileInfo File { get; set; }
    }
    public sealed class ItemAttributeInfo
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Value is stored as a string whatever the DataType of the matching template is.
        /// </summary>
        public string Value { get; set; }
        public Guid PackageItemAttributeTemplateId { get; set; }
    }
    public sealed class ResponseInfo
    {
        public Guid Id { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Nullable, so a response can exist without a commit date.
        /// </summary>
        public DateTime? CommitedDate { get; set; }
        public ResponseTypeInfo ResponseType { get; set; }
        /// <summary>
        /// Holds the Id of a recipient by value; the response is not linked to an
        /// OutgoingRecipientInfo object.
        /// </summary>
        public Guid RecipientId { get; set; }
        public ICollection<ResponseFileInfo> Files { get; set; } = new List<ResponseFileInfo>();
    }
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
    public sealed class PossibleResponseInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public ResponseType Type { get; set; }
        /// <summary>
        /// SequenceNumber is a plain int; nothing here sorts the collection by it.
        /// </summary>
        public int SequenceNumber { get; set; }
    }
    public sealed class PackageItemAttributeTemplateInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public AttributeDataType DataType { get; set; }
        public int SequenceNumber { get; set; }
        public bool IsValueRequired { get; set; }
        public FileSystemAttributeType FileSystemAttributeType { get; set; }
        /// <summary>
        /// Unlike the other collections in this file, PredefinedValues and Attributes have no
        /// initializer and stay null until set.
        /// </summary>
        public ICollection<PredefinedValue> PredefinedValues { get; set; }
        public ICollection<Attribute> Attributes { get; set; }
    }

    public sealed class RelatedVersionedPackageInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Carries its own PackageVersion and IssueStatus, so related versions can be shown without
        /// loading each package.
        /// </summary>
        public int PackageVersion { get; set; }
        public DateTime? IssuedDate { get; set; }
        public IssueStatus IssueStatus { get; set; }
    }

    public sealed class FolderInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public PackageFolderType Type { get; set; }
        /// <summary>
        /// Nullable, so a folder may have no parent, while a non-null value points to another
        /// folder's Id, forming a tree inside one flat Folders list.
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
        /// FolderId is non-nullable, unlike FolderInfo.ParentFolderId.
        /// </summary>
        public Guid FolderId { get; set; }
        public ICollection<ItemAttributeInfo> Attributes { get; set; } = new List<ItemAttributeInfo>();
        public ICollection<ResponseInfo> Responses { get; set; } = new List<ResponseInfo>();
    }
}
