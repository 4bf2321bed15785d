using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LantaRo.Utilities;
using WSGSharp;

namespace LantaRo
{
    /// <summary>
    /// Proxy that sends requests for a repository whose id is a GUID to the host the
    /// ServerUrlFactory gives for it. It retries once with a fresh lookup, then falls back to the
    /// default host.
    /// </summary>
    public class PwdmRoutingProxy : IHttpProxy
    {
        private readonly string m_defaultHost;
        private readonly ServerUrlFactory serverUrlFactory = new ServerUrlFactory();

        /// <summary>
        /// Only repository ids that parse as GUIDs are routed. Any other id goes unchanged to the
        /// address already on the request.
        /// </summary>
        private Func<string, bool> IsRoutableRepository = s =>
        {
            Guid g;
            return Guid.TryParse(s, out g);
        };

        /// <summary>
        /// These gateway and availability codes are treated like a thrown error, so they start the
        /// retry path and are not returned to the caller.
        /// </summary>
        private static readonly List<HttpStatusCode> BadHttpStatusCodes = new List<HttpStatusCode>()
        {
            HttpStatusCode.BadGateway,
            HttpStatusCode.ServiceUnavailable,
            HttpStatusCode.GatewayTimeout
        };

        /// <summary>
        /// Only the host is kept. Ports, scheme and path always come from each request.
        /// </summary>
        public PwdmRoutingProxy(string defaultAddress)
        {
            var uri = new Uri(defaultAddress);
            m_defaultHost = uri.Host;
        }

        public async Task<HttpResponseMessage> SendAsync(Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> sendFunc,
            HttpRequestMessage request, CancellationToken cancellationToken)
        {
            string repository;

            try
            {
                // Batch requests carry the repository in their inner messages, so the id is read
                // from the first part of the multipart body.
                if (request.RequestUri.AbsolutePath.ToLower().Contains("$btsbatch"))
                {
                    // Reading the multipart content here means the body must still be readable
                    // when sendFunc sends the request afterwards.
                    var contents = await request.Content.ReadAsMultipartAsync(cancellationToken).ConfigureAwait(false);
                    var message = await contents.Contents.First().ReadAsHttpRequestMessageAsync(cancellationToken).ConfigureAwait(false);
                    repository = Client.GetRepositoryIdFromUri(message.RequestUri);
                }
                else
                {
                    repository = Client.GetRepositoryIdFromUri(request.RequestUri);
                }
            }
            catch (Exception ex)
            {
                // When no repository id can be found, the request is not routed at all and goes
                // out exactly as built.
                Logger.Warn("Repository id in url does not exist. Sending to default url.", ex);
                return await sendFunc(request, cancellationToken).ConfigureAwait(false);
            }

            if (!IsRoutableRepository(repository))
                return await sendFunc(request, cancellationToken).ConfigureAwait(false);

            // The first lookup may return a cached host. A stale cached host is handled by
            // invalidating it in the catch below.
            var hostFromServer = serverUrlFactory.GetCachedOrProduceServerUrl(repository).Host;

            //bypass routing for the default host
            if (hostFromServer == m_defaultHost)
                return await sendFunc(request, cancellationToken).ConfigureAwait(false);

            //first see if the host on the serverUrlFactory works
            var uriFromServer = new UriBuilder(request.RequestUri.Scheme, hostFromServer, request.RequestUri.Port, request.RequestUri.AbsolutePath, request.RequestUri.Query).Uri;
            // Only the host is replaced. Scheme, port, path and query stay the request's own, so
            // every host must serve on the same port.
            request.RequestUri = uriFromServer;

            HttpResponseMessage response;


            try
            {
                response = await sendFunc(request, cancellationToken).ConfigureAwait(false);
                if (BadHttpStatusCodes.Contains(response.StatusCode))
                {
                    throw new HttpRequestException(string.Format("Request failed. Status Code: {0}", response.StatusCode));
                }
            }
            catch (Exception ex)
            {
                //if there is an exception invalidate the server and try again
                serverUrlFactory.InvalidateServerUrl(repository); //invalidate server because the request was not successful

                // After invalidation this lookup produces a fresh host, which may be the same one
                // that just failed.
                hostFromServer = serverUrlFactory.GetCachedOrProduceServerUrl(repository).Host;

                Logger.Warn(String.Format("Could not send request. Second try with host {0}", hostFromServer), ex);

                //check if the new found host is the same as the host of the uri or the host of the default address
                //is the new host is the same as the old host or the default host sent directly to the default address
                //if the new host is different, then send request to the new host
                if (hostFromServer == request.RequestUri.Host || hostFromServer == m_defaultHost)
                {
                    //this request was not successful, try the default host
                    uriFromServer = new UriBuilder(request.RequestUri.Scheme, m_defaultHost, request.RequestUri.Port, request.RequestUri.AbsolutePath, request.RequestUri.Query).Uri;
                    // This default-host send is final. Its errors and bad status codes go to the
                    // caller without further retries.
                    request.RequestUri = uriFromServer;
                    return await sendFunc(request, cancellationToken).ConfigureAwait(false);
                }
                else //try a new request with the updated server
                {
                    // A different host from the fresh lookup gets one try. Any failure there falls
                    // back to the default host.
                    uriFromServer = new UriBuilder(request.RequestUri.Scheme, hostFromServer, request.RequestUri.Port, request.RequestUri.AbsolutePath, request.RequestUri.Query).Uri;
                    request.RequestUri = uriFromServer;

                    try
                    {
                        response = await sendFunc(request, cancellationToken).ConfigureAwait(false);
                        if (BadHttpStatusCodes.Contains(response.StatusCode))
                        {
                            throw new HttpRequestException(string.Format("Request failed. Status Code: {0}", response.StatusCode));
                        }
                    }
                    catch (Exception defaultEx)
                    {
                        //This should be the last time the request can be done

                        Logger.Warn("Could not send request. Last try with default URL.", defaultEx);

                        uriFromServer = new UriBuilder(request.RequestUri.Scheme, m_defaultHost, request.RequestUri.Port, request.RequestUri.AbsolutePath, request.RequestUri.Query).Uri;
                        request.RequestUri = uriFromServer;
                        return await sendFunc(request, cancellationToken).ConfigureAwait(false);
                    }
                }
            }

            return response;
        }
    }
}
