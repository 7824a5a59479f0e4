/*
 * Network record with a name and an X/Y extent. GetId hashes Id through IdUtil once and caches the
 * result; GetBounds turns the extent into geographic corners.
 */
using Lantedor.ITS.Common.TravelTimeEngine.Contracts;
using Lantedor.Sdk;
using System;

namespace Lantedor.ITS.Common.TravelTimeEngine

{
    public sealed class Network : ITtEntity
    {
        #region Private Members
        private Guid m_id = Guid.Empty;
        #endregion
        #region Public Properties
        public string Id { get; set; }
        public float MinX { get; set; }
        public float MaxX { get; set; }
        public float MinY { get; set; }
        public float MaxY { get; set; }
        public string Name { get; set; }
        #endregion
        #region Public Methods

        /// <summary>
        /// Computed once from Id; later changes to Id are not reflected.
        /// </summary>
        public Guid GetId()
        {
            if (m_id == Guid.Empty)
            {
                m_id = IdUtil.CreateGuid(Id);
            }
            return m_id;
        }

        public string GetShortName()
        {
            return Name;
        }

        /// <summary>
        /// Y is used as latitude and X as longitude. MinX 10, MaxX 20, MinY 30, MaxY 40 give
        /// corners (40, 10) and (30, 20).
        /// </summary>
        public GeoBounds GetBounds()
        {
            return new GeoBounds(new GeoCoordinate(MaxY, MinX), new GeoCoordinate(MinY, MaxX));
        }

        #endregion



    }
}
