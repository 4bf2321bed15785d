/*
 * Describes an outgoing package item whose relations to its folder, files, attributes, package and
 * responses are declared through RelatedClass attributes. Each of these attributes names the
 * relationship, the related class and its direction. A private helper reads the value of a
 * file-system attribute type from a file.
 */
using System;
using BRIRIBEX.Model.Enum;
using WSGSharp;

namespace LantaRo
{
    public class OutgoingPackageItem : PackageItem
    {
        /// <summary>
        /// In this class, every Backward relation is a single object and every Forward relation is
        /// an array.
        /// </summary>
        [RelatedClass("OPFld_OPItems", "OPFld", Direction.Backward)]
        public OutgoingPackageFolder Folder { get; set; }

        [RelatedClass("File_OPItem", "File", Direction.Backward)]
        public File File { get; set; }

        [RelatedClass("File_OPItem_Origin", "File", Direction.Backward)]
        public File OriginFile { get; set; }

        [RelatedClass("OPItem_PckgItemAttrs", "PckgItemAttr", Direction.Forward)]
        public OutgoingPackageItemAttribute[] Attributes { get; set; }

        [RelatedClass("OP_OPItems", "OP", Direction.Backward)]
        public OutgoingPackage Package { get; set; }

        [RelatedClass("OPItem_OPItemResp", "OPItemResp", Direction.Forward)]
        public OutgoingPackageItemResponse[] Responses { get; set; }

        public string ExternalId { get; set; }

        /// <summary>
        /// Returns null for any attribute type other than file name, file size and upload time.
        /// </summary>
        private static object GetFileSystemAttributeValue(FileSystemAttributeType attributeType, File file)
        {
            // The file is read only for the name and size cases; the upload time case never
            // touches it, so that case needs no file.
            switch (attributeType)
            {
                case FileSystemAttributeType.FileName:
                    return file.Name;

                case FileSystemAttributeType.FileSize:
                    return file.Size;

                // The upload is now: the current UTC time in round-trip ("o") format.
                case FileSystemAttributeType.UploadTime:
                    return DateTime.UtcNow.ToString("o");

                default:
                    return null;
            }
        }
    }
}
