/*
 * Lists the reviewers being removed from a package, identified by package id and project id.
 */
using System;

namespace BRIRIBEX.Audit
{
    public class RemovePackageReviewers
    {
        public Guid Id { get; set; }

        public Guid ProjectId { get; set; }

        public AdditionalReviewer[] Reviewers { get; set; }
    }
}
