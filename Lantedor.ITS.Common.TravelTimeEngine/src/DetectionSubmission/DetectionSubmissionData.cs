/*
 * Top-level payload: when it was sent, and the reporting nodes.
 */
using System.Collections.Generic;

namespace Lantedor.ITS.Common.TravelTimeEngine.DetectionSubmission
 {
  public class DetectionSubmissionData
  {
    public string sent { get; set; }
    public List<DetectionNode> nodes { get; set; }
  }
}
