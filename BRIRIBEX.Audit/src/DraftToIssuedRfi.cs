/*
 * RFI form of DraftToIssuedPackage with no extra fields, kept apart from it by class name.
 */
namespace BRIRIBEX.Audit
{
    public class DraftToIssuedRfi : DraftToIssuedPackage
    {
    }
}
