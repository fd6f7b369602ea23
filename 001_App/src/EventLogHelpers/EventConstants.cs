namespace EventLogHelpers
{
    internal static class EventConstants
    {
        /// <summary>
        /// Each category takes a block of 100 event ids.
        /// </summary>
        internal enum EventCategory : short
        {
            Service = 100,
            Server = 200,
            ServiceStop = 300
        }
    }

    /// <summary>
    /// Ids are the category base plus an offset.
    /// </summary>
    internal enum EventId
    {
        Default = (int)EventConstants.EventCategory.Service + 0,
        Server = (int)EventConstants.EventCategory.Server + 0,
        ServerError = (int)EventConstants.EventCategory.Server + 1,
        ServiceStop = (int)EventConstants.EventCategory.ServiceStop + 0,
        ServiceStopError = (int)EventConstants.EventCategory.ServiceStop + 1
    }
}
