/*
 * Supplies licenses to the .NET component licensing system, with GetLicense as the entry point. A
 * static re-entrancy flag makes nested requests get an empty ProviderLicense at once. Each request
 * is otherwise passed to ValidateLicense, either inline or on a BackgroundWorker, and a completion
 * notice follows through AppEvents.LicenseEvents. Worker-thread validation, the completion notice
 * and the one-shot design-time check all hold the shared SyncRoot lock. The file also declares
 * Win32 imports for windows, processes, files and network adapters.
 */
namespace App.Licensing
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.IO;
    using System.Management;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.Timers;
    using System.Web.Services;
    using System.Windows.Forms;

    [DesignTimeVisible(false)]
    internal partial class LicenseKeyProvider : LicenseProvider
    {
        /// <summary>
        /// Returned by GetExpectedVersion, and GetLicense compares the two to choose between
        /// background and inline validation.
        /// </summary>
        private const int ActivationCode = 0x666aa229;
        /// <summary>
        /// Equals 2^-31, so multiplying a non-negative int by it gives a value in [0, 1).
        /// </summary>
        private const double InverseIntRange = 4.656612873077393e-10;
        /// <summary>
        /// Equals 2^-32, half of InverseIntRange.
        /// </summary>
        private const double HalfUnitScale = 2.3283064365386963e-10;
        private const uint MaskA = 842502087u;
        private const uint MaskB = 3579807591u;
        private const uint MaskC = 273326509u;
        private const uint Bit30 = 0x40000000;
        private const uint Bit31 = 0x80000000;
        private const uint FlagOne = 1;
        private const uint FlagTwo = 2;
        private const uint StepOne = 1;
        private const uint StepTwo = 2;
        private const uint StepThree = 3;
        private const uint StepFour = 4;
        /// <summary>
        /// Static, so one lock covers every instance: worker validation, the completion handler and
        /// InitializeDesignTime all serialize on it.
        /// </summary>
        internal static object SyncRoot;
        internal static object LockObject;
        private static SortedList licenseCache;
        private static SortedList keyCache;
        /// <summary>
        /// Set by GetLicense before it validates; while it is true, further GetLicense calls return
        /// an empty ProviderLicense instead of validating again. GetLicense clears it after inline
        /// validation.
        /// </summary>
        private static bool isLicenseInProgress;
        /// <summary>
        /// Guards InitializeDesignTime so that later calls skip its validation.
        /// </summary>
        private static bool designTimeInitialized;
        internal static byte[] EmptyKey;
        private uint StateA;
        private uint StateB;
        private uint StateC;
        private uint StateD;
        private uint bitBuffer;
        internal static byte[] EncryptionKey;
        internal static byte[] ClientKey;
        internal static string LicenseKey;
        internal static string ProductCode;
        private static System.Timers.Timer expiryTimer;
        private static DateTime lastCheckTime;
        private static byte[] pendingData;
        private static bool isRevoked;
        private static string ProductId;
        private static string ProductKey;
        private static string MachineKey;
        private static string ContactInfo;
        private static bool initialized;
        private static bool isOffline;
        private static object sessionLock;
        private static bool handlerDetached;
        internal static bool IsValidated;
        internal static int KillDelay;
        internal static LicenseKeyHolder keyHolder;
        private static string lastError;
        internal static string ActivationToken;
        internal static string ActivationKey;
        private static string DefaultContact;
        private static bool boardSerialLoaded;
        private static string OverrideContact;
        private static bool compositeIdLoaded;
        private static string cachedDiskSerial;
        private static bool diskSerialLoaded;
        private static string cachedMacAddress;
        private static bool isEnrolled;
        private static Hashtable featureFlags;
        private static string cachedProductId;
        private static bool isRegistered;
        private static string cachedSerialNumber;
        private static bool isRenewable;
        private static string BackupContact;
        private static bool isSynced;
        private static Hashtable hashedIds;
        private static string cachedFallbackId;
        private static bool fallbackIdLoaded;
        private static string cachedDeviceId;
        private static bool deviceIdLoaded;

        /// <summary>
        /// Gives every static field its starting value: new lock objects and collections, empty
        /// strings, false flags, and zero-filled arrays of 32 and 16 bytes. KillDelay starts at -1,
        /// and keyHolder and lastError start as null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static LicenseKeyProvider()
        {
            SyncRoot = new object();
            LockObject = new object();
            licenseCache = new SortedList();
            keyCache = new SortedList();
            isLicenseInProgress = false;
            designTimeInitialized = false;
            EmptyKey = new byte[0];
            // placeholder: 32-byte key
            EncryptionKey = new byte[0x20];
            // placeholder: 16-byte key
            ClientKey = new byte[0x10];
            LicenseKey = "";
            ProductCode = "";
            pendingData = new byte[0];
            isRevoked = false;
            ProductId = string.Empty;
            ProductKey = string.Empty;
            MachineKey = string.Empty;
            ContactInfo = string.Empty;
            initialized = false;
            isOffline = false;
            sessionLock = new object();
            handlerDetached = false;
            IsValidated = false;
            KillDelay = -1;
            keyHolder = null;
            lastError = null;
            ActivationToken = "";
            ActivationKey = "";
            DefaultContact = "";
            boardSerialLoaded = false;
            OverrideContact = "";
            compositeIdLoaded = false;
            cachedDiskSerial = "";
            diskSerialLoaded = false;
            cachedMacAddress = "";
            isEnrolled = false;
            featureFlags = new Hashtable();
            cachedProductId = "";
            isRegistered = false;
            cachedSerialNumber = "";
            isRenewable = false;
            BackupContact = "";
            isSynced = false;
            hashedIds = new Hashtable();
            cachedFallbackId = "";
            fallbackIdLoaded = false;
            cachedDeviceId = "";
            deviceIdLoaded = false;
        }

        private static int GetExpectedVersion() => ActivationCode;

        /// <summary>
        /// Runs the worker-thread side of GetLicense. It unpacks the four-element array in the
        /// order GetLicense packed it (context, type, instance, flag) and stores the License from
        /// ValidateLicense in n.Result. The casts depend on that order, and a non-bool at index 3
        /// throws.
        /// </summary>
        private void OnLicenseDoWork(object e, DoWorkEventArgs n)
        {
            object[] args = (object[]) n.Argument;
            LicenseContext context = args[0] as LicenseContext;
            Type styp = args[1] as Type;
            object instance = args[2];
            bool flag2 = (bool) args[3];
            bool lockTaken = false;
            object obj2 = null;
            try
            {
                // The ref lockTaken overload sets the flag only once the lock is held, so the
                // finally block releases it only if it was really acquired, even when Enter is
                // interrupted.
                Monitor.Enter(obj2 = SyncRoot, ref lockTaken);
                n.Result = this.ValidateLicense(context, styp, instance, flag2, false, false, false, "", "", null, false, false, false);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(obj2);
                }
            }
        }

        /// <summary>
        /// Runs when the worker finishes and raises the completion notice under SyncRoot, so it
        /// cannot interleave with a locked ValidateLicense call.
        /// </summary>
        private void OnLicenseWorkCompleted(object e, RunWorkerCompletedEventArgs n)
        {
            bool lockTaken = false;
            object obj2 = null;
            try
            {
                Monitor.Enter(obj2 = SyncRoot, ref lockTaken);
                AppEvents.LicenseEvents.NotifyCompleted();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(obj2);
                }
            }
        }

        /// <summary>
        /// Either returns an empty license for a nested request, hands validation to a
        /// BackgroundWorker and returns an empty license at once, or validates inline and returns
        /// that result.
        /// </summary>
        public override License GetLicense(LicenseContext e, Type n, object o, bool p)
        {
            // Set before the re-entrancy check, so it is raised even when an empty license is
            // returned.
            AppEvents.LicenseEvents.IsChecking = true;
            if (isLicenseInProgress)
            {
                return new ProviderLicense(this, "");
            }
            isLicenseInProgress = true;
            bool flag = true;
            // A non-null context in Designtime mode turns off the background route, so the
            // designer receives the validated license itself. A null context counts as runtime.
            if ((e != null) && (e.UsageMode == LicenseUsageMode.Designtime))
            {
                flag = false;
            }
            // OnLicenseDoWork reads this array by index, so this order is the contract between the
            // two methods.
            object[] args = new object[4];
            args[0] = e;
            args[1] = n;
            args[2] = o;
            args[3] = p;
            if ((GetExpectedVersion() != ActivationCode) && flag)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(this.OnLicenseDoWork);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.OnLicenseWorkCompleted);
                worker.RunWorkerAsync(args);
                // The worker's License ends up in the completion event arguments, not in this
                // return value.
                return new ProviderLicense(this, "");
            }
            // Validates on the caller's thread, clears the re-entrancy flag and raises the
            // completion notice before returning the result.
            License license = this.ValidateLicense(e, n, o, p, false, false, false, "", "", null, false, false, false);
            isLicenseInProgress = false;
            AppEvents.LicenseEvents.NotifyCompleted();
            return license;
        }

        /// <summary>
        /// Runs one design-time validation outside GetLicense, holding SyncRoot and raising the
        /// completion notice when it finishes.
        /// </summary>
        internal static void InitializeDesignTime()
        {
            bool lockTaken;
            object obj2 = null;
            if (!designTimeInitialized)
            {
                // Set before validation starts, so later calls skip it even if ValidateLicense
                // throws.
                designTimeInitialized = true;
                lockTaken = false;
                try
                {
                    Monitor.Enter(obj2 = SyncRoot, ref lockTaken);
                    // Passes no context, a type resolved from a metadata handle, and a boxed true
                    // as the instance.
                    new LicenseKeyProvider().ValidateLicense(null, Type.GetTypeFromHandle(Metadata.TypeHandleResolver.Resolve(0x2000013)), true, true, false, false, false, "", "", null, false, false, false);
                    AppEvents.LicenseEvents.NotifyCompleted();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(obj2);
                    }
                }
            }
        }

        /// <summary>
        /// Formats a resource string with two arguments. The first is the path of the current
        /// licensing context. The second is the name of the assembly that holds a resolved type,
        /// followed by a resource separator and a.
        /// </summary>
        internal static string FormatLicenseFileError(string a) => 
            string.Format(CryptoHelpers.ResourceNames.GetString(0x4f2), GetContextPath(LicenseManager.CurrentContext), Type.GetTypeFromHandle(Metadata.TypeHandleResolver.Resolve(0x200000b)).Assembly.GetName().Name + CryptoHelpers.ResourceNames.GetString(0x50c) + a);

        /// <summary>
        /// Built the same way as FormatLicenseFileError, but from a different format resource.
        /// </summary>
        internal static string FormatRuntimeLicenseError(string a) => 
            string.Format(CryptoHelpers.ResourceNames.GetString(0x512), GetContextPath(LicenseManager.CurrentContext), Type.GetTypeFromHandle(Metadata.TypeHandleResolver.Resolve(0x200000b)).Assembly.GetName().Name + CryptoHelpers.ResourceNames.GetString(0x50c) + a);

        /// <summary>
        /// Like FormatLicenseFileError, but reports the user's temp folder in place of the context
        /// path.
        /// </summary>
        internal static string FormatTempFileError(string a) => 
            string.Format(CryptoHelpers.ResourceNames.GetString(0x4f2), Path.GetTempPath(), Type.GetTypeFromHandle(Metadata.TypeHandleResolver.Resolve(0x200000b)).Assembly.GetName().Name + CryptoHelpers.ResourceNames.GetString(0x50c) + a);

        [DllImport("user32.dll")]
        internal static extern bool EnableWindow(IntPtr a, bool b);

        /// <summary>
        /// Writes a module's path into the caller's StringBuilder. c gives the buffer size in
        /// characters, so the builder's capacity must be at least c.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError=true)]
        public static extern uint GetModuleFileName([In] IntPtr a, [Out] StringBuilder b, [MarshalAs(UnmanagedType.U4), In] int c);

        /// <summary>
        /// Hashes str and returns the digest as hex text; null or empty input returns an empty
        /// string without hashing.
        /// </summary>
        internal static string ComputeHashHex(string str)
        {
            if ((str == null) || (str.Length == 0))
            {
                return string.Empty;
            }
            // Encoding.Default is the system ANSI code page, so non-ASCII input can hash
            // differently on machines with other code pages.
            byte[] bytes = Encoding.Default.GetBytes(str);
            byte[] buffer2 = CryptoHelpers.ResourceNames.ComputeHash(bytes);
            // BitConverter.ToString yields hyphen-separated hex pairs such as "0A-FF". A
            // resource-defined substring is then removed from that text.
            return BitConverter.ToString(buffer2).Replace(CryptoHelpers.ResourceNames.GetString(0x52e), "");
        }

        /// <summary>
        /// Ends the process whose handle is given. GetCurrentProcess below returns a pseudo-handle
        /// for the calling process.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError=true, CharSet=CharSet.Auto)]
        internal static extern bool TerminateProcess(IntPtr a, int b);
        [DllImport("kernel32.dll", CharSet=CharSet.Ansi, SetLastError=true)]
        internal static extern IntPtr GetCurrentProcess();
        /// <summary>
        /// These file imports pass handles as uint. Each ReadFile and WriteFile call reports the
        /// bytes moved through its ref argument.
        /// </summary>
        [DllImport("kernel32", SetLastError=true)]
        private static extern uint GetFileSize(uint a, IntPtr b);
        [DllImport("kernel32", SetLastError=true)]
        private static extern uint ReadFile(uint a, byte[] b, uint c, ref uint d, IntPtr e);
        [DllImport("kernel32", SetLastError=true)]
        private static extern uint CreateFile(string a, uint b, uint c, IntPtr d, uint e, uint f, IntPtr g);
        /// <summary>
        /// This CreateFile overload returns the handle as IntPtr and takes int for the share mode,
        /// creation disposition and flags.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr CreateFile(string a, uint b, int c, IntPtr d, int e, int f, IntPtr g);
        [DllImport("kernel32.dll", SetLastError=true)]
        private static extern bool WriteFile(uint a, byte[] b, uint c, ref uint d, IntPtr e);
        [DllImport("kernel32.dll", SetLastError=true)]
        private static extern bool CloseHandle(uint a);
        /// <summary>
        /// Fills a caller-supplied buffer with network adapter records. b carries the buffer size
        /// in and the size needed out.
        /// </summary>
        [DllImport("iphlpapi.dll", CharSet=CharSet.Ansi)]
        internal static extern int GetAdaptersInfo(IntPtr a, ref long b);
    }
}
