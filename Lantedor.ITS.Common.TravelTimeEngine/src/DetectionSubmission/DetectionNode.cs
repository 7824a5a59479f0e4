/*
 * Pairs a node id with the detection groups reported for it.
 */
using System.Collections.Generic;

namespace Lantedor.ITS.Common.TravelTimeEngine.DetectionSubmission
 {
  public class DetectionNode
  {
    public string id { get; set; }
    public List<DetectionGroup> detGrps { get; set; }
  }
}
