/*
 * Attribute attached to an outgoing package recipient and linked back to it through OPResp_Attrs.
 */
using System;
using WSGSharp;

namespace LantaRo
{
    public class OutgoingPackageRecipientAttribute : Attribute
    {
        [RelatedClass("OPResp_Attrs", "OPRecip", direction: Direction.Backward)]
        public OutgoingPackageRecipient PackageRecipient { get; set; }
    }
}
