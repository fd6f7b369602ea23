using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
    /// <summary>
    /// An event as the panels and the Bio server report it to the data service.
    /// </summary>
    public class EventPanelInfo
    {
        public byte iEventType { get; set; }
        public int iEventSubType { get; set; }
        public byte iEventSource { get; set; }
        public string tDesc { get; set; }
        public string tFullName { get; set; }
        public DateTime dtEventUpload { get; set; }
        public DateTime dtEventReal { get; set; }
        public int IdReader { get; set; }
        public int IdTerminal { get; set; }
    }

    public enum EventTypeInfo : byte
    {
        EVENT_TYPE_OPERATOR_2000 = 200
    }

    public enum EventSourceInfo : byte
    {
        EVENT_SOURCE_BIO = 5
    }

    /// <summary>
    /// The bio part of the server's licence.
    /// </summary>
    public class LicenseInfo
    {
        public int BioTerminals { get; set; }
        public bool BioThirdPartyHikvision { get; set; }
        public bool BioThirdPartyIdemia { get; set; }
    }
}
