namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Type of package item.
    /// </summary>
    public enum PackageItemType
    {
        /// <summary>
        /// Document type item.
        /// </summary>
        Document = 1,

        /// <summary>
        /// Reference type item.
        /// </summary>
        Reference = 2,

        /// <summary>
        /// CoverLetter item
        /// </summary>
        CoverLeter = 3
    }
}
