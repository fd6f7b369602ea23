using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Brarenix.Musketeer.Shared.RILShared
{
    public static class PortListner
    {
        /// <summary>
        /// The machine's first IPv4 address, or the loopback address when it has none.
        /// </summary>
        public static string GetLocalIP()
        {
            try
            {
                var address = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                return (address ?? IPAddress.Loopback).ToString();
            }
            catch (SocketException)
            {
                return IPAddress.Loopback.ToString();
            }
        }
    }
}
