/*
 * Link status as delivered: delay, speed, travel time, an extension with state text and an update
 * time. Link's display properties and state getters read it. The internal classes nest statuses
 * under per-organization items.
 */
using System.Collections.Generic;

namespace Lantedor.ITS.Common.TravelTimeEngine
{
    public class LinkStatus
    {
        public string LinkId { get; set; }

        public string linkStatus { get; set; }

        public string LinkDirection { get; set; }

        public int Delay { get; set; }

        /// <summary>
        /// Link reads this value as km/h: SpeedKphDesc shows it raw and SpeedMphDesc scales it.
        /// </summary>
        public int SpeedAverage { get; set; }

        /// <summary>
        /// Link divides this by 60 to show minutes, so it is read as seconds.
        /// </summary>
        public int TravelTime { get; set; }
        public LinkStatusExt Any { get; set; }
        public TmddTime LastUpdateTime { get; set; }
    }
    

        // GET http://<server-url>/<username>/<password>/LinkStatus
        internal class LinkStatusItem
        {
            public OrganizationInformation OrganizationInformation { get; set; }
            public LinkStatusList LinkList { get; set; }
        }

        internal class LinkStatusList
        {
            public List<LinkStatus> Link { get; set; }
        }

        internal class LinkStatusResponse
        {
            public List<LinkStatusItem> LinkStatusItem { get; set; }
        }
    
}
