using System.Diagnostics;
using System;

using Brarenix.Musketeer.Shared.RILShared;

namespace EventLogHelpers
{
    /// <summary>
    /// Extension helpers on EventLog that prefix each entry with its source and pass the id and
    /// category through as the integer types WriteEntry expects.
    /// </summary>
    internal static class EventLogExtensions
    {
        /// <summary>
        /// Writes an information entry to the event log for a specified event source,
        /// with customizable event category and event id.
        /// </summary>
        /// <param name="source">The event source in the event log</param>
        /// <param name="message">The message text for the entry</param>
        /// <param name="entryType">The event type e.g. information, warning or error.</param>
        /// <param name="category">The event category value.</param>
        /// <param name="id">The event id value.</param>
        public static void WriteInfo(this EventLog eventLog, string source, string message, EventLogEntryType entryType, EventConstants.EventCategory category, EventId id)
        {
            // The category is narrowed to short because WriteEntry takes a short category; enum
            // values outside that range would wrap.
            eventLog.WriteEntry(source + ASCIIConstants.COLON + message, entryType, (int)id, (short)category);
        }

        /// <summary>
        /// Writes a general entry to the event log for a specified event source, with customizable
        /// event type, event category and event id, followed by the exception text.
        /// </summary>
        /// <param name="source">The event source in the event log</param>
        /// <param name="message">The message text for the entry</param>
        /// <param name="ex">The exception text</param>
        /// <param name="entryType">The event type e.g. information, warning or error.</param>
        /// <param name="category">The event category value.</param>
        /// <param name="id">The event id value.</param>
        public static void WriteError(this EventLog eventLog, string source, string message, EventLogEntryType entryType, EventConstants.EventCategory category, EventId id, Exception ex)
        {
            // The format string receives four arguments: source, message, a newline and the
            // exception, so its placeholders must stay within indices 0 to 3.
            eventLog.WriteEntry(string.Format(ASCIIConstants.DefaultServiceError, source, message, Environment.NewLine, ex), entryType, (int)id, (short)category);
        }
    }
}
