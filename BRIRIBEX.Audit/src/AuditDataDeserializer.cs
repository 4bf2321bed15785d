/*
 * Turns JSON into an object whose type is looked up by simple class name among this assembly's
 * top-level concrete types. Names it does not know get untyped Json.NET output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace BRIRIBEX.Audit
{
    public static class AuditDataDeserializer
    {
        /// <summary>
        /// Built once, when the type is first used. Keys are case-sensitive simple names, so two
        /// such types with the same name would make ToDictionary throw.
        /// </summary>
        private static readonly Dictionary<string, Type> s_TypeDictionary = Assembly.GetExecutingAssembly().GetTypes().Where(t => !t.IsNested && !t.IsAbstract).ToDictionary(t => t.Name, t => t);
        
        public static object Deserialize(string dataType, string json)
        {
            if (!s_TypeDictionary.ContainsKey(dataType))
            {
                // An unknown name yields a JObject, a JArray or a primitive value instead of a
                // typed object.
                return JsonConvert.DeserializeObject(json);
            }
            return JsonConvert.DeserializeObject(json, s_TypeDictionary[dataType]);
        }
    }
}
