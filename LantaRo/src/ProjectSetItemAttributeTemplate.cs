using System.Collections.Generic;
using BRIRIBEX.Model.Enum;
using WSGSharp;

namespace LantaRo
{
  /// <summary>
  /// Describes one item attribute template: name, data type, sequence number, required and
  /// multi-value flags, file system type and allowed values. It links back to its set and forward
  /// to its attributes.
  /// </summary>
  public class ProjectSetItemAttributeTemplate : BtsEntity
  {
    public string Name { get; set; }

    public AttributeDataType DataType { get; set; }

    public int SequenceNumber { get; set; }

    public bool IsValueRequired { get; set; }
    public bool IsMultiValue { get; set; }

    public FileSystemAttributeType FileSystemAttributeType { get; set; }

    public ICollection<PredefinedValue> PredefinedValues { get; set; }

    /// <summary>
    /// Same relationship name as the set's ItemAttributeTemplates, seen from the template side.
    /// </summary>
    [RelatedClass("PckgItemAttrTmplsSet_PckgItemAttrTmpl", "PckgItemAttrTmplsSet", Direction.Backward)]
    public ProjectPackageItemAttributeTemplatesSet PackageItemAttributeTemplatesSet { get; set; }

    [RelatedClass("PckgItemAttrTmpl_Attrs","Attr")]
    public ProjectPackageItemAttributeTemplateAttribute[] Attributes { get; set; }

    public ProjectSetItemAttributeTemplate() : base()
    {
      // Starts PredefinedValues as an empty list rather than null.
      PredefinedValues = new List<PredefinedValue>();
    }
  }
}
