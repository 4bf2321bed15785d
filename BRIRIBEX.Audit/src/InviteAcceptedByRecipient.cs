/*
 * Records a recipient accepting an invite to a package. It names the sender and the recipient,
 * gives the recipient's organization, and says whether a response is required from them.
 */
using System;

namespace BRIRIBEX.Audit
{
    public class InviteAcceptedByRecipient
    {        
        public Guid PackageId { get; set; }
        public Guid SenderParticipantId { get; set; }
        public string SenderEmail { get; set; }
        public string SenderName { get; set; }
        public string SenderSurname { get; set; }
        public string RecipientEmail { get; set; }
        public Guid RecipientId { get; set; }
        public Guid RecipientOrganizationId { get; set; }
        public string RecipientName { get; set; }
        public string RecipientSurname { get; set; }
        public string RecipientOrganizationName { get; set; }
        public bool IsResponseRequiredFromRecipient { get; set; }
    }
}
