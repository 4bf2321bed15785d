/*
 * Adds to File an OutgoingPackage property marked with RelatedClass("File_OP", "OP").
 */
using WSGSharp;

namespace LantaRo
{
  public class OutgoingPackageFile : File
  {
    [RelatedClass ("File_OP", "OP")]
    public OutgoingPackage Package { get; set; }
  }
}
