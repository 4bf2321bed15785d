/*
 * Records the outcome of sending an RFI package to a receiving organization: package and link
 * identifiers, a Success flag, the recipients addressed, and per-recipient results with a validity
 * flag and an error message. Both collections stay null until assigned, since the constructor is
 * empty.
 */
using BRIRIBEX.Model.Enum;
using System;
using System.Collections.Generic;

namespace BRIRIBEX.Audit
{
    public class SendRFI
    {
        public Guid PackageId { get; set; }

        public bool Success { get; set; }

        public Guid ProjectLinkId { get; set; }

        public string RecieverProjectKey { get; set; }

        public Guid ReceiverOrgId { get; set; }

        public ICollection<Recipient> Recipients { get; set; }

        public ICollection<RespondedRecipient> RespondedRecipients { get; set; }

        public SendRFI()
        {
        }
        
        /// <summary>
        /// Unlike the transmittal recipient, this one is described by free Info and Uri strings and
        /// an RFIRecipientType rather than an email.
        /// </summary>
        public class Recipient
        {
            public String Info { get; set; }

            public String Uri { get; set; }
            
            public RFIRecipientType Type { get; set; }
            
            public Recipient()
            {
            }
        }

        public class RespondedRecipient
        {
            public String RecipientEmail { get; set; }

            public bool IsValid { get; set; }

            public String ErrorMessage { get; set; }

            public RespondedRecipient()
            {
            }
        }
    }
}
