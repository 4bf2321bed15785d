// Stands in for the web-service gateway's repositories (WSG v2 routes
// v2.0/Repositories/{repo}/{schema}/{class}[/{id}]): a generic in-memory store of instances and
// the relationships between them, queried with $select, $filter, $orderby, $skip and $top.
//
// Wire format, the same as WSGSharp's Parser reads and writes:
//   {"instanceId":"…","schemaName":"S","className":"C","properties":{"Name":…},
//    "relationshipInstances":[{"className":"Rel","direction":"forward","relatedInstance":{…an instance…}}]}
// "forward" means the instance is the relationship's source. In $select a related class is named
// Rel-forward-Class (or Rel-backward-Class) and an item is a dotted path of such names ending in a
// property or *, e.g. $select=Name,Proj_Attrs-forward-Attr.*
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Services
{
    /// <summary>
    /// An answer the gateway sends as {"errorId":…,"errorMessage":…} with an HTTP status.
    /// </summary>
    public class GatewayError : Exception
    {
        public GatewayError(int status, string errorId, string message)
            : base(message)
        {
            Status = status;
            ErrorId = errorId;
        }

        public int Status { get; private set; }
        public string ErrorId { get; private set; }
    }

    public class InstanceStore
    {
        private class Instance
        {
            public string Id, Repository, Schema, Class;
            public JObject Properties = new JObject();
        }

        private class Link
        {
            public string Relationship, Source, Target;
        }

        /// <summary>
        /// What a $select asks of one level: all or some properties, and related classes by key.
        /// </summary>
        private class Selection
        {
            public bool All;
            public HashSet<string> Properties = new HashSet<string>();
            public Dictionary<string, Selection> Related = new Dictionary<string, Selection>();
        }

        private static readonly Regex s_relationshipKey = new Regex("^(.+)-(forward|backward)-(.+)$");
        private readonly List<Instance> m_instances = new List<Instance>();
        private readonly List<Link> m_links = new List<Link>();

        /// <summary>
        /// Answers one gateway request to a class (and an id) of a repository; query is the raw
        /// query string.
        /// </summary>
        public JObject Handle(string method, string repository, string schema, string className, string id, string query, JObject body, out int status)
        {
            var options = ParseQuery(query);
            status = 200;
            switch (method + (id == null ? "" : " id"))
            {
                case "GET":
                    return new JObject { { "instances", new JArray(Query(repository, schema, className, options).Select(x => Render(x, ParseSelect(options)))) } };
                case "GET id":
                    return new JObject { { "instances", new JArray(Render(Find(repository, className, id), ParseSelect(options))) } };
                case "POST":
                    status = 201;
                    return Change("Created", Upsert(repository, schema, className, Sent(body)), Sent(body));
                case "POST id":
                    Find(repository, className, id);
                    Sent(body)["instanceId"] = id;
                    return Change("Modified", Upsert(repository, schema, className, Sent(body)), Sent(body));
                case "DELETE id":
                    var deleted = Find(repository, className, id);
                    m_instances.Remove(deleted);
                    m_links.RemoveAll(x => x.Source == id || x.Target == id);
                    return new JObject { { "changedInstance", new JObject { { "change", "Deleted" }, { "instanceId", id } } } };
                default:
                    throw new GatewayError(405, "NotSupported", method + " is not supported here");
            }
        }

        private static JObject Sent(JObject body)
        {
            var instance = body == null ? null : body["instance"] as JObject;
            if (instance == null)
                throw new GatewayError(400, "InvalidRequest", "The body has no instance");
            return instance;
        }

        /// <summary>
        /// The answer to a create or update holds the properties and the relationships that were
        /// sent.
        /// </summary>
        private JObject Change(string change, Instance instance, JObject sent)
        {
            return new JObject { { "changedInstance", new JObject { { "change", change }, { "instanceAfterChange", Render(instance, SelectionOf(sent)) } } } };
        }

        private static Selection SelectionOf(JObject sent)
        {
            var selection = new Selection { All = true };
            foreach (JObject relationship in sent["relationshipInstances"] ?? new JArray())
            {
                var related = (JObject)relationship["relatedInstance"];
                selection.Related[Key(relationship, related)] = SelectionOf(related);
            }
            return selection;
        }

        private static string Key(JToken relationship, JToken related)
        {
            return string.Format("{0}-{1}-{2}", relationship["className"], relationship["direction"], related["className"]);
        }

        private Instance Find(string repository, string className, string id)
        {
            var instance = m_instances.FirstOrDefault(x => x.Id == id && x.Repository == repository && x.Class == className);
            if (instance == null)
                throw new GatewayError(404, "InstanceNotFound", string.Format("{0} {1} was not found", className, id));
            return instance;
        }

        /// <summary>
        /// Creates the instance, or changes the properties it was sent if its id is held, and links
        /// each related instance: one whose id is held is only linked, any other is created.
        /// </summary>
        private Instance Upsert(string repository, string schema, string className, JObject sent)
        {
            var id = (string)sent["instanceId"] ?? Guid.NewGuid().ToString();
            var instance = m_instances.FirstOrDefault(x => x.Id == id);
            if (instance == null)
            {
                instance = new Instance { Id = id, Repository = repository, Schema = schema, Class = className };
                m_instances.Add(instance);
            }
            foreach (var property in ((JObject)sent["properties"] ?? new JObject()).Properties())
                instance.Properties[property.Name] = property.Value.DeepClone();
            foreach (JObject relationship in sent["relationshipInstances"] ?? new JArray())
            {
                var sentRelated = (JObject)relationship["relatedInstance"];
                var related = m_instances.FirstOrDefault(x => x.Id == (string)sentRelated["instanceId"])
                    ?? Upsert(repository, (string)sentRelated["schemaName"] ?? schema, (string)sentRelated["className"], sentRelated);
                var forward = (string)relationship["direction"] == "forward";
                var link = new Link { Relationship = (string)relationship["className"], Source = forward ? id : related.Id, Target = forward ? related.Id : id };
                if (!m_links.Any(x => x.Relationship == link.Relationship && x.Source == link.Source && x.Target == link.Target))
                    m_links.Add(link);
            }
            return instance;
        }

        private JObject Render(Instance instance, Selection selection)
        {
            var json = new JObject
            {
                { "instanceId", instance.Id },
                { "schemaName", instance.Schema },
                { "className", instance.Class },
                { "properties", new JObject(instance.Properties.Properties().Where(x => selection.All || selection.Properties.Contains(x.Name)).Select(x => new JProperty(x.Name, x.Value.DeepClone()))) }
            };
            if (selection.Related.Count > 0)
            {
                var relationships = new JArray();
                foreach (var pair in selection.Related)
                {
                    var key = s_relationshipKey.Match(pair.Key);
                    if (!key.Success)
                        throw new GatewayError(400, "InvalidSelect", pair.Key + " names no related class");
                    string relationship = key.Groups[1].Value, direction = key.Groups[2].Value, className = key.Groups[3].Value;
                    var relatedIds = direction == "forward"
                        ? m_links.Where(x => x.Relationship == relationship && x.Source == instance.Id).Select(x => x.Target)
                        : m_links.Where(x => x.Relationship == relationship && x.Target == instance.Id).Select(x => x.Source);
                    foreach (var related in relatedIds.Select(x => m_instances.FirstOrDefault(y => y.Id == x)).Where(x => x != null && x.Class == className))
                    {
                        relationships.Add(new JObject { { "className", relationship }, { "direction", direction }, { "relatedInstance", Render(related, pair.Value) } });
                    }
                }
                json["relationshipInstances"] = relationships;
            }
            return json;
        }

        /// <summary>
        /// The client writes its clauses as " &amp; $filter=…", so keys and values are trimmed.
        /// </summary>
        private static Dictionary<string, string> ParseQuery(string query)
        {
            var options = new Dictionary<string, string>();
            foreach (var part in (query ?? "").Split('&'))
            {
                var text = Uri.UnescapeDataString(part);
                var equals = text.IndexOf('=');
                if (equals > 0)
                    options[text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
            }
            return options;
        }

        private static Selection ParseSelect(Dictionary<string, string> options)
        {
            string select;
            var root = new Selection();
            if (!options.TryGetValue("$select", out select))
            {
                root.All = true;
                return root;
            }
            foreach (var item in select.Split(',').Select(x => x.Trim()).Where(x => x != ""))
            {
                var level = root;
                var path = item.Split('.');
                for (int i = 0; i < path.Length - 1; i++)
                {
                    Selection next;
                    if (!level.Related.TryGetValue(path[i], out next))
                        level.Related[path[i]] = next = new Selection();
                    level = next;
                }
                if (path[path.Length - 1] == "*")
                    level.All = true;
                else
                    level.Properties.Add(path[path.Length - 1]);
            }
            return root;
        }

        private IEnumerable<Instance> Query(string repository, string schema, string className, Dictionary<string, string> options)
        {
            string text;
            IEnumerable<Instance> result = m_instances.Where(x => x.Repository == repository && x.Schema == schema && x.Class == className);
            if (options.TryGetValue("$filter", out text))
            {
                var filter = new Filter(text).Parse();
                result = result.Where(filter);
            }
            if (options.TryGetValue("$orderby", out text))
            {
                IOrderedEnumerable<Instance> ordered = null;
                foreach (var key in text.Split(',').Select(x => x.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)))
                {
                    Func<Instance, JToken> value = Value(key[0]);
                    bool descending = key.Length > 1 && key[1] == "desc";
                    var comparer = Comparer<JToken>.Create(Compare);
                    ordered = ordered == null
                        ? (descending ? result.OrderByDescending(value, comparer) : result.OrderBy(value, comparer))
                        : (descending ? ordered.ThenByDescending(value, comparer) : ordered.ThenBy(value, comparer));
                }
                result = ordered ?? result;
            }
            if (options.TryGetValue("$skip", out text))
                result = result.Skip(int.Parse(text, CultureInfo.InvariantCulture));
            if (options.TryGetValue("$top", out text))
                result = result.Take(int.Parse(text, CultureInfo.InvariantCulture));
            return result.ToList();
        }

        /// <summary>
        /// A property of the instance, or its id for $id.
        /// </summary>
        private static Func<Instance, JToken> Value(string name)
        {
            if (name == "$id")
                return x => new JValue(x.Id);
            return x => x.Properties[name];
        }

        /// <summary>
        /// Numbers compare as numbers, anything else as text; a missing value comes first.
        /// </summary>
        private static int Compare(JToken a, JToken b)
        {
            bool aNull = a == null || a.Type == JTokenType.Null, bNull = b == null || b.Type == JTokenType.Null;
            if (aNull || bNull)
                return aNull == bNull ? 0 : aNull ? -1 : 1;
            bool aNumber = a.Type == JTokenType.Integer || a.Type == JTokenType.Float, bNumber = b.Type == JTokenType.Integer || b.Type == JTokenType.Float;
            if (aNumber && bNumber)
                return ((double)a).CompareTo((double)b);
            return string.CompareOrdinal(Text(a), Text(b));
        }

        private static string Text(JToken token)
        {
            return token.Type == JTokenType.Boolean ? ((bool)token ? "true" : "false") : (string)token;
        }

        /// <summary>
        /// Reads what WSGSharp's FilterBuilder writes: comparisons "member op value" (eq, ne, gt,
        /// ge, lt, le) joined by and/or in brackets; values are 'text' (a quote doubled), numbers,
        /// true, false or null.
        /// </summary>
        private class Filter
        {
            private static readonly Regex s_token = new Regex(@"\s*('(?:[^']|'')*'|\(|\)|[^\s()]+)");
            private readonly List<string> m_tokens;
            private int m_next;

            public Filter(string text)
            {
                m_tokens = s_token.Matches(text).Cast<Match>().Select(x => x.Groups[1].Value).ToList();
            }

            public Func<Instance, bool> Parse()
            {
                var filter = Or();
                if (m_next != m_tokens.Count)
                    throw Invalid();
                return filter;
            }

            private string Next()
            {
                if (m_next == m_tokens.Count)
                    throw Invalid();
                return m_tokens[m_next++];
            }

            private bool Take(string token)
            {
                if (m_next < m_tokens.Count && m_tokens[m_next] == token)
                {
                    m_next++;
                    return true;
                }
                return false;
            }

            private GatewayError Invalid()
            {
                return new GatewayError(400, "InvalidFilter", "Cannot read $filter=" + string.Join(" ", m_tokens));
            }

            private Func<Instance, bool> Or()
            {
                var left = And();
                while (Take("or"))
                {
                    Func<Instance, bool> first = left, second = And();
                    left = x => first(x) || second(x);
                }
                return left;
            }

            private Func<Instance, bool> And()
            {
                var left = Comparison();
                while (Take("and"))
                {
                    Func<Instance, bool> first = left, second = Comparison();
                    left = x => first(x) && second(x);
                }
                return left;
            }

            private Func<Instance, bool> Comparison()
            {
                if (Take("("))
                {
                    var inner = Or();
                    if (!Take(")"))
                        throw Invalid();
                    return inner;
                }
                var left = Operand();
                var op = Next();
                var right = Operand();
                Func<int, bool> test;
                switch (op)
                {
                    case "eq": test = c => c == 0; break;
                    case "ne": test = c => c != 0; break;
                    case "gt": test = c => c > 0; break;
                    case "ge": test = c => c >= 0; break;
                    case "lt": test = c => c < 0; break;
                    case "le": test = c => c <= 0; break;
                    default: throw Invalid();
                }
                return x =>
                {
                    JToken a = left(x), b = right(x);
                    // Only eq and ne hold for a missing value.
                    bool aNull = a == null || a.Type == JTokenType.Null, bNull = b == null || b.Type == JTokenType.Null;
                    if ((aNull || bNull) && op != "eq" && op != "ne")
                        return false;
                    return test(Compare(a, b));
                };
            }

            private Func<Instance, JToken> Operand()
            {
                var token = Next();
                double number;
                if (token.StartsWith("'"))
                {
                    var text = new JValue(token.Substring(1, token.Length - 2).Replace("''", "'"));
                    return x => text;
                }
                if (token == "null" || token == "true" || token == "false")
                {
                    var constant = token == "null" ? JValue.CreateNull() : new JValue(token == "true");
                    return x => constant;
                }
                if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    var constant = new JValue(number);
                    return x => constant;
                }
                if (token == "(" || token == ")" || token == "and" || token == "or")
                    throw Invalid();
                return Value(token);
            }
        }
    }
}
