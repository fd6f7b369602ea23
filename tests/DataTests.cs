/*
 * Checks that each data call returns what the data side holds, and that terminal changes reach the
 * singleton TerminalsManager.Instance, which the tests read directly. Some tests go through db.
 * Others first write to ServerRoot.Data and then tell the server through servers.Bio, to show what
 * happens when data changes without the server's knowledge. State is shared across the whole
 * servers collection and rows are rarely removed, so assertions look for specific IDs with
 * Contains or Single instead of counting rows. A terminal's Online or Offline status depends on
 * whether its MAC exists in the simulated terminal network.
 */
using System;
using System.IO;
using System.Linq;
using Brarenix.Bio.Core;
using Brarenix.Bio.Data;
using Brarenix.Bio.Data.Enums;
using Brarenix.Bio.ServerService;
using Brarenix.Bio.Service;
using Brarenix.Bio.Terminal;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Bio server's data calls, through its IBioDBService client and the data service stand-in.
    /// </summary>
    [Collection("servers")]
    public class DataTests
    {
        /// <summary>
        /// Kept for servers.Bio, the service whose calls push data-side changes into the manager.
        /// </summary>
        private readonly ServersFixture servers;

        /// <summary>
        /// xUnit creates a new instance for each test, so this is resolved once per test. The
        /// collection fixture already exists at that point, because it is a constructor argument.
        /// </summary>
        private readonly IBioDBService db = BioServiceLocator.Instance.Resolve<IBioDBService>();

        public DataTests(ServersFixture servers)
        {
            this.servers = servers;
        }

        /// <summary>
        /// Only family, model and MAC are set; the ID comes back from InsertTerminal.
        /// </summary>
        private static TerminalInfo NewTerminal(TerminalFamily family, string mac, ModelType model = ModelType.BIO9000) =>
            new TerminalInfo { Type = family, Model = model, NetInfo = new TerminalNetInfo { MacAddress = mac } };

        [Fact]
        public void TerminalsKeepTheManagerInStep()
        {
            // 00:1B:45:90:00:01 exists in the simulated network and 44:19:B6:00:00:99 does not, so
            // the first insert ends Online and the second Offline.
            var online = db.InsertTerminal(NewTerminal(TerminalFamily.SDK9000, "00:1B:45:90:00:01"));
            var offline = db.InsertTerminal(NewTerminal(TerminalFamily.HIKVISION, "44:19:B6:00:00:99"));
            Assert.Equal(TerminalStatus.Online, db.GetTerminalByID(online.ID).Status);
            Assert.Equal(TerminalStatus.Offline, db.GetTerminalByID(offline.ID).Status);
            // Inserting through db also adds the terminal to the manager.
            Assert.Contains(TerminalsManager.Instance.Terminals, t => t.ID == online.ID);

            online.NetInfo.IPAddress = "127.0.40.1";
            Assert.True(db.UpdateTerminal(online));
            // The reader id set in the database also appears in the manager's entry, checked here
            // with ReaderId 4.
            Assert.True(db.UpdateTerminalACReader(online.ID, 4));
            Assert.Equal(4, TerminalsManager.Instance.Terminals.Single(t => t.ID == online.ID).ReaderId);
            Assert.Equal("127.0.40.1", db.GetTerminals().Single(t => t.ID == online.ID).NetInfo.IPAddress);
            // The capacity list holds an entry per terminal, including this new one.
            Assert.Contains(db.GetTerminalsCapacity(), c => c.TerminalID == online.ID);

            // The manager hears of the delete while the row can still be read.
            Assert.True(db.DeleteTerminalByID(offline.ID, TerminalFamily.HIKVISION));
            Assert.DoesNotContain(TerminalsManager.Instance.Terminals, t => t.ID == offline.ID);
            Assert.Null(db.GetTerminalByID(offline.ID));
            // After the delete, the terminal's capacity entry is also gone and gives null.
            Assert.Null(db.GetTerminalCapacity(offline.ID));
        }

        [Fact]
        public void FingerprintsAndFacesAreStoredAndQueuedForATerminal()
        {
            var terminal = db.InsertTerminal(NewTerminal(TerminalFamily.SDK8000, "00:1B:45:80:00:01", ModelType.BIO8000));
            var one = db.InsertFingerprint(new FingerprintInfo { UserID = 501, HardType = 2, Template = new byte[] { 1 } });
            // Inserts 60 fingerprints for user 502 in one batch, all with HardType 3; together
            // with the single one above, that makes 61 rows.
            var many = db.InsertFingerprints(Enumerable.Range(0, 60).Select(i => new FingerprintInfo { UserID = 502, HardType = 3, Template = new byte[] { 2 } }).ToArray());
            var face = db.InsertFace(new FaceInfo { UserID = 501, Template = new byte[] { 9 } });
            // Each insert, batched or not, gets its own ID, so the 61 IDs are distinct.
            Assert.Equal(61, many.Select(f => f.ID).Concat(new[] { one.ID }).Distinct().Count());
            Assert.Equal(60, db.GetFingerprintByUserID(502).Length);
            Assert.Equal(face.ID, db.GetFaceByUserID(501).ID);
            Assert.Contains(db.GetFingerprints(), f => f.ID == one.ID);

            one.Template = new byte[] { 7 };
            Assert.True(db.UpdateFingerprint(one));
            Assert.Equal(new byte[] { 7 }, db.GetFingerprintByID(one.ID).Template);

            db.DownloadTerminal(terminal.ID);
            // Without a limit, exactly 50 queued downloads come back, although 60 fingerprints
            // with HardType 3 are counted below; with a limit of 10, exactly 10 come back.
            Assert.Equal(50, db.GetDownloadsByTerminalId(terminal.ID).Length);
            Assert.Equal(10, db.GetDownloadsByTerminalId(terminal.ID, 10).Length);
            // User 501's face is queued exactly once as a face download.
            Assert.Single(db.GetFaceDownloadsByTerminalId(terminal.ID), d => d.FaceID == face.ID);
            Assert.Equal(60, db.GetTotalFingerprintByTerminalID(terminal.ID, 3));
            // Faces is checked as at least 1 so that faces inserted by other tests in the same run
            // do not break the check.
            Assert.Contains(db.GeTerminalDownloads(), d => d.TerminalID == terminal.ID && d.Faces >= 1);

            // Deletes one queued download and checks that only that one disappears.
            var first = db.GetDownloadsByTerminalId(terminal.ID, 1)[0];
            Assert.True(db.DeleteDownload(first));
            Assert.DoesNotContain(db.GetDownloadsByTerminalId(terminal.ID, 100), d => d.ID == first.ID);
            Assert.True(db.DeleteFaceDownload(db.GetFaceDownloadsByTerminalId(terminal.ID).Single(d => d.FaceID == face.ID)));
            Assert.DoesNotContain(db.GetFaceDownloadsByTerminalId(terminal.ID), d => d.FaceID == face.ID);
            Assert.True(db.DeleteDownloadsByTerminalId(terminal.ID));
            // The return value is not checked; the emptiness checks below cover this call.
            db.DeleteFaceDownloadsByTerminalId(terminal.ID);
            Assert.Empty(db.GetDownloadsByTerminalId(terminal.ID));
            Assert.Empty(db.GetFaceDownloadsByTerminalId(terminal.ID));

            Assert.True(db.DeleteFingerprintByID(one.ID));
            Assert.Null(db.GetFingerprintByID(one.ID));
            Assert.True(db.DeleteFingerprintsByUserID(502));
            Assert.True(db.DeleteFaceByID(face.ID));
            // Returns false because user 501's only face was already deleted by ID on the line
            // above.
            Assert.False(db.DeleteFaceByUserID(501));
            Assert.Null(db.GetFaceByID(face.ID));
        }

        [Fact]
        public void CaptureResultsAreFoundByMachineOrMac()
        {
            var terminal = db.InsertTerminal(NewTerminal(TerminalFamily.HIKVISION, "44:19:B6:00:00:01", ModelType.HIKVISION));
            db.InsertFingerprint(new FingerprintInfo { UserID = 601, Template = new byte[] { 6 } });
            db.InsertFace(new FaceInfo { UserID = 602, Template = new byte[] { 8 } });
            // The machine ID is the terminal's database ID cast to uint, and the result carries
            // the template stored for user 601.
            Assert.Equal(new byte[] { 6 }, db.GetFingerprintCaptureResult((uint)terminal.ID, 601).Template);
            Assert.True(db.GetFingerprintCaptureResultByMacAddress("44:19:B6:00:00:01", 601).Success);
            // For faces, the result's WiegandId is the requested user ID, 602.
            Assert.Equal(602, db.GetFaceCaptureResultByMacAddress("44:19:B6:00:00:01", 602).WiegandId);
            // User 601 has a fingerprint but no face, so the face lookup fails.
            Assert.False(db.GetFaceCaptureResultByMacAddress("44:19:B6:00:00:01", 601).Success);
            // A MAC with no terminal row also fails.
            Assert.False(db.GetFingerprintCaptureResultByMacAddress("00:00:00:00:00:00", 601).Success);
        }

        [Fact]
        public void AuthenticationSettingsReachTheManager()
        {
            // Credentials changed through db reach the manager's Settings immediately.
            Assert.True(db.UpdateBioAuthentication("bio-admin", "secret"));
            Assert.Equal("bio-admin", TerminalsManager.Instance.Settings.UserName);
            Assert.Equal("secret", db.GetBioSettings().Password);

            // Credentials changed only on the data side do not reach the manager until
            // RefreshBioAuthentication is called on the Bio service.
            ServerRoot.Data.UpdateBioAuthentication("operator", "pw");
            servers.Bio.RefreshBioAuthentication();
            Assert.Equal("operator", TerminalsManager.Instance.Settings.UserName);

            ServerRoot.Data.SetEmployeePinCode(77, "4321");
            Assert.Equal("4321", db.GetEmployeePinCode(77));
            // An employee with no pin code gives null.
            Assert.Null(db.GetEmployeePinCode(78));
        }

        [Fact]
        public void BioLicenceIsMappedFromTheServerLicence()
        {
            // Relies on the default licence, which the finally block below restores for the other
            // tests.
            Assert.Equal(0, db.GetBioLicense().MaxTerminals);
            Assert.False(db.GetBioLicense().SupportThirdPartyTerminals);
            // Only the IDEMIA third-party flag is set. It turns on both the general third-party
            // flag and the IDEMIA flag, and leaves HIKVISION off.
            ServerRoot.Data.License = new LicenseInfo { BioTerminals = 20, BioThirdPartyIdemia = true };
            try
            {
                var licence = db.GetBioLicense();
                Assert.Equal(20, licence.MaxTerminals);
                Assert.True(licence.SupportThirdPartyTerminals);
                Assert.True(licence.SupportThirdPartyIdemiaTerminal);
                Assert.False(licence.SupportThirdPartyHikvisionTerminal);
            }
            finally
            {
                ServerRoot.Data.License = new LicenseInfo();
            }
        }

        [Fact]
        public void SnapshotsAreKeptPerModelAndMac()
        {
            var snapshots = BioServiceLocator.Instance.Resolve<IBioSnapshotService>();
            var time = new DateTime(2024, 3, 5, 14, 7, 9, 123);
            // The location is under Bio, then the model, then the MAC with dashes for colons. The
            // file name is the date, an underscore, the time to the second plus hundredths, and
            // .jpeg; 2024-03-05 14:07:09.123 gives 20240305_14070912.
            var location = snapshots.GetSnapshotLocation(time, ModelType.BIO9000, "00:1B:45:90:00:01");
            Assert.EndsWith(Path.Combine("Bio", "BIO9000", "00-1B-45-90-00-01", "20240305_14070912.jpeg"), location);
            // UNSUPPORTED gives an empty string instead of a path.
            Assert.Equal(string.Empty, snapshots.GetSnapshotLocation(time, ModelType.UNSUPPORTED, "00:1B:45:90:00:01"));
            // No file exists for the next day, so the archive read gives null rather than
            // throwing.
            Assert.Null(snapshots.GetSnapshotFromArchive(time.AddDays(1), ModelType.BIO9000, "00:1B:45:90:00:01"));
            // Writes bytes at the computed path. Reading the archive with the same time, model and
            // MAC returns them, so reads and writes use the same path.
            File.WriteAllBytes(location, new byte[] { 0xFF, 0xD8 });
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, snapshots.GetSnapshotFromArchive(time, ModelType.BIO9000, "00:1B:45:90:00:01"));

            // On this service, the third argument becomes the event's IdReader and the fourth its
            // IdTerminal. An empty name is sent as Unknown, and a Bio Snapshot message is also
            // logged.
            snapshots.SendEventSnapshot(time, "door 1", 3, 12, "");
            var sent = ServerRoot.Data.Events.Last();
            Assert.Equal(3, sent.IdReader);
            Assert.Equal(12, sent.IdTerminal);
            Assert.Equal("Unknown", sent.tFullName);
            Assert.Contains(ServerRoot.Data.Messages, m => m.Entity == "Bio Snapshot");

            // Through db, the snapshot is held on the data side under the location that db
            // computes.
            ServerRoot.Data.SetSnapshot(db.GetSnapshotLocation(time, ModelType.IDEMIA, "00:0C:47:00:00:01"), new byte[] { 5 });
            Assert.Equal(new byte[] { 5 }, db.GetSnapshotFromArchive(time, ModelType.IDEMIA, "00:0C:47:00:00:01"));
            // On db the argument order is reversed: the third argument, 13, becomes IdTerminal and
            // the fourth, 4, becomes IdReader.
            db.SendEventSnapshot(time, "door 2", 13, 4, "ann");
            Assert.Contains(ServerRoot.Data.Events, e => e.IdTerminal == 13 && e.IdReader == 4 && e.tFullName == "ann");
        }

        [Fact]
        public void LoggersWriteTheLogAndTheMessageTable()
        {
            var logger = BioServiceLocator.Instance.Resolve<IBioLogger>();
            // SetTrackingId returns a scope, and lines logged inside it are prefixed with the id
            // in braces, as the check for {track-42} shows.
            using (logger.SetTrackingId("track-42"))
                logger.Debug("bio logger line");
            // Error takes an exception and writes its message to the same log file.
            logger.Error(new InvalidOperationException("bio logger error"));
            var log = File.ReadAllText(RILCommonDebug.LogFile);
            Assert.Contains("{track-42} bio logger line", log);
            Assert.Contains("bio logger error", log);

            // ReportDBMessage writes a message row with operator -1 and the given terminal id;
            // LogDBMessage below writes one with operator 1.
            logger.ReportDBMessage("Op", "Op", "Terminal", "Terminal", "report", "report", terminalId: 5);
            Assert.Contains(ServerRoot.Data.Messages, m => m.Description == "report" && m.OperatorId == -1 && m.TerminalId == 5);
            BioServiceLocator.Instance.Resolve<IBioDBMessageLogger>().LogDBMessage("Op", "Op", "Terminal", "Terminal", "logged", "logged");
            Assert.Contains(ServerRoot.Data.Messages, m => m.Description == "logged" && m.OperatorId == 1);
        }

        [Fact]
        public void WcfManagerEventsFollowTheDatabase()
        {
            // Inserted on the data side only, so the manager does not know of this terminal until
            // the Add event.
            var terminal = ServerRoot.Data.InsertTerminal(NewTerminal(TerminalFamily.IDEMIA, "00:0C:47:00:00:01", ModelType.IDEMIA));
            servers.Bio.UpdateTerminalManager(terminal.ID, TerminalManagerEvent.Add);
            Assert.Contains(TerminalsManager.Instance.Terminals, t => t.ID == terminal.ID && t.Status == TerminalStatus.Online);
            terminal.NetInfo.MacAddress = "00:0C:47:00:00:77";
            // After the MAC is changed to one that no simulated terminal has, the Edit event
            // leaves the stored status Offline.
            servers.Bio.UpdateTerminalManager(terminal.ID, TerminalManagerEvent.Edit);
            Assert.Equal(TerminalStatus.Offline, db.GetTerminalByID(terminal.ID).Status);
            servers.Bio.UpdateTerminalManager(terminal.ID, TerminalManagerEvent.Delete);
            Assert.DoesNotContain(TerminalsManager.Instance.Terminals, t => t.ID == terminal.ID);

            // An unknown id does nothing.
            var count = TerminalsManager.Instance.Terminals.Count;
            // An id with no row is ignored, and the manager's count stays the same.
            servers.Bio.UpdateTerminalManager(99999, TerminalManagerEvent.Add);
            Assert.Equal(count, TerminalsManager.Instance.Terminals.Count);
        }

        [Fact]
        public void UpdateOnServerSavesTheCopiedCertificates()
        {
            var terminal = db.InsertTerminal(NewTerminal(TerminalFamily.IDEMIA, "00:0C:47:00:00:01", ModelType.IDEMIA));
            var source = Path.Combine(Path.GetTempPath(), "ca-" + Guid.NewGuid().ToString("N") + ".pem");
            File.WriteAllText(source, "certificate");
            // Points MaCertificatePath at a temp file outside the server's folders; saving the
            // terminal copies that file in.
            terminal.NetInfo.MaCertificatePath = source;
            Assert.True(servers.Bio.UpdateTerminalOnServer(terminal));

            var saved = db.GetTerminalByID(terminal.ID).NetInfo;
            // The copy is placed under Bio, IDEMIA and the MAC with dashes, named
            // ma-certificate.pem, with the same text; the unset client certificate path stays
            // null.
            Assert.EndsWith(Path.Combine("Bio", "IDEMIA", "00-0C-47-00-00-01", "ma-certificate.pem"), saved.MaCertificatePath);
            Assert.Equal("certificate", File.ReadAllText(saved.MaCertificatePath));
            Assert.Null(saved.ClientCertificatePath);

            // A terminal without network info is saved as it is; one the data service lacks is not.
            terminal.NetInfo = null;
            Assert.True(servers.Bio.UpdateTerminalOnServer(terminal));
            Assert.Null(db.GetTerminalByID(terminal.ID).NetInfo);
            Assert.False(servers.Bio.UpdateTerminalOnServer(new TerminalInfo { ID = 99999 }));
        }

        [Fact]
        public void ManagerStartReadsTheTerminalsAndStopForgetsThem()
        {
            // Inserted on the data side only, so the manager learns of it only when Start reloads.
            var terminal = ServerRoot.Data.InsertTerminal(NewTerminal(TerminalFamily.SDK9000, "00:1B:45:90:00:02"));
            var manager = BioServiceLocator.Instance.Resolve<ITerminalsManager>();
            // Stop clears the manager's list.
            manager.Stop();
            Assert.Empty(TerminalsManager.Instance.Terminals);
            // Start reads every terminal from the data side again. This MAC is seeded in the
            // simulated network, so the terminal comes up Online.
            manager.Start();
            Assert.Contains(TerminalsManager.Instance.Terminals, t => t.ID == terminal.ID);
            Assert.Equal(TerminalStatus.Online, db.GetTerminalByID(terminal.ID).Status);
        }
    }
}
