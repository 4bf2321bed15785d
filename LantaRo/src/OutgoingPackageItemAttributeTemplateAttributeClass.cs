/*
 * Creates and deletes template attribute entities through the client, either sending the call at
 * once or returning a request message to send later. Each call builds a throwaway entity chain of
 * attribute, template and outgoing package, so the projection lambda can read the two owner ids as
 * TemplateId and PackageId. Create calls fill those ids from their arguments, while delete and
 * owner-update calls fill both with Guid.Empty.
 */
using System;
using WSGSharp;

namespace LantaRo
{
    public class OutgoingPackageItemAttributeTemplateAttributeClass : OwnedClass<OutgoingPackageItemAttributeTemplateAttribute>
    {
        public OutgoingPackageItemAttributeTemplateAttributeClass(Client client, string className) : base(client, className)
        {

        }

        /// <summary>
        /// The setId argument becomes the template's package id. The projection carries name, data
        /// type, value and both owner ids, and the inherited Create receives them with the token.
        /// </summary>
        public OutgoingPackageItemAttributeTemplateAttribute Create(String repositoryId, String name, BRIRIBEX.Model.Enum.AttributeDataType dataType, String value, Guid templateId, Guid setId, Guid projectId, String authenticationToken = null)
        {
            return Create(repositoryId, new OutgoingPackageItemAttributeTemplateAttribute() { PackageItemAttributeTemplate = new OutgoingPackageItemAttributeTemplate() { Id = templateId, OutgoingPackage = new OutgoingPackage() { Id = setId } }, Name = name, DataType = dataType, Value = value }, x => new { x.Name, x.DataType, x.Value, TemplateId = x.PackageItemAttributeTemplate.Id, PackageId = x.PackageItemAttributeTemplate.OutgoingPackage.Id }, authenticationToken);
        }

        /// <summary>
        /// Unlike Create, this takes no token and passes ignoreNullValues: true. The message is
        /// built and returned here, not sent.
        /// </summary>
        public ICreateRequestMessage<OutgoingPackageItemAttributeTemplateAttribute> CreateRequest(String repositoryId, String name, BRIRIBEX.Model.Enum.AttributeDataType dataType, String value, Guid templateId, Guid outgoingPackageId)
        {
            return m_client.CreateRequest(new OutgoingPackageItemAttributeTemplateAttribute() { PackageItemAttributeTemplate = new OutgoingPackageItemAttributeTemplate() { Id = templateId, OutgoingPackage = new OutgoingPackage() { Id = outgoingPackageId } }, Name = name, DataType = dataType, Value = value }, x => new { x.Name, x.DataType, x.Value, TemplateId = x.PackageItemAttributeTemplate.Id, PackageId = x.PackageItemAttributeTemplate.OutgoingPackage.Id }, repositoryId, ignoreNullValues: true);
        }

        /// <summary>
        /// This overload takes no data type argument. DataType and Value come from SetValue instead
        /// of the caller.
        /// </summary>
        public OutgoingPackageItemAttributeTemplateAttribute Create<T>(String repositoryId, String name, T value, Guid templateId, Guid outgoingPackageId, String authenticationToken = null)
        {
            OutgoingPackageItemAttributeTemplateAttribute itemAttrLod = new OutgoingPackageItemAttributeTemplateAttribute { PackageItemAttributeTemplate = new OutgoingPackageItemAttributeTemplate() { Id = templateId, OutgoingPackage = new OutgoingPackage() { Id = outgoingPackageId } }, Name = name };

            // Must run before Create, because the projection reads DataType and Value from this
            // entity.
            itemAttrLod.SetValue(value);

            return Create(repositoryId, itemAttrLod, x => new { x.Name, x.DataType, x.Value, TemplateId = x.PackageItemAttributeTemplate.Id, PackageId = x.PackageItemAttributeTemplate.OutgoingPackage.Id }, authenticationToken);
        }

        public override void Delete(String repositoryId, Guid id, string authenticationToken = null)
        {
            // The target is named only by its id as a string. Both owner links are set to
            // Guid.Empty, so TemplateId and PackageId project as empty ids, not the real owners.
            base.m_client.Delete(id.ToString(), new OutgoingPackageItemAttributeTemplateAttribute() { PackageItemAttributeTemplate = new OutgoingPackageItemAttributeTemplate() { Id = Guid.Empty, OutgoingPackage = new OutgoingPackage() { Id = Guid.Empty } } }, x => new { TemplateId = x.PackageItemAttributeTemplate.Id, PackageId = x.PackageItemAttributeTemplate.OutgoingPackage.Id }, repositoryId, authenticationToken, ignoreNullValues: true);
        }

        public override IDeleteRequestMessage<OutgoingPackageItemAttributeTemplateAttribute> DeleteRequest(String repositoryId, Guid id)
        {
            // Uses the same Guid.Empty placeholder entity and projection as Delete, returned as a
            // message with no token.
            return base.m_client.DeleteRequest(id.ToString(), new OutgoingPackageItemAttributeTemplateAttribute() { PackageItemAttributeTemplate = new OutgoingPackageItemAttributeTemplate() { Id = Guid.Empty, OutgoingPackage = new OutgoingPackage() { Id = Guid.Empty } } }, x => new { TemplateId = x.PackageItemAttributeTemplate.Id, PackageId = x.PackageItemAttributeTemplate.OutgoingPackage.Id }, repositoryId, ignoreNullValues: true);
        }

        protected override void AddOwnerUpdateExpression(Guid id, IExpressionBuilder<OutgoingPackageItemAttributeTemplateAttribute> exprBuilder)
        {
            // The id argument is not used. The builder receives the same Guid.Empty owner
            // projection that Delete uses.
            exprBuilder.Add(new OutgoingPackageItemAttributeTemplateAttribute() { PackageItemAttributeTemplate = new OutgoingPackageItemAttributeTemplate() { Id = Guid.Empty, OutgoingPackage = new OutgoingPackage() { Id = Guid.Empty } } }, x => new { TemplateId = x.PackageItemAttributeTemplate.Id, PackageId = x.PackageItemAttributeTemplate.OutgoingPackage.Id });
        }
    }
}
