/*
 * Models an answer given to an outgoing RFI question, with its reaction state. It links to the
 * question, the reacting project participant, files, related packages and templatable properties.
 * OutgoingRFIQuestionAnswerClass reads it through GetClass.
 */
using BRIRIBEX.Model.Enum;
using Bentley.Bts.ServiceProvider._1v0.OperationsModel;
using System;
using WSGSharp;

namespace LantaRo
{
    public class OutgoingRFIQuestionAnswer : BtsEntity
    {
        [RelatedClass("OutRFIQstn_OutRFIQstnAnswrs", "OutRFIQstn", Direction.Backward, false)]
        public OutgoingRFIQuestion Question { get; set; }

        public string Text { get; set; }

        public PackageQuestionAnswerType Type { get; set; }

        /// <summary>
        /// Non-nullable, unlike the incoming answer's AnsweredDate, so an unset value reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime DueDate { get; set; }

        public DateTime Date { get; set; }

        public PackageQuestionAnswerReactionType? ReactionType { get; set; }

        /// <summary>
        /// Here the reactor is a related ProjectParticipant, whereas the incoming answer keeps an
        /// ExternalRecipientInfo built from a string.
        /// </summary>
        [RelatedClass("ProjParticipant_OutRFIQstnAnswrs_RctdBy", "ProjParticipant", Direction.Backward, false)]
        public ProjectParticipant ReactedBy { get; set; }

        public Int32 Iteration { get; set; }

        /// <summary>
        /// Also non-nullable, while ReactedDate below is nullable.
        /// </summary>
        public DateTime ReactionDueDate { get; set; }

        public DateTime? ReactedDate { get; set; }

        public String ReactionText { get; set; }

        [RelatedClass("OutRFIQstnAnswr_OutRFIQstnAnswrFls", "OutRFIQstnAnswrFl", Direction.Forward, false)]
        public OutgoingRFIQuestionAnswerFile[] Files { get; set; }

        [RelatedClass("OutRFIQstnAnswr_OutRFIQstnAnswrRltdPckgs", "OutRFIQstnAnswrRltdPckg", Direction.Forward, false)]
        public OutgoingRfiQuestionAnswerRelatedPackage[] RelatedPackages { get; set; }

        [RelatedClass("OutRFIQstnAnswr_TmplProps", "PckgItemAttr", Direction.Forward, false)]
        public OutgoingPackageTemplatableProperty[] TemplatableProperties { get; set; }
    }

    /// <summary>
    /// RFI answer classes.
    /// </summary>
    public class OutgoingRFIQuestionAnswerClass : GetClass<OutgoingRFIQuestionAnswer>
    {
        public OutgoingRFIQuestionAnswerClass(Client client, string className) : base(client, className) { }
    }
}
