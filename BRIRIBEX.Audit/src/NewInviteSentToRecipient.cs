/*
 * Records an invite being sent to a package recipient, with sender and recipient details and
 * whether a response is required from the recipient.
 */
using System;

namespace BRIRIBEX.Audit
{
    public class NewInviteSentToRecipient
    {
        public Guid PackageId { get; set; }
        public Guid SenderParticipantId { get; set; }
        public string SenderEmail { get; set; }
        public string SenderName { get; set; }
        public string SenderSurname { get; set; }
        public string RecipientEmail { get; set; }
        public Guid RecipientId { get; set; }
        public bool IsResponseRequiredFromRecipient { get; set; }
    }
}
