using Lantedor.Sdk;
using System;

namespace Lantedor.ITS.Common.TravelTimeEngine.Contracts
{
    public interface ITtEntity
    {
        Guid GetId();

        string GetShortName();

        /// <summary>
        /// Geographic extent of the item, compared with a request's view area.
        /// </summary>
        GeoBounds GetBounds();
    }

    public interface ITtEntityWithState : ITtEntity
    {
        /// <summary>
        /// The current travel time delay condition.  Domain is: [Unknown | Normal | Tier_0 | Tier_1 | Tier_2]
        /// </summary>
        TravelTimeState GetTravelTimeState();

        /// <summary>
        /// The current historical condition based on variance from history.  Domain is: [Unknown | Normal | Tier_0 | Tier_1 | Tier_2]
        /// </summary>
        TravelTimeState GetHistoricalVarianceState();
    }
}
