/*
 * Plain entity pairing an item name with its PackageItemType.
 */
using BRIRIBEX.Model.Enum;

namespace LantaRo
{
    public class PackageItem : BtsEntity
    {
        public string Name { get; set; }

        public PackageItemType Type { get; set; }
    }
}
