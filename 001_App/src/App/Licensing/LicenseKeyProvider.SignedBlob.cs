/*
 * Checks a license blob against RSA key parameters that are decrypted from an embedded resource on
 * first use and cached in LicenseKeys. The blob is split into a length-prefixed first part and the
 * remaining bytes. Both parts go with the keys to AeEw5Mhaka, whose result decides validity, and
 * any exception yields false.
 */
using System.IO;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;


namespace App.Licensing
{
	internal partial class LicenseKeyProvider : LicenseProvider
	{
		internal partial class LicenseKeyHolder
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ValidateLicense(byte[] e)
			{
                try
                {
                    try
                    {
                        // Key loading runs only while LicenseKeys is null, so later calls reuse
                        // the cached parameters. An exception while loading is swallowed by the
                        // inner catch, and checking the blob still goes ahead.
                        if (LicenseKeys == null)
                        {
                            BinaryReader binaryReader = new BinaryReader(typeof(LicenseKeyProvider).Assembly.GetManifestResourceStream(CryptoHelpers.ResourceNames.hWC1IEVqj(8010)));
                            binaryReader.BaseStream.Position = 0L;
                            byte[] array = binaryReader.ReadBytes((int)binaryReader.BaseStream.Length);
                            // Placeholder: supply the 32-byte resource decryption key.
                            byte[] key = new byte[32];
                            // Placeholder: supply the 16-byte initialisation vector.
                            byte[] iv = new byte[16];
                            SymmetricAlgorithm symmetricAlgorithm = CryptoHelpers.ResourceNames.W5DSU4RWH();
                            symmetricAlgorithm.Mode = CipherMode.CBC;
                            ICryptoTransform transform = symmetricAlgorithm.CreateDecryptor(key, iv);
                            MemoryStream memoryStream = new MemoryStream();
                            CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
                            cryptoStream.Write(array, 0, array.Length);
                            // Processes the last cipher block, which CryptoStream holds back until
                            // this call, so without it the decrypted bytes would be incomplete.
                            cryptoStream.FlushFinalBlock();
                            byte[] bytes = memoryStream.ToArray();
                            memoryStream.Close();
                            cryptoStream.Close();
                            binaryReader.Close();

                            LicenseKeys = new LicenseKeyProvider.RsaKeyParameters(1024);
                            int ptr = 0;

                            // XfCGwT9MZl reads one value from bytes at ptr and advances ptr, so
                            // the order of these calls fixes which field each value lands in.
                            LicenseKeys.yPGEejKuhy = new LicenseKeyProvider.BigNumber(XfCGwT9MZl(ref ptr, bytes));
                            LicenseKeys.zaEE8bmx4l = new LicenseKeyProvider.BigNumber(XfCGwT9MZl(ref ptr, bytes));
                            // The six further values are read only when at least two bytes remain
                            // after the first two values.
                            if (ptr < bytes.Length - 1)
                            {
                                LicenseKeys.ovqENxJOYs = new LicenseKeyProvider.BigNumber(XfCGwT9MZl(ref ptr, bytes));
                                LicenseKeys.dXlETdrBsQ = new LicenseKeyProvider.BigNumber(XfCGwT9MZl(ref ptr, bytes));
                                LicenseKeys.mCCEgGfxoW = new LicenseKeyProvider.BigNumber(XfCGwT9MZl(ref ptr, bytes));
                                LicenseKeys.mjVEnwgAkM = new LicenseKeyProvider.BigNumber(XfCGwT9MZl(ref ptr, bytes));
                                LicenseKeys.oSjEM686S3 = new LicenseKeyProvider.BigNumber(XfCGwT9MZl(ref ptr, bytes));
                                LicenseKeys.fp5EOn6yps = new LicenseKeyProvider.BigNumber(XfCGwT9MZl(ref ptr, bytes));
                            }
                        }
                    }
                    catch { }
                    if (e == null)
                        return false;
                    MemoryStream memoryStream2 = new MemoryStream(e);
                    BinaryReader binaryReader2 = new BinaryReader(memoryStream2);
                    memoryStream2.Position = 0L;
                    // The blob starts with a little-endian Int32 length n followed by n bytes. A
                    // negative n makes ReadBytes throw, and the outer catch then returns false.
                    byte[] currhashq = binaryReader2.ReadBytes(binaryReader2.ReadInt32());
                    // The second part is every byte after those, so a 300-byte blob with n = 128
                    // leaves 300 - 4 - 128 = 168 bytes.
                    byte[] currhasho = binaryReader2.ReadBytes((int)(memoryStream2.Length - 4 - currhashq.Length));
                    binaryReader2.Close();
                    if (LicenseKeyProvider.AeEw5Mhaka(LicenseKeys, currhasho, currhashq))
                        return true;
                    return false;
                }
                catch
                {
                    return false;
                }
			}
		}
	}
}
