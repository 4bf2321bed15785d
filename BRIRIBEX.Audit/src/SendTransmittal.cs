/*
 * Records the outcome of sending a transmittal package, with the same identifiers, Success flag
 * and per-recipient result shape as the RFI send record. Its recipients carry an email,
 * acknowledge and response flags and a comment; the constructor creates neither collection, so
 * both are null until set.
 */
using BRIRIBEX.Model.Enum;
using System;
using System.Collections.Generic;

namespace BRIRIBEX.Audit
{
    public class SendTransmittal
    {
        public Guid PackageId { get; set; }

        public bool Success { get; set; }

        public Guid ProjectLinkId { get; set; }

        public string RecieverProjectKey { get; set; }

        public Guid ReceiverOrgId { get; set; }

        public ICollection<Recipient> Recipients { get; set; }

        public ICollection<RespondedRecipient> RespondedRecipients { get; set; }

        public SendTransmittal()
        { 
        }

        public class Recipient
        {
            public String RecipientEmail { get; set; }

            public bool IsAcknowledgeRequired { get; set; }

            public bool IsResponseRequired { get; set; }

            public String Comment { get; set; }

            public Recipient()
            { 
            }
        }

        /// <summary>
        /// Same members as SendRFI.RespondedRecipient but a distinct type, so the two are not
        /// interchangeable.
        /// </summary>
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
