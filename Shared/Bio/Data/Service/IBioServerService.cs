/*
 * Declares the WCF contract the bio server exposes: network settings, discovery, enrollment,
 * firmware, terminal clock, authentication refresh, terminal-manager updates, connect and terminal
 * update. Most operations have the same signatures as the per-purpose interfaces in the service
 * namespace (network, discovery, enrollment, firmware update and path, time), so each can be
 * forwarded to the matching dispatcher. IBioConnectService and its factory, keyed by
 * TerminalFamily, provide Connect per family but carry no contract attributes.
 */
using System;
using System.ServiceModel;
using Brarenix.Bio.Data.Enums;
using Brarenix.Bio.Data.Idemia;

namespace Brarenix.Bio.Data.Service
{
    /// <summary>
    /// The WCF contract of the Bio server, served by BioServerService.
    /// </summary>
    [ServiceContract]
    public interface IBioServerService
    {
        [OperationContract]
        void TestService(string name);

        [OperationContract]
        BioNetworkInfo GeTerminalNetworkInfo(string mac);

        [OperationContract]
        bool SetTerminalNetworkInfo(string mac, string strTerminalIP, string strSubnet, string strGateway, string strServerIP, int port);

        [OperationContract]
        TerminalInfo[] SearchTerminals(DiscoveryArgs args);

        [OperationContract]
        bool ApplyUDPConfiguration(DiscoveryArgs args);

        [OperationContract]
        EnrollmentResult EnrollFingerprint(EnrollmentArgs args);

        [OperationContract]
        EnrollmentResult EnrollFace(EnrollmentArgs args);

        [OperationContract]
        void FirmwareUpdate(FirmwareUpdateRequest request);

        /// <summary>
        /// Returns the update progress as a double. The firmware dispatcher returns 0 for a family
        /// whose factory gives no service.
        /// </summary>
        [OperationContract]
        double GetFirmwarePosition(TerminalInfo terminal);

        [OperationContract]
        string GetFirmwareVersion(TerminalInfo terminal);

        [OperationContract]
        FirmwareArgs GetBioFirmwareFiles(ModelType type);

        [OperationContract]
        DateTime GetTerminalTime(TerminalInfo info);

        [OperationContract]
        bool SetTerminalTime(TerminalInfo info, DateTime date);

        [OperationContract]
        void RefreshBioAuthentication();

        [OperationContract]
        void UpdateTerminalManager(int terminalId, TerminalManagerEvent e);

        [OperationContract]
        ConnectBioTerminalResponse Connect(BioConnectArgs args);

        [OperationContract]
        bool UpdateTerminalOnServer(TerminalInfo terminal);
    }

    public interface IBioConnectService
    {
        ConnectBioTerminalResponse Connect(BioConnectArgs args);
    }

    public interface IBioConnectServiceFactory
    {
        IBioConnectService Create(TerminalFamily family);
    }
}
