/*
 * Plain data classes passed across the bio contracts: terminal identity and network settings,
 * discovery, enrollment and firmware requests and results, stored templates, their per-terminal
 * download entries and counts, capture results, settings and licence flags. They hold no logic,
 * and every property is a public auto-property, so callers fill in only what an operation needs.
 * TerminalInfo is the hub: DiscoveryArgs, EnrollmentArgs, FirmwareUpdateRequest and BioConnectArgs
 * each carry one. The dispatchers pick a family's service from its Type, except discovery, which
 * uses DiscoveryArgs.Family.
 */
using System;
using Brarenix.Bio.Data.Enums;

namespace Brarenix.Bio.Data
{
    public class TerminalNetInfo
    {
        public string MacAddress { get; set; }
        public string IPAddress { get; set; }
        public int Port { get; set; }
        public string MaCertificatePath { get; set; }
        public string ClientCertificatePath { get; set; }
    }

    /// <summary>
    /// Type is the family that selects the per-family service in the dispatchers and in
    /// TerminalsManager. TerminalService.Manage overwrites Status after each clock check.
    /// </summary>
    public class TerminalInfo
    {
        public int ID { get; set; }
        public TerminalFamily Type { get; set; }
        public ModelType Model { get; set; }
        public TerminalStatus Status { get; set; }
        public int ReaderId { get; set; }
        public TerminalNetInfo NetInfo { get; set; }
    }

    public class BioNetworkInfo
    {
        public string MacAddress { get; set; }
        public string IPAddress { get; set; }
        public string Subnet { get; set; }
        public string Gateway { get; set; }
        public string ServerIP { get; set; }
        public int Port { get; set; }
    }

    /// <summary>
    /// Family to search; for ApplyUDPConfiguration, Terminal carries the MAC and the new address.
    /// </summary>
    public class DiscoveryArgs
    {
        /// <summary>
        /// BioDiscoveryService chooses the service by this Family, not by Terminal.Type, so Family
        /// must be set even when Terminal is.
        /// </summary>
        public TerminalFamily Family { get; set; }
        public TerminalInfo Terminal { get; set; }
    }

    public class EnrollmentArgs
    {
        /// <summary>
        /// BioEnrollmentService reads Terminal.Type to choose the service, so a null Terminal
        /// throws before any enrollment starts.
        /// </summary>
        public TerminalInfo Terminal { get; set; }
        public int UserId { get; set; }
    }

    public class EnrollmentResult
    {
        public bool Success { get; set; }
        public byte[] Template { get; set; }
        public string Message { get; set; }
    }

    public class FirmwareUpdateRequest
    {
        public TerminalInfo Terminal { get; set; }
        public string FilePath { get; set; }
    }

    /// <summary>
    /// As filled by BioFirmwarePathService, Files holds the paths of the files directly inside the
    /// model's firmware folder, and is empty when that folder does not exist.
    /// </summary>
    public class FirmwareArgs
    {
        public ModelType Model { get; set; }
        public string[] Files { get; set; }
    }

    public class FingerprintInfo
    {
        public int ID { get; set; }
        public int UserID { get; set; }
        public int HardType { get; set; }
        public byte[] Template { get; set; }
    }

    public class FaceInfo
    {
        public int ID { get; set; }
        public int UserID { get; set; }
        public byte[] Template { get; set; }
    }

    /// <summary>
    /// One entry links a terminal to a fingerprint by their IDs. TerminalDownloadInfo reports how
    /// many such entries, and face entries, each terminal has.
    /// </summary>
    public class FingerprintDownloadInfo
    {
        public int ID { get; set; }
        public int TerminalID { get; set; }
        public int FingerprintID { get; set; }
    }

    public class FaceDownloadInfo
    {
        public int ID { get; set; }
        public int TerminalID { get; set; }
        public int FaceID { get; set; }
    }

    public class TerminalDownloadInfo
    {
        public int TerminalID { get; set; }
        public int Fingerprints { get; set; }
        public int Faces { get; set; }
    }

    public class CaptureResult
    {
        public bool Success { get; set; }
        public int WiegandId { get; set; }
        public byte[] Template { get; set; }
    }

    public class TerminalCapacity
    {
        public int TerminalID { get; set; }
        public int Fingerprints { get; set; }
        public int Faces { get; set; }
    }

    /// <summary>
    /// TerminalsManager.Settings holds the last value read through GetBioSettings.
    /// UpdateBioAuthentication takes the same two values as separate arguments.
    /// </summary>
    public class BioSettingsInfo
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class BioLicenseInfo
    {
        public int MaxTerminals { get; set; }
        public bool SupportThirdPartyTerminals { get; set; }
        public bool SupportThirdPartyHikvisionTerminal { get; set; }
        public bool SupportThirdPartyIdemiaTerminal { get; set; }
    }
}

namespace Brarenix.Bio.Data.Idemia
{
    /// <summary>
    /// Argument of both IBioServerService.Connect and IBioConnectService.Connect. The latter's
    /// factory picks a service by the terminal family.
    /// </summary>
    public class BioConnectArgs
    {
        public TerminalInfo Terminal { get; set; }
    }

    public class ConnectBioTerminalResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
