/*
 * Creates and deletes attributes owned by an outgoing package recipient, which is identified only
 * by its id. Both Create overloads build an attribute whose recipient is a stub with that id, and
 * they name the same four properties. Delete, DeleteRequest and the owner update expression all
 * reach the recipient through the PackageRecipient path. For that path they build an attribute
 * whose recipient id is Guid.Empty.
 */
using BRIRIBEX.Model.Enum;
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;
using WSGSharp;

namespace LantaRo
{
    public class OutgoingPackageRecipientAttributeClass : OwnedClass<OutgoingPackageRecipientAttribute>
    {
        public OutgoingPackageRecipientAttributeClass(Client client, string className)
            : base(client, className)
        { }

        /// <summary>
        /// Name, data type and value are taken exactly as given. The recipient stub carries only
        /// outgoingPackageRecipientId.
        /// </summary>
        public OutgoingPackageRecipientAttribute Create(string repositoryId, string name, AttributeDataType dataType, string value, Guid outgoingPackageRecipientId, string authenticationToken = null)
        {
            var recipientAttribute = new OutgoingPackageRecipientAttribute { PackageRecipient = new OutgoingPackageRecipient { Id = outgoingPackageRecipientId }, Name = name, DataType = dataType, Value = value };
            return Create(
                repositoryId: repositoryId,
                input: recipientAttribute,
                authenticationToken: authenticationToken,
                propertyAccessExpression: x => new { x.PackageRecipient, x.Name, x.DataType, x.Value });
        }
        /// <summary>
        /// The initializer sets only the recipient and Name. SetValue(value) runs before the
        /// request, which still names DataType and Value together with the other two properties.
        /// </summary>
        public OutgoingPackageRecipientAttribute Create<T>(string repositoryId, string name, T value, Guid outgoingPackageRecipientId, string authenticationToken = null)
        {
            var recipientAttribute = new OutgoingPackageRecipientAttribute { PackageRecipient = new OutgoingPackageRecipient { Id = outgoingPackageRecipientId }, Name = name };
            recipientAttribute.SetValue(value);
            return Create(
                repositoryId: repositoryId,
                input: recipientAttribute,
                authenticationToken: authenticationToken,
                propertyAccessExpression: x => new { x.PackageRecipient, x.Name, x.DataType, x.Value });
        }

        /// <summary>
        /// The attribute's own id goes in as a string. The input and the expression pass the
        /// PackageRecipient.Id path with Guid.Empty in it.
        /// </summary>
        public override void Delete(string repositoryId, Guid id, string authenticationToken = null)
        {
            m_client.Delete(
                    input: new OutgoingPackageRecipientAttribute { PackageRecipient = new OutgoingPackageRecipient { Id = Guid.Empty } },
                    propertyAccessExpression: (x => x.PackageRecipient.Id),
                    id: id.ToString(),
                    repositoryId: repositoryId,
                    authenticationToken: authenticationToken,
                    ignoreNullValues: true);
        }
        /// <summary>
        /// Builds the same delete as Delete, but returns the message unsent and takes no token.
        /// </summary>
        public override IDeleteRequestMessage<OutgoingPackageRecipientAttribute> DeleteRequest(string repositoryId, Guid id)
        {
            return m_client.DeleteRequest(
                    input: new OutgoingPackageRecipientAttribute { PackageRecipient = new OutgoingPackageRecipient { Id = Guid.Empty } },
                    propertyAccessExpression: (x => x.PackageRecipient.Id),
                    id: id.ToString(),
                    repositoryId: repositoryId,
                    ignoreNullValues: true);
        }

        /// <summary>
        /// Names PackageRecipient as the owner property in the update expression, using an
        /// attribute whose recipient id is Guid.Empty.
        /// </summary>
        protected override void AddOwnerUpdateExpression(Guid id, IExpressionBuilder<OutgoingPackageRecipientAttribute> exprBuilder)
        {
            var dummy = new OutgoingPackageRecipientAttribute { PackageRecipient = new OutgoingPackageRecipient { Id = Guid.Empty } };
            exprBuilder.Add(dummy, x => x.PackageRecipient);
        }
    }
}
