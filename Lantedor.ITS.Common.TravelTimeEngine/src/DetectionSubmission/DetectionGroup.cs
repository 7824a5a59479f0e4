/*
 * Groups detections that share one vehicle type, base time and per-node sequence number; VehType
 * is a fixed set of named instances whose Value string fills the group's type.
 */
using System.Collections.Generic;

namespace Lantedor.ITS.Common.TravelTimeEngine.DetectionSubmission
 {
  public class DetectionGroup
  {
    public string type { get; set; }
    public string baseTime { get; set; }
    public int seq { get; set; }
    public List<Detection> dets { get; set; }
  }

  public class VehType
  {
    /// <summary>
    /// Private, so the static fields below are the only instances that can exist.
    /// </summary>
    VehType(string name) {
      Value = name;
    }

    public string Value {get;}

    public static VehType General = new VehType("general");
    public static VehType Car = new VehType("car");
    public static VehType Truck = new VehType("truck");
    public static VehType Bus = new VehType("bus");
    public static VehType Motorcycle = new VehType("motorcycle");
    public static VehType Hov = new VehType("hov");
    public static VehType Ezpass = new VehType("ezpass");
    public static VehType Nexus = new VehType("nexus");
    public static VehType Fast = new VehType("fast");
  }
}
