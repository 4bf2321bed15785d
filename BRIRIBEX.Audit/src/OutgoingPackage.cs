/*
 * Describes an outgoing package with its ids, its names, the creator and last modifier with their
 * dates, and its due settings. It also holds ids for optional files, the issue status, the package
 * type, the package it was forwarded from, and its issue date. ForwardPackage carries this type as
 * its NewPackage.
 */
using BRIRIBEX.Model.Enum;
using System;

namespace BRIRIBEX.Audit
{
    public class OutgoingPackage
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
        /// Issue, acknowledge and response due each have an optional date and an optional reminder
        /// day count. Acknowledge and response also add a days-after-issue count and an
        /// ActiveDueDateType.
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
        /// <summary>
        /// All file ids are nullable, so the package file, the responses file, the cover letter and
        /// its template can each be unset.
        /// </summary>
        public Guid? FileId { get; set; }
        public Guid? ResponsesFileId { get; set; }
        public Guid? CoverLetterFileId { get; set; }
        public Guid? CoverLetterTemplateId { get; set; }
        public IssueStatus IssueStatus { get; set; }
        public PackageType Type { get; set; }
        /// <summary>
        /// Points to the source package when the package was forwarded; it stays null when no
        /// source id is given.
        /// </summary>
        public Guid? ForwardedFromPackageId { get; set; }
        public DateTime IssuedDate { get; set; }
    }
}
