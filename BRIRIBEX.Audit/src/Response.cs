/*
 * Records a response made up of item responses, with an optional pending response count and an
 * optional date, an advisory flag and user info.
 */
using System;
using System.Collections.Generic;

namespace BRIRIBEX.Audit
{
    public class Response
    {
        public ICollection<ItemResponse> ItemResponses { get; set; }
        public int? PendingResponseCount { get; set; }

        public DateTime? RespondedDate { get; set; }

        public bool IsAdvisory { get; set; }

        public string UserInfo { get; set; }
    }
}
