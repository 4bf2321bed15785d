/*
 * Carries only the date on which a final response was given.
 */
using System;

namespace BRIRIBEX.Audit
{
    public class FinalResponse
    {
        public DateTime RespondedDate { get; set; }
    }
}
