/*
 * Exposes the biometric database operations by forwarding each call to the pooled service held in
 * PoolingServiceHandling.Instance, which is read again on every call rather than cached. Most
 * methods pass their arguments through and return the result unchanged. Methods that insert,
 * update or delete a terminal also notify the ITerminalsManager resolved from BioServiceLocator.
 * UpdateTerminalManager does this by reading the terminal back from the database and picking
 * AddTerminal, UpdateTerminal or DeleteTerminal by event. Changing the stored credentials likewise
 * asks the manager to reload them.
 */
using System;
using Brarenix.Bio.Data;
using Brarenix.Bio.Data.Enums;
using Brarenix.Bio.Service;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using ServiceConsumptionObject;

namespace Brarenix.Bio.ServerService
{
    public class BioDBClientService : IBioDBService
    {
        /// <summary>
        /// The pooled service object is reached through the singleton on every access, so a
        /// replaced service instance is picked up without restarting this class.
        /// </summary>
        private IDataPooling DataPoolingService => PoolingServiceHandling.Instance._service;

        /// <summary>
        /// The same pooled object, viewed as IBioService. The implicit return compiles only because
        /// IDataPooling is convertible to that interface.
        /// </summary>
        private IBioService BioDBService
        {
            get
            {
                return DataPoolingService;
            }
        }

        #region Implementation of IBioDBService

        public bool DeleteDownload(FingerprintDownloadInfo download)
        {
            return BioDBService.DeleteDownload(download);
        }

        public bool DeleteDownloadsByTerminalId(int terminalId)
        {
            return BioDBService.DeleteDownloadsByTerminalId(terminalId);
        }

        public FaceInfo GetFaceByID(int faceId)
        {
            return BioDBService.GetFaceByID(faceId);
        }

        public FaceInfo GetFaceByUserID(int userId)
        {
            return BioDBService.GetFaceByUserID(userId);
        }

        public bool DeleteFaceByID(int faceId)
        {
            return BioDBService.DeleteFaceByID(faceId);
        }

        public bool DeleteFaceByUserID(int userId)
        {
            return BioDBService.DeleteFaceByUserID(userId);
        }
        public bool DeleteFaceDownload(FaceDownloadInfo download)
        {
            return BioDBService.DeleteFaceDownload(download);
        }
        public bool DeleteFaceDownloadsByTerminalId(int terminalId)
        {
            return BioDBService.DeleteFaceDownloadsByTerminalId(terminalId);
        }

        public bool DeleteFingerprintByID(int fingerprintId)
        {
            return BioDBService.DeleteFingerprintByID(fingerprintId);
        }

        public bool DeleteFingerprintsByUserID(int userId)
        {
            return BioDBService.DeleteFingerprintsByUserID(userId);
        }

        /// <summary>
        /// The manager is notified before the row is deleted because UpdateTerminalManager reads
        /// the terminal back by ID and returns silently when that read gives null. Running it first
        /// means the read happens while the record still exists, and the manager gets the stored
        /// Type it needs for removal.
        /// </summary>
        public bool DeleteTerminalByID(int terminalId, TerminalFamily family)
        {
            UpdateTerminalManager(terminalId, TerminalManagerEvent.Delete);
            return BioDBService.DeleteTerminalByID(terminalId, family);
        }

        public void DownloadTerminal(int terminalId)
        {
             BioDBService.DownloadTerminal(terminalId);
        }

        public BioSettingsInfo GetBioSettings()
        {
            return BioDBService.GetBioSettings();
        }

        /// <summary>
        /// count defaults to 50 and is passed through unchanged, so any cap on the number of rows
        /// is applied by the pooled service.
        /// </summary>
        public FingerprintDownloadInfo[] GetDownloadsByTerminalId(int terminalId, int count = 50)
        {
            return BioDBService.GetDownloadsByTerminalId(terminalId, count);
        }

        public string GetEmployeePinCode(int userId)
        {
            return BioDBService.GetEmployeePinCode(userId);
        }

        public TerminalDownloadInfo[] GeTerminalDownloads()
        {
            return BioDBService.GeTerminalDownloads();
        }

        public FaceDownloadInfo[] GetFaceDownloadsByTerminalId(int terminalId, int count = 50)
        {
            return BioDBService.GetFaceDownloadsByTerminalId(terminalId, count);
        }

        public FingerprintInfo GetFingerprintByID(int fingerprintId)
        {
            return BioDBService.GetFingerprintByID(fingerprintId);
        }

        public FingerprintInfo[] GetFingerprintByUserID(int userId)
        {
            return BioDBService.GetFingerprintByUserID(userId);
        }

        public CaptureResult GetFingerprintCaptureResult(uint machineId, int wiegandId)
        {
            return BioDBService.GetFingerprintCaptureResult(machineId, wiegandId);
        }

        public CaptureResult GetFingerprintCaptureResultByMacAddress(string macAddress, int wiegandId)
        {
            return BioDBService.GetFingerprintCaptureResultByMacAddress(macAddress, wiegandId);
        }

        public CaptureResult GetFaceCaptureResultByMacAddress(string macAddress, int wiegandId)
        {
            return BioDBService.GetFaceCaptureResultByMacAddress(macAddress, wiegandId);
        }

        public FingerprintInfo[] GetFingerprints()
        {
            return BioDBService.GetFingerprints();
        }

        public byte[] GetSnapshotFromArchive(DateTime dateTime, ModelType model, string mac)
        {
            return BioDBService.GetSnapshotFromArchive(dateTime, model, mac);
        }
        public string GetSnapshotLocation(DateTime dateTime, ModelType model, string mac)
        {
            return BioDBService.GetSnapshotLocation(dateTime, model, mac);
        }
        public void SendEventSnapshot(DateTime dateTime, string terminal, int id, int readerId, string userName)
        {
            BioDBService.SendEventSnapshot(dateTime, terminal, id, readerId, userName);
        }

        public FingerprintInfo InsertFingerprint(FingerprintInfo info)
        {
            return BioDBService.InsertFingerprint(info);
        }

        public int GetTotalFingerprintByTerminalID(int terminalId, int HardType)
        {
           return BioDBService.GetTotalFingerprintByTerminalID(terminalId, HardType);
        }

        public FingerprintInfo[] InsertFingerprints(FingerprintInfo[] infos)
        {
            return BioDBService.InsertFingerprints(infos);
        }

        /// <summary>
        /// The insert has to run first because the ID used for the manager notification is the one
        /// on the returned record, which the caller's input may not carry yet.
        /// </summary>
        public TerminalInfo InsertTerminal(TerminalInfo terminal)
        {
            var result = BioDBService.InsertTerminal(terminal);
            
            UpdateTerminalManager(result.ID, TerminalManagerEvent.Insert);

            return result;
        }

        /// <summary>
        /// The refresh runs whatever the update returned, so terminals are asked to reload
        /// credentials even when the stored values did not change.
        /// </summary>
        public bool UpdateBioAuthentication(string userName, string password)
        {
            var result = BioDBService.UpdateBioAuthentication(userName, password);

            RefreshBioAuthentication();

            return result;
        }        

        public FaceInfo InsertFace(FaceInfo info)
        {
            return BioDBService.InsertFace(info);
        }
        public TerminalInfo GetTerminalByID(int terminalId)
        {
            return BioDBService.GetTerminalByID(terminalId);
        }

        public TerminalInfo[] GetTerminals()
        {
            return BioDBService.GetTerminals();
        }

        public TerminalCapacity[] GetTerminalsCapacity()
        {
            return BioDBService.GetTerminalsCapacity();
        }

        public TerminalCapacity GetTerminalCapacity(int termianlId)
        {
            return BioDBService.GetTerminalCapacity(termianlId);
        }

        /// <summary>
        /// Builds the licence view from the pooled service directly. SupportThirdPartyTerminals is
        /// the OR of the two vendor flags: Hikvision true and Idemia false gives true, and it is
        /// false only when both are false.
        /// </summary>
        public BioLicenseInfo GetBioLicense()
        {
            var lic = DataPoolingService.GetLicenseInfo();
            
            return new BioLicenseInfo
            {
                MaxTerminals = lic.BioTerminals,
                SupportThirdPartyTerminals = lic.BioThirdPartyHikvision || lic.BioThirdPartyIdemia,
                SupportThirdPartyHikvisionTerminal = lic.BioThirdPartyHikvision,
                SupportThirdPartyIdemiaTerminal = lic.BioThirdPartyIdemia
            };
        }

        public bool UpdateFingerprint(FingerprintInfo info)
        {
            return BioDBService.UpdateFingerprint(info);
        }
      
        /// <summary>
        /// The manager is told about the update whatever the database call returned. It then
        /// receives the terminal as it is stored, not the object that was passed in.
        /// </summary>
        public bool UpdateTerminal(TerminalInfo terminal)
        {
            var result = BioDBService.UpdateTerminal(terminal);
            
            UpdateTerminalManager(terminal.ID, TerminalManagerEvent.Update);
            
            return result;
        }

        /// <summary>
        /// Changing the access-control reader changes the terminal's stored settings, so the
        /// manager gets an Update notification with the record that was read back.
        /// </summary>
        public bool UpdateTerminalACReader(int terminalId, int readerId)
        {
            var result = BioDBService.UpdateTerminalACReader(terminalId, readerId);
            UpdateTerminalManager(terminalId, TerminalManagerEvent.Update);
            
            return result;
        }

        public bool UpdateTerminalStatus(int terminalId, TerminalStatus status)
        {
            return BioDBService.UpdateTerminalStatus(terminalId, status);
        }

        #endregion

        /// <summary>
        /// Resolves the terminals manager on each call, so this works only after BioServiceLocator
        /// has a registration for ITerminalsManager.
        /// </summary>
        public void RefreshBioAuthentication()
        {
            var manager = BioServiceLocator.Instance.Resolve<ITerminalsManager>();
            manager.SetBioAuthentication();
        }

        /// <summary>
        /// Reads the terminal through GetTerminalByID, so the manager always receives the database
        /// copy. When no terminal with that ID exists, the method returns before resolving the
        /// manager and nothing is notified.
        /// </summary>
        public void UpdateTerminalManager(int terminalId, TerminalManagerEvent e)
        {
            var terminal = GetTerminalByID(terminalId);
            if ( terminal == null)
                return;

            var manager = BioServiceLocator.Instance.Resolve<ITerminalsManager>();

            switch (e)
            {
                case TerminalManagerEvent.Insert:
                    manager.AddTerminal(terminal);
                    break;
                case TerminalManagerEvent.Update:
                    manager.UpdateTerminal(terminal);
                    break;
                case TerminalManagerEvent.Delete:
                    // Delete passes only the ID and Type, so the manager can remove the terminal
                    // without the full record.
                    manager.DeleteTerminal(terminal.ID, terminal.Type);
                    break;
                // Any other event value is ignored, so the terminal lookup for it has no effect.
                default:
                    break;
            }

        }

    }
}
