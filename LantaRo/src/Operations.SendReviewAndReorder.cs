/*
 * Wraps package workflow actions as calls on m_client: recalling, rejecting, review, question
 * answers, sending item responses and reordering purposes. Most calls pass a request object plus
 * lambdas that pick which request fields go out and which response fields come back. Sending
 * responses exists both as one blocking call and as a pair: SendResponsesStart returns a process
 * id that SendResponsesEnd polls until the operation completes. The Reorder overloads give
 * entities placeholder nested objects with Guid.Empty ids before sending, because their field
 * selectors reach into those nested objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRIRIBEX.Model.Enum;
using WSGSharp;

namespace LantaRo
{
    public partial class Operations
    {
        #region Package
        public RecallResponse Recall(string repositoryId, Guid packageId, string comment, string authenticationToken = null)
        {
            // Only the package id and comment are sent, and only Recaller and RecallDate are
            // requested back, so other members of the returned Response may be left unset.
            return m_client.Create(
                    new RecallRequest { Package = new OutgoingPackage { Id = packageId }, Comment = comment },
                    x => new { x.Package, x.Comment },
                    x => new { x.Response.Recaller, x.Response.RecallDate },
                    repositoryId,
                    authenticationToken).Response;
        }
        /// <summary>
        /// Rejects package by id
        /// </summary>
        public void Reject(string repositoryId, Guid packageId, string comment, string authenticationToken = null)
        {
            // Unlike Recall, no response selector is passed and nothing is returned.
            m_client.Create(
                new RejectRequest { Package = new IncomingPackage { Id = packageId }, Comment = comment },
                x => new { x.Package, x.Comment },
                repositoryId, authenticationToken);
        }
        #endregion

        #region PackageReview
        public void RejectReview(string repositoryId, Guid id, string comment, string authenticationToken = null)
        {
            // The operation object is sent whole, with no selectors choosing fields.
            m_client.Create(new RejectReviewOperation(
            ) { PackageId = id, Comment = comment }, repositoryId, authenticationToken);
        }

        public void SendForReview(string repositoryId, Guid id, Guid participantId, string comment, string authenticationToken = null)
        {
            // The participant id says who the package goes to for review; the comment travels with
            // it.
            m_client.Create(new SendForReviewOperation()
            {
                PackageId = id,
                ProjectParticipantId = participantId,
                Comment = comment
            }, repositoryId, authenticationToken);
        } 
        #endregion

        #region PackageQuestionAnswer
        /// <summary>
        /// Sends an answer to a question for a package
        /// </summary>
        /// <param name="questionRecipientAnswerId">The answer to send</param>
        public void SendQuestionAnswer(string repositoryId, Guid questionRecipientAnswerId, string authenticationToken = null)
        {
            // The generic arguments are given explicitly: the operation type, the type of the
            // selected outgoing field, and Guid for the second selector, which picks the answer's
            // id.
            m_client.Create<SendQuestionAnswerOperation, IncomingRfiQuestionRecipientAnswer, Guid>(
                new SendQuestionAnswerOperation
                {
                    IncomingRFIQuestionRecipientAnswer = new IncomingRfiQuestionRecipientAnswer
                    {
                        Id = questionRecipientAnswerId
                    }
                }, x => x.IncomingRFIQuestionRecipientAnswer, x => x.IncomingRFIQuestionRecipientAnswer.Id, repositoryId, authenticationToken);
        }
        /// <summary>
        /// Sends an answer reaction to repository
        /// </summary>
        public void SendQuestionAnswerReaction(
            string repositoryId, Guid questionAnswerId, PackageQuestionAnswerReactionType reactionType, string reactionText = null,
            string authenticationToken = null)
        {
            // A null reactionText is passed through unchanged, since the selector always includes
            // ReactionText.
            m_client.Create(new SendQuestionAnswerReactionOperation
            {
                OutgoingRFIQuestionAnswer = new OutgoingRFIQuestionAnswer { Id = questionAnswerId },
                ReactionType = reactionType,
                ReactionText = reactionText
            }, x => new { x.OutgoingRFIQuestionAnswer, x.ReactionType, x.ReactionText }, x => x.OutgoingRFIQuestionAnswer.Id, repositoryId, authenticationToken); 
        }
        #endregion

        #region PackageResponses
        public IEnumerable<IncomingPackageItemResponse> SendResponses(string repositoryId, Guid packageId, IEnumerable<Guid> responseIds = null, string authenticationToken = null)
        {
            // A null responseIds leaves Responses null, while a list such as two ids becomes two
            // IncomingPackageItemResponse objects carrying only an Id. The result is the Responses
            // collection from the returned Response.
            return m_client.Create(
                new SendResponsesOperation
                {
                    IncomingPackage = new IncomingPackage( ) { Id = packageId },
                    Responses = responseIds == null ? null : (ICollection<IncomingPackageItemResponse>)responseIds.Select( x => new IncomingPackageItemResponse { Id = x }).ToList( )
                }, x => new { x.IncomingPackage, x.Responses }, x=> 
                    new { x.Response, x.Response.Responses }, repositoryId, authenticationToken ).Response.Responses;
        }
        public Guid SendResponsesStart(string repositoryId, Guid packageId, IEnumerable<Guid> responseIds = null, string authenticationToken = null)
        {
            // Builds the same request as SendResponses but returns a process id instead of the
            // result. Pass that id to SendResponsesEnd.
            return m_client.StartOperationAsynchronously(
                new SendResponsesOperation
                  {
                      IncomingPackage = new IncomingPackage { Id = packageId },
                      Responses = responseIds == null ? null : (ICollection<IncomingPackageItemResponse>)responseIds.Select(x => new IncomingPackageItemResponse { Id = x }).ToList()
                  },
                  x => new { x.IncomingPackage, x.Responses }, repositoryId, authenticationToken);
        }

        public bool SendResponsesEnd(Guid processId, out IEnumerable<IncomingPackageItemResponse> response, string authenticationToken = null)
        {
            // Clearing the out value first means a false return always leaves response null.
            response = null;
            var asynchronousOperationResponse = m_client.GetAsynchronousOperationResponse<SendResponsesOperation, ICollection<IncomingPackageItemResponse>>(
                processId,
                x => x.Response.Responses,
                authenticationToken);
            // While the operation is still running, return false so the caller can poll again with
            // the same processId.
            if (!asynchronousOperationResponse.Completed)
            {
                return false;
            }
            // The result is read from the completed OperationRequest, not from the selector
            // result.
            response = asynchronousOperationResponse.OperationRequest.Response.Responses;
            return true;
        }
        #endregion

        #region Ordering
        public IEnumerable<Guid> ReorderProjectPurposeResponses( string repositoryId, IEnumerable<Guid> entities, string authenticationToken = null)
        {
            // Each id is wrapped in a response whose Purpose and Project carry Guid.Empty ids.
            // Only the ids of the returned responses are handed back, in the order the server
            // returns them.
            return Reorder( repositoryId, entities.Select( x => new ProjectPurposeResponse { Id = x, Purpose = new ProjectPurpose( ) { Id = Guid.Empty, Project = new Project( ) { Id = Guid.Empty } } } ), authenticationToken ).Select( x => x.Id );
        }
        public IEnumerable<ProjectPurposeResponse> Reorder( string repositoryId, IEnumerable<ProjectPurposeResponse> entities, string authenticationToken = null)
        {
            // Entities lacking a Purpose get a placeholder so the selector below can read
            // Purpose.Id and Purpose.Project.Id. Entities that already have a Purpose are left as
            // they are.
            foreach ( var entity in entities.Where( entity => entity.Purpose == null ) )
            {
                entity.Purpose = new ProjectPurpose( ) { Id = Guid.Empty, Project = new Project( ) { Id = Guid.Empty } };
            }
            // The selector sends only the ids of each entity, its purpose and its project, in the
            // order the entities are enumerated.
            return this.m_client.Create(
                    new SetPackagePurposeResponsesOrderRequest() { PackagePurposeResponses = entities }, x => x.PackagePurposeResponses.Select( s => new { s.Id, Purpose = new { s.Purpose.Id, Project = new { s.Purpose.Project.Id } } } ), x=> x.Response.PackagePurposeResponses,
                         repositoryId,
                         authenticationToken ).Response.PackagePurposeResponses;
        }

        public IEnumerable<Guid> ReorderProjectPurposes( string repositoryId, IEnumerable<Guid> entities, string authenticationToken = null )
        {
            // Each id becomes a ProjectPurpose with a placeholder Project whose id is Guid.Empty,
            // and only the returned ids are passed back.
            return Reorder(repositoryId, entities.Select(x => new ProjectPurpose { Id = x, Project = new Project { Id = Guid.Empty } }), authenticationToken ).Select( x => x.Id );
        }
        public IEnumerable<ProjectPurpose> Reorder( string repositoryId, IEnumerable<ProjectPurpose> entities, string authenticationToken = null)
        {
            // A placeholder Project is needed because the selector below reads Project.Id for
            // every entity.
            foreach ( var entity in entities.Where( entity => entity.Project == null ) )
            {
                entity.Project = new Project( ) { Id = Guid.Empty };
            }
            return this.m_client.Create(
                    new SetPackagePurposeTemplatesOrderRequest() { PackagePurposeTemplates = entities }, x => x.PackagePurposeTemplates.Select( s => new { s.Id, Project = new { s.Project.Id } } ), x=> x.Response.PackagePurposeTemplates,
                         repositoryId,
                         authenticationToken ).Response.PackagePurposeTemplates;
        }
        #endregion
    }
}
