/*
 * Records a reaction to an answer. It copies the answer's ids, text, type and iteration, and adds
 * the reaction type, text, reactor info and dates.
 */
using BRIRIBEX.Model.Enum;
using System;

namespace BRIRIBEX.Audit
{
    public class AnswerReaction
    {
        public Guid AnswerId { get; set; }

        public Guid QuestionId { get; set; }

        public string AnswerText { get; set; }

        public PackageQuestionAnswerType AnswerType { get; set; }

        public DateTime ReactedDate { get; set; }

        public PackageQuestionAnswerReactionType ReactionType { get; set; }

        /// <summary>
        /// Nullable, unlike ReactedDate, so a reaction can be recorded without it.
        /// </summary>
        public DateTime? RespondedDate { get; set; }

        public int Iteration { get; set; }

        public string ReactionText { get; set; }

        public string ReactedByInfo { get; set; }
    }
}
