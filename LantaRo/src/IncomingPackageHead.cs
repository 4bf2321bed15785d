/*
 * Extends Package with the issue, recall and due dates of a received package. It also records who
 * issued or recalled it, kept both as raw text and as a parsed ExternalRecipientInfo.
 * IncomingPackageHeadClass passes a client and class name to GetClass<IncomingPackageHead>.
 */
using System;
using BRIRIBEX.Model.Enum;
using Bentley.Bts.ServiceProvider._1v0.OperationsModel;

namespace LantaRo
{
    public class IncomingPackageHead : Package
    {
        public DateTime IssuedDate;

        public DateTime? RecalledDate;

        public DateTime AcknowledgeDueDate;

        public DateTime ResponseDueDate;

        public ExternalRecipientInfo IssuedBy;

        private string m_issuedByInfo;

        public ExternalRecipientInfo RecalledBy;

        private string m_recalledByInfo;

        public string RecallReason { get; set; }

        /// <summary>
        /// Reading may not give back what was set. When GetObject yields an object, the getter
        /// returns its Email; only when it yields null does the raw text come back. Assigning
        /// IssuedBy directly also changes what the getter returns.
        /// </summary>
        public string IssuedByInfo
        {
            get
            {
                if (IssuedBy == null)
                    return m_issuedByInfo;
                return IssuedBy.Email;
            }
            set
            {
                m_issuedByInfo = value;
                IssuedBy = ExternalRecipientInfo.GetObject(m_issuedByInfo);
            }
        }

        /// <summary>
        /// Follows the same rule as IssuedByInfo, using RecalledBy and the stored recall text.
        /// </summary>
        public string RecalledByInfo
        {
            get
            {
                if (RecalledBy == null)
                    return m_recalledByInfo;
                return RecalledBy.Email;
            }
            set
            {
                m_recalledByInfo = value;
                RecalledBy = ExternalRecipientInfo.GetObject(m_recalledByInfo);
            }
        }

        public PackageType Type { get; set; }

        public bool IsConfidential { get; set; }
    }

    public class IncomingPackageHeadClass : GetClass<IncomingPackageHead>
    {
        public IncomingPackageHeadClass(WSGSharp.Client client, string className)
            : base(client, className)
        {
        }
    }
}
