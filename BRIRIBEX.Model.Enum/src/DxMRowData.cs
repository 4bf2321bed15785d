using System.Collections.Generic;

namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// description for row in matrix
    /// </summary>
    public class DxMRowData
    {
        /// <summary>
        /// Attributes of document
        /// </summary>
        public ICollection<Attribute> Attributes { get; private set; }

        /// <summary>
        /// Recipients of document
        /// </summary>
        public ICollection<Recipient> Recipients { get; private set; }

        /// <summary>
        /// Max RespPeriod for Internal and External participants
        /// </summary>
        public int MaxRespPeriod { get; set; }

      


        /// <summary>
        /// Document attribute
        /// </summary>
        public class Attribute
        {
            /// <summary>
            /// Attribute name
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Attribute value
            /// </summary>
            public string Value { get; set; }

        }

        /// <summary>
        /// Document recipient
        /// </summary>
        public class Recipient
        {
            /// <summary>
            /// Recipients email
            /// </summary>
            public string Email { get; set; }

            /// <summary>
            /// Response type
            /// </summary>
            public char ResponseType { get; set; }

            /// <summary>
            /// Recipient comment
            /// </summary>
            public string Comment { get; set; }

        }

        /// <summary>
        /// ctor
        /// </summary>
        public DxMRowData()
        {
            // Both lists are created here and have private setters, so callers always get a
            // non-null, empty collection to add to rather than replacing it.
            Attributes = new List<Attribute>();
            // A new row starts with no recipients, so code reading it must handle an empty list
            // rather than null.
            Recipients = new List<Recipient>();
        }
    }
}
