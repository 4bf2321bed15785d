/*
 * Adds to ProjectCoverLetterTemplate an OutgoingPackage property marked with
 * RelatedClass("OP_CovLetTmpl", "OP").
 */
using WSGSharp;

namespace LantaRo
{
  public class OutgoingPackageCoverLetterTemplate : ProjectCoverLetterTemplate
  {
    [RelatedClass ("OP_CovLetTmpl", "OP")]
    public OutgoingPackage Package { get; set; }
  }

}
