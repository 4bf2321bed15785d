/*
 * Wraps remote calls about a project's participants, possible recipients and reviewers, project
 * linking, and starting or cancelling the issue of a package. Each method builds one request
 * object and hands it to the shared m_client with the repository id and optional token. One lambda
 * names the request members the method set; another names the response members it then reads. The
 * method returns part of the returned Response. Only m_client is shared between methods.
 * BeginIssue and CancelIssue send the same request type and differ only in RequestType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using WSGSharp;

using System.Security.Claims;
using System.Net.Http;
using System.Security.Principal;
using System.Collections;
using LantaRo;
using Newtonsoft.Json;
using BRIRIBEX.Model.Enum;

namespace LantaRo
{
    public partial class Operations
    {
        /// <summary>
        /// Only the project id is set on the request, and the response's Participants are returned
        /// as they come back.
        /// </summary>
        public IEnumerable<ParticipantInfo> GetExternalParticipants(string repositoryId, Guid projectId, string authenticationToken = null)
        {
            return m_client.Create(new GetParticipantsRequest { Project = new Project { Id = projectId } }, x => new { x.Project }, x => x.Response.Participants, repositoryId, authenticationToken, true).Response.Participants;
        }

        /// <summary>
        /// Builds the same request shape as GetExternalParticipants but selects and returns
        /// ParticipantsCountInfo instead of the participant list.
        /// </summary>
        public IEnumerable<CountInfo> GetExternalParticipantsCount(string repositoryId, Guid projectId, string authenticationToken = null)
        {
            return m_client.Create(new GetParticipantsCountRequest { Project = new Project { Id = projectId } }, x => new { x.Project }, x => x.Response.ParticipantsCountInfo, repositoryId, authenticationToken, true).Response.ParticipantsCountInfo;
        }

        /// <summary>
        /// Each id becomes an IncomingPackageItemResponse with only Id set, so an empty sequence
        /// sends an empty ItemResponses list, while a null sequence throws in Select before any
        /// call is made.
        /// </summary>
        public ICollection<GetPosibleAdditionalReviewers_ParticipantInfo> GetPosibleAdditionalReviewers(string repositoryId, IEnumerable<Guid> incomingPageItemResponseIds, string authenticationToken = null)
        {
          var serviceResponse = m_client.Create(new GetPosibleAdditionalReviewersRequest { ItemResponses = incomingPageItemResponseIds.Select(x => new IncomingPackageItemResponse { Id = x }).ToList() }, x => new { x.ItemResponses }, x => new { x.Response.Participants }, repositoryId, authenticationToken, true).Response;
          return serviceResponse.Participants;
        }

        /// <summary>
        /// Pattern defaults to null and includeMyself to false, and all three values are named in
        /// the request selector.
        /// </summary>
        public IEnumerable<PersonInfo> GetPossibleRecipients(string repositoryId, Guid projectId, bool includeMyself = false, string pattern = null, string authenticationToken = null)
        {
            return m_client.Create(new GetPosibleRecipientsRequest { Project = new Project { Id = projectId }, Pattern = pattern, IncludeMyself = includeMyself }, x => new { x.Project, x.Pattern, x.IncludeMyself }, x => x.Response.Recipients, repositoryId, authenticationToken, true).Response.Recipients;
        }

        /// <summary>
        /// The response selector also names TransactionId, which is copied into the out parameter
        /// before ProjectLink is returned.
        /// </summary>
        public ProjectLinkOrInvite InitiateLinkProjects(string repositoryId, string email, out string transactionId, string messageSubject = null, string messageBody = null, string authenticationToken = null)
        {
            var r = m_client.Create(new InitiateLinkProjectsRequest { LinkRequestRecipientsEmail = email, MessageSubject = messageSubject, MessageBody = messageBody }, x => new { x.LinkRequestRecipientsEmail, x.MessageSubject, x.MessageBody }, x => new { x.Response, x.Response.ProjectLink, x.Response.TransactionId }, repositoryId, authenticationToken, true);
            transactionId = r.Response.TransactionId;
            return r.Response.ProjectLink;
        }

        /// <summary>
        /// Sends the same request as the overload above but does not select TransactionId, so
        /// callers who need it must use the out overload.
        /// </summary>
        public ProjectLinkOrInvite InitiateLinkProjects(string repositoryId, string email, string messageSubject = null, string messageBody = null, string authenticationToken = null)
        {
          var r = m_client.Create(new InitiateLinkProjectsRequest { LinkRequestRecipientsEmail = email, MessageSubject = messageSubject, MessageBody = messageBody }, x => new { x.LinkRequestRecipientsEmail, x.MessageSubject, x.MessageBody }, x => new { x.Response, x.Response.ProjectLink }, repositoryId, authenticationToken, true);
          return r.Response.ProjectLink;
        }

        /// <summary>
        /// Sends the package id with StartIssue and returns the Tasks from the response.
        /// </summary>
        public ICollection<TaskInformation> BeginIssue(string repositoryId, Guid packageId, string authenticationToken = null)
        {
          var r = m_client.Create(new IssueRequest { PackageId = packageId, RequestType = IssueRequestType.StartIssue }, x => new { x.PackageId, x.RequestType }, x => new { x.Response, x.Response.Tasks }, repositoryId, authenticationToken, true);
          return r.Response.Tasks;
        }

        /// <summary>
        /// Sends the package id with CancelIssuing, mirroring BeginIssue, and returns the
        /// response's Tasks.
        /// </summary>
        public ICollection<TaskInformation> CancelIssue(string repositoryId, Guid packageId, string authenticationToken = null)
        {
          var r = m_client.Create(new IssueRequest { PackageId = packageId, RequestType = IssueRequestType.CancelIssuing }, x => new { x.PackageId, x.RequestType }, x => new { x.Response, x.Response.Tasks }, repositoryId, authenticationToken, true);
          return r.Response.Tasks;
        }
    }
}
