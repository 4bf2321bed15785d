/*
 * Extends the item attribute templates set with a link back to its project and forward to its
 * templates.
 */
using WSGSharp;

namespace LantaRo
{
  public class ProjectPackageItemAttributeTemplatesSet : LantaRo.PackageItemAttributeTemplatesSet
  {
    [RelatedClass("Proj_PckgItemAttrTmplsSet", "Proj", Direction.Backward)]
    public Project Project { get; set; }

    [RelatedClass("PckgItemAttrTmplsSet_PckgItemAttrTmpl", "PckgItemAttrTmpl")]
    public ProjectSetItemAttributeTemplate[] ItemAttributeTemplates { set; get; }
  }
}
