namespace DMSComms
{
    /// <summary>
    /// Where a sign is reached; protocol-specific settings live in the derived configurations.
    /// </summary>
    public class DmsCommsConfig
    {
        public string IpAddress { get; set; } = "";
        public int Port { get; set; }
    }
}
