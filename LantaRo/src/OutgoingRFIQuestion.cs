using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq.Expressions;

using BRIRIBEX.Model.Enum;


using WSGSharp;
using LantaRo.Objects;

namespace LantaRo
{
    /// <summary>
    /// An outgoing RFI question is like a <see cref="PackageQuestion"/>, a specialized variation of a <see cref="PackageItem" />
    /// that comes up as part of an <see cref="OutgoingRFI"/>.
    /// </summary>
    public class OutgoingRFIQuestion : BtsEntity
    {
        #region Relationships
        /// <summary>
        /// The <see cref="OutgoingRFI"/> to which the question belongs.
        /// </summary>
        [RelatedClass("OutRFI_OutRFIQstns", "OutRFI", Direction.Backward, false)]
        public OutgoingRFI RFI { get;  set; }

        /// <summary>
        /// Any <see cref="OutgoingRFIQuestionFile"/> object attached to the RFI.
        /// </summary>
        [RelatedClass("OutRFIQstn_OutRFIQstnFls", "OutRFIQstnFl", Direction.Forward, false)]
        public OutgoingRFIQuestionFile[] Files { get; set; }

        /// <summary>
        /// The answers to an <see cref="OutgoingRFIQuestion" />
        /// </summary>
        [RelatedClass("OutRFIQstn_OutRFIQstnAnswrs", "OutRFIQstnAnswr", Direction.Forward, false)]
        public OutgoingRFIQuestionAnswer[] Answers { get; set; }

        /// <summary>
        /// Array of recipients responded to RecipientAnswer properties
        /// </summary>
        [RelatedClass("OutRFIQstn_PropTmpls", "PckgItemAttrTmpl", Direction.Forward, false)]
        public OutgoingPackageItemAttributeTemplate[] RecipientAnswerPropertyTemplates { get; set; }
        #endregion

        #region Denormalized Referenced properties
        /// <summary>
        /// The informal name for this question.  Can be a portion of <see cref="Text"/> but doesn't have to be.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The <code>string identifier</code> of the participant identified as the "discoverer" or relator of the question to the issuing company.
        /// </summary>
        public string FoundBy { get; set; }

        /// <summary>
        /// The date the question was found out / received.
        /// </summary>
        public DateTime? FoundDate { get; set; }

        /// <summary>
        /// Denotes the priority of the RFI - 
        /// </summary>
        public PackageQuestionPriority Priority { get; set; }
        #endregion
    }
}
