/*
 * Holds one vehicle detection: its id, a speed that stays -1 until set, a time that always reads
 * 0, and key/value extras.
 */
using System.Collections.Generic;

namespace Lantedor.ITS.Common.TravelTimeEngine.DetectionSubmission
 {
  public class Detection
  {
    public string id { get; set; }
    public int time { get { return 0; } }
    public float speedMPH { get; set; } = -1;
    public List<DetectionExtraData> extData { get; set; } = new List<DetectionExtraData>();
  }

  public class DetectionExtraData
  {
    public string key { get; set; }
    public string val { get; set; }
  }
}
