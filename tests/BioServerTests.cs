/*
 * Drives the Bio server's service interface, taken from the shared servers fixture, against the
 * simulated terminal network for each terminal family. A terminal is picked by its family and MAC
 * address. A MAC the network holds gives success; an unknown MAC, or a known MAC under another
 * family, gives the failure values checked in UnknownTerminalGivesFailures. Several tests change
 * the devices' IP addresses, clocks and firmware, and those changes remain for the rest of the
 * run. The last test checks that a second start of the server gives up while its named mutex is
 * held.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Brarenix.Bio.Data;
using Brarenix.Bio.Data.Idemia;
using Brarenix.Bio.Data.Service;
using Brarenix.Musketeer.Shared.RILShared;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Joins the servers collection, so xUnit gives this class the same ServersFixture as the other
    /// classes in the collection and never runs them in parallel with each other.
    /// </summary>
    [Collection("servers")]
    public class BioServerTests
    {
        private readonly IBioServerService bio;

        /// <summary>
        /// Every test goes through the fixture's Bio service rather than calling the simulation
        /// directly.
        /// </summary>
        public BioServerTests(ServersFixture servers)
        {
            bio = servers.Bio;
        }

        /// <summary>
        /// Builds a terminal that carries only family, model and MAC, with the model defaulting to
        /// UNSUPPORTED; the tests rely on these alone being enough for the server to reach the
        /// simulated device.
        /// </summary>
        private static TerminalInfo Terminal(TerminalFamily family, string mac, ModelType model = ModelType.UNSUPPORTED) =>
            new TerminalInfo { Type = family, Model = model, NetInfo = new TerminalNetInfo { MacAddress = mac } };

        [Fact]
        public void TestServiceAnswersOverWcf()
        {
            // Has no assertion: it passes as long as the call returns without throwing.
            bio.TestService("ping");
        }

        [Fact]
        public void NetworkInfoIsReadAndSetByMac()
        {
            // Changes the second SDK 9000 terminal, not the first one the other tests use; the new
            // settings remain in the simulated network for the rest of the run.
            Assert.True(bio.SetTerminalNetworkInfo("00:1B:45:90:00:02", "127.0.20.3", "255.255.0.0", "127.0.0.1", "127.0.0.1", 4370));
            var info = bio.GeTerminalNetworkInfo("00:1B:45:90:00:02");
            Assert.Equal("127.0.20.3", info.IPAddress);
            Assert.Equal(4370, info.Port);
            // An unknown MAC gives null on read and false on write, not an exception.
            Assert.Null(bio.GeTerminalNetworkInfo("00:00:00:00:00:00"));
            Assert.False(bio.SetTerminalNetworkInfo("00:00:00:00:00:00", "127.0.20.3", "", "", "", 1));
        }

        [Theory]
        [InlineData(TerminalFamily.SDK8000, "00:1B:45:80:00:01")]
        [InlineData(TerminalFamily.SDK9000, "00:1B:45:90:00:01")]
        [InlineData(TerminalFamily.HIKVISION, "44:19:B6:00:00:01")]
        public void SearchFindsTheFamilyAndUdpConfigurationMovesATerminal(TerminalFamily family, string mac)
        {
            // A search covers one family at a time, and each result carries its family in Type.
            var found = bio.SearchTerminals(new DiscoveryArgs { Family = family });
            Assert.Contains(found, t => t.NetInfo.MacAddress == mac && t.Type == family);

            var terminal = Terminal(family, mac);
            // Only the IP is set on the request. The new address must then appear in a fresh
            // search, which shows the change reached the simulated device and not just the request
            // object.
            terminal.NetInfo.IPAddress = "127.0.30.1";
            Assert.True(bio.ApplyUDPConfiguration(new DiscoveryArgs { Family = family, Terminal = terminal }));
            Assert.Contains(bio.SearchTerminals(new DiscoveryArgs { Family = family }), t => t.NetInfo.MacAddress == mac && t.NetInfo.IPAddress == "127.0.30.1");

            // A MAC that no simulated terminal has makes the configuration return false.
            Assert.False(bio.ApplyUDPConfiguration(new DiscoveryArgs { Family = family, Terminal = Terminal(family, "00:00:00:00:00:00") }));
        }

        [Fact]
        public void IdemiaHasNoDiscovery()
        {
            // The family classes define no discovery service for IDEMIA, and a search then gives
            // null rather than an empty array.
            Assert.Null(bio.SearchTerminals(new DiscoveryArgs { Family = TerminalFamily.IDEMIA }));
        }

        [Theory]
        [InlineData(TerminalFamily.SDK8000, "00:1B:45:80:00:01")]
        [InlineData(TerminalFamily.SDK9000, "00:1B:45:90:00:01")]
        [InlineData(TerminalFamily.HIKVISION, "44:19:B6:00:00:01")]
        [InlineData(TerminalFamily.IDEMIA, "00:0C:47:00:00:01")]
        public void EnrolmentCapturesFromTheTerminal(TerminalFamily family, string mac)
        {
            // Both captures use user 7 on the same terminal, so unequal templates show that
            // fingerprint and face captures give different results.
            var fingerprint = bio.EnrollFingerprint(new EnrollmentArgs { Terminal = Terminal(family, mac), UserId = 7 });
            var face = bio.EnrollFace(new EnrollmentArgs { Terminal = Terminal(family, mac), UserId = 7 });
            Assert.True(fingerprint.Success);
            Assert.True(face.Success);
            Assert.NotEqual(fingerprint.Template, face.Template);
        }

        [Fact]
        public void UnknownTerminalGivesFailures()
        {
            var unknown = Terminal(TerminalFamily.SDK9000, "00:00:00:00:00:00");
            Assert.False(bio.EnrollFingerprint(new EnrollmentArgs { Terminal = unknown, UserId = 7 }).Success);
            // Each call has its own failure value: DateTime.MinValue for the clock, false for
            // setters, null for the firmware version and Success false for result objects.
            Assert.Equal(DateTime.MinValue, bio.GetTerminalTime(unknown));
            Assert.False(bio.SetTerminalTime(unknown, DateTime.Now));
            Assert.Null(bio.GetFirmwareVersion(unknown));
            Assert.False(bio.Connect(new BioConnectArgs { Terminal = Terminal(TerminalFamily.IDEMIA, "00:00:00:00:00:00") }).Success);
            // A terminal of another family at a known MAC is not reached either.
            Assert.Equal(DateTime.MinValue, bio.GetTerminalTime(Terminal(TerminalFamily.HIKVISION, "00:1B:45:90:00:01")));
        }

        [Theory]
        [InlineData(TerminalFamily.SDK9000, "00:1B:45:90:00:01")]
        [InlineData(TerminalFamily.HIKVISION, "44:19:B6:00:00:01")]
        public void FirmwareUpdateReachesTheTerminal(TerminalFamily family, string mac)
        {
            // The expected version is the file name without its extension, for example
            // fw-SDK9000-2.1.0 in the SDK 9000 case.
            var file = Path.Combine(Path.GetTempPath(), $"fw-{family}-2.1.0.bin");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            bio.FirmwareUpdate(new FirmwareUpdateRequest { Terminal = Terminal(family, mac), FilePath = file });
            // The position is read right after FirmwareUpdate returns and is already 100, so the
            // simulated update finishes within that call.
            Assert.Equal(100, bio.GetFirmwarePosition(Terminal(family, mac)));
            Assert.Equal($"fw-{family}-2.1.0", bio.GetFirmwareVersion(Terminal(family, mac)));
        }

        [Fact]
        public void Sdk8000HasNoFirmwareService()
        {
            // SDK 8000 has no firmware service class. An update with the path none still returns,
            // and leaves position 0 and version null.
            var terminal = Terminal(TerminalFamily.SDK8000, "00:1B:45:80:00:01");
            bio.FirmwareUpdate(new FirmwareUpdateRequest { Terminal = terminal, FilePath = "none" });
            Assert.Equal(0, bio.GetFirmwarePosition(terminal));
            Assert.Null(bio.GetFirmwareVersion(terminal));
        }

        [Fact]
        public void FirmwareFilesAreListedForTheModel()
        {
            // Firmware files are listed from CommonAppDataPath, then Bio, Firmware and the model
            // name. The test creates the BIO9000 folder with one file and expects an empty list
            // for IDEMIA, where it writes nothing.
            var folder = Path.Combine(System.Windows.Forms.Application.CommonAppDataPath, "Bio", "Firmware", ModelType.BIO9000.ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "bio9000-3.0.bin"), "fw");
            var files = bio.GetBioFirmwareFiles(ModelType.BIO9000);
            Assert.Contains(files.Files, f => Path.GetFileName(f) == "bio9000-3.0.bin");
            Assert.Empty(bio.GetBioFirmwareFiles(ModelType.IDEMIA).Files);
        }

        [Fact]
        public void TerminalClockIsReadAndSet()
        {
            var terminal = Terminal(TerminalFamily.HIKVISION, "44:19:B6:00:00:01");
            // The check allows up to a minute past the set time, because the terminal clock keeps
            // running between the set and the read.
            var date = new DateTime(2030, 1, 2, 3, 4, 5);
            Assert.True(bio.SetTerminalTime(terminal, date));
            Assert.InRange(bio.GetTerminalTime(terminal), date, date.AddMinutes(1));
        }

        [Fact]
        public void IdemiaTerminalConnects()
        {
            // Connect looks the terminal up by MAC among the IDEMIA devices and succeeds for the
            // seeded one.
            Assert.True(bio.Connect(new BioConnectArgs { Terminal = Terminal(TerminalFamily.IDEMIA, "00:0C:47:00:00:01") }).Success);
        }

        [Fact]
        public void SecondStartWhileTheMutexIsHeldReturns()
        {
            // Holds the server's named mutex so that Main finds another instance running. Main is
            // static and non-public, so reflection finds and calls it, with /d as its argument
            // list.
            using (new Mutex(true, "AxTraxPro Bio Server"))
            {
                var main = typeof(Brarenix.Bio.ServerService.BioService).Assembly.GetType("Brarenix.Bio.ServerService.Program")
                    .GetMethod("Main", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                main.Invoke(null, new object[] { new[] { "/d" } });
            }
            // Main's response is checked through the text of the debug log.
            Assert.Contains("already running", File.ReadAllText(RILCommonDebug.LogFile));
        }
    }
}
