namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Document attribute representation data type.
    /// </summary>
    public enum AttributeDataType
    {
        /// <summary>
        /// True or False
        /// </summary>
        Boolean = 1,

        /// <summary>
        /// Date and time
        /// </summary>
        DateTime = 2,
        
        /// <summary>
        /// Floating point number
        /// </summary>
        Double = 3,

        /// <summary>
        /// Integer
        /// </summary>
        Integer = 4,

        /// <summary>
        /// String
        /// </summary>
        String = 5,

        /// <summary>
        /// File size
        /// </summary>
        FileSize = 6,

        // PrId for EB

        /// <summary>
        /// Reference to EB work request
        /// </summary>
        EBReference = 7
    }
}
