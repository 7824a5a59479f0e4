namespace DMSComms
{
    /// <summary>
    /// The protocol a sign is driven with.
    /// </summary>
    public enum DmsCommsProtocol
    {
        Ntcip,
        Michat
    }
}
