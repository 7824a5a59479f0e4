/*
 * Represents one node: its inventory fields, a NodeExt, and a NodeStatus that SetStatus attaches
 * only when the ids match. GetId hashes NodeId through IdUtil and caches the result. IsPrivate
 * uses the same first-private-entry rule as Link. Bounds are a zero-size box at NodeLocation, or
 * null when there is no location.
 */
using System;
using Lantedor.Sdk;
using Lantedor.ITS.Common.TravelTimeEngine.Contracts;

namespace Lantedor.ITS.Common.TravelTimeEngine

{
    public class Node : ITtEntity
    {
        #region Private Members
        /// <summary>
        /// Written only by SetStatus.
        /// </summary>
        private NodeStatus m_status;
        private Guid m_id = Guid.Empty;
        #endregion

        #region Public Properties

        public OrganizationInformation OrganizationInformation { get; set; }
        public string NetworkId { get; set; }
        public string NetworkName { get; set; }
        public string NodeId { get; set; }
        public string NodeName { get; set; }
        public string NodeDescription { get; set; }
        public PointDecimalDegrees NodeLocation { get; set; }
        public NodeExt Any { get; set; }

        public void SetStatus(NodeStatus status)
        {
            // Case-sensitive ordinal match: a status for A1 is ignored by node a1, and any
            // mismatch leaves the earlier status in place.
            if (status.NodeId.Equals(NodeId))
            {
                m_status = status;
            }
        }
        #endregion

        /// <summary>
        /// Hashes NodeId once; later changes to NodeId do not change the cached Guid.
        /// </summary>
        public Guid GetId()
        {
            if (m_id == Guid.Empty)
            {
                m_id = IdUtil.CreateGuid(NodeId);
            }
            return m_id;
        }

        public NodeStatus GetStatus()
        {
            return m_status;
        }

        public string GetShortName()
        {
            return NodeName;
        }

        public bool IsPrivate()
        {
            bool isPrivate = false;
            if (Any != null && Any.ExternalIdentifiers != null)
            {
                foreach (var extId in Any.ExternalIdentifiers.ExternalIdentifier)
                {
                    if (extId.Type.Equals("private", StringComparison.OrdinalIgnoreCase))
                    {
                        if (extId.Value.Equals("true", StringComparison.OrdinalIgnoreCase))
                        {
                            isPrivate = true;
                        }
                        break;
                    }
                }
            }
            return isPrivate;
        }

        public GeoBounds GetBounds()
        {
            if (NodeLocation == null)
            {
                return null;
            }

            // Latitude first, then longitude; both corners are the same point.
            var nodeCoord = new GeoCoordinate(NodeLocation.Latitude, NodeLocation.Longitude);
            return new GeoBounds(nodeCoord, nodeCoord);
        }
    }
}
