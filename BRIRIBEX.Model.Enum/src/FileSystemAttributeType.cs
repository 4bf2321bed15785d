namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Attribute type in file system
    /// </summary>
    public enum FileSystemAttributeType
    {
        /// <summary>
        /// None attribute type to cancel FileSystemAttribute.Operator
        /// </summary>
        None = 0,

        /// <summary>
        /// File name is an attribute type of folder or file named file_info.dat
        /// </summary>
        FileName = 1,

        /// <summary>
        /// File size is an attribute type of file named file_info.dat
        /// </summary>
        FileSize = 2,

        /// <summary>
        /// Upload time is an attribute type of file named file_info.dat
        /// </summary>
        UploadTime = 3
    }
}
