/*
 * Carries the editable state of an outgoing package as a plain data object: identity, naming,
 * audit stamps, due-date settings, file and template references, status, type and links to other
 * records. It has no behavior. Every member is a public property except the two purpose-template
 * members, which are public fields.
 */
using BRIRIBEX.Model.Enum;
using System;

namespace BRIRIBEX.Audit
{
    public class OutgoingPackageDraft
    {
        public Guid Id { get; set; }

        public Guid ProjectId { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public string Comment { get; set; }

        public string ClassificationLabel { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime LastModifiedDate { get; set; }

        public Guid LastModifiedById { get; set; }

        public Guid CreatedById { get; set; }

        /// <summary>
        /// The issue, acknowledge and response deadlines each combine an optional date with
        /// optional day counts, and acknowledge and response also have an optional active type;
        /// null means not given, and nothing here checks that these values agree.
        /// </summary>
        public DateTime? IssueDueDate { get; set; }

        public int? IssueDueReminderDaysCount { get; set; }

        public DateTime? AcknowledgeDueDate { get; set; }

        public int? AcknowledgeDueDaysAfterIssue { get; set; }

        public ActiveDueDateType? AcknowledgeDueActiveType { get; set; }

        public int? AcknowledgeDueReminderDaysCount { get; set; }

        public DateTime? ResponseDueDate { get; set; }

        public int? ResponseDueDaysAfterIssue { get; set; }

        public ActiveDueDateType? ResponseDueActiveType { get; set; }

        public int? ResponseDueReminderDaysCount { get; set; }

        public Guid? FileId { get; set; }

        public Guid? ResponsesFileId { get; set; }

        public Guid? CoverLetterFileId { get; set; }

        /// <summary>
        /// Declared as fields rather than properties, so reflection-based code that only looks at
        /// properties will not see these two.
        /// </summary>
        public Guid? PackagePurposeTemplateGuid;

        public string PackagePurposeTemplateName;

        public Guid? CoverLetterTemplateId { get; set; }

        public string CoverLetterTemplateFileName { get; set; }

        public IssueStatus IssueStatus { get; set; }

        public string RecallReason { get; set; }

        public PackageType Type { get; set; }

        public Guid? PackageItemAttributeTemplatesSetId { get; set; }

        public Guid? DxmRowId { get; set; }

        public String DxmRowName { get; set; }

        public Guid? DxMatrixId { get; set; }

        public String DxMatrixFileName { get; set; }

        public Guid? ForwardedFromPackageId { get; set; }
    }
}
