/*
 * Write entries to a Windows event log with the service name prefixed to the message, the event
 * enum as event ID and the category enum as category; the error form appends the exception's text
 * on a new line.
 */
using System.Diagnostics;

namespace Brarenix.Bio.ServerService
{
	static class EventLogExtentions
	{
		public static void WriteMessageToEventLog(this EventLog eventLog, string ServiceName, string msg,
			EventLogEntryType entryType, ServerServiceEventCategory serviceEventCategory,
			ServerServiceEvent serviceEvent)
		{
			eventLog.WriteEntry($"{ServiceName} {msg}", entryType, (int)serviceEvent, (short)serviceEventCategory);
		}

		public static void WriteErrorToEventLog(this EventLog eventLog, string ServiceName, string msg,
			EventLogEntryType entryType, ServerServiceEventCategory serviceEventCategory, ServerServiceEvent serviceEvent,
			System.Exception ex)
		{
			eventLog.WriteEntry($"{ServiceName} {msg} {System.Environment.NewLine}{ex}", entryType, (int)serviceEvent, (short)serviceEventCategory);
		}
	}
}
