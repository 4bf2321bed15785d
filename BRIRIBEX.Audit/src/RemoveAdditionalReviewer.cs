/*
 * Extends RemovePackageReviewers with the PackageItem entries that the removal covers.
 */
namespace BRIRIBEX.Audit
{
    public class RemoveAdditionalReviewer : RemovePackageReviewers
    {
        public PackageItem[] PackageItems { get; set; }
    }
}
