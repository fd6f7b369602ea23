// Stand-in for the AxTraxPro server engine's data service (the engine is not in this source):
// IDataPooling kept in memory behind one lock.
// Rules: the fingerprints and faces stored on a terminal are the ones queued for it (capacity);
// a capture result for (terminal, wiegandId) exists when the terminal is known and a fingerprint
// (face) of UserID == wiegandId is stored; deletes do not cascade to the download queues.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Brarenix.Bio.Data;
using Brarenix.Bio.Data.Enums;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;

namespace Brarenix.Musketeer.Server
{
    public class MessageRecord
    {
        public string Operation, OperationEng, Entity, EntityEng, Description, DescriptionEng;
        public int TerminalId, OperatorId;
        public string OperatorName, Location, Details, DetailsEng;
        public DateTime Date;
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DataPoolingService : IDataPooling
    {
        private readonly object sync = new object();
        private readonly List<TerminalInfo> terminals = new List<TerminalInfo>();
        private readonly List<FingerprintInfo> fingerprints = new List<FingerprintInfo>();
        private readonly List<FaceInfo> faces = new List<FaceInfo>();
        private readonly List<FingerprintDownloadInfo> downloads = new List<FingerprintDownloadInfo>();
        private readonly List<FaceDownloadInfo> faceDownloads = new List<FaceDownloadInfo>();
        private readonly Dictionary<int, string> pins = new Dictionary<int, string>();
        private readonly Dictionary<string, byte[]> snapshots = new Dictionary<string, byte[]>();
        private readonly List<MessageRecord> messages = new List<MessageRecord>();
        private readonly List<EventPanelInfo> events = new List<EventPanelInfo>();
        private BioSettingsInfo settings = new BioSettingsInfo { UserName = "", Password = "" };
        private int lastId;

        /// <summary>What GetLicenseInfo reports; by default no bio licence.</summary>
        public LicenseInfo License { get; set; } = new LicenseInfo();

        public IReadOnlyList<MessageRecord> Messages { get { lock (sync) return messages.ToArray(); } }

        public IReadOnlyList<EventPanelInfo> Events { get { lock (sync) return events.ToArray(); } }

        public void SetEmployeePinCode(int userId, string pin) { lock (sync) pins[userId] = pin; }

        /// <summary>Stores the bytes GetSnapshotFromArchive gives for a GetSnapshotLocation key.</summary>
        public void SetSnapshot(string location, byte[] data) { lock (sync) snapshots[location] = data; }

        private T Locked<T>(Func<T> f) { lock (sync) return f(); }

        private static bool Remove<T>(List<T> list, Predicate<T> match) => list.RemoveAll(match) > 0;

        private static bool Replace<T>(List<T> list, Func<T, bool> match, T item)
        {
            var i = list.FindIndex(x => match(x));
            if (i >= 0) list[i] = item;
            return i >= 0;
        }

        private bool Change(int terminalId, Action<TerminalInfo> change) => Locked(() =>
        {
            var t = terminals.FirstOrDefault(x => x.ID == terminalId);
            if (t != null) change(t);
            return t != null;
        });

        // Terminals
        public TerminalInfo InsertTerminal(TerminalInfo terminal) => Locked(() => { terminal.ID = ++lastId; terminals.Add(terminal); return terminal; });
        public TerminalInfo GetTerminalByID(int terminalId) => Locked(() => terminals.FirstOrDefault(t => t.ID == terminalId));
        public TerminalInfo[] GetTerminals() => Locked(() => terminals.ToArray());
        public bool UpdateTerminal(TerminalInfo terminal) => Locked(() => Replace(terminals, t => t.ID == terminal.ID, terminal));
        public bool UpdateTerminalACReader(int terminalId, int readerId) => Change(terminalId, t => t.ReaderId = readerId);
        public bool UpdateTerminalStatus(int terminalId, TerminalStatus status) => Change(terminalId, t => t.Status = status);
        public bool DeleteTerminalByID(int terminalId, TerminalFamily family) => Locked(() => Remove(terminals, t => t.ID == terminalId && t.Type == family));

        // Fingerprints and faces
        public FingerprintInfo InsertFingerprint(FingerprintInfo info) => Locked(() => { info.ID = ++lastId; fingerprints.Add(info); return info; });
        public FingerprintInfo[] InsertFingerprints(FingerprintInfo[] infos) => infos.Select(InsertFingerprint).ToArray();
        public FingerprintInfo GetFingerprintByID(int fingerprintId) => Locked(() => fingerprints.FirstOrDefault(f => f.ID == fingerprintId));
        public FingerprintInfo[] GetFingerprintByUserID(int userId) => Locked(() => fingerprints.Where(f => f.UserID == userId).ToArray());
        public FingerprintInfo[] GetFingerprints() => Locked(() => fingerprints.ToArray());
        public bool UpdateFingerprint(FingerprintInfo info) => Locked(() => Replace(fingerprints, f => f.ID == info.ID, info));
        public bool DeleteFingerprintByID(int fingerprintId) => Locked(() => Remove(fingerprints, f => f.ID == fingerprintId));
        public bool DeleteFingerprintsByUserID(int userId) => Locked(() => Remove(fingerprints, f => f.UserID == userId));
        public FaceInfo InsertFace(FaceInfo info) => Locked(() => { info.ID = ++lastId; faces.Add(info); return info; });
        public FaceInfo GetFaceByID(int faceId) => Locked(() => faces.FirstOrDefault(f => f.ID == faceId));
        public FaceInfo GetFaceByUserID(int userId) => Locked(() => faces.FirstOrDefault(f => f.UserID == userId));
        public bool DeleteFaceByID(int faceId) => Locked(() => Remove(faces, f => f.ID == faceId));
        public bool DeleteFaceByUserID(int userId) => Locked(() => Remove(faces, f => f.UserID == userId));

        // Download queues
        public void DownloadTerminal(int terminalId) => Locked(() =>
        {
            downloads.AddRange(fingerprints.Select(f => new FingerprintDownloadInfo { ID = ++lastId, TerminalID = terminalId, FingerprintID = f.ID }));
            faceDownloads.AddRange(faces.Select(f => new FaceDownloadInfo { ID = ++lastId, TerminalID = terminalId, FaceID = f.ID }));
            return 0;
        });
        public FingerprintDownloadInfo[] GetDownloadsByTerminalId(int terminalId, int count) => Locked(() => downloads.Where(d => d.TerminalID == terminalId).Take(count).ToArray());
        public FaceDownloadInfo[] GetFaceDownloadsByTerminalId(int terminalId, int count) => Locked(() => faceDownloads.Where(d => d.TerminalID == terminalId).Take(count).ToArray());
        public bool DeleteDownload(FingerprintDownloadInfo download) => Locked(() => Remove(downloads, d => d.ID == download.ID));
        public bool DeleteFaceDownload(FaceDownloadInfo download) => Locked(() => Remove(faceDownloads, d => d.ID == download.ID));
        public bool DeleteDownloadsByTerminalId(int terminalId) => Locked(() => Remove(downloads, d => d.TerminalID == terminalId));
        public bool DeleteFaceDownloadsByTerminalId(int terminalId) => Locked(() => Remove(faceDownloads, d => d.TerminalID == terminalId));
        public TerminalDownloadInfo[] GeTerminalDownloads() => Locked(() =>
            downloads.Select(d => d.TerminalID).Concat(faceDownloads.Select(d => d.TerminalID)).Distinct()
                .Select(id => new TerminalDownloadInfo { TerminalID = id, Fingerprints = downloads.Count(d => d.TerminalID == id), Faces = faceDownloads.Count(d => d.TerminalID == id) }).ToArray());

        // Capacity: what is queued for a terminal counts as stored on it.
        private TerminalCapacity Capacity(int id) => new TerminalCapacity { TerminalID = id, Fingerprints = downloads.Count(d => d.TerminalID == id), Faces = faceDownloads.Count(d => d.TerminalID == id) };
        public TerminalCapacity[] GetTerminalsCapacity() => Locked(() => terminals.Select(t => Capacity(t.ID)).ToArray());
        public TerminalCapacity GetTerminalCapacity(int termianlId) => Locked(() => terminals.Any(t => t.ID == termianlId) ? Capacity(termianlId) : null);
        public int GetTotalFingerprintByTerminalID(int terminalId, int HardType) => Locked(() =>
            downloads.Count(d => d.TerminalID == terminalId && fingerprints.Any(f => f.ID == d.FingerprintID && f.HardType == HardType)));

        // Capture results
        private CaptureResult Capture(Func<TerminalInfo, bool> terminal, int wiegandId, bool face) => Locked(() =>
        {
            var template = !terminals.Any(terminal) ? null
                : face ? faces.FirstOrDefault(f => f.UserID == wiegandId)?.Template
                : fingerprints.FirstOrDefault(f => f.UserID == wiegandId)?.Template;
            return new CaptureResult { Success = template != null, WiegandId = wiegandId, Template = template };
        });
        private static Func<TerminalInfo, bool> ByMac(string mac) => t => string.Equals(t.NetInfo?.MacAddress, mac, StringComparison.OrdinalIgnoreCase);
        public CaptureResult GetFingerprintCaptureResult(uint machineId, int wiegandId) => Capture(t => t.ID == machineId, wiegandId, false);
        public CaptureResult GetFingerprintCaptureResultByMacAddress(string macAddress, int wiegandId) => Capture(ByMac(macAddress), wiegandId, false);
        public CaptureResult GetFaceCaptureResultByMacAddress(string macAddress, int wiegandId) => Capture(ByMac(macAddress), wiegandId, true);

        // Settings, PIN codes, licence
        public BioSettingsInfo GetBioSettings() => Locked(() => settings);
        public bool UpdateBioAuthentication(string userName, string password) => Locked(() => { settings = new BioSettingsInfo { UserName = userName, Password = password }; return true; });
        public string GetEmployeePinCode(int userId) => Locked(() => pins.TryGetValue(userId, out var pin) ? pin : null);
        public LicenseInfo GetLicenseInfo() => License;

        // Snapshots: the key follows the bio server's layout <model>\<mac>\<yyyyMMdd_HHmmssff>.jpeg.
        public string GetSnapshotLocation(DateTime dateTime, ModelType model, string mac) =>
            model == ModelType.UNSUPPORTED ? string.Empty : $@"{model}\{mac.Replace(":", "-")}\{dateTime:yyyyMMdd_HHmmssff}.jpeg";
        public byte[] GetSnapshotFromArchive(DateTime dateTime, ModelType model, string mac) =>
            Locked(() => snapshots.TryGetValue(GetSnapshotLocation(dateTime, model, mac), out var data) ? data : null);
        public void SendEventSnapshot(DateTime dateTime, string terminal, int id, int readerId, string userName) => InsertEvent(new EventPanelInfo
        {
            iEventType = (byte)EventTypeInfo.EVENT_TYPE_OPERATOR_2000, iEventSubType = 1, iEventSource = (byte)EventSourceInfo.EVENT_SOURCE_BIO,
            tDesc = terminal, tFullName = string.IsNullOrEmpty(userName) ? Strings.strUnknown : userName,
            dtEventUpload = DateTime.Now, dtEventReal = dateTime, IdReader = readerId, IdTerminal = id
        });

        // Messages and events
        public void InsertMessageForm(string operation, string operationEng, string entity, string entityEng, string description, string descriptionEng) =>
            InsertMessageFormWithDate(operation, operationEng, entity, entityEng, description, descriptionEng, 0, "", 0, "", "", "", DateTime.Now);

        public void InsertMessageFormWithDate(string operation, string operationEng, string entity, string entityEng, string description, string descriptionEng,
            int terminalId, string operatorName, int operatorId, string location, string details, string detailsEng, DateTime date)
        {
            lock (sync)
                messages.Add(new MessageRecord
                {
                    Operation = operation, OperationEng = operationEng, Entity = entity, EntityEng = entityEng, Description = description, DescriptionEng = descriptionEng,
                    TerminalId = terminalId, OperatorName = operatorName, OperatorId = operatorId, Location = location, Details = details, DetailsEng = detailsEng, Date = date
                });
            RILCommonDebug.DBG($"Message: {operationEng} | {entityEng} | {descriptionEng} | {detailsEng} (terminal {terminalId}, {date})");
        }

        public void InsertEvent(EventPanelInfo info)
        {
            lock (sync)
                events.Add(info);
            RILCommonDebug.DBG($"Event: type {info.iEventType}/{info.iEventSubType} terminal {info.IdTerminal} reader {info.IdReader} {info.tDesc} {info.tFullName} ({info.dtEventReal})");
        }
    }
}
