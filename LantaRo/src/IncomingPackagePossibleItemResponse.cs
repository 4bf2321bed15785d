/*
 * Ties each possible item response back to the incoming package that lists it.
 */
using WSGSharp;

namespace LantaRo
{
    public class IncomingPackagePossibleItemResponse : PurposeResponse
    {
        [RelatedClass("IP_IPResps", "IP", Direction.Backward, false)]
        public IncomingPackage Package { get; set; }
    }
}
