/*
 * Extends the outgoing package draft with one extra optional Guid, FwFromId; the constructor adds
 * no setup.
 */
using BRIRIBEX.Model.Enum;
using System;

namespace BRIRIBEX.Audit
{
    public class OutgoingPackageRFIDraft : OutgoingPackageDraft
    {
        public Guid? FwFromId { get; set; }

        public OutgoingPackageRFIDraft()
        { 
        }
    }
}
