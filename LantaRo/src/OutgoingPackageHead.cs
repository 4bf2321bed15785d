/*
 * Models the head of an outgoing package: its name, code, type, issue status and confidentiality,
 * plus, through RelatedClass attributes, its package and its recipients. OutgoingPackageHeadClass
 * passes a client and class name to GetClass<OutgoingPackageHead>.
 */
using System;
using BRIRIBEX.Model.Enum;
using WSGSharp;

namespace LantaRo
{
    public class OutgoingPackageHead : BtsEntity
    {
        public string Name { get; set; }

        public string Code { get; set; }

        public PackageType Type { get; set; }

        public IssueStatus IssueStatus { get; set; }

        public bool IsConfidential { get; set; }

        /// <summary>
        /// The related package (if any)
        /// </summary>
        [RelatedClass("OPHd_OP", "OP", Direction.Forward, false)]
        public OutgoingPackage Package { get; set; }

        /// <summary>
        /// The package recipients
        /// </summary>
        [RelatedClass("OPHd_OPRecips", "OPRecip", Direction.Forward, false)]
        public OutgoingPackageRecipient[] PackageRecipients { get; set; }
    }

    public class OutgoingPackageHeadClass : GetClass<OutgoingPackageHead>
    {
        public OutgoingPackageHeadClass(WSGSharp.Client client, string className)
            : base(client, className)
        {
        }
    }
}
