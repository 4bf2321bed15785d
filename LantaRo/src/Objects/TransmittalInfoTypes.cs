/*
 * List-row shapes for draft, incoming and outgoing packages, plus the feedback status, recipient,
 * templated property and content status types they use. The three row types repeat many fields,
 * such as Id, Type, Code, Subject, ClassificationLabel and PackageUrls, but share no base class,
 * so a field added to one is not seen in the others. Each row type has its own recipient class,
 * all three computing FullName by the same rule. Incoming and outgoing rows pair counts of
 * expected against sent or received acknowledgements and responses with status objects that hold
 * due dates.
 */
using BRIRIBEX.Model.Enum;
using System;
using System.Collections.Generic;

namespace LantaRo.Objects
{
    /// <summary>
    /// One row of a draft package list, with review state, issue and delete flags and the
    /// acknowledge and response due-date settings.
    /// </summary>
    public class DraftPackageListItem
    {
        public Guid Id { get; set; }
        public PackageType Type { get; set; }
        public string Code { get; set; }
        public string Subject { get; set; }
        public string ClassificationLabel { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string Purpose { get; set; }
        /// <summary>
        /// Typed DraftFeedbackStatus, which has the same four fields as IncomingFeedbackStatus but
        /// is a separate class, so values cannot be assigned across.
        /// </summary>
        public DraftFeedbackStatus PlannedIssueStatus { get; set; }
        public IssueStatus IssueStatus { get; set; }
        /// <summary>
        /// IEnumerable here while the outgoing row uses ICollection, so it may hold a deferred
        /// query that runs again on each enumeration.
        /// </summary>
        public IEnumerable<DraftRecipientInfo> Recipients { get; set; }
        public DraftReviewState ReviewState { get; set; }
        public string ReviewComment { get; set; }
        public bool CanIssue { get; set; }
        public bool CanDelete { get; set; }
        /// <summary>
        /// Typed as object, so any URL structure can be assigned; the same property appears on the
        /// incoming and outgoing rows.
        /// </summary>
        public object PackageUrls { get; set; }
        public bool Owned { get; set; }
        public bool ToReview { get; set; }
        /// <summary>
        /// Acknowledge and response due each get three fields: a nullable ActiveDueDateType, a
        /// fixed date and a day count after issue, and all three may be absent.
        /// </summary>
        public ActiveDueDateType? AcknowledgeDueActiveType { get; set; }
        public DateTime? AcknowledgeDueDate { get; set; }
        public int? AcknowledgeDueDaysAfterIssue { get; set; }
        public ActiveDueDateType? ResponseDueActiveType { get; set; }
        public DateTime? ResponseDueDate { get; set; }
        public int? ResponseDueDaysAfterIssue { get; set; }
    }

    public class DraftFeedbackStatus
    {
        public bool IsRequired { get; set; }
        public bool IsCompleted { get; set; }
        public DateTime? DueDate { get; set; }
        public int? ReminderDaysCount { get; set; }
    }

    public class DraftRecipientInfo
    {
        public string Name { get; set; }
        public string Surname { get; set; }
        /// <summary>
        /// Returns null only when both parts are null; with one missing the space stays, so Name
        /// "Ann" and Surname null give "Ann ".
        /// </summary>
        public string FullName
        {
            get
            {
                if (Name == null && Surname == null)
                    return null;
                else
                    return $"{Name} {Surname}";
            }
        }
        public string EmailAddress { get; set; }
        public string CompanyName { get; set; }
    }

    /// <summary>
    /// One row of an incoming package list, with package-level acknowledgement and response
    /// progress and the current user's own status.
    /// </summary>
    public class IncomingPackageListItem
    {
        public bool IsProjectEnabled { get; set; }
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Subject { get; set; }
        /// <summary>
        /// Gets the or sets Classification Label.
        /// </summary>
        /// <value>
        /// Classification Label.
        /// </value>
        public string ClassificationLabel { get; set; }
        /// <summary>
        /// Not nullable, unlike IssuedDate on the outgoing row, so an unset value reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime IssuedDate { get; set; }
        public bool CanIssue { get; set; }
        public bool Recalled { get; set; }
        public string RecallReason { get; set; }
        public DateTime? RecallDate { get; set; }
        public bool IsArchived { get; set; }
        public PackageType Type { get; set; }
        public string PurposeName { get; set; }
        public IncomingRecipientInfo IssuedBy { get; set; }

        public string IssuedPackageCode { get; set; }
        public IncomingRecipientInfo RejectedBy { get; set; }
        public DateTime? RejectedDate { get; set; }
        /// <summary>
        /// Expected and sent counts, for example 3 expected and 1 sent leaves two outstanding; the
        /// outgoing row uses Received in place of Sent.
        /// </summary>
        public int AcknowledgementsExpected { get; set; }
        public int AcknowledgementsSent { get; set; }
        public int ResponsesExpected { get; set; }
        public int ResponsesSent { get; set; }
        public IncomingFeedbackStatus PackageAcknowledgeStatus { get; set; }
        /// <summary>
        /// The current user's statuses use subclasses of IncomingFeedbackStatus with extra flags,
        /// while the package-level statuses use the base class.
        /// </summary>
        public CurrentUserAcknowledgeStatus CurrentUserAcknowledgeStatus { get; set; }
        public IncomingFeedbackStatus PackageResponseStatus { get; set; }
        public CurrentUserResponseStatus CurrentUserResponseStatus { get; set; }
        public bool AssignedToMe { get; set; }
        public bool InCc { get; set; }
        public bool CanModify { get; set; }
        /// <summary>
        /// Info about company that was responded in package email
        /// </summary>
        public string IssuedFromCompanyName { get; set; }
        public int CurrentResponseCycle { get; set; }
        public PackageContentStatus PackageContentStatus { get; set; }
        public LastResponse LastResponse { get; set; }
        /// <summary>
        /// 1 if response is overdue, 0 if response is not overdue, -1 if overdue cannot be determined
        /// </summary>
        public int ResponseOverdue { get; set; }
        public object PackageUrls { get; set; }
    }

    /// <summary>
    /// A different type from the IncomingRecipientInfo in LantaRo.Operation.GetIncomingPackage,
    /// which holds person and role fields; the imported namespace decides which one a name refers
    /// to.
    /// </summary>
    public class IncomingRecipientInfo
    {
        public string Name { get; set; }
        public string Surname { get; set; }
        /// <summary>
        /// Same rule as DraftRecipientInfo.FullName: null only when both parts are null.
        /// </summary>
        public string FullName
        {
            get
            {
                if (Name == null && Surname == null)
                    return null;
                else
                    return $"{Name} {Surname}";
            }
        }
        public string EmailAddress { get; set; }
        public string CompanyName { get; set; }
    }
    /// <summary>
    /// Holds the same four fields as DraftFeedbackStatus; its two subclasses add flags for the
    /// current user.
    /// </summary>
    public class IncomingFeedbackStatus
    {
        public bool IsRequired { get; set; }
        public bool IsCompleted { get; set; }
        public DateTime? DueDate { get; set; }
        public int? ReminderDaysCount { get; set; }
    }

    public class CurrentUserAcknowledgeStatus : IncomingFeedbackStatus
    {
        public bool AdditionalResponder { get; set; }
    }

    /// <summary>
    /// Adds IsInProgress and IsAdditionalActionRequired, which the base and the acknowledge status
    /// lack.
    /// </summary>
    public class CurrentUserResponseStatus : IncomingFeedbackStatus
    {
        public bool AdditionalResponder { get; set; }
        public bool IsInProgress { get; set; }
        public bool IsAdditionalActionRequired { get; set; }
    }

    /// <summary>
    /// One row of an outgoing package list, from the issuing side: received counts, recipient list,
    /// rejection and deletion counts and whether a responses file exists.
    /// </summary>
    public class OutgoingPackageListItem
    {
        public Guid Id { get; set; }
        public PackageType Type { get; set; }
        public string Code { get; set; }
        public string Subject { get; set; }
        public bool IsArchived { get; set; }
        public string ClassificationLabel { get; set; }
        public IssueStatus IssueStatus { get; set; }
        /// <summary>
        /// Nullable, unlike IssuedDate on the incoming row.
        /// </summary>
        public DateTime? IssuedDate { get; set; }
        public string Purpose { get; set; }
        public int AcknowledgementsExpected { get; set; }
        public int AcknowledgementsReceived { get; set; }
        /// <summary>
        /// Uses OutgoingFeedbackStatus, which adds IsInProgress to the four shared feedback fields.
        /// </summary>
        public OutgoingFeedbackStatus PackageAcknowledgeStatus { get; set; }
        public int ResponsesExpected { get; set; }
        public int ResponsesReceived { get; set; }
        public OutgoingFeedbackStatus PackageResponseStatus { get; set; }
        public bool Recalled { get; set; }
        public string RecallReason { get; set; }
        public DateTime? RecallDate { get; set; }
        public bool CanIssue { get; set; }
        public bool Owned { get; set; }
        public bool Issuer { get; set; }
        /// <summary>
        /// A count held apart from the HasAnyRejections and FullyRejected flags; nothing here
        /// derives one from another, so whoever fills the row sets each.
        /// </summary>
        public int RejectedRecipientLinks { get; set; }
        public int DeletedRecipientLinksCount { get; set; }
        public OutgoingRecipientInfo RejectedBy { get; set; }
        public DateTime? RejectedDate { get; set; }
        public int CurrentResponseCycle { get; set; }
        public LastResponse LastResponse { get; set; }
        /// <summary>
        /// 1 if response is overdue, 0 if response is not overdue, -1 if overdue cannot be determined
        /// </summary>
        public int ResponseOverdue { get; set; }
        /// <summary>
        /// ICollection here, unlike the IEnumerable recipients on the draft row.
        /// </summary>
        public ICollection<OutgoingRecipientInfo> Recipients { get; set; }
        public bool DoesResponsesFileExist { get; set; }
        public bool HasAnyRejections { get; set; }
        public bool FullyRejected { get; set; }
        public bool IsResponseOriginallyRequired { get; set; }
        public object PackageUrls { get; set; }
    }

    /// <summary>
    /// The last response of a package's current response cycle.
    /// </summary>
    public class LastResponse
    {
        public LastResponseStatus Status { get; set; }
    }

    /// <summary>
    /// Same FullName rule as the draft and incoming recipient classes.
    /// </summary>
    public class OutgoingRecipientInfo
    {
        public string Name { get; set; }
        public string Surname { get; set; }
        public string FullName
        {
            get
            {
                if (Name == null && Surname == null)
                    return null;
                else
                    return $"{Name} {Surname}";
            }
        }
        public string EmailAddress { get; set; }
        public string CompanyName { get; set; }
    }

    public class OutgoingFeedbackStatus
    {
        public bool IsRequired { get; set; }
        public bool IsCompleted { get; set; }
        public DateTime? DueDate { get; set; }
        public int? ReminderDaysCount { get; set; }
        public bool IsInProgress { get; set; }
    }

    /// <summary>
    /// Pairs a single string value with the template that describes it.
    /// </summary>
    public class TemplatableProperty
    {
        public string Value { get; set; }
        public PropertyTemplate Template { get; set; }
    }
    /// <summary>
    /// Overlaps PackageItemAttributeTemplateInfo in layout but adds IsMultiValue and
    /// FileSystemAttributeType and has no Id.
    /// </summary>
    public class PropertyTemplate
    {
        public string Name { get; set; }
        public AttributeDataType DataType { get; set; }
        public int SequenceNumber { get; set; }
        public bool IsValueRequired { get; set; }
        public bool IsMultiValue { get; set; }
        public FileSystemAttributeType FileSystemAttributeType { get; set; }
        public ICollection<PredefinedValue> PredefinedValues { get; set; }
        /// <summary>
        /// Not set by the constructor, so it is null on a new PropertyTemplate until assigned,
        /// unlike PredefinedValues.
        /// </summary>
        public ICollection<Attribute> Attributes { get; set; }

        /// <summary>
        /// Starts PredefinedValues as an empty list, so it can be added to without a null check.
        /// </summary>
        public PropertyTemplate()
        {
            PredefinedValues = new List<PredefinedValue>();
        }
    }

    public class PackageContentStatus
    {
        public bool CanUseContent { get; set; }
        public string ContentMessage { get; set; }
        public string DocumentMessage { get; set; }
        public string TemplateMessage { get; set; }
        /// <summary>
        /// Nullable, and left null by the constructor unless a reason is passed.
        /// </summary>
        public ForbidReason? Reason { get; set; }
        /// <summary>
        /// No parameterless constructor exists, so callers must pass canUseContent; new
        /// PackageContentStatus(true) leaves Reason and the three message strings null.
        /// </summary>
        public PackageContentStatus(bool canUseContent, ForbidReason? forbidReason = null)
        {
            CanUseContent = canUseContent;
            Reason = forbidReason;
        }
    }
}
