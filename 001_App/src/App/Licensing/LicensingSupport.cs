using System;
using System.Reflection;
using System.Security.Cryptography;
using System.ServiceModel;

namespace App.Licensing
{
    /// <summary>
    /// The licence server's contract. Its server is not in this source.
    /// </summary>
    [ServiceContract]
    public interface ICipherService
    {
        [OperationContract]
        byte[] ExecuteCipher(byte[] e);
    }

    internal static class MessageCode
    {
        internal enum LicenseResult
        {
            Failed,
            Blocked,
            HeartbeatLost,
            TrialExpired,
            Expired
        }
    }

    internal static class CryptoHelpers
    {
        internal static class ResourceNames
        {
            /// <summary>
            /// The ids stand for strings the code hides; their table is not in this source. No id
            /// is decoded and none gives text: the result is always empty.
            /// </summary>
            internal static string GetString(int e) => string.Empty;

            internal static string hWC1IEVqj(int e) => GetString(e);

            internal static byte[] ComputeHash(byte[] e)
            {
                using (SHA256 sha = SHA256.Create())
                {
                    return sha.ComputeHash(e);
                }
            }

            /// <summary>
            /// AES with a 32-byte key and a 16-byte IV in CBC mode. The callers set the mode again
            /// and pass their own key and IV.
            /// </summary>
            internal static SymmetricAlgorithm CreateAlgorithm()
            {
                SymmetricAlgorithm algorithm = Aes.Create();
                algorithm.KeySize = 256;
                algorithm.BlockSize = 128;
                algorithm.Mode = CipherMode.CBC;
                return algorithm;
            }

            internal static SymmetricAlgorithm CreateSymmetricAlgorithm() => CreateAlgorithm();

            internal static SymmetricAlgorithm W5DSU4RWH() => CreateAlgorithm();

            internal static string GetAssemblyLocation(Assembly e) => e.Location;
        }
    }

    internal static class Metadata
    {
        internal static class TypeHandleResolver
        {
            /// <summary>
            /// Resolves a TypeDef token of this assembly's module.
            /// </summary>
            internal static RuntimeTypeHandle Resolve(int token) =>
                typeof(Metadata).Module.ResolveType(token).TypeHandle;
        }
    }

    internal static class AppEvents
    {
        internal static class LicenseEvents
        {
            /// <summary>
            /// Set while GetLicense runs, cleared by NotifyCompleted.
            /// </summary>
            internal static bool IsChecking;

            internal delegate void LicenseTickHandler();

            internal static event LicenseTickHandler LicenseTick;

            private static readonly LicenseStatus status = new LicenseStatus();

            internal static void NotifyCompleted()
            {
                IsChecking = false;
            }

            internal static LicenseStatus qvAs7l76mA() => status;

            /// <summary>
            /// Raises LicenseTick: the refresh timer's tick and a lost heartbeat both notify the
            /// listeners this way.
            /// </summary>
            internal static void QFrs27aDuK()
            {
                LicenseTickHandler handler = LicenseTick;
                if (handler != null) handler();
            }

            /// <summary>
            /// Logs the id of a remote session whose heartbeat was lost.
            /// </summary>
            internal static void yL2swFhsht(string e)
            {
                LicenseKeyProvider.ShowMessage(e);
            }
        }

        /// <summary>
        /// The last licence result. r1jQ9l6W03 set means the result is only held in AM0Q4bA8s4;
        /// otherwise the monitors record it where A4Atk39T2k says, which for this service is the
        /// local disk: its log.
        /// </summary>
        internal class LicenseStatus
        {
            internal bool r1jQ9l6W03;

            internal MessageCode.LicenseResult AM0Q4bA8s4;

            internal App.Storage.StorageLocation A4Atk39T2k() => App.Storage.StorageLocation.HDD;

            internal void acYt9YKZFf(MessageCode.LicenseResult e)
            {
                AM0Q4bA8s4 = e;
                LicenseKeyProvider.ShowMessage(e.ToString());
            }

            internal void J7gt0RjCiW(MessageCode.LicenseResult e) => acYt9YKZFf(e);

            internal void CFJtMX86gY(MessageCode.LicenseResult e)
            {
                AM0Q4bA8s4 = e;
            }

            internal MessageCode.LicenseResult OwbtnyxYTR() => AM0Q4bA8s4;
        }
    }
}

namespace App.Storage
{
    internal enum StorageLocation
    {
        HDD,
        ExternalAssembly
    }
}
