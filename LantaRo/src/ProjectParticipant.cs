/*
 * Describes one participant of a project: permission flags, an active flag, a role with a title,
 * and relations to an account, a project, incoming package recipients and outgoing packages.
 */
using System;
using System.Linq.Expressions;
using WSGSharp;

namespace LantaRo
{
    public class ProjectParticipant : BtsEntity
    {
        public bool CanIssue { get; set; }

        public bool CanReview { get; set; }

        public bool CanReceive { get; set; }

        public bool IsActive { get; set; }

        public BRIRIBEX.Model.Enum.ProjectParticipantRole Role { get; set; }

        public string RoleTitle { get; set; }

        /// <summary>
        /// Backward relations lead to the single owning Account and Project, while the Forward
        /// relations below lead to arrays of related items.
        /// </summary>
        [RelatedClass("Acc_ProjParts", "Account", Direction.Backward)]
        public Account Account { get; set; }

        [RelatedClass("Proj_ProjParts", "Proj", Direction.Backward)]
        public Project Project { get; set; }

        [RelatedClass("ProjPart_IPRecps", "IPRecip", Direction.Forward)]
        public IncomingPackageRecipient[] PackageRecipients { get; set; }

        /// <summary>
        /// These four arrays all target the OP class and differ only in relationship name, which
        /// tells creator, sent-for-review, issuer and recall apart.
        /// </summary>
        [RelatedClass("ProjPart_OPs_CreatedBy", "OP", Direction.Forward)]
        public OutgoingPackage[] CreatedPackages { get; set; }

        [RelatedClass("ProjPart_OPs_Sent4RevBy", "OP", Direction.Forward)]
        public OutgoingPackage[] SentForReviewPackages { get; set; }

        [RelatedClass("ProjPart_OPs_IssBy", "OP", Direction.Forward)]
        public OutgoingPackage[] IssuedPackages { get; set; }

        [RelatedClass("ProjPart_OPs_RecBy", "OP", Direction.Forward)]
        public OutgoingPackage[] RecalledPackages { get; set; }
    }
}
