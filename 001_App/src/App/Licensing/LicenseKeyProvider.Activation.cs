using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Threading;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.IO;
using System.ServiceModel;
using System.Net;

namespace App.Licensing
{
    internal partial class LicenseKeyProvider : LicenseProvider
    {
        internal static string GetAssemblyDirectory(LicenseContext e)
        {
            string n = null;
            if (e != null)
            {
                // A design-time type resolution service gives the assembly path first. Without a
                // context or service, the CodeBase with prefix 1332 removed is used, or else the
                // module path.
                ITypeResolutionService o = (ITypeResolutionService)e.
                    GetService(typeof(ITypeResolutionService));
                if (o != null) n = Path.GetDirectoryName(o.GetPathOfAssembly(
                    typeof(LicenseKeyProvider).Assembly.GetName()));
            }
            if (n != null) return n;
            n = typeof(LicenseKeyProvider).Assembly.CodeBase;
            if (n.StartsWith(CryptoHelpers.ResourceNames.GetString(1332))) n =
                n.Replace(CryptoHelpers.ResourceNames.GetString(1332), "");
            else n = typeof(LicenseKeyProvider).Module.FullyQualifiedName;
            return Path.GetDirectoryName(n);
        }
        internal void SetSeed(int e)
        {
            // Only StateA comes from the seed and the other words start from fixed masks, so equal
            // seeds give equal sequences.
            StateA = (uint)e;
            StateB = MaskA;
            StateC = MaskB;
            StateD = MaskC;
        }
        internal Int32 NextInt()
        {
            // The four state words shift down one place per step, and StateD holds the newest
            // word. Every generator method below repeats this step inline.
            uint e = StateA ^ (StateA << 11);
            StateA = StateB;
            StateB = StateC;
            StateC = StateD;
            StateD ^= (StateD >> 19) ^ (e ^ (e >> 8));
            uint n = StateD & 0x7fffffff;
            // The 31-bit mask can yield Int32.MaxValue, which is rejected and drawn again. The
            // result is therefore in 0 to Int32.MaxValue - 1.
            if (n == 2147483647) return NextInt();
            return (Int32)n;
        }
        internal Int32 NextIntBelow(Int32 e)
        {
            // A negative bound throws. A bound of 0 yields 0.
            if (e < 0) throw new Exception(CryptoHelpers.ResourceNames.GetString(1352) +
                e.ToString() + CryptoHelpers.ResourceNames.GetString(1378));
            uint n = StateA ^ (StateA << 11);
            StateA = StateB;
            StateB = StateC;
            StateC = StateD;
            return (Int32)(InverseIntRange * (Int32.MaxValue & (StateD ^=
                (StateD >> 19) ^ (n ^ (n >> 8)))) * e);
        }
        internal Int32 NextIntInRange(Int32 e, Int32 n)
        {
            Int32 o = NextIntRangeCore(e, n);
            // A result outside [e, n] is clamped to n, so callers always get a value within the
            // bounds they passed.
            if (o < e || o > n) return n;
            else return o;
        }
        private Int32 NextIntRangeCore(Int32 e, Int32 n)
        {
            if (e > n) throw new Exception(CryptoHelpers.ResourceNames.GetString(1430));
            uint o = StateA ^ (StateA << 11);
            StateA = StateB;
            StateB = StateC;
            StateC = StateD;
            Int32 p = n - e;
            // When the range is wider than Int32 can hold, n - e wraps negative, so this branch
            // uses the full 32-bit draw with HalfUnitScale and an Int64 width. For example, e =
            // -2,000,000,000 and n = 2,000,000,000 give 4,000,000,000, which wraps to
            // -294,967,296.
            if (p < 0) return e + (Int32)(HalfUnitScale * (StateD ^=
                (StateD >> 19) ^ (o ^ (o >> 8))) * ((Int64)n - e));
            return e + (Int32)(InverseIntRange * (Int32.MaxValue & (StateD ^=
               (StateD >> 19) ^ (o ^ (o >> 8)))) * p);
        }
        internal Double NextDouble()
        {
            uint e = StateA ^ (StateA << 11);
            StateA = StateB;
            StateB = StateC;
            StateC = StateD;
            return InverseIntRange * (Int32.MaxValue &
                (StateD ^= (StateD >> 19) ^ (e ^ (e >> 8))));
        }
        internal void FillBytes(byte[] e)
        {
            uint n = StateA;
            uint o = StateB;
            uint p = StateC;
            uint q = StateD;
            Int32 r = 0;
            uint s;
            // Works on local copies and writes the state back at the end. Each step fills 4 bytes,
            // low byte first, while at least 4 bytes remain. An empty array skips both the loop
            // and the tail and leaves the state unchanged.
            for (Int32 t = e.Length - 3; r < t;
                n = o, o = p, p = q, q = q ^ (q >> 19) ^ (s ^ (s >> 8)), e[r++] = (byte)q, e[r++] = (byte)(q >> 8), e[r++] = (byte)(q >> 16), e[r++] = (byte)(q >> 24))
                s = n ^ (n << 11);
            // A tail of 1 to 3 bytes takes one more step and drops its upper bytes. For example,
            // 10 bytes use three steps: 8 bytes from the loop and 2 from this step.
            if (r < e.Length)
            {
                s = n ^ (n << 11);
                n = o;
                o = p;
                p = q;
                q = q ^ (q >> 19) ^ (s ^ (s >> 8));
                e[r++] = (byte)q;
                if (r < e.Length)
                {
                    e[r++] = (byte)(q >> 8);
                    if (r < e.Length)
                    {
                        e[r++] = (byte)(q >> 16);
                        if (r < e.Length) e[r] = (byte)(q >> 24);
                    }
                }
            }
            StateA = n;
            StateB = o;
            StateC = p;
            StateD = q;
        }
        internal uint NextUInt()
        {
            uint e = StateA ^ (StateA << 11);
            StateA = StateB;
            StateB = StateC;
            StateC = StateD;
            return StateD = StateD ^ (StateD >> 19) ^ (e ^ (e >> 8));
        }
        internal Int32 NextNonNegativeInt()
        {
            uint e = StateA ^ (StateA << 11);
            StateA = StateB;
            StateB = StateC;
            StateC = StateD;
            // Unlike NextInt, this keeps Int32.MaxValue as a possible result.
            return 0x7fffffff & (Int32)(StateD =
                StateD ^ (StateD >> 19) ^ (e ^ (e >> 8)));
        }
        internal bool NextBit()
        {
            // bitBuffer is used from Bit31 downward, and a new word is drawn only once the mask
            // has reached 1. The result is true when the tested bit is zero.
            if (bitMask == 1)
            {
                uint e = StateA ^ (StateA << 11);
                StateA = StateB;
                StateB = StateC;
                StateC = StateD;
                bitBuffer = StateD = StateD ^ (StateD >> 19) ^ (e ^ (e >> 8));
                bitMask = Bit31;
                return ((bitBuffer & bitMask) == 0);
            }
            return ((bitBuffer & (bitMask >>= 1)) == 0);
        }
        private void ClearState()
        {
        }
        private static void OnWatchdogElapsed(Object e, System.Timers.ElapsedEventArgs n)
        {
            // FILETIME counts 100 ns units, so 10,000,000 is one second. Two elapsed events less
            // than a second apart end the process.
            if (Math.Abs(DateTime.Now.ToFileTimeUtc() - lastCheckTime.ToFileTimeUtc()) < 10000000L)
                TerminateProcess(GetCurrentProcess(), 1);
            lastCheckTime = DateTime.Now;
        }
        private static bool MatchesAt(byte[] e, byte[] n, Int32 o, Int32 p, Int32 q)
        {
            // Checking bounds first makes an out-of-range window return false instead of throwing.
            // A length of 0 always matches.
            if (o + q > e.Length || p + q > n.Length) return false;
            for (Int32 r = 0; r < q; r++) if (e[o + r] != n[p + r]) return false;
            return true;
        }
        private static void HandleFailedRequest(LicenseKeyHolder e)
        {
            if (e.AllowBackup)
            {
                string n = e.HeartbeatUrl;
                if (e.AllowRoaming)
                {
                    // With roaming, the kill timer is armed and the main window disabled before
                    // the message, and the process is then terminated. Failures of EnableWindow
                    // are ignored so the message still shows.
                    if (IsValidated) KillWatchdog.Timer = new System.Threading.Timer(
                        new System.Threading.TimerCallback(new KillWatchdog().Notify),
                        null, KillDelay, 30000);
                    try
                    {
                        EnableWindow(System.Diagnostics.Process.GetCurrentProcess().
                            MainWindowHandle, false);
                    }
                    catch { }
                }
                ShowMessage(n);
            }
            // Termination depends only on AllowRoaming, even when no message was shown.
            if (e.AllowRoaming)
            {
                try
                {
                    TerminateProcess(GetCurrentProcess(), 1);
                }
                catch { }
            }
        }
        private static void HandleBlockedRequest(LicenseKeyHolder e)
        {
            if (e.VerifyHost)
            {
                string n = e.HelpUrl;
                if (e.AllowRoaming)
                {
                    if (IsValidated) KillWatchdog.Timer = new System.Threading.Timer(
                        new System.Threading.TimerCallback(new KillWatchdog().Notify),
                        null, KillDelay, 30000);
                    try
                    {
                        EnableWindow(System.Diagnostics.Process.GetCurrentProcess().
                            MainWindowHandle, false);
                    }
                    catch { }
                }
                ShowMessage(n);
            }
            if (e.AllowRoaming)
            {
                try
                {
                    TerminateProcess(GetCurrentProcess(), 1);
                }
                catch { }
            }
        }
        internal static bool TryActivateLocal(byte[] e, byte[] n, byte[] o, LicenseKeyHolder p, LicenseKeyHolder q,
            ref MessageCode.LicenseResult r, bool s)
        {
            try
            {
                RandomNumberGenerator random = RandomNumberGenerator.Create();
                byte[] setMsg = new byte[8];
                random.GetBytes(setMsg);
                ulong setId = BitConverter.ToUInt64(setMsg, 0);
                byte[] setUniqueId = System.Text.Encoding.Unicode.GetBytes(BuildMachineKey(true, true, true, true, true, true, true));
                string sDays = GetMachineKeyOverride();
                // A non-empty override replaces the built machine key, unless it equals resource
                // string 1496.
                if (sDays != null && sDays.Length > 0 && sDays != CryptoHelpers.ResourceNames.GetString(1496)) setUniqueId = System.Text.Encoding.Unicode.GetBytes(sDays);
                byte[] sizeBytes = BitConverter.GetBytes(o.Length);
                // Request layout: byte 0 is 0, bytes 1-8 are the random nonce, byte 9 is the
                // machine-key length, bytes 10-13 are o.Length, then the machine key, then o. A
                // machine key over 255 bytes makes Convert.ToByte throw, which is reported as
                // Failed.
                byte[] request = new byte[1 + 8 + 1 + sizeBytes.Length + setUniqueId.Length + o.Length];
                request[0] = 0;
                Array.Copy(setMsg, 0, request, 1, 8);
                request[9] = Convert.ToByte(setUniqueId.Length);
                Array.Copy(sizeBytes, 0, request, 10, 4);
                Array.Copy(setUniqueId, 0, request, 14, setUniqueId.Length);
                Array.Copy(o, 0, request, 14 + setUniqueId.Length, o.Length);
                PacketEncryptor encryptor = new PacketEncryptor(p.ProxyHost);
                byte[] response = encryptor.Exchange(request);
                // A first byte of 1 means blocked, and a missing or empty reply means failed.
                // Anything else is decrypted with key e and IV n in CBC mode.
                if (response != null && response.Length > 0 && response[0] == 1)
                {
                    r = MessageCode.LicenseResult.Blocked;
                    // When s is true, the outcome is returned in r only, and no message or
                    // termination follows.
                    if (!s) HandleBlockedRequest(q);
                    return false;
                }
                else if (response == null || response.Length == 0)
                {
                    r = MessageCode.LicenseResult.Failed;
                    if (!s) HandleFailedRequest(q);
                    return false;
                }
                byte[] decrypted = new byte[0];
                SymmetricAlgorithm algorithm = CryptoHelpers.ResourceNames.CreateAlgorithm();
                algorithm.Mode = CipherMode.CBC;
                ICryptoTransform decryptor = algorithm.CreateDecryptor(e, n);
                MemoryStream output = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(output, decryptor, CryptoStreamMode.Write);
                cryptoStream.Write(response, 0, response.Length);
                cryptoStream.FlushFinalBlock();
                decrypted = output.ToArray();
                output.Close();
                cryptoStream.Close();
                if (q.VerifySignature(decrypted))
                {
                    MemoryStream stream = new MemoryStream(decrypted);
                    BinaryReader reader = new BinaryReader(stream);
                    stream.Position = 0;
                    // Decrypted layout: an Int32 signature length, the signature, then the body.
                    byte[] signature = reader.ReadBytes(reader.ReadInt32());
                    byte[] body = reader.ReadBytes((Int32)(stream.Length - 4 - signature.Length));
                    reader.Close();
                    if (body.Length > 0 && body[0] == 0)
                    {
                        // The body must echo the nonce at bytes 1-8, which ties this reply to this
                        // request. Bytes 9-24 hold the GUID, 25-28 the days and 29-32 the timer in
                        // seconds.
                        if (MatchesAt(setMsg, body, 0, 1, 8))
                        {
                            byte[] hwId = new byte[16];
                            Array.Copy(body, 9, hwId, 0, 16);
                            Guid appId = new Guid(hwId);
                            Int32 days = BitConverter.ToInt32(body, 25);
                            Int32 configTimer = BitConverter.ToInt32(body, 29);
                            // Only one local session exists: the previous one is stopped before it
                            // is replaced.
                            if (HeartbeatSession.Instance != null) HeartbeatSession.Instance.Stop();
                            HeartbeatSession.Instance = new HeartbeatSession(setId,
                                setUniqueId, appId, days, p.ProxyHost, configTimer, q);
                            // The period is in seconds, so a timer of 30 checks every 30,000 ms.
                            HeartbeatSession.Instance.CheckTimer = new System.Threading.Timer(new System.Threading.TimerCallback(HeartbeatSession.Instance.CheckHeartbeat), null, configTimer * 1000, configTimer * 1000);
                            return true;
                        }
                        else
                        {
                            r = MessageCode.LicenseResult.Failed;
                            if (!s) HandleFailedRequest(q);
                            return false;
                        }
                    }
                    else
                    {
                        r = MessageCode.LicenseResult.Blocked;
                        if (!s) HandleBlockedRequest(q);
                        return false;
                    }
                }

                r = MessageCode.LicenseResult.Failed;
                if (!s) HandleFailedRequest(q);
                return false;
            }
            catch (Exception)
            {
               r = MessageCode.LicenseResult.Failed;
               if (!s) HandleFailedRequest(q);
               return false;
            }
        }
        private static void OnProcessExit(Object e, EventArgs n)
        {
            try
            {
                RemoteLicense.PingAll(true);
            }
            catch { }
        }
        internal static bool TryActivateRemote(byte[] e, byte[] n, LicenseKeyHolder o, LicenseKeyHolder p,
            ref MessageCode.LicenseResult q, bool r, bool s, out string t,
            SecurityMode u, NetworkCredential v)
        {
            t = "";
            try
            {
                // The ProcessExit hook is added once per process. On exit, PingAll runs and its
                // errors are ignored.
                if (!isRevoked)
                {
                    isRevoked = true;
                    AppDomain.CurrentDomain.ProcessExit += new EventHandler(OnProcessExit);
                }
                RandomNumberGenerator random = RandomNumberGenerator.Create();
                byte[] setMsg = new byte[8];
                random.GetBytes(setMsg);
                ulong setId = BitConverter.ToUInt64(setMsg, 0);
                byte[] setUniqueId = System.Text.Encoding.Unicode.GetBytes(BuildMachineKey(true, true, true, true, true, true, true));
                string sDays = GetMachineKeyOverride();
                if (sDays != null && sDays.Length > 0 && sDays != CryptoHelpers.ResourceNames.GetString(1496)) setUniqueId = System.Text.Encoding.Unicode.GetBytes(sDays);
                byte[] MachineNameByteArray =
                    System.Text.Encoding.Unicode.GetBytes(Environment.MachineName);
                // Request layout: 0, the 8-byte nonce, the key length, the key, the machine-name
                // length, then the UTF-16 machine name. Each length must fit in one byte.
                byte[] request = new byte[1 + 8 + 1 + 1 + setUniqueId.Length +
                    MachineNameByteArray.Length];
                request[0] = 0;
                Array.Copy(setMsg, 0, request, 1, 8);
                request[9] = Convert.ToByte(setUniqueId.Length);
                Array.Copy(setUniqueId, 0, request, 10, setUniqueId.Length);
                request[10 + setUniqueId.Length] = Convert.ToByte(MachineNameByteArray.Length);
                Array.Copy(MachineNameByteArray, 0, request, 11 + setUniqueId.Length, MachineNameByteArray.Length);
                System.ServiceModel.EndpointAddress address =
                    new EndpointAddress(new Uri(o.ProxyUser));
                NetTcpBinding binding = new NetTcpBinding(u);
                binding.MaxConnections = 4500;
                ChannelFactory<ICipherService> factory = null;
                factory = new ChannelFactory<ICipherService>(binding, address);
                if (v != null) factory.Credentials.Windows.ClientCredential = v;
                ICipherService channel = factory.CreateChannel();
                byte[] response =
                    channel.ExecuteCipher(request);
                if (response != null && response.Length > 0 && response[0] == 1)
                {
                    q = MessageCode.LicenseResult.Blocked;
                    if (!r) HandleBlockedRequest(p);
                    return false;
                }
                else if (response == null || response.Length == 0)
                {
                    q = MessageCode.LicenseResult.Failed;
                    if (!r) HandleFailedRequest(p);
                    return false;
                }
                byte[] payload =
                    response;
                // Unlike the local path, the reply is not decrypted. It is checked as is and then
                // parsed with the same layout.
                if (LicenseKeyHolder.ValidateLicense(payload))
                {
                    MemoryStream stream =
                        new MemoryStream(payload);
		            BinaryReader reader = new BinaryReader(stream);
		            stream.Position = 0;
		            byte[] signature =
                        reader.ReadBytes(reader.ReadInt32());
    	            byte[] body =
                        reader.ReadBytes((Int32)(stream.Length - 4 -
                        signature.Length));
		            reader.Close();
		            if (body.Length > 0 && body[0] == 0)
		            {
                        if (MatchesAt(setMsg, body, 0, 1, 8))
                        {
                            byte[] hwId = new byte[16];
                            Array.Copy(body, 9, hwId, 0, 16);
                            Guid appId = new Guid(hwId);
                            Int32 days = BitConverter.ToInt32(body, 25);
                            Int32 configTimer = BitConverter.ToInt32(body, 29);
                            // With s set, existing remote sessions are refreshed before this one
                            // is registered.
                            if (s) RemoteLicense.RefreshAll();
                            RemoteLicense session = new RemoteLicense(setId,
                                setUniqueId, appId, days, o.ProxyUser, configTimer, p,
                                channel, factory);
                              // The session keeps the endpoint, a fresh binding with the same
                              // security mode, and the credentials alongside the open channel and
                              // factory.
                              session.endpointUrl = o.ProxyUser; session.binding = new NetTcpBinding(u); session.binding.MaxConnections = 4500;
                            session.credentials = v;
                            RemoteLicense.Register(session.instanceId,
                                session);
                            session.PingTimer = new System.Threading.Timer(new System.Threading.TimerCallback(session.Ping), null, configTimer * 1000, configTimer * 1000);
                            // t stays empty on every failure path and gets the instance id only on
                            // success.
                            t = session.instanceId;
                            return true;
                        }
                        else
                        {
                            q = MessageCode.LicenseResult.Failed;
                            if (!r) HandleFailedRequest(p);
                            return false;
                        }
		            }
                    else
                    {
                        q = MessageCode.LicenseResult.Blocked;
                        if (!r) HandleBlockedRequest(p);
                        return false;
                    }
                }
                q = MessageCode.LicenseResult.Failed;
                if (!r) HandleFailedRequest(p);
                return false;
            }
            catch (Exception)
            {
                q = MessageCode.LicenseResult.Failed;
                if (!r) HandleFailedRequest(p);
                return false;
            }
        }
        private static void OnRefreshDoWork(Object e, System.ComponentModel.DoWorkEventArgs n) => RefreshLicense(true);
        internal static void RefreshLicense(bool e)
        {
            // Runs once unless e forces it. A forced run never takes stored values and always
            // regenerates and saves.
            if (!initialized || e)
            {
                initialized = true;
                string path = "";
                bool loaded = false;
                LicenseData license = null;
                try
                {
                    path = GetLicensePath(false);
                    // Sources are read in this order, and each may fill or replace license.
                    ReadFromCurrentUser(ref license, null, path);
                    ScanForLicense(ref license, typeof(MessageCode.LicenseResult), path);
                    LoadFromCommonAppData(ref license, null, path);
                    if (!e && license != null &&
                        license.ProductName != null && license.ProductName.Length > 0)
                    {
                    // Stored ProductName holds three backslash-separated parts. Fewer parts throw
                    // inside the try, leave loaded false, and lead to regeneration.
                    Char[] separators = new Char[] { '\\' };
                        String[] parts = license.ProductName.Split(separators,
                            StringSplitOptions.RemoveEmptyEntries);
                        ProductId = parts[0].Trim();
                        ProductKey = parts[1].Trim();
                        MachineKey = parts[2].Trim();
                        // ProductEdition stores the contact as Base64 of UTF-16 text.
                        ContactInfo = System.Text.Encoding.Unicode.GetString(
                            System.Convert.FromBase64String(license.ProductEdition));
                        loaded = true;
                    }
                }
                catch { }



                // A matching expected version discards stored data, even when it parsed.
                if (GetExpectedVersion() == ActivationCode) loaded = false;
                if (!loaded)
                {
                    ProductId = BuildProductId(true, true, true, true, true, true, false);
                    ProductKey = BuildProductKey(true, true, true, true, true, true, false);
                    MachineKey = BuildMachineKey(true, true, true, true, true, true, false);

                    // Contact fallback order is override, then backup, then default. If all are
                    // empty, ContactInfo keeps its current value.
                    if (OverrideContact != null && OverrideContact.Length > 0) ContactInfo = OverrideContact;
                    else if (BackupContact != null && BackupContact.Length > 0) ContactInfo = BackupContact;
                    else if (DefaultContact != null && DefaultContact.Length > 0) ContactInfo = DefaultContact;
                    if (license == null) license =
                        new LicenseData();
                    license.ProductName = (ProductId +
                        CryptoHelpers.ResourceNames.GetString(1550) + ProductKey +
                        CryptoHelpers.ResourceNames.GetString(1550) + MachineKey);
                    license.ProductEdition = System.Convert.ToBase64String(
                        System.Text.Encoding.Unicode.GetBytes(ContactInfo));
                    SaveLicense(ref license, typeof(MessageCode.LicenseResult), false,
                        path);
                }
                Boolean lockTaken = false;
                try
                {
                    Monitor.Enter(sessionLock, ref lockTaken);
                    if (!e)
                    {
                        // The 500 ms refresh timer and the tick handler are set up at most once,
                        // only after a non-forced load of stored data, under sessionLock.
                        if (loaded && !isOffline)
                        {
                            isOffline = true;
                            RefreshTimer.Timer =
                                new System.Threading.Timer(new System.Threading.TimerCallback(
                            RefreshTimer.Tick), null, 500, 500);
                            AppEvents.LicenseEvents.LicenseTick +=
                                new AppEvents.LicenseEvents.LicenseTickHandler(OnLicenseTick);
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(sessionLock);
                    }
                }
            }
        }
        private static void OnLicenseTick()
        {
            if (!handlerDetached)
            {
                handlerDetached = true;
                try
                {
                    // A new delegate over the same static method compares equal, so this removes
                    // the handler added in RefreshLicense. handlerDetached limits this to the
                    // first tick.
                    AppEvents.LicenseEvents.LicenseTick -=
                        new AppEvents.LicenseEvents.LicenseTickHandler(OnLicenseTick);
                }
                catch { }
            }
        }
    }
}
