using System;
using Services;
using Xunit;

namespace DALVERIO.Tests
{
    /// <summary>
    /// The services stand-in (gateway and token service), started in this process on a free port
    /// of 127.0.0.1.
    /// </summary>
    public sealed class ServicesFixture : IDisposable
    {
        public ServicesFixture()
        {
            Host = new ServicesHost();
        }

        public ServicesHost Host { get; private set; }

        /// <summary>http://127.0.0.1:port/</summary>
        public string BaseUrl
        {
            get { return Host.BaseUrl; }
        }

        public void Dispose()
        {
            Host.Dispose();
        }
    }

    [CollectionDefinition("Services")]
    public class ServicesCollection : ICollectionFixture<ServicesFixture>
    {
    }
}
