/*
 * Describes one reviewer by name, surname and email, along with participant, organization and
 * account ids. AddPackageReviewers and RemovePackageReviewers hold arrays of it.
 */
using System;

namespace BRIRIBEX.Audit
{
    public class AdditionalReviewer
    {
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Email { get; set; }
        public Guid ProjectParticipantId { get; set; }
        public Guid OrganizationId { get; set; }
        public Guid AccountId { get; set; }
    }

   
}
