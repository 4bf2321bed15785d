/*
 * Attribute of an outgoing package folder, linked back to its folder through the OPFld_Attrs
 * relation.
 */
using System;
using BRIRIBEX.Audit;
using WSGSharp;

namespace LantaRo
{
    public class OutgoingPackageFolderAttribute : Attribute
    {
        [RelatedClass("OPFld_Attrs", "OPFld", Direction.Backward, false)]
        public OutgoingPackageFolder Folder { get; set; }
    }
}
