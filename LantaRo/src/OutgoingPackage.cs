/*
 * Declares the outgoing package and its small companion types as plain property bags. Links to
 * other entities are declared with RelatedClass attributes that give a relationship name, the
 * class at the other end and a direction. The same relationship name appears on both ends of a
 * link. For example, OP_Attrs is Forward on OutgoingPackage.Attributes and Backward on
 * OutgoingPackageAttribute.Package, and OP_OPRecipStats pairs Stats with
 * OutgoingPackageRecipientsStats.Package. Properties without the attribute, such as the dates,
 * flags and RelatedPackageId, are ordinary values that are not mapped as links.
 */
using System;
using System.Collections.Generic;
using WSGSharp;

namespace LantaRo
{
    using ActiveDueDateType = BRIRIBEX.Model.Enum.ActiveDueDateType;
    using IssueStatus = BRIRIBEX.Model.Enum.IssueStatus;
    using PackageRelationType = BRIRIBEX.Model.Enum.PackageRelationType;
    using ReviewState = BRIRIBEX.Model.Enum.ReviewState;

    /// <summary>
    /// Groups the responses copied for one project participant, together with that participant's
    /// auto-consolidate flag.
    /// </summary>
    public class ForwardedResponsesConsolidationInfo
    {
        public Guid ProjectParticipantId { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new instance can take Add calls without a null check
        /// unless the property is later set to null.
        /// </summary>
        public ICollection<CopiedResponse> CopiedResponses { get; set; } = new List<CopiedResponse>();
        public bool IsAutoConsolidateEnabled { get; set; }
    }

    public class CopiedResponse
    {
        public Guid Id { get; set; }
        public DateTime CopiedDate { get; set; }
    }

    /// <summary>
    /// Holds per-package recipient counters as plain ints, with no checks relating the "to" counts
    /// to the done counts.
    /// </summary>
    public class OutgoingPackageRecipientsStats
    {
        [RelatedClass("OP_OPRecipStats", "OP", Direction.Backward, false)]
        public OutgoingPackage Package{ get; set; }
        public int Acknowledged{ get; set; }
        public int ToAcknowledge{ get; set; }
        public int Responded{ get; set; }
        public int ToRespond{ get; set; }
    }

    public class OutgoingPackage : Package
    {
        [RelatedClass("Proj_OPs", "Proj", Direction.Backward, false)]
        public Project Project { get; set; }

        public DateTime CreatedDate { get; set; }
        public DateTime LastModifiedDate { get; set; }

        [RelatedClass("ProjPart_OPs_LastModifiedBy", "ProjParticipant", Direction.Backward, false)]
        public ProjectParticipant LastModifiedBy { get; set; }

        [RelatedClass("ProjPart_OPs_CreatedBy", "ProjParticipant", Direction.Backward, false)]
        public ProjectParticipant CreatedBy { get; set; }
        /// <summary>
        /// Each nullable date sits next to the participant property for the same step; null means
        /// no date is stored for that step.
        /// </summary>
        public DateTime? SentForReviewDate { get; set; }

        [RelatedClass("ProjPart_OPs_Sent4RevBy", "ProjParticipant", Direction.Backward, false)]
        public ProjectParticipant SentForReviewBy { get; set; }

        [RelatedClass("ProjPart_OPs_Sent4RevTo", "ProjParticipant", Direction.Backward, false)]
        public ProjectParticipant SentForReviewTo { get; set; }
        public DateTime? IssuedDate { get; set; }

        [RelatedClass("ProjPart_OPs_IssBy", "ProjParticipant", Direction.Backward, false)]
        public ProjectParticipant IssuedBy { get; set; }
        public DateTime? RecalledDate { get; set; }
        /// <summary>
        /// RecallReason is free text with no link to RecalledDate or RecalledBy, so none of the
        /// three is required when the others are set.
        /// </summary>
        public string RecallReason { get; set; }

        [RelatedClass("ProjPart_OPs_RecBy", "ProjParticipant", Direction.Backward, false)]
        public ProjectParticipant RecalledBy { get; set; }
        /// <summary>
        /// Acknowledge and response due settings each come as an absolute date, a days-after-issue
        /// count, an ActiveDueDateType and a reminder day count. All of these are nullable, and
        /// nothing in this class keeps them consistent with one another.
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
        /// A bare Guid with no RelatedClass mapping, unlike ForwardedFromPackage, so the related
        /// package is not loaded through it; RelationType is likewise nullable.
        /// </summary>
        public Guid? RelatedPackageId { get; set; }

        [RelatedClass("OP_OPResps", "OPResp", Direction.Forward, false)]
        public OutgoingPackagePossibleItemResponse[] PossibleResponses { get; set; }

        /// <summary>
        /// DocumentsFile, ResponsesFile and CoverLetterFile all point at the "File" class through
        /// three distinct relationship names, which keeps the three files apart; only ResponsesFile
        /// is typed as the base File.
        /// </summary>
        [RelatedClass("File_OP", "File", Direction.Backward, false)]
        public OutgoingPackageFile DocumentsFile { get; set; }

        [RelatedClass("File_OP_Resp", "File", Direction.Backward, false)]
        public File ResponsesFile { get; set; }

        [RelatedClass("File_OP_CovLet", "File", Direction.Backward, false)]
        public OutgoingPackageCoverLetterFile CoverLetterFile { get; set; }

        [RelatedClass("OP_CovLetTmpl", "ProjCovLetTmpl", Direction.Forward, false)]
        public OutgoingPackageCoverLetterTemplate CoverLetterTemplate { get; set; }

        /// <summary>
        /// The Forward arrays hold the package's child collections, while the Backward properties
        /// above point to a single referenced entity.
        /// </summary>
        [RelatedClass("OP_Attrs", "Attr", Direction.Forward, false)]
        public OutgoingPackageAttribute[] Attributes { get; set; }

        [RelatedClass("OP_OPRecps", "OPRecip", Direction.Forward, false)]
        public OutgoingPackageRecipient[] PackageRecipients { get; set; }

        [RelatedClass("OP_PckgItemAttrTmpl", "PckgItemAttrTmpl", Direction.Forward, false)]
        public OutgoingPackageItemAttributeTemplate[] PackageItemAttributeTemplates { get; set; }

        [RelatedClass("OP_OPFlds", "OPFld", Direction.Forward, false)]
        public OutgoingPackageFolder[] Folders { get; set; }

        [RelatedClass("OP_OPItems", "OPItem", Direction.Forward, false)]
        public OutgoingPackageItem[] Items { get; set; }
        public string PurposeName { get; set; }
        public bool IsAcknowledgeRequired { get; set; }
        public bool IsResponseRequired { get; set; }

        [RelatedClass("PckgPrpTmpl_OP", "PckgPurpTmpl", Direction.Backward, false)]
        public ProjectPurpose PurposeTemplate { get; set; }

        [RelatedClass("PckgItemAttrTmplsSet_OPs", "PckgItemAttrTmplsSet", Direction.Backward, false)]
        public PackageItemAttributeTemplatesSet PackageItemAttributeTemplatesSet { get; set; }
        public IssueStatus IssueStatus { get; set; }
        public PackageRelationType? RelationType { get; set; }
        public ReviewState ReviewState { get; set; }
        public string ReviewComment { get; set; }
        public bool IsArchived { get; set; }
        /// <summary>
        /// Mapped Forward like the package's lists, but the property holds a single stats object.
        /// </summary>
        [RelatedClass("OP_OPRecipStats", "OPRecipStats", Direction.Forward, false)]
        public OutgoingPackageRecipientsStats Stats { get; set; }
        public bool IsConfidential { get; set; }

        [RelatedClass("OP_DxMRow", "DxMRow", Direction.Forward, false)]
        public DxMatrixRow DxMatrixRow { get; set; }

        /// <summary>
        /// Backward link to the incoming package this one was forwarded from, through the IP_OP
        /// relationship.
        /// </summary>
        [RelatedClass("IP_OP", "IP", Direction.Backward, false)]
        public IncomingPackage ForwardedFromPackage { get; set; }
        /// <summary>
        /// Has no RelatedClass mapping and no initializer, so it is null on a new package, unlike
        /// ForwardedResponsesConsolidationInfo.CopiedResponses.
        /// </summary>
        public ICollection<ForwardedResponsesConsolidationInfo> ForwardedResponsesConsolidationInfos { get; set; }
    }

}
