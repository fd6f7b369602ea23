/*
 * Formats each line with a timestamp, kind, optional CRITICAL mark, thread name (or managed thread
 * ID when unnamed) and, inside a tracking scope, the tracking id in braces. One lock serialises
 * the console write and the file append, so lines from different threads do not interleave.
 * SetTrackingId keeps the id in an AsyncLocal, so it follows the logical call flow across awaits.
 * Disposing the returned scope restores the id set before it, so scopes nest.
 */
using System;
using System.IO;
using System.Threading;

namespace Brarenix.Musketeer.Shared.RILShared
{
    /// <summary>
    /// Debug and error lines go to the console and to Logs\&lt;process&gt;.log beside the program.
    /// A critical line is marked as such; a tracking id, while set, tags the thread's lines.
    /// </summary>
    public static class RILCommonDebug
    {
        private static readonly object fileLock = new object();

        private static readonly AsyncLocal<string> trackingId = new AsyncLocal<string>();

        /// <summary>
        /// Computed once, when the class is first used.
        /// </summary>
        public static string LogFile { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".log");

        public static void DBG(string msg, bool critical = false)
        {
            Write("DBG", msg, critical);
        }

        public static void ErrorLog(Exception ex, bool critical = false)
        {
            Write("ERR", ex?.ToString(), critical);
        }

        public static IDisposable SetTrackingId(string id = null)
        {
            var previous = trackingId.Value;
            // A null id gets a fresh GUID in N format: 32 hex digits with no hyphens.
            trackingId.Value = id ?? Guid.NewGuid().ToString("N");
            return new TrackingScope(previous);
        }

        private static void Write(string kind, string msg, bool critical)
        {
            // Example shape: "<date> <time>.fff ERR CRITICAL [Worker] {id} text". With no tracking
            // id, the braces part is left out entirely.
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {kind}{(critical ? " CRITICAL" : "")} [{Thread.CurrentThread.Name ?? Thread.CurrentThread.ManagedThreadId.ToString()}]{(trackingId.Value == null ? "" : " {" + trackingId.Value + "}")} {msg}";
            lock (fileLock)
            {
                Console.WriteLine(line);
                try
                {
                    // The Logs folder is created on demand at every write. Only IO and access
                    // errors are swallowed, so the console line is still written and the caller
                    // never sees those two failures.
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        private sealed class TrackingScope : IDisposable
        {
            private readonly string previous;

            public TrackingScope(string previous)
            {
                this.previous = previous;
            }

            public void Dispose()
            {
                trackingId.Value = previous;
            }
        }
    }
}
