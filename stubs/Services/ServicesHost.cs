// Stands in for the web services that the libraries call: the web-service gateway (WSG v2 routes
// and its $btsbatch endpoint, served from InstanceStore, with the transmittal service's
// operations and blob store in TransmittalService) and its token service
// (rest/ActiveSTSService/json/IssueEx, which hands out a SAML assertion). A loopback HTTP server
// on 127.0.0.1.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Services
{
    public sealed class ServicesHost : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly InstanceStore m_store = new InstanceStore();
        private readonly TransmittalService m_transmittal;

        /// <summary>
        /// Listens on 127.0.0.1:port; port 0 takes a free one.
        /// </summary>
        public ServicesHost(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = string.Format("http://127.0.0.1:{0}/", port);
            m_transmittal = new TransmittalService(m_store, BaseUrl);
            m_listener.Prefixes.Add(BaseUrl);
            m_listener.Start();
            Task.Run(Listen);
        }

        /// <summary>
        /// The base address of the gateway and of the token service, ending in "/".
        /// </summary>
        public string BaseUrl { get; private set; }

        /// <summary>
        /// How long an issued token is valid.
        /// </summary>
        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);

        public void Dispose()
        {
            m_listener.Close();
        }

        private async Task Listen()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await m_listener.GetContextAsync();
                }
                catch (Exception) when (!m_listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            HttpContent answer;
            int status = 200;
            try
            {
                var bytes = new MemoryStream();
                request.InputStream.CopyTo(bytes);
                var body = Encoding.UTF8.GetString(bytes.ToArray());
                if (path.StartsWith(TransmittalService.BlobPath))
                {
                    // Errors from blob requests come back through the GatewayError handler below
                    // as a JSON body with errorId and errorMessage, whereas Azure Blob Storage
                    // answers errors with an XML Error element holding Code and Message.
                    answer = Blob(request, context.Response, bytes.ToArray(), out status);
                }
                else if (request.HttpMethod == "POST" && path == "/rest/ActiveSTSService/json/IssueEx")
                {
                    answer = Json(IssueToken(request.Headers["Authorization"], body));
                }
                else if (request.HttpMethod == "GET" && path == Geocoding.Path)
                {
                    answer = Geocoding.Answer(request.QueryString);
                }
                else if (string.IsNullOrEmpty(request.Headers["Authorization"]))
                {
                    throw new GatewayError(401, "NotAuthenticated", "The request has no Authorization header");
                }
                else if (request.HttpMethod == "POST" && path == "/v2.0/$btsbatch")
                {
                    answer = Batch(request.ContentType, body, request.Headers["Authorization"]);
                }
                else
                {
                    answer = Json(Gateway(request.HttpMethod, request.RawUrl, body, request.Headers["Authorization"], out status));
                }
            }
            catch (GatewayError ex)
            {
                status = ex.Status;
                answer = Json(Error(ex));
            }
            catch (Exception ex)
            {
                status = 500;
                answer = Json(new JObject { { "errorId", "InternalServerError" }, { "errorMessage", ex.Message } });
            }
            using (var response = context.Response)
            {
                response.StatusCode = status;
                // Each answer closes its connection: on a kept-alive one the listener now and then
                // dropped the next request ("the response ended prematurely").
                response.KeepAlive = false;
                response.ContentType = answer.Headers.ContentType.ToString();
                var bytes = answer.ReadAsByteArrayAsync().Result;
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// A block blob PUT or GET at an upload URI, answered with the headers the storage client
        /// reads.
        /// </summary>
        private HttpContent Blob(HttpListenerRequest request, HttpListenerResponse response, byte[] content, out int status)
        {
            // A GET here returns the bytes of any known transaction, whatever its sig and despite
            // the sp=cw permissions in the handed-out URI, and a PUT only has its sig compared
            // with the string handed out; Azure Blob Storage validates a SAS by its HMAC,
            // permissions and expiry, so it would refuse a read made with a create-and-write SAS.
            var blob = m_transmittal.Blob(request.HttpMethod, request.Url.AbsolutePath.Substring(TransmittalService.BlobPath.Length), request.QueryString["sig"], request.Headers["x-ms-blob-type"], content);
            status = request.HttpMethod == "PUT" ? 201 : 200;
            // Here the ETag is the quoted Base64 MD5 of the bytes and no Content-MD5 header is
            // sent, unlike Azure Blob Storage, which gives an opaque ETag and reports the MD5 of a
            // block blob upload in Content-MD5.
            response.AddHeader("ETag", "\"" + Convert.ToBase64String(System.Security.Cryptography.MD5.HashData(blob)) + "\"");
            response.AddHeader("Last-Modified", DateTime.UtcNow.ToString("R"));
            response.AddHeader("x-ms-blob-type", "BlockBlob");
            var answer = new ByteArrayContent(request.HttpMethod == "PUT" ? new byte[0] : blob);
            answer.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return answer;
        }

        private static HttpContent Json(JObject json)
        {
            return new StringContent(json.ToString(Formatting.None), Encoding.UTF8, "application/json");
        }

        private static JObject Error(GatewayError error)
        {
            return new JObject { { "errorId", error.ErrorId }, { "errorMessage", error.Message }, { "errorDescription", null } };
        }

        /// <summary>
        /// One request to v2.0/Repositories/{repo}/{schema}/{class}[/{id}], from the raw path and
        /// query. A list may name its class with !poly.
        /// </summary>
        private JObject Gateway(string method, string rawUrl, string body, string authorization, out int status)
        {
            var query = rawUrl.Contains('?') ? rawUrl.Substring(rawUrl.IndexOf('?') + 1) : null;
            var segments = (query == null ? rawUrl : rawUrl.Substring(0, rawUrl.IndexOf('?')))
                .Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            if (segments.Length < 5 || segments.Length > 6 || segments[0] != "v2.0" || segments[1] != "Repositories")
                throw new GatewayError(404, "NotFound", "No such route: " + rawUrl);
            JObject json = null;
            if (!string.IsNullOrWhiteSpace(body))
            {
                using (var reader = new JsonTextReader(new StringReader(body)) { DateParseHandling = DateParseHandling.None })
                    json = JObject.Load(reader);
            }
            lock (m_store)
            {
                if (method == "POST" && segments.Length == 5 && m_transmittal.IsOperation(segments[4]))
                {
                    status = 201;
                    return m_transmittal.Run(segments[2], segments[3], segments[4], json, authorization);
                }
                return m_store.Handle(method, segments[2], segments[3], segments[4].Replace("!poly", ""), segments.Length == 6 ? segments[5] : null, query, json, out status);
            }
        }

        /// <summary>
        /// Each application/http part is answered as a request of its own, in order, with one
        /// application/http response part.
        /// </summary>
        private HttpContent Batch(string contentType, string body, string authorization)
        {
            var content = new StringContent(body);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
            var answer = new MultipartContent("mixed", "batchresponse_" + Guid.NewGuid());
            foreach (var part in content.ReadAsMultipartAsync().Result.Contents)
            {
                var request = part.ReadAsHttpRequestMessageAsync().Result;
                var requestBody = request.Content == null ? null : request.Content.ReadAsStringAsync().Result;
                int status;
                JObject json;
                try
                {
                    json = Gateway(request.Method.Method, request.RequestUri.PathAndQuery, requestBody, authorization, out status);
                }
                catch (GatewayError ex)
                {
                    status = ex.Status;
                    json = Error(ex);
                }
                answer.Add(new HttpMessageContent(new HttpResponseMessage((HttpStatusCode)status) { Content = Json(json) }));
            }
            return answer;
        }

        /// <summary>
        /// Answers {"RequestedSecurityToken":"&lt;SAML 2.0 assertion&gt;"} for Basic credentials: its
        /// subject is the user, its audience the AppliesTo that was sent, and it expires after
        /// TokenLifetime.
        /// </summary>
        private JObject IssueToken(string authorization, string body)
        {
            string user = null;
            if (authorization != null && authorization.StartsWith("Basic "))
            {
                var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(':', 2);
                if (credentials.Length == 2 && credentials[0] != "" && credentials[1] != "")
                    user = credentials[0];
            }
            if (user == null)
                throw new GatewayError(401, "NotAuthenticated", "Basic credentials are needed");
            var appliesTo = (string)JObject.Parse(body)["AppliesTo"];
            XNamespace saml = "urn:oasis:names:tc:SAML:2.0:assertion";
            const string time = "yyyy-MM-ddTHH:mm:ss.fffZ";
            var now = DateTime.UtcNow;
            var assertion = new XElement(saml + "Assertion",
                new XAttribute("ID", "_" + Guid.NewGuid().ToString("N")),
                new XAttribute("IssueInstant", now.ToString(time)),
                new XAttribute("Version", "2.0"),
                new XElement(saml + "Issuer", BaseUrl),
                new XElement(saml + "Subject", new XElement(saml + "NameID", user)),
                new XElement(saml + "Conditions",
                    new XAttribute("NotBefore", now.ToString(time)),
                    new XAttribute("NotOnOrAfter", (now + TokenLifetime).ToString(time)),
                    new XElement(saml + "AudienceRestriction", new XElement(saml + "Audience", appliesTo))));
            return new JObject { { "RequestedSecurityToken", assertion.ToString(SaveOptions.DisableFormatting) } };
        }
    }
}
