/*
 * Reads and writes a terminal's network settings by MAC address. Both calls go through the SDK9000
 * network singleton, whatever the terminal's family.
 */
using Brarenix.Bio.Service;
using Brarenix.Bio.NetworkSDK9000;
using Brarenix.Bio.Data;

namespace Brarenix.Bio.ServerService
{
    public class BioNetworkService : IBioNetworkService
    {
        public BioNetworkInfo GeTerminalNetworkInfo(string mac)
        {
            return Network_Bio9000_SDK.Instance.GeTerminalNetworkInfo(mac);
        }

        public bool SetTerminalNetworkInfo(string mac, string strTerminalIP, string strSubnet, string strGateway, 
            string strServerIP, int port)
        {
            return Network_Bio9000_SDK.Instance.SetTerminalNetworkInfo(mac, strTerminalIP, strSubnet, strGateway, strServerIP, port);
        }
    }
}
