/*
 * Data shape for a named, ordered set of package item attribute templates with a type and a dirty
 * flag, linked to a File through the RelatedClass attribute.
 */
using System;
using WSGSharp;

namespace LantaRo
{
    public class PackageItemAttributeTemplatesSet : BtsEntity
    {
        public string Name { get; set; }
        public int SequenceNumber { get; set; }
        public bool IsDirty { get; set; }
        public BRIRIBEX.Model.Enum.PackageItemAttributeTemplatesSetType Type { get; set; }

        //ownership

        [RelatedClass(name: "File_PckgItAttrTmplSet", className: "File", multiplicity: Multiplicity.OneOrMany, isHardAttachment: false)]
        public File File { get; set; }
    };
}
