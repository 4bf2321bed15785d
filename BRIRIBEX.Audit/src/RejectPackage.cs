/*
 * Records a package rejection: package and project ids, the PackageRecipient who rejected it, a
 * reason and an optional date.
 */
using System;

namespace BRIRIBEX.Audit
{
    public class RejectPackage
    {
        public Guid Id { get; set; }
        public Guid ProjectId { get; set; }

        public PackageRecipient RejectedBy { get; set; }

        public string RejectReason { get; set; }

        public DateTime? RejectedDate { get; set; }

    }
}
