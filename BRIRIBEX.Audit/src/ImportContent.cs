/*
 * Records content imported into a target path. Each ImportedItem carries file details and a
 * sequence of ItemAttribute entries, each pairing an attribute id with a value.
 */
using BRIRIBEX.Model.Enum;
using System;
using System.Collections.Generic;

namespace BRIRIBEX.Audit
{
    public class ImportContent
    {
        public class ItemAttribute
        {
            /// <summary>
            /// Typed as object, so the kind of the JSON value decides what it holds: Json.NET gives
            /// primitives as numbers, strings or booleans, and gives objects or arrays as JToken
            /// instances.
            /// </summary>
            public object Value { get; set; }

            public Guid Id { get; set; }
        }

        public class ImportedItem
        {
            public Guid Id { get; set; }

            public string Name { get; set; }

            public Guid FileId { get; set; }

            public int Revision { get; set; }

            public string FileName { get; set; }

            public long Size { get; set; }

            public string FileUrl { get; set; }

            public FileType? FileType { get; set; }

            public IEnumerable<ItemAttribute> ItemAttributes { get; set; }
        }

        public IEnumerable<ImportedItem> Items { get; set; }

        public string TargetPath { get; set; }
    }
}
