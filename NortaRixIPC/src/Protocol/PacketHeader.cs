namespace NortaRix.IPC.Protocol
{
    /// <summary>
    /// Leads every packet; Key picks the handler that AddHandler registered for it.
    /// </summary>
    public class PacketHeader
    {
        public string Key { get; set; }
    }
}
