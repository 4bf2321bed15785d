/*
 * Obtains authentication header values for HTTP calls and builds two linked node trees that
 * describe which members of a type or a lambda selection map to which JSON names. Token and
 * ImsAuthenticationHeaderValueProvider each POST Basic-encoded credentials as JSON to an IssueEx
 * endpoint. They read RequestedSecurityToken from the JSON reply, parse it as a SAML token only to
 * learn its expiry, and reuse the result until that time passes. The provider classes share a base
 * whose synchronous property blocks on the asynchronous method. TreeBuilder walks a type by
 * reflection, or a lambda's expression tree, and fills a JSON-side tree and an object-side tree
 * whose matching nodes point at each other through Related.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Linq.Expressions;
using Newtonsoft.Json;
using System.Reflection;
using System.IdentityModel.Tokens;
using System.Xml;
using System.IO;
using System.Text;
using System.Runtime.ExceptionServices;

namespace WSGSharp
{
    /// <summary>
    /// Caches one token string per instance and fetches a new one when none is held or it has
    /// expired. A delegate set through the static TokenDelegate overrides this for every instance.
    /// </summary>
    public class Token : IToken
    {
        public delegate string DelegatedToken();
        /// <summary>
        /// Base64 of the UTF-8 bytes of the raw token XML. It is null before the first successful
        /// fetch and while a fetch is failing.
        /// </summary>
        private string m_chachedTokenBase64;
        /// <summary>
        /// UTC expiry taken from the SAML ValidTo and compared against DateTime.UtcNow on each
        /// read.
        /// </summary>
        private DateTime m_tokenExpirationDate;
        private const string c_UserAgentString = "Put your application name there/1.0.0.0 (Windows NT 6.2; WOW64)";
        private readonly Uri m_baseAddress;
        /// <summary>
        /// Static, so one assignment changes the result of Base64 and PlainBase64 for all Token
        /// instances in the process.
        /// </summary>
        private static DelegatedToken s_tokenDelegate;
        /// <summary>
        /// Setters only from outside; the fetch reads these values when it runs, so they must be
        /// set before the first Base64 or PlainBase64 read.
        /// </summary>
        public Uri ImsAddress { private get; set; }
        public string Username { private get; set; }
        public string Password { private get; set; }

        /// <summary>
        /// The base address is sent as the AppliesTo value of the token request.
        /// </summary>
        public Token(Uri baseAddress)
        {
            m_baseAddress = baseAddress;
        }

        public static DelegatedToken TokenDelegate
        {
            set
            {
                s_tokenDelegate = value;
            }
        }

        public string Base64
        {
            get
            {
                // The delegate's string is returned as is, without the "Token " prefix added
                // below. For example, a delegate returning "abc" yields "abc", while a cached
                // value "xyz" yields "Token xyz".
                if (s_tokenDelegate != null)
                {
                    return s_tokenDelegate.Invoke();
                }

                // The comparison is strict, so a token whose expiry equals the current instant is
                // still reused. A default (MinValue) expiry always forces a fetch.
                if (m_chachedTokenBase64 == null || m_tokenExpirationDate < DateTime.UtcNow)
                {
                    LogonUsingBentley();
                }

                return "Token " + m_chachedTokenBase64;
            }
        }

        /// <summary>
        /// Same caching and delegate rules as Base64, but returns the cached value without the
        /// scheme prefix.
        /// </summary>
        public string PlainBase64
        {
            get
            {
                if (s_tokenDelegate != null)
                {
                    return s_tokenDelegate.Invoke();
                }

                if (m_chachedTokenBase64 == null || m_tokenExpirationDate < DateTime.UtcNow)
                {
                    LogonUsingBentley();
                }

                return m_chachedTokenBase64;
            }
        }

        /// <summary>
        /// Runs a blocking HTTP POST and replaces the cached token and expiry. Any exception
        /// propagates to the Base64 or PlainBase64 caller.
        /// </summary>
        private void LogonUsingBentley()
        {
            // Cleared first, so a failed check or request leaves no stale token and the next read
            // tries again.
            m_chachedTokenBase64 = null;

            // Missing credentials or address throw before any network call is made.
            if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
            {
                throw new Exception("Could not produce IMS token. Credentials is not specified.");
            }

            if (ImsAddress == null || string.IsNullOrEmpty(ImsAddress.Authority))
            {
                throw new Exception("Could not produce IMS token. IMS address is not specified.");
            }

            // Plain string concatenation, so the IMS address path must end with a slash. A path of
            // /ims/ gives /ims/rest/..., whereas /ims gives /imsrest/....
            var identityAddress = ImsAddress.AbsoluteUri + "rest/ActiveSTSService/json/IssueEx";
            var request = (HttpWebRequest)WebRequest.Create(identityAddress);
            request.Method = "POST";

            request.UserAgent = c_UserAgentString;
            // Basic credentials are built as "user:password", then UTF-8 encoded, then Base64
            // encoded.
            var usernameAndPassword = string.Format("{0}:{1}", Username, Password);
            usernameAndPassword = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(usernameAndPassword));
            request.Headers.Add("Authorization", "Basic " + usernameAndPassword);

            request.ContentType = "application/json";

            var requestJson = new JObject
            {
                {"AppliesTo", m_baseAddress},
                {"RequestType", "http://schemas.microsoft.com/idfx/requesttype/issue"},
                {"KeyType", "http://schemas.microsoft.com/idfx/keytype/symmetric"}
            };

            var json = JsonConvert.SerializeObject(requestJson);

            // The body is written and its stream closed before GetResponse, which then sends the
            // request and waits for the reply.
            using (var requestStream = request.GetRequestStream())
            using (var writer = new StreamWriter(requestStream))
            {
                writer.Write(json);
            }

            // HttpWebRequest.GetResponse throws WebException for non-success status codes, so an
            // error reply never reaches the parsing below.
            var rs = request.GetResponse();

            using (var reader = new StreamReader(rs.GetResponseStream()))
            {
                var tokenResponse = reader.ReadToEnd();
                var root = JObject.Parse(tokenResponse);
                // If the reply lacks RequestedSecurityToken, the indexer yields null and ToString
                // throws.
                var token = root["RequestedSecurityToken"].ToString();

                // If no handler can read the XML, the result is null and the ValidTo read throws.
                // The cache is already set by then, but the unchanged expiry still forces another
                // fetch on the next read.
                var samlToken = DeserializeSamlToken(token);
                m_chachedTokenBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(token));
                m_tokenExpirationDate = samlToken.ValidTo.ToUniversalTime();
            }
        }

        /// <summary>
        /// Builds a new default handler collection on each call. It returns null instead of
        /// throwing when no handler recognises the token XML.
        /// </summary>
        public static SecurityToken DeserializeSamlToken(string tokenString)
        {
            SecurityToken samlToken = null;
            SecurityTokenHandlerCollection samlHanderCollection = SecurityTokenHandlerCollection.CreateDefaultSecurityTokenHandlerCollection();
            using (XmlReader xmlReader = XmlReader.Create(new StringReader(tokenString)))
            {
                if (samlHanderCollection.CanReadToken(xmlReader))
                    samlToken = samlHanderCollection.ReadToken(xmlReader);
            }
            return samlToken;
        }
    }

    /// <summary>
    /// Subclasses supply the asynchronous method; the synchronous property is derived from it
    /// unless overridden.
    /// </summary>
    public abstract class AuthenticationHeaderValueProviderBase : IAuthenticationHeaderValueProvider
    {
        public abstract Task<AuthenticationHeaderValue> GetAuthenticationHeaderValueAsync();

        public virtual AuthenticationHeaderValue AuthenticationHeaderValue
        {
            get
            {
                AuthenticationHeaderValue result = null;

                var task = this.GetAuthenticationHeaderValueAsync();
                try
                {
                    // Task.Result blocks the calling thread until the task finishes.
                    result = task.Result;
                }
                catch (AggregateException e)
                {
                    //Task.Result wraps failures in AggregateException, so rethrow the first inner exception with its original stack trace
                    ExceptionDispatchInfo.Capture(e.InnerExceptions.First()).Throw();
                }

                // If the task failed, the rethrow above leaves, so this line is reached only with
                // the task's result.
                return result;
            }
        }
    }

    /// <summary>
    /// Asynchronous counterpart of Token. It keeps a per-instance cached header and uses a
    /// semaphore so that concurrent callers share one token fetch.
    /// </summary>
    public class ImsAuthenticationHeaderValueProvider : AuthenticationHeaderValueProviderBase, IAuthenticationHeaderValueProvider
    {
        /// <summary>
        /// Pairs a header with its UTC expiry. The getter returns null once expired, so callers
        /// treat an expired entry like a missing one.
        /// </summary>
        class CachedAuthenticationHeader
        {
            private readonly AuthenticationHeaderValue m_authenticationHeaderValue;
            public CachedAuthenticationHeader(AuthenticationHeaderValue authenticationHeaderValue, DateTime validTo)
            {
                m_authenticationHeaderValue = authenticationHeaderValue;
                ValidTo = validTo;
            }

            public AuthenticationHeaderValue AuthenticationHeaderValue
            {
                get
                {
                    // Inclusive check: the header is still returned at exactly ValidTo.
                    if (ValidTo >= DateTime.UtcNow)
                        return m_authenticationHeaderValue;

                    return null;
                }
            }

            private DateTime ValidTo { get; set; }
        }

        private CachedAuthenticationHeader m_cachedAuthenticationHeader;

        private readonly Uri m_imsUri;
        private readonly string m_username;
        private readonly string m_password;
        private readonly Uri m_appliesToUri;

        /// <summary>
        /// Static and created once, so all provider instances share one handler collection for
        /// parsing tokens.
        /// </summary>
        private static readonly SecurityTokenHandlerCollection s_SecurityTokenHandlerCollection = SecurityTokenHandlerCollection.CreateDefaultSecurityTokenHandlerCollection();

        /// <summary>
        /// An initial count of 1 makes this an async mutex. Callers queue here, so after one fetch
        /// completes, the waiting callers find the cached header instead of requesting again.
        /// </summary>
        private readonly SemaphoreSlim m_semaphore = new SemaphoreSlim(1);

        public ImsAuthenticationHeaderValueProvider(Uri imsUri, string username, string password, Uri appliesToUri)
        {
            m_imsUri = imsUri;
            m_username = username;
            m_password = password;
            m_appliesToUri = appliesToUri;
        }

        public override async Task<AuthenticationHeaderValue> GetAuthenticationHeaderValueAsync()
        {
            await m_semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // Fetches when nothing is cached or the cached entry reports expiry by returning
                // null.
                if (m_cachedAuthenticationHeader == null || m_cachedAuthenticationHeader.AuthenticationHeaderValue == null)
                {
                    var output = await GetSecurityTokenAsync().ConfigureAwait(false);
                    // The raw SAML string is the header parameter under the "Token" scheme, unlike
                    // Token, which Base64-encodes it first.
                    var authenticationHeaderValue = new AuthenticationHeaderValue("Token", output.TokenString);
                    m_cachedAuthenticationHeader = new CachedAuthenticationHeader(authenticationHeaderValue, output.ValidTo);
                }

                // Read through the expiry-checking getter, so a token that was already expired
                // when issued comes back as null.
                return m_cachedAuthenticationHeader.AuthenticationHeaderValue;
            }
            finally
            {
                // Released in finally, so a failed fetch, which caches nothing, does not block
                // later callers.
                m_semaphore.Release();
            }
        }

        /// <summary>
        /// Carries the raw token text and its UTC expiry out of the fetch.
        /// </summary>
        struct GetSecurityTokenOut
        {
            public string TokenString { get; set; }
            public DateTime ValidTo { get; set; }
        }

        private async Task<GetSecurityTokenOut> GetSecurityTokenAsync()
        {
            // Relative resolution of a URI replaces the last path segment when the base lacks a
            // trailing slash. A base path of /ims/ gives /ims/rest/..., but /ims gives /rest/....
            Uri uri = new Uri(m_imsUri, @"rest/ActiveSTSService/json/IssueEx");

            var requestJson = new JObject
            {
                {"AppliesTo", m_appliesToUri.AbsoluteUri},
                {"RequestType", "http://schemas.microsoft.com/idfx/requesttype/issue"},
                {"KeyType", "http://schemas.microsoft.com/idfx/keytype/symmetric"}
            };

            var json = JsonConvert.SerializeObject(requestJson);

            var request = new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Headers =
                {
                    Authorization = new AuthenticationHeaderValue
                    (
                        "Basic",
                        Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(string.Format("{0}:{1}", m_username, m_password)))
                    ),
                    Accept = {new MediaTypeWithQualityHeaderValue("application/json")}
                },
                Content = new StringContent
                (
                    json,
                    null,
                    "application/json"
                )
            };
            // Added with TryAddWithoutValidation, which skips the typed header parsing that the
            // User-Agent property setter would apply.
            request.Headers.TryAddWithoutValidation("User-Agent", "Put your application name there/1.0.0.0 (Windows NT 6.2; WOW64)");

            // A new HttpClient per fetch, disposed once the reply body has been read.
            using (var client = new HttpClient())
            {
                // SendAsync does not throw on error status codes. The body is parsed regardless,
                // so an error reply without RequestedSecurityToken fails at the indexer's
                // ToString.
                var response = await client.SendAsync(request).ConfigureAwait(false);
                var tokenResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var root = JObject.Parse(tokenResponse);
                var tokenString = root["RequestedSecurityToken"].ToString();
                return new GetSecurityTokenOut
                {
                    TokenString = tokenString,
                    ValidTo = DeserializeSamlToken(tokenString).ValidTo.ToUniversalTime(),
                };
            }
        }

        /// <summary>
        /// Same parsing as Token.DeserializeSamlToken, but it uses the shared static handler
        /// collection.
        /// </summary>
        private static SecurityToken DeserializeSamlToken(string tokenString)
        {
            SecurityToken samlToken = null;

            using (XmlReader xmlReader = XmlReader.Create(new StringReader(tokenString)))
            {
                if (s_SecurityTokenHandlerCollection.CanReadToken(xmlReader))
                    samlToken = s_SecurityTokenHandlerCollection.ReadToken(xmlReader);
            }
            return samlToken;
        }
    }

    /// <summary>
    /// Builds one Basic header from the credentials at construction and returns that same instance
    /// from both the synchronous and asynchronous paths. It overrides the property so no task is
    /// awaited.
    /// </summary>
    public class SimpleAuthenticationHeaderValueProvider : AuthenticationHeaderValueProviderBase, IAuthenticationHeaderValueProvider
    {
        private readonly AuthenticationHeaderValue m_authenticationHeaderValue;

        public SimpleAuthenticationHeaderValueProvider(string userName, string password)
        {
            m_authenticationHeaderValue = new AuthenticationHeaderValue
                (
                    "Basic",
                    Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(string.Format("{0}:{1}", userName, password)))
                );
        }

        public override AuthenticationHeaderValue AuthenticationHeaderValue
        {
            get
            {
                return m_authenticationHeaderValue;
            }
        }

        public override Task<AuthenticationHeaderValue> GetAuthenticationHeaderValueAsync()
        {
            return Task.FromResult<AuthenticationHeaderValue>(m_authenticationHeaderValue);
        }
    }

    /// <summary>
    /// Calls the supplied function on every request with no caching. The inherited synchronous
    /// property blocks on the task that the function returns.
    /// </summary>
    public class CustomAuthenticationHeaderValueProvider : AuthenticationHeaderValueProviderBase, IAuthenticationHeaderValueProvider
    {
        private readonly Func<Task<AuthenticationHeaderValue>> m_getAuthenticationHeaderValueAsyncFunc;

        public CustomAuthenticationHeaderValueProvider(Func<Task<AuthenticationHeaderValue>> getAuthenticationHeaderValueAsyncFunc)
        {
            m_getAuthenticationHeaderValueAsyncFunc = getAuthenticationHeaderValueAsyncFunc;
        }

        public override Task<AuthenticationHeaderValue> GetAuthenticationHeaderValueAsync()
        {
            return m_getAuthenticationHeaderValueAsyncFunc();
        }
    }

    /// <summary>
    /// Keeps two trees that are built together: JsonNode, whose names may be transformed by
    /// GetPrefix, and ObjNode, which uses plain member names. Matching nodes are linked through
    /// Related.
    /// </summary>
    class TreeBuilder : ITreeBuilder
    {
        /// <summary>
        /// Maps a member to its JSON-side name. It is passed only when building JSON-tree paths;
        /// object-tree paths use member.Name.
        /// </summary>
        private readonly Func<MemberInfo, string> GetPrefix;

        public Node JsonNode { get; private set; }
        public Node ObjNode { get; private set; }

        public TreeBuilder(Func<MemberInfo, string> getPrefix)
        {
            JsonNode = new Node(null);
            ObjNode = new Node(null);
            GetPrefix = getPrefix;
        }

        /// <summary>
        /// Find or create the part of jsonNode with the same path.
        /// </summary>
        public static Node MemberAccessToJsonNode(MemberExpression arg, Node jsonNode, Func<MemberInfo, string> convert = null)
        {
            // For x => x.A.B.C, the loop pushes C, then B, then A, and stops at the parameter x.
            // Enumerating the stack then yields A, B, C, from root to leaf.
            Stack<MemberInfo> stack = new Stack<MemberInfo>();
            stack.Push(arg.Member);

            // The walk also ends at a method call or at a member that is neither a property nor a
            // field, so only the trailing run of property and field accesses becomes a path.
            for (Expression expression = arg.Expression; expression.NodeType == ExpressionType.MemberAccess; expression = ((MemberExpression)expression).Expression)
            {
                MemberExpression memberExpression = (MemberExpression)expression;
                if (!(memberExpression.Member is PropertyInfo) && !(memberExpression.Member is FieldInfo))
                {
                    break;
                }

                stack.Push(memberExpression.Member);
            }

            var jsonNodeToReturn = jsonNode;
            foreach (var member in stack)
            {
                // IncludeAllProperties is inherited. Once a node on the path has it set, every
                // node below gets true. Otherwise each member's RelatedClassAttribute decides, and
                // a member without one gets false.
                bool includeAllProperties = jsonNodeToReturn.IncludeAllProperties;
                jsonNodeToReturn = jsonNodeToReturn.GetOrCreate(convert != null ? convert(member) : member.Name);
                //If the parent does not include all properties, take the value from the member's RelatedClassAttribute
                // -> without the attribute, do not include all properties in answer.
                if (includeAllProperties == false)
                {
                    // SingleOrDefault throws if a member carries more than one
                    // RelatedClassAttribute.
                    var attrib = member.GetCustomAttributes<RelatedClassAttribute>().SingleOrDefault();
                    includeAllProperties = attrib != null && attrib.IncludeAllProperties;
                }
                jsonNodeToReturn.IncludeAllProperties = includeAllProperties;
            }

            return jsonNodeToReturn;
        }

        /// <summary>
        /// Reflection-based construction; no lambda is involved.
        /// </summary>
        public static TreeBuilder Create<T>(Func<MemberInfo, string> getPrefix)
        {
            return TreeBuilder.Create(getPrefix, typeof(T));
        }

        public static TreeBuilder Create(Func<MemberInfo, string> getPrefix, Type type)
        {
            var buider = new TreeBuilder(getPrefix);
            BuildSyntaxTreeByReflection(type, buider.JsonNode, buider.ObjNode);

            return buider;
        }

        public static TreeBuilder Create(Func<MemberInfo, string> getPrefix, LambdaExpression lambdaExpression)
        {
            var buider = new TreeBuilder(getPrefix);
            buider.BuildSyntaxTree(lambdaExpression, buider.JsonNode, buider.ObjNode);

            return buider;
        }

        /// <summary>
        /// A null expression makes BuildSyntaxTree fall back to reflection over T.
        /// </summary>
        public static TreeBuilder Create<T, TExpr>(Func<MemberInfo, string> getPrefix, Expression<Func<T, TExpr>> propertyAccessExpression = null)
        {
            var buider = new TreeBuilder(getPrefix);
            buider.BuildSyntaxTree(propertyAccessExpression);

            return buider;
        }

        public void BuildSyntaxTreeByReflection(Type type)
        {
            BuildSyntaxTreeByReflection(type, JsonNode, ObjNode);
        }

        private static void BuildSyntaxTreeByReflection(Type type, Node jsonNode, Node objNode)
        {
            // Marks the JSON node as holding every member and links the object node to it. The
            // reverse link is not set here.
            jsonNode.ContainsAllProperties = true; //including self.
            objNode.Related = jsonNode;

            //checks if type is array:
            if (type.IsArrayOrList())
            {
                type = type.GetArrayElementType();
                objNode.IsArray = true;
                jsonNode.IsArray = true;
            }

            //Pick both properties and fields
            List<MemberInfo> members = new List<MemberInfo>();
            // Public properties plus public non-const fields, including static ones, since the
            // default overloads are used.
            members.AddRange(type.GetProperties());
            members.AddRange(type.GetFields().Where(x => !x.IsLiteral)); //Do not get constants.

            //Exclude all proeprties marked as RelatedClassAttribute
            var nonIncludedMembers = members.Where(x => x.GetCustomAttributes<RelatedClassAttribute>().SingleOrDefault() == null);

            foreach (var property in nonIncludedMembers)
            {
                // Each object child is linked to the JSON child of the same plain name. No prefix
                // is applied, because this static path has no access to GetPrefix.
                objNode.Create(property.Name).Related = jsonNode.GetOrCreate(property.Name);
            }
        }

        /// <summary>
        /// Handles case, when select property is not just a simple type (like string, int), but is complex class type.
        /// </summary>
        public static void BuildSyntaxTreeByLambda(MemberExpression memberArg, Node jsonNode, Node objNode)
        {
            // SingleOrDefault throws if the member carries more than one RelatedClassAttribute.
            RelatedClassAttribute relation = memberArg.Member.GetCustomAttributes<RelatedClassAttribute>().SingleOrDefault();

            //If member has no attribute, then it is like .Select(x=>x.Category.Name),
            //where Category is set manually, but Name is set automatically.
            if (relation != null)
            {
                // A related class is expanded member by member, and the object node takes the
                // attribute's IncludeAllProperties setting.
                BuildSyntaxTreeByReflection(memberArg.Type, jsonNode, objNode);
                objNode.IncludeAllProperties = relation.IncludeAllProperties;
                // Linked back as a plain leaf is, so the walk up in BuildSyntaxTree pairs the
                // members on the way to it (x => x.Response.Project reads Response too).
                jsonNode.Related = objNode;
            }
            else
            {
                // A plain leaf is linked in both directions.
                objNode.Related = jsonNode;
                jsonNode.Related = objNode;
            }
        }

        public void BuildSyntaxTreeByExpr(LambdaExpression propertyAccessExpression)
        {
            BuildSyntaxTree(propertyAccessExpression, JsonNode, ObjNode);
        }

        public void BuildSyntaxTree<T, TExpr>(Expression<Func<T, TExpr>> propertyAccessExpression = null)
        {
            if (propertyAccessExpression != null)
            {
                BuildSyntaxTree(propertyAccessExpression, JsonNode, ObjNode);
            }
            else
            {
                BuildSyntaxTreeByReflection(typeof(T), JsonNode, ObjNode);
            }
        }

        private void BuildSyntaxTree(LambdaExpression propertyAccessExpression, Node jsonNode, Node objNode)
        {
            // Dispatches on the body's form: x => new T { ... } is MemberInit, x => new { ... } is
            // New, x => x.Items.Select(...) is Call, x => x is Parameter, and x => x.A.B is
            // MemberAccess. Any other form throws ArgumentException.
            switch (propertyAccessExpression.Body.NodeType)
            {
                case ExpressionType.MemberInit:
                    BuildSyntaxTreeForMemberInit((MemberInitExpression)propertyAccessExpression.Body, jsonNode, objNode);
                    break;
                case ExpressionType.New:
                    BuildSyntaxTreeForNewObject((NewExpression)propertyAccessExpression.Body, jsonNode, objNode);
                    break;
                case ExpressionType.Call:
                    BuildSyntaxTreeForCall((MethodCallExpression)propertyAccessExpression.Body, jsonNode, objNode);
                    break;
                case ExpressionType.Parameter:
                    BuildSyntaxTreeByReflection(propertyAccessExpression.Body.Type, jsonNode, objNode);
                    break;
                case ExpressionType.MemberAccess:
                    var memberArg = (MemberExpression)propertyAccessExpression.Body;

                    // The JSON path uses prefixed names, while the object path is built from the
                    // parent chain with plain names. The leaf is added by Create.
                    var jsonNodeParent = MemberAccessToJsonNode(memberArg, jsonNode, GetPrefix);

                    MemberExpression memberExpr = memberArg.Expression as MemberExpression;
                    if (memberExpr != null)
                    {
                        objNode = MemberAccessToJsonNode(memberExpr, objNode); //create part with MemberInfo
                    }
                    objNode = objNode.Create(memberArg.Member.Name); //create part without MemberInfo
                    
                    if (memberArg.Type.IsArrayOrList())
                    {
                        objNode.IsArray = true;
                        jsonNodeParent.IsArray = true;
                    }
                    BuildSyntaxTreeByLambda(memberArg, jsonNodeParent, objNode);

                    // Pairs ancestors upward. For x => x.Response.Project, the JSON node Response
                    // is linked to the object node Response and back. The walk then moves to
                    // Response and goes on while both sides have parents. Only empty Related slots
                    // are filled, so links already set are kept.
                    while (jsonNodeParent.Parent != null && jsonNodeParent.Related != null && jsonNodeParent.Related.Parent != null)
                    {
                        if (jsonNodeParent.Parent.Related == null)
                        {
                            jsonNodeParent.Parent.Related = jsonNodeParent.Related.Parent;
                        }
                        if (jsonNodeParent.Related.Parent.Related == null)
                        {
                            jsonNodeParent.Related.Parent.Related = jsonNodeParent.Parent;
                        }
                        jsonNodeParent = jsonNodeParent.Parent;
                    }

                    break;
                default:
                    throw new ArgumentException("Not supported expression.");
            }
        }

        private Node BuildSyntaxTreeForMemberInit(MemberInitExpression exprBody, Node jsonNode, Node objNode)
        {
            // Accepts only a parameterless new T { ... } with at least one binding. Members is
            // non-null only for anonymous-type constructors.
            if (exprBody.NewExpression.Arguments.Count() != 0
                || exprBody.NewExpression.Members != null
                || exprBody.Bindings.Count == 0)
            {
                throw new ArgumentException("Not supported expression.");
            }

            Node retVal = null;
            // The explicit foreach type casts each binding, so list or nested member bindings
            // throw InvalidCastException.
            foreach (MemberAssignment binding in exprBody.Bindings)
            {
                switch (binding.Expression.NodeType)
                {
                    case ExpressionType.MemberAccess:
                        // The target member's name is passed so a binding like Name = x.Name can
                        // expand into an existing node of that name.
                        retVal = BuildSyntaxTreeForMemberAccess((MemberExpression)binding.Expression, jsonNode, objNode, binding.Member.Name);
                        break;
                    case ExpressionType.MemberInit:
                        retVal = BuildSyntaxTreeForMemberInit((MemberInitExpression)binding.Expression, jsonNode, objNode);
                        break;
                    case ExpressionType.Call:
                        retVal = BuildSyntaxTreeForCall((MethodCallExpression)binding.Expression, jsonNode, objNode);
                        break;
                    default:
                        throw new ArgumentException("Not supported expression.");
                }
            }

            // If every public non-related property and field of the initialised type is bound, the
            // last result's JSON node is marked as containing all properties. For a type with Id
            // and Name, binding both sets the flag; binding only Id does not.
            var allPropName = exprBody.Type.GetProperties().Where(x => !x.GetCustomAttributes<RelatedClassAttribute>().Any()).Select(x => x.Name);
            var allFieldName = exprBody.Type.GetFields().Where(x => !x.GetCustomAttributes<RelatedClassAttribute>().Any()).Select(x => x.Name);
            var usedNames = exprBody.Bindings.Where(x => !x.Member.GetCustomAttributes<RelatedClassAttribute>().Any()).Select(x => x.Member.Name);

            if (!allPropName.Concat(allFieldName).Except(usedNames).Any())
            {
                retVal.Related.ContainsAllProperties = true;
            }

            // Returns the node one level above the last binding's result.
            return retVal.Parent; //go to the top level.          
        }

        private Node BuildSyntaxTreeForCall(MethodCallExpression exprBody, Node jsonNode, Node objNode)
        {
            // For these extension methods, Arguments[0] is the source sequence.
            Type collType = exprBody.Arguments[0].Type;
            // x.Items.Select(i => ...).ToArray() unwraps to the inner Select, since Select's
            // declared return type is IEnumerable<>.
            if (exprBody.Method.Name == "ToArray"
                && collType.IsGenericType
                && collType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                return BuildSyntaxTreeForCall((MethodCallExpression)exprBody.Arguments[0], jsonNode, objNode);
            }
            else if (exprBody.Method.Name == "Select"
                && collType.IsArrayOrList())
            {
                // The Select source must be a member access; any other source fails at this cast.
                var argument = (MemberExpression)exprBody.Arguments[0];
                Node jsonParent = MemberAccessToJsonNode(argument, jsonNode, GetPrefix);
                Node objParent = MemberAccessToJsonNode(argument, objNode); //continue to fill object instanse by parnent object begin with parentObject. 
                // Both parents are flagged as arrays, and the inner lambda is built beneath them.
                objParent.Related = jsonParent;
                objParent.IsArray = true;
                jsonParent.IsArray = true;

                BuildSyntaxTree((LambdaExpression)exprBody.Arguments[1], jsonParent, objParent);

                return objParent.Parent;
            }
            throw new ArgumentException("Not supported expression.");
        }
        private Node BuildSyntaxTreeForMemberAccess(MemberExpression exprBody, Node jsonNode, Node objNode, string memberName)
        {
            // The JSON path is always created with prefixed names.
            Node jsonParent = MemberAccessToJsonNode(exprBody, jsonNode, GetPrefix);

            // If the object node is already the node for this member name, it is expanded in place
            // by reflection, without building a new path.
            if (objNode.Parent != null && objNode.Name == memberName)
            {
                BuildSyntaxTreeByReflection(exprBody.Type, jsonParent, objNode);
                return objNode;
            }

            Node objParent = MemberAccessToJsonNode(exprBody, objNode); //create this part without MemberInfo (like Project[100].SubProject)
            BuildSyntaxTreeByLambda(exprBody, jsonParent, objParent);
            // Only the leaf and one level above it are linked here.
            objParent.Parent.Related = jsonParent.Parent;

            return objParent.Parent;
        }

        private void BuildSyntaxTreeForNewObject(NewExpression exprBody, Node jsonNode, Node objNode)
        {
            // Anonymous-type construction pairs each argument with Members at the same index. A
            // count mismatch throws.
            var argCount = exprBody.Arguments.Count();
            var mbrCount = exprBody.Members == null ? 0 : exprBody.Members.Count;
            if (argCount != mbrCount)
            {
                throw new ArgumentException();
            }

            for (int i = 0; i < argCount; i++)
            {
                var arg = exprBody.Arguments[i];
                switch (arg.NodeType)
                {
                    case ExpressionType.New:
                        BuildSyntaxTreeForNewObject((NewExpression)arg, jsonNode, objNode);
                        break;
                    case ExpressionType.MemberAccess:
                        BuildSyntaxTreeForMemberAccess((MemberExpression)arg, jsonNode, objNode, exprBody.Members[i].Name);

                        // For an access like x.Category.Name, this checks whether Category's
                        // RelatedClassAttribute asks for all properties.
                        var memberExpr = ((MemberExpression)arg).Expression as MemberExpression;
                        if (memberExpr != null)
                        {
                            RelatedClassAttribute relation = memberExpr.Member.GetCustomAttributes<RelatedClassAttribute>().SingleOrDefault();
                            if (relation != null && relation.IncludeAllProperties == true)
                            {
                                // Takes the first object child whose JSON-side node name starts
                                // with the attribute's RelationName. A missing match yields a
                                // default pair whose Value is null, and that case is skipped.
                                var nodeWithRelatedClassAttribute = objNode.Childs.Where(x => x.Value.Related != null
                                                                && x.Value.Related.Name.StartsWith(relation.RelationName)).FirstOrDefault().Value;
                                if (nodeWithRelatedClassAttribute != null)
                                {
                                    nodeWithRelatedClassAttribute.IncludeAllProperties = relation.IncludeAllProperties;
                                }
                            }
                        }
                        break;
                    case ExpressionType.Parameter:
                        BuildSyntaxTreeByReflection(arg.Type, jsonNode, objNode);
                        break;
                    case ExpressionType.Call:
                        BuildSyntaxTreeForCall((MethodCallExpression)arg, jsonNode, objNode);
                        break;
                    default:
                        throw new Exception("Not supported expression");
                }
            }
        }
    }
}
