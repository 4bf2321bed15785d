/*
 * Carries only a flag that says whether a package is archived.
 */
namespace BRIRIBEX.Audit
{
    public class ArchivePackage
    {
        public bool IsArchived { get; set; }
    }
}
