/*
 * Describes a file created in a package: id, URL, name, optional file type, size, source type and
 * revision. ForwardPackage, ReceiveTransmittal and ReceiveRfi questions list it.
 */
using BRIRIBEX.Model.Enum;
using System;

namespace BRIRIBEX.Audit
{
    public class CreatedFile
    {
        public Guid Id { get; set; }

        public string Url { get; set; }

        public string Name { get; set; }

        public FileType? Type { get; set; }

        public long Size { get; set; }

        public FileSourceType SourceType { get; set; }

        public int Revision { get; set; }
    }
}
