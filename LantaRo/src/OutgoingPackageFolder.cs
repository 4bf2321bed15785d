using BRIRIBEX.Audit;
using WSGSharp;

namespace LantaRo
{
    /// <summary>
    /// Folder in an outgoing package; the attributes map each relation to its relationship class
    /// and the direction it is handled in.
    /// </summary>
    public class OutgoingPackageFolder : Folder
    {
        /// <summary>
        /// Read-only link to the containing folder; null for a folder at the top of a package.
        /// </summary>
        [RelatedClass("OPFld_OPFlds", "OPFld", Direction.Backward, false)]
        public OutgoingPackageFolder ParentFolder { get; set; }

        /// <summary>
        /// Items and attributes go Forward from the folder, so they are written along with it.
        /// </summary>
        [RelatedClass("OPFld_OPItems", "OPItem", Direction.Forward, false)]
        public OutgoingPackageItem[] Items { get; set; }

        [RelatedClass("OPFld_Attrs", "Attr", Direction.Forward, false)]
        public OutgoingPackageFolderAttribute[] Attributes { get; set; }

        [RelatedClass("OP_OPFlds", "OP", Direction.Backward, false)]
        public OutgoingPackage Package { get; set; }
    }
}
