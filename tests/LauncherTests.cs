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
        private static void Call(ServiceBase service, string name, params object[] args) =>
            typeof(ServiceBase).GetMethod(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(service, args);

        [Fact]
        public void ServiceRunsTheServerUntilItAcknowledgesTheStop()
        {
            var eventLogs = Path.Combine(Path.GetTempPath(), "app-eventlog-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + eventLogs);
            var service = new MusketeerService();

            Call(service, "OnStart", new object[] { new string[0] });
            IDataPooling data = null;
            for (int i = 0; i < 50 && data == null; i++)
            {
                try { data = new ChannelFactory<IDataPooling>("DataPooling").CreateChannel(); }
                catch (CommunicationException) { Thread.Sleep(100); }
            }
            Assert.Equal(0, data.GetLicenseInfo().BioTerminals);
            Assert.True(ServerRoot.IsService);

            // A second run cannot open the data service while the first holds its address.
            Call(service, "OnStart", new object[] { new string[0] });
            Thread.Sleep(2000);

            Call(service, "OnStop");
            Assert.False(ServerRoot.Stop);

            var entries = string.Join("\n", Directory.GetFiles(eventLogs, "*", SearchOption.AllDirectories).Select(File.ReadAllText));
            Assert.Contains("MusketeerService: initialized successfully", entries);
            Assert.Contains("MusketeerService: failed to run the server " + Environment.NewLine + "System.", entries);
            Assert.Contains("MusketeerService: server stopped successfully", entries);
            Assert.Contains("MusketeerService: stopped successfully (Timeout:False)", entries);
        }
    }
}
