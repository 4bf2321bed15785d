using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WSGSharp
{
    /// <summary>
    /// Turns selection trees into $select, objects into instance JSON and instance JSON back into
    /// objects. The gateway stand-in (stubs/Services) reads and writes the same format:
    /// <code>
    /// {"instanceId":"…","schemaName":"S","className":"C","properties":{"Name":…},
    ///  "relationshipInstances":[{"className":"Rel","direction":"forward","relatedInstance":{…an instance…}}]}
    /// </code>
    /// A member marked <see cref="RelatedClassAttribute"/> is named Rel-forward-Class (or
    /// Rel-backward-Class), and a $select item is a dotted path of such names ending in a property
    /// or *, e.g. $select=Name,Proj_Attrs-forward-Attr.*. With the legacy id, a member named Id
    /// is the instanceId and is not listed in $select.
    /// </summary>
    internal class Parser
    {
        public enum SerializationReason
        {
            Create,
            Update
        }

        private readonly Dictionary<Type, string> m_typeNames = new Dictionary<Type, string>();
        private readonly bool m_useLegacyWsgId;

        public Parser(string schema, bool useLegacyWsgId)
        {
            Schema = schema;
            m_useLegacyWsgId = useLegacyWsgId;
        }

        public string Schema { get; private set; }

        public void RegisterType(Type t, string name)
        {
            m_typeNames[t] = name;
        }

        /// <summary>
        /// An unregistered type goes by its own name; an array or list by its element's.
        /// </summary>
        public string GetTypeName(Type t)
        {
            string name;
            if (m_typeNames.TryGetValue(t, out name))
                return name;
            return t.IsArrayOrList() ? GetTypeName(t.GetArrayElementType()) : t.Name;
        }

        /// <summary>
        /// The wire name of a member.
        /// </summary>
        public string GetPrefix(MemberInfo member)
        {
            var relation = member.GetCustomAttributes<RelatedClassAttribute>().SingleOrDefault();
            if (relation == null)
                return member.Name;
            var direction = relation.Direction == Direction.Forward ? "forward" : "backward";
            return RelationshipKey(relation.RelationName, direction, relation.ClassName ?? GetTypeName(MemberType(member)));
        }

        private static string RelationshipKey(string relationName, string direction, string className)
        {
            return string.Format("{0}-{1}-{2}", relationName, direction, className);
        }

        private static bool IsRelationship(string name)
        {
            return name.Contains("-forward-") || name.Contains("-backward-");
        }

        /// <summary>
        /// Appends ?$select=… for the JSON tree; no tree selects every property.
        /// </summary>
        public void MakeSelect(StringBuilder url, Node json)
        {
            var items = new List<string>();
            AddSelectItems(json, null, items);
            url.Append("?$select=").Append(string.Join(",", items));
        }

        private void AddSelectItems(Node json, string path, List<string> items)
        {
            bool all = json == null || json.ContainsAllProperties || json.IncludeAllProperties;
            if (all)
                items.Add(path == null ? "*" : path + ".*");
            if (json == null)
                return;
            foreach (var child in json.Childs.Values)
            {
                var childPath = path == null ? child.Name : path + "." + child.Name;
                if (IsRelationship(child.Name))
                    AddSelectItems(child, childPath, items);
                else if (!all && !(m_useLegacyWsgId && child.Name == "Id"))
                    items.Add(childPath);
            }
        }

        /// <summary>
        /// Gives {"instance":{…}} with the members of the object tree. For an update the root's
        /// instanceId is left to the caller, who adds the id it updates.
        /// </summary>
        public JObject SerializeObject(object input, Node objNode, SerializationReason reason, bool ignoreNull)
        {
            var instance = WriteInstance(input, objNode, GetTypeName(input.GetType()), ignoreNull);
            if (reason == SerializationReason.Update)
                instance.Remove("instanceId");
            return new JObject { { "instance", instance } };
        }

        private JObject WriteInstance(object input, Node objNode, string className, bool ignoreNull)
        {
            var instance = new JObject { { "schemaName", Schema }, { "className", className } };
            var properties = new JObject();
            var relationships = new JArray();
            foreach (var child in objNode.Childs.Values)
            {
                var member = FindMember(input.GetType(), child.Name);
                if (member == null)
                    continue;
                var value = member is PropertyInfo ? ((PropertyInfo)member).GetValue(input) : ((FieldInfo)member).GetValue(input);
                var relation = member.GetCustomAttributes<RelatedClassAttribute>().SingleOrDefault();
                if (relation != null)
                {
                    if (value == null)
                        continue;
                    var memberType = MemberType(member);
                    var relatedClass = relation.ClassName ?? GetTypeName(memberType);
                    var items = memberType.IsArrayOrList() ? ((IEnumerable)value).Cast<object>().Where(x => x != null) : new[] { value };
                    foreach (var item in items)
                    {
                        relationships.Add(new JObject
                        {
                            { "className", relation.RelationName },
                            { "direction", relation.Direction == Direction.Forward ? "forward" : "backward" },
                            { "relatedInstance", WriteInstance(item, child, relatedClass, ignoreNull) }
                        });
                    }
                }
                else if (m_useLegacyWsgId && member.Name == "Id")
                {
                    if (value != null && !value.Equals(Guid.Empty) && value.ToString() != "")
                        instance.AddFirst(new JProperty("instanceId", value.ToString()));
                }
                else if (value != null || !ignoreNull)
                {
                    properties[child.Name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                }
            }
            instance["properties"] = properties;
            if (relationships.Count > 0)
                instance["relationshipInstances"] = relationships;
            return instance;
        }

        /// <summary>
        /// Adds the members of source to target; lists are joined.
        /// </summary>
        public static void Merge(JObject target, JObject source)
        {
            target.Merge(source, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Concat });
        }

        /// <summary>
        /// Reads a body with dates left as text, so a string property keeps its exact value.
        /// </summary>
        internal static JObject ReadJson(HttpResponseMessage response)
        {
            var text = response.Content.ReadAsStringAsync().Result;
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }

        internal static T DeserializeObject<T>(JObject instance, Node objNode)
        {
            return (T)ReadInstance(typeof(T), instance, objNode);
        }

        /// <summary>
        /// Fills the members of the object tree; a node that includes all properties, or no tree,
        /// also takes every other property the instance holds. A member named Id that is not a
        /// property is the instanceId.
        /// </summary>
        private static object ReadInstance(Type type, JObject instance, Node objNode)
        {
            var result = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            var properties = instance["properties"] as JObject ?? new JObject();
            var relationships = instance["relationshipInstances"] as JArray ?? new JArray();

            var members = objNode == null ? new Dictionary<string, Node>() : objNode.Childs.ToDictionary(x => x.Key, x => x.Value);
            if (objNode == null || objNode.IncludeAllProperties)
            {
                foreach (var property in properties.Properties().Where(x => !members.ContainsKey(x.Name)))
                    members.Add(property.Name, null);
            }

            foreach (var pair in members)
            {
                var member = FindMember(type, pair.Key);
                if (member == null || (member is PropertyInfo && ((PropertyInfo)member).GetSetMethod(true) == null))
                    continue;
                var memberType = MemberType(member);
                object value;
                if (member.GetCustomAttributes<RelatedClassAttribute>().Any())
                {
                    if (pair.Value == null || pair.Value.Related == null)
                        continue;
                    var isList = memberType.IsArrayOrList();
                    var itemType = isList ? memberType.GetArrayElementType() : memberType;
                    var items = relationships
                        .Where(x => RelationshipKey((string)x["className"], (string)x["direction"], (string)x["relatedInstance"]["className"]) == pair.Value.Related.Name)
                        .Select(x => ReadInstance(itemType, (JObject)x["relatedInstance"], pair.Value))
                        .ToList();
                    if (isList)
                    {
                        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                        items.ForEach(x => list.Add(x));
                        if (memberType.IsArray)
                        {
                            var array = Array.CreateInstance(itemType, list.Count);
                            list.CopyTo(array, 0);
                            list = array;
                        }
                        value = list;
                    }
                    else if (items.Count > 0)
                    {
                        value = items[0];
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    var token = properties[pair.Key] ?? (pair.Key == "Id" ? instance["instanceId"] : null);
                    if (token == null || token.Type == JTokenType.Null)
                        continue;
                    value = token.ToObject(memberType);
                }

                if (member is PropertyInfo)
                    ((PropertyInfo)member).SetValue(result, value);
                else
                    ((FieldInfo)member).SetValue(result, value);
            }
            return result;
        }

        /// <summary>
        /// A public property or field of that name; members marked JsonIgnore are not on the wire.
        /// </summary>
        private static MemberInfo FindMember(Type type, string name)
        {
            return type.GetMember(name, MemberTypes.Property | MemberTypes.Field, BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(x => !x.GetCustomAttributes<JsonIgnoreAttribute>().Any());
        }

        private static Type MemberType(MemberInfo member)
        {
            return member is PropertyInfo ? ((PropertyInfo)member).PropertyType : ((FieldInfo)member).FieldType;
        }
    }
}
