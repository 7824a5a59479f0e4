/*
 * Organization identity attached to links, nodes and routes. GetId hashes OrganizationId once
 * through IdUtil, GetShortName returns the name, and GetBounds always returns null since no extent
 * is held.
 */
using System;
using Lantedor.ITS.Common.TravelTimeEngine.Contracts;
using Lantedor.Sdk;

namespace Lantedor.ITS.Common.TravelTimeEngine

{
    public class OrganizationInformation : ITtEntity
    {
        #region Private Members
        private Guid m_id = Guid.Empty;
        #endregion

        #region Public Properties
        public string OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        #endregion

        /// <summary>
        /// Cached after the first call, so later changes to OrganizationId are ignored.
        /// </summary>
        public Guid GetId()
        {
            if (m_id == Guid.Empty)
            {
                m_id = IdUtil.CreateGuid(OrganizationId);
            }
            return m_id;
        }

        public string GetShortName()
        {
            return OrganizationName;
        }

        public GeoBounds GetBounds()
        {
            return null;
        }

    }
}
