/*
 * Runs timed license checks and shuts the application down when one fails. HeartbeatSession and
 * RemoteLicense each send a request carrying a fresh random 8-byte nonce, one through a
 * PacketEncryptor and the other over a WCF ICipherService channel. Each moves its lastSeen time
 * forward only when the reply echoes that nonce. Once more than timeoutSeconds pass with no valid
 * reply, it records HeartbeatLost, stops its timer and runs the shared enforcement path, which can
 * show a message, disable the main window, arm a KillWatchdog timer and terminate the process with
 * exit code 1. AssemblyWatchdog and ExpiryMonitor add to a FailureCounter and enforce through the
 * same steps once its threshold rule is met, while RemoteLicense keeps every session in a static
 * dictionary guarded by Monitor.
 */
namespace App.Licensing {
    internal partial class LicenseKeyProvider : System.ComponentModel.LicenseProvider {
        internal partial class HeartbeatSession {
            /// <summary>
            /// Applies the policy flags in a fixed order. With UseTls set, it shows ProductUrl, and
            /// when AllowRoaming is also set it first arms the kill timer and disables the main
            /// window. Termination depends on AllowRoaming alone, so with UseTls off and
            /// AllowRoaming on, the process ends without any message.
            /// </summary>
            internal static void EnforceLicense(LicenseKeyProvider.LicenseKeyHolder settings) {
                if (settings.UseTls) {
                    // The text is read from settings before the window is disabled, so the message
                    // shown does not depend on anything the later steps change.
                    string message = settings.ProductUrl;
                    if (settings.AllowRoaming) {
                        if (LicenseKeyProvider.IsValidated) {
                            // This is a backup kill timer that only runs when IsValidated is true.
                            // It first fires after KillDelay and then every 30000 ms, and its
                            // Notify disposes the timer and calls TerminateProcess.
                            LicenseKeyProvider.KillWatchdog.Timer = new
                                System.Threading.Timer(new
                                System.Threading.TimerCallback(new LicenseKeyProvider.KillWatchdog().Notify),
                                null, LicenseKeyProvider.KillDelay, 30000);
                        }
                        // Any exception from disabling the window is swallowed, so the message and
                        // the termination below still run.
                        try {
                            LicenseKeyProvider.EnableWindow(System.Diagnostics.Process.GetCurrentProcess().
                                MainWindowHandle,
                                false);
                        }
                        catch {
                        }
                    }
                    LicenseKeyProvider.ShowMessage(message);
                }
                // This check is separate from the UseTls branch above. With AllowRoaming false,
                // enforcement at most shows a message and the process keeps running.
                if (settings.AllowRoaming) {
                    try {
                        // Ends the current process with exit code 1. A failure here is swallowed,
                        // which leaves the KillWatchdog timer, if armed, as the only remaining
                        // path to termination.
                        LicenseKeyProvider.TerminateProcess(LicenseKeyProvider.GetCurrentProcess(),
                            1);
                    }
                    catch {
                    }
                }
            }

            /// <summary>
            /// lastSeen starts at construction, so the first timeout window is measured from when
            /// the session is created, not from the first successful reply.
            /// </summary>
            public HeartbeatSession(ulong productId, byte[] payload, System.Guid sessionId, int timeoutSeconds, string key, int attempts,
                LicenseKeyProvider.LicenseKeyHolder policy) {
                this.productId = productId;
                this.payload = payload;
                this.sessionId = sessionId;
                this.timeoutSeconds = timeoutSeconds;
                this.key = key;
                this.attempts = attempts;
                this.policy = policy;
                lastSeen = System.DateTime.Now;
            }

            /// <summary>
            /// Change(-1, -1) (Timeout.Infinite) stops further callbacks before the timer is
            /// disposed, and errors from either call are ignored. Instance is cleared even when no
            /// timer exists.
            /// </summary>
            public void Stop() {
                if (CheckTimer != null) {
                    try {
                        CheckTimer.Change(-1, -1);
                        CheckTimer.Dispose();
                        CheckTimer = null;
                    }
                    catch {
                    }
                }
                Instance = null;
            }

            /// <summary>
            /// Timer callback that checks the timeout before sending anything, so only replies from
            /// earlier ticks count. Example: with timeoutSeconds 60 and lastSeen 61 s ago,
            /// enforcement runs and no request is built this tick.
            /// </summary>
            internal void CheckHeartbeat(object timerState) {
                if ((System.DateTime.Now - lastSeen).TotalSeconds > timeoutSeconds) {
                    // When the r1jQ9l6W03 flag on the object from qvAs7l76mA() is set, the result
                    // is only stored in AM0Q4bA8s4. Otherwise it is passed to acYt9YKZFf or
                    // J7gt0RjCiW, whichever matches the value A4Atk39T2k() returns. If that value
                    // is neither HDD nor ExternalAssembly, neither method is called.
                    if (AppEvents.LicenseEvents.qvAs7l76mA().r1jQ9l6W03) {
                        AppEvents.LicenseEvents.qvAs7l76mA().AM0Q4bA8s4 =
                            MessageCode.LicenseResult.HeartbeatLost;
                    } else {
                        if (AppEvents.LicenseEvents.qvAs7l76mA().A4Atk39T2k() ==
                            App.Storage.StorageLocation.HDD) {
                            AppEvents.LicenseEvents.qvAs7l76mA().
                                acYt9YKZFf(MessageCode.LicenseResult.HeartbeatLost);
                        }
                        if (AppEvents.LicenseEvents.qvAs7l76mA().
                            A4Atk39T2k() ==
                            App.Storage.StorageLocation.ExternalAssembly) {
                            AppEvents.LicenseEvents.qvAs7l76mA().
                                J7gt0RjCiW(
                                MessageCode.LicenseResult.HeartbeatLost);
                        }
                    }
                    // Stop runs before enforcement so the timer cannot fire a second time while
                    // enforcement is in progress. The return skips the request step for this tick.
                    Stop();
                    AppEvents.LicenseEvents.QFrs27aDuK();
                    LicenseKeyProvider.HeartbeatSession.EnforceLicense(policy);
                    return;
                }

                byte[] productBytes;
                System.Security.Cryptography.RandomNumberGenerator random;
                byte[] nonce;
                byte[] request;
                LicenseKeyProvider.PacketEncryptor encryptor;
                byte[] response;
                byte[] decrypted;
                System.Security.Cryptography.SymmetricAlgorithm symmetricAlgorithm;
                System.Security.Cryptography.ICryptoTransform transform;
                System.IO.MemoryStream memoryStream;
                System.Security.Cryptography.CryptoStream cryptoStream;
                try {
                    productBytes = System.BitConverter.GetBytes(productId);
                    random = System.Security.Cryptography.RandomNumberGenerator.Create();
                    nonce = new byte[8];
                    random.GetBytes(nonce);
                    // Request layout: byte 0 is the type (1 here), bytes 1–8 hold productId in
                    // machine byte order, bytes 9–16 the nonce, bytes 17–32 the session Guid and
                    // bytes 33 onward the payload. Example: a 10-byte payload gives
                    // (1+8)+8+(16+10) = 43 bytes.
                    request = new byte[(1 + 8) + 8 + (16 + payload.Length)];
                    request[0] = 1;
                    System.Array.Copy(productBytes, 0, request, 1, 8);
                    System.Array.Copy(nonce, 0, request, 9, 8);
                    System.Array.Copy(sessionId.ToByteArray(), 0, request, 17, 16);
                    System.Array.Copy(payload, 0, request, 33, payload.Length);
                    encryptor = new LicenseKeyProvider.PacketEncryptor(key);
                    // The array returned by the encryptor's MQfh5TO68F is treated as the reply to
                    // this request.
                    response = encryptor.MQfh5TO68F(request);
                    // A null reply or one shorter than 8 bytes is ignored. lastSeen then stays as
                    // it was, and the timeout keeps running.
                    if (response != null && response.Length >= 8) {
                        decrypted = new byte[0];
                        symmetricAlgorithm =
                            CryptoHelpers.ResourceNames.W5DSU4RWH();
                        // The reply is decrypted in CBC mode, with EncryptionKey as the key and
                        // ClientKey as the IV. FlushFinalBlock removes padding and throws on bad
                        // data, and the catch at the end of the method swallows that exception.
                        symmetricAlgorithm.Mode = System.Security.Cryptography.CipherMode.CBC;
                        transform = symmetricAlgorithm.CreateDecryptor(LicenseKeyProvider.
                                EncryptionKey,
                            LicenseKeyProvider.ClientKey);
                        memoryStream = new System.IO.MemoryStream();
                        cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, transform,
                            System.Security.Cryptography.CryptoStreamMode.Write);
                        cryptoStream.Write(response, 0, response.Length);
                        cryptoStream.FlushFinalBlock();
                        decrypted = memoryStream.ToArray();
                        memoryStream.Close();
                        cryptoStream.Close();
                        // Only a decrypted reply of exactly 8 bytes that MatchesAt finds equal to
                        // this tick's nonce from offset 0 refreshes lastSeen. A replayed older
                        // reply carries a different nonce and does not count.
                        if (decrypted != null &&
                            8 == decrypted.Length &&
                            LicenseKeyProvider.MatchesAt(decrypted, nonce, 0, 0, 8)) {
                            lastSeen = System.DateTime.Now;
                        }
                    }
                }
                catch {
                }
            }
        }

        /// <summary>
        /// A license session checked over a WCF ICipherService channel. Instances live in a static
        /// dictionary keyed by name, so callers can stop, ping or close one session or all of them.
        /// </summary>
        internal class RemoteLicense {
            /// <summary>
            /// The static constructor creates the shared dictionary once, before any static member
            /// is used.
            /// </summary>
            static RemoteLicense() {
                Sessions = new System.Collections.Generic.Dictionary<string,
                    LicenseKeyProvider.RemoteLicense>();
            }

            /// <summary>
            /// Keyed by session name. The dictionary is also the lock object for every bulk method
            /// here; Count and Register do not take the lock.
            /// </summary>
            private static System.Collections.Generic.Dictionary<string, LicenseKeyProvider.RemoteLicense>
                Sessions;

            /// <summary>
            /// Set from outside this class and stopped through StopTimer. Its callback is not set
            /// up in this class.
            /// </summary>
            internal System.Threading.Timer PingTimer;

            private ulong productId;

            private byte[] payload;

            private int timeoutSeconds;

            private string key;

            private System.DateTime lastSeen;

            private System.Guid sessionId;

            private int attempts;

            private ICipherService channel;

            private LicenseKeyProvider.LicenseKeyHolder policy;

            private System.ServiceModel.ChannelFactory<ICipherService>
                channelFactory;

            /// <summary>
            /// binding, credentials and endpointUrl are used only by Connect, which builds a
            /// replacement factory from them when the stored factory fails.
            /// </summary>
            internal System.ServiceModel.NetTcpBinding binding;

            internal System.Net.NetworkCredential credentials;

            internal string endpointUrl;

            /// <summary>
            /// A random Guid string created per instance and passed to yL2swFhsht when this session
            /// times out.
            /// </summary>
            internal string instanceId;

            /// <summary>
            /// Set while Connect runs. Ping returns early while it is set, so an overlapping tick
            /// does not start a second connection or send a request on a half-built channel.
            /// </summary>
            private bool connecting;

            private static void RaiseEnforcement(LicenseKeyProvider.LicenseKeyHolder settings) {
                LicenseKeyProvider.HeartbeatSession.EnforceLicense(settings);
            }

            /// <summary>
            /// Stops every session's timer but keeps each entry and its open channel. The sessions
            /// can still be pinged or closed afterwards.
            /// </summary>
            internal static void RefreshAll() {
                bool flag = default
                    (bool);
                System.Collections.Generic.Dictionary<string,
                    LicenseKeyProvider.RemoteLicense> lockObject = default(System.Collections.
                    Generic.Dictionary<string, LicenseKeyProvider.RemoteLicense>);
                try {
                    // Monitor.Enter sets flag only once the lock is held, so the finally block
                    // releases it only when it was actually taken, even if an exception occurs.
                    System.Threading.Monitor.Enter(lockObject = Sessions,
                        ref flag);
                    foreach (System.Collections.Generic.KeyValuePair
                        <string, LicenseKeyProvider.RemoteLicense> keyValuePair in Sessions) {
                        keyValuePair.Value.StopTimer();
                    }
                }
                finally {
                    if (flag) {
                        System.Threading.Monitor.Exit(lockObject);
                    }
                }
            }

            internal static void RefreshSession(string name) {
                bool flag = default
                    (bool);
                System.Collections.Generic.Dictionary<string,
                    LicenseKeyProvider.RemoteLicense> lockObject = default(System.Collections.
                    Generic.Dictionary<string, LicenseKeyProvider.RemoteLicense>);
                try {
                    System.Threading.Monitor.Enter(lockObject = Sessions,
                        ref flag);
                    if (Sessions.ContainsKey(name)) {
                        Sessions[name].StopTimer();
                    }
                }
                finally {
                    if (flag) {
                        System.Threading.Monitor.Exit(lockObject);
                    }
                }
            }

            /// <summary>
            /// Reads the count without the lock, so the value can be out of date while another
            /// thread is adding or removing sessions.
            /// </summary>
            internal static int Count() {
                return Sessions.Count;
            }

            /// <summary>
            /// Closes each session's channel and then empties the dictionary. Timers are not
            /// stopped here; StopTimer or RefreshAll does that.
            /// </summary>
            internal static void DisposeAll() {
                bool flag = default
                    (bool);
                System.Collections.Generic.Dictionary<string,
                    LicenseKeyProvider.RemoteLicense> lockObject = default(System.Collections.
                    Generic.Dictionary<string, LicenseKeyProvider.RemoteLicense>);
                try {
                    System.Threading.Monitor.Enter(lockObject = Sessions,
                        ref flag);
                    foreach (System.Collections.Generic.KeyValuePair
                        <string, LicenseKeyProvider.RemoteLicense> keyValuePair in Sessions) {
                        keyValuePair.Value.CloseChannel();
                    }
                    Sessions.Clear();
                }
                finally {
                    if (flag) {
                        System.Threading.Monitor.Exit(lockObject);
                    }
                }
            }

            /// <summary>
            /// An unknown name does nothing. For a known one, the channel is closed before the
            /// entry is removed, so no open channel is left without a session in the map.
            /// </summary>
            internal static void RemoveSession(string name) {
                bool flag = default
                    (bool);
                System.Collections.Generic.Dictionary<string,
                    LicenseKeyProvider.RemoteLicense> lockObject = default(System.Collections.
                    Generic.Dictionary<string, LicenseKeyProvider.RemoteLicense>);
                try {
                    System.Threading.Monitor.Enter(lockObject = Sessions,
                        ref flag);
                    if (Sessions.ContainsKey(name)) {
                        Sessions[name].CloseChannel();
                        Sessions.Remove(name);
                    }
                }
                finally {
                    if (flag) {
                        System.Threading.Monitor.Exit(lockObject);
                    }
                }
            }

            /// <summary>
            /// Only removes the entries. Their channels and timers are left as they are.
            /// </summary>
            internal static void ClearAll() {
                bool flag = default
                    (bool);
                System.Collections.Generic.Dictionary<string,
                    LicenseKeyProvider.RemoteLicense> lockObject = default(System.Collections.
                    Generic.Dictionary<string, LicenseKeyProvider.RemoteLicense>);
                try {
                    System.Threading.Monitor.Enter(lockObject = Sessions,
                        ref flag);
                    Sessions.Clear();
                }
                finally {
                    if (flag) {
                        System.Threading.Monitor.Exit(lockObject);
                    }
                }
            }

            /// <summary>
            /// Takes no lock. Dictionary.Add throws ArgumentException when the name is already
            /// registered.
            /// </summary>
            internal static void Register(string name, LicenseKeyProvider.RemoteLicense session) {
                Sessions.Add(name, session);
            }

            /// <summary>
            /// A fresh instanceId is generated per instance, and lastSeen starts now, so the
            /// timeout window begins at construction.
            /// </summary>
            public RemoteLicense(ulong productId, byte[] payload, System.Guid sessionId, int timeoutSeconds, string key, int attempts,
                LicenseKeyProvider.LicenseKeyHolder policy,
                ICipherService channel,
                System.ServiceModel.ChannelFactory<ICipherService> channelFactory) {
                instanceId = System.Guid.NewGuid().ToString();
                this.productId = productId;
                this.payload = payload;
                this.sessionId = sessionId;
                this.timeoutSeconds = timeoutSeconds;
                this.key = key;
                this.attempts = attempts;
                this.policy = policy;
                this.channel = channel;
                lastSeen = System.DateTime.Now;
                this.channelFactory = channelFactory;
            }

            /// <summary>
            /// Same stop pattern as HeartbeatSession.Stop, but the static registry is left
            /// untouched.
            /// </summary>
            public void StopTimer() {
                if (PingTimer != null) {
                    try {
                        PingTimer.Change(-1, -1);
                        PingTimer.Dispose();
                        PingTimer = null;
                    }
                    catch {
                    }
                }
            }

            /// <summary>
            /// A channel that is not faulted is closed gracefully, and a faulted one is aborted,
            /// because Close on a faulted channel throws. If Close fails anyway, the inner catch
            /// aborts. Both finally blocks null the field, so every path ends with channel == null.
            /// </summary>
            internal void CloseChannel() {
                System.ServiceModel.Channels.IChannel iChannel = default
                    (System.ServiceModel.Channels.IChannel);
                try {
                    try {
                        try {
                            if (channel != null) {
                                iChannel = (System.ServiceModel.Channels.IChannel) channel;
                                if (System.ServiceModel.CommunicationState.Faulted !=
                                    iChannel.State) {
                                    ((System.ServiceModel.ICommunicationObject) iChannel).Close();
                                } else {
                                    iChannel.Abort();
                                }
                            }
                        }
                        catch {
                            if (iChannel != null) {
                                iChannel.Abort();
                            }
                        }
                    }
                    finally {
                        channel = null;
                    }
                }
                catch {
                }
                finally {
                    channel = null;
                }
            }

            /// <summary>
            /// First tries the stored factory. If that throws (including when channelFactory is
            /// null), it builds a new factory from binding and endpointUrl, attaches Windows
            /// credentials when present, and keeps it for later calls. If both attempts fail,
            /// channel keeps its previous value.
            /// </summary>
            internal void Connect() {
                connecting = true;
                try {
                    channel = channelFactory.CreateChannel();
                }
                catch {
                    try {
                        System.ServiceModel.ChannelFactory<ICipherService> serverCF =
                            new System.ServiceModel.ChannelFactory<ICipherService>(binding,
                                new System.ServiceModel.EndpointAddress(new
                                    System.Uri(endpointUrl),
                                    new System.ServiceModel.Channels.AddressHeader[0]));
                        if (credentials != null) {
                            serverCF.Credentials.Windows.ClientCredential = credentials;
                        }
                        channelFactory = serverCF;
                        channel = channelFactory.CreateChannel();
                    }
                    catch {
                    }
                }
                // Both attempts swallow their exceptions, so this line is reached on every path
                // and the flag is always cleared.
                connecting = false;
            }

            /// <summary>
            /// Pings every registered session while holding the dictionary lock. Any other registry
            /// call waits until all the network round trips have finished.
            /// </summary>
            internal static void PingAll(object force) {
                bool flag = default
                    (bool);
                System.Collections.Generic.Dictionary<string,
                    LicenseKeyProvider.RemoteLicense> lockObject = default(System.Collections.
                    Generic.Dictionary<string, LicenseKeyProvider.RemoteLicense>);
                try {
                    System.Threading.Monitor.Enter(lockObject = Sessions,
                        ref flag);
                    foreach (System.Collections.Generic.KeyValuePair
                        <string, LicenseKeyProvider.RemoteLicense> keyValuePair in Sessions) {
                        keyValuePair.Value.Ping(force);
                    }
                }
                finally {
                    if (flag) {
                        System.Threading.Monitor.Exit(lockObject);
                    }
                }
            }

            /// <summary>
            /// An unknown name is ignored, and the ping runs under the registry lock.
            /// </summary>
            internal static void PingSession(object force, string name) {
                bool flag = default
                    (bool);
                System.Collections.Generic.Dictionary<string,
                    LicenseKeyProvider.RemoteLicense> lockObject = default(System.Collections.
                    Generic.Dictionary<string, LicenseKeyProvider.RemoteLicense>);
                try {
                    System.Threading.Monitor.Enter(lockObject = Sessions,
                        ref flag);
                    if (Sessions.ContainsKey(name)) {
                        Sessions[name].Ping(force);
                    }
                }
                finally {
                    if (flag) {
                        System.Threading.Monitor.Exit(lockObject);
                    }
                }
            }

            /// <summary>
            /// Opens the channel lazily, sends one request and then applies the timeout rule. A
            /// boxed true in force sends type 2; false, null or any non-bool sends type 1.
            /// </summary>
            internal void Ping(object force) {
                if (connecting) {
                    return;
                }
                // When Connect fails, channel stays null. The request is skipped, but the timeout
                // check below still runs, so an unreachable server still leads to enforcement.
                if (channel == null) {
                    Connect();
                }
                if (channel != null) {
                    try {
                        byte[] productBytes = System.BitConverter.GetBytes(productId);
                        System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create();
                        byte[] nonce = new byte[8];
                        random.GetBytes(nonce);
                        // Same 33-byte header plus payload layout as in
                        // HeartbeatSession.CheckHeartbeat. Only the type byte can differ.
                        byte[] request = new byte[(1 + 8) + 8 + (16 + payload.Length)];
                        if (force is bool && (bool) force) {
                            request[0] = 2;
                        } else {
                            request[0] = 1;
                        }
                        System.Array.Copy(productBytes, 0, request, 1, 8);
                        System.Array.Copy(nonce, 0, request, 9, 8);
                        System.Array.Copy(sessionId.ToByteArray(), 0, request, 17, 16);
                        System.Array.Copy(payload, 0, request, 33, payload.Length);
                        byte[] response = channel.ExecuteCipher(request);
                        if (response != null && response.Length >= 8) {
                            byte[] signed = response;
                            // The reply must first pass ValidateLicense. It is then read as an
                            // Int32 signature length, the signature bytes, and the body as
                            // everything left over.
                            if (LicenseKeyProvider.LicenseKeyHolder.ValidateLicense(signed)) {
                                System.IO.MemoryStream input = new System.IO.MemoryStream(signed);
                                System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(input);
                                input.Position = 0L;
                                byte[] signature = binaryReader.ReadBytes(binaryReader.ReadInt32());
                                // Body length is the total minus 4 for the length prefix minus the
                                // signature. Example: a 200-byte reply with a 128-byte signature
                                // leaves 68 bytes of body.
                                byte[] body = binaryReader.ReadBytes((int) (input.Length - 4L - signature.Length));
                                binaryReader.Close();
                                // The body must begin with this tick's 8-byte nonce, followed at
                                // offset 8 by the 16 bytes of sessionId. Only then is the reply
                                // accepted as this session's answer.
                                if (LicenseKeyProvider.MatchesAt(nonce, body, 0, 0, 8) && LicenseKeyProvider.MatchesAt(sessionId.ToByteArray(), body, 0, 8, 16)) {
                                    lastSeen = System.DateTime.Now;
                                }
                            }
                        }
                    }
                    catch {
                        try {
                            CloseChannel();
                        }
                        catch {
                        }
                        try {
                            Connect();
                        }
                        catch {
                        }
                    }
                }
                // Unlike HeartbeatSession, the timeout is checked after the ping, so a valid reply
                // in this tick prevents enforcement.
                if ((System.DateTime.Now - lastSeen).TotalSeconds > timeoutSeconds) {
                    if (AppEvents.LicenseEvents.qvAs7l76mA().r1jQ9l6W03) {
                        AppEvents.LicenseEvents.qvAs7l76mA().AM0Q4bA8s4
                            = MessageCode.LicenseResult.HeartbeatLost;
                    } else {
                        if (AppEvents.LicenseEvents.qvAs7l76mA().A4Atk39T2k() == App.Storage.StorageLocation.HDD) {
                            AppEvents.LicenseEvents.qvAs7l76mA().acYt9YKZFf(MessageCode.LicenseResult.HeartbeatLost);
                        }
                        if (AppEvents.LicenseEvents.qvAs7l76mA().A4Atk39T2k() == App.Storage.StorageLocation.ExternalAssembly) {
                            AppEvents.LicenseEvents.qvAs7l76mA().J7gt0RjCiW(MessageCode.LicenseResult.HeartbeatLost);
                        }
                    }
                    // Only the timer is stopped. The entry stays in Sessions with its channel
                    // until RemoveSession, DisposeAll or ClearAll is called.
                    StopTimer();
                    AppEvents.LicenseEvents.yL2swFhsht(instanceId);
                    AppEvents.LicenseEvents.QFrs27aDuK();
                    LicenseKeyProvider.RemoteLicense.RaiseEnforcement(policy);
                }
            }
        }

        /// <summary>
        /// Decides when enforcement starts. With EnableHeartbeat set, Failures must reach
        /// Threshold; without it, a single failure is enough.
        /// </summary>
        private class FailureCounter {
            internal int Threshold;

            internal int Failures;
        }

        /// <summary>
        /// A one-shot check. Its first tick counts a failure and, if the counter's rule allows,
        /// runs the same steps as the other monitors.
        /// </summary>
        private class AssemblyWatchdog {
            internal static LicenseKeyProvider.AssemblyWatchdog Instance;

            internal System.Threading.Timer checkTimer;

            internal LicenseKeyProvider.FailureCounter counter;

            private bool counted;

            private LicenseKeyProvider.LicenseKeyHolder settings;

            private System.Reflection.Assembly assembly;

            /// <summary>
            /// counter and checkTimer are set by the caller. counter must be assigned before the
            /// timer fires, because the callback increments it.
            /// </summary>
            public AssemblyWatchdog(LicenseKeyProvider.LicenseKeyHolder settings,
                System.Reflection.Assembly assembly) {
                this.assembly = assembly;
                this.settings = settings;
            }

            /// <summary>
            /// Unlike the other Stop methods, the timer is disposed without first being changed to
            /// infinite. Instance is cleared either way.
            /// </summary>
            public void Stop() {
                if (checkTimer != null) {
                    checkTimer.Dispose();
                }
                Instance = null;
            }

            /// <summary>
            /// The timer is disposed first, so this callback acts at most once. The counted flag
            /// keeps each instance from adding more than one failure.
            /// </summary>
            internal void CheckAssembly(object timerState) {
                try {
                    checkTimer.Dispose();
                }
                catch {
                }
                if (!counted) {
                    counter.Failures++;
                    counted = true;
                }
                try {
                    // && binds tighter than ||. Example: with EnableHeartbeat true and Threshold
                    // 3, the third counted failure triggers enforcement; with EnableHeartbeat
                    // false, the first one does.
                    if (settings.EnableHeartbeat && counter.Threshold <= counter.Failures ||
                        !settings.EnableHeartbeat && counter.Failures > 0) {
                        // Trial settings record TrialExpired and all others Expired, through
                        // CFJtMX86gY.
                        if (settings != null && settings.IsTrial) {
                            AppEvents.LicenseEvents.qvAs7l76mA().
                                CFJtMX86gY(MessageCode.LicenseResult.TrialExpired);
                        } else {
                            AppEvents.LicenseEvents.qvAs7l76mA().
                                CFJtMX86gY(
                                    MessageCode.LicenseResult.Expired);
                        }
                        // The value returned by OwbtnyxYTR() is passed on to whichever handler
                        // matches the current storage location.
                        if (AppEvents.LicenseEvents.qvAs7l76mA().
                                A4Atk39T2k() ==
                            App.Storage.StorageLocation.HDD) {
                            AppEvents.LicenseEvents.qvAs7l76mA().
                                acYt9YKZFf(
                                    AppEvents.LicenseEvents.qvAs7l76mA().
                                        OwbtnyxYTR());
                        }
                        if (AppEvents.LicenseEvents.qvAs7l76mA().
                                A4Atk39T2k() ==
                            App.Storage.StorageLocation.ExternalAssembly) {
                            AppEvents.LicenseEvents.qvAs7l76mA().
                                J7gt0RjCiW(
                                    AppEvents.LicenseEvents.qvAs7l76mA().
                                        OwbtnyxYTR());
                        }
                        // Same message, window and kill-timer sequence as
                        // HeartbeatSession.EnforceLicense, but gated by TrackUsage and showing
                        // DeactivateUrl.
                        if (settings.TrackUsage) {
                            if (settings.AllowRoaming) {
                                if (LicenseKeyProvider.IsValidated) {
                                    LicenseKeyProvider.KillWatchdog.Timer = new
                                        System.Threading.Timer(new
                                        System.Threading.TimerCallback(new LicenseKeyProvider.KillWatchdog(
                                        ).Notify),
                                        null, LicenseKeyProvider.KillDelay, 30000);
                                }
                                try {
                                    LicenseKeyProvider.EnableWindow(System.Diagnostics.Process.GetCurrentProcess().
                                            MainWindowHandle,
                                        false);
                                }
                                catch {
                                }
                            }
                            string message = settings.DeactivateUrl;
                            LicenseKeyProvider.ShowMessage(message);
                        }
                        // As in EnforceLicense, termination depends on AllowRoaming alone and runs
                        // even when no message was shown.
                        if (settings.AllowRoaming) {
                            try {
                                LicenseKeyProvider.TerminateProcess(
                                    LicenseKeyProvider.GetCurrentProcess(),
                                    1);
                            }
                            catch {
                            }
                        }
                    }
                }
                catch {
                }
            }
        }

        /// <summary>
        /// Holds the single static kill timer. Arming it again replaces the static reference
        /// without disposing the earlier timer.
        /// </summary>
        private class KillWatchdog {
            internal static System.Threading.Timer Timer;

            /// <summary>
            /// Disposes the timer before terminating, so even if TerminateProcess fails, this
            /// callback does not fire again.
            /// </summary>
            internal void Notify(object timerState) {
                Timer.Dispose();
                try {
                    LicenseKeyProvider.TerminateProcess(LicenseKeyProvider.GetCurrentProcess(), 1);
                }
                catch {
                }
            }
        }

        /// <summary>
        /// Keeps a saved license date moving forward while the application runs, and enforces once
        /// that date reaches settings.NextCheck.
        /// </summary>
        private class ExpiryMonitor {
            internal static LicenseKeyProvider.ExpiryMonitor Instance;

            internal System.Threading.Timer checkTimer;

            internal LicenseKeyProvider.FailureCounter counter;

            private bool counted;

            private LicenseKeyProvider.LicenseKeyHolder settings;

            private LicenseKeyProvider.LicenseData state;

            private System.Type stateType;

            private byte[] key;

            private byte[] iv;

            /// <summary>
            /// The key and iv passed in are kept as given. The empty arrays set just before are
            /// replaced at once.
            /// </summary>
            public ExpiryMonitor(LicenseKeyProvider.LicenseKeyHolder settings,
                LicenseKeyProvider.LicenseData state, System.
                Type stateType,
                byte[] key, byte[] iv) {
                this.key = new byte[0];
                this.iv = new byte[0];
                this.settings = settings;
                this.state = state;
                this.stateType = stateType;
                this.key = key;
                this.iv = iv;
            }

            /// <summary>
            /// Disposes the check timer if there is one, and clears the static Instance either way.
            /// </summary>
            public void Stop() {
                if (checkTimer != null) {
                    checkTimer.Dispose();
                }
                Instance = null;
            }

            /// <summary>
            /// The whole check runs while holding LicenseKeyProvider.SyncRoot, so it never overlaps
            /// with other code that locks the same object.
            /// </summary>
            internal void CheckExpiry(object timerState) {
                string value;
                bool flag = default
                    (bool);
                object lockObject = default(object);
                try {
                    System.Threading.Monitor.Enter(lockObject =
                        LicenseKeyProvider.SyncRoot, ref flag);
                    // IssueDate only moves forward. Example: with a stored 10:00 and a clock
                    // reading 09:00, nothing is saved, and the check below still uses 10:00.
                    if (System.DateTime.Compare(System.DateTime.Now, state.IssueDate) >= 0) {
                        state.IssueDate = System.DateTime.Now;
                        // The advanced date is written back through SaveLicense immediately, using
                        // the stored type and the key material.
                        LicenseKeyProvider.SaveLicense(ref state, stateType,
                            true, null);
                    }
                    // Once the stored date reaches NextCheck, one failure is counted per instance,
                    // and the counter rule decides whether to enforce.
                    if (state.IssueDate >= settings.NextCheck) {
                        if (!counted) {
                            counter.Failures++;
                            counted = true;
                        }
                        if (settings.EnableHeartbeat && counter.Threshold <= counter.Failures ||
                            !settings.EnableHeartbeat && counter.Failures > 0) {
                            try {
                                if (settings != null && settings.IsTrial) {
                                    AppEvents.LicenseEvents.qvAs7l76mA().
                                        CFJtMX86gY(MessageCode.LicenseResult.TrialExpired);
                                } else {
                                    AppEvents.LicenseEvents.qvAs7l76mA().
                                        CFJtMX86gY(
                                            MessageCode.LicenseResult.Expired);
                                }
                                if (AppEvents.LicenseEvents.qvAs7l76mA().
                                        A4Atk39T2k() ==
                                    App.Storage.StorageLocation.HDD) {
                                    AppEvents.LicenseEvents.qvAs7l76mA().
                                        acYt9YKZFf(
                                        AppEvents.LicenseEvents.qvAs7l76mA().
                                            OwbtnyxYTR());
                                }
                                if (AppEvents.LicenseEvents.qvAs7l76mA().
                                        A4Atk39T2k() ==
                                    App.Storage.StorageLocation.
                                        ExternalAssembly) {
                                    AppEvents.LicenseEvents.qvAs7l76mA().
                                        J7gt0RjCiW(
                                        AppEvents.LicenseEvents.qvAs7l76mA().
                                            OwbtnyxYTR());
                                }
                                // The timer is disposed before any message is shown, so no further
                                // expiry ticks run once enforcement has begun.
                                checkTimer.Dispose();
                                // The ContactEmail text has two placeholders replaced:
                                // LookupTable.HashKey with NextCheck and LookupEntry20 with the
                                // current time, both in the current culture's format.
                                if (settings.AllowReactivate) {
                                    value = settings.ContactEmail;
                                    value = value.Replace(LicenseKeyProvider.
                                            LookupTable.HashKey,
                                        settings.NextCheck.ToString());
                                    value = value.Replace(LicenseKeyProvider.
                                            LookupTable.LookupEntry20,
                                        System.DateTime.Now.ToString());
                                    if (settings.AllowRoaming) {
                                        if (LicenseKeyProvider.IsValidated) {
                                            LicenseKeyProvider.KillWatchdog.Timer = new
                                                System.Threading.Timer(new
                                                System.Threading.TimerCallback(new
                                                    LicenseKeyProvider.KillWatchdog().Notify),
                                                null, LicenseKeyProvider.KillDelay, 30000);
                                        }
                                        try {
                                            LicenseKeyProvider.EnableWindow(
                                                System.Diagnostics.Process.GetCurrentProcess().
                                                    MainWindowHandle, false);
                                        }
                                        catch {
                                        }
                                    }
                                    LicenseKeyProvider.ShowMessage(value);
                                }
                                // Terminates when AllowRoaming is set. The return still runs the
                                // finally block, so SyncRoot is released even on this path.
                                if (settings.AllowRoaming) {
                                    try {
                                        LicenseKeyProvider.TerminateProcess(LicenseKeyProvider.GetCurrentProcess(), 1);
                                    }
                                    catch {
                                    }
                                    return;
                                }
                            }
                            catch {
                            }
                        }
                    }
                }
                finally {
                    // Releases SyncRoot only when Enter actually acquired it, as recorded in flag.
                    if (flag) {
                        System.Threading.Monitor.Exit(lockObject);
                    }
                }
            }
        }
    }
}
