/*
 * Describes a recipient of an outgoing package: a link or invite id, name, surname and email, role
 * and role title, acknowledge and response flags, a comment and a FromDxm flag.
 */
using BRIRIBEX.Model.Enum;
using Newtonsoft.Json;
using System;

namespace BRIRIBEX.Audit
{
    public class OutgoingPackageRecipient
    {
        public Guid Id { get; set; }

        /// <summary>
        /// Json.NET leaves this property out of its output when it is null, and skips a JSON null
        /// on input, so the default stays. Every property here except Id and FromDxm has the same
        /// setting, so those two are always written.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? LinkId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? InviteId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Surname { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ProjectParticipantRole? Role { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string RoleTitle { get; set; }
        
        /// <summary>
        /// Both flags are nullable, so null stays distinct from false and is left out of the JSON.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsAckRequired { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsRespRequired { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Comment { get; set; }

        public bool FromDxm { get; set; }
    }
}
