using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACCSInterface;
using MusketeerServiceHost;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The launcher's service, behind the licence check: it runs the server engine on its task
    /// and stops it with the Stop handshake.
    /// </summary>
    public class LauncherTests
    {
        [Fact]
        public void ServiceRunsTheServerUntilItAcknowledgesTheStop()
        {
            var eventLogs = ServiceHelpers.UseLocalEventLog();
            var service = new MusketeerService();

            ServiceHelpers.Call(service, "OnStart", new object[] { new string[0] });
            IDataPooling data = null;
            for (int i = 0; i < 50 && data == null; i++)
            {
                try { data = new ChannelFactory<IDataPooling>("DataPooling").CreateChannel(); }
                catch (Exception) when (i < 49) { Thread.Sleep(100); }
            }
            Assert.Equal(0, data.GetLicenseInfo().BioTerminals);
            Assert.True(ServerRoot.IsService);

            // A second run cannot open the data service while the first holds its address.
            ServiceHelpers.Call(service, "OnStart", new object[] { new string[0] });
            Thread.Sleep(2000);

            ServiceHelpers.Call(service, "OnStop");
            Assert.False(ServerRoot.Stop);

            var entries = ServiceHelpers.EventLogEntries(eventLogs);
            Assert.Contains("MusketeerService: initialized successfully", entries);
            Assert.Contains("MusketeerService: failed to run the server " + Environment.NewLine + "System.", entries);
            Assert.Contains("MusketeerService: server stopped successfully", entries);
            Assert.Contains("MusketeerService: stopped successfully (Timeout:False)", entries);
        }
    }
}
