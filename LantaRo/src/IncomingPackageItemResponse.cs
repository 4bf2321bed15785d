/*
 * Models a recipient's response to one incoming package item, linked to the item, the chosen
 * possible response, the recipient, attached files and additional reviews. A response file is
 * created by pointing a new IncomingPackageItemResponseFile at an existing response and file
 * through their IDs. IncomingPackageItemResponseClass offers get and update operations.
 */
using System;
using WSGSharp;

namespace LantaRo
{
    public class IncomingPackageItemResponse : PackageItemResponse
    {
        [RelatedClass("IPItem_IPItemResps", "IPItem", Direction.Backward, false)]
        public IncomingPackageItem PackageItem { get; set; }
        /// <summary>
        /// The possible response that was chosen, the Backward end of IPResp_IPItemResps.
        /// </summary>
        [RelatedClass("IPResp_IPItemResps", "IPResp", Direction.Backward, false)]
        public IncomingPackagePossibleItemResponse ResponseType { get; set; }
        [RelatedClass("IPRecip_IPItemResps", "IPRecip", Direction.Backward, false)]
        public IncomingPackageRecipient Recipient { get; set; }

        [RelatedClass("IPItemResp_IPItemRespFiles", "IPItemRespFile", Direction.Forward, false)]
        public IncomingPackageItemResponseFile[] Files { get; set; }

        [RelatedClass("IPItemResp_IPItemRespAdvsResps", "IPItemRespAdvsResp", Direction.Forward, false)]
        public IncomingPackageItemResponseAdditionalReview[] AdditionalReviews { get; set; }

        /// <summary>
        /// Nullable, so a response may carry no due date.
        /// </summary>
        public DateTime? DueDate { get; set; }
    }

    public class IncomingPackageItemResponseClass : GetUpdateClass<IncomingPackageItemResponse>
    {
        public IncomingPackageItemResponseClass(Client client, string className) : base(client, className) { }
    }

    /// <summary>
    /// Joins a response to a stored File, with an optional ExternalId.
    /// </summary>
    public class IncomingPackageItemResponseFile : BtsEntity
    {
        public string Name { get; set; }
        
        public string ExternalId { get; set; }

        [RelatedClass("IPItemResp_IPItemRespFiles", "IPItemResp", Direction.Backward, false)]
        public IncomingPackageItemResponse Response { get; set; }

        [RelatedClass("File_IPItemRespFile", "File", Direction.Backward, false)]
        public File File { get; set; }
    }

    public class IncomingPackageItemResponseFileClass : CreateGetDeleteClass<IncomingPackageItemResponseFile>
    {
        public IncomingPackageItemResponseFileClass(Client client, string className) : base(client, className) { }

        /// <summary>
        /// Builds a stub entity whose Response and File carry only their IDs, and the lambda lists
        /// Response, File and ExternalId as the properties to send. The authentication token is
        /// passed on to the base Create, whose created entity is returned.
        /// </summary>
        public IncomingPackageItemResponseFile Create
            (
                string repositoryId,
                Guid incomingPackageResponseId,
                Guid fileId,
                string externalId = null,
                string authenticationToken = null
            )
        {
            return Create(repositoryId,
                new IncomingPackageItemResponseFile
                {
                    Response = new IncomingPackageItemResponse { Id = incomingPackageResponseId },
                    File = new File { Id = fileId },
                    ExternalId = externalId
                },
                x =>
                new
                {
                    x.Response,
                    x.File,
                    x.ExternalId
                },
                authenticationToken: authenticationToken);
        }

        /// <summary>
        /// Builds the same stub and property list as Create, but returns an ICreateRequestMessage
        /// from the base CreateRequest instead of the created entity, and takes no authentication
        /// token.
        /// </summary>
        public ICreateRequestMessage<IncomingPackageItemResponseFile> CreateRequest
            (
                string repositoryId,
                Guid incomingPackageResponseId,
                Guid fileId,
                string externalId = null
            )
        {
            return CreateRequest(repositoryId,
                new IncomingPackageItemResponseFile
                {
                    Response = new IncomingPackageItemResponse { Id = incomingPackageResponseId },
                    File = new File { Id = fileId },
                    ExternalId = externalId
                },
                x =>
                new
                {
                    x.Response,
                    x.File,
                    x.ExternalId
                });
        }
    }
}
