/*
 * Names one file submitted for a package, giving its file type, the package and file Guids, a URL
 * and a display name.
 */
using BRIRIBEX.Model.Enum;
using System;

namespace BRIRIBEX.Audit
{
    public class SubmitFile
    {
        public PackageFileType FileType { get; set; }

        public Guid PackageId { get; set; }

        public Guid FileId { get; set; }

        public string Url { get; set; }

        public string Name { get; set; }
    }
}
