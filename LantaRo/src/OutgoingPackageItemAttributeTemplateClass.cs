/*
 * Creates and deletes item attribute templates under an outgoing package through the client,
 * either sending at once or returning a request message. The package link is a stub
 * OutgoingPackage that holds only an id, which the projection exposes as OutgoingPackageId. There
 * is one owner level here, where the attribute class has two.
 */
using System;
using WSGSharp;

namespace LantaRo
{
    public class OutgoingPackageItemAttributeTemplateClass : OwnedClass<OutgoingPackageItemAttributeTemplate>
    {
        public OutgoingPackageItemAttributeTemplateClass(Client client, String className)
            : base(client, className)
        {

        }

        /// <summary>
        /// Projects name, data type and package id from the stub entity and passes them to the
        /// inherited Create along with the token.
        /// </summary>
        public OutgoingPackageItemAttributeTemplate Create(String repositoryId, String name, BRIRIBEX.Model.Enum.AttributeDataType dataType, Guid outgoingPackageId, String authenticationToken = null)
        {
            return Create(repositoryId, new OutgoingPackageItemAttributeTemplate() { Name = name, DataType = dataType, OutgoingPackage = new OutgoingPackage() { Id = outgoingPackageId } }, x => new { x.Name, x.DataType, OutgoingPackageId = x.OutgoingPackage.Id }, authenticationToken);
        }

        /// <summary>
        /// Takes no authentication token, unlike Create.
        /// </summary>
        public ICreateRequestMessage<OutgoingPackageItemAttributeTemplate> CreateRequest(String repositoryId, String name, BRIRIBEX.Model.Enum.AttributeDataType dataType, Guid outgoingPackageId)
        {
            // Builds the same create call as a message without sending it; null values are not
            // sent.
            return m_client.CreateRequest(new OutgoingPackageItemAttributeTemplate() { Name = name, DataType = dataType, OutgoingPackage = new OutgoingPackage() { Id = outgoingPackageId } }, x => new { x.Name, x.DataType, OutgoingPackageId = x.OutgoingPackage.Id }, repositoryId, ignoreNullValues: true);
        }

        public override void Delete(String repositoryId, Guid id, string authenticationToken = null)
        {
            // The package id is set to Guid.Empty, so OutgoingPackageId projects as an empty id.
            // The entity to delete is named only by its id as a string.
            m_client.Delete(id.ToString(), new OutgoingPackageItemAttributeTemplate() { OutgoingPackage = new OutgoingPackage() { Id = Guid.Empty } }, x => new { OutgoingPackageId = x.OutgoingPackage.Id }, repositoryId, authenticationToken, ignoreNullValues: true);
        }

        public override IDeleteRequestMessage<OutgoingPackageItemAttributeTemplate> DeleteRequest(String repositoryId, Guid id)
        {
            return m_client.DeleteRequest(id.ToString(), new OutgoingPackageItemAttributeTemplate() { OutgoingPackage = new OutgoingPackage() { Id = Guid.Empty } }, x => new { OutgoingPackageId = x.OutgoingPackage.Id }, repositoryId, ignoreNullValues: true);
        }

        /// <summary>
        /// The id argument is not used. The builder gets the same Guid.Empty package projection
        /// that Delete uses.
        /// </summary>
        protected override void AddOwnerUpdateExpression(Guid id, IExpressionBuilder<OutgoingPackageItemAttributeTemplate> exprBuilder)
        {
            exprBuilder.Add(new OutgoingPackageItemAttributeTemplate() { OutgoingPackage = new OutgoingPackage() { Id = Guid.Empty } }, x => new { OutgoingPackageId = x.OutgoingPackage.Id });
        }
    }
}
