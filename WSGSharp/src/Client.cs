using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace WSGSharp
{
    /// <summary>
    /// HTTP client bound to one gateway base address. Repository and schema set here are the
    /// defaults for every URL it builds. The token and the version header travel with each request.
    /// </summary>
    public class Client : HttpClient
    {
        private readonly Parser m_parser;
        private readonly FilterBuilder m_filter;
        private readonly Sorter m_sorter;
        private readonly Token m_token;
        private readonly string m_version;

        public string Repository { get; private set; }
        public IToken Token { get { return m_token; } }

        /// <summary>
        /// Without repository or schema, every call must pass a repositoryId, and URLs carry
        /// whatever schema the parser holds for null. The version header is sent as "0".
        /// </summary>
        public Client(string url)
            : this(url, null, null, 0)
        {
        }

        public Client(string url, string repository, string schema, int version)
        {
            // The base address must be absolute, or the Uri constructor throws UriFormatException.
            // Its AbsoluteUri is concatenated directly with "v2.0/...", so it needs a trailing
            // slash for the paths to join correctly.
            BaseAddress = new Uri(url);
            Repository = repository;
            m_parser = new Parser(schema, true);
            m_filter = new FilterBuilder(m_parser.GetPrefix, true);
            m_sorter = new Sorter(m_parser.GetPrefix, true);
            // The token is tied to the same base address as the requests.
            m_token = new Token(BaseAddress);
            // The version is stored as text once and reused for every request's
            // ClientLibraryVersion header.
            m_version = version.ToString();
        }

        /// <summary>
        /// Routes traffic through the given proxy. The handler chain is built in the base
        /// constructor call, before the null check runs, so a null proxy is passed into the handler
        /// first and then rejected here with ArgumentException.
        /// </summary>
        public Client(string url, string repository, string schema, int version, IHttpProxy httpProxy)
            : base(new ProxyHttpMessageHandler(new HttpClientHandler(), httpProxy))
        {
            if (httpProxy == null)
            {
                throw new ArgumentException("httpProxy not set");
            }

            BaseAddress = new Uri(url);
            Repository = repository;
            m_parser = new Parser(schema, true);
            m_filter = new FilterBuilder(m_parser.GetPrefix, true);
            m_sorter = new Sorter(m_parser.GetPrefix, true);
            m_token = new Token(BaseAddress);
            m_version = version.ToString();
        }

        /// <summary>
        /// Sends one request and blocks until it finishes. Only SocketException is retried: up to
        /// five retries, 100 ms apart, so six attempts in all. When the sixth attempt fails,
        /// retryCount has become 6 and the message reads "Tried 6 times." HttpRequestException is
        /// wrapped at once and not retried.
        /// </summary>
        private new HttpResponseMessage Send(HttpRequestMessage request)
        {
            // The library version header is added here, inside Send, so every path through this
            // class carries it, including the batch envelope.
            request.Headers.Add("ClientLibraryVersion", m_version);
            HttpResponseMessage response;
            int retryCount = 0;
            while (true)
            {
                try
                {
                    // Blocks on the async send of a fresh copy of the request, because a message
                    // can only be sent once. Any fault comes out as the inner exception type.
                    response = SendAsync(CloneRequest(request)).GetAwaiter().GetResult();

                    // A non-success status never returns a response. ThrowWsgError always throws,
                    // so on that path the break below is never reached.
                    if (!response.IsSuccessStatusCode)
                    {
                        ThrowWsgError(response.Content.ReadAsStringAsync().Result);
                    }
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    // The post-increment compares the old value, so retryCount values 0 to 4 pass
                    // the test and give five retries.
                    if (retryCount++ < 5)
                    {
                        Task.Delay(100).Wait();
                        continue;
                    }
                    throw new Exception(string.Format("Failed to send the request. Tried {0} times.", retryCount), ex);
                }
                catch (HttpRequestException ex)
                {
                    throw new Exception("Failed to send the request.", ex);
                }
                // Leaving the loop is only reached after a success status, so the response
                // returned below is always a successful one.
                break;
            }

            return response;
        }

        private static HttpRequestMessage CloneRequest(HttpRequestMessage request)
        {
            var clone = new HttpRequestMessage(request.Method, request.RequestUri) { Version = request.Version };
            foreach (var header in request.Headers)
            {
                clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            if (request.Content != null)
            {
                var content = new ByteArrayContent(request.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
                foreach (var header in request.Content.Headers)
                {
                    content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                clone.Content = content;
            }
            return clone;
        }

        private string GetObjectUrl(Type type, string repositoryId)
        {
            return string.Format("{0}v2.0/Repositories/{2}/{3}/{1}", BaseAddress.AbsoluteUri, m_parser.GetTypeName(type), repositoryId ?? Repository, m_parser.Schema);
        }

        public static string GetRepositoryIdFromUri(Uri uri)
        {
            // Takes the fourth path segment and strips its slash. For
            // "/v2.0/Repositories/R1/S/Item" the segments are "/", "v2.0/", "Repositories/",
            // "R1/", so the result is "R1". This only holds when the URI has no extra path
            // segments in front of "v2.0".
            return uri.Segments[3].Replace("/", "");
        }

        public void RegisterType(Type t, string path)
        {
            m_parser.RegisterType(t, path);
        }

        /// <summary>
        /// The builder gets the parser's prefix function, so it only works with this client's
        /// registered types and schema.
        /// </summary>
        public IExpressionBuilder<T> CreateExpressionBuilder<T>()
        {
            return new TreeBuilder<T>(m_parser.GetPrefix);
        }

        /// <summary>
        /// Never returns normally. If the body parses as a gateway error, it throws that Error. If
        /// parsing fails, it throws a plain Exception whose message is the raw response text.
        /// </summary>
        internal static void ThrowWsgError(string errorText)
        {
            Error error;
            try
            {
                error = new Error(errorText);
            }
            catch
            {
                throw new Exception(errorText);
            }
            throw error;
        }

        private T ExecuteSingleItemRequest<T>(SingleItemRequestMessage<T> req, string authenticationToken)
        {
            // A null token falls back to the client's Token. Headers are added to the request
            // object itself, so sending the same message twice adds them again.
            req.Request.Headers.Add("Authorization", authenticationToken ?? Token.Base64);
            // The current UI culture name is sent so the server can localise its messages. In the
            // invariant culture this is an empty string.
            req.Request.Headers.Add("Accept-Language", CultureInfo.CurrentUICulture.Name);
            try
            {
                HttpResponseMessage resp = Send(req.Request);
                // The request message decides how the body turns into T. The cast fails if
                // ParseResponse yields an object that is not a T.
                return (T)req.ParseResponse(resp);
            }
            catch (HttpRequestException)
            {
                throw;
            }
            catch (Error ex)
            {
                // intercepts WSG error for get requests and returns null instead
                if (req.Request.Method.Equals(HttpMethod.Get) && ex.errorId != null && ex.errorId.Equals("InstanceNotFound"))
                {
                    // Only GET requests that fail with "InstanceNotFound" are turned into
                    // default(T), which is null for reference types. Every other gateway error,
                    // and the same error on create, update or delete, is rethrown.
                    return default(T);
                }
                throw;
            }
        }

        /// <summary>
        /// Same headers and token fallback as the single-item path. There is no not-found
        /// interception here, so every gateway error reaches the caller.
        /// </summary>
        private IEnumerable<T> ExecuteGetAllRequest<T>(GetAllRequestMessage<T> req, string authenticationToken)
        {
            req.Request.Headers.Add("Authorization", authenticationToken ?? Token.Base64);
            req.Request.Headers.Add("Accept-Language", CultureInfo.CurrentUICulture.Name);
            try
            {
                HttpResponseMessage resp = Send(req.Request);
                return (IEnumerable<T>)req.ParseResponse(resp);
            }
            catch (HttpRequestException)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends one or more prepared requests. A single request goes out as a normal call; two or
        /// more are packed into one multipart batch POST. Results come back in the order of the
        /// input requests.
        /// </summary>
        public IEnumerable<object> ExecuteMultipartRequest(IEnumerable<ICrudRequestMessage> requests, string authenticationToken)
        {
            // The input is materialised once because cRequests is enumerated several times below.
            // An enumerable that is already a collection is used as is. Cast is lazy: an element
            // that is not a CrudRequestMessage throws InvalidCastException on first enumeration,
            // not here.
            var cRequests = (requests as ICollection<ICrudRequestMessage> ?? requests.ToArray()).Cast<CrudRequestMessage>();

            // make a normal send if there's only one request
            if (!cRequests.Skip(1).Any())
            {
                var req = cRequests.First();
                req.Request.Headers.Add("Authorization", authenticationToken ?? Token.Base64);
                req.Request.Headers.Add("Accept-Language", CultureInfo.CurrentUICulture.Name);
                try
                {
                    req.ResponseMessage = Send(req.Request);
                }
                catch (HttpRequestException)
                {
                    throw;
                }
                catch (Error ex)
                {
                    // The message is marked as evaluated before any decision, so its Response does
                    // not try to read a response that was never stored.
                    req.m_wasResponseEvaluated = true;
                    // intercepts WSG error for one CRUD GET requests
                    if (req.Request.Method.Equals(HttpMethod.Get) && ex.errorId != null && ex.errorId.Equals("InstanceNotFound"))
                    {
                        // Mirrors the single-item GET rule: a missing instance gives one null
                        // result rather than an exception. The error is not stored on the message
                        // in this case.
                        return new object[] { null };
                    }

                    // The error is kept on the message before rethrowing, so later reads of this
                    // message's Response can report the same failure.
                    req.m_error = ex;
                    throw;
                }
            }
            else
            {
                // A random boundary suffix keeps the batch boundary from colliding with text
                // inside the embedded requests.
                var multipart = new MultipartContent("batch", "batch_" + Guid.NewGuid());
                foreach (var req in cRequests)
                {
                    // Each request is embedded whole (method, URI, headers, body) as an
                    // application/http part. Its own Authorization and Accept-Language headers are
                    // not set on this path; only the envelope below carries them.
                    var httpContent = new HttpMessageContent(req.Request);
                    multipart.Add(httpContent);
                }
                // All batches go to the fixed base/v2.0/$btsbatch endpoint, whatever repository
                // the inner requests name.
                var req2 = new HttpRequestMessage(HttpMethod.Post, string.Format("{0}v2.0/$btsbatch", BaseAddress.AbsoluteUri)) { Content = multipart };

                req2.Headers.Add("Authorization", authenticationToken ?? Token.Base64);
                req2.Headers.Add("Accept-Language", CultureInfo.CurrentUICulture.Name);
                // A failing status on the envelope throws from Send, so no request in the batch
                // receives a response in that case.
                MultipartStreamProvider responseMultipart = Send(req2).Content.ReadAsMultipartAsync().Result;
                int responseCount = 0;
                foreach (var x in cRequests)
                {
                    // Responses are matched to requests by position only: the n-th part belongs to
                    // the n-th request. If the server returns fewer parts than requests, this
                    // indexer throws ArgumentOutOfRangeException before the count check below
                    // runs.
                    x.ResponseContent = responseMultipart.Contents[responseCount];
                    responseCount++;
                }
                // After the loop, responseCount equals the number of requests. This check
                // therefore catches extra parts in the response, not missing ones.
                if (responseMultipart.Contents.Count != responseCount)
                {
                    throw new Exception("response count doesn't match request count");
                }
            }

            // Select is lazy. Each Response is evaluated, and may throw for that item, only when
            // the caller enumerates the result, not inside this method.
            return cRequests.Select(x => x.Response);//throws exceptions
        }

        /// <summary>
        /// Attempts to read an instance from the server.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <param name="predicate">A predicate to apply at the server side. Expressed as a lambda expression on the T type properties.
        /// For example: x => x.Str == "abc". Logical or, and, greater, less and brackets are supported as well as constants.
        /// Not supported: any method calls, ArrayIndex(a[1]), Conditional (bool ? a : b), Convert((int)doubleValue), MemberAccess (x.Stuff.DoubleStructInstance.DoubleBool) </param> 
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client.</param>
        /// <returns>A read WSG instance or null if the instance was not found</returns>
        /// <remarks>It is not possible to pass int, double, struct too and step-by-step query the content here. Use full <see cref="Client.Get{T,TExpr}(System.Linq.Expressions.Expression{System.Func{T,TExpr}},System.Linq.Expressions.Expression{System.Func{T,bool}},string)"/> for this.</remarks>
        public T Get<T>(Expression<Func<T, bool>> predicate, string repositoryId, string authenticationToken)
        {
            // No property expression is given, so the select part of the query is built from an
            // empty tree. Only the predicate narrows the result.
            var request = GetRequestInternal<T, T>(null, predicate, repositoryId);
            return ExecuteSingleItemRequest(request, authenticationToken);
        }

        /// <summary>
        /// Attempts to read an instance from the server.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <typeparam name="TExpr">A child type the object is assumed to be.</typeparam>
        /// <param name="propertyAccessExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client.</param>
        /// <returns>A read WSG instance or null if the instance was not found</returns>
        public T Get<T, TExpr>(Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate, string repositoryId, string authenticationToken)
        {
            var request = GetRequestInternal(propertyAccessExpression, predicate, repositoryId);
            return ExecuteSingleItemRequest(request, authenticationToken);
        }

        /// <summary>
        /// Attempts to read an instance from the server by id.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <typeparam name="TExpr">A child type the object is assumed to be.</typeparam>
        /// <param name="id">Instance id. Guaranteed to be unique accross classes within one schema on the server</param>
        /// <param name="propertyAccessExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client.</param>
        /// <returns>A read WSG instance or null if the instance was not found</returns>
        public T Get<T, TExpr>(string id, Expression<Func<T, TExpr>> propertyAccessExpression, string repositoryId, string authenticationToken)
        {
            // The id is placed into the URL path as given, with no escaping.
            var request = GetRequestInternal(id, propertyAccessExpression, repositoryId);
            return ExecuteSingleItemRequest(request, authenticationToken);
        }

        /// <summary>
        /// Attempts to read an instance from the server by id.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <param name="id">Instance WSG id. Unique within one schema under one server</param>
        /// <param name="treeBuilder">A builder object from which a query URI will be built. It can be compared to "Expression" used elsewhere in Get functions. <see cref="ExpressionBuilder"/></param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client.</param>
        /// <returns>A read WSG instance or null if the instance was not found</returns>
        public T Get<T>(string id, IExpressionBuilder<T> treeBuilder, string repositoryId, string authenticationToken)
        {
            var request = GetRequestInternal<T>(id, treeBuilder, repositoryId);
            return ExecuteSingleItemRequest(request, authenticationToken);
        }

        /// <summary>
        /// Attempts to read an instance from the server by id.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <param name="id">Instance id. Guaranteed to be unique accross classes within one schema on the server</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client.</param>
        /// <returns>A read WSG instance or null if the instance was not found</returns>
        public T Get<T>(string id, string repositoryId, string authenticationToken)
        {
            // With a null property expression the URL has no explicit property list beyond what
            // MakeSelect derives from an empty tree.
            var request = GetRequestInternal<T, T>(id, null, repositoryId);
            return ExecuteSingleItemRequest(request, authenticationToken);
        }

        /// <summary>
        /// Prepares a request for reading an instance from the server.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <param name="predicate">A predicate to apply at the server side. Expressed as a lambda expression on the T type properties.
        /// For example: x => x.Str == "abc". Logical or, and, greater, less and brackets are supported as well as constants.
        /// Not supported: any method calls, ArrayIndex(a[1]), Conditional (bool ? a : b), Convert((int)doubleValue), MemberAccess (x.Stuff.DoubleStructInstance.DoubleBool)</param> 
        /// <returns>A read WSG instance or null if the instance was not found</returns>
        /// <remarks>It is not possible to pass int, double, struct too and step-by-step query the content here. Use full <see cref="Client.GetRequest{T,TExpr}(System.Linq.Expressions.Expression{System.Func{T,TExpr}},System.Linq.Expressions.Expression{System.Func{T,bool}},string)"/> for this.</remarks>
        public ISingleItemRequestMessage<T> GetRequest<T>(Expression<Func<T, bool>> predicate, string repositoryId)
        {
            return GetRequestInternal<T, T>(null, predicate, repositoryId);
        }

        /// <summary>
        /// Prepares a request for reading an instance from the server.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <typeparam name="TExpr">A child type the object is assumed to be.</typeparam>
        /// <param name="propertyAccessExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <returns>A read WSG instance or null if the instance was not found</returns>
        public ISingleItemRequestMessage<T> GetRequest<T, TExpr>(Expression<Func<T, TExpr>> propertyAccessExpression, string repositoryId)
        {
            return GetRequestInternal(propertyAccessExpression, null, repositoryId);
        }

        /// <summary>
        /// Prepares a request for reading an instance from the server.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <typeparam name="TExpr">A child type the object is assumed to be.</typeparam>
        /// <param name="propertyAccessExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <param name="predicate">A predicate to apply at the server side. Expressed as a lambda expression on the T type properties.
        /// For example: x => x.Str == "abc". Logical or, and, greater, less and brackets are supported as well as constants.
        /// Not supported: any method calls, ArrayIndex(a[1]), Conditional (bool ? a : b), Convert((int)doubleValue), MemberAccess (x.Stuff.DoubleStructInstance.DoubleBool) </param>
        /// <returns>A read WSG instance or null if the instance was not found</returns>
        public ISingleItemRequestMessage<T> GetRequest<T, TExpr>(Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate, string repositoryId)
        {
            return GetRequestInternal(propertyAccessExpression, predicate, repositoryId);
        }

        /// <summary>
        /// Single-item reads by predicate share the collection URL builder with paging fixed at 0
        /// and 0, so no $skip or $top is sent. The result is parsed as one item.
        /// </summary>
        private GetRequestMessage<T> GetRequestInternal<T, TExpr>(Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate, string repositoryId)
        {
            string url;
            TreeBuilder tb;
            // Ordering is always null here, so no $orderby is sent for single-item reads.
            BuildForGetRequest(propertyAccessExpression, predicate, null, repositoryId, 0, 0, out tb, out url);
            return new GetRequestMessage<T>(url, tb);
        }

        /// <summary>
        /// Prepares a request for reading an instance from the server by id.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <param name="id">Instance WSG id. Unique within one schema under one server</param>
        /// <returns>A read WSG instance or null if the instance was not found</returns>
        public ISingleItemRequestMessage<T> GetRequest<T>(string id, string repositoryId)
        {
            return GetRequestInternal<T, T>(id, null, repositoryId);
        }

        /// <summary>
        /// Attempts to read an instance from the server by id.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <param name="id">Instance id. Guaranteed to be unique accross classes within one schema on the server</param>
        /// <param name="propertyAccessExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client.</param>
        /// <returns>A read WSG instance or null if the instance was not found</returns>
        public ISingleItemRequestMessage<T> GetRequest<T, TExpr>(string id, Expression<Func<T, TExpr>> propertyAccessExpression, string repositoryId)
        {
            return GetRequestInternal(id, propertyAccessExpression, repositoryId);
        }
        /// <summary>
        /// The id is appended as a path segment: {objects url}/{id}. The select part goes after it.
        /// </summary>
        private SingleItemRequestMessage<T> GetRequestInternal<T, TExpr>(string id,  Expression<Func<T, TExpr>> propertyAccessExpression, string repositoryId)
        {
            var tb = new TreeBuilder(m_parser.GetPrefix);
            // BuildSyntaxTree is called even when the expression is null. The tree it then yields
            // decides the select part.
            tb.BuildSyntaxTree(propertyAccessExpression);

            var objectsUrlPart = new StringBuilder(string.Format("{0}/{1}", GetObjectUrl(typeof (T), repositoryId), id));
            m_parser.MakeSelect(objectsUrlPart, tb.JsonNode);
            return new GetRequestMessage<T>(objectsUrlPart.ToString(), tb);
        }

        private SingleItemRequestMessage<T> GetRequestInternal<T>(string id, IExpressionBuilder<T> treeBuilder, string repositoryId)
        {
            // The builder must be the one returned by CreateExpressionBuilder. Any other
            // IExpressionBuilder implementation fails this cast with InvalidCastException.
            var tb = (TreeBuilder<T>)treeBuilder;

            var objectsUrlPart = new StringBuilder(string.Format("{0}/{1}", GetObjectUrl(typeof(T), repositoryId), id));
            m_parser.MakeSelect(objectsUrlPart, tb.JsonNode);
            return new GetRequestMessage<T>(objectsUrlPart.ToString(), tb);
        }

        /// <summary>
        /// Attempts to read all instances from the server.
        /// </summary>
        /// <typeparam name="T">A type the objects are assumed to be. Subtypes of T may be passed as well depending on the actual type from the WSG.</typeparam>
        /// <param name="skipCount">The amount of instances to this will skip. 0 will send no "skip" query</param>
        /// <param name="top">The amount of instances to this will return. 0 will send no "skip" query</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client</param>
        /// <returns>An enumeration of instances read from the WSG</returns>
        public IEnumerable<T> GetAll<T>(string repositoryId, uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            var getRequest = GetAllRequestInternal<T,T>(null, null, null, repositoryId, skipCount, topCount);
            return ExecuteGetAllRequest(getRequest, authenticationToken);
        }

        /// <summary>
        /// Attempts to read a defined set of instances from the server given filtering options.
        /// </summary>
        /// <typeparam name="T">A type the instances are assumed to be. The actual type may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <param name="predicate">A predicate to apply at the server side. Expressed as a lambda expression on the T type properties.
        /// For example: x => x.Str == "abc". Logical or, and, greater, less and brackets are supported as well as constants.
        /// Not supported: any method calls, ArrayIndex(a[1]), Conditional (bool ? a : b), Convert((int)doubleValue), MemberAccess (x.Stuff.DoubleStructInstance.DoubleBool) </param> 
        /// <param name="skipCount">The amount of instances to this will skip. 0 will send no "skip" query</param>
        /// <param name="top">The amount of instances to this will return. 0 will send no "skip" query</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client</param>
        /// <returns>An enumeration of read instances</returns>
        /// <remarks>It is not possible to pass int, double, struct too and step-by-step query the content here. Use full <see cref="Client.GetAll{T,TExpr}(System.Linq.Expressions.Expression{System.Func{T,TExpr}})"/> for this.</remarks>
        public IEnumerable<T> GetAll<T>(Expression<Func<T, bool>> predicate, string repositoryId, uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            var getRequest = GetAllRequestInternal<T, T>(null, predicate, null, repositoryId, skipCount, topCount);
            return ExecuteGetAllRequest(getRequest, authenticationToken);
        }

        /// <summary>
        /// Attempts to read all instances from the server.
        /// </summary>
        /// <typeparam name="T">A type the instance has to be cast to. Subclasses of T might be filled depending on the actual type from WSG.</typeparam>
        /// <typeparam name="TExpr">A subclass or other member/class of T</typeparam>
        /// <param name="propertyAccessExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <param name="skipCount">The amount of instances to this will skip. 0 will send no "skip" query</param>
        /// <param name="top">The amount of instances to this will return. 0 will send no "skip" query</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client</param>
        /// <returns>An enumeration of instances</returns>
        public IEnumerable<T> GetAll<T, TExpr>(Expression<Func<T, TExpr>> propertyAccessExpression, string repositoryId, uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            var getRequest = GetAllRequestInternal(propertyAccessExpression, null, null, repositoryId, skipCount, topCount);
            return ExecuteGetAllRequest(getRequest, authenticationToken);
        }

        ///<summary>
        /// Attempts to read a defined set of instances from the server given ordering options.
        ///</summary>
        /// <typeparam name="T">A type the instances are assumed to be. The actual type may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <param name="orderbyExpression">An order expression to apply at the server side. Expressed as a lambda expression as follows:
        /// For example: x => x.Orderby(y => y.Str).OrderbyDescending(z => z.Integer). Only ThenBy, ThenByDescending, OrderBy and OrderByDescending operators are allowed. OrderBy and OrderByDescending methods can appear only once within a lambda in the outter-most part of the expression (outside of methods).</param>
        /// <param name="skipCount">The amount of instances to this will skip. 0 will send no "skip" query</param>
        /// <param name="top">The amount of instances to this will return. 0 will send no "skip" query</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client</param>
        /// <returns>An enumeration of read instances</returns>
        /// <remarks>It is not possible to pass int, double, struct too and step-by-step query the content here. Use full <see cref="Client.GetAll{T,TExpr}(System.Linq.Expressions.Expression{System.Func{T,TExpr}})"/> for this.</remarks>
        public IEnumerable<T> GetAll<T>(Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, string repositoryId, uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            var getRequest = GetAllRequestInternal<T, T>(null, null, orderbyExpression, repositoryId, skipCount, topCount);
            return ExecuteGetAllRequest(getRequest, authenticationToken);
        }

        /// <summary>
        /// Attempts to read a defined set of instances from the server given filtering and filtering options.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <typeparam name="TExpr">A child type the object is assumed to be.</typeparam>
        /// <param name="propertyAccessExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <param name="predicate">A predicate to apply at the server side. Expressed as a lambda expression on the T type properties.
        /// For example: x => x.Str == "abc". Logical or, and, greater, less and brackets are supported as well as constants.
        /// Not supported: any method calls, ArrayIndex(a[1]), Conditional (bool ? a : b), Convert((int)doubleValue), MemberAccess (x.Stuff.DoubleStructInstance.DoubleBool) </param> 
        /// <param name="skipCount">The amount of instances to this will skip. 0 will send no "skip" query</param>
        /// <param name="top">The amount of instances to this will return. 0 will send no "skip" query</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client</param>
        /// <returns>An enumeration of read WSG instance.</returns>
        public IEnumerable<T> GetAll<T, TExpr>(Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate, string repositoryId, uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            var getRequest = GetAllRequestInternal(propertyAccessExpression, predicate, null, repositoryId, skipCount, topCount);
            return ExecuteGetAllRequest(getRequest, authenticationToken);
        }

        /// <summary>
        /// Attempts to read a defined set of instances from the server given filtering and ordering options.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <typeparam name="TExpr">A child type the object is assumed to be.</typeparam>
        /// <param name="propertyAccessExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <param name="orderbyExpression">An order expression to apply at the server side. Expressed as a lambda expression as follows:
        /// For example: x => x.Orderby(y => y.Str).OrderbyDescending(z => z.Integer). Only ThenBy, ThenByDescending, OrderBy and OrderByDescending operators are allowed. OrderBy and OrderByDescending methods can appear only once within a lambda in the outter-most part of the expression (outside of methods).</param>
        /// <param name="skipCount">The amount of instances to this will skip. 0 will send no "skip" query</param>
        /// <param name="top">The amount of instances to this will return. 0 will send no "skip" query</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client</param>
        /// <returns>An enumeration of read WSG instance.</returns>
        public IEnumerable<T> GetAll<T>(Expression<Func<T, bool>> predicate, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, string repositoryId, uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            var getRequest = GetAllRequestInternal<T,T>(null, predicate, orderbyExpression, repositoryId, skipCount, topCount);
            return ExecuteGetAllRequest(getRequest, authenticationToken);
        }

        /// <summary>
        /// Attempts to read a defined set of instances from the server given filtering, ordering and filtering options.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <typeparam name="TExpr">A child type the object is assumed to be.</typeparam>
        /// <param name="propertyAccessExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <param name="predicate">A predicate to apply at the server side. Expressed as a lambda expression on the T type properties.
        /// For example: x => x.Str == "abc". Logical or, and, greater, less and brackets are supported as well as constants.
        /// Not supported: any method calls, ArrayIndex(a[1]), Conditional (bool ? a : b), Convert((int)doubleValue), MemberAccess (x.Stuff.DoubleStructInstance.DoubleBool) </param> 
        /// <param name="orderbyExpression">An order expression to apply at the server side. Expressed as a lambda expression as follows:
        /// For example: x => x.Orderby(y => y.Str).OrderbyDescending(z => z.Integer). Only ThenBy, ThenByDescending, OrderBy and OrderByDescending operators are allowed. OrderBy and OrderByDescending methods can appear only once within a lambda in the outter-most part of the expression (outside of methods).</param>
        /// <param name="skipCount">The amount of instances to this will skip. 0 will send no "skip" query</param>
        /// <param name="top">The amount of instances to this will return. 0 will send no "skip" query</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client</param>
        /// <returns>An enumeration of read WSG instance.</returns>
        public IEnumerable<T> GetAll<T, TExpr>(Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, string repositoryId, uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            var getRequest = GetAllRequestInternal(propertyAccessExpression, null, orderbyExpression, repositoryId, skipCount, topCount);
            return ExecuteGetAllRequest(getRequest, authenticationToken);
        }

        /// <summary>
        /// Attempts to read a defined set of instances from the server given filtering, ordering and filtering options.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <param name="predicate">A predicate to apply at the server side. Expressed as a lambda expression on the T type properties.
        /// For example: x => x.Str == "abc". Logical or, and, greater, less and brackets are supported as well as constants.
        /// Not supported: any method calls, ArrayIndex(a[1]), Conditional (bool ? a : b), Convert((int)doubleValue), MemberAccess (x.Stuff.DoubleStructInstance.DoubleBool) </param> 
        /// <param name="orderbyExpression">An order expression to apply at the server side. Expressed as a lambda expression as follows:
        /// For example: x => x.Orderby(y => y.Str).OrderbyDescending(z => z.Integer). Only ThenBy, ThenByDescending, OrderBy and OrderByDescending operators are allowed. OrderBy and OrderByDescending methods can appear only once within a lambda in the outter-most part of the expression (outside of methods).</param>
        /// <param name="skipCount">The amount of instances to this will skip. 0 will send no "skip" query</param>
        /// <param name="top">The amount of instances to this will return. 0 will send no "skip" query</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client</param>
        /// <returns>An enumeration of read WSG instance.</returns>
        public IEnumerable<T> GetAll<T, TExpr>(Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, string repositoryId, uint skipCount = 0, uint topCount = 0, string authenticationToken = null)
        {
            var getRequest = GetAllRequestInternal(propertyAccessExpression, predicate, orderbyExpression, repositoryId, skipCount, topCount);
            return ExecuteGetAllRequest(getRequest, authenticationToken);
        }

        /// <summary>
        /// Attempts to read a defined set of instances from the server given filtering and filtering options.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <param name="predicate">A predicate to apply at the server side. Expressed as a lambda expression on the T type properties.
        /// For example: x => x.Str == "abc". Logical or, and, greater, less and brackets are supported as well as constants.
        /// Not supported: any method calls, ArrayIndex(a[1]), Conditional (bool ? a : b), Convert((int)doubleValue), MemberAccess (x.Stuff.DoubleStructInstance.DoubleBool) </param> 
        /// <param name="skipCount">The amount of instances to this will skip. 0 will send no "skip" query</param>
        /// <param name="top">The amount of instances to this will return. 0 will send no "skip" query</param>
        /// <returns>An IGetAllRequestMessage. Can be used for sending through ExecuteGetAllRequest.</returns>
        /// <remarks>It is not possible to pass int, double, struct too and step-by-step query the content here. Use full <see cref="Client.GetAll{T,TExpr}(System.Linq.Expressions.Expression{System.Func{T,TExpr}})"/> for this.</remarks>
        public IGetAllRequestMessage<T> GetAllRequest<T>(string repositoryId, uint skipCount = 0, uint topCount = 0)
        {
            return GetAllRequestInternal<T, T>(null, null, null, repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Attempts to read a defined set of instances from the server given filtering and filtering options.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <param name="predicate">A predicate to apply at the server side. Expressed as a lambda expression on the T type properties.
        /// For example: x => x.Str == "abc". Logical or, and, greater, less and brackets are supported as well as constants.
        /// Not supported: any method calls, ArrayIndex(a[1]), Conditional (bool ? a : b), Convert((int)doubleValue), MemberAccess (x.Stuff.DoubleStructInstance.DoubleBool) </param> 
        /// <param name="skipCount">The amount of instances to this will skip. 0 will send no "skip" query</param>
        /// <param name="top">The amount of instances to this will return. 0 will send no "skip" query</param>
        /// <returns>An IGetAllRequestMessage. Can be used for sending through ExecuteGetAllRequest.</returns>
        /// <remarks>It is not possible to pass int, double, struct too and step-by-step query the content here. Use full <see cref="Client.GetAll{T,TExpr}(System.Linq.Expressions.Expression{System.Func{T,TExpr}})"/> for this.</remarks>
        public IGetAllRequestMessage<T> GetAllRequest<T>(Expression<Func<T, bool>> predicate, string repositoryId, uint skipCount = 0, uint topCount = 0)
        {
            return GetAllRequestInternal<T, T>(null, predicate, null, repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Attempts to read a defined set of instances from the server.
        /// </summary>
        /// <typeparam name="T">A type the instance has to be cast to. Subclasses of T might be filled depending on the actual type from WSG.</typeparam>
        /// <typeparam name="TExpr">A subclass or other member/class of T</typeparam>
        /// <param name="propertyAccessExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <param name="skipCount">The amount of instances to this will skip. 0 will send no "skip" query</param>
        /// <param name="top">The amount of instances to this will return. 0 will send no "skip" query</param>
        /// <returns>An IGetAllRequestMessage. Can be used for sending through ExecuteGetAllRequest.</returns>
        public IGetAllRequestMessage<T> GetAllRequest<T, TExpr>(Expression<Func<T, TExpr>> propertyAccessExpression, string repositoryId, uint skipCount = 0, uint topCount = 0)
        {
            return GetAllRequestInternal(propertyAccessExpression, null, null, repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Attempts to read a defined set of instances from the server given ordering options.
        /// </summary>
        /// <typeparam name="T">A type the instances are assumed to be. The actual type may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <param name="orderbyExpression">An order expression to apply at the server side. Expressed as a lambda expression as follows:
        /// For example: x => x.Orderby(y => y.Str).OrderbyDescending(z => z.Integer). Only ThenBy, ThenByDescending, OrderBy and OrderByDescending operators are allowed. OrderBy and OrderByDescending methods can appear only once within a lambda in the outter-most part of the expression (outside of methods).</param>
        /// <param name="skipCount">The amount of instances to this will skip. 0 will send no "skip" query</param>
        /// <param name="top">The amount of instances to this will return. 0 will send no "skip" query</param>
        /// <returns>An IGetAllRequestMessage. Can be used for sending through ExecuteGetAllRequest.</returns>
        /// <remarks>It is not possible to pass int, double, struct too and step-by-step query the content here. Use full <see cref="Client.GetAll{T,TExpr}(System.Linq.Expressions.Expression{System.Func{T,TExpr}})"/> for this.</remarks>
        public IGetAllRequestMessage<T> GetAllRequest<T>(Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, string repositoryId, uint skipCount = 0, uint topCount = 0)
        {
            return GetAllRequestInternal<T, T>(null, null, orderbyExpression, repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Attempts to read a defined set of instances from the server given filtering and filtering options.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <typeparam name="TExpr">A child type the object is assumed to be.</typeparam>
        /// <param name="propertyAccessExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <param name="predicate">A predicate to apply at the server side. Expressed as a lambda expression on the T type properties.
        /// For example: x => x.Str == "abc". Logical or, and, greater, less and brackets are supported as well as constants.
        /// Not supported: any method calls, ArrayIndex(a[1]), Conditional (bool ? a : b), Convert((int)doubleValue), MemberAccess (x.Stuff.DoubleStructInstance.DoubleBool) </param> 
        /// <param name="skipCount">The amount of instances to this will skip. 0 will send no "skip" query</param>
        /// <param name="top">The amount of instances to this will return. 0 will send no "skip" query</param>
        /// <returns>An IGetAllRequestMessage. Can be used for sending through ExecuteGetAllRequest.</returns>
        public IGetAllRequestMessage<T> GetAllRequest<T, TExpr>(Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate, string repositoryId, uint skipCount = 0, uint topCount = 0)
        {
            return GetAllRequestInternal(propertyAccessExpression, predicate, null, repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Attempts to read a defined set of instances from the server given filtering, ordering and filtering options.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <typeparam name="TExpr">A child type the object is assumed to be.</typeparam>
        /// <param name="propertyAccessExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <param name="orderbyExpression">An order expression to apply at the server side. Expressed as a lambda expression as follows:
        /// For example: x => x.Orderby(y => y.Str).OrderbyDescending(z => z.Integer). Only ThenBy, ThenByDescending, OrderBy and OrderByDescending operators are allowed. OrderBy and OrderByDescending methods can appear only once within a lambda in the outter-most part of the expression (outside of methods).</param>
        /// <param name="skipCount">The amount of instances to this will skip. 0 will send no "skip" query</param>
        /// <param name="top">The amount of instances to this will return. 0 will send no "skip" query</param>
        /// <returns>An IGetAllRequestMessage. Can be used for sending through ExecuteGetAllRequest.</returns>
        public IGetAllRequestMessage<T> GetAllRequest<T, TExpr>(Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, string repositoryId, uint skipCount = 0, uint topCount = 0)
        {
            return GetAllRequestInternal(propertyAccessExpression, null, orderbyExpression, repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Attempts to read a defined set of instances from the server given filtering, ordering and filtering options.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <typeparam name="TExpr">A child type the object is assumed to be.</typeparam>
        /// <param name="propertyAccessExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <param name="predicate">A predicate to apply at the server side. Expressed as a lambda expression on the T type properties.
        /// For example: x => x.Str == "abc". Logical or, and, greater, less and brackets are supported as well as constants.
        /// Not supported: any method calls, ArrayIndex(a[1]), Conditional (bool ? a : b), Convert((int)doubleValue), MemberAccess (x.Stuff.DoubleStructInstance.DoubleBool) </param> 
        /// <param name="orderbyExpression">An order expression to apply at the server side. Expressed as a lambda expression as follows:
        /// For example: x => x.Orderby(y => y.Str).OrderbyDescending(z => z.Integer). Only ThenBy, ThenByDescending, OrderBy and OrderByDescending operators are allowed. OrderBy and OrderByDescending methods can appear only once within a lambda in the outter-most part of the expression (outside of methods).</param>
        /// <param name="skipCount">The amount of instances to this will skip. 0 will send no "skip" query</param>
        /// <param name="top">The amount of instances to this will return. 0 will send no "skip" query</param>
        /// <returns>An IGetAllRequestMessage. Can be used for sending through ExecuteGetAllRequest.</returns>
        public IGetAllRequestMessage<T> GetAllRequest<T>(Expression<Func<T, bool>> predicate, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, string repositoryId, uint skipCount = 0, uint topCount = 0)
        {
            return GetAllRequestInternal<T,T>(null, predicate, orderbyExpression, repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Attempts to read a defined set of instances from the server given filtering, ordering and filtering options.
        /// </summary>
        /// <typeparam name="T">A type the object is assumed to be. The actual returned object may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <typeparam name="TExpr">A child type the object is assumed to be.</typeparam>
        /// <param name="propertyAccessExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <param name="predicate">A predicate to apply at the server side. Expressed as a lambda expression on the T type properties.
        /// For example: x => x.Str == "abc". Logical or, and, greater, less and brackets are supported as well as constants.
        /// Not supported: any method calls, ArrayIndex(a[1]), Conditional (bool ? a : b), Convert((int)doubleValue), MemberAccess (x.Stuff.DoubleStructInstance.DoubleBool) </param> 
        /// <param name="orderbyExpression">An order expression to apply at the server side. Expressed as a lambda expression as follows:
        /// For example: x => x.Orderby(y => y.Str).OrderbyDescending(z => z.Integer). Only ThenBy, ThenByDescending, OrderBy and OrderByDescending operators are allowed. OrderBy and OrderByDescending methods can appear only once within a lambda in the outter-most part of the expression (outside of methods).</param>
        /// <param name="skipCount">The amount of instances to this will skip. 0 will send no "skip" query</param>
        /// <param name="top">The amount of instances to this will return. 0 will send no "skip" query</param>
        /// <returns>An IGetAllRequestMessage. Can be used for sending through ExecuteGetAllRequest.</returns>
        public IGetAllRequestMessage<T> GetAllRequest<T, TExpr>(Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, string repositoryId, uint skipCount = 0, uint topCount = 0)
        {
            return GetAllRequestInternal(propertyAccessExpression, predicate, orderbyExpression, repositoryId, skipCount, topCount);
        }

        /// <summary>
        /// Builds the query URL in a fixed order: select, then $filter, then $orderby, then $skip,
        /// then $top. Each optional part is joined with " &amp; ". For example, skipCount 20 and
        /// topCount 10 append " &amp; $skip=20 &amp; $top=10".
        /// </summary>
        private void BuildForGetRequest<T, TExpr>(Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, string repositoryId, uint skipCount, uint topCount, out TreeBuilder treeBuilder, out string uri)
        {
            treeBuilder = new TreeBuilder(m_parser.GetPrefix);
            // The tree is built before the URL because MakeSelect reads its JsonNode. The same
            // tree is handed back to parse the response.
            treeBuilder.BuildSyntaxTree(propertyAccessExpression);

            var objectsUrlPart = new StringBuilder(GetObjectUrl(typeof(T), repositoryId));
            m_parser.MakeSelect(objectsUrlPart, treeBuilder.JsonNode);
            // The filter text is appended into the same buffer by the builder. The predicate's
            // parameter is not used, only its body.
            if (predicate != null)
            {
                objectsUrlPart.Append(" & $filter=");
                m_filter.Build(predicate.Body, objectsUrlPart);
            };
            // Only the body of the ordering lambda is translated. The outer IEnumerable parameter
            // is discarded.
            if (orderbyExpression != null)
            {
                objectsUrlPart.Append(" & $orderby=");
                m_sorter.Build(orderbyExpression.Body, objectsUrlPart);
            }
            // Zero means "not set", so there is no way to ask for $skip=0 or $top=0 explicitly.
            // The unsigned type rules out negative values.
            if (skipCount > 0)
                objectsUrlPart.AppendFormat(" & $skip={0}", skipCount);
            if (topCount > 0)
                objectsUrlPart.AppendFormat(" & $top={0}", topCount);

            uri = objectsUrlPart.ToString();
        }

        private GetAllRequestMessage<T> GetAllRequestInternal<T, TExpr>(Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate, Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, string repositoryId, uint skipCount, uint topCount)
        {
            string url;
            TreeBuilder tb;
            BuildForGetRequest(propertyAccessExpression, predicate, orderbyExpression, repositoryId, skipCount, topCount, out tb, out url);
            return new GetAllRequestMessage<T>(url, tb);
        }


        /// <summary>
        /// Creates an instance on the server and returns a read instance (one field can be different)
        /// </summary>
        /// <typeparam name="T">A type the WSG will be assumed to be. The actual returned type may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <typeparam name="TOut">A subclass or other member/class of T</typeparam>
        /// <param name="input">An instance that the server should be creating</param>
        /// <param name="outExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client.</param>
        /// <param name="ignoreNullValues">Whether to include NULL properties of the input to the request</param>
        /// <returns>A WSG instance read back from the server</returns>
        public T Create<T, TOut>(IExpressionBuilder<T> treeBuilder, Expression<Func<T, TOut>> outExpression, string repositoryId, string authenticationToken, bool ignoreNullValues = true)
        {
            var createRequest = CreateRequestInternal(treeBuilder, outExpression, repositoryId, ignoreNullValues);
			return ExecuteSingleItemRequest(createRequest, authenticationToken);
        }

        /// <summary>
        /// Saves an instance on the server and returns a read instance (one field can be different)
        /// </summary>
        /// <param name="input">An instance that the server should be creating</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client.</param>
        /// <param name="ignoreNullValues">Whether to include NULL properties of the input to the request</param>
        /// <returns>A WSG instance read back from the server</returns>
        public T Create<T>(T input, string repositoryId, string authenticationToken, bool ignoreNullValues = true)
        {
            return Create<T, T, T>(input, null, null, repositoryId, authenticationToken, ignoreNullValues);
        }

        /// <summary>
        /// Saves an instance on the server and returns a read instance (one field can be different)
        /// </summary>
        /// <typeparam name="T">A type the WSG will be assumed to be. The actual returned type may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <typeparam name="TIn">A subclass or other member/class of T. To be used in case that the object to be saved on the server is a subclass of T.</typeparam>
        /// <param name="input">An instance that the server should be creating</param>
        /// <param name="inExpression">An expression specifying which properties to create the input instance with</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client.</param>
        /// <param name="ignoreNullValues">Whether to include NULL properties of the input to the request</param>
        /// <returns>A WSG instance read back from the server</returns>
        public T Create<T, TIn>(T input, Expression<Func<T, TIn>> inExpression, string repositoryId, string authenticationToken, bool ignoreNullValues = true)
        {
            return Create<T, TIn, TIn>(input, inExpression, null, repositoryId, authenticationToken, ignoreNullValues);
        }

        /// <summary>
        /// Saves an instance on the server and returns a read instance (one field can be different)
        /// </summary>
        /// <typeparam name="T">A type the WSG will be assumed to be. The actual returned type may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <typeparam name="TIn">A subclass or other member/class of T. To be used in case that the object to be saved on the server is a subclass of T.</typeparam>
        /// <typeparam name="TOut">A subclass or other member/class of T</typeparam>
        /// <param name="input">An instance that the server should be creating</param>
        /// <param name="inExpression">An expression specifying which properties to create the input instance with</param>
        /// <param name="outExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client.</param>
        /// <param name="ignoreNullValues">Whether to include NULL properties of the input to the request</param>
        /// <returns>A WSG instance read back from the server</returns>
        public T Create<T, TIn, TOut>(T input, Expression<Func<T, TIn>> inExpression, Expression<Func<T, TOut>> outExpression, string repositoryId, string authenticationToken, bool ignoreNullValues = true)
        {
            var createRequest = CreateRequestInternal(input, inExpression, outExpression, repositoryId, ignoreNullValues);
			return ExecuteSingleItemRequest(createRequest, authenticationToken);
        }

        public ICreateRequestMessage<T> CreateRequest<T, TOut>(IExpressionBuilder<T> treeBuilder, Expression<Func<T, TOut>> outExpression, string repositoryId, bool ignoreNullValues = true)
        {
            return CreateRequestInternal(treeBuilder, outExpression, repositoryId, ignoreNullValues);
        }
        public ICreateRequestMessage<T> CreateRequest<T>(IExpressionBuilder<T> treeBuilder, string repositoryId, bool ignoreNullValues = true)
        {
            return CreateRequestInternal<T, T>(treeBuilder, null, repositoryId, ignoreNullValues);
        }

        public ICreateRequestMessage<T> CreateRequest<T, TIn>(T input, Expression<Func<T, TIn>> inExpression, string repositoryId, bool ignoreNullValues = true)
        {
            return CreateRequest<T, TIn, TIn>(input, inExpression, null, repositoryId, ignoreNullValues);
        }
        public ICreateRequestMessage<T> CreateRequest<T, TIn, TOut>(T input, Expression<Func<T, TIn>> inExpression, Expression<Func<T, TOut>> outExpression, string repositoryId, bool ignoreNullValues = true)
        {
            return CreateRequestInternal(input, inExpression, outExpression, repositoryId, ignoreNullValues);
        }
        public ICreateRequestMessage<T> CreateRequest<T, TOut>(T input, IExpressionBuilder<T> inTreeBuilder, Expression<Func<T, TOut>> outExpression, string repositoryId, bool ignoreNullValues = true)
        {
            return CreateRequestInternal(input, inTreeBuilder, outExpression, repositoryId, ignoreNullValues);
        }

        /// <summary>
        /// Creates from an expression builder. Its Data entries are serialized one by one, and each
        /// later entry's "instance" object is merged into the first one's. The builder must hold at
        /// least one entry, or First throws InvalidOperationException.
        /// </summary>
        private CreateRequestMessage<T> CreateRequestInternal<T, TOut>(IExpressionBuilder<T> treeBuilder, Expression<Func<T, TOut>> outExpression, string repositoryId, bool ignoreNullValues)
        {
            var outTreeBuilder = new TreeBuilder(m_parser.GetPrefix);
            // Without an output expression, the fields to read back are taken by reflection over
            // all of T.
            if (outExpression != null)
            {
                outTreeBuilder.BuildSyntaxTreeByExpr(outExpression);
            }
            else
            {
                outTreeBuilder.BuildSyntaxTreeByReflection(typeof(T));
            }
            // ToArray fixes the order once. The first entry decides the envelope, and the rest
            // only contribute properties.
            var pairs = ((TreeBuilder<T>)treeBuilder).Data.ToArray();
            var serializedInput1 = pairs.First();
            var jsonNode = serializedInput1.Value.ObjNode;
            var serializedInput = m_parser.SerializeObject(serializedInput1.Key, jsonNode, Parser.SerializationReason.Create,  ignoreNullValues);
            for(int i = 1; i < pairs.Length; ++i)
            {
                var kvp = pairs[i];
                // Only the "instance" object of later entries is merged. Any other top-level
                // members they produce are dropped.
                Parser.Merge((JObject)serializedInput["instance"], (JObject) m_parser.SerializeObject(kvp.Key, kvp.Value.ObjNode, Parser.SerializationReason.Create, ignoreNullValues)["instance"]);
            }
            var inputString = serializedInput.ToString();
            return CreateRequestInternal<T>(inputString, repositoryId, outTreeBuilder);
        }
        internal CreateRequestMessage<T> CreateRequestInternal<T,TOut>(T input, IExpressionBuilder<T> inTreeBuilder, Expression<Func<T, TOut>> outExpression, string repositoryId, bool ignoreNullValues = true)
        {
            var outTreeBuilder = new TreeBuilder(m_parser.GetPrefix);
            if (outExpression != null)
            {
                outTreeBuilder.BuildSyntaxTreeByExpr(outExpression);
            }
            else
            {
                outTreeBuilder.BuildSyntaxTreeByReflection(typeof(T));
            }
            // The input builder's tree decides which members of input are written. It must come
            // from CreateExpressionBuilder, or the cast fails.
            var serializedInput = m_parser.SerializeObject(input, ((TreeBuilder<T>)inTreeBuilder).ObjNode, Parser.SerializationReason.Create, ignoreNullValues);
            var inputString = serializedInput.ToString();
            return CreateRequestInternal<T>(inputString, repositoryId, outTreeBuilder);
        }

        internal CreateRequestMessage<T> CreateRequestInternal<T, TIn, TOut>(T input, Expression<Func<T, TIn>> inExpression, Expression<Func<T, TOut>> outExpression, string repositoryId, bool ignoreNullValues = true)
        {
            var inTreeBuilder = new TreeBuilder(m_parser.GetPrefix);
            // Without an input expression, every member of T found by reflection is serialized,
            // subject to ignoreNullValues.
            if (inExpression == null)
            {
                inTreeBuilder.BuildSyntaxTreeByReflection(typeof(T));
            }
            else
            {
                inTreeBuilder.BuildSyntaxTreeByExpr(inExpression);
            }
            var outTreeBuilder = new TreeBuilder(m_parser.GetPrefix);
            if (outExpression != null)
            {
                outTreeBuilder.BuildSyntaxTreeByExpr(outExpression);
            }
            else
            {
                outTreeBuilder.BuildSyntaxTreeByReflection(typeof(T));
            }
            var serializedInput = m_parser.SerializeObject(input, inTreeBuilder.ObjNode, Parser.SerializationReason.Create, ignoreNullValues);
            var inputString = serializedInput.ToString();
            return CreateRequestInternal<T>(inputString, repositoryId, outTreeBuilder);

        }

        /// <summary>
        /// A create is a POST-style request to the collection URL with no id. The JSON body is sent
        /// as UTF-8 "application/json".
        /// </summary>
        private CreateRequestMessage<T> CreateRequestInternal<T>(string content, string repositoryId, ITreeBuilder outTreeBuilder)
        {
            return new CreateRequestMessage<T>(GetObjectUrl(typeof(T), repositoryId), outTreeBuilder)
            {
                Request = {Content = new StringContent(content, Encoding.UTF8, "application/json")}
            };
        }

        /// <summary>
        /// Updates an instance on the server and returns an updated instance (depending on outExpression). Does not update "read-only" properties
        /// </summary>
        /// <typeparam name="T">A type the WSG will be assumed to be. The actual returned type may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <param name="id">Instance id. Guaranteed to be unique accross classes within one schema on the server</param>
        /// <param name="input">An instance that the server should be creating</param>
        /// <param name="inExpression">An expression specifying which properties to create the input instance with</param>
        /// <param name="outExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client.</param>
        /// <returns>A WSG instance read back from the server</returns>
        public T Update<T, TIn>(string id, T input, Expression<Func<T, TIn>> inExpression, string repositoryId, string authenticationToken)
        {
            return Update<T, TIn, T>(id, input, inExpression, null, repositoryId, authenticationToken);
        }

        /// <summary>
        /// Updates an instance on the server and returns an updated instance (depending on outExpression). Does not update "read-only" properties
        /// </summary>
        /// <typeparam name="T">A type the WSG will be assumed to be. The actual returned type may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <typeparam name="TIn">A subclass or other member/class of T. To be used in case that the object to be saved on the server is a subclass of T.</typeparam>
        /// <param name="id">Instance id. Guaranteed to be unique accross classes within one schema on the server</param>
        /// <param name="input">An instance that the server should be creating</param>
        /// <param name="inExpression">An expression specifying which properties to create the input instance with</param>
        /// <param name="outExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client.</param>
        /// <returns>A WSG instance read back from the server</returns>
        public T Update<T, TIn, TOut>(string id, T input, Expression<Func<T, TIn>> inExpression, Expression<Func<T, TOut>> outExpression, string repositoryId, string authenticationToken)
        {
            var updateRequest = UpdateRequestInternal(id, input, inExpression, outExpression, repositoryId);
            return ExecuteSingleItemRequest(updateRequest, authenticationToken);
        }

        /// <summary>
        /// Updates an instance on the server and returns an updated instance (depending on outExpression). Does not update "read-only" properties
        /// </summary>
        /// <typeparam name="T">A type the WSG will be assumed to be. The actual returned type may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <param name="id">Instance id. Guaranteed to be unique accross classes within one schema on the server</param>
        /// <param name="treeBuilder">A builder object from which a query URI will be built. It can be compared to "Expression" used elsewhere in Get functions. <see cref="ExpressionBuilder"/></param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client.</param>
        /// <returns>A WSG instance read back from the server</returns>
        public T Update<T>(string id, IExpressionBuilder<T> treeBuilder, string repositoryId, string authenticationToken)
        {
            var updateRequest = UpdateRequestInternal<T, T>(id, treeBuilder, null, repositoryId);
            return ExecuteSingleItemRequest(updateRequest, authenticationToken);
        }

        /// <summary>
        /// Updates an instance on the server and returns an updated instance (depending on outExpression). Does not update "read-only" properties
        /// </summary>
        /// <typeparam name="T">A type the WSG will be assumed to be. The actual returned type may be a subclass of T depending on the actual type from the WSG</typeparam>
        /// <param name="id">Instance id. Guaranteed to be unique accross classes within one schema on the server</param>
        /// <param name="treeBuilder">A builder object from which a query URI will be built. It can be compared to "Expression" used elsewhere in Get functions. <see cref="ExpressionBuilder"/></param>
        /// <param name="outExpression">An expression specifying which properties to include in the response. Absolutely needed if the instance type is a plain "WSG" type, but recommended for any other schema.
        /// For example, a schema can have multiple classes for one type of instance - "reserved", "active", "deleted", etc. By creating a <see cref="GameObject"/> instance this way, the actual class 
        /// will be "unknown" and the caller will be able to read only properties that are common to all classes - "Scale", "Position", "Type".
        /// This expression together with <paramref name="predicate"/> are used to build a query URI. 
        /// For example let's say we are trying to Get an instance of type <c>Dog</c> by calling <c>client.Get&lt;Animal&gt;(x => x.Name == "Rufus", y => new Dog{Data.NumTeeth = y.NumTeeth, Data.Color = y.Color})</c>
        /// We know that our instance is of most DERIVED class which needs to have parameters NumTeeth and Color. To tell server to fetch those out, <paramref name="propertyAccessExpression"/> 
        /// needs to point at least to the most derived properties.</param>
        /// <param name="autheticationToken">An encrypted authetication token provided by the WSG authenticaion service. If null, it will be taken from the Client.</param>
        /// <returns>A WSG instance read back from the server</returns>
        public T Update<T, TOut>(string id, IExpressionBuilder<T> treeBuilder, Expression<Func<T, TOut>> outExpression, string repositoryId, string authenticationToken)
        {
	        var updateRequest = UpdateRequestInternal(id, treeBuilder, outExpression, repositoryId);
			return ExecuteSingleItemRequest(updateRequest, authenticationToken);
        }

        public ISingleItemRequestMessage<T> UpdateRequest<T, TIn>(string id, T input, Expression<Func<T, TIn>> inExpression, string repositoryId)
        {
            return UpdateRequest<T, TIn, T>(id, input, inExpression, null, repositoryId);
        }
        public ISingleItemRequestMessage<T> UpdateRequest<T, TIn, TOut>(string id, T input, Expression<Func<T, TIn>> inExpression, Expression<Func<T, TOut>> outExpression, string repositoryId)
        {
            return UpdateRequestInternal(id, input, inExpression, outExpression, repositoryId);
        }
        public ISingleItemRequestMessage<T> UpdateRequest<T, TOut>(string id, IExpressionBuilder<T> treeBuilder, Expression<Func<T, TOut>> outExpression, string repositoryId)
        {
            return UpdateRequestInternal(id, treeBuilder, outExpression, repositoryId);
        }
        public ISingleItemRequestMessage<T> UpdateRequest<T>(string id, IExpressionBuilder<T> treeBuilder, string repositoryId)
        {
            return UpdateRequestInternal<T, T>(id, treeBuilder, null, repositoryId);
        }

        /// <summary>
        /// Updates are serialized with ignoreNullValues false, so null members named by
        /// inExpression are sent and reach the server as nulls.
        /// </summary>
        private SingleItemRequestMessage<T> UpdateRequestInternal<T, TIn, TOut>(string id, T input, Expression<Func<T, TIn>> inExpression, Expression<Func<T, TOut>> outExpression, string repositoryId)
        {
            var inTreeBuilder = new TreeBuilder(m_parser.GetPrefix);
            // Unlike create, there is no reflection fallback for the input. The expression alone
            // decides which members are written.
            inTreeBuilder.BuildSyntaxTreeByExpr(inExpression);
            var outTreeBuilder = new TreeBuilder(m_parser.GetPrefix);
            if (outExpression != null)
            {
                outTreeBuilder.BuildSyntaxTreeByExpr(outExpression);
            }
            else
            {
                outTreeBuilder.BuildSyntaxTreeByReflection(typeof(T));
            }
            var serializedInput = m_parser.SerializeObject(input, inTreeBuilder.ObjNode, Parser.SerializationReason.Update, false);
            ((JObject)serializedInput["instance"]).Add(new JProperty("instanceId", id));
            // The id appears both in the URL path and as "instanceId" inside the body's "instance"
            // object.
            var url = string.Format("{0}/{1}", GetObjectUrl(typeof(T), repositoryId), id);
            return new UpdateRequestMessage<T>(url, outTreeBuilder)
            {
                Request = { Content = new StringContent(serializedInput.ToString(), Encoding.UTF8, "application/json") }
            };

        }
        /// <summary>
        /// Builder-based update: the first Data entry gives the envelope and later entries are
        /// merged into its "instance" object. With no entries, serializedInput stays null and the
        /// instanceId step throws NullReferenceException.
        /// </summary>
        private SingleItemRequestMessage<T> UpdateRequestInternal<T, TOut>(string id, IExpressionBuilder<T> treeBuilder, Expression<Func<T, TOut>> outExpression, string repositoryId)
        {
            var outTreeBuilder = new TreeBuilder(m_parser.GetPrefix);
            if (outExpression != null)
            {
                outTreeBuilder.BuildSyntaxTreeByExpr(outExpression);
            }
            else
            {
                outTreeBuilder.BuildSyntaxTreeByReflection(typeof(T));
            }
            // Data is enumerated directly, without a copy, so its own order decides which entry
            // forms the envelope.
            var pairs = ((TreeBuilder<T>)treeBuilder).Data;
            JObject serializedInput = null;
            foreach (var treeBuilderPair in pairs)
            {
                // Null here means "no entry serialized yet", which only the first iteration sees.
                if (serializedInput == null)
                {
                    serializedInput = m_parser.SerializeObject(treeBuilderPair.Key, treeBuilderPair.Value.ObjNode, Parser.SerializationReason.Update, false);
                }
                else
                {
                    Parser.Merge((JObject)serializedInput["instance"], (JObject)m_parser.SerializeObject(treeBuilderPair.Key, treeBuilderPair.Value.ObjNode, Parser.SerializationReason.Update, false)["instance"]);
                }                
            }
            ((JObject)serializedInput["instance"]).Add(new JProperty("instanceId", id));
            // The id is placed into the path unescaped, the same as for reads.
            var url = string.Format("{0}/{1}", GetObjectUrl(typeof(T), repositoryId), id);
            return new UpdateRequestMessage<T>(url, outTreeBuilder)
            {
                Request = { Content = new StringContent(serializedInput.ToString(), Encoding.UTF8, "application/json") }
            };
        }

        /// <summary>
        /// Deletes with a body that holds the chosen members of input plus "instanceId". The
        /// response content is not parsed or returned.
        /// </summary>
        public void Delete<T, TIn>(string id, T input, Expression<Func<T, TIn>> propertyAccessExpression, string repositoryId, string authenticationToken, bool ignoreNullValues = true)
        {
            var updateRequest = DeleteRequestInternal(id, input, propertyAccessExpression, repositoryId, ignoreNullValues);
            ExecuteDeleteRequest(updateRequest, authenticationToken);
        }

        /// <summary>
        /// Deletes by id alone. The request carries no body.
        /// </summary>
        public void Delete<T>(string id, string repositoryId, string authenticationToken)
        {
	        var updateRequest = DeleteRequestInternal<T>(id, repositoryId);
			ExecuteDeleteRequest(updateRequest, authenticationToken);
		}

        /// <summary>
        /// Only the status matters here. Send throws for any non-success code, and a missing
        /// instance is not converted to a silent result as it is for GETs.
        /// </summary>
        private void ExecuteDeleteRequest<T>(DeleteRequestMessage<T> req, string authenticationToken)
        {
            req.Request.Headers.Add("Authorization", authenticationToken ?? Token.Base64);
            req.Request.Headers.Add("Accept-Language", CultureInfo.CurrentUICulture.Name);
            try
            {
                Send(req.Request);
            }
            catch (HttpRequestException)
            {
                throw;
            }
        }

        public IDeleteRequestMessage<T> DeleteRequest<T, TIn>(string id, T input, Expression<Func<T, TIn>> propertyAccessExpression, string repositoryId, bool ignoreNullValues = true)
        {
            return DeleteRequestInternal(id, input, propertyAccessExpression, repositoryId, ignoreNullValues);
        }

        /// <summary>
        /// The body is built with SerializationReason.Update, the same as updates, but nulls are
        /// skipped by default through ignoreNullValues.
        /// </summary>
        private DeleteRequestMessage<T> DeleteRequestInternal<T, TIn>(string id, T input, Expression<Func<T, TIn>> propertyAccessExpression, string repositoryId, bool ignoreNullValues = true)
        {
            var inTreeBuilder = new TreeBuilder(m_parser.GetPrefix);
            inTreeBuilder.BuildSyntaxTreeByExpr(propertyAccessExpression);
            var objNode = inTreeBuilder.ObjNode;
            var serializedInput = m_parser.SerializeObject(input, objNode, Parser.SerializationReason.Update, ignoreNullValues);
            ((JObject)(serializedInput)["instance"]).Add(new JProperty("instanceId", id));
            var url = string.Format("{0}/{1}", GetObjectUrl(typeof(T), repositoryId), id);
            return new DeleteRequestMessage<T>(url)
            {
                Request = { Content = new StringContent(serializedInput.ToString(), Encoding.UTF8, "application/json") }
            };
        }
        public IDeleteRequestMessage<T> DeleteRequest<T>(string id, string repositoryId)
        {
            return DeleteRequestInternal<T>(id, repositoryId);
        }
        /// <summary>
        /// Only builds the URL {objects url}/{id}. Headers are added when the request is executed.
        /// </summary>
        private DeleteRequestMessage<T> DeleteRequestInternal<T>(string id, string repositoryId)
        {
            var url = string.Format("{0}/{1}", GetObjectUrl(typeof(T), repositoryId), id);
            return new DeleteRequestMessage<T>(url);
        }
    }
}
