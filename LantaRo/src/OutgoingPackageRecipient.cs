using BRIRIBEX.Model.Enum;
using System;
using WSGSharp;

namespace LantaRo
{
    public class OutgoingPackageRecipient : PackageRecipient
    {
        /// <summary>
        /// Each relation attribute names the relationship class and the related class; Backward
        /// points from the recipient to the relationship's source.
        /// </summary>
        [RelatedClass("ProjLnk_OPRecps", "ProjLnkProj", direction: Direction.Backward)]
        public ProjectLink ProjectLink { get; set; }
        [RelatedClass("ProjLnkInv_OPRecps", "ProjLnkInv", direction: Direction.Backward)]
        public ProjectLinkInvite ProjectLinkInvite { get; set; }
        [RelatedClass("OP_OPRecps", "OP", direction: Direction.Backward)]
        public OutgoingPackage Transmittal { get; set; }
        [RelatedClass("OutRFI_OPRecips", "OutRFI", direction: Direction.Backward)]
        public OutgoingRFI RFI { get; set; }
        /// <summary>
        /// Responses and Attributes use Forward: the recipient is the relationship's source, and
        /// they are read from its other side.
        /// </summary>
        [RelatedClass("OPRecp_OPItemResps", "OPItemResp", direction: Direction.Forward)]
        public OutgoingPackageItemResponse[] Responses { get; set; }
        [RelatedClass("OPResp_Attrs", "Attr", direction: Direction.Forward)]
        public OutgoingPackageRecipientAttribute[] Attributes { get; set; }
        // DxM
        public string PersonEmail { get; set; }
        /// <summary>
        /// Person fields are set directly on the recipient rather than through a related entity.
        /// </summary>
        public string PersonName { get; set; }
        public string PersonSurname { get; set; }
        public ProjectParticipantRole? PersonRole { get; set; }
        public string PersonRoleTitle { get; set; }
        /// <summary>
        /// FromDxM is a plain flag alongside the Person fields.
        /// </summary>
        public bool FromDxM { get; set; }
    }
    /// <summary>
    /// Invite linking a recipient to a project link; Resolution is null until the invite is
    /// resolved.
    /// </summary>
    public class ProjectLinkInvite : BtsEntity
    {
        public Guid CreatedById { get; set; }
        public string RecipientsEmail { get; set; }
        public ProjectLinkInviteResolution? Resolution { get; set; }
    }
}
