namespace Brarenix.Bio.Data
{
    /// <summary>
    /// The SDK family a terminal is driven through; each factory gives its service by family.
    /// </summary>
    public enum TerminalFamily
    {
        SDK8000,
        SDK9000,
        HIKVISION,
        IDEMIA
    }

    /// <summary>
    /// Terminal models; snapshots and firmware files are kept in a folder named after the model.
    /// </summary>
    public enum ModelType
    {
        UNSUPPORTED,
        BIO8000,
        BIO9000,
        HIKVISION,
        IDEMIA
    }
}

namespace Brarenix.Bio.Data.Enums
{
    public enum TerminalStatus
    {
        Unknown,
        Online,
        Offline
    }

    /// <summary>
    /// The WCF call names the events Add, Edit and Delete; the DB client names them Insert and Update.
    /// </summary>
    public enum TerminalManagerEvent
    {
        Add,
        Edit,
        Delete,
        Insert = Add,
        Update = Edit
    }
}
