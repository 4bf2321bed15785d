/*
 * Extends AddPackageReviewers with an array of PackageItem entries for the same reviewer change.
 */
namespace BRIRIBEX.Audit
{
    public class AddAdditionalReviewers : AddPackageReviewers
    {
        public PackageItem[] PackageItems { get; set; }

    }
}
