/*
 * Creates and deletes owner attributes through the client from OwnedClass. Each request names the
 * owner by a stub Owner that carries only an Id. Both Create overloads build the attribute and
 * pass a projection of Owner, Name, DataType and Value to the base Create. Delete and
 * DeleteRequest pass the attribute id as a string together with a stub whose owner id is
 * Guid.Empty.
 */
using System;
using AttributeDataType = BRIRIBEX.Model.Enum.AttributeDataType;


namespace LantaRo
{
    using System;
    using WSGSharp;

    public class OwnerAttributeClass : OwnedClass<OwnerAttribute>
    {
        public OwnerAttributeClass(Client client, string className) : base (client, className)  { }

        /// <summary>
        /// Sets DataType and Value directly from the arguments, so the caller chooses the data type
        /// and supplies the value already as a string.
        /// </summary>
        public OwnerAttribute Create(string repositoryId, string name, AttributeDataType dataType, string value, Guid ownerId, string authenticationToken = null)
        {
            return Create(repositoryId, new OwnerAttribute()
            {
                Owner = new Owner() { Id = ownerId },
                Name = name,
                DataType = dataType,
                Value = value,
            },
            x => new { x.Owner, x.Name, x.DataType, x.Value },
            authenticationToken);
        }

        public OwnerAttribute Create<T>(string repositoryId, string name, T value, Guid ownerId, string authenticationToken = null)
        {
            var oprop = new OwnerAttribute()
            {
                Owner = new Owner() { Id = ownerId },
                Name = name,
            };
            // Unlike the overload above, DataType and Value are not assigned here; they are left
            // to SetValue, and then the same four fields are projected.
            oprop.SetValue(value);
            return Create(repositoryId, oprop, x => new { x.Owner, x.Name, x.DataType, x.Value }, authenticationToken);
        }

        /// <summary>
        /// Runs the delete immediately with the optional token, passing the same trailing true flag
        /// as DeleteRequest.
        /// </summary>
        public override void Delete(string repositoryId, Guid id, string authenticationToken = null)
        {
            m_client.Delete<OwnerAttribute, Guid>(id.ToString(),
                new OwnerAttribute() { Owner = new Owner() { Id = Guid.Empty } }, // OwnerId not used
                x => x.Owner.Id, // Identifies which fields we need here
                repositoryId,
                authenticationToken, true);
        }

        /// <summary>
        /// Builds the same delete as Delete but returns the request message instead of sending it,
        /// and takes no authentication token.
        /// </summary>
        public override IDeleteRequestMessage<OwnerAttribute> DeleteRequest(string repositoryId, Guid id)
        {
            return m_client.DeleteRequest<OwnerAttribute, Guid>(id.ToString(),
                new OwnerAttribute() { Owner = new Owner() { Id = Guid.Empty } }, // OwnerId not used
                x => x.Owner.Id, // Identifies which fields we need here
                repositoryId,
                true);
        }

        protected override void AddOwnerUpdateExpression(Guid id, IExpressionBuilder<OwnerAttribute> exprBuilder)
        {
            // Uses a stub owner with Guid.Empty, the same stub Delete uses, and adds the Owner
            // link to the update expression.
            var dummy = new OwnerAttribute() { Owner = new Owner() { Id = Guid.Empty } };
            exprBuilder.Add<Owner>(dummy, x => x.Owner);
        }
    }
}
