using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace WSGSharp
{
    /// <summary>
    /// Hands every request to an <see cref="IHttpProxy"/>, which decides when and how the inner
    /// handler sends it.
    /// </summary>
    internal class ProxyHttpMessageHandler : DelegatingHandler
    {
        private readonly IHttpProxy m_proxy;

        public ProxyHttpMessageHandler(HttpMessageHandler innerHandler, IHttpProxy proxy)
            : base(innerHandler)
        {
            m_proxy = proxy;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return m_proxy.SendAsync(base.SendAsync, request, cancellationToken);
        }
    }
}
