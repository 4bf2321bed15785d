/*
 * Records one answer to a question: its text and type, when it was given and when it was due, its
 * iteration, and its attachments. Each nested Attachment holds its own id, a file id and a name.
 */
using BRIRIBEX.Model.Enum;
using System;
using System.Collections.Generic;

namespace BRIRIBEX.Audit
{
    public class Answer
    {
        public class Attachment
        {
            public Guid Id { get; set; }

            public Guid FileId { get; set; }

            public string Name { get; set; }
        }

        public Guid AnswerId { get; set; }

        public string AnswerText { get; set; }

        public PackageQuestionAnswerType AnswerType { get; set; }

        public DateTime AnswerDate { get; set; }
        
        public DateTime DueDate { get; set; }

        /// <summary>
        /// Iteration is the same field that AdvisedAnswer and AnswerReaction use to tell answer
        /// rounds apart.
        /// </summary>
        public int Iteration { get; set; }

        public ICollection<Attachment> Attachments { get; set; }

        public Guid QuestionId { get; set; }
    }
}
