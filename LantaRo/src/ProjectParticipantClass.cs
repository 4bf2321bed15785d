/*
 * Creates and deletes project participants. Create sends a participant that points to its project
 * and account by id, either at once or as a request for a batch. Delete does not use a generic
 * delete: it builds a save-participants operation request holding one delete entry and sends it
 * alone in a multipart call.
 */
using System;
using System.Linq.Expressions;
using WSGSharp;

namespace LantaRo
{
    public class ProjectParticipantClass : CreateGetUpdateClass<ProjectParticipant>
    {
        public ProjectParticipantClass(Client client, string className)
            : base(client, className)
        {
        }

        [Obsolete("Use Operations.CreateProjectParticipant")]
        public ProjectParticipant Create(string repositoryId, bool canIssue, bool canReview, bool canReceive, BRIRIBEX.Model.Enum.ProjectParticipantRole role, string roleTitle, Guid accountId, Guid projectId, string authenticationToken = null)
        {
            return Create(repositoryId, new ProjectParticipant { CanIssue = canIssue, CanReview = canReview, CanReceive = canReceive, Project = new Project { Id = projectId }, Account = new Account { Id = accountId }, Role = role, RoleTitle = roleTitle }, x => new { x.CanIssue, x.CanReceive, x.CanReview, x.Project, x.Account, x.Role, x.RoleTitle }, authenticationToken);
        }

        public ICreateRequestMessage<ProjectParticipant> CreateRequest(string repositoryId, bool canIssue, bool canReview, bool canReceive, BRIRIBEX.Model.Enum.ProjectParticipantRole role, string roleTitle, Guid accountId, Guid projectId)
        {
            // Project and Account carry only an id; the selector sends the three flags, both
            // relations, Role and RoleTitle, and IsActive is not included.
            return m_client.CreateRequest(new ProjectParticipant { CanIssue = canIssue, CanReview = canReview, CanReceive = canReceive, Project = new Project { Id = projectId }, Account = new Account { Id = accountId }, Role = role, RoleTitle = roleTitle }, x => new { x.CanIssue, x.CanReceive, x.CanReview, x.Project, x.Account, x.Role, x.RoleTitle }, repositoryId, ignoreNullValues: true);
        }

        public void Delete(string repositoryId, Guid id, string authenticationToken = null)
        {
            var request = DeleteRequest(repositoryId, id);
            // The single request is wrapped in a one-element array so it goes through the same
            // multipart path that batches of requests use.
            m_client.ExecuteMultipartRequest(new[] { request }, authenticationToken);
        }

        /// <summary>
        /// Returns a request that wraps a SaveProjectParticipantsRequest holding one DeleteDto. It
        /// has no create entries, so only the given id is removed. Null values are left out of it,
        /// and it can be batched.
        /// </summary>
        public ICrudRequestMessage DeleteRequest(string repositoryId, Guid id)
        {
            var request = new Operations.SaveProjectParticipantsRequest
            {
                DeleteRequests = new System.Collections.Generic.List<Operations.SaveProjectParticipantsRequest.DeleteDto>{
                    new Operations.SaveProjectParticipantsRequest.DeleteDto{
                        Id = id
                    }
                }
            };
            // The identity selector sends the whole operation request as the body, and the second
            // selector reads the result from its Response property.
            return m_client.CreateRequest(request, rqst => rqst, rqst => rqst.Response, repositoryId, ignoreNullValues: true);
        }
    }
}
