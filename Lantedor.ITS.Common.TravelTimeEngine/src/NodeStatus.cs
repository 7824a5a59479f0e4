using System.Collections.Generic;

namespace Lantedor.ITS.Common.TravelTimeEngine
{
    // GET http://<server-url>/<username>/<password>/NodeStatus
        public class NodeStatus
        {
            /// <summary>
            /// Status of one node; Node.SetStatus accepts it only when NodeId matches.
            /// </summary>
            public string NodeId { get; set; }
            public bool IsFailed { get; set; }  // has no time to filter
            public long LastDataReceivedTime { get; set; } //in milliseconds since the epoch
            public float LastBatteryLevel { get; set; }
            public int LastClockOffsetSecs { get; set; }
        }
 
  

    /// <summary>
    /// Wrapper so statuses sit under an "ExtNodeStatus" key.
    /// </summary>
    internal class NodeStatusList
    {
        public List<NodeStatus> ExtNodeStatus { get; set; }
    }
}
