/*
 * Declares the per-purpose service seams behind the bio server: network, discovery, enrollment,
 * clock, firmware update and path, snapshots, the terminals manager and the data service. Each
 * family-specific purpose comes as a pair: a service, and a factory that returns the service for a
 * TerminalFamily. The dispatchers implement the service interface themselves and forward to the
 * factory's product, so a caller holds one object for all families. IBioDBService is the data
 * service as the bio code sees it: the IBioService operations plus GetBioLicense, with a default
 * batch size of 50 on both download queries.
 */
using System;
using Brarenix.Bio.Data;
using Brarenix.Bio.Data.Enums;

namespace Brarenix.Bio.Service
{
    public interface IBioNetworkService
    {
        BioNetworkInfo GeTerminalNetworkInfo(string mac);

        bool SetTerminalNetworkInfo(string mac, string strTerminalIP, string strSubnet, string strGateway, string strServerIP, int port);
    }

    public interface IBioDiscoveryService
    {
        TerminalInfo[] SearchTerminals(DiscoveryArgs args);

        bool ApplyUDPConfiguration(DiscoveryArgs args);
    }

    /// <summary>
    /// Create is called again on every dispatched call. The firmware dispatcher accepts a null
    /// result; the discovery, enrollment and time dispatchers do not.
    /// </summary>
    public interface IBioDiscoveryServiceFactory
    {
        IBioDiscoveryService Create(TerminalFamily family);
    }

    public interface IBioEnrollmentService
    {
        EnrollmentResult EnrollFingerprint(EnrollmentArgs args);

        EnrollmentResult EnrollFace(EnrollmentArgs args);
    }

    public interface IBioEnrollmentServiceFactory
    {
        IBioEnrollmentService Create(TerminalFamily family);
    }

    /// <summary>
    /// TerminalService.Manage uses GetTerminalTime as a liveness check. DateTime.MinValue or an
    /// exception marks the terminal Offline, and any other value marks it Online.
    /// </summary>
    public interface IBioTimeService
    {
        DateTime GetTerminalTime(TerminalInfo info);

        bool SetTerminalTime(TerminalInfo info, DateTime date);
    }

    public interface IBioTimeServiceFactory
    {
        IBioTimeService Create(TerminalFamily family);
    }

    public interface IBioFirmwareUpdateService
    {
        void FirmwareUpdate(FirmwareUpdateRequest request);

        double GetFirmwarePosition(TerminalInfo terminal);

        string GetFirmwareVersion(TerminalInfo terminal);
    }

    public interface IBioFirmwareUpdateServiceFactory
    {
        IBioFirmwareUpdateService Create(TerminalFamily family);
    }

    /// <summary>
    /// Not keyed by family. BioFirmwarePathService lists one folder per model.
    /// </summary>
    public interface IBioFirmwarePathService
    {
        FirmwareArgs GetBioFirmwareFiles(ModelType type);
    }

    public interface IBioSnapshotService
    {
        string GetSnapshotLocation(DateTime dateTime, ModelType model, string mac);

        void SendEventSnapshot(DateTime dateTime, string terminal, int readerId, int id, string user);

        byte[] GetSnapshotFromArchive(DateTime dateTime, ModelType model, string mac);
    }

    /// <summary>
    /// Keeps the managed terminals in step with the database.
    /// </summary>
    public interface ITerminalsManager
    {
        /// <summary>
        /// In TerminalsManager, Start loads the settings and all terminals, while Stop only empties
        /// the in-memory set.
        /// </summary>
        void Start();

        void Stop();

        /// <summary>
        /// In TerminalsManager, Add and Update both store the terminal by ID, replacing any entry
        /// with that ID. Both then run an immediate status check that writes to the data service.
        /// </summary>
        void AddTerminal(TerminalInfo terminal);

        void UpdateTerminal(TerminalInfo terminal);

        void DeleteTerminal(int terminalId, TerminalFamily family);

        /// <summary>
        /// Rereads the bio user name and password from the data service into
        /// TerminalsManager.Settings.
        /// </summary>
        void SetBioAuthentication();
    }

    public interface IBioDBService
    {
        bool DeleteDownload(FingerprintDownloadInfo download);
        bool DeleteDownloadsByTerminalId(int terminalId);
        FaceInfo GetFaceByID(int faceId);
        FaceInfo GetFaceByUserID(int userId);
        bool DeleteFaceByID(int faceId);
        bool DeleteFaceByUserID(int userId);
        bool DeleteFaceDownload(FaceDownloadInfo download);
        bool DeleteFaceDownloadsByTerminalId(int terminalId);
        bool DeleteFingerprintByID(int fingerprintId);
        bool DeleteFingerprintsByUserID(int userId);
        /// <summary>
        /// Takes the family as well as the ID, matching the delete signature of ITerminalsManager.
        /// </summary>
        bool DeleteTerminalByID(int terminalId, TerminalFamily family);
        void DownloadTerminal(int terminalId);
        BioSettingsInfo GetBioSettings();
        FingerprintDownloadInfo[] GetDownloadsByTerminalId(int terminalId, int count = 50);
        string GetEmployeePinCode(int userId);
        TerminalDownloadInfo[] GeTerminalDownloads();
        FaceDownloadInfo[] GetFaceDownloadsByTerminalId(int terminalId, int count = 50);
        FingerprintInfo GetFingerprintByID(int fingerprintId);
        FingerprintInfo[] GetFingerprintByUserID(int userId);
        CaptureResult GetFingerprintCaptureResult(uint machineId, int wiegandId);
        CaptureResult GetFingerprintCaptureResultByMacAddress(string macAddress, int wiegandId);
        CaptureResult GetFaceCaptureResultByMacAddress(string macAddress, int wiegandId);
        FingerprintInfo[] GetFingerprints();
        byte[] GetSnapshotFromArchive(DateTime dateTime, ModelType model, string mac);
        string GetSnapshotLocation(DateTime dateTime, ModelType model, string mac);
        void SendEventSnapshot(DateTime dateTime, string terminal, int id, int readerId, string userName);
        FingerprintInfo InsertFingerprint(FingerprintInfo info);
        int GetTotalFingerprintByTerminalID(int terminalId, int HardType);
        FingerprintInfo[] InsertFingerprints(FingerprintInfo[] infos);
        TerminalInfo InsertTerminal(TerminalInfo terminal);
        bool UpdateBioAuthentication(string userName, string password);
        FaceInfo InsertFace(FaceInfo info);
        TerminalInfo GetTerminalByID(int terminalId);
        TerminalInfo[] GetTerminals();
        TerminalCapacity[] GetTerminalsCapacity();
        TerminalCapacity GetTerminalCapacity(int termianlId);
        BioLicenseInfo GetBioLicense();
        bool UpdateFingerprint(FingerprintInfo info);
        bool UpdateTerminal(TerminalInfo terminal);
        bool UpdateTerminalACReader(int terminalId, int readerId);
        /// <summary>
        /// TerminalService.Manage calls this after every status check, whatever the outcome.
        /// </summary>
        bool UpdateTerminalStatus(int terminalId, TerminalStatus status);
    }
}
