/*
 * Generic reply envelope holding a success flag, data, total count, warnings and an error message.
 */
using System.Collections.Generic;

namespace Lantedor.ITS.Common.TravelTimeEngine

{
    public class JsonResult
    {
      public List<string> Warnings { get; set; }

      public bool Success { get; set; }

      public object Data { get; set; }

      public int TotalCount { get; set; }

      public string Error { get; set; }
    }
}
