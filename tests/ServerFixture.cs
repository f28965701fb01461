using System;
using ServerStandIn;
using Xunit;

namespace BELSATEC.Tests
{
    /// <summary>One server stand-in for the tests of a class, on a free port of 127.0.0.1.</summary>
    public sealed class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            Server = new AppServer();
            Server.Start();
        }

        public AppServer Server { get; private set; }

        public HostSession Start(string document, string store = null, bool outOfBrowser = false)
        {
            return new HostSession(Server.StartUri(document).AbsoluteUri, store, outOfBrowser);
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
