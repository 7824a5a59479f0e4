namespace Lantedor.ITS.Common.TravelTimeEngine
{
    /// <summary>
    /// Node extension with identifiers, model, hardware id and battery warning threshold.
    /// </summary>
    public class NodeExt
    {
        public ExternalIdentifiers ExternalIdentifiers { get; set; }
        public string ShortName { get; set; }
        public NodeModel Model { get; set; } = NodeModel.generic; //wireless_node and wireless_node_Z
        public string HardwareId { get; set; } //specifies the MAC address of the radio
        public float BatteryWarnLevelVolts { get; set; }
    }
}
