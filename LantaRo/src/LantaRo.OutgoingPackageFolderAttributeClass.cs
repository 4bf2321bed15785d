/*
 * Creates and deletes attributes that belong to an outgoing package folder through the client's
 * create and delete calls. Each attribute refers to its folder by a stub holding only the folder's
 * Guid. Both create overloads pass the inherited Create a projection naming Folder, Name, DataType
 * and Value. Deletion and the owner update both work on the Folder property, using a folder stub
 * whose Id is Guid.Empty.
 */
using System;
using BRIRIBEX.Model.Enum;
using WSGSharp;

namespace LantaRo
{
    public  class OutgoingPackageFolderAttributeClass : OwnedClass<OutgoingPackageFolderAttribute>
    {
        public OutgoingPackageFolderAttributeClass(
            Client client,
            string className)
            : base(client, className)
        {
        }

        /// <summary>
        /// Takes the data type and the value as a ready string, so the caller must keep the two
        /// consistent; the attribute goes to the inherited Create with the four-property
        /// projection.
        /// </summary>
        public OutgoingPackageFolderAttribute Create(
            string repositoryId,
            string name,
            AttributeDataType dataType,
            string value,
            Guid outgoingPackageFolderId,
            string authenticationToken = null)
        {
            return Create(
                repositoryId,
                new OutgoingPackageFolderAttribute
                {
                    Folder = new OutgoingPackageFolder
                    {
                        Id = outgoingPackageFolderId
                    },
                    Name = name,
                    DataType = dataType,
                    Value = value
                },
                x => new { x.Folder, x.Name, x.DataType, x.Value },
                authenticationToken: authenticationToken);
        }

        /// <summary>
        /// Leaves turning a typed value into the attribute's stored form to SetValue, which runs
        /// after only the folder stub and the name have been set.
        /// </summary>
        public OutgoingPackageFolderAttribute Create<T>(
            string repositoryId,
            string name,
            T value,
            Guid outgoingPackageFolderId,
            string authenticationToken = null)
        {
            var outgoingPackageFolderAttribute = new OutgoingPackageFolderAttribute
            {
                Folder = new OutgoingPackageFolder
                {
                    Id = outgoingPackageFolderId
                },
                Name = name
            };
            outgoingPackageFolderAttribute.SetValue(value);
            return Create(
                repositoryId,
                outgoingPackageFolderAttribute,
                x => new { x.Folder, x.Name, x.DataType, x.Value },
                authenticationToken: authenticationToken);
        }

        /// <summary>
        /// Deletes the attribute by its id, which is passed as a string while Guid is given as the
        /// type of the accessed property.
        /// </summary>
        public override void Delete(
            string repositoryId,
            Guid id,
            string authenticationToken = null)
        {
            // The input holds nothing but a folder whose Id is Guid.Empty, and the accessor
            // selects Folder.Id; ignoreNullValues is set, and every other property of the input is
            // left null.
            m_client.Delete<OutgoingPackageFolderAttribute, Guid>(
                id.ToString(),
                input: new OutgoingPackageFolderAttribute
                {
                    Folder = new OutgoingPackageFolder
                    {
                        Id = Guid.Empty
                    }
                },
                propertyAccessExpression: x => x.Folder.Id,
                repositoryId: repositoryId,
                authenticationToken: authenticationToken,
                ignoreNullValues: true);
        }

        /// <summary>
        /// Builds the same delete as Delete but returns it as a request message instead of running
        /// it, and takes no authentication token.
        /// </summary>
        public override WSGSharp.IDeleteRequestMessage<OutgoingPackageFolderAttribute>
            DeleteRequest(
            string repositoryId,
            Guid id)
        {
            return m_client.DeleteRequest<OutgoingPackageFolderAttribute, Guid>(
                id.ToString(),
                input: new OutgoingPackageFolderAttribute
                {
                    Folder = new OutgoingPackageFolder
                    {
                        Id = Guid.Empty
                    }
                },
                propertyAccessExpression: x => x.Folder.Id,
                repositoryId: repositoryId,
                ignoreNullValues: true);
        }

        /// <summary>
        /// Adds an expression on the Folder property to the owner update, with a folder stub whose
        /// Id is Guid.Empty as its value.
        /// </summary>
        protected override void AddOwnerUpdateExpression(
            Guid id,
            IExpressionBuilder<OutgoingPackageFolderAttribute> exprBuilder)
        {
            var x = new OutgoingPackageFolderAttribute
            {
                Folder = new OutgoingPackageFolder
                {
                    Id = Guid.Empty
                }
            };
            exprBuilder.Add(x, _ => _.Folder);
        }
    }
}
