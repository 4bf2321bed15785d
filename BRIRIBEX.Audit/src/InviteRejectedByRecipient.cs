/*
 * Records a recipient rejecting an invite to a package, with sender and recipient details and
 * whether a response was required from the recipient.
 */
using System;

namespace BRIRIBEX.Audit
{
    public class InviteRejectedByRecipient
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
