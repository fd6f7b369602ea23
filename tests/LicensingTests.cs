/*
 * Checks that licence validation refuses four things: the service launcher type, an empty file
 * name, a blob whose signature does not verify, and a key whose segments do not match. Validate
 * wraps the provider's long positional call so that each test varies only the file name. The
 * file-based test writes its blob beside the launcher assembly and deletes it afterwards.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using App.Licensing;
using Xunit;

namespace Tests
{
    public class LicensingTests
    {
        private static License Validate(string fileName) =>
            new LicenseKeyProvider().ValidateLicense(null, typeof(StartupHost.ServiceLauncher), null, true,
                false, false, false, fileName, "", null, false, false, false);

        [Fact]
        public void ServiceLauncherIsRefusedEveryTime()
        {
            // A throw inside ValidateLicense would leave the in-progress flag set and let the
            // second check pass; both must be refused.
            for (int i = 0; i < 2; i++)
            {
                // LicenseManager.Validate throws when no valid licence is granted. The refusal may
                // come directly, or wrapped in a TypeInitializationException when it happens while
                // a type is initialised, and both forms count.
                Exception error = Record.Exception(() => LicenseManager.Validate(typeof(StartupHost.ServiceLauncher)));
                Assert.True(error is LicenseException ||
                    (error is TypeInitializationException && error.InnerException is LicenseException),
                    "attempt " + i + ": " + error);
            }
        }

        [Fact]
        public void NothingStoredGivesNull()
        {
            Assert.Null(Validate(""));
        }

        [Fact]
        public void BlobThatDoesNotVerifyGivesNull()
        {
            // Int32 signature length, signature, body (a key): well formed, but not signed.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(128);
            // A zero signature of exactly the stated length keeps the layout readable, so any
            // rejection comes from verification and not from a short read.
            writer.Write(new byte[128]);
            writer.Write(Encoding.Unicode.GetBytes("ABCD-ABCD-ABCD-ABCD-ABCD-ABCD"));
            byte[] blob = stream.ToArray();
            Assert.False(LicenseKeyProvider.LicenseKeyHolder.ValidateLicense(blob));
            // Three bytes cannot hold even the four-byte Int32 length prefix, so a truncated blob
            // must also be rejected.
            Assert.False(LicenseKeyProvider.LicenseKeyHolder.ValidateLicense(new byte[] { 1, 2, 3 }));

            string dir = Path.GetDirectoryName(typeof(StartupHost.ServiceLauncher).Assembly.Location);
            // The random 32-hex-digit name keeps concurrent runs from reading or deleting each
            // other's files.
            string name = "licence-" + Guid.NewGuid().ToString("N") + ".txt";
            // The file holds the blob as Base64 text, stored as UTF-16 bytes.
            File.WriteAllBytes(Path.Combine(dir, name), Encoding.Unicode.GetBytes(Convert.ToBase64String(blob)));
            try
            {
                Assert.Null(Validate(name));
            }
            finally
            {
                File.Delete(Path.Combine(dir, name));
            }
        }

        [Fact]
        public void KeyOfAnotherMachineDoesNotMatch()
        {
            LicenseKeyProvider.LicenseKeyHolder holder = new LicenseKeyProvider.LicenseKeyHolder();
            holder.DefaultKeyName = "ZZZZ-ZZZZ-ZZZZ-ZZZZ-ZZZZ-ZZZZ";
            bool a = false, b = false, c = false, d = false, e = false, f = false;
            // The six flags start false and are passed by ref; only the return value is asserted.
            Assert.False(LicenseKeyProvider.ValidateKeySegments(0, holder, ref a, ref b, ref c, ref d, ref e, ref f));
        }
    }
}
