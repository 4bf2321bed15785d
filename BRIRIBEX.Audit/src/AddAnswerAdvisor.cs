/*
 * Extends AddPackageReviewers with the AdvisedAnswer that the listed reviewers are tied to.
 */
namespace BRIRIBEX.Audit
{
    public class AddAnswerAdvisor : AddPackageReviewers
    {
        public AdvisedAnswer Answer {get; set;}
    }
}
