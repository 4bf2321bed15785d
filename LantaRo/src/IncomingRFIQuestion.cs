using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq.Expressions;

using BRIRIBEX.Model.Enum;
using LantaRo.Objects;

using WSGSharp;

namespace LantaRo
{
    /// <summary>
    /// The IncomingRFIQuestion is a Package question from an Incoming RFI - a "Request For Information".  This
    /// basically is a specialized derivation of PackageQuestion, which is first cousin once removed to PackageItem.
    /// </summary>
    public class IncomingRFIQuestion : BtsEntity
    {
        #region Relationships
        /// <summary>
        /// The Incoming RFI to which the question belongs.
        /// </summary>
        [RelatedClass("IncRfi_IncRfiQstns", "IncRfi", Direction.Backward, false)]
        public IncomingRFI RFI { get;  set; }

        /// <summary>
        /// Any File attachments associated with the question.
        /// </summary>
        [RelatedClass("IncRfiQstn_IncRFIQstnFls", "IncRFIQstnFl", Direction.Forward, false)]
        public IncomingRFIQuestionFile[] Files { get; set; }

        /// <summary>
        /// Any answers that have been provided by the supplier of the answers.
        /// </summary>
        [RelatedClass("IncRfiQstn_IncRFIQstnAnswrs", "IncRFIQstnAnswr", Direction.Forward, false)]
        public IncomingRFIQuestionAnswer[] Answers { get; set; }

		/// <summary>
		/// Array of recipients responded to this question
		/// </summary>
		[RelatedClass("IncRfiQstn_IncRFIQstnRcpntAnswrs", "IncRFIQstnRcpntAnswr", Direction.Forward, false)]
		public IncomingRfiQuestionRecipientAnswer[] RecipientAnswers { get; set; }

		/// <summary>
		/// Array of recipients responded to RecipientAnswer properties
		/// </summary>
		[RelatedClass("IncRfiQstn_PropTmpls", "PckgItemAttrTmpl", Direction.Forward, false)]
		public OutgoingPackageItemAttributeTemplate[] RecipientAnswerPropertyTemplates { get; set; }
		#endregion

		#region Denormalized Referenced Properties
		/// <summary>
		/// A summary - informal name of the question, usually to just display in the user interface.  The whole text
		/// of the question may be longer and might
		/// not be suitable or convenient to just print out.
		/// </summary>
		public string Text { get; set; }

        /// <summary>
        /// The sender who found the problem - string identifier - firstname lastname company email
        /// </summary>
        public string FoundBy { get; set; }

        /// <summary>
        /// The date the <see cref="FoundBy"/> found the issue
        /// </summary>
        public DateTime? FoundDate { get; set; }

        /// <summary>
        /// The priority associated with the RFI
        /// </summary>
        public PackageQuestionPriority Priority { get; set; }
        #endregion
    }

    /// <summary>
    /// Class for working with <see cref="IncomingRFIQuestion"/> objects.
    /// </summary>
    public class IncomingRFIQuestionClass : GetClass<IncomingRFIQuestion>
    {
        /// <summary>
        /// Constructor. Supply a valid client and a class name.
        /// </summary>
        /// <param name="client">The client to use for all requests</param>
        /// <param name="className">The class to use on all operations (such as /Property).</param>
        public IncomingRFIQuestionClass(Client client, string className) : base(client, className) { }
    }
}
