using System;
using BRIRIBEX.Model.Enum;
using WSGSharp;

namespace LantaRo
{
    /// <summary>
    /// One item of an outgoing package, linked to its folder, package, current file and original
    /// file, with attributes and responses.
    /// </summary>
    public class OutgoingPackageItem : PackageItem
    {
        [RelatedClass("OPFld_OPItems", "OPFld", Direction.Forward)]
        public OutgoingPackageFolder Folder { get; set; }

        [RelatedClass("File_OPItem", "File", Direction.Forward)]
        public File File { get; set; }

        /// <summary>
        /// Kept apart from File so the file first added can still be reached after File changes.
        /// </summary>
        [RelatedClass("File_OPItem_Origin", "File", Direction.Forward)]
        public File OriginFile { get; set; }

        [RelatedClass("OPItem_PckgItemAttrs", "PckgItemAttr", Direction.Reverse)]
        public OutgoingPackageItemAttribute[] Attributes { get; set; }

        [RelatedClass("OP_OPItems", "OP", Direction.Forward)]
        public OutgoingPackage Package { get; set; }

        [RelatedClass("OPItem_OPItemResp", "OPItemResp", Direction.Reverse)]
        public OutgoingPackageItemResponse[] Responses { get; set; }

        public string ExternalId { get; set; }

        /// <summary>
        /// Returns null for any attribute type other than name, size and creation time.
        /// </summary>
        private static object GetFileSystemAttributeValue(FileSystemAttributeType attributeType, File file)
        {
            switch (attributeType)
            {
                case FileSystemAttributeType.Name:
                    return file.Name;

                case FileSystemAttributeType.Size:
                    return file.Size;

                // Gives the current UTC time in round-trip ("o") format, not the file's own
                // creation time.
                case FileSystemAttributeType.CreationTime:
                    return DateTime.UtcNow.ToString("o");

                default:
                    return null;
            }
        }
    }
}
