/*
 * Models an answer received to an incoming RFI question, linked back to its question and recipient
 * and forward to attached files, related packages and templatable properties.
 * IncomingRFIQuestionAnswerClass exposes it through the GetClass base. Reaction details sit beside
 * the answer. ReactedByInfo keeps a raw string alongside an ExternalRecipientInfo parsed from it.
 */
using BRIRIBEX.Model.Enum;
using Bentley.Bts.ServiceProvider._1v0.OperationsModel;
using System;
using WSGSharp;

namespace LantaRo
{
    public class IncomingRFIQuestionAnswer : BtsEntity
    {
        [RelatedClass("IncRfiQstn_IncRFIQstnAnswrs", "IncRfiQstn", Direction.Backward, false)]
        public IncomingRFIQuestion Question { get; set; }

        public string Text { get; set; }

        public PackageQuestionAnswerType Type { get; set; }

        public DateTime? AnsweredDate { get; set; }

        [RelatedClass("IncRfiRecip_IncRFIQstnAnswrs", "IncRfiRecip", Direction.Backward, false)]
        public IncomingRfiRecipient Recipient { get; set; }

        [RelatedClass("IncRFIQstnAnswr_IncRFIQstnAnswrFls", "IncRFIQstnAnswrFl", Direction.Forward, false)]
        public IncomingRFIQuestionAnswerFile[] Files { get; set; }

        [RelatedClass("IncRFIQstnAnswr_IncRFIQstnAnswrRltdPckgs", "IncRFIQstnAnswrRltdPckg", Direction.Forward, false)]
        public IncomingRfiQuestionAnswerRelatedPackage[] RelatedPackages { get; set; }

        [RelatedClass("IncRFIQstnAnswr_TmplProps", "PckgItemAttr", Direction.Forward, false)]
        public OutgoingPackageTemplatableProperty[] TemplatableProperties { get; set; }

        public Int32 Iteration { get; set; }

        public PackageQuestionAnswerReactionType? ReactionType { get; set; }

        public DateTime? ReactionDueDate { get; set; }

        public DateTime? ReactedDate { get; set; }

        public String ReactionText { get; set; }

        /// <summary>
        /// A public field, not a property, so assigning it directly changes what ReactedByInfo
        /// returns without touching m_reactedByInfo.
        /// </summary>
        public ExternalRecipientInfo ReactedBy;
        private string m_reactedByInfo;

        public String ReactedByInfo
        {
            get
            {
                // Once ReactedBy exists its Email wins, so the raw string set earlier comes back
                // only while ReactedBy is null.
                if (ReactedBy == null)
                {
                    return m_reactedByInfo;
                }
                return ReactedBy.Email;
            }
            set
            {
                // The raw text is kept before parsing so the getter can still return it if
                // ReactedBy ends up null.
                m_reactedByInfo = value;
                ReactedBy = ExternalRecipientInfo.GetObject(m_reactedByInfo);
            }
        }
    }

    /// <summary>
    /// RFI answer classes.
    /// </summary>
    public class IncomingRFIQuestionAnswerClass : GetClass<IncomingRFIQuestionAnswer>
    {
        public IncomingRFIQuestionAnswerClass(Client client, string className) : base(client, className) { }
    }
}
