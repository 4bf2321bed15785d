/*
 * Creates and deletes attribute values attached to an outgoing package item, each tied to an
 * attribute template. Every create path builds an instance that references the template and the
 * item by id only. It then either sends that instance through the base Create or returns an unsent
 * message from the client; the generic overloads route the value through SetValue first. Delete,
 * DeleteRequest and the owner-update hook all describe the owning OutgoingPackageItem through a
 * property expression on a fresh instance rather than on stored state.
 */
using System;
using System.Linq.Expressions;
using WSGSharp;

namespace LantaRo {

    /// <summary>
    /// Derives from OwnedClass; the overrides below supply the owner property, OutgoingPackageItem,
    /// for delete and for owner updates.
    /// </summary>
    public class OutgoingPackageItemAttributeClass : OwnedClass<OutgoingPackageItemAttribute> {

        public OutgoingPackageItemAttributeClass(Client client, string className) : base (client, className) {
            
        }

        public OutgoingPackageItemAttribute Create(string repositoryId, string value, Guid packageItemAttributeTemplateId,
            Guid packageItemId, string authenticationToken = null) {

            // Template and item are bare instances carrying only their ids, and Value is assigned
            // directly as a string.
            OutgoingPackageItemAttribute instance = new OutgoingPackageItemAttribute() {
                PackageItemAttributeTemplate = new OutgoingPackageItemAttributeTemplate() {
                    Id = packageItemAttributeTemplateId
                },
                OutgoingPackageItem = new OutgoingPackageItem(){
                    Id = packageItemId
                },
                Value = value
            };

            // The template, the value and the owning item are the properties sent.
            return Create(repositoryId: repositoryId, input: instance,
                propertyAccessExpression: x => new {
                    x.PackageItemAttributeTemplate,
                    x.Value,
                    x.OutgoingPackageItem
                }, authenticationToken: authenticationToken);
        }

        public ICreateRequestMessage<OutgoingPackageItemAttribute> CreateRequest(string repositoryId, string value, Guid packageItemAttributeTemplateId,
            Guid packageItemId) {

            OutgoingPackageItemAttribute instance = new OutgoingPackageItemAttribute() {
                PackageItemAttributeTemplate = new OutgoingPackageItemAttributeTemplate() {
                    Id = packageItemAttributeTemplateId
                },
                OutgoingPackageItem = new OutgoingPackageItem(){
                    Id = packageItemId
                },
                Value = value
            };

            // Builds the create message without sending it, so it can be batched; it carries the
            // same properties as the direct create.
            return m_client.CreateRequest(input: instance,
                inExpression: x => new {
                    x.PackageItemAttributeTemplate,
                    x.Value,
                    x.OutgoingPackageItem
                }, repositoryId: repositoryId);
        }

        /// <summary>
        /// Generic overload: the value goes through SetValue rather than being assigned, so
        /// non-string values get converted before Value is sent.
        /// </summary>
        public OutgoingPackageItemAttribute Create<T> (string repositoryId, T value, Guid packageItemAttributeTemplateId,
            Guid packageItemId, string authenticationToken = null) {

            OutgoingPackageItemAttribute instance = new OutgoingPackageItemAttribute() {
                PackageItemAttributeTemplate = new OutgoingPackageItemAttributeTemplate() {
                    Id = packageItemAttributeTemplateId
                },
                OutgoingPackageItem = new OutgoingPackageItem(){
                    Id = packageItemId
                }
            };
            // Must run after the instance is built and before the expression reads Value, or the
            // request would carry an empty value.
            instance.SetValue<T>(value);

            return Create(repositoryId: repositoryId, input: instance,
                propertyAccessExpression: x => new {
                    x.PackageItemAttributeTemplate,
                    x.Value,
                    x.OutgoingPackageItem
                }, authenticationToken: authenticationToken);
        }

        /// <summary>
        /// Generic counterpart of CreateRequest: it builds the same unsent message, with the value
        /// converted through SetValue as in Create&lt;T&gt;.
        /// </summary>
        public ICreateRequestMessage<OutgoingPackageItemAttribute> CreateRequest<T> (string repositoryId, T value, Guid packageItemAttributeTemplateId,
            Guid packageItemId) {

            OutgoingPackageItemAttribute instance = new OutgoingPackageItemAttribute() {
                PackageItemAttributeTemplate = new OutgoingPackageItemAttributeTemplate() {
                    Id = packageItemAttributeTemplateId
                },
                OutgoingPackageItem = new OutgoingPackageItem(){
                    Id = packageItemId
                }
            };
            // Called after the initializer because SetValue is a method on the instance, not a
            // property the object initializer can set.
            instance.SetValue<T>(value);

            return m_client.CreateRequest(input: instance,
                inExpression: x => new {
                    x.PackageItemAttributeTemplate,
                    x.Value,
                    x.OutgoingPackageItem
                }, repositoryId: repositoryId);
        }

        /// <summary>
        /// Bypasses the base Delete and calls the client with the attribute type and Guid as type
        /// arguments; the id is sent in its string form.
        /// </summary>
        public override void Delete(string repositoryId, Guid id, string authenticationToken = null) {
            // The input exists to give the expression x => x.OutgoingPackageItem.Id something to
            // read, so the delete names the owner's Id property alongside the attribute id.
            m_client.Delete<OutgoingPackageItemAttribute, Guid>(id: id.ToString(), input: new OutgoingPackageItemAttribute() {
                OutgoingPackageItem = new OutgoingPackageItem(){
                    Id = Guid.Empty
                },
            }, propertyAccessExpression: x => x.OutgoingPackageItem.Id, repositoryId: repositoryId,
                authenticationToken: authenticationToken); 
        }

        /// <summary>
        /// Unsent form of Delete that builds the same input and expression, so a change to one
        /// should be mirrored in the other.
        /// </summary>
        public override IDeleteRequestMessage<OutgoingPackageItemAttribute> DeleteRequest(string repositoryId, Guid id) {
            return m_client.DeleteRequest<OutgoingPackageItemAttribute, Guid>(id: id.ToString(), input: new OutgoingPackageItemAttribute() {
                OutgoingPackageItem = new OutgoingPackageItem(){
                    Id = Guid.Empty
                },
            }, propertyAccessExpression: x => x.OutgoingPackageItem.Id, repositoryId: repositoryId); 
             
        }

        /// <summary>
        /// Adds the OutgoingPackageItem property to the owner-update expression, using a throwaway
        /// instance so the builder has a typed value to read the property from.
        /// </summary>
        protected override void AddOwnerUpdateExpression(Guid id, IExpressionBuilder<OutgoingPackageItemAttribute> exprBuilder) {
            OutgoingPackageItemAttribute i = new OutgoingPackageItemAttribute() {
                OutgoingPackageItem = new OutgoingPackageItem(){
                    Id = Guid.Empty
                },
            };
            exprBuilder.Add<OutgoingPackageItem>(input: i, propertyAccessExpression: x => x.OutgoingPackageItem);
        }
    }
}
