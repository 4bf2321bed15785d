/*
 * Holds the data for adding reviewers to a package: package and project ids, a message, a due
 * date, a reminder day count and the AdditionalReviewer array. AddAdditionalReviewers and
 * AddAnswerAdvisor reuse these fields.
 */
using System;

namespace BRIRIBEX.Audit
{
    public class AddPackageReviewers
    {
        public Guid Id { get; set; }
        public Guid ProjectId { get; set; }
        public string Message { get; set; }
        public DateTime DueDate { get; set; }
        public int ResponseDueReminderDaysCount { get; set; }
        public AdditionalReviewer[] Reviewers { get; set; }
    }
}
