/*
 * Models folders inside an incoming package as a tree. The IPFld_IPFlds relationship read Backward
 * gives ParentFolder, and read Forward gives the child Folders. Each folder also links to its
 * package, items and attributes, and IncomingPackageFolderClass offers only get operations.
 */
using System;
using System.Linq.Expressions;
using WSGSharp;

namespace LantaRo
{
    public class IncomingPackageFolder : Folder
    {
        [RelatedClass("IP_IPFlds", "IP", Direction.Backward, false)]
        public IncomingPackage Package { get; set; }

        [RelatedClass("IPFld_IPFlds", "IPFld", Direction.Backward, false)]
        public IncomingPackageFolder ParentFolder { get; set; }

        [RelatedClass("IPFld_IPFlds", "IPFld", Direction.Forward, false)]
        public IncomingPackageFolder[] Folders { get; set; }

        [RelatedClass("IPFld_IPItems", "IPItem", Direction.Forward, false)]
        public IncomingPackageItem[] Items { get; set; }

        [RelatedClass("IPFld_Attrs", "Attr", Direction.Forward, false)]
        public IncomingPackageFolderAttribute[] Attributes { get; set; }
    }

    /// <summary>
    /// Attribute owned by one folder, the Backward end of IPFld_Attrs.
    /// </summary>
    public class IncomingPackageFolderAttribute : Attribute
    {
        [RelatedClass("IPFld_Attrs", "IPFld", Direction.Backward, false)]
        public IncomingPackageFolder Folder { get; set; }
    }

    public class IncomingPackageFolderClass : GetClass<IncomingPackageFolder>
    {
        public IncomingPackageFolderClass(Client client, string className) : base(client, className) { }
    }
}
