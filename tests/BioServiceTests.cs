using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Brarenix.Bio.ServerService;
using Brarenix.Bio.Service;
using Brarenix.Bio.Terminal;
using Xunit;

namespace Tests
{
    [Collection("servers")]
    public class BioServiceTests
    {
        private readonly ServersFixture servers;

        public BioServiceTests(ServersFixture servers)
        {
            this.servers = servers;
        }

        /// <summary>
        /// The service runs the engine on its task (bootstrap, host, the manager after 10 s) until
        /// OnStop; each step reaches the event log.
        /// </summary>
        [Fact]
        public void ServiceRunsTheEngineUntilStopped()
        {
            var eventLogs = ServiceHelpers.UseLocalEventLog();
            var service = new BioService();
            TerminalsManager.Instance.Stop();

            try
            {
                ServiceHelpers.Call(service, "OnStart", new object[] { new string[0] });
                Thread.Sleep(11000);
                Assert.True(BioServerServiceEngine.IsService);
                Assert.NotNull(TerminalsManager.Instance.Settings);
                ServiceHelpers.Call(service, "OnStop");

                // The engine's loop sees the stop when its 30 s sleep ends; then OnStart's task logs.
                string entries = "";
                for (int i = 0; i < 35 && !entries.Contains("started successfully"); i++)
                {
                    Thread.Sleep(1000);
                    entries = ServiceHelpers.EventLogEntries(eventLogs);
                }
                Assert.Contains("AxTraxPro Bio Server initialized successfully", entries);
                Assert.Contains("AxTraxPro Bio Server started successfully", entries);
                Assert.Contains("AxTraxPro Bio Server stopped successfully", entries);
            }
            finally
            {
                servers.StartHosting();
                BioServiceLocator.Instance.Resolve<ITerminalsManager>().Start();
            }
        }
    }
}
