// Stand-in for the terminal SDKs: the devices are not here. A small simulated terminal network,
// listed in terminals.txt beside the assembly, answers the SDK calls of every family.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Brarenix.Bio.Data;
using Brarenix.Bio.Service;

namespace Brarenix.Bio.Simulation
{
    public class SimulatedTerminal
    {
        public TerminalFamily Family;
        public ModelType Model;
        public string Mac;
        public string IP;
        public string Subnet = "255.255.255.0";
        public string Gateway = "";
        public string ServerIP = "";
        public int Port;
        public TimeSpan ClockOffset;
        public string FirmwareVersion = "1.0.0";
        public double FirmwarePosition;
    }

    public static class SimulatedNetwork
    {
        public static List<SimulatedTerminal> Terminals { get; } = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "terminals.txt"))
            .Where(line => line.Trim().Length > 0 && !line.StartsWith("#"))
            .Select(line => line.Split(','))
            .Select(f => new SimulatedTerminal { Family = (TerminalFamily)Enum.Parse(typeof(TerminalFamily), f[0]), Model = (ModelType)Enum.Parse(typeof(ModelType), f[1]), Mac = f[2], IP = f[3] })
            .ToList();

        /// <summary>
        /// The device of this family at this MAC, or null when the network does not hold it.
        /// </summary>
        public static SimulatedTerminal Find(TerminalFamily family, string mac)
        {
            lock (Terminals)
            {
                return Terminals.FirstOrDefault(t => t.Family == family && string.Equals(t.Mac, mac, StringComparison.OrdinalIgnoreCase));
            }
        }
    }

    /// <summary>
    /// A family's SDK reaches only the devices of its family.
    /// </summary>
    public abstract class SimulatedFamilyService
    {
        protected readonly TerminalFamily family;

        protected SimulatedFamilyService(TerminalFamily family)
        {
            this.family = family;
        }

        protected SimulatedTerminal Find(TerminalInfo terminal) => SimulatedNetwork.Find(family, terminal?.NetInfo?.MacAddress);
    }

    public abstract class SimulatedTimeService : SimulatedFamilyService, IBioTimeService
    {
        protected SimulatedTimeService(TerminalFamily family) : base(family) { }

        /// <summary>
        /// The device's clock; DateTime.MinValue when the terminal does not answer.
        /// </summary>
        public DateTime GetTerminalTime(TerminalInfo info)
        {
            var device = Find(info);
            return device == null ? DateTime.MinValue : DateTime.Now + device.ClockOffset;
        }

        public bool SetTerminalTime(TerminalInfo info, DateTime date)
        {
            var device = Find(info);
            if (device == null)
                return false;
            device.ClockOffset = date - DateTime.Now;
            return true;
        }
    }

    public abstract class SimulatedDiscoveryService : SimulatedFamilyService, IBioDiscoveryService
    {
        protected SimulatedDiscoveryService(TerminalFamily family) : base(family) { }

        public TerminalInfo[] SearchTerminals(DiscoveryArgs args)
        {
            lock (SimulatedNetwork.Terminals)
            {
                return SimulatedNetwork.Terminals.Where(t => t.Family == family)
                    .Select(t => new TerminalInfo { Type = t.Family, Model = t.Model, NetInfo = new TerminalNetInfo { MacAddress = t.Mac, IPAddress = t.IP, Port = t.Port } })
                    .ToArray();
            }
        }

        /// <summary>
        /// Gives the device at the terminal's MAC the terminal's address and port.
        /// </summary>
        public bool ApplyUDPConfiguration(DiscoveryArgs args)
        {
            var device = Find(args?.Terminal);
            if (device == null)
                return false;
            device.IP = args.Terminal.NetInfo.IPAddress;
            device.Port = args.Terminal.NetInfo.Port;
            return true;
        }
    }

    public abstract class SimulatedEnrollmentService : SimulatedFamilyService, IBioEnrollmentService
    {
        protected SimulatedEnrollmentService(TerminalFamily family) : base(family) { }

        public EnrollmentResult EnrollFingerprint(EnrollmentArgs args) => Capture(args, "fingerprint");

        public EnrollmentResult EnrollFace(EnrollmentArgs args) => Capture(args, "face");

        /// <summary>
        /// The simulated sensor reads a template that depends on the device, the user and the kind.
        /// </summary>
        private EnrollmentResult Capture(EnrollmentArgs args, string kind)
        {
            var device = Find(args?.Terminal);
            if (device == null)
                return new EnrollmentResult { Success = false, Message = "Terminal not found" };
            using (var sha = SHA256.Create())
            {
                var template = sha.ComputeHash(Encoding.UTF8.GetBytes($"{device.Mac}|{args.UserId}|{kind}"));
                return new EnrollmentResult { Success = true, Template = template, Message = $"{kind} captured" };
            }
        }
    }

    public abstract class SimulatedFirmwareUpdateService : SimulatedFamilyService, IBioFirmwareUpdateService
    {
        protected SimulatedFirmwareUpdateService(TerminalFamily family) : base(family) { }

        /// <summary>
        /// Sends the file to the device, which takes the file's name as its new version.
        /// </summary>
        public void FirmwareUpdate(FirmwareUpdateRequest request)
        {
            var device = Find(request?.Terminal);
            if (device == null || !File.Exists(request.FilePath))
                return;
            device.FirmwarePosition = 100;
            device.FirmwareVersion = Path.GetFileNameWithoutExtension(request.FilePath);
        }

        public double GetFirmwarePosition(TerminalInfo terminal) => Find(terminal)?.FirmwarePosition ?? 0;

        public string GetFirmwareVersion(TerminalInfo terminal) => Find(terminal)?.FirmwareVersion;
    }
}
