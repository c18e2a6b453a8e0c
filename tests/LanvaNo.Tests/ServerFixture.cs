using LanvaNo.Core;
using LanvaNo.StubServer;
using LanvaNo.ViewModel;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// The tests share the active profile and the server's client, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanvaNo.Tests
{
    /// <summary>
    /// Starts the stand-in server on a free port of this machine and points a fresh profile at it.
    /// </summary>
    public sealed class ServerFixture : IDisposable, IViewModelFactory
    {
        public ServerFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Host = $"http://localhost:{port}/";
            Server = new StubServer.StubServer(Host);
            Server.Start();
            NewProfile();
        }

        public string Host { get; }
        public StubServer.StubServer Server { get; }
        public AuthManager AuthManager { get; } = new AuthManager();
        public SignInVM SignInVM => null;

        public void NewProfile()
        {
            UserProfile.Active = new UserProfile(Path.Combine(Path.GetTempPath(), "lanvano-tests-" + Guid.NewGuid().ToString("N"))) { ServerHost = Host };
        }

        public void Dispose() => Server.Dispose();
    }
}
