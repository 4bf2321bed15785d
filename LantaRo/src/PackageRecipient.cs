/*
 * Tracks a package recipient's acknowledgement, response and rejection, with nullable dates and
 * flags saying whether acknowledgement or a response is required.
 */
using System;
using WSGSharp;

namespace LantaRo
{
    public class PackageRecipient : BtsEntity
    {
        public DateTime? AcknowledgedDate { get; set; }
        public DateTime? RespondedDate { get; set; }
        public DateTime? RejectedDate { get; set; }
        public string RejectReason { get; set; }
        public string RejectedBy { get; set; }
        public bool IsAcknowledgeRequired { get; set; }
        public bool IsResponseRequired { get; set; }
        public string Comment { get; set; }
    };
}
