/*
 * Records a package recall: the package and project ids, who recalled it, the reason, and an
 * optional date.
 */
using System;

namespace BRIRIBEX.Audit
{
    public class RecallPackage
    {
        public Guid Id { get; set; }
        public Guid ProjectId { get; set; }
        public string RecalledByInfo { get; set; }
        public string RecallReason { get; set; }
        public DateTime? RecalledDate { get; set; }
    }
}
