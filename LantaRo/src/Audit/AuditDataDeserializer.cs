/*
 * Forwards audit data deserialization to the BRIRIBEX.Audit class of the same name, passing the
 * data type and JSON text through unchanged and returning whatever it gives back.
 */
using System;
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BRIRIBEX.Audit;

namespace LantaRo.Audit
{
    public class AuditDataDeserializer
    {
        [Obsolete("use BTS.Audit.AuditDataDeserializer.Deserialize(dataType, json) directly.")]
        public static object Deserialize(string dataType, string json)
        {
            return BRIRIBEX.Audit.AuditDataDeserializer.Deserialize(dataType, json);
        }
    }
}
