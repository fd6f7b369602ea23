using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using Brarenix.Musketeer.Shared.RILShared;

namespace App.Licensing
{
    internal partial class LicenseKeyProvider : LicenseProvider
    {
        private uint bitMask;

        /// <summary>
        /// Decides the licence. The parts run in this order, and the first that refuses ends the
        /// check with null:
        /// 1. the stored licence: the licence file (Base64 text) in the folder of the licensed
        ///    assembly, named t or else GetLicensePath(true);
        /// 2. the signed blob it holds: LicenseKeyHolder.ValidateLicense, then the body (UTF-16
        ///    text) is the licence key; the holder's other settings keep their defaults, which
        ///    name no server;
        /// 3. the machine binding: ValidateKeySegments, allowing holder.WarningDays mismatches;
        /// 4. online activation: RefreshLicense loads the stored machine record the request
        ///    carries, then TryActivateRemote when the holder names a WCF server (ProxyUser), or
        ///    else TryActivateLocal through PacketEncryptor (ProxyHost). With no address set, it
        ///    fails.
        /// Only when all four grant is a ProviderLicense returned. Nothing here throws: a throw
        /// would leave GetLicense's in-progress flag set, so every failure, p included, is a
        /// null return and LicenseManager turns it into a LicenseException. Activation runs
        /// silently, so a refusal does not end the process. e, o, q, r, s, u, w, x and y are not
        /// used.
        /// </summary>
        internal License ValidateLicense(LicenseContext e, Type n, object o, bool p, bool q, bool r, bool s,
            string t, string u, object v, bool w, bool x, bool y)
        {
            try
            {
                string name = (t != null && t.Length > 0) ? t : GetLicensePath(true);
                string text = ReadLicenseFile(Path.GetDirectoryName(
                    CryptoHelpers.ResourceNames.GetAssemblyLocation(n.Assembly).ToString()), name);
                if (text == null || text.Length == 0) return null;
                byte[] blob = Convert.FromBase64String(text);
                if (!LicenseKeyHolder.ValidateLicense(blob)) return null;
                // Same layout as LicenseKeyHolder.ValidateLicense reads: an Int32 signature length,
                // the signature, then the body.
                MemoryStream stream = new MemoryStream(blob);
                BinaryReader reader = new BinaryReader(stream);
                byte[] signature = reader.ReadBytes(reader.ReadInt32());
                byte[] body = reader.ReadBytes((Int32)(stream.Length - 4 - signature.Length));
                reader.Close();
                LicenseKeyHolder holder = new LicenseKeyHolder();
                holder.DefaultKeyName = Encoding.Unicode.GetString(body);
                bool first = false, second = false, third = false, fourth = false, fifth = false, sixth = false;
                if (!ValidateKeySegments(holder.WarningDays, holder, ref second, ref third, ref fourth,
                    ref fifth, ref first, ref sixth)) return null;
                RefreshLicense(false);
                MessageCode.LicenseResult result = MessageCode.LicenseResult.Failed;
                bool activated;
                if (holder.ProxyUser != null && holder.ProxyUser.Length > 0)
                {
                    string session;
                    activated = TryActivateRemote(EncryptionKey, ClientKey, holder, holder, ref result, true, false,
                        out session, SecurityMode.Transport, v as NetworkCredential);
                }
                else activated = TryActivateLocal(EncryptionKey, ClientKey, blob, holder, holder, ref result, true);
                if (!activated) return null;
                keyHolder = holder;
                LicenseKey = holder.DefaultKeyName;
                IsValidated = true;
                return new ProviderLicense(this, holder.DefaultKeyName);
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
                return null;
            }
        }

        internal static string GetContextPath(LicenseContext e) => GetAssemblyDirectory(e);

        /// <summary>
        /// Writes a licence message to the log. This is a service, so no window is shown.
        /// </summary>
        internal static void ShowMessage(string e)
        {
            try
            {
                RILCommonDebug.DBG(e ?? string.Empty, false);
            }
            catch { }
        }

        /// <summary>
        /// The name the licence is stored under: true gives the licence file, false the machine
        /// record RefreshLicense keeps.
        /// </summary>
        internal static string GetLicensePath(bool e) => e ? ActivationKey : ActivationToken;

        internal static string BuildProductId(bool a, bool b, bool c, bool d, bool e, bool f, bool g) =>
            ComputeKeyPrimary(a, b, c, d, e, f, g);

        internal static string BuildProductKey(bool a, bool b, bool c, bool d, bool e, bool f, bool g) =>
            ComputeKeySecondary(a, b, c, d, e, f, g);

        internal static string BuildMachineKey(bool a, bool b, bool c, bool d, bool e, bool f, bool g) =>
            ComputeKeyTertiary(a, b, c, d, e, f, g);

        /// <summary>
        /// The machine key of the stored record (set by RefreshLicense), which activation sends
        /// instead of the one built now.
        /// </summary>
        internal static string GetMachineKeyOverride() => MachineKey;

        /// <summary>
        /// The UTF-16 text of file n in folder e, or null when there is no such file.
        /// </summary>
        internal static string ReadLicenseFile(string e, string n)
        {
            string path = Path.Combine(e, n);
            if (!File.Exists(path)) return null;
            return Encoding.Unicode.GetString(ReadFileBytes(path));
        }

        internal static void WriteLicenseFile(string e, string n, string o) =>
            File.WriteAllBytes(Path.Combine(e, n), Encoding.Unicode.GetBytes(o));

        internal static byte[] ReadFileBytes(string e) => File.ReadAllBytes(e);

        internal static string ComputeKeyPrimary(bool a, bool b, bool c, bool d, bool e, bool f, bool g) =>
            ComputeKey(0, a, b, c, d, e, f, g);

        internal static string ComputeKeySecondary(bool a, bool b, bool c, bool d, bool e, bool f, bool g) =>
            ComputeKey(1, a, b, c, d, e, f, g);

        internal static string ComputeKeyTertiary(bool a, bool b, bool c, bool d, bool e, bool f, bool g) =>
            ComputeKey(2, a, b, c, d, e, f, g);

        /// <summary>
        /// Six 4-character segments of this machine, in the order ValidateKeySegments compares
        /// them: machine name (flag e), processor (a), network adapter (b), board (c), disk (d)
        /// and operating system (f). A segment whose flag is off is "0000". With g the segments
        /// are joined by '-' into 29 characters, else into 24. The computation m (0, 1 or 2)
        /// picks which bytes of each hash make the segment.
        /// </summary>
        private static string ComputeKey(int m, bool a, bool b, bool c, bool d, bool e, bool f, bool g)
        {
            bool[] flags = new bool[] { e, a, b, c, d, f };
            string[] segments = new string[6];
            for (int i = 0; i < 6; i++)
            {
                if (!flags[i])
                {
                    segments[i] = "0000";
                    continue;
                }
                List<string> values = HardwareValues(i);
                segments[i] = Segment(values.Count > 0 ? values[0] : string.Empty, m);
            }
            return string.Join(g ? "-" : "", segments);
        }

        private static string Segment(string e, int m)
        {
            byte[] hash = CryptoHelpers.ResourceNames.ComputeHash(Encoding.Unicode.GetBytes(e));
            return hash[2 * m].ToString("X2") + hash[2 * m + 1].ToString("X2");
        }

        /// <summary>
        /// The values of segment source i. WMI or the network list may fail (under Mono WMI is not
        /// implemented): the source then has no value.
        /// </summary>
        private static List<string> HardwareValues(int i)
        {
            List<string> values = new List<string>();
            try
            {
                if (i == 0) values.Add(Environment.MachineName);
                else if (i == 2)
                {
                    foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                        if (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                            values.Add(adapter.GetPhysicalAddress().ToString());
                }
                else
                {
                    string wmiClass = i == 1 ? "Win32_Processor" : i == 3 ? "Win32_BaseBoard" :
                        i == 4 ? "Win32_LogicalDisk" : "Win32_OperatingSystem";
                    string property = i == 1 ? "ProcessorId" : i == 4 ? "VolumeSerialNumber" : "SerialNumber";
                    using (ManagementClass management = new ManagementClass(wmiClass))
                        foreach (ManagementObject item in management.GetInstances())
                            if (item[property] != null) values.Add(item[property].ToString().Trim());
                }
            }
            catch { }
            values.RemoveAll(value => value == null || value.Length == 0);
            return values;
        }

        /// <summary>
        /// The whole-key fallback: all six segments from the machine name.
        /// </summary>
        internal static string ComputeFallbackKey()
        {
            byte[] hash = CryptoHelpers.ResourceNames.ComputeHash(Encoding.Unicode.GetBytes(Environment.MachineName));
            string[] segments = new string[6];
            for (int i = 0; i < 6; i++) segments[i] = hash[2 * i].ToString("X2") + hash[2 * i + 1].ToString("X2");
            return string.Join("-", segments);
        }

        /// <summary>
        /// True when e is the primary segment of any network adapter of this machine, not only
        /// the first one the key is computed from.
        /// </summary>
        internal static bool IsMacHashKnown(string e) => IsKnown(2, e);

        /// <summary>
        /// True when e is the primary segment of any disk of this machine.
        /// </summary>
        internal static bool IsSegmentKnown(string e) => IsKnown(4, e);

        private static bool IsKnown(int i, string e)
        {
            foreach (string value in HardwareValues(i)) if (Segment(value, 0) == e) return true;
            return false;
        }

        /// <summary>
        /// e is Base64 of length-prefixed segments, as LicenseKeyHolder reads resource 8010:
        /// modulus, exponent. Empty text gives a key without parameters, which verifies nothing.
        /// </summary>
        internal static RsaKeyParameters CreateRsaKey(string e, int n)
        {
            RsaKeyParameters key = new RsaKeyParameters(n);
            byte[] bytes = Convert.FromBase64String(e ?? string.Empty);
            if (bytes.Length == 0) return key;
            int ptr = 0;
            key.yPGEejKuhy = new BigNumber(LicenseKeyHolder.XfCGwT9MZl(ref ptr, bytes));
            key.zaEE8bmx4l = new BigNumber(LicenseKeyHolder.XfCGwT9MZl(ref ptr, bytes));
            return key;
        }

        /// <summary>
        /// PKCS#1 v1.5 with SHA-256 over n, the part after the length-prefixed chunk, against o,
        /// the chunk itself (the signature, as the activation replies and
        /// LicenseKeyHolder.ValidateLicense read it). A missing key or a modulus of another size
        /// than the key's gives false.
        /// </summary>
        internal static bool VerifyRsaSignature(RsaKeyParameters e, byte[] n, byte[] o)
        {
            if (e == null || e.yPGEejKuhy == null || e.zaEE8bmx4l == null || n == null || o == null) return false;
            if (e.yPGEejKuhy.Value.Length * 8 != e.KeySize) return false;
            using (RSA rsa = RSA.Create())
            {
                RSAParameters parameters = new RSAParameters();
                parameters.Modulus = e.yPGEejKuhy.Value;
                parameters.Exponent = e.zaEE8bmx4l.Value;
                rsa.ImportParameters(parameters);
                return rsa.VerifyData(n, o, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        internal static bool AeEw5Mhaka(RsaKeyParameters e, byte[] n, byte[] o) => VerifyRsaSignature(e, n, o);

        internal class ProviderLicense : License
        {
            private string key;

            public ProviderLicense(LicenseKeyProvider e, string n)
            {
                key = n;
            }

            public override string LicenseKey => key;

            public override void Dispose()
            {
            }
        }

        /// <summary>
        /// RSA parameters as big-endian numbers: modulus, exponent, then the private parts D, P,
        /// Q, DP, DQ and InverseQ.
        /// </summary>
        internal class RsaKeyParameters
        {
            internal int KeySize;
            internal BigNumber yPGEejKuhy, zaEE8bmx4l, ovqENxJOYs, dXlETdrBsQ, mCCEgGfxoW, mjVEnwgAkM, oSjEM686S3, fp5EOn6yps;

            public RsaKeyParameters(int e)
            {
                KeySize = e;
            }
        }

        internal class BigNumber
        {
            internal byte[] Value;

            public BigNumber(byte[] e)
            {
                Value = e;
            }
        }

        /// <summary>
        /// Sends a request, encrypted with EncryptionKey and ClientKey, by HTTP POST to the
        /// address and returns the reply as is. With no address set, or when the exchange fails,
        /// the reply is null.
        /// </summary>
        internal class PacketEncryptor
        {
            private string address;

            public PacketEncryptor(string e)
            {
                address = e;
            }

            internal byte[] Exchange(byte[] e)
            {
                if (address == null || address.Length == 0) return null;
                try
                {
                    SymmetricAlgorithm algorithm = CryptoHelpers.ResourceNames.CreateAlgorithm();
                    algorithm.Mode = CipherMode.CBC;
                    byte[] request;
                    using (ICryptoTransform encryptor = algorithm.CreateEncryptor(EncryptionKey, ClientKey))
                        request = encryptor.TransformFinalBlock(e, 0, e.Length);
                    using (WebClient client = new WebClient())
                        return client.UploadData(address, request);
                }
                catch
                {
                    return null;
                }
            }

            internal byte[] MQfh5TO68F(byte[] e) => Exchange(e);
        }

        internal class RefreshTimer
        {
            internal static System.Threading.Timer Timer;

            internal static void Tick(object e) => AppEvents.LicenseEvents.QFrs27aDuK();
        }

        internal partial class HeartbeatSession
        {
            internal static HeartbeatSession Instance;
            internal System.Threading.Timer CheckTimer;
            private ulong productId;
            private byte[] payload;
            private Guid sessionId;
            private int timeoutSeconds;
            private string key;
            private int attempts;
            private LicenseKeyHolder policy;
            private DateTime lastSeen;
        }

        internal partial class LookupTable
        {
            internal static string LookupEntry01, LookupEntry02, LookupEntry03, EditionKey, IssueKey, ExpiryKey,
                CheckDateKey, LookupEntry08, LicenseTypeNameKey, LookupEntry10, ActivationKey, LookupEntry12,
                LicenseIdKeyName, DefaultKeyName, LookupEntry15, LookupEntry16, LookupEntry17, ActiveKey, HashKey,
                LookupEntry20, LookupEntry21, LookupEntry22, LookupEntry23, LookupEntry24, ChecksumKey, FlagKey,
                DaysRemainingKey, GracePeriodKey, LicenseTypeKey, LookupEntry30, LicenseIdKey, IssueDateKey,
                LastCheckKey, LookupEntry34, FirstRunKey, IsActiveKey, LookupEntry37, LookupEntry38, LookupEntry39,
                ContactKey;
        }

        internal partial class LicenseKeyHolder
        {
            internal static byte[] XfCGwT9MZl(ref int e, byte[] n) => ReadSegment(ref e, n);
        }
    }
}
