/*
 * Records the review hand-off of a package: who sent it, to whom, when and with what comment,
 * along with its issue and review states.
 */
using BRIRIBEX.Model.Enum;
using Newtonsoft.Json;
using System;

namespace BRIRIBEX.Audit
{
    public class PackageForReview
    {
        public Guid Id { get; set; }

        public Guid ProjectId { get; set; }

        public IssueStatus IssueStatus { get; set; }

        public ReviewState ReviewState { get; set; }

        public Guid? SentForReviewById { get; set; }

        public Guid? SentForReviewToId { get; set; }

        public DateTime? SentForReviewDate { get; set; }

        public string ReviewComment { get; set; }

        /// <summary>
        /// With Newtonsoft.Json these four name and email strings are left out of the JSON when
        /// null instead of being written as null; the Guid, date and comment members carry no such
        /// attribute.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SentForReviewByName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SentForReviewByEmail { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SentForReviewToName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SentForReviewToEmail { get; set; }
    }
}
