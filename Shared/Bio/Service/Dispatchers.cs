/*
 * Routes each bio operation to the implementation for the terminal's family. Every call resolves a
 * factory from BioServiceLocator.Instance, asks it for the family's service and forwards the same
 * arguments unchanged. Nothing is cached, so the locator and the factory are consulted on every
 * call. Firmware files are the exception: they are listed straight from a folder under the common
 * application data path.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Brarenix.Bio.Data;

namespace Brarenix.Bio.Service
{
    /// <summary>
    /// Each dispatcher resolves its factory through the locator and calls the service of the
    /// terminal's family.
    /// </summary>
    public class BioDiscoveryService : IBioDiscoveryService
    {
        /// <summary>
        /// Discovery selects by args.Family because a search has no terminal yet. A null args
        /// throws NullReferenceException.
        /// </summary>
        private static IBioDiscoveryService For(DiscoveryArgs args) => BioServiceLocator.Instance.Resolve<IBioDiscoveryServiceFactory>().Create(args.Family);

        public TerminalInfo[] SearchTerminals(DiscoveryArgs args) => For(args).SearchTerminals(args);

        public bool ApplyUDPConfiguration(DiscoveryArgs args) => For(args).ApplyUDPConfiguration(args);
    }

    public class BioEnrollmentService : IBioEnrollmentService
    {
        /// <summary>
        /// A null result from Create throws NullReferenceException on the forwarded call here and
        /// in the other non-firmware dispatchers.
        /// </summary>
        private static IBioEnrollmentService For(EnrollmentArgs args) => BioServiceLocator.Instance.Resolve<IBioEnrollmentServiceFactory>().Create(args.Terminal.Type);

        public EnrollmentResult EnrollFingerprint(EnrollmentArgs args) => For(args).EnrollFingerprint(args);

        public EnrollmentResult EnrollFace(EnrollmentArgs args) => For(args).EnrollFace(args);
    }

    public class BioTimeService : IBioTimeService
    {
        private static IBioTimeService For(TerminalInfo info) => BioServiceLocator.Instance.Resolve<IBioTimeServiceFactory>().Create(info.Type);

        public DateTime GetTerminalTime(TerminalInfo info) => For(info).GetTerminalTime(info);

        public bool SetTerminalTime(TerminalInfo info, DateTime date) => For(info).SetTerminalTime(info, date);
    }

    /// <summary>
    /// The factory gives no service for some families (SDK8000): nothing is sent, the position is 0
    /// and the version null.
    /// </summary>
    public class BioFirmwareUpdateService : IBioFirmwareUpdateService
    {
        /// <summary>
        /// Unlike the other dispatchers, this one tolerates a null from Create; the
        /// null-conditional calls below turn it into a no-op.
        /// </summary>
        private static IBioFirmwareUpdateService For(TerminalInfo terminal) => BioServiceLocator.Instance.Resolve<IBioFirmwareUpdateServiceFactory>().Create(terminal.Type);

        public void FirmwareUpdate(FirmwareUpdateRequest request) => For(request.Terminal)?.FirmwareUpdate(request);

        public double GetFirmwarePosition(TerminalInfo terminal) => For(terminal)?.GetFirmwarePosition(terminal) ?? 0;

        public string GetFirmwareVersion(TerminalInfo terminal) => For(terminal)?.GetFirmwareVersion(terminal);
    }

    /// <summary>
    /// Firmware files are kept under CommonAppData\Bio\Firmware\&lt;model&gt;.
    /// </summary>
    public class BioFirmwarePathService : IBioFirmwarePathService
    {
        public FirmwareArgs GetBioFirmwareFiles(ModelType type)
        {
            // Application.CommonAppDataPath is the Windows Forms per-application common data
            // folder. type.ToString() gives the enum member name, so each model gets its own
            // subfolder named after it.
            var folder = Path.Combine(Application.CommonAppDataPath, "Bio", "Firmware", type.ToString());
            // A missing folder gives an empty array rather than an exception. Directory.GetFiles
            // lists top-level files only.
            return new FirmwareArgs { Model = type, Files = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0] };
        }
    }
}
