/*
 * Records a forwarded RFI: an id, the new draft package, its questions as SaveRFIDraft.Question
 * entries and its recipients. The collections start null.
 */
using System;
using System.Collections.Generic;

namespace BRIRIBEX.Audit
{
    public class ForwardRFI
    {
        public Guid Id { get; set; }

        public OutgoingPackageRFIDraft NewPackage { get; set; }

        public ICollection<SaveRFIDraft.Question> Questions { get; set; }

        public ICollection<OutgoingPackageRecipient> Recipients { get; set; }
    }
}
