using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using System.Globalization;

namespace WSGSharp
{
    /// <summary>
    /// HttpClient that follows the Web Services Gateway protocol to a server.
    /// A single object of this class represents the API of a single Wsg server.
    /// That is, the client communicates only with one server at a time.
    /// The behaviour of the client depends on the domain model (the type) provided for the client.
    /// The model can be described by a properly decorated static C# domain model or a dynamic data converter
    /// </summary>
    /// <remarks>
    /// This class is meant to be used in a minimalistic way. Requests require minimal
    /// ammount of information to perform the task.
    /// </remarks>
    public class WSGClient : HttpClient
    {
        /// <summary>
        /// Provides support for the parsing of types decorated with WSG property attributes
        /// </summary>
        private readonly Parser m_parser;

        /// <summary>
        /// Provides support for the building of WSG filters from expressions
        /// </summary>
        private readonly FilterBuilder m_filterBuilder;

        /// <summary>
        /// Provider suport for the ordering of the results
        /// </summary>
        private readonly Sorter m_orderByBuilder;

        /// <summary>
        /// The authentication header value provider
        /// </summary>
        private IAuthenticationHeaderValueProvider m_authenticationHeaderValueProvider;

        /// <summary>
        /// Client library version passed as ClientLibraryVersion request header 
        /// and used server side for API compatibility support.
        /// </summary>
        private readonly string m_clientLibraryVersion;

        /// <summary>
        /// Default contsructor - no authentication
        /// </summary>
        /// <param name="serverUrl">The url of the server. Usually, this is a url of the web gateway.</param>
        /// <param name="wsgVersion">The version of the WSG protocol</param>
        /// <param name="repository">The server repository</param>
        /// <param name="schema">The default schema</param>
        /// <param name="useLegacyWsgId">Use the Wsg+id property annotation for identifiying the primary key</param>
        public WSGClient(Uri serverUrl, string wsgVersion, string repository, string schema, bool useLegacyWsgId = true)
            : this(serverUrl, wsgVersion, repository, schema, 0, useLegacyWsgId)
        {
        }


        /// <summary>
        /// Default contsructor - no authentication
        /// </summary>
        /// <param name="serverUrl">The url of the server. Usually, this is a url of the web gateway.</param>
        /// <param name="wsgVersion">The version of the WSG protocol</param>
        /// <param name="repository">The server repository</param>
        /// <param name="schema">The default schema</param>
        /// <param name="clientLibraryVersion">Client library version passed as ClientLibraryVersion request header and used server side for API compatibility support.</param>
        /// <param name="useLegacyWsgId">Use the Wsg+id property annotation for identifiying the primary key</param>
        protected WSGClient(Uri serverUrl, string wsgVersion, string repository, string schema, int clientLibraryVersion, bool useLegacyWsgId = true)
        {
            // The base address must be set before anything that builds URLs from it. The parser,
            // filter and sorter share the parser's prefix lookup, so properties are named the same
            // way in select, filter and orderby.
            BaseAddress = serverUrl;
            Repository = repository;
            WsgVersion = wsgVersion;

            m_parser = new Parser(schema, useLegacyWsgId);
            m_filterBuilder = new FilterBuilder(m_parser.GetPrefix, useLegacyWsgId);
            m_orderByBuilder = new Sorter(m_parser.GetPrefix, useLegacyWsgId);
            m_clientLibraryVersion = clientLibraryVersion.ToString();
        }

        /// <summary>
        /// Deault IMS authentication
        /// </summary>
        /// <param name="serverUrl">The url of the server. Usually, this is a url of the web gateway.</param>
        /// <param name="wsgVersion">The version of the WSG protocol</param>
        /// <param name="repository">The server repository</param>
        /// <param name="schema">The default schema</param>
        /// <param name="imsUri">The uri of the authenticating server</param>
        /// <param name="userName">The user name</param>
        /// <param name="password">The password</param>
        /// <remarks>
        /// This is a convenience method. Leter on one can change the authentication method by setting
        /// attribute <see cref="AuthenticationHeaderValueProvider"/>
        /// than overrides.
        /// </remarks>
        public WSGClient(Uri serverUrl, string wsgVersion, string repository, string schema,
            Uri imsUri, string userName, string password)
            : this(serverUrl, wsgVersion, repository, schema, 0, imsUri, userName, password)
        {
        }

        /// <summary>
        /// Deault IMS authentication
        /// </summary>
        /// <param name="serverUrl">The url of the server. Usually, this is a url of the web gateway.</param>
        /// <param name="wsgVersion">The version of the WSG protocol</param>
        /// <param name="repository">The server repository</param>
        /// <param name="schema">The default schema</param>
        /// <param name="imsUri">The uri of the authenticating server</param>
        /// <param name="userName">The user name</param>
        /// <param name="password">The password</param>
        /// <param name="clientLibraryVersion">Client library version passed as ClientLibraryVersion request header and used server side for API compatibility support.</param>
        /// <remarks>
        /// This is a convenience method. Leter on one can change the authentication method by setting
        /// attribute <see cref="AuthenticationHeaderValueProvider"/>
        /// than overrides.
        /// </remarks>
        protected WSGClient(Uri serverUrl, string wsgVersion, string repository, string schema, int clientLibraryVersion,
            Uri imsUri, string userName, string password)
        {
            BaseAddress = serverUrl;
            Repository = repository;
            WsgVersion = wsgVersion;
            // This constructor always uses the legacy id annotation. It has no useLegacyWsgId
            // parameter.
            m_parser = new Parser(schema, true);
            m_filterBuilder = new FilterBuilder(m_parser.GetPrefix, true);
            m_orderByBuilder = new Sorter(m_parser.GetPrefix, true);
            m_clientLibraryVersion = clientLibraryVersion.ToString();

            // This runs last because the provider is given BaseAddress, which must already be
            // assigned.
            SetupImsAuthenticationHeaderValueProvider(imsUri, userName, password);
        }

        /// <summary>
        /// The authentication header value provider originally used for IMS authentication.
        /// </summary>
        /// <remarks>
        /// By changing the provider, one can change the authentication
        /// provider before the communication has begun.
        /// </remarks>
        public IAuthenticationHeaderValueProvider AuthenticationHeaderValueProvider
        {
            get { return m_authenticationHeaderValueProvider; }
            set { m_authenticationHeaderValueProvider = value; }
        }

        /// <summary>
        /// The server repository
        /// </summary>
        public string Repository { get; private set; }

        /// <summary>
        /// Wsg version
        /// </summary>
        protected string WsgVersion { get; private set; }

        /// <summary>
        /// Setup the IMS authentication header provider
        /// </summary>
        /// <param name="imsUri">The IMS url</param>
        /// <param name="username">The username</param>
        /// <param name="password">The password</param>
        /// <remarks>
        /// Use this function after login credentials have changed.
        /// </remarks>
        public void SetupImsAuthenticationHeaderValueProvider(Uri imsUri, string username, string password)
        {
            // This replaces any provider set earlier. It captures BaseAddress as it is at the time
            // of the call.
            AuthenticationHeaderValueProvider =
                new ImsAuthenticationHeaderValueProvider(imsUri, username, password, BaseAddress);
        }

        /// <summary>
        /// Add domain model to the parser.
        /// Required for any properties used.
        /// </summary>
        /// <param name="t">The type to add to the parser</param>
        /// <param name="path">The path for the type</param>
        public void RegisterType(Type t, string path)
        {
            m_parser.RegisterType(t, path);
        }

        /// <summary>
        /// Creates an expression builder.
        /// </summary>
        /// <typeparam name="T">The type (class or a structure) used when building the expression</typeparam>
        /// <returns>Expression builder <see cref="IExpressionBuilder{T}"/></returns>
        public IExpressionBuilder<T> CreateExpressionBuilder<T>()
        {
            return new TreeBuilder<T>(m_parser.GetPrefix);
        }

        /// <summary>
        /// Initiates a request
        /// </summary>
        /// <param name="request">The request to execute <see cref="ICrudRequestMessage"/></param>
        /// <returns>A task that represents the sent request.</returns>
        public async Task<object> ExecuteRequestAsync(ICrudRequestMessage request)
        {
            // Only the concrete CrudRequestMessage is accepted here. Any other implementation of
            // ICrudRequestMessage fails the cast with an InvalidCastException before anything is
            // sent.
            var req = (CrudRequestMessage)request;
            try
            {
                req.ResponseMessage = await SendWithRetriesAsync(req.RequestMessage).ConfigureAwait(false);
            }
            catch (HttpRequestException) { throw; }
            catch (Error ex)
            {
                // The response is marked as evaluated before deciding whether to rethrow, so the
                // request object records that the error has already been handled.
                req.m_wasResponseEvaluated = true;
                // Only a GET whose server error id is exactly "InstanceNotFound" counts as "no
                // such record" and yields null. Any other method or error id is stored on the
                // request and rethrown. A null errorId is checked first so Equals is never called
                // on null.
                if (!req.RequestMessage.Method.Equals(HttpMethod.Get)
                    || ex.errorId == null || !ex.errorId.Equals("InstanceNotFound"))
                {
                    req.m_error = ex;
                    throw;
                }
                // A missing instance on a GET is not an error to the caller. It comes back as a
                // null result.
                return null;
            }

            return req.Response;
        }

        /// <summary>
        /// Executes a batch of requests in one call
        /// </summary>
        /// <param name="requests">The enumeration of requests</param>
        /// <returns>Enumeration of responses - in the same order as the requests came in</returns>
        /// <remarks>
        /// Use this multipart http call to execute multiple crud requests. 
        /// If the number of calls in the enumeration is only one, than the request is sent on its own.
        /// Otherwise all requests are sent together as a single batch request.
        /// </remarks>
        public IEnumerable<object> ExecuteMultipartRequest(IEnumerable<ICrudRequestMessage> requests)
        {
            // The enumeration is materialised once unless it is already a collection. It is walked
            // several times below: to count, to build the batch and to pair responses. A lazy
            // source would otherwise be re-evaluated each time and could yield different requests.
            var req = new
            {
                requests = requests as ICollection<ICrudRequestMessage> ?? requests.ToArray()
            };

            // Skip(1).Any() is true only when there are two or more requests, so this branch takes
            // zero or one request. With an empty collection, First() below throws
            // InvalidOperationException rather than sending an empty batch.
            if (!req.requests.Skip(1).Any()) //if there is only one request in the queue
            {
                // A single request is sent on its own, not wrapped in a one-part batch.
                var rr = req.requests.First();
                try
                {
                    rr.ResponseMessage = SendWithRetries(rr.RequestMessage);
                }
                catch (HttpRequestException) { throw; }
                catch (Error ex)
                {
                    // The same "InstanceNotFound on GET" rule as ExecuteRequestAsync applies.
                    // Here, though, the request object is not marked as evaluated, and no error is
                    // stored on it.
                    if (!rr.RequestMessage.Method.Equals(HttpMethod.Get) || ex.errorId == null || !ex.errorId.Equals("InstanceNotFound"))
                    {
                        throw;
                    }
                    // The result keeps one entry per request even when the record is missing, so
                    // callers can still pair results with requests by position.
                    return new object[] { null };
                }
            }
            else
            {
                // The parts are wrapped in a multipart content of subtype "batch". A fresh GUID in
                // the boundary, e.g. "batch_" followed by the GUID text, keeps the boundary from
                // appearing inside any part.
                const string batchMediaType = "batch";
                const string batchType = "batch_";
                var batchId = Guid.NewGuid();

                MultipartContent batch = new MultipartContent(batchMediaType, batchType + batchId.ToString());
                foreach (var r in req.requests)
                {
                    // Each part carries a whole serialised HTTP request, including its method,
                    // URL, headers and body.
                    HttpMessageContent part = new HttpMessageContent(r.RequestMessage);
                    batch.Add(part);
                }

                var wrapperReq = new HttpRequestMessage(HttpMethod.Post, String.Format("{0}v2.0/$btsbatch", BaseAddress.AbsoluteUri))
                {
                    Content = batch
                };

                // Retries and error translation apply to the batch as a whole. A failure status on
                // the wrapper throws before any part is read.
                var content = SendWithRetries(wrapperReq).Content;

                // This blocks the calling thread until the whole multipart response has been read,
                // because this method is synchronous.
                var responses = content.ReadAsMultipartAsync().Result;
                int idx = 0;
                foreach (var r in req.requests)
                {
                    // Responses are paired with requests by position, so the server must answer in
                    // request order. If there are fewer response parts than requests, the index
                    // runs past the end here and throws before the count check below.
                    r.ResponseMessage = responses.Contents[idx].ReadAsHttpResponseMessageAsync().Result;
                    idx++;
                }

                // After every request has received a response, this catches the case where the
                // server returned extra parts.
                if (responses.Contents.Count != idx)
                {
                    throw new Exception("response count doesn't match request count");
                }
            }

            // The projection is lazy. Each request's Response is evaluated only when the caller
            // enumerates the result, and it is evaluated again on every enumeration.
            return from x in req.requests select x.Response;
        }

        /// <summary>
        /// This is a blocking wrapper over the async send, used by the synchronous batch path.
        /// </summary>
        private HttpResponseMessage SendWithRetries(HttpRequestMessage request)
        {
            return SendWithRetriesAsync(request).Result;
        }

        /// <summary>
        /// Initiates a protocol request.
        /// </summary>
        /// <returns>Response</returns>
        protected async Task<HttpResponseMessage> SendWithRetriesAsync(HttpRequestMessage request)
        {
            // The server is told the current UI culture on every call, so its messages can be
            // localised. The header is added to the request object itself, so sending the same
            // request object twice adds the value twice. The invariant culture has no name and
            // sends no header.
            if (!string.IsNullOrEmpty(CultureInfo.CurrentUICulture.Name))
                request.Headers.AcceptLanguage.Add(
                    StringWithQualityHeaderValue.Parse(CultureInfo.CurrentUICulture.Name)
                );

            // The provider is asked for a header once per call, before the retry loop, so all
            // retries reuse the same value. The constructors without credentials set no provider,
            // and their requests go without an Authorization header.
            if (AuthenticationHeaderValueProvider != null)
                request.Headers.Authorization =
                    await AuthenticationHeaderValueProvider.GetAuthenticationHeaderValueAsync().ConfigureAwait(false);

            // The version header carries the number given to the constructor. The public
            // constructors always pass 0, giving the header value "0".
            request.Headers.Add("ClientLibraryVersion", m_clientLibraryVersion);

            // This counts failed attempts caused by socket errors only.
            int tryCount = 0;
            HttpResponseMessage response;
            while (true)
            {
                try
                {
                    response = await SendAsync(request).ConfigureAwait(false);

                    // A non-success status is turned into an exception before the response is
                    // returned. Callers therefore only ever receive successful responses. Error is
                    // not caught in this loop, so it is never retried.
                    if (!response.IsSuccessStatusCode)
                    {
                        // The error body must be read before throwing, because ThrowWsgError
                        // builds the exception from that text.
                        var responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        ThrowWsgError(responseText);
                    }
                }
                catch (SocketException e)
                {
                    // The post-increment compares the old value. Failures with counts 0 to 4
                    // retry, and the sixth failure throws with tryCount already at 6. That gives
                    // six attempts in all, and the message reports "Tried 6 times".
                    if (tryCount++ >= 5)
                    {
                        throw new Exception(String.Format("Failed to send the request. Tried {0} times.", tryCount), e);
                    }
                    // This blocks the thread for 100 ms between attempts, even on the async path.
                    // There is no back-off growth.
                    Thread.Sleep(100);
                    // The same request object is sent again, with the headers already added above.
                    continue;
                }
                catch (HttpRequestException e)
                {
                    // Transport failures other than socket errors are not retried. They are
                    // wrapped in a plain Exception, so callers see Exception, not
                    // HttpRequestException.
                    throw new Exception("Failed to send the request.", e);
                }

                // This is reached only after a successful status, because a failure has already
                // thrown above.
                break;
            }

            return response;
        }

        /// <summary>
        /// Tests if the repository passed is accessible to the user.
        /// </summary>
        /// <param name="repository"> The repository to test. Default uses the repository of the client. Optional paramater.</param>
        /// <returns>True if the user has at least what we refer to as user right.</returns>
        public async Task<bool> CanAccessRepositoryAsync(string repository = null)
        {
            // A null repository falls back to the client's own repository. With WsgVersion "2.0"
            // and repository "R", the path is "v2.0/Repositories/R/MetaSchema/ECSchemaDef".
            var requestUri = string.Format("v{0}/Repositories/{1}/MetaSchema/ECSchemaDef", WsgVersion, repository ?? Repository);
            var urlReq = new UriBuilder(Append(BaseAddress, requestUri))
            {
                Query = string.Format("$filter=Name+eq+'{0}'&$top=2", m_parser.Schema)
            };

            var req = new HttpRequestMessage(HttpMethod.Get, urlReq.Uri);
            var response = await SendWithRetriesAsync(req).ConfigureAwait(false);

            var responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var instances = JObject.Parse(responseText)["instances"];
            // No instances means false and exactly one means true. Two matches make
            // SingleOrDefault throw InvalidOperationException instead of returning. Any failure
            // status has already thrown in SendWithRetriesAsync, so a denied repository surfaces
            // as an exception, not as false.
            return instances.SingleOrDefault() != null;
        }

        /// <summary>
        /// Throws a wsg error (<see cref="Error"/>) described with the response text.
        /// </summary>
        /// <param name="errorText">The text containing error information</param>
        private static void ThrowWsgError(string errorText)
        {
            // If the body cannot be turned into an Error, for example because it is not the
            // expected JSON, the raw text is thrown in a plain Exception. The parse failure itself
            // is discarded.
            Error error;
            try
            {
                error = new Error(errorText);
            }
            catch
            {
                throw new Exception(errorText);
            }
            // This method always throws and never returns normally.
            throw error;
        }

        public Uri Append(Uri uri, params string[] paths)
        {
            return new Uri(paths.Aggregate(uri.AbsoluteUri, (current, path) => string.Format("{0}/{1}", current.TrimEnd('/'), path.TrimStart('/'))));
        }

        #region Single
        /// <summary>
        /// Method for formulating the object URL
        /// </summary>
        /// <param name="type">The type of the object. Used for determining the default schema if not specified and the default class name</param>
        /// <param name="repository">The repository from which the request originates - if not specified thed default is used.</param>
        /// <returns></returns>
        private string GetObjectUrl(Type type, string repository = null)
        {
            // The URL is built from the version, repository, default schema and the registered
            // name of the type. For example, with "2.0", "R", "S" and a type registered as "Item",
            // it is "v2.0/Repositories/R/S/Item". A null repository uses the client's default.
            var requestUri = string.Format("v{0}/Repositories/{1}/{2}/{3}", WsgVersion, repository ?? Repository, m_parser.Schema, m_parser.GetTypeName(type));
            return Append(BaseAddress, requestUri).AbsoluteUri;
        }

        /// <summary>
        /// Executes the request
        /// </summary>
        /// <typeparam name="T">The type of the object reeturned</typeparam>
        /// <paramref name="req">The request parameters</paramref>
        private async Task<T> ExecuteRequestAsync<T>(SingleItemRequestMessage<T> req)
        {
            // Unlike the request-object path, the response is parsed here inside the try. An Error
            // raised while parsing is therefore handled by the same rule below.
            try
            {
                var response = await SendWithRetriesAsync(req.RequestMessage).ConfigureAwait(false);
                return (T)req.ParseResponse(response);
            }
            catch (HttpRequestException) { throw; }
            catch (Error ex)
            {
                // A missing instance on a GET gives default(T), which is null for classes and a
                // zero value for structs. Every other server error propagates.
                if (req.RequestMessage.Method.Equals(HttpMethod.Get)
                    && ex.errorId != null && ex.errorId.Equals("InstanceNotFound"))
                {
                    return default(T);
                }
                throw;
            }
        }

        /// <summary>
        /// Asynchornously gets an instance from the server.
        /// </summary>
        /// <typeparam name="T">The type of the instance to return</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="id">The instance id</param>
        /// <returns>An instance of type T</returns>
        public async Task<T> GetAsync<T>(string repository, string id)
        {
            return await GetAsync<T, T>(repository, id, null).ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchornously gets an instance from the server.
        /// </summary>
        /// <typeparam name="T">The type of the instance to return</typeparam>
        /// <typeparam name="TExpr">The return type of the final expression</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="id">The instance id</param>
        /// <param name="propertyAccessExpression">Expression limiting the number of returned properties to propert tree specified</param>
        /// <returns>An instance of type T</returns>
        public async Task<T> GetAsync<T, TExpr>(string repository, string id, Expression<Func<T, TExpr>> propertyAccessExpression)
        {
            // The request is built and executed straight away, so the caller never sees the
            // request object.
            var req = GetRequestCore(repository, id, propertyAccessExpression);
            return await ExecuteRequestAsync(req).ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchornously gets an instance from the server.
        /// </summary>
        /// <typeparam name="T">The type of the instance to return</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="id">The instance id</param>
        /// <param name="expressionBuilder">Expression building the property tree to return from the server</param>
        /// <returns>An instance of type T</returns>
        public async Task<T> GetAsync<T>(string repository, string id, IExpressionBuilder<T> expressionBuilder)
        {
            var req = GetRequestCore(repository, id, expressionBuilder);
            return await ExecuteRequestAsync(req).ConfigureAwait(false);
        }
        #endregion

        #region GetAll
        /// <summary>
        /// Executes the instance getting task and parsing it.
        /// </summary>
        /// <typeparam name="T">The type of the object retreived</typeparam>
        /// <paramref name="req">The request parameters</paramref>
        /// <returns>An enumeration of instances of type T</returns>
        private async Task<IEnumerable<T>> ExecuteRequestAsync<T>(GetAllRequestMessage<T> req)
        {
            // Server errors are not translated here. An empty result comes back as an empty
            // enumeration, and a failure status throws.
            try
            {
                var response = await SendWithRetriesAsync(req.RequestMessage).ConfigureAwait(false);
                return (IEnumerable<T>)req.ParseResponse(response);
            }
            catch (HttpRequestException) { throw; }
        }

        /// <summary>
        /// Executes the instance getting task and parsing it - with the properties for managing relationahips
        /// of the returned objects to object they owm
        /// </summary>
        /// <typeparam name="T">The type of the object retreived</typeparam>
        /// <paramref name="req">The request parameters</paramref>
        /// <returns>An enumeration of instances of type T and the properties managing the owned objects</returns>
        private async Task<IEnumerable<ObjectWithMetadata<T>>> ExecuteRequestAsync<T>(GetAllWithMetadataRequestMessage<T> req)
        {
            try
            {
                var response = await SendWithRetriesAsync(req.RequestMessage).ConfigureAwait(false);
                return (IEnumerable<ObjectWithMetadata<T>>)req.ParseResponse(response);
            }
            catch (HttpRequestException) { throw; }
        }

        /// <summary>
        /// Asynchornously gets a number of instances from the server.
        /// </summary>
        /// <typeparam name="T">The type of the instances to return</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="predicate">Predicate used to filter the returned instances</param>
        /// <param name="orderbyExpression">a null for no ordering, and it's value for orderring properties</param>
        /// <param name="skipCount">An unsigned, that indicates how many elements to skip in a result set. A 0 indicates that this will be ignored.</param>
        /// <param name="topCount">An unsigned, that indicates how many elements to return in the set. A 0 indicates that this will be ignored.</param>
        /// <returns>An enumeration of instances of type T</returns>
        /// <remarks>
        /// Provides server side skiping and limits the number of returned instances.
        /// </remarks>
        public async Task<IEnumerable<T>> GetAsync<T>(string repository, Expression<Func<T, bool>> predicate = null, 
                    Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression = null, uint skipCount = 0, uint topCount = 0)
        {
            return await GetAsync<T, T>(repository, null, predicate, orderbyExpression, skipCount, topCount).ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchornously gets a number of instances from the server.
        /// </summary>
        /// <typeparam name="T">The type of the instances to return</typeparam>
        /// <typeparam name="TExpr">The expression return type</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="propertyAccessExpression">Expression building the property tree to return from the server</param>
        /// <param name="predicate">Predicate used to filter the returned instances</param>
        /// <param name="orderbyExpression">a null for no ordering, and it's value for orderring properties</param>
        /// <param name="skipCount">An unsigned, that indicates how many elements to skip in a result set. A 0 indicates that this will be ignored.</param>
        /// <param name="topCount">An unsigned, that indicates how many elements to return in the set. A 0 indicates that this will be ignored.</param>
        /// <returns>An enumeration of instances of type T</returns>
        /// <remarks>
        /// Provides server side skiping and limits the number of returned instances.
        /// </remarks>
        public async Task<IEnumerable<T>> GetAsync<T, TExpr>(string repository, Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate = null,
                    Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression = null, uint skipCount = 0, uint topCount = 0)
        {
            var req = GetRequestCore(repository, propertyAccessExpression, predicate, orderbyExpression, skipCount, topCount);
            return await ExecuteRequestAsync(req).ConfigureAwait(false); ;
        }

        /// <summary>
        /// Asynchornously gets a number of instances from the server.
        /// </summary>
        /// <typeparam name="T">The type of the instances to return</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="expressionBuilder">Expression building the property tree to return from the server</param>
        /// <param name="predicate">Predicate used to filter the returned instances</param>
        /// <param name="orderbyExpression">a null for no ordering, and it's value for orderring properties</param>
        /// <param name="skipCount">An unsigned, that indicates how many elements to skip in a result set. A 0 indicates that this will be ignored.</param>
        /// <param name="topCount">An unsigned, that indicates how many elements to return in the set. A 0 indicates that this will be ignored.</param>
        /// <returns>An enumeration of instances of type T</returns>
        /// <remarks>
        /// Provides server side skiping and limits the number of returned instances.
        /// </remarks>
        public async Task<IEnumerable<T>> GetAsync<T>(string repository, IExpressionBuilder<T> expressionBuilder, Expression<Func<T, bool>> predicate = null,
                    Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression = null, uint skipCount = 0, uint topCount = 0)
        {
            var req = GetRequestCore(repository, expressionBuilder, predicate, orderbyExpression, skipCount, topCount);
            return await ExecuteRequestAsync(req).ConfigureAwait(false); ;
        }

        /// <summary>
        /// Asynchornously gets a number of instances from the server.
        /// </summary>
        /// <typeparam name="T">The type of the instances to return</typeparam>
        /// <typeparam name="TExpr">The return type of the final expression</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="propertyAccessExpression">Expression building the property tree to return from the server</param>
        /// <param name="predicate">Predicate used to filter the returned instances</param>
        /// <param name="orderbyExpression">a null for no ordering, and it's value for orderring properties</param>
        /// <param name="skipCount">An unsigned, that indicates how many elements to skip in a result set. A 0 indicates that this will be ignored.</param>
        /// <param name="topCount">An unsigned, that indicates how many elements to return in the set. A 0 indicates that this will be ignored.</param>
        /// <returns>An enumeration of instances of type T, tupled with a datastructure containing hints for relationship managemnet</returns>
        /// <remarks>
        /// Provides server side skiping and limits the number of returned instances.
        /// The base object can contain a property that references a composite which can be updated, deleted or simply
        /// added to the object.
        /// </remarks>
        public async Task<IEnumerable<ObjectWithMetadata<T>>> GetWtihMetadataAsync<T, TExpr>(string repository, Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate = null, 
            Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression = null, uint skipCount = 0, uint topCount = 0)
        {
            // The plain list request is built first and then wrapped, so the URL, filter, order
            // and paging are identical to GetAsync. Only the parsing of the response differs.
            var req = new GetAllWithMetadataRequestMessage<T>(GetRequestCore(repository, propertyAccessExpression, predicate, orderbyExpression, skipCount, topCount));
            return await ExecuteRequestAsync(req).ConfigureAwait(false);
        }
        #endregion

        #region Get CrudRequest Objects
        /// <summary>
        /// Gets an instance from the server.
        /// </summary>
        /// <typeparam name="T">The type of the instance to return</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="id">The instance id</param>
        /// <returns></returns>
        public ICrudRequestMessage<T> GetRequest<T>(string repository, string id)
        {
            // A typed null selects the overload that takes a property expression. A plain null
            // would be ambiguous with the IExpressionBuilder overload.
            return GetRequest(repository, id, (Expression<Func<T, T>>)null);
        }

        /// <summary>
        /// Creates a request for getting an instance from the server.
        /// </summary>
        /// <typeparam name="T">The type of the instance to return</typeparam>
        /// <typeparam name="TExpr">The return type of the final expression</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="id">The instance id</param>
        /// <param name="propertyAccessExpression">Expression building the property tree to return from the server</param>
        /// <returns>Crud rectuest message <see cref="ICrudRequestMessage"/></returns>
        public ICrudRequestMessage<T> GetRequest<T, TExpr>(string repository, string id, Expression<Func<T, TExpr>> propertyAccessExpression)
        {
            return GetRequestCore(repository, id, propertyAccessExpression);
        }

        /// <summary>
        /// Creates a request for getting an instance from the server.
        /// </summary>
        /// <typeparam name="T">The type of the instance to return</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="id">The instance id</param>
        /// <param name="expressionBuilder">Expression building the property tree to return from the server</param>
        /// <returns>Crud rectuest message <see cref="ICrudRequestMessage"/></returns>
        public ICrudRequestMessage<T> GetRequest<T>(string repository, string id, IExpressionBuilder<T> expressionBuilder)
        {
            return GetRequestCore(repository, id, expressionBuilder);
        }

        /// <summary>
        /// Asynchornously creates a request for getting a number of instances from the server.
        /// </summary>
        /// <typeparam name="T">The type of the instances to return</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="predicate">Predicate used to filter the returned instances</param>
        /// <param name="orderbyExpression">a null for no ordering, and it's value for orderring properties</param>
        /// <param name="skipCount">An unsigned, that indicates how many elements to skip in a result set. A 0 indicates that this will be ignored.</param>
        /// <param name="topCount">An unsigned, that indicates how many elements to return in the set. A 0 indicates that this will be ignored.</param>
        /// <returns>A message that represents the sent request, can be parsed and executed later <see cref="IGetRequestMessage"/> </returns>
        public IGetRequestMessage<T> GetRequest<T>(string repository, Expression<Func<T, bool>> predicate = null,
                    Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression = null, uint skipCount = 0, uint topCount = 0)
        {
            return GetRequest<T, T>(repository, null, predicate, orderbyExpression, skipCount, topCount);
        }

        /// <summary>
        /// Asynchornously creates a request for getting a number of instances from the server.
        /// </summary>
        /// <typeparam name="T">The type of the instance to return</typeparam>
        /// <typeparam name="TExpr">The return type of the final expression</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="propertyAccessExpression">Expression building the property tree to return from the server</param>
        /// <param name="predicate">Predicate used to filter the returned instances</param>
        /// <param name="orderbyExpression">a null for no ordering, and it's value for orderring properties</param>
        /// <param name="skipCount">An unsigned, that indicates how many elements to skip in a result set. A 0 indicates that this will be ignored.</param>
        /// <param name="topCount">An unsigned, that indicates how many elements to return in the set. A 0 indicates that this will be ignored.</param>
        /// <returns>A message that represents the sent request, can be parsed and executed later <see cref="IGetRequestMessage"/></returns>
        public IGetRequestMessage<T> GetRequest<T, TExpr>(string repository, Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate = null,
                    Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression = null, uint skipCount = 0, uint topCount = 0)
        {
            return GetRequestCore(repository, propertyAccessExpression, predicate, orderbyExpression, skipCount, topCount);
        }

        /// <summary>
        /// Asynchornously creates a request for getting a number of instances from the server.
        /// </summary>
        /// <typeparam name="T">The type of the instance to return</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="expressionBuilder">Expression building the property tree to return from the server</param>
        /// <param name="predicate">Predicate used to filter the returned instances</param>
        /// <param name="orderbyExpression">a null for no ordering, and it's value for orderring properties</param>
        /// <param name="skipCount">An unsigned, that indicates how many elements to skip in a result set. A 0 indicates that this will be ignored.</param>
        /// <param name="topCount">An unsigned, that indicates how many elements to return in the set. A 0 indicates that this will be ignored.</param>
        /// <returns>A message that represents the sent request, can be parsed and executed later <see cref="IGetRequestMessage"/></returns>
        public IGetRequestMessage<T> GetRequest<T>(string repository, IExpressionBuilder<T> expressionBuilder, Expression<Func<T, bool>> predicate = null,
                    Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression = null, uint skipCount = 0, uint topCount = 0)
        {
            return GetRequestCore(repository, expressionBuilder, predicate, orderbyExpression, skipCount, topCount);
        }
        #endregion

        #region Private crud message factory helpers
        /// <summary>
        /// Gets a request the <see cref="ICrudRequestMessage"/>
        /// </summary>
        /// <typeparam name="T">The type of the instance to return</typeparam>
        /// <typeparam name="TExpr">The return type of the final expression</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="id">The instance id</param>
        /// <param name="propertyAccessExpression">Expression building the property tree to return from the server</param>
        /// <returns>A message that represents the sent request, can be parsed and executed later <see cref="IGetRequestMessage"/></returns>
        private SingleItemRequestMessage<T> GetRequestCore<T, TExpr>(string repository, string id, Expression<Func<T, TExpr>> propertyAccessExpression)
        {
            // The property expression may be null when the whole object is wanted.
            // TreeBuilder.Create is given the parser's prefix lookup so property names resolve the
            // way the parser expects.
            var treeBuilder = (ITreeBuilder)TreeBuilder.Create(m_parser.GetPrefix, propertyAccessExpression);
            return GetRequestCore<T>(repository, id, treeBuilder);
        }

        /// <summary>
        /// Gets a request the <see cref="ICrudRequestMessage"/>
        /// </summary>
        /// <typeparam name="T">The type of the instance to return</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="id">The instance id</param>
        /// <param name="expressionBuilder">Expression building the property tree to return from the server</param>
        /// <returns>A message that represents the sent request, can be parsed and executed later <see cref="IGetRequestMessage"/></returns>
        private SingleItemRequestMessage<T> GetRequestCore<T>(string repository, string id, IExpressionBuilder<T> expressionBuilder)
        {
            // Only builders that also implement ITreeBuilder, such as the one from
            // CreateExpressionBuilder, pass this cast. Other implementations throw
            // InvalidCastException.
            var treeBuilder = (ITreeBuilder)expressionBuilder;
            return GetRequestCore<T>(repository, id, treeBuilder);
        }

        /// <summary>
        /// Gets a request the <see cref="ICrudRequestMessage"/>
        /// </summary>
        /// <typeparam name="T">The type of the instance to return</typeparam>
        /// <typeparam name="TExpr">The return type of the final expression</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="propertyAccessExpression">Expression building the property tree to return from the server</param>
        /// <param name="predicate">Predicate used to filter the returned instances</param>
        /// <param name="orderbyExpression">a null for no ordering, and it's value for orderring properties</param>
        /// <param name="skipCount">An unsigned, that indicates how many elements to skip in a result set. A 0 indicates that this will be ignored.</param>
        /// <param name="topCount">An unsigned, that indicates how many elements to return in the set. A 0 indicates that this will be ignored.</param>
        /// <returns>A message that represents the sent request, can be parsed and executed later <see cref="IGetRequestMessage{T}"/></returns>
        private GetAllRequestMessage<T> GetRequestCore<T, TExpr>(string repository, Expression<Func<T, TExpr>> propertyAccessExpression, Expression<Func<T, bool>> predicate,
                    Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, uint skipCount, uint topCount)
        {
            var treeBuilder = (ITreeBuilder)TreeBuilder.Create(m_parser.GetPrefix, propertyAccessExpression);
            return GetRequestCore(repository, treeBuilder, predicate, orderbyExpression, skipCount, topCount);
        }

        /// <summary>
        /// Gets a request the <see cref="ICrudRequestMessage"/>
        /// </summary>
        /// <typeparam name="T">The type of the instance to return</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="expressionBuilder">Expression building the property tree to return from the server</param>
        /// <param name="predicate">Predicate used to filter the returned instances</param>
        /// <param name="orderbyExpression">a null for no ordering, and it's value for orderring properties</param>
        /// <param name="skipCount">An unsigned, that indicates how many elements to skip in a result set. A 0 indicates that this will be ignored.</param>
        /// <param name="topCount">An unsigned, that indicates how many elements to return in the set. A 0 indicates that this will be ignored.</param>
        /// <returns>A message that represents the sent request, can be parsed and executed later <see cref="IGetRequestMessage{T}"/></returns>
        private GetAllRequestMessage<T> GetRequestCore<T>(string repository, IExpressionBuilder<T> expressionBuilder, Expression<Func<T, bool>> predicate,
                    Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, uint skipCount, uint topCount)
        {
            var treeBuilder = (ITreeBuilder)expressionBuilder;
            return GetRequestCore(repository, treeBuilder, predicate, orderbyExpression, skipCount, topCount);
        }

        /// <summary>
        /// Gets a request the <see cref="ICrudRequestMessage"/>
        /// </summary>
        /// <typeparam name="T">The type of the instance to return</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="id">The instance id</param>
        /// <param name="treeBuilder">Builds the tree of properties to return from the server</param>
        /// <returns>A message that represents the sent request, can be parsed and executed later <see cref="IGetRequestMessage{T}"/></returns>
        private SingleItemRequestMessage<T> GetRequestCore<T>(string repository, string id, ITreeBuilder treeBuilder)
        {
            // The id is appended as given, with no escaping, directly after the type segment,
            // giving ".../Item/42". The select clause is then added by the parser.
            var postData = new StringBuilder(String.Format("{0}/{1}", GetObjectUrl(typeof(T), repository), id));
            m_parser.MakeSelect(postData, treeBuilder.JsonNode);

            return new GetRequestMessage<T>(postData.ToString(), treeBuilder);
        }

        /// <summary>
        /// Gets a request the <see cref="ICrudRequestMessage"/>
        /// </summary>
        /// <typeparam name="T">The type of the instance to return</typeparam>
        /// <param name="repository">The repository - if unspecified, the default repository is assummed</param>
        /// <param name="treeBuilder">Builds the tree of properties to return from the server</param>
        /// <param name="predicate">Predicate used to filter the returned instances</param>
        /// <param name="orderbyExpression">a null for no ordering, and it's value for orderring properties</param>
        /// <param name="skipCount">An unsigned, that indicates how many elements to skip in a result set. A 0 indicates that this will be ignored.</param>
        /// <param name="topCount">An unsigned, that indicates how many elements to return in the set. A 0 indicates that this will be ignored.</param>
        /// <returns>A message that represents the sent request, can be parsed and executed later <see cref="IGetRequestMessage{T}"/></returns>
        private GetAllRequestMessage<T> GetRequestCore<T>(string repository, ITreeBuilder treeBuilder, Expression<Func<T, bool>> predicate,
                    Expression<Func<IEnumerable<T>, IOrderedEnumerable<T>>> orderbyExpression, uint skipCount, uint topCount)
        {
            // The "!poly" suffix is appended to the type segment of list requests only, never to
            // single-instance requests.
            var postData = new StringBuilder(string.Format("{0}!poly", GetObjectUrl(typeof(T), repository)));
            m_parser.MakeSelect(postData, treeBuilder.JsonNode);
            // Each optional clause is appended only when it is present, in a fixed order: select,
            // filter, orderby, skip, top. Each one is separated by " & ".
            if (predicate != null)
            {
                postData.Append(String.Format(" & $filter={0}", m_filterBuilder.Build(predicate.Body)));
            }

            if (orderbyExpression != null)
            {
                postData.Append(String.Format(" & $orderby={0}", m_orderByBuilder.Build(orderbyExpression.Body)));
            }

            // Zero means "not set" and is left out rather than sent. For example, skipCount 10 and
            // topCount 5 add " & $skip=10 & $top=5".
            if (skipCount > 0)
            {
                postData.Append(String.Format(" & $skip={0}", skipCount));
            }
            if (topCount > 0)
            {
                postData.Append(String.Format(" & $top={0}", topCount));
            }

            return new GetAllRequestMessage<T>(postData.ToString(), treeBuilder);
        }
        #endregion
    }
}
