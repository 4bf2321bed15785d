/*
 * Records a sender deleting an invite: the package, the deleter by participant id, email and name,
 * the recipient, and whether a response was required from them.
 */
using System;

namespace BRIRIBEX.Audit
{
    public class InviteDeletedBySender
    {
        public Guid PackageId { get; set; }
        public Guid DeleterParticipantId { get; set; }
        public string DeleterEmail { get; set; }
        public string DeleterName { get; set; }
        public string DeleterSurname { get; set; }
        public string RecipientEmail { get; set; }
        public Guid RecipientId { get; set; }
        public bool IsResponseRequiredFromRecipient { get; set; }
    }
}
