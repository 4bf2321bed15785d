using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq.Expressions;

using WSGSharp;
using LantaRo.Objects;

namespace LantaRo
{
    /// <summary>
    /// An OutgoingPackageItemResponseFile manages a File attachment for a <see cref="OutgoingPackageItemResponse"/> object.
    /// </summary>
    public class OutgoingPackageItemResponseFile : BtsEntity
    {
        #region Relationships
        /// <summary>
        /// The <see cref="OutgoingPackageItemResponse"/> which the attachment is attached to.
        /// </summary>
        [RelatedClass("OPItemResp_OPItemRespFile", "OPItemResp", Direction.Backward, false)]
        public OutgoingPackageItemResponse Response { get; set; }

        /// <summary>
        /// The <see cref="File"/> which has been attached.
        /// </summary>
        [RelatedClass("File_OPItemRespFile", "File", Direction.Backward, false)]
        public File File { get; set; }
        #endregion
    }


    /// <summary>
    /// Class for working with <see cref="OutgoingPackageItemResponseFile"/> objects.
    /// </summary>
    public class OutgoingPackageItemResponseFileClass : GetClass<OutgoingPackageItemResponseFile>
    {
        /// <summary>
        /// Constructor. Supply a valid client and a class name.
        /// </summary>
        /// <param name="client">The client to use for all requests</param>
        /// <param name="className">The class to use on all operations (such as /Property).</param>
        public OutgoingPackageItemResponseFileClass(Client client, string className) : base(client, className) { }
    }
}
