/*
 * Models one recipient of an incoming RFI: its link back to the RFI, its answers, its response
 * dates, rejection reason and recipient type, with the Info string kept in step with a parsed
 * ExternalRecipientInfo.
 */
using System;
using BRIRIBEX.Model.Enum;
using Bentley.Bts.ServiceProvider._1v0.OperationsModel;
using WSGSharp;

namespace LantaRo
{
	/// <summary>
	/// The core class for incoming RFI recipients.
	/// </summary>
	/// <remarks>
	/// <para> The schema description can be found here: 
	/// <see cref="IIncomingRfiRecipientClass" />.
	/// </para>
	/// </remarks>
	/// 
    public class IncomingRfiRecipient : BtsEntity
    {
		
		#region Relationships

		[RelatedClass("IncRfi_IncRfiRecips", "IncRfi", Direction.Backward)]
		public IncomingRFI RFI {get; set;}

		public ExternalRecipientInfo Recipient;
		
		private string m_info;
		/// <summary>
		/// Setting stores the raw text and parses it; getting prefers the parsed recipient's Email,
		/// so the value read back can differ from the one set.
		/// </summary>
		public string Info 
		{
			get
			{
				return Recipient == null ? m_info : Recipient.Email;
			}
			set
			{
				m_info = value;
				Recipient = ExternalRecipientInfo.GetObject(m_info);	
			}
		}

		public DateTime? AcknowledgedDate {get; set;}

		public DateTime? RespondedDate {get; set;}

		public DateTime? RejectedDate {get; set;}

		public string RejectReason {get; set;}

		public RFIRecipientType Type {get; set;}

		[RelatedClass("IncRfiRecip_IncRFIQstnAnswrs", "IncRFIQstnAnswr", Direction.Forward, false)]
		public IncomingRFIQuestionAnswer[] Answers {get; set;}

		#endregion
    }
}
