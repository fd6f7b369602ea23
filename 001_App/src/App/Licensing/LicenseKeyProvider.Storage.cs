/*
 * Checks a 29-character license key against keys computed from the holder's flags, and loads or
 * saves encrypted license data across per-user and machine-wide stores. ValidateKeySegments
 * compares six 4-character segments and counts mismatches only on segments whose flag is set; when
 * the count exceeds WarningDays it retries with secondary, tertiary and fallback keys. The loaders
 * read the current-user registry, the assembly's folder, letter-named subfolders under the
 * Personal folder and qualifying drives, and CommonApplicationData. Each loader keeps whichever
 * LicenseData has the higher LicenseId in the shared ref parameter. SaveLicense writes the same
 * encrypted string to those stores, each step in its own try so one failed store does not stop the
 * rest.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using App.Licensing;
namespace App.Licensing
{
    internal partial class LicenseKeyProvider : LicenseProvider
    {
        /// <summary>
        /// Returns true only when the computed key is 29 characters and the final mismatch count is
        /// at most maxMismatches. The six ref flags report per-segment equality from the primary
        /// pass only; later passes change the count but never the flags. DefaultKeyName must be at
        /// least 29 characters, or Substring throws, and nothing here catches that.
        /// </summary>
        internal static bool ValidateKeySegments(int maxMismatches, LicenseKeyHolder holder, ref bool secondMatches, ref bool thirdMatches, ref bool fourthMatches, ref bool fifthMatches, ref bool firstMatches, ref bool sixthMatches)
        {
            // Cleared first so a rejected computed key returns with every flag false.
            secondMatches = false; thirdMatches = false; fourthMatches = false; fifthMatches = false; firstMatches = false; sixthMatches = false;
            string text = ComputeKeyPrimary(holder.StrictMode, holder.UseCache, holder.ValidateOnStart,
                holder.AllowCopy, holder.ShowWatermark, holder.RequireSignature, true);
            // Segments start at 0, 5, 10, 15, 20 and 25, so the characters at 4, 9, 14, 19 and 24
            // are never compared.
            if (text.Length == 29)
            {
                // Counts mismatches only in segments whose matching holder flag is enabled;
                // disabled segments may differ freely.
                int num = 0;
                if (holder.ShowWatermark && (holder.DefaultKeyName.Substring(0, 4) != text.Substring(0, 4))) num++;
                // The match flag is set regardless of whether ShowWatermark gates this segment,
                // and the same holds for the other five segments.
                if (holder.DefaultKeyName.Substring(0, 4) == text.Substring(0, 4)) firstMatches = true;
                if (holder.StrictMode && (holder.DefaultKeyName.Substring(5, 4) != text.Substring(5, 4))) num++;
                if (holder.DefaultKeyName.Substring(5, 4) == text.Substring(5, 4)) secondMatches = true;
                // A differing third segment is not counted when IsMacHashKnown accepts the stored
                // value, and thirdMatches is then set true as well.
                if (holder.UseCache && (holder.DefaultKeyName.Substring(10, 4) != text.Substring(10, 4)) &&
                    !IsMacHashKnown(holder.DefaultKeyName.Substring(10, 4)))
                    num++;
                if (holder.DefaultKeyName.Substring(10, 4) == text.Substring(10, 4)) thirdMatches = true;
                else if (IsMacHashKnown(holder.DefaultKeyName.Substring(10, 4))) thirdMatches = true;
                if (holder.ValidateOnStart && (holder.DefaultKeyName.Substring(15, 4) != text.Substring(15, 4))) num++;
                if (holder.DefaultKeyName.Substring(15, 4) == text.Substring(15, 4)) fourthMatches = true;
                // The fifth segment has the same exemption, through IsSegmentKnown instead.
                if (holder.AllowCopy && (holder.DefaultKeyName.Substring(20, 4) != text.Substring(20, 4)) &&
                    !IsSegmentKnown(holder.DefaultKeyName.Substring(20, 4)))
                    num++;
                if (holder.DefaultKeyName.Substring(20, 4) == text.Substring(20, 4)) fifthMatches = true;
                else if (IsSegmentKnown(holder.DefaultKeyName.Substring(20, 4))) fifthMatches = true;
                if (holder.RequireSignature && (holder.DefaultKeyName.Substring(25, 4) != text.Substring(25, 4))) num++;
                if (holder.DefaultKeyName.Substring(25, 4) == text.Substring(25, 4)) sixthMatches = true;
                // WarningDays acts as a tolerance for moving on to the next key. For example,
                // WarningDays 1 with num 2 gives -1, so the secondary key is tried; with num 1 it
                // gives 0 and no retry happens.
                if (((holder.WarningDays - num) < 0))
                {
                    text = ComputeKeySecondary(holder.StrictMode, holder.UseCache, holder.ValidateOnStart, holder.AllowCopy,
                       holder.ShowWatermark, holder.RequireSignature, true);
                    // If the secondary key is not 29 characters, num keeps the primary count and
                    // that count decides whether the tertiary key is tried.
                    if (text.Length == 29)
                    {
                        // The retry passes recount from zero and have no IsMacHashKnown or
                        // IsSegmentKnown exemption, so only exact segment equality avoids a count.
                        num = 0;

                        if (holder.ShowWatermark && (holder.DefaultKeyName.Substring(0, 4) != text.Substring(0, 4))) num++;
                        if (holder.StrictMode && (holder.DefaultKeyName.Substring(5, 4) != text.Substring(5, 4))) num++;
                        if (holder.UseCache && (holder.DefaultKeyName.Substring(10, 4) != text.Substring(10, 4))) num++;
                        if (holder.ValidateOnStart && (holder.DefaultKeyName.Substring(15, 4) != text.Substring(15, 4))) num++;
                        if (holder.AllowCopy && (holder.DefaultKeyName.Substring(20, 4) != text.Substring(20, 4))) num++;
                        if (holder.RequireSignature && (holder.DefaultKeyName.Substring(25, 4) != text.Substring(25, 4))) num++;
                    }
                    if (((holder.WarningDays - num) < 0))
                    {
                        text = ComputeKeyTertiary(holder.StrictMode, holder.UseCache, holder.ValidateOnStart, holder.AllowCopy,
                            holder.ShowWatermark, holder.RequireSignature, true);
                        if (text.Length == 29)
                        {
                            num = 0;

                            if (holder.ShowWatermark && (holder.DefaultKeyName.Substring(0, 4) != text.Substring(0, 4))) num++;
                            if (holder.StrictMode && (holder.DefaultKeyName.Substring(5, 4) != text.Substring(5, 4))) num++;
                            if (holder.UseCache && (holder.DefaultKeyName.Substring(10, 4) != text.Substring(10, 4))) num++;
                            if (holder.ValidateOnStart && (holder.DefaultKeyName.Substring(15, 4) != text.Substring(15, 4))) num++;
                            if (holder.AllowCopy && (holder.DefaultKeyName.Substring(20, 4) != text.Substring(20, 4))) num++;
                            if (holder.RequireSignature && (holder.DefaultKeyName.Substring(25, 4) != text.Substring(25, 4))) num++;
                        }
                        if (((holder.WarningDays - num) < 0))
                        {
                            // The fallback compares the whole string. A full match zeroes num
                            // unless the fallback equals the resource string 1496; otherwise num
                            // keeps the tertiary count.
                            text = ComputeFallbackKey();
                            if ((holder.DefaultKeyName == text) && (text != CryptoHelpers.ResourceNames.GetString(1496))) num = 0;
                        }
                    }
                }
                // This limit is separate from WarningDays. With maxMismatches 0, WarningDays 1 and
                // one primary mismatch, no retry happens and the result is false.
                if ((num <= maxMismatches))
                {
                    return true;
                }
                else {return false; }
            }
            else {return false; }
        }
        /// <summary>
        /// Reads the activation-key entry before the token entry. Because a later load replaces the
        /// license only with a strictly higher LicenseId, the activation-key license wins ties.
        /// </summary>
        internal static void LoadFromRegistry(ref LicenseData license, string keyPath, bool includeActivationKey)
        {
            if (includeActivationKey) { ReadFromCurrentUser(ref license, keyPath, ActivationKey); }
            ReadFromCurrentUser(ref license, keyPath, ActivationToken);
        }
        /// <summary>
        /// With a null keyPath it tries the LookupEntry01 prefix first and falls back to
        /// LookupEntry03. Any failure, including a missing value or a failed decrypt, is swallowed
        /// and leaves license unchanged.
        /// </summary>
        internal static void ReadFromCurrentUser(ref LicenseData license, string keyPath, string keyName)
        {
            try
            {
                string path = LookupTable.LookupEntry01;
                string path2 = LookupTable.LookupEntry03;
                // Keys are named by the given name plus a fixed resource suffix; SaveLicense
                // builds the same name, so saved keys are found here.
                string valueName = keyName + CryptoHelpers.ResourceNames.GetString(1550);
                RegistryKey registryKey = null;
                registryKey = Registry.CurrentUser;
                RegistryKey registryKey2 = null;
                if (keyPath == null)
                {
                    registryKey2 = registryKey.OpenSubKey(path + valueName, false);
                    if (registryKey2 == null)
                        registryKey2 = registryKey.OpenSubKey(path2 + valueName, false);
                }
                else
                { registryKey2 = registryKey.OpenSubKey(keyPath + valueName, false); }
                if (registryKey2 != null)
                {
                    LicenseData anan = new LicenseData();
                    anan.LoadEncrypted((string)(registryKey2.GetValue(CryptoHelpers.ResourceNames.GetString(1556))),
                        EncryptionKey, ClientKey);
                    // A null license takes the loaded one; otherwise replacement needs a strictly
                    // greater LicenseId.
                    if (license == null) license = anan;
                    if (anan.LicenseId > license.LicenseId) license = anan;
                }
            }
            catch { }
        }
        /// <summary>
        /// Uses fileName when it is non-empty, otherwise ActivationToken. It searches beside the
        /// owner assembly first, then the Personal folder, then each qualifying drive, keeping the
        /// highest LicenseId found.
        /// </summary>
        internal static void ScanForLicense(ref LicenseData license, Type ownerType, string fileName)
        {
            string text = ActivationToken;
            if ((fileName != null) && (fileName.Length > 0)) text = fileName;
            try
            {
                if (((CryptoHelpers.ResourceNames.GetAssemblyLocation(ownerType.Assembly).ToString().Length > 0) &&
                (File.Exists(CryptoHelpers.ResourceNames.GetAssemblyLocation(ownerType.Assembly).ToString()))))

                {
                    LicenseData anan = new LicenseData();
                    string text2 = ReadLicenseFile(Path.GetDirectoryName(CryptoHelpers.ResourceNames.GetAssemblyLocation(ownerType.Assembly).ToString()), text);
                    if ((text2 != null) && (text2.Length > 0))
                    {
                        anan.LoadEncrypted(text2, EncryptionKey, ClientKey);
                        if (license == null) license = anan;
                        if (anan.LicenseId > license.LicenseId) license = anan;
                    }
                }
            }
            catch { }
            try
            {
                // Derives the start of the letter walk from the first UTF-8 byte of the name. 'L'
                // (76) exceeds 26, so 76 & 15 = 12, plus 64 gives 76. An empty name throws here,
                // and the outer catch skips all folder and drive scanning.
                byte driveLetter = (Encoding.UTF8.GetBytes(text))[0];
                driveLetter = (byte)(driveLetter & 255);
                if (driveLetter > 26) { driveLetter = (byte)(driveLetter & (15)); }
                driveLetter = (byte)(driveLetter + 64);
                // The Personal folder is searched before any drive, using the same start letter.
                ScanDriveForLicense(Environment.GetFolderPath(Environment.SpecialFolder.Personal), text, (int)driveLetter, ref license);
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in drives)
                {
                    // Each drive has its own try, so an unreadable drive does not end the loop.
                    // Only drives whose format and type name match resource strings are scanned.
                    try
                    {
                        if ((drive.IsReady) && (drive.DriveFormat == CryptoHelpers.ResourceNames.GetString(1562)) &&
                          ((((object)(drive.DriveType)).ToString().ToUpper()) == CryptoHelpers.ResourceNames.GetString(1574)))
                        {
                            ScanDriveForLicense(drive.Name, text, (int)driveLetter, ref license);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }
        /// <summary>
        /// Walks the letters from startLetter + 1, wrapping past 'Z' (90) to 'A' (65), for at most
        /// 26 tries. A start of 64 tries 'A' first, and a start of 76 tries 'M' first and 'L' last.
        /// Only the first letter with a matching top-level directory is used, and the walk stops
        /// there even if no file is read or loading fails.
        /// </summary>
        private static void ScanDriveForLicense(string rootPath, string fileName, int startLetter, ref LicenseData license)
        {
            try
            {
                byte driveLetter = (byte)startLetter;
                for (int num = 0; num < 26; num++)
                {
                    driveLetter++;
                    if (driveLetter > 90) driveLetter = 65;
                    // The pattern is the letter followed by a resource suffix, matched directly
                    // under rootPath. A missing root throws and exits via the outer catch.
                    string[] directories = Directory.GetDirectories(rootPath, Encoding.ASCII.GetString(new byte[] { driveLetter }) +
                        CryptoHelpers.ResourceNames.GetString(1588));
                    if ((directories != null) && (directories.Length > 0))
                    {
                        try
                        {
                            LicenseData anan = new LicenseData();
                            string text = ReadLicenseFile(directories[0], fileName);
                            if ((text != null) && (text.Length > 0))
                            {
                                anan.LoadEncrypted(text, EncryptionKey, ClientKey);
                                if (license == null) license = anan;
                                if (anan.LicenseId > license.LicenseId) license = anan;
                            }
                            break;
                        }
                        catch { break; }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Loads the token file before the activation-key file, the reverse of the registry order,
        /// so here the token license wins ties.
        /// </summary>
        internal static void LoadFromCommonData(ref LicenseData license, string subPath, bool includeActivationKey)
        {
            LoadFromCommonAppData(ref license, subPath, ActivationToken);
            if (includeActivationKey) LoadFromCommonAppData(ref license, subPath, ActivationKey);
        }
        /// <summary>
        /// The path is plain concatenation with no separator added, so suffix and fileName must
        /// carry their own. Only a null subPath keeps EditionKey; an empty string replaces it.
        /// </summary>
        internal static void LoadFromCommonAppData(ref LicenseData license, string subPath, string fileName)
        {
            try
            {
                string suffix = LookupTable.EditionKey;
                if (subPath != null) suffix = subPath;
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + suffix + fileName))
                {
                    LicenseData anan = new LicenseData();
                    // The file is decoded as UTF-16, matching the Encoding.Unicode bytes that
                    // SaveLicense writes.
                    anan.LoadEncrypted(System.Text.Encoding.Unicode.GetString(ReadFileBytes(Environment.GetFolderPath(
                        Environment.SpecialFolder.CommonApplicationData) + suffix + fileName)), EncryptionKey, ClientKey);
                    if (license == null) license = anan;
                    if (anan.LicenseId > license.LicenseId) license = anan;
                }
            }
            catch { }
        }
        /// <summary>
        /// Writes to the registry under LookupEntry01 only, never LookupEntry03. It then writes
        /// beside the assembly, in the Personal folder and on drives, and finally to
        /// CommonApplicationData. A null license makes each SaveEncrypted call throw, so every step
        /// is skipped silently.
        /// </summary>
        internal static void SaveLicense(ref LicenseData license, Type ownerType, bool includeActivationKey, string fileName)
        {
            string text = ActivationToken;
            if ((fileName != null) && (fileName.Length > 0)) text = fileName;
            if (includeActivationKey)
            {
                try
                {
                    string path = LookupTable.LookupEntry01;
                    string valueName = ActivationKey + CryptoHelpers.ResourceNames.GetString(1550);
                    RegistryKey registryKey = Registry.CurrentUser;
                    // The first open is read-only. The key is created when missing, then reopened
                    // with write access, because SetValue needs a writable handle.
                    RegistryKey registryKey2 = registryKey.OpenSubKey(path + valueName, false);
                    if (registryKey2 == null)
                    {
                        registryKey = Registry.CurrentUser;
                        registryKey2 = registryKey.CreateSubKey(path + valueName);
                    }
                    registryKey = Registry.CurrentUser;
                    registryKey2 = registryKey.OpenSubKey(path + valueName, true);
                    if (registryKey2 != null)
                    {
                        string text4 = license.SaveEncrypted(EncryptionKey, ClientKey);
                        registryKey2.SetValue(CryptoHelpers.ResourceNames.GetString(1556), text4);
                        registryKey2.Close();
                    }
                }
                catch { }
            }
            // Stores the same encrypted data under the token or fileName key, so
            // ReadFromCurrentUser finds it with that name.
            try
            {

                string path = LookupTable.LookupEntry01;
                string valueName = text + CryptoHelpers.ResourceNames.GetString(1550);
                RegistryKey registryKey = Registry.CurrentUser;
                RegistryKey registryKey2 = registryKey.OpenSubKey(path + valueName, false);
                if (registryKey2 == null)
                {
                    registryKey = Registry.CurrentUser;
                    registryKey2 = registryKey.CreateSubKey(path + valueName);
                }
                registryKey = Registry.CurrentUser;
                registryKey2 = registryKey.OpenSubKey(path + valueName, true);
                if (registryKey2 != null)
                {
                    string text4 = license.SaveEncrypted(EncryptionKey, ClientKey);
                    registryKey2.SetValue(CryptoHelpers.ResourceNames.GetString(1556), text4);
                    registryKey2.Close();
                }
            }
            catch { }
            try
            {
                if (((CryptoHelpers.ResourceNames.GetAssemblyLocation(ownerType.Assembly).ToString().Length > 0) &&
                   (File.Exists(CryptoHelpers.ResourceNames.GetAssemblyLocation(ownerType.Assembly).ToString()))))
                    WriteLicenseFile(Path.GetDirectoryName(CryptoHelpers.ResourceNames.GetAssemblyLocation(ownerType.Assembly).ToString()), text,
                        license.SaveEncrypted(EncryptionKey, ClientKey));
            }
            catch { }
            try
            {
                // Same start-letter rule as ScanForLicense, so saving and scanning walk the
                // letters in the same order for a given name.
                byte driveLetter = (Encoding.UTF8.GetBytes(text))[0];
                driveLetter = (byte)(driveLetter & 255);
                if (driveLetter > 26) { driveLetter = (byte)(driveLetter & (15)); }
                driveLetter = (byte)(driveLetter + 64);
                // The string is encrypted once and reused for the Personal folder and every
                // qualifying drive.
                string fileStrings = license.SaveEncrypted(EncryptionKey, ClientKey);
                WriteToDriveRoot(Environment.GetFolderPath(Environment.SpecialFolder.Personal), text, fileStrings, (int)driveLetter);
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in drives)
                {
                    try
                    {
                        if ((drive.IsReady) && (drive.DriveFormat == CryptoHelpers.ResourceNames.GetString(1562)) &&
                          ((((object)(drive.DriveType)).ToString().ToUpper()) == CryptoHelpers.ResourceNames.GetString(1574)))
                        {
                            WriteToDriveRoot(drive.Name, text, fileStrings, (int)driveLetter);
                        }
                    }
                    catch { }
                }
            }
            catch { }
            try
            {
                // FileMode.Create truncates any existing file. The EditionKey folder is always
                // used, even when a loader was given another subPath. A missing directory makes
                // the constructor throw, and that is swallowed.
                FileStream fileStream = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                    LookupTable.EditionKey + text, FileMode.Create, FileAccess.ReadWrite);
                byte[] data = System.Text.Encoding.Unicode.GetBytes(license.SaveEncrypted(EncryptionKey, ClientKey));
                fileStream.Write(data, 0, data.Length);
                fileStream.Close();
            }
            catch { }
        }
        /// <summary>
        /// Uses the same letter walk as ScanDriveForLicense. A failed write does not stop the walk;
        /// it moves on to the next letter, while a successful write ends it.
        /// </summary>
        private static void WriteToDriveRoot(string rootPath, string fileName, string content, int startLetter)
        {
            try
            {
                byte driveLetter = (byte)startLetter;
                for (int num = 0; num < 26; num++)
                {
                    driveLetter++;
                    if (driveLetter > 90) driveLetter = 65;
                    string[] directories = Directory.GetDirectories(rootPath, Encoding.ASCII.GetString(new byte[] { driveLetter }) +
                        CryptoHelpers.ResourceNames.GetString(1588));
                    if ((directories != null) && (directories.Length > 0))
                    {
                        try
                        {
                            WriteLicenseFile(directories[0], fileName, content);
                            break;
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }
    }
}
