/*
 * Records a package referenced by an outgoing RFI answer as a plain PackageId Guid with an
 * IsIncomingPackage flag and a PackageType, not as a related entity. The answer link is its only
 * relationship, and its Class type reads these records through GetClass.
 */
using System;
using WSGSharp;
using BRIRIBEX.Model.Enum;

namespace LantaRo
{
    public class OutgoingRfiQuestionAnswerRelatedPackage : BtsEntity
    {
        public Guid PackageId { get; set; }

        public Boolean IsIncomingPackage { get; set; }

        public PackageType Type { get; set; }

        [RelatedClass("OutRFIQstnAnswr_OutRFIQstnAnswrRltdPckgs", "OutRFIQstnAnswr", Direction.Backward, false)]
        public OutgoingRFIQuestionAnswer Answer { get; set; }
    }

    /// <summary>
    /// Outgoing RFI answer related package classes.
    /// </summary>
    public class OutgoingRfiQuestionAnswerRelatedPackageClass : GetClass<OutgoingRfiQuestionAnswerRelatedPackage>
    {
        public OutgoingRfiQuestionAnswerRelatedPackageClass(Client client, string className) : base(client, className) { }
    }
}
