/*
 * Identifies an answer by its id, its iteration number and the question it belongs to.
 */
using System;

namespace BRIRIBEX.Audit
{
    public class AdvisedAnswer
    {
        public Guid Id { get; set; }
        public int Iteration { get; set; }
        public Guid QuestionId { get; set; }
    }
}
