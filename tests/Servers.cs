using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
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
            // The host opens on its own task; Mono's client connects when it is created.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    Bio = new ChannelFactory<IBioServerService>("BioServerService").CreateChannel();
                    return;
                }
                catch (Exception) when (i < 99)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            BioServiceHost.Instance.StopHosting();
            ServerRoot.Stop = true;
            server.Join(5000);
        }
    }

    /// <summary>
    /// Runs a service's protected handlers as the service controller does, with its event log
    /// entries written as files under a folder (Mono's local event log).
    /// </summary>
    internal static class ServiceHelpers
    {
        public static string UseLocalEventLog()
        {
            var folder = Path.Combine(Path.GetTempPath(), "eventlog-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            return folder;
        }

        public static string EventLogEntries(string folder) =>
            Directory.Exists(folder) ? string.Join("\n", Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(File.ReadAllText)) : "";

        public static void Call(ServiceBase service, string name, params object[] args) =>
            typeof(ServiceBase).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
    }

    [CollectionDefinition("servers")]
    public class ServersCollection : ICollectionFixture<ServersFixture>
    {
    }
}
