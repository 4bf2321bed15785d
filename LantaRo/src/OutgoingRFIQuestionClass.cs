/*
 * Creates outgoing RFI questions in one of two ways. Create sends the new question through the
 * base Create with an optional token. CreateRequest instead returns an ICreateRequestMessage for
 * the caller to use. Both build the same entity, with the parent RFI referenced by an OutgoingRFI
 * stub holding only its Id. Both pass a selector naming the five properties they set.
 */
using System;
using System.Linq.Expressions;
using WSGSharp;
using BRIRIBEX.Model.Enum;
using Bentley.Bts.ServiceProvider._1v0.OperationsModel;

namespace LantaRo
{
    public class OutgoingRFIQuestionClass : Class<OutgoingRFIQuestion>
    {
        public OutgoingRFIQuestionClass(Client client, string className) : base(client, className) { }

        /// <summary>
        /// Create the specified rfiId, text, priority and foundBy.
        /// </summary>
        /// <returns>The create.</returns>
        /// <param name="repositoryId">Repository identifier.</param>
        /// <param name="rfiId">RFI ID.</param>
        /// <param name="text">Text.</param>
        /// <param name="priority">Priority.</param>
        /// <param name="foundBy">Found by.</param>
        /// <param name="foundDate">Optional found date.</param>
        /// <param name="authenticationToken">Authentication token.</param>
        public OutgoingRFIQuestion Create(string repositoryId, Guid rfiId, string text, PackageQuestionPriority priority,
                                          string foundBy = null, DateTime? foundDate = null, string authenticationToken = null)
        {
            // Only the Guid is set on the RFI stub, so its other members keep their defaults.
            // foundBy and foundDate stay null when omitted.
            var createObject = new OutgoingRFIQuestion { Text = text, RFI = new OutgoingRFI { Id = rfiId }, Priority = priority, FoundBy = foundBy, FoundDate = foundDate };
            return this.Create (
                repositoryId, 
                createObject, 
                x => new { x.Text, x.RFI, x.Priority, x.FoundBy, x.FoundDate },
                authenticationToken);
        }

        public ICreateRequestMessage<OutgoingRFIQuestion> CreateRequest(string repositoryId, Guid rfiId, string text, PackageQuestionPriority priority,
                                                                        string foundBy = null, DateTime? foundDate = null)
        {
            // Same object and selector as Create, so keep the two in step when adding a property.
            // Unlike Create, this takes no authentication token.
            var createObject = new OutgoingRFIQuestion { Text = text, RFI = new OutgoingRFI { Id = rfiId }, Priority = priority, FoundBy = foundBy, FoundDate = foundDate };
            return m_client.CreateRequest(
                createObject, 
                x => new { x.Text, x.RFI, x.Priority, x.FoundBy, x.FoundDate },
                repositoryId,
                true);
        }
    }
}
