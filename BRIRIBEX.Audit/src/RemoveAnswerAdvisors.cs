/*
 * Extends RemovePackageReviewers with the AdvisedAnswer that the removal concerns.
 */
namespace BRIRIBEX.Audit
{
    public class RemoveAnswerAdvisors : RemovePackageReviewers
    {
        public AdvisedAnswer Answer { get; set; }
    }
}
