/*
 * Builds outgoing package items that point at a file by its id, placed either in a folder or at
 * the root of a package. The Create methods send the item at once through the inherited Create.
 * The Request methods only build a create message through the shared client. They take no
 * authentication token and set ignoreNullValues.
 */
using BRIRIBEX.Model.Enum;
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;
using WSGSharp;

namespace LantaRo
{
    public class OutgoingPackageItemClass : Class<OutgoingPackageItem>
    {
        public OutgoingPackageItemClass(Client client, string className)
            :base(client, className)
        { }

        /// <summary>
        /// The folder and the file are stubs that carry only an id. The anonymous-type expression
        /// names the four properties passed along with the input.
        /// </summary>
        public OutgoingPackageItem Create(string repositoryId, PackageItemType type, Guid fileId, Guid outgoingPackageFolderId, string externalId = null, string authenticationToken = null)
        {
            return Create(
                repositoryId: repositoryId,
                input: new OutgoingPackageItem { Type = type, Folder = new OutgoingPackageFolder { Id = outgoingPackageFolderId }, File = new File { Id = fileId }, ExternalId = externalId },
                propertyAccessExpression: x => new { x.Type, x.Folder, x.File, x.ExternalId },
                authenticationToken: authenticationToken);
        }

        /// <summary>
        /// At the root there is no folder id, so the folder stub gets Guid.Empty and carries the
        /// package id instead. The expression names Package, reached through Folder, as a fifth
        /// property.
        /// </summary>
        public OutgoingPackageItem CreateInRoot(string repositoryId, PackageItemType type, Guid fileId, Guid outgoingPackageId, string externalId = null, string authenticationToken = null)
        {
            return Create(
                repositoryId: repositoryId,
                input: new OutgoingPackageItem { Type = type, File = new File { Id = fileId }, Folder = new OutgoingPackageFolder { Id = Guid.Empty, Package = new OutgoingPackage { Id = outgoingPackageId } }, ExternalId = externalId },
                propertyAccessExpression: x => new { x.Type, x.Folder, Package = x.Folder.Package, x.File, x.ExternalId },
                authenticationToken: authenticationToken);
        }

        /// <summary>
        /// Uses the same input and property list as Create, but returns the message for the caller
        /// to send.
        /// </summary>
        public ICreateRequestMessage<OutgoingPackageItem> CreateRequest(string repositoryId, PackageItemType type, Guid fileId, Guid outgoingPackageFolderId, string externalId = null)
        {
            return m_client.CreateRequest(
                input: new OutgoingPackageItem { Type = type, Folder = new OutgoingPackageFolder { Id = outgoingPackageFolderId }, File = new File { Id = fileId }, ExternalId = externalId },
                inExpression: x => new { x.Type, x.Folder, x.File, x.ExternalId },
                repositoryId: repositoryId,
                ignoreNullValues: true);
        }
        /// <summary>
        /// Mirrors CreateInRoot: the folder id is Guid.Empty and the package stub carries
        /// packageId.
        /// </summary>
        public ICreateRequestMessage<OutgoingPackageItem> CreateInRootRequest(string repositoryId, PackageItemType type, Guid fileId, Guid packageId, string externalId = null)
        {
            return m_client.CreateRequest(
                input: new OutgoingPackageItem { Type = type, File = new File { Id = fileId }, Folder = new OutgoingPackageFolder { Id = Guid.Empty, Package = new OutgoingPackage { Id = packageId } }, ExternalId = externalId },
                inExpression: x => new { x.Type, x.Folder, Package = x.Folder.Package, x.File, x.ExternalId },
                repositoryId: repositoryId,
                ignoreNullValues: true);
        }
    }
}
