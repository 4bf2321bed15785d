/*
 * Adds to File an OutgoingPackage property marked with RelatedClass("File_OP_CovLet", "OP").
 */
using WSGSharp;

namespace LantaRo
{
  public class OutgoingPackageCoverLetterFile : File
  {
    [RelatedClass ("File_OP_CovLet", "OP")]
    public OutgoingPackage Package { get; set; }
  }
}
