/*
 * Names a purpose and whether it requires acknowledgement or a response.
 */
using WSGSharp;

namespace LantaRo
{
    public class Purpose : BtsEntity
    {
        public string Name { get; set; }
        public bool IsAcknowledgeRequired { get; set; }
        public bool IsResponseRequired { get; set; }
    };
}
