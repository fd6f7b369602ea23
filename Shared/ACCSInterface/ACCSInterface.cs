/*
 * Declares the WCF contracts through which bio data is read and written: terminals, fingerprint
 * and face templates, their per-terminal download queues, capture results, snapshots, settings and
 * PIN codes, together with operator message logging. IDataPooling joins IBioService and IMessage
 * and adds licence and event calls, so one endpoint implementing it answers every operation
 * declared here. IBioService lists the same operations as IBioDBService, except that IBioDBService
 * also has GetBioLicense and gives its download queries a default count. IHostHandling carries no
 * contract attributes and is a plain interface.
 */
using System;
using System.ServiceModel;
using Brarenix.Bio.Data;
using Brarenix.Bio.Data.Enums;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    /// <summary>
    /// The bio data operations of the AxTraxPro server's data service.
    /// </summary>
    [ServiceContract]
    public interface IBioService
    {
        [OperationContract]
        bool DeleteDownload(FingerprintDownloadInfo download);

        [OperationContract]
        bool DeleteDownloadsByTerminalId(int terminalId);

        [OperationContract]
        FaceInfo GetFaceByID(int faceId);

        [OperationContract]
        FaceInfo GetFaceByUserID(int userId);

        [OperationContract]
        bool DeleteFaceByID(int faceId);

        [OperationContract]
        bool DeleteFaceByUserID(int userId);

        [OperationContract]
        bool DeleteFaceDownload(FaceDownloadInfo download);

        [OperationContract]
        bool DeleteFaceDownloadsByTerminalId(int terminalId);

        [OperationContract]
        bool DeleteFingerprintByID(int fingerprintId);

        [OperationContract]
        bool DeleteFingerprintsByUserID(int userId);

        /// <summary>
        /// Takes the terminal family as well as the ID, so a delete names both.
        /// </summary>
        [OperationContract]
        bool DeleteTerminalByID(int terminalId, TerminalFamily family);

        [OperationContract]
        void DownloadTerminal(int terminalId);

        [OperationContract]
        BioSettingsInfo GetBioSettings();

        /// <summary>
        /// count limits how many queued entries one call returns. This contract gives it no
        /// default, unlike IBioDBService, so callers of this contract always pass it.
        /// </summary>
        [OperationContract]
        FingerprintDownloadInfo[] GetDownloadsByTerminalId(int terminalId, int count);

        [OperationContract]
        string GetEmployeePinCode(int userId);

        [OperationContract]
        TerminalDownloadInfo[] GeTerminalDownloads();

        [OperationContract]
        FaceDownloadInfo[] GetFaceDownloadsByTerminalId(int terminalId, int count);

        [OperationContract]
        FingerprintInfo GetFingerprintByID(int fingerprintId);

        [OperationContract]
        FingerprintInfo[] GetFingerprintByUserID(int userId);

        /// <summary>
        /// Finds the terminal by a numeric machine ID given as a uint, while the two calls below
        /// find it by MAC address string.
        /// </summary>
        [OperationContract]
        CaptureResult GetFingerprintCaptureResult(uint machineId, int wiegandId);

        [OperationContract]
        CaptureResult GetFingerprintCaptureResultByMacAddress(string macAddress, int wiegandId);

        [OperationContract]
        CaptureResult GetFaceCaptureResultByMacAddress(string macAddress, int wiegandId);

        [OperationContract]
        FingerprintInfo[] GetFingerprints();

        /// <summary>
        /// Snapshots are addressed by the event time, the terminal model and the MAC together.
        /// GetSnapshotLocation takes the same three values and returns a string instead of the
        /// bytes.
        /// </summary>
        [OperationContract]
        byte[] GetSnapshotFromArchive(DateTime dateTime, ModelType model, string mac);

        [OperationContract]
        string GetSnapshotLocation(DateTime dateTime, ModelType model, string mac);

        [OperationContract]
        void SendEventSnapshot(DateTime dateTime, string terminal, int id, int readerId, string userName);

        [OperationContract]
        FingerprintInfo InsertFingerprint(FingerprintInfo info);

        [OperationContract]
        int GetTotalFingerprintByTerminalID(int terminalId, int HardType);

        [OperationContract]
        FingerprintInfo[] InsertFingerprints(FingerprintInfo[] infos);

        [OperationContract]
        TerminalInfo InsertTerminal(TerminalInfo terminal);

        [OperationContract]
        bool UpdateBioAuthentication(string userName, string password);

        [OperationContract]
        FaceInfo InsertFace(FaceInfo info);

        [OperationContract]
        TerminalInfo GetTerminalByID(int terminalId);

        [OperationContract]
        TerminalInfo[] GetTerminals();

        [OperationContract]
        TerminalCapacity[] GetTerminalsCapacity();

        [OperationContract]
        TerminalCapacity GetTerminalCapacity(int termianlId);

        [OperationContract]
        bool UpdateFingerprint(FingerprintInfo info);

        [OperationContract]
        bool UpdateTerminal(TerminalInfo terminal);

        [OperationContract]
        bool UpdateTerminalACReader(int terminalId, int readerId);

        [OperationContract]
        bool UpdateTerminalStatus(int terminalId, TerminalStatus status);
    }

    /// <summary>
    /// Two forms of the operator message call. Every text comes as a pair (operation/operationEng
    /// and so on). The long form adds terminal, operator, location, details and an explicit date.
    /// </summary>
    [ServiceContract]
    public interface IMessage
    {
        [OperationContract]
        void InsertMessageForm(string operation, string operationEng, string entity, string entityEng, string description, string descriptionEng);

        [OperationContract]
        void InsertMessageFormWithDate(string operation, string operationEng, string entity, string entityEng, string description, string descriptionEng,
            int terminalId, string operatorName, int operatorId, string location, string details, string detailsEng, DateTime date);
    }

    /// <summary>
    /// The AxTraxPro server's data service, as the Bio server consumes it.
    /// </summary>
    [ServiceContract]
    public interface IDataPooling : IBioService, IMessage
    {
        /// <summary>
        /// Only IDataPooling carries the licence and event calls; IBioService on its own has
        /// neither.
        /// </summary>
        [OperationContract]
        LicenseInfo GetLicenseInfo();

        [OperationContract]
        void InsertEvent(EventPanelInfo info);
    }

    /// <summary>
    /// Has no ServiceContract attribute, so it is not exposed over WCF; it only groups start, stop
    /// and restart of a host.
    /// </summary>
    public interface IHostHandling
    {
        void StartHosting();

        void StopHosting();

        void RestartService();
    }
}
