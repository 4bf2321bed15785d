/*
 * Adds to the attribute entity a back-reference to its owning item attribute template, mapped as a
 * related class.
 */
using System;
using WSGSharp;

namespace LantaRo
{
    public class OutgoingPackageItemAttributeTemplateAttribute : Attribute
    {
        [RelatedClass("PckgItemAttrTmpl_Attrs", "PckgItemAttrTmpl", Direction.Backward, false)]
        public OutgoingPackageItemAttributeTemplate PackageItemAttributeTemplate { get; set; }
    }
}
