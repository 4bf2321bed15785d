/*
 * Attribute tied to one outgoing package as the Backward end of OP_Attrs.
 */
using System;
using WSGSharp;

namespace LantaRo
{
    public class OutgoingPackageAttribute : Attribute
    {
        [RelatedClass("OP_Attrs", "OP", Direction.Backward, false)]
        public OutgoingPackage Package { get; set; }
    }
}
