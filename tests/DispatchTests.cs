/*
 * Checks how each service factory maps a TerminalFamily to a concrete service, and how the server
 * service behaves when the shared locator holds no services. The first test builds each factory
 * directly. It asserts the exact type returned for each family, a null for one family, and an
 * ArgumentOutOfRangeException for families a factory does not serve. The second test puts null
 * registrations into the process-wide BioServiceLocator singleton and calls the server operations.
 * It always rebuilds the normal registrations afterwards.
 */
using System;
using Brarenix.Bio.Data;
using Brarenix.Bio.Data.Idemia;
using Brarenix.Bio.Data.Service;
using Brarenix.Bio.SDK8000.Network;
using Brarenix.Bio.SDK9000.Network;
using Brarenix.Bio.SDKHikvision.Network;
using Brarenix.Bio.SDKIdemia.Network.Services;
using Brarenix.Bio.ServerService;
using Brarenix.Bio.ServerService.Services;
using Brarenix.Bio.Service;
using Xunit;

namespace Tests
{
    public class DispatchTests
    {
        /// <summary>
        /// C# allows casting any integer to an enum, so this gives a TerminalFamily value outside
        /// every named member, and each factory given it is expected to throw.
        /// </summary>
        private const TerminalFamily OutOfRange = (TerminalFamily)99;

        [Fact]
        public void FactoriesGiveTheServiceOfEachFamily()
        {
            var time = new BioTimeServiceFactory();
            Assert.IsType<Bio8000TimeService>(time.Create(TerminalFamily.SDK8000));
            Assert.IsType<Bio9000TimeService>(time.Create(TerminalFamily.SDK9000));
            Assert.IsType<BioHikvisionTimeService>(time.Create(TerminalFamily.HIKVISION));
            Assert.IsType<BioIdemiaTimeService>(time.Create(TerminalFamily.IDEMIA));
            Assert.Throws<ArgumentOutOfRangeException>(() => time.Create(OutOfRange));

            var enrollment = new BioEnrollmentServiceFactory();
            Assert.IsType<Bio8000EnrollmentService>(enrollment.Create(TerminalFamily.SDK8000));
            Assert.IsType<Bio9000EnrollmentService>(enrollment.Create(TerminalFamily.SDK9000));
            Assert.IsType<BioHikvisionEnrollmentService>(enrollment.Create(TerminalFamily.HIKVISION));
            Assert.IsType<BioIdemiaEnrollmentService>(enrollment.Create(TerminalFamily.IDEMIA));
            Assert.Throws<ArgumentOutOfRangeException>(() => enrollment.Create(OutOfRange));

            var discovery = new BioDiscoveryServiceFactory();
            Assert.IsType<Bio8000DiscoveryService>(discovery.Create(TerminalFamily.SDK8000));
            Assert.IsType<Bio9000DiscoveryService>(discovery.Create(TerminalFamily.SDK9000));
            Assert.IsType<BioHikvisionDiscoveryService>(discovery.Create(TerminalFamily.HIKVISION));
            // Discovery serves only three families, and IDEMIA is rejected the same way as an
            // unknown value.
            Assert.Throws<ArgumentOutOfRangeException>(() => discovery.Create(TerminalFamily.IDEMIA));

            var firmware = new BioFirmwareUpdateServiceFactory();
            // SDK8000 is a known family here but yields null instead of throwing, so a caller of
            // this factory has to check for null.
            Assert.Null(firmware.Create(TerminalFamily.SDK8000));
            Assert.IsType<Bio9000FirmwareUpdateService>(firmware.Create(TerminalFamily.SDK9000));
            Assert.IsType<BioHikvisionFirmwareUpdateService>(firmware.Create(TerminalFamily.HIKVISION));
            Assert.Throws<ArgumentOutOfRangeException>(() => firmware.Create(TerminalFamily.IDEMIA));

            // The connect factory is the reverse case: only IDEMIA is served and SDK9000 throws.
            var connect = new BioConnectServiceFactory();
            Assert.IsType<BioIdemiaConnectService>(connect.Create(TerminalFamily.IDEMIA));
            Assert.Throws<ArgumentOutOfRangeException>(() => connect.Create(TerminalFamily.SDK9000));
        }

        [Fact]
        public void MissingServicesGiveNullOrFalse()
        {
            var locator = BioServiceLocator.Instance;
            // The locator is a shared singleton, so these null registrations would carry into
            // other tests unless the finally block restores them.
            locator.RegisterSingle<IBioNetworkService>(null);
            locator.RegisterSingle<IBioDiscoveryService>(null);
            locator.RegisterSingle<IBioEnrollmentService>(null);
            locator.RegisterSingle<IBioConnectService>(null);
            try
            {
                // The service is built only after the nulls are registered, so it is created while
                // no network, discovery, enrollment or connect service is available.
                var service = new BioServerService();
                var args = new EnrollmentArgs { Terminal = new TerminalInfo { NetInfo = new TerminalNetInfo { MacAddress = "00:1B:45:90:00:01" } } };
                Assert.Null(service.GeTerminalNetworkInfo("00:1B:45:90:00:01"));
                Assert.False(service.SetTerminalNetworkInfo("00:1B:45:90:00:01", "", "", "", "", 0));
                Assert.Null(service.SearchTerminals(new DiscoveryArgs()));
                Assert.False(service.ApplyUDPConfiguration(new DiscoveryArgs()));
                Assert.Null(service.EnrollFingerprint(args));
                Assert.Null(service.EnrollFace(args));
                Assert.Null(service.Connect(new BioConnectArgs { Terminal = args.Terminal }));
            }
            finally
            {
                // Rebuilds the standard registrations even when an assertion above fails.
                BioBootstrapService.BioBootstrap();
            }
        }
    }
}
