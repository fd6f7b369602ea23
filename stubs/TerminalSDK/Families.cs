// Stand-ins for the terminal SDKs of each family, answered by the simulated terminal network.
using Brarenix.Bio.Data;
using Brarenix.Bio.Data.Idemia;
using Brarenix.Bio.Data.Service;
using Brarenix.Bio.Simulation;

namespace Brarenix.Bio.SDK8000.Network
{
    public class Bio8000TimeService : SimulatedTimeService { public Bio8000TimeService() : base(TerminalFamily.SDK8000) { } }

    public class Bio8000DiscoveryService : SimulatedDiscoveryService { public Bio8000DiscoveryService() : base(TerminalFamily.SDK8000) { } }

    public class Bio8000EnrollmentService : SimulatedEnrollmentService { public Bio8000EnrollmentService() : base(TerminalFamily.SDK8000) { } }
}

namespace Brarenix.Bio.SDK9000.Network
{
    public class Bio9000TimeService : SimulatedTimeService { public Bio9000TimeService() : base(TerminalFamily.SDK9000) { } }

    public class Bio9000DiscoveryService : SimulatedDiscoveryService { public Bio9000DiscoveryService() : base(TerminalFamily.SDK9000) { } }

    public class Bio9000EnrollmentService : SimulatedEnrollmentService { public Bio9000EnrollmentService() : base(TerminalFamily.SDK9000) { } }

    public class Bio9000FirmwareUpdateService : SimulatedFirmwareUpdateService { public Bio9000FirmwareUpdateService() : base(TerminalFamily.SDK9000) { } }
}

namespace Brarenix.Bio.SDKHikvision.Network
{
    public class BioHikvisionTimeService : SimulatedTimeService { public BioHikvisionTimeService() : base(TerminalFamily.HIKVISION) { } }

    public class BioHikvisionDiscoveryService : SimulatedDiscoveryService { public BioHikvisionDiscoveryService() : base(TerminalFamily.HIKVISION) { } }

    public class BioHikvisionEnrollmentService : SimulatedEnrollmentService { public BioHikvisionEnrollmentService() : base(TerminalFamily.HIKVISION) { } }

    public class BioHikvisionFirmwareUpdateService : SimulatedFirmwareUpdateService { public BioHikvisionFirmwareUpdateService() : base(TerminalFamily.HIKVISION) { } }
}

namespace Brarenix.Bio.SDKIdemia.Network.Services
{
    public class BioIdemiaTimeService : SimulatedTimeService { public BioIdemiaTimeService() : base(TerminalFamily.IDEMIA) { } }

    public class BioIdemiaEnrollmentService : SimulatedEnrollmentService { public BioIdemiaEnrollmentService() : base(TerminalFamily.IDEMIA) { } }

    public class BioIdemiaConnectService : IBioConnectService
    {
        public ConnectBioTerminalResponse Connect(BioConnectArgs args)
        {
            var device = SimulatedNetwork.Find(TerminalFamily.IDEMIA, args?.Terminal?.NetInfo?.MacAddress);
            return device == null
                ? new ConnectBioTerminalResponse { Success = false, Message = "Terminal not found" }
                : new ConnectBioTerminalResponse { Success = true, Message = $"Connected to {device.IP}" };
        }
    }
}

namespace Brarenix.Bio.NetworkSDK9000
{
    /// <summary>
    /// Network settings of SDK 9000 terminals, by MAC.
    /// </summary>
    public class Network_Bio9000_SDK
    {
        public static Network_Bio9000_SDK Instance { get; } = new Network_Bio9000_SDK();

        public BioNetworkInfo GeTerminalNetworkInfo(string mac)
        {
            var device = SimulatedNetwork.Find(TerminalFamily.SDK9000, mac);
            return device == null ? null : new BioNetworkInfo { MacAddress = device.Mac, IPAddress = device.IP, Subnet = device.Subnet, Gateway = device.Gateway, ServerIP = device.ServerIP, Port = device.Port };
        }

        public bool SetTerminalNetworkInfo(string mac, string strTerminalIP, string strSubnet, string strGateway, string strServerIP, int port)
        {
            var device = SimulatedNetwork.Find(TerminalFamily.SDK9000, mac);
            if (device == null)
                return false;
            device.IP = strTerminalIP;
            device.Subnet = strSubnet;
            device.Gateway = strGateway;
            device.ServerIP = strServerIP;
            device.Port = port;
            return true;
        }
    }
}
