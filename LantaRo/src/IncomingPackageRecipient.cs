/*
 * Models a recipient of an incoming package or incoming RFI, with flags for advisory and standard
 * roles. It links to the recipient's item responses, RFI answers and project participant, and has
 * a get-only client class.
 */
using WSGSharp;

namespace LantaRo
{
    public class IncomingPackageRecipient : PackageRecipient
    {
        public bool IsAdvisoryRecipient { get; set; }

        public bool IsStandartRecipient { get; set; }

        /// <summary>
        /// The package end of IP_IPRecps, where IncomingPackage.Recipients reads Forward.
        /// </summary>
        [RelatedClass("IP_IPRecps", "IP", Direction.Backward, false)]
        public IncomingPackage Transmittal { get; set; }

        [RelatedClass("IncRfi_IPRecips", "IncRfi", Direction.Backward, false)]
        public IncomingRFI RFI { get; set; }

        [RelatedClass("IPRecip_IPItemResps", "IPItemResp", Direction.Forward, false)]
        public IncomingPackageItemResponse[] Responses { get; set; }

        [RelatedClass("IPRecip_IncRFIQstnRcpntAnswrs", "IncRFIQstnRcpntAnswr", Direction.Forward, false)]
        public IncomingRfiQuestionRecipientAnswer[] Answers { get; set; }

        [RelatedClass("ProjPart_IPRecps", "ProjParticipant", Direction.Backward, false)]
        public ProjectParticipant ProjectParticipant { get; set; }
    }

    public class IncomingPackageRecipientClass : GetClass<IncomingPackageRecipient>
    {
        public IncomingPackageRecipientClass(Client client, string className) : base(client, className) { }
    }
}
