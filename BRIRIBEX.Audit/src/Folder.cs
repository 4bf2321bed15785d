/*
 * Describes a package folder by id, name and type; a null ParentId marks a folder with no parent.
 */
using System;
using BRIRIBEX.Model.Enum;

namespace BRIRIBEX.Audit
{
    public class Folder
    {
        public Guid Id { get; set; }

        public Guid? ParentId { get; set; }

        public string Name { get; set; }
               
        public PackageFolderType Type { get; set; }
    }
}
