/*
 * Describes one save of an RFI draft as a change set: the RFI package fields, question and
 * attachment creations, updates and deletions, recipient changes, and the template it started
 * from, reusing SaveDraft's template enum. The constructor fills every created and updated list
 * with an empty list, while QuestionsDeleted, AttachementsDeleted and RecipientsDeleted start
 * null.
 */
using BRIRIBEX.Model.Enum;
using System;
using System.Collections.Generic;

namespace BRIRIBEX.Audit
{
    public class SaveRFIDraft
    {
        /// <summary>
        /// Unlike SaveDraft.Package, this member has no null-ignore attribute, so under default
        /// Newtonsoft.Json settings a null package is written as null.
        /// </summary>
        public OutgoingPackageRFIDraft Package { get; set; }

        public ICollection<Question> QuestionsCreated { get; set; }

        public ICollection<Question> QuestionsUpdated { get; set; }

        public ICollection<Guid> QuestionsDeleted { get; set; }

        public ICollection<CreatedFile> FilesCreated { get; private set; }

        public ICollection<Attachement> AttachementsCreated { get; set; }

        public ICollection<Guid> AttachementsDeleted { get; set; }

        public ICollection<OutgoingPackageRecipient> RecipientsCreated { get; private set; }
        
        public ICollection<OutgoingPackageRecipient> RecipientsUpdated { get; private set; }

        public ICollection<Guid> RecipientsDeleted { get; set; }

        public SaveDraft.UsedTemplateType TemplateType { get; set; }

        public Guid? TemplateId { get; set; }

        public String TemplateSubject { get; set; }

        public String TemplateCode { get; set; }

        public SaveRFIDraft()
        {
            this.FilesCreated = new List<CreatedFile>();
            this.QuestionsCreated = new List<Question>();
            this.QuestionsUpdated = new List<Question>();
            this.AttachementsCreated = new List<Attachement>();
            this.RecipientsUpdated = new List<OutgoingPackageRecipient>();
            this.RecipientsCreated = new List<OutgoingPackageRecipient>();
        }

        public class Question
        {
            public Guid Id { get; set; }

            public string Text { get; set; }

            public string FoundBy { get; set; }

            public DateTime? FoundDate { get; set; }

            public PackageQuestionPriority Priority { get; set; }
        }

        /// <summary>
        /// Each attachment holds a QuestionId Guid next to its own Id and FileId; nothing here
        /// checks that it matches a question in the lists above.
        /// </summary>
        public class Attachement
        {
            public Guid Id { get; set; }

            public Guid QuestionId { get; set; }

            public Guid FileId { get; set; }

            public string Name { get; set; }
        }
    }
}
