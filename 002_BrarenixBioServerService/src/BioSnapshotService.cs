/*
 * Builds archive paths for terminal snapshots and reads stored snapshots back, and posts snapshot
 * events. Paths have the form <common app data>\Bio\<model name>\<MAC with
 * dashes>\<timestamp>.jpeg. GetSnapshotLocation creates the folder, and GetSnapshotFromArchive
 * only reads an existing file. SendEventSnapshot inserts an operator event and a start message
 * through the pooled service.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Brarenix.Bio.Data;
using Brarenix.Bio.Service;
using Brarenix.Musketeer.Shared.ACEntities;
using ServiceConsumptionObject;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.SharedResources.Resources;

namespace Brarenix.Bio.ServerService
{
    public class BioSnapshotService : IBioSnapshotService
    {
        public String BioFolder { get; } = "Bio";

        /// <summary>
        /// WinForms' shared application data path, so the archive root is common to all users on
        /// the machine.
        /// </summary>
        public string AppDataFolder => Application.CommonAppDataPath;

        public string ModelFolder(ModelType model)
        {
            return model.ToString();
        }

        /// <summary>
        /// Colons are not allowed in Windows file names, so "AA:BB:CC" becomes the folder
        /// "AA-BB-CC".
        /// </summary>
        public string MacAddressFolder(string mac)
        {
            return mac.Replace(":", "-");
        }

        /// <summary>
        /// The "ff" specifier keeps hundredths of a second, so two snapshots from the same terminal
        /// within one hundredth map to the same file name.
        /// </summary>
        public string SnapshotFileName(DateTime dateTime)
        {
            return $"{dateTime:yyyyMMdd_HHmmssff}.jpeg";
        }

        public string GetSnapshotLocation(DateTime dateTime, ModelType model, string mac)
        {
            // Unsupported models get an empty path, and no folder is created for them.
            if (model == ModelType.UNSUPPORTED)
                return string.Empty;

            var folder = Path.Combine(AppDataFolder, BioFolder, ModelFolder(model), MacAddressFolder(mac));
            // CreateDirectory does nothing if the folder exists, so callers can write to the
            // returned path straight away.
            Directory.CreateDirectory(folder);

            return Path.Combine(folder, SnapshotFileName(dateTime));
        }
        
        /// <summary>
        /// The argument id is stored as IdTerminal and readerId as IdReader. An empty or null user
        /// name is replaced by the localized "unknown" string. The upload time is now and the real
        /// time is the snapshot time.
        /// </summary>
        public void SendEventSnapshot(DateTime dateTime, string terminal, int readerId, int id, string user)
        {      
            var snapshotEvent = new EventPanelInfo
            {
                iEventType = (byte)EventTypeInfo.EVENT_TYPE_OPERATOR_2000,
                iEventSubType = 1,
                iEventSource = (byte)EventSourceInfo.EVENT_SOURCE_BIO,
                tDesc = terminal,
                tFullName = String.IsNullOrEmpty(user) ? Strings.strUnknown : user,
                dtEventUpload = DateTime.Now,
                dtEventReal = dateTime,
                IdReader = readerId,
                IdTerminal = id
            };

            PoolingServiceHandling.Instance._service.InsertEvent(snapshotEvent);
            PoolingServiceHandling.Instance._service.InsertMessageForm(Strings.strStart, Strings.ResourceManager.GetEngByName(nameof(Strings.strStart)), "Bio Snapshot", "Bio Snapshot", "", "");
        }

        public byte[] GetSnapshotFromArchive(DateTime dateTime, ModelType model, string mac)
        {
            var folder = Path.Combine(AppDataFolder, BioFolder, ModelFolder(model), MacAddressFolder(mac));

            // Repeats the SnapshotFileName format inline, so both must change together or stored
            // files will no longer be found.
            var fileName = $"{dateTime:yyyyMMdd_HHmmssff}.jpeg";
            var filePath = Path.Combine(folder, fileName);

            // Returns null when no file exists. Unlike GetSnapshotLocation, it neither checks for
            // UNSUPPORTED nor creates the folder.
            return File.Exists(filePath) ? File.ReadAllBytes(filePath) : null;
        }
    }
}
