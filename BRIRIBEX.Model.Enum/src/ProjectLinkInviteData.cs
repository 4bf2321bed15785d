/*
 * Holds a project link invitation as public fields. The linked-side and reference ids, acceptor,
 * join and notification fields start as empty strings, while the invite id, inviter keys, project,
 * organization, recipient and sender fields start as null.
 */
namespace BRIRIBEX.Model.Enum
{
    public class ProjectLinkInviteData
    {
        public string InviteId;
        public string InviterBentleyConnectKey;
        public string InviterUltimateSiteId;
        public string LinkedBentleyConnectKey = "";

        public string LinkedUltimateSiteId = "";

        /// <summary>
        /// Id from UltimateSite, incremental int ID
        /// </summary>
        public string InviterUltimateSiteRefId = "";

        /// <summary>
        /// Id from UltimateSite, incremental int ID
        /// </summary>
        public string LinkedUltimateSiteRefId = "";

        public string ProjectName;
        public string OrganizationName;
        public string RecipientsEmail;
        public string SenderEmail;
        public string SenderFirstName;
        public string SenderLastName;
        public string AcceptedByFirstName = "";
        public string AcceptedByLastName = "";
        public string AcceptedByEmail = "";
        public string AcceptedByOrganizationName = "";
        /// <summary>
        /// Starts as Pending, the zero value of ProjectLinkStatus.
        /// </summary>
        public ProjectLinkStatus Status;
        public string JoinedToInviteId = "";
        public string NotificationId = "";
    }
}
