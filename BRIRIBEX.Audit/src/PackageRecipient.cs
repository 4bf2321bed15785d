/*
 * Identifies a package recipient by id. Name, surname and email are left out of the JSON when
 * null, so only Id is always written; RejectPackage uses this type.
 */
using Newtonsoft.Json;
using System;

namespace BRIRIBEX.Audit
{
    public class PackageRecipient
    {
        public Guid Id { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Surname { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }
    }
}
