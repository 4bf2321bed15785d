using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WSGSharp;
using Bts = BRIRIBEX.Model.Enum;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace LantaRo
{
    public partial class Operations {
        
        /// <summary>Respond to an issue task</summary>
        /// <param name="repositoryId">Repository Id</param>
        /// <param name="packageId">An unique identifier for the package</param>
        /// <param name="taskId">An unique identifier for the task</param>
        /// <param name="success">Boolean flag to indicate whether uploading a file successfully</param>
        /// <param name="blobUri">URI for the external file</param>
        /// <param name="authenticationToken">Authentication token.</param>
        /// <returns>Tasks of the issue.</returns>
        public ICollection<TaskInformation> RespondIssueTask(string repositoryId , Guid packageId , Bts.IssueTaskType taskType , Guid taskId , bool success , bool notifyIssuer , string blobUri = null , string authenticationToken = null )
        {
            var request = new IssueRequest { PackageId =packageId , RequestType =Bts.IssueRequestType.TaskResponse , TaskId =taskId , Success =success , NotifyIssuer =notifyIssuer, BlobUri =blobUri};
            // Only the properties named in the first projection are sent, so a field set on the
            // request but left out of that list is not transmitted. The second projection selects
            // the response and its task list, which is what gets returned.
            var result = m_client.Create( request , x => new {x.PackageId , x.RequestType , x.TaskId , x.Success , x.BlobUri , x.NotifyIssuer} , x => new { x.Response , x.Response.Tasks}, repositoryId, authenticationToken, true );
            return result.Response.Tasks;
        }
        
        /// <summary>Check the status of the issuing</summary>
        /// <param name="repositoryId">Repository Id</param>
        /// <param name="packageId">An unique identifier for the package</param>
        /// <param name="authenticationToken">Authentication token.</param>
        /// <returns>Tasks of the issue.</returns>
        public ICollection<TaskInformation> CheckIssuingStatus( string repositoryId , Guid packageId , string authenticationToken = null )
        {
            var request = new IssueRequest { PackageId =packageId , RequestType =Bts.IssueRequestType.CheckStatus };
            // Only the package id and request type are sent. The service reads the state of the
            // package's tasks and returns them, so the same package can be checked repeatedly.
            var result = m_client.Create( request , x => new {x.PackageId , x.RequestType} , x => new { x.Response , x.Response.Tasks}, repositoryId, authenticationToken, true );
            return result.Response.Tasks;
        }

        /// <summary>Upload succeeded external files</summary>
        /// <param name="repositoryId">Repository Id</param>
        /// <param name="packageId">An unique identifier for the package</param>
        /// <param name="packageItemIdToNewFileId">File mappings</param>
        /// <param name="authenticationToken">Authentication token.</param>
        public void ProcessExternalFiles( string repositoryId , Guid packageId , ICollection<ExternalFileMapping> packageItemIdToNewFileId , string authenticationToken = null )
        {
            // The mappings are copied into an array when the request is built, so later changes to
            // the caller's collection do not affect what is sent. A null collection throws here,
            // before any call is made.
            var request = new ProcessExternalFilesOperation { Package =new OutgoingPackage { Id =packageId } , NewFileIds =packageItemIdToNewFileId.ToArray()};
            // No response projection is given, so nothing from the service is read back. Failures
            // surface only as exceptions from the client.
            m_client.Create( request , x => new {x.Package.Id , x.NewFileIds} , repositoryId, authenticationToken, true );
        }
        
        
        /// <summary>Accept project links invitation</summary>
        /// <param name="inviterBentleyConnectKey">Inviter Bentley Connect Key</param>
        /// <param name="invitationId">Invitation Id</param>
        /// <param name="linkingProjectBentleyConnectKeys">Linking project Bentley Connect Keys</param>
        /// <param name="authenticationToken">Authentication token.</param>
        /// <returns>Created project links.</returns>
        public IList<ProjectLink> AcceptLinkProjectsInvitation( string inviterBentleyConnectKey , Guid invitationId , IList<string> linkingProjectBentleyConnectKeys , string authenticationToken = null )
        {
            // Each key becomes one project entry in the order given, so duplicate keys are sent as
            // duplicate entries. An empty list sends an acceptance with no projects.
            var request = new LinkProjectsInvitationRespondRequest 
            { 
                BentleyConnectKey =inviterBentleyConnectKey
                , InvitationId =invitationId
                , ResponseType =Bts.InvitationResponseType.Accept
                , Projects =linkingProjectBentleyConnectKeys.Select( x => new LinkProjectsInvitationRespondRequest.ProjectInfo(){BentleyConnectKey=x}).ToList()
            };
            // The repository id is passed as null because an invitation response is addressed by
            // the inviter's key and the invitation id, not by a repository.
            var result = m_client.Create( request , x => new {x.BentleyConnectKey , x.InvitationId , x.ResponseType , x.Projects} , x => new { x.Response , x.Response.ProjectLinks} , null, authenticationToken, true );
            return result.Response.ProjectLinks;
        }
        
        /// <summary>Accept project links invitation</summary>
        /// <param name="inviterBentleyConnectKey">Inviter Bentley Connect Key</param>
        /// <param name="invitationId">Invitation Id</param>
        /// <param name="linkingProjectBentleyConnectKey">Linking project Bentley Connect Key</param>
        /// <param name="authenticationToken">Authentication token.</param>
        /// <returns>First created project link, or null if there is none.</returns>
        public ProjectLink AcceptLinkProjectsInvitation( string inviterBentleyConnectKey , Guid invitationId , string linkingProjectBentleyConnectKey , string authenticationToken = null )
        {
            // The single key is wrapped in a one-element list, so this sends the same request as
            // the list overload with one key.
            var request = new LinkProjectsInvitationRespondRequest 
            { 
                BentleyConnectKey =inviterBentleyConnectKey
                , InvitationId =invitationId
                , ResponseType =Bts.InvitationResponseType.Accept
                , Projects =new LinkProjectsInvitationRespondRequest.ProjectInfo[]{new LinkProjectsInvitationRespondRequest.ProjectInfo(){BentleyConnectKey=linkingProjectBentleyConnectKey}}.ToList()
            };
            var result = m_client.Create( request , x => new {x.BentleyConnectKey , x.InvitationId , x.ResponseType , x.Projects} , x => new { x.Response , x.Response.ProjectLinks} , null, authenticationToken, true );
            // FirstOrDefault returns null when the service creates no link, so callers must handle
            // a null result instead of an exception.
            return result.Response.ProjectLinks.FirstOrDefault();
        }
        
        /// <summary>Reject project links invitation</summary>
        /// <param name="inviterBentleyConnectKey">Inviter Bentley Connect Key</param>
        /// <param name="invitationId">Invitation Id</param>
        /// <param name="authenticationToken">Authentication token.</param>
        public void RejectLinkProjectsInvitation( string inviterBentleyConnectKey , Guid invitationId , string authenticationToken = null )
        {
            // Projects is left unset because a rejection names no linking projects.
            var request = new LinkProjectsInvitationRespondRequest 
            { 
                BentleyConnectKey =inviterBentleyConnectKey
                , InvitationId =invitationId
                , ResponseType =Bts.InvitationResponseType.Reject
            };
            // No response fields beyond the response itself are selected, because a rejection
            // creates no project links and the result is not used.
            var result = m_client.Create( request , x => new {x.BentleyConnectKey , x.InvitationId , x.ResponseType} , x => new { x.Response} , null, authenticationToken, true );
        }
    }
}
