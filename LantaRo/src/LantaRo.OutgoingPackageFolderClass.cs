/*
 * Creates outgoing package folders, either at once through the inherited Create or as a client
 * create request message to be sent later. Both paths build the same folder, giving the owning
 * package and the optional parent as stubs that hold only an Id. Both choose a projection that
 * lists ParentFolder only when a parent id was passed.
 */
using System;
using BRIRIBEX.Model.Enum;
using WSGSharp;

namespace LantaRo
{
    public class OutgoingPackageFolderClass : Class<OutgoingPackageFolder>
    {
        public OutgoingPackageFolderClass(
            Client client,
            string className)
            : base(client, className)
        {
        }

        /// <summary>
        /// Example: with parentFolderId null, ParentFolder stays null and the projection is Name,
        /// Type and Package; with a parent id, the parent stub is set and ParentFolder joins the
        /// projection.
        /// </summary>
        public OutgoingPackageFolder Create(
            string repositoryId,
            string name,
            PackageFolderType type,
            Guid outgoingPackageId,
            Guid? parentFolderId = null,
            string authenticationToken = null)
        {
            var folder = new OutgoingPackageFolder
            {
                Name = name,
                Type = type,
                Package = new OutgoingPackage
                {
                    Id = outgoingPackageId
                },
                ParentFolder = parentFolderId != null
                    ? new OutgoingPackageFolder {Id = parentFolderId.Value}
                    : null
            };

            if (parentFolderId != null)
            {
                return Create(
                    repositoryId,
                    folder,
                    x => new {x.Name, x.Type, x.Package, x.ParentFolder},
                    authenticationToken: authenticationToken);
            }

            return Create(
                repositoryId,
                folder,
                x => new {x.Name, x.Type, x.Package},
                authenticationToken: authenticationToken);
        }

        /// <summary>
        /// Mirrors Create but calls the client directly and takes no authentication token,
        /// returning the request message instead of the created folder.
        /// </summary>
        public ICreateRequestMessage<OutgoingPackageFolder> CreateRequest(
            string repositoryId,
            string name,
            PackageFolderType type,
            Guid outgoingPackageId,
            Guid? parentFolderId = null)
        {
            var folder = new OutgoingPackageFolder
            {
                Name = name,
                Type = type,
                Package = new OutgoingPackage
                {
                    Id = outgoingPackageId
                },
                ParentFolder = parentFolderId != null
                    ? new OutgoingPackageFolder { Id = parentFolderId.Value }
                    : null
            };

            // The projection has to match the folder built above, so the parent branch here must
            // stay in step with the one in Create.
            if (parentFolderId != null)
            {
                return m_client.CreateRequest(
                    folder,
                    x => new {x.Name, x.Type, x.Package, x.ParentFolder},
                    repositoryId: repositoryId);
            }

            return m_client.CreateRequest(
                folder,
                x => new { x.Name, x.Type, x.Package },
                repositoryId: repositoryId);
        }
    }
}
