using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq.Expressions;

using WSGSharp;
using LantaRo.Objects;

namespace LantaRo
{
    /// <summary>
    /// An OutgoingPackageItemResponse is a wrapper for the Response, specifying which OutgoingPackageItem it responds to, 
    /// which OutgoingPackageRecipient responsed, and which OutgoingPackagePossibleItemResponse (what type the response is - e.g. "Closed" or "Approved")
    /// it uses.  "Responses" are how recipients may interact with an <see cref="OutgoingPackage"/> - even barring full-on
    /// comments they may be required to deliver some sort of predetermined data, which is called
    /// a <see cref="OutgoingPackagePossibleItemResponse"/>.  The actual data is stored here, in this class.
    /// </summary>
    public class OutgoingPackageItemResponse : PackageItemResponse
    {
        #region Relationships
        /// <summary>
        /// The <see cref="OutgoingPackageItem"/> to which the Response in this object belongs.
        /// </summary>
        [RelatedClass("OPItem_OPItemResp", "OPItem", Direction.Backward, false)]
        public OutgoingPackageItem PackageItem { get; set; }

        /// <summary>
        /// Any <see cref="Files"/> upload as part of this response.
        /// </summary>
        [RelatedClass("OPItemResp_OPItemRespFile", "OPItemRespFl", Direction.Forward, false)]
        public OutgoingPackageItemResponseFile[] Files { get; set; }

        /// <summary>
        /// The recipient who provided the response.
        /// </summary>
        [RelatedClass("OPRecp_OPItemResps", "OPRecip", Direction.Backward, false)]
        public OutgoingPackageRecipient Recipient { get; set; }

        /// <summary>
        /// The type of response provided by the recipient.  e.g. "Closed" or "Approved".
        /// </summary>
        [RelatedClass("OPResp_OPItemResps", "OPResp", Direction.Backward, false)]
        public OutgoingPackagePossibleItemResponse ResponseType { get; set; }
        #endregion
    }

    /// <summary>
    /// Class for working with <see cref="OutgoingPackageItemResponse"/> objects.
    /// </summary>
    public class OutgoingPackageItemResponseClass : GetClass<OutgoingPackageItemResponse>
    {
        /// <summary>
        /// Constructor. Supply a valid client and a class name.
        /// </summary>
        /// <param name="client">The client to use for all requests</param>
        /// <param name="className">The class to use on all operations (such as /Property).</param>
        public OutgoingPackageItemResponseClass(Client client, string className) : base(client, className) { }
    }
}
