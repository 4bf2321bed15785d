/*
 * Holds a response's name, response type and integer sequence number.
 */
using BRIRIBEX.Model.Enum;

namespace LantaRo
{
    public class PurposeResponse : BtsEntity
    {
        public string Name { get; set; }

        public ResponseType Type { get; set; }

        public int SequenceNumber { get; set; }
    }
}
