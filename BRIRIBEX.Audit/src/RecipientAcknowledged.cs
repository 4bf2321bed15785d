/*
 * Describes one recipient's acknowledgement of a package, identifying the recipient by Guid, email
 * and full name, their organization, the project link and key, plus an error log id string.
 */
using BRIRIBEX.Model.Enum;
using System;

namespace BRIRIBEX.Audit
{
    public class RecipientAcknowledged
    {
        public Guid PackageId { get; set; }

        public Guid RecipientId { get; set; }

        public string RecipientEmail { get; set; }

        public Guid ProjectLinkId { get; set; }

        public string RecipientProjectKey { get; set; }

        public Guid RecipientOrgId { get; set; }

        public string RecipientOrgName { get; set; }

        public string RecipientFullName { get; set; }

        public string ErrorLogId { get; set; }
    }
}
