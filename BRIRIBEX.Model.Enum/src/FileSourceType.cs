namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// File source values.
    /// </summary>
    public enum FileSourceType
    {
        /// <summary>
        /// Internal file source.
        /// </summary>
        Internal = 0,

        /// <summary>
        /// BC external file source.
        /// </summary>
        BcExternal = 1,

        /// <summary>
        /// ProjectWise external file source.
        /// </summary>
        ProjectWiseExternal = 2,

        /// <summary>
        /// Other external file source.
        /// </summary>
        Other = 21
    }
}
