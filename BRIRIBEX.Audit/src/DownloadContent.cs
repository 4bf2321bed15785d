/*
 * Records a file download with its id, URL, optional type, revision, name and size; three
 * subclasses add RFI or response details.
 */
using BRIRIBEX.Model.Enum;
using System;

namespace BRIRIBEX.Audit
{
    public class DownloadContent
    {
        public Guid FileId { get; set; }

        public string FileUrl { get; set; }

        public FileType? FileType { get; set; }

        public int Revision { get; set; }

        public string FileName { get; set; }

        public long Size { get; set; }
    }
}
