/*
 * Identifies a response to unlock by its Guid, the package item it belongs to, and a recipient
 * info string.
 */
using System;

namespace BRIRIBEX.Audit
{
    public class UnlockResponse
    {
        public Guid ResponseId { get; set; }

        public Guid PackageItemId { get; set; }

        public string RecipientInfo { get; set; }
    }
}
