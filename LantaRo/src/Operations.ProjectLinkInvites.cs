/*
 * Wraps two project-link invite calls on the shared m_client: one reads an invite's link data by
 * key, the other joins an existing link from a pending and an accepted invite key, each with no
 * repository id and an optional token.
 */
using System;
using Newtonsoft.Json;
using BRIRIBEX.Model.Enum;

namespace LantaRo
{
    #region Operations

    public partial class Operations
    {
        public GetProjectLinkInviteData_ProjectLinkData GetProjectLinkInviteData(string inviteKey, string authenticationToken = null)
        {
            var request = new GetProjectLinkInviteDataRequest()
            {
                InviteKey = inviteKey,
            };

            // Create's returned request replaces the local one, so Response is read from the
            // returned object.
            request = m_client.Create(request, x => new { x.InviteKey }, x => new { x.Response }, repositoryId: null, authenticationToken: authenticationToken);

            return request.Response.LinkInviteData;
        }

        public void JoinExistingLink(Guid pendingInviteKey, Guid acceptedInviteKey, string authenticationToken = null)
        {
            var r = new JoinExistingLinkRequest()
            {
                PendingInviteKey = pendingInviteKey,
                AcceptedInviteKey = acceptedInviteKey,
            };

            // Create's result is discarded, so this call returns nothing.
            m_client.Create(r, repositoryId: null, authenticationToken: authenticationToken);
        }
    }

    #endregion
}
