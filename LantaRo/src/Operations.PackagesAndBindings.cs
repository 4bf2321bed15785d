/*
 * Wraps remote package, binding, participant, project and archive operations as typed calls on
 * m_client.Create. Each method builds a request object from its arguments and hands Create that
 * request, a lambda naming the request members, a lambda naming the response members, a repository
 * id and an optional token. It then returns the Response of the result, or part of it. The methods
 * share only m_client and need no call order among themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRIRIBEX.Model.Enum;
using LantaRo.Objects;
using LantaRo.Operation.GetOutgoingPackage;
using Newtonsoft.Json;
using WSGSharp;

namespace LantaRo
{
    public partial class Operations
    {
        #region Methods

        public GetIncomingPackageListResponse GetIncomingPackageList(string projectRepositoryId, IEnumerable<Guid> incomingPackagesIds, PackageType? listFilterType = null, string authenticationToken = null)
        {
            // A null id sequence is passed on as a null list rather than an empty one. Otherwise
            // each Guid is boxed one to one, so two ids give two GuidBox entries. The repository
            // id also fills ProjectBentleyConnectKey, besides being passed to Create below.
            var request = new GetIncomingPackageListRequest
            {
                ProjectBentleyConnectKey = projectRepositoryId,
                IncomingPackagesIds = incomingPackagesIds != null ? incomingPackagesIds.Select(x => new GetIncomingPackageListRequest.GuidBox { Guid = x }).ToList() : null,
                ListFilterType = listFilterType
            };

            // The first lambda limits the request members given to Create to the key, ids and
            // filter. The second picks Packages and ProjectInfo from the response.
            return m_client.Create(
                request,
                x => new
                {
                    x.ProjectBentleyConnectKey,
                    x.IncomingPackagesIds,
                    x.ListFilterType
                },
                x => new
                {
                    x.Response.Packages,
                    x.Response.ProjectInfo
                },
                projectRepositoryId,
                authenticationToken).Response;
        }

        public GetOutgoingPackageResponse GetOutgoingPackage(string projectRepositoryId, Guid outgoingPackageId, string authenticationToken = null)
        {
            // The package id goes in through the constructor, and OutgoingPackageId is the only
            // request member named below.
            var request = new GetOutgoingPackageRequest(
                outgoingPackageId);

            return m_client.Create(
                request,
                x => new
                {
                    x.OutgoingPackageId
                },
                x => new
                {
                    x.Response.Package,
                    x.Response.Project
                },
                projectRepositoryId,
                authenticationToken).Response;
        }

        public GetOutgoingPackageListResponse GetOutgoingPackageList(string projectRepositoryId, IEnumerable<Guid> outgoingPackagesIds, PackageType? listFilterType = null, string authenticationToken = null)
        {
            // Mirrors GetIncomingPackageList for outgoing packages. A null id sequence stays null,
            // and each given Guid becomes one GuidBox.
            var request = new GetOutgoingPackageListRequest
            {
                ProjectBentleyConnectKey = projectRepositoryId,
                OutgoingPackagesIds = outgoingPackagesIds != null ? outgoingPackagesIds.Select(x => new GetOutgoingPackageListRequest.GuidBox { Guid = x }).ToList() : null,
                ListFilterType = listFilterType
            };

            return m_client.Create(
                request,
                x => new
                {
                    x.ProjectBentleyConnectKey,
                    x.OutgoingPackagesIds,
                    x.ListFilterType
                },
                x => new
                {
                    x.Response.Packages,
                    x.Response.ProjectInfo
                },
                projectRepositoryId,
                authenticationToken).Response;
        }

        public GetPwDocsResponseStatusResponse GetPwDocsResponseStatus(string repositoryId, Guid projectId, DateTime? fromDateTime, bool forced, string authenticationToken = null)
        {
            // The project is sent as a Project carrying only its Id. A null fromDateTime is passed
            // through unchanged as FromTimeStamp.
            return m_client.Create(
                    new GetPwDocsResponseStatusRequest()
                    {
                        Project = new Project { Id = projectId },
                        FromTimeStamp = fromDateTime,
                        Forced = forced
                    },
                    x => new { x.Project, x.FromTimeStamp, x.Forced },
                    x => new
                    {
                        x.Response,
                        x.Response.DocsResponseStatuses
                    },
                    repositoryId,
                    authenticationToken).Response;
        }

        public SaveFileBindingsResponse SaveFileBindings(string repositoryId, SaveFileBindingsRequest request, string authenticationToken = null)
        {
            // Generic arguments are written out because the identity lambda gives the compiler
            // nothing to infer the projection type from. The caller's whole request is named, and
            // its whole Response is returned.
            return m_client.Create<SaveFileBindingsRequest, SaveFileBindingsRequest, SaveFileBindingsResponse>(
                request,
                rqst => rqst,
                rqst => rqst.Response,
                repositoryId,
                authenticationToken).Response;
        }

        public SaveProjectParticipantsResponse SaveProjectParticipants(string repositoryId, SaveProjectParticipantsRequest request, string authenticationToken = null)
        {
            // Same shape as SaveFileBindings: the caller builds the full request, and all of it
            // and its Response are passed through.
            return m_client.Create<SaveProjectParticipantsRequest, SaveProjectParticipantsRequest, SaveProjectParticipantsResponse>(
                request,
                rqst => rqst,
                rqst => rqst.Response,
                repositoryId,
                authenticationToken).Response;
        }

        public ICollection<Project> GetAllOwnedProjects(string authenticationToken = null)
        {
            // The request has no members to name, so the first lambda projects an empty object.
            // The null repository id is cast to string so the argument has a type like the
            // repository ids in the other calls. Only the Projects collection is returned, not the
            // Response around it.
            return m_client.Create(
                new GetAllOwnedProjectsRequest(),
                rqst => new { },
                rqst => new { rqst.Response.Projects },
                (string)null,
                authenticationToken).Response.Projects;
        }

        public ArchiveResponse Archive(string repositoryId, IEnumerable<Guid> incomingPackageIds, IEnumerable<Guid> outgoingPackageIds, bool unArchive, string authenticationToken = null)
        {
            // Unlike the list methods, neither id sequence is checked for null, and Select throws
            // ArgumentNullException on null. Callers pass empty sequences instead. Each package
            // object carries only its Id, and unArchive selects the direction for all of them
            // together.
            var request = new ArchiveRequest()
            {
                OutgoingPackages = outgoingPackageIds.Select(x => new OutgoingPackage { Id = x }).ToList(),
                IncomingPackages = incomingPackageIds.Select(x => new IncomingPackage { Id = x }).ToList(),
                UnArchive = unArchive
            };

            return m_client.Create(request,
                rqst => new { rqst.OutgoingPackages, rqst.IncomingPackages, rqst.UnArchive },
                rqst => new { rqst.Response.IncomingPackages, rqst.Response.OutgoingPackages },
                repositoryId,
                authenticationToken).Response;
        }
        #endregion
    }
}
