// Stand-in for the AxTraxPro server engine, which is not in this source: it only hosts the
// in-memory data service (WCF, endpoint from the host program's App.config) until Stop is set.
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    public static class ServerRoot
    {
        /// <summary>Set to ask Main to end; Main sets it back to false once the host is closed.</summary>
        public static volatile bool Stop;

        public static volatile bool IsService;

        /// <summary>The one data service instance, hosted by every run of Main.</summary>
        public static DataPoolingService Data { get; } = new DataPoolingService();

        /// <summary>
        /// Hosts the data service from the &lt;service name="Brarenix.Musketeer.Server.DataPoolingService"&gt;
        /// element of the configuration and polls Stop every 200 ms.
        /// </summary>
        public static void Main()
        {
            var host = new ServiceHost(Data);
            try
            {
                host.Open();
                RILCommonDebug.DBG($"AxTraxPro server (stand-in) running{(IsService ? " as a service" : "")}, data service at {string.Join(", ", host.Description.Endpoints.Select(e => e.Address.Uri))}");
                while (!Stop)
                    Thread.Sleep(200);
            }
            finally
            {
                try { host.Close(); } catch { host.Abort(); }
                RILCommonDebug.DBG("AxTraxPro server (stand-in) stopped");
                Stop = false;
            }
        }
    }
}
