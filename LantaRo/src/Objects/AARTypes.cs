/*
 * Plain data classes describing recipients, their responses, response files and additional
 * reviews, as gathered in AddAdditionalReviewersResponse. Recipient and response each have a base
 * class. A response points back to an AARRecipientBase, which has no Responses list.
 * AARAdditionalReview carries every response field plus its own flags. There is no logic beyond
 * property storage.
 */
using System;
using System.Collections.Generic;

namespace LantaRo.Objects
{
    public sealed class AddAdditionalReviewersResponse
    {
        /// <summary>
        /// Responses appear both here at the top level and nested under each AARRecipient, so the
        /// same response can be reached two ways.
        /// </summary>
        public ICollection<AARRecipient> Recipients { get; set; }
        public ICollection<AARResponse> Responses { get; set; }
    }

    public class AARRecipientBase
    {
        public Guid Id { get; set; }
        public DateTime? AcknowledgedDate { get; set; }
        public DateTime? RespondedDate { get; set; }
        public DateTime? RejectedDate { get; set; }
        public string RejectReason { get; set; }
        public string RejectedBy { get; set; }
        public bool IsAcknowledgeRequired { get; set; }
        public bool IsResponseRequired { get; set; }
        public string Comment { get; set; }
        public bool IsAdvisoryRecipient { get; set; }
        public bool IsStandartRecipient { get; set; }
        public AARParticipant ProjectParticipant { get; set; }
    }

    public sealed class AARRecipient : AARRecipientBase
    {
        public ICollection<AARResponse> Responses { get; set; }
    }

    public class AARResponseBase
    {
        public Guid Id { get; set; }
        public string Comment { get; set; }
        public DateTime? CommitedDate { get; set; }
        public DateTime? DueDate { get; set; }
        public AARResponseType ResponseType { get; set; }
        /// <summary>
        /// Typed as the base class, so the recipient reached from a response carries no Responses
        /// collection of its own.
        /// </summary>
        public AARRecipientBase Recipient { get; set; }
        public AARPackageItem PackageItem { get; set; }
        public ICollection<AARResponseFile> Files { get; set; }
    }

    public class AARResponse : AARResponseBase
    {
        public ICollection<AARAdditionalReview> AdditionalReviews { get; set; }
    }

    public sealed class AARResponseFile
    {
        public Guid Id { get; set; }
        public AARFile File { get; set; }
    }

    public sealed class AARFile
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Derives from AARResponseBase, not AARResponse, so an additional review cannot hold further
    /// additional reviews.
    /// </summary>
    public sealed class AARAdditionalReview : AARResponseBase
    {
        /// <summary>
        /// Nullable, so it can be left unset as well as true or false.
        /// </summary>
        public bool? IsChangedAfterIncludeInResponse { get; set; }
        public DateTime? ResponseDueDate { get; set; }
        public bool IsDeleted { get; set; }
    }

    public sealed class AARPackageItem
    {
        public Guid Id { get; set; }
    }

    public sealed class AARResponseType
    {
        /// <summary>
        /// The only nullable Id among these classes, so a response type may arrive without one.
        /// </summary>
        public Guid? Id { get; set; }
    }

    public sealed class AARParticipant
    {
        public Guid Id { get; set; }
        public string RoleTitle { get; set; }
        public AARAccount Account { get; set; }
    }
    public sealed class AARAccount
    {
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Email { get; set; }
        public AAROwner Owner { get; set; }
    }
    public sealed class AAROwner
    {
        public string Name { get; set; }
    }

}
