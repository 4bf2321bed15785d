/*
 * Holds a package's issue status and, optionally, who issued it; IssuedBy is omitted from
 * Newtonsoft.Json output when null.
 */
using BRIRIBEX.Model.Enum;
using Newtonsoft.Json;
using System;

namespace BRIRIBEX.Audit
{
    public class PackageIssue
    {
        public Guid Id { get; set; }

        public IssueStatus IssueStatus { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? IssuedBy { get; set; }
    }
}
