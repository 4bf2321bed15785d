using System.Collections.Generic;

namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Extended matrix information
    /// </summary>
    public class DxMatrixExtendedData
    {
        /// <summary>
        /// Column captions
        /// </summary>
        public ICollection<string> Attributes { get; set; }

    }
}
