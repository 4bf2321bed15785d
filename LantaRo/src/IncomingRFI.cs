using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq.Expressions;

using WSGSharp;
using LantaRo.Objects;
using BRIRIBEX.Model.Enum;

namespace LantaRo
{
    /// <summary>
    /// an incoming RFI - Request for Information - is just an ordinary <see cref="Package"/> derivation (what packages morph into are called
    /// <see cref="PackageType"/> objects).  However, it can have the "requesting information" state, and contains fields
    /// pertinent to Incoming RFIs.
    /// </summary>
    public class IncomingRFI : Package
    {
        #region Status tracking
        /// <summary>
        /// The due date for acknowledgement of the RFI
        /// </summary>
        public DateTime AcknowledgeDueDate { get; set; }

        /// <summary>
        /// The number of days before the <see cref="AcknowledgeDueDate"/> to start reminding the receiver to respond to the RFI,
        /// if they haven't done so yet.
        /// </summary>
        public int? AcknowledgeDueReminderDaysCount { get; set; }

        /// <summary>
        /// The due date for response on the RFI
        /// </summary>
        public DateTime ResponseDueDate { get; set; }

        /// <summary>
        /// The number of days before the <see cref="ResponseDueDate"/> to start reminding the receiver to respond to the RFI,
        /// if they haven't done so yet.
        /// </summary>
        public int? ResponseDueReminderDaysCount { get; set; }

        /// <summary>
        /// The issued date for the RFI
        /// </summary>
        public DateTime IssuedDate { get; set; }

        /// <summary>
        /// The recalled date for the RFI (if it's recalled)
        /// </summary>
        public DateTime? RecalledDate { get; set; }

        /// <summary>
        /// The string identifier of the person who issued the RFI - ie his first name last name company email
        /// </summary>
        public String IssuedByInfo
        {
            // The parsed recipient takes priority over the raw text, so the getter returns
            // IssuedBy.Email whenever IssuedBy is set, even if the stored string holds a name and
            // company too. The raw string is returned only when parsing gave back null.
            get
            {
                if (IssuedBy == null)
                    return m_issuedByInfo;
                else
                    return IssuedBy.Email;
            }
            set
            {
                // The raw string is stored first, so it is still available if GetObject returns
                // null or fails to recognise the format.
                m_issuedByInfo = value;
                // Every assignment parses again and replaces IssuedBy, so a value that no longer
                // parses can clear an IssuedBy that was set directly before.
                IssuedBy = Bentley.Bts.ServiceProvider._1v0.OperationsModel.ExternalRecipientInfo.GetObject(m_issuedByInfo);
            }
        }
        /// <summary>
        /// This backing field holds the last value assigned through IssuedByInfo, and it is read
        /// only when IssuedBy is null.
        /// </summary>
        private String m_issuedByInfo;
        /// <summary>
        /// IssuedBy is a public field, so setting it directly bypasses IssuedByInfo and changes
        /// what that getter returns.
        /// </summary>
        public Bentley.Bts.ServiceProvider._1v0.OperationsModel.ExternalRecipientInfo IssuedBy;

        /// <summary>
        /// The string identifier of the person who recalled the RFI - ie his first name last name company email
        /// </summary>
        public String RecalledByInfo
        {
            get
            {
                // This follows the same rule as IssuedByInfo: a parsed RecalledBy makes the getter
                // return only its Email.
                if (RecalledBy == null)
                    return m_recalledByInfo;
                else
                    return RecalledBy.Email;
            }
            set
            {
                // The raw text is kept alongside the parsed object so it can serve as the fallback
                // when parsing gives back null.
                m_recalledByInfo = value;
                // Assigning null or text that cannot be parsed replaces RecalledBy with whatever
                // GetObject returns for that input.
                RecalledBy = Bentley.Bts.ServiceProvider._1v0.OperationsModel.ExternalRecipientInfo.GetObject(m_recalledByInfo);
            }
        }
        /// <summary>
        /// This backing field is used only by the RecalledByInfo getter, as the fallback when
        /// RecalledBy is null.
        /// </summary>
        private String m_recalledByInfo;
        /// <summary>
        /// RecalledBy is a public field, and assigning it directly takes priority over the stored
        /// RecalledByInfo string.
        /// </summary>
        public Bentley.Bts.ServiceProvider._1v0.OperationsModel.ExternalRecipientInfo RecalledBy;

        /// <summary>
        /// The reason the RFI is being recalled
        /// </summary>
        public String RecallReason { get; set; }
        #endregion

        /// <summary>
        /// Set to true after an Incoming RFI has been deleted and moved to the recycle bin
        /// </summary>
        public Boolean IsArchived { get; set; }

        #region Relationships
        /// <summary>
        /// Project to which this RFI belongs.
        /// </summary>
        [RelatedClass("Proj_IncRfis", "Proj", Direction.Backward, false)]
        public Project Project { get; set; }

        /// <summary>
        /// The attributes that belong to this Incoming RFI.
        /// </summary>
        [RelatedClass("IncRfi_Attrs", "Attr", Direction.Forward, false)]
        public IncomingPackageAttribute[] Attributes { get; set; }

        /// <summary>
        /// templatable properties
        /// </summary>
        public TemplatableProperty[] TemplatableProperties { get; set; }

        /// <summary>
        /// external recipients
        /// </summary>
        [RelatedClass("IncRfi_IPRecips", "IPRecip", Direction.Forward, false)]
        public IncomingPackageRecipient[] PackageRecipients { get; set; }

        /// <summary>
        /// internal recipients
        /// </summary>
        [RelatedClass("IncRfi_IncRfiRecips", "IncRfiRecip", Direction.Forward, false)]
        public IncomingRfiRecipient[] RfiRecipients { get; set; }

        /// <summary>
        /// questions
        /// </summary>
        [RelatedClass("IncRfi_IncRfiQstns", "IncRfiQstn", Direction.Forward, false)]
        public IncomingRFIQuestion[] Questions { get; set; }

        /// <summary>
        /// These are the outgoing RFIs created by forwarding this incoming RFI. Their
        /// ForwardedFromIncomingRfiId holds this RFI's Id.
        /// </summary>
        [RelatedClass("IncRfi_OutRFIs_ForwardedFrom", "OutRFI", Direction.Forward, false)]
        public OutgoingRFI[] ForwarderRfis { get; set; }
        #endregion
    }

    /// <summary>
    /// Class for working with <see cref="IncomingRFI"/> objects.
    /// </summary>
    public class IncomingRFIClass : GetUpdateClass<IncomingRFI>
    {
        /// <summary>
        /// Constructor. Supply a valid client and a class name.
        /// </summary>
        /// <param name="client">The client to use for all requests</param>
        /// <param name="className">The class to use on all operations (such as /Property).</param>
        public IncomingRFIClass(Client client, string className) : base(client, className) { }
    }
}
