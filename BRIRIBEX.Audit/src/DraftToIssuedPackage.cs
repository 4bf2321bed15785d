/*
 * Records a package moving from draft to issued: its id, its issue date and optional acknowledge
 * and response due dates.
 */
using System;

namespace BRIRIBEX.Audit
{
    public class DraftToIssuedPackage
    {
        public Guid PackageId { get; set; }

        public DateTime IssuedDate { get; set; }

        public DateTime? AcknowledgeDueDate { get; set; }

        public DateTime? ResponseDueDate { get; set; }
    }
}
