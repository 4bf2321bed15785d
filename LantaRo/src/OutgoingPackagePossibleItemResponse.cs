using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq.Expressions;

using WSGSharp;
using LantaRo.Objects;

namespace LantaRo
{
    /// <summary>
    /// An OutgoingPackagePossibleItemResponse is a template tying possible responses to a package.  <see cref="OutgoingPackagePossibleItemResponse"/> 
    /// is a "PurposeResponse" - it identifies a possible response type which is available as part of each <see cref="OutgoingPackageItem"/> disclosed
    /// in a package.  <see cref="OutgoingPackagePossibleItemResponse"/> *is not* the actual response data - but determines which responses are available, using
    /// <see cref="PurposeResponse.ApplicabilityCondition"/> to configure whether it applies to a <see cref="PackageItem"/> or not.  If it does, a <see cref="OutgoingPackageItemResponse"/> 
    /// will be generated - and it is that object that stores the actual data provided.
    /// </summary>
    public class OutgoingPackagePossibleItemResponse : PurposeResponse
    {
        #region Relationships
        /// <summary>
        /// The package to which the possible response belongs.
        /// </summary>
        [RelatedClass("OP_OPResps", "OP", Direction.Backward, false)]
        public OutgoingPackage Package { get; set; }
        #endregion
    }
}
