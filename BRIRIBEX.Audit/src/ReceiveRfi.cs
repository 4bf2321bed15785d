/*
 * Records the receipt of an RFI: the IncomingRfi package, the recipients it went to and its
 * questions. Recipient adds participant and account ids to fields like those of
 * OutgoingPackageRecipient, but has no link, invite or role title. Question holds a source
 * question id, its text, who found it and when, a priority, and the files created for it.
 */
using BRIRIBEX.Model.Enum;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BRIRIBEX.Audit
{

    public class ReceiveRfi
    {
        public class Recipient
        {
            public Guid Id { get; set; }

            public Guid ProjectParticipantId { get; set; }

            public Guid AccountId { get; set; }

            /// <summary>
            /// Optional fields that are null are left out of the serialized JSON; Id,
            /// ProjectParticipantId and AccountId are always written.
            /// </summary>
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string Name { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string Surname { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string Email { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public ProjectParticipantRole? Role { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public bool? IsAckRequired { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public bool? IsRespRequired { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string Comment { get; set; }
        }

        public class Question
        {
            public Guid Id { get; set; }

            public Guid SourceQuestionId { get; set; }

            public string Text { get; set; }

            public string FoundBy { get; set; }

            public DateTime? FoundDate { get; set; }

            public PackageQuestionPriority Priority { get; set; }

            /// <summary>
            /// Nullable only as a reference: nothing here creates the collection, so it stays null
            /// unless assigned.
            /// </summary>
            public ICollection<CreatedFile> QuestionFiles { get; set; } 
        }

        /// <summary>
        /// Only Recipients is created here and has a private setter, so Json.NET fills this list.
        /// Questions has a public setter and stays null until it is assigned.
        /// </summary>
        public ReceiveRfi()
        {
            Recipients = new List<Recipient>();
        }

        public IncomingRfi Package { get; set; }

        public ICollection<Recipient> Recipients { get; private set; }

        public ICollection<Question> Questions { get; set; }
    }
}
