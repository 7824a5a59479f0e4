/*
 * Assembles a submission payload with exactly one node, one group and one detection, timestamps
 * formatted to the millisecond, and optional source and read ids added as extras.
 */
using System;
using System.Collections.Generic;

namespace Lantedor.ITS.Common.TravelTimeEngine.DetectionSubmission
{
  public class DetectionSubmissionBuilder
  {
    private const string TimeFormat = @"yyyy-MM-dd HH:mm:ss.fff";

    /// <summary>
    /// Passes Guid.Empty for both extra ids, so the detection gets no extData entries.
    /// </summary>
    public static DetectionSubmissionData BuildSubmission(Guid nodeGuid, DateTime creationTime, int sequence, VehType vehType, string vehId, float speedMph) {
      return BuildSubmission(nodeGuid.ToString(), creationTime, sequence, vehType, vehId, speedMph, Guid.Empty, Guid.Empty);
    }

    public static DetectionSubmissionData BuildSubmission(string nodeId, DateTime creationTime, int sequence, VehType vehType, string vehId, float speedMph, Guid sourceId, Guid readId) {
      // sent always takes the current UTC time, while baseTime formats creationTime exactly as
      // given, with no conversion of its kind.
      var submission = new DetectionSubmissionData {
        sent = DateTime.UtcNow.ToString(TimeFormat),
        nodes = new List<DetectionNode>
        {
          new DetectionNode
          {
            id = nodeId,
            detGrps = new List<DetectionGroup>
            {
              new DetectionGroup
              {
                baseTime = creationTime.ToString(TimeFormat),
                type = vehType.Value,
                seq = sequence,
                dets = new List<Detection>{
                  new Detection{
                    id = vehId,
                    speedMPH = speedMph
                  }
                }
              }
            }
          }
        }
      };

      // optional extra data
      if (sourceId != Guid.Empty) {
        // Extras are added only for non-empty ids; when both are set, sourceId comes before readId
        // in extData.
        var sourceData = new DetectionExtraData {
            key = "sourceId",
            val = sourceId.ToString(),
          };
        // Index 0 is valid at every level because the initializer above built exactly one element
        // at each.
        submission.nodes[0].detGrps[0].dets[0].extData.Add(sourceData);
      }

      if (readId != Guid.Empty) {
        var readData = new DetectionExtraData {
            key = "readId",
            val = readId.ToString(),
          };
        submission.nodes[0].detGrps[0].dets[0].extData.Add(readData);
      }

      return submission;
    }
  }
}
