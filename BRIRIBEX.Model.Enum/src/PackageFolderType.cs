namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Package folder types.
    /// </summary>
    public enum PackageFolderType
    {
        /// <summary>
        /// Package root folder.
        /// </summary>
        Root = 1,

        /// <summary>
        /// User created folder.
        /// </summary>
        UserCreated = 2,

        /// <summary>
        /// Root folder for references.
        /// </summary>
        ReferencesRoot = 3,

        /// <summary>
        /// References folder.
        /// </summary>
        References = 4
    }
}
