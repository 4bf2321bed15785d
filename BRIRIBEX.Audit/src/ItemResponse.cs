/*
 * Records one response to a package item. It holds the response type as a nested id, name and
 * kind, a comment, an optional commit date, file attachments and the id of the package recipient
 * who responded.
 */
using BRIRIBEX.Model.Enum;
using System;
using System.Collections.Generic;

namespace BRIRIBEX.Audit
{
    public class ItemResponse
    {
        public class ItemResponseType
        {
            public Guid Id { get; set; }

            public string Name { get; set; }

            public ResponseType Type { get; set; }
        }

        public class Attachment
        {
            public Guid Id { get; set; }

            public Guid FileId { get; set; }

            public string Name { get; set; }
        }

        public Guid Id { get; set; }

        public Guid PackageItemId { get; set; }

        public ItemResponseType ResponseType { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Nullable, so a response can be recorded without a commit date.
        /// </summary>
        public DateTime? CommitedDate { get; set; }

        public List<Attachment> Attachments { get; set; }

        public Guid PackageRecipientId { get; set; }
    }
}
