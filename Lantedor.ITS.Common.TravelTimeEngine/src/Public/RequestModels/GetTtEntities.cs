using System.Collections.Generic;
using Lantedor.Sdk;

namespace Lantedor.ITS.Common.TravelTimeEngine.Public.RequestModels
{
  public static class GetTtEntities
  {
    public class Request
    {
      /// <summary>
      /// Null means no view area was given.
      /// </summary>
      private readonly GeoBounds m_viewArea;

      public Request() {
        m_viewArea = null;
      }

      public Request(GeoBounds bounds) {
        m_viewArea = bounds;
      }

      public GeoBounds GetBounds() { return m_viewArea; }
    }

    public class Response
    {
      /// <summary>
      /// Each list may be null when Success is false.
      /// </summary>
      public List<Node> Nodes { get; set; }

      public List<Link> Links { get; set; }

      public List<Route> Routes { get; set; }

      public List<Network> Networks { get; set; }

      /// <summary>
      /// A lookup table for SC entities KEY -> TTE enitity VALUE
      /// </summary>
      public List<KeyValuePair<System.Guid, System.Guid>> ScEntityToTtEntityKvpList { get; set; }
      
      /// <summary>
      /// A lookup table for map verticies KEY -> TTE VALUE
      /// </summary>
      public List<KeyValuePair<System.Guid, System.Guid>> MapToTtEntityKvpList { get; set; }

      public bool Success { get; set; }
    }
  }
}
