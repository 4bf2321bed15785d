/*
 * Holds one attribute value as a string, linked to an item id and a template id; ForwardPackage
 * and ReceiveTransmittal use this type.
 */
using System;

namespace BRIRIBEX.Audit
{
    public class Attribute
    {
        public Guid Id { get; set; }

        public Guid ItemId { get; set; }

        public Guid TemplId { get; set; }

        public string Val { get; set; }
    }
}
