namespace Lantedor.ITS.DMS.Common.Contracts
{
    using Lantedor.ITS.Common.TravelTimeEngine;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Has an Initialize step, and looks up a Route by either a string or a Guid identifier or
    /// enumerates all routes.
    /// </summary>
    public interface ITravelTimesManager
    {
        void Initialize();
        Route GetRoute(string routeId);
        Route GetRoute(Guid routeId);
        IEnumerable<Route> GetRoutes();
    } 
}
