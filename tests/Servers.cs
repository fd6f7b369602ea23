using System;
using System.ServiceModel;
using System.Threading;
using Brarenix.Bio.Data.Service;
using Brarenix.Bio.ServerService;
using Brarenix.Bio.Service;
using Brarenix.Musketeer.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The data service stand-in and the Bio server's services, joined as its engine joins them
    /// (BioBootstrap, BioServiceHost, the terminals manager), on localhost, with a WCF client.
    /// </summary>
    public class ServersFixture : IDisposable
    {
        private readonly Thread server = new Thread(ServerRoot.Main) { IsBackground = true };

        public IBioServerService Bio { get; private set; }

        public ServersFixture()
        {
            server.Start();
            BioBootstrapService.BioBootstrap();
            StartHosting();
            BioServiceLocator.Instance.Resolve<ITerminalsManager>().Start();
        }

        public void StartHosting()
        {
            BioServiceHost.Instance.StartHosting();
            Thread.Sleep(1000);
            Bio = new ChannelFactory<IBioServerService>("BioServerService").CreateChannel();
        }

        public void Dispose()
        {
            BioServiceHost.Instance.StopHosting();
            ServerRoot.Stop = true;
            server.Join(5000);
        }
    }

    [CollectionDefinition("servers")]
    public class ServersCollection : ICollectionFixture<ServersFixture>
    {
    }
}
