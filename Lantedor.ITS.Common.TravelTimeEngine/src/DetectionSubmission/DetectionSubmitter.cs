/*
 * Posts detections as JSON to the travel time engine over HTTP and reports whether the call
 * succeeded. The short overloads take the next per-node sequence number, build the payload with
 * DetectionSubmissionBuilder and hand it to the overload that makes the request. Sequence numbers
 * are kept per instance and start at 1 for each node id. Failures inside the request are logged
 * and returned as false instead of being thrown.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using Common.Logging;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Newtonsoft.Json;

namespace Lantedor.ITS.Common.TravelTimeEngine.DetectionSubmission
{
  public class DetectionSubmitter
  {
    /// <summary>
    /// Last sequence number handed out per node id; read and written only under _lock so that the
    /// increment and the store happen as one step.
    /// </summary>
    private readonly ConcurrentDictionary<string, int> _sequenceTable = new ConcurrentDictionary<string, int>();
    private readonly object _lock = new object();
    private readonly ILog _logger = LogManager.GetLogger(typeof(DetectionSubmitter));
    private const string RequestKey = "/postData.do";

    public string TtEngineUrl { get; set; } = @"http://localhost:8080/engine";
    public WebProxy Proxy { get; set; }

    public bool SubmitDetection(Guid nodeGuid, DateTime creationTime, VehType vehType, string vehId, float speedMph) {
      return SubmitDetection(nodeGuid.ToString(), creationTime, vehType, vehId, speedMph, Guid.Empty, Guid.Empty);
    }

    public bool SubmitDetection(string nodeId, DateTime creationTime, VehType vehType, string vehId, float speedMph, Guid sourceId, Guid readId) {
      var nextSeq = GetNextSequenceNum(nodeId);
      var data = DetectionSubmissionBuilder.BuildSubmission(nodeId, creationTime, nextSeq, vehType, vehId, speedMph, sourceId, readId);
      return SubmitDetection(nodeId, vehId, data);
    }

    public bool SubmitDetection(string nodeId, string vehId, DetectionSubmissionData data) {
      bool result = false;

      // A payload lacking a node, group or detection is rejected before any request is made.
      if (data.nodes.Count == 0 || data.nodes[0].detGrps.Count == 0 || data.nodes[0].detGrps[0].dets.Count == 0)
      {
        return false;
      }

      _logger.Debug("Sending detection to travel time engine for node '" + nodeId + "', vehicle '" + vehId + "'");

      try {
        var url = TtEngineUrl + RequestKey;
        _logger.Debug("Attempting send to " + url);
        var req = WebRequest.Create(url);
        var proxy = Proxy;
        if (proxy != null)
        {
          _logger.Debug(string.Format("Utilizing proxy: {0}", proxy.Address));
          req.Proxy = proxy;
        }
        req.ContentType = "application/json";
        req.Method = "POST";
        // The body must be written and the writer closed before GetResponse is called.
        using (var sw = new StreamWriter(req.GetRequestStream())) {
          var json = JsonConvert.SerializeObject(data);
          _logger.Debug("The submission json: \n " + json);
          sw.Write(json);
        }

        var response = req.GetResponse() as HttpWebResponse;
        if (response == null) {
          _logger.Debug("The travel time service returned null");
          return false;
        }
        // Any status other than 200 counts as failure, even when the request itself completed.
        if (!response.StatusCode.Equals(HttpStatusCode.OK)) {
          _logger.Debug(string.Format("The travel time service returned http status code {0}", response.StatusCode));
          return false;
        }
        using (var sr = new StreamReader(response.GetResponseStream())) {
          var body = sr.ReadToEnd();
          var obj = JsonConvert.DeserializeObject<JsonResult>(body);
          _logger.Debug("This is the returned json body:\n" + body);
          _logger.Debug(obj.Success ? "Successfully sent detection to host at: " + url : "Error sending detection to server: " + obj.Error);
        }
        // Reached once the body is read and parsed; the body's Success flag is only logged and
        // does not change the result.
        result = true;
      } catch (Exception ex) {
        _logger.Error("Error submitting detection to travel time engine for node '" + nodeId + "', vehicle '" + vehId + "'", ex);
      }

      _logger.Debug("Finished sending detection to travel time engine for node '" + nodeId + "', vehicle '" + vehId + "'");

      return result;
    }

    /// <summary>
    /// Example: a node with no entry gets 1, then 2, 3 and so on; when the incremented value
    /// reaches Int32.MaxValue it restarts at 1, so MaxValue is never returned.
    /// </summary>
    private int GetNextSequenceNum(string nodeId) {
      int seq;
      lock (_lock) {
        if (_sequenceTable.TryGetValue(nodeId, out seq)) {
          seq++;
          if (seq == Int32.MaxValue) // wrap around
            seq = 1;
        }
        else {
          seq = 1;
        }

        _sequenceTable.AddOrUpdate(nodeId, seq, (key, old) => seq);
      }
      return seq;
    }
  }
}
