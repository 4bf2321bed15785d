/*
 * Attribute subclass tied, from the target side, to one item attribute template.
 */
using WSGSharp;

namespace LantaRo
{
  public class ProjectPackageItemAttributeTemplateAttribute : Attribute
  {
    [RelatedClass("PckgItemAttrTmpl_Attrs", "PckgItemAttrTmpl", Direction.Backward)]
    public ProjectSetItemAttributeTemplate ProjectSetItemAttributeTemplate { get; set; }
  }
}
