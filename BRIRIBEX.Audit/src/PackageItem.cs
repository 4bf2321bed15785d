/*
 * Names a package item by its id, an optional file id and a response id.
 */
using System;

namespace BRIRIBEX.Audit
{
    public class PackageItem
    {
        public Guid Id { get; set; }

        public Guid? FileId { get; set; }

        public string Name { get; set; }

        public Guid ResponseId { get; set; }
    }
}
