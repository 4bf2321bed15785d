/*
 * Describes the attribute templates an outgoing package defines for its items, plus a property
 * type that points back to its template. A template carries a name, data type, sequence number,
 * required and multi-value flags, a file system attribute type and predefined values. The template
 * reaches its package through OP_PckgItemAttrTmpl and its own attributes through
 * PckgItemAttrTmpl_Attrs. The templatable property uses the separate
 * PckgItemAttrTmpl_PckgItemAttrs relationship.
 */
using System.Collections.Generic;
using WSGSharp;

namespace LantaRo
{

    using AttributeDataType = BRIRIBEX.Model.Enum.AttributeDataType;
    using FileSystemAttributeType = BRIRIBEX.Model.Enum.FileSystemAttributeType;


    public class OutgoingPackageTemplatableProperty : Attribute
    {
        [RelatedClass("PckgItemAttrTmpl_PckgItemAttrs", "PckgItemAttrTmpl", Direction.Backward, false)]
        public OutgoingPackageItemAttributeTemplate Template { get; set; }
    }

    public class OutgoingPackageItemAttributeTemplate : BtsEntity
    {
        public string Name { get; set; }
        public AttributeDataType DataType { get; set; }
        public int SequenceNumber { get; set; }
        public bool IsValueRequired { get; set; }
        public bool IsMultiValue { get; set; }
        public FileSystemAttributeType FileSystemAttributeType { get; set; }
        public ICollection<PredefinedValue> PredefinedValues { get; set; }
        

        /// <summary>
        /// Runs the base constructor first, then sets PredefinedValues to an empty list so a new
        /// template never starts with a null collection.
        /// </summary>
        public OutgoingPackageItemAttributeTemplate() : base()
        {
            PredefinedValues = new List<PredefinedValue>();
        }

        [RelatedClass("OP_PckgItemAttrTmpl", "OP", Direction.Backward, false)]
        public OutgoingPackage OutgoingPackage { get; set; }
        [RelatedClass("PckgItemAttrTmpl_Attrs", "Attr", Direction.Forward, false)]
        public OutgoingPackageItemAttributeTemplateAttribute[] Attributes { get; set; }
    }
}
