using Lantedor.Sdk;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.Entities;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Models;
using Lantedor.LicensePlateManagement.Plugins.FreeFlow.Common.DataContract;
using System;
using System.Collections.Generic;
using ProductResources = Lantedor.ITS.DMS.Common.Properties.Resources;

namespace Lantedor.ITS.DMS.Common.Parking.FreeFlow
{
    /// <summary>
    /// A class for getting the current status of the Free Flow Plugins.
    /// </summary>
    public class FreeFlowParkingPermitSource : IParkingPermitSource
    {
        /// <summary>
        /// The identifier for the Free Flow plugin type.
        /// </summary>
        private static readonly Guid FreeFlowPluginGuidType = new Guid("{1FE781D0-C262-4477-815A-F0D1BE60DD06}");

        private static Logger m_logger = Logger.CreateClassLogger(typeof(FreeFlowParkingPermitSource));

        /// <summary>
        /// The connection to the Security Center system.
        /// </summary>
        private IEngine m_engine;

        /// <summary>
        /// Initializes a new instance of the <see cref="FreeFlowParkingPermitSource"/> class.
        /// </summary>
        /// <param name="engine">The engine.</param>
        public FreeFlowParkingPermitSource(IEngine engine)
        {
            m_engine = engine;
        }

        /// <summary>
        /// Gets information about the Free Flow Parking permits available to clients of the system.
        /// </summary>
        /// <returns>A list of models containing the information regarding parking permits in Free Flow plugins.</returns>
        public IEnumerable<ParkingPermitModel> GetParkingPermits()
        {
            m_logger.TraceDebug("Starting query for parking permits.");
            List<ParkingPermitModel> availabilities = new List<ParkingPermitModel>();
            // One failing role is logged and skipped, so permits from the other roles are still
            // returned.
            foreach (Guid roleId in GetPluginsOfType(FreeFlowPluginGuidType))
            {
                try
                {
                    m_logger.TraceDebug(string.Format("Querying parking permits from role {0}", roleId));
                    var response = m_engine.RequestManager.SendRequest<TenantOccupancyRequest, TenantOccupancyResponse>(roleId, new TenantOccupancyRequest());
                    // A null response is dropped silently with no log entry.
                    if (response != null)
                    {
                        if (response.Successful)
                        {
                            m_logger.TraceDebug(string.Format("Permits obtained for role: {0}", roleId));
                            foreach (var lotOccupancy in response.ParkingLotOccupancies)
                            {
                                int totalUsage = 0;
                                string unassignedPermitName = string.Empty;
                                int unassignedUsage = 0;
                                foreach (var permit in lotOccupancy.PermitUsages)
                                {
                                    // A permit with an empty id stands for vehicles without a
                                    // permit. It is not emitted directly; its name and usage feed
                                    // the single unassigned row built after the loop.
                                    if (permit.PermitId != Guid.Empty)
                                    {
                                        // The sum is of allocations, not usage, so the unassigned
                                        // capacity is what the lot has left after every real
                                        // permit's allocation is reserved.
                                        totalUsage += permit.Allocated;
                                        m_logger.TraceDebug(string.Format("Lot {0} / Permit {1} ({2}): {3}/{4}",
                                            lotOccupancy.ParkingLotName, permit.PermitName, permit.PermitId, permit.Usage, permit.Allocated));
                                        var model = new ParkingPermitModel(permit.PermitId, lotOccupancy.ParkingLotId, lotOccupancy.ParkingLotName + "/" + permit.PermitName, permit.Allocated, permit.Usage);
                                        availabilities.Add(model);
                                    }
                                    else
                                    {
                                        m_logger.TraceDebug(string.Format("Lot {0} / Permit {1} ({2}): {3}/{4}",
                                            lotOccupancy.ParkingLotName, permit.PermitName, permit.PermitId, permit.Usage, permit.Allocated));
                                        unassignedPermitName = permit.PermitName;
                                        unassignedUsage = permit.Usage;
                                    }
                                }
                                // For example, capacity 100 with allocations 40 and 70 gives -10,
                                // which is clamped to 0, so the unassigned row never shows
                                // negative capacity.
                                var unassignedCapacity = Convert.ToInt32(Math.Max(0, (lotOccupancy.Capacity - totalUsage)));
                                // With no empty-id entry the unassigned row still gets a localized
                                // label and zero usage.
                                if (string.IsNullOrEmpty(unassignedPermitName))
                                {
                                    unassignedPermitName = ProductResources.STE_LABEL_UNASSIGNED_VEHICLES;
                                }
                                // Every lot always yields exactly one unassigned row, keyed by
                                // Guid.Empty plus the lot id.
                                var unassignedModel = new ParkingPermitModel(Guid.Empty, lotOccupancy.ParkingLotId,
                                    lotOccupancy.ParkingLotName + "/" + unassignedPermitName, unassignedCapacity, unassignedUsage);
                                availabilities.Add(unassignedModel);
                            }
                        }
                        else
                        {
                            m_logger.TraceError(response.Exception, string.Format("Occupancy from role {0} returned an exception", roleId));
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_logger.TraceError(ex, string.Format("Unable to get occupancy from role {0}: {1}", roleId, ex.Message));
                }
            }

            return availabilities;
        }

        /// <summary>
        /// Gets info about the plugins of the specified type and returns a list of their role ids.
        /// </summary>
        /// <param name="subType">Free Flow plugin type identifier.</param>
        /// <returns>list of role ids of plugin role that match the specified type.</returns>
        private List<Guid> GetPluginsOfType(Guid subType)
        {
            // Only plugin roles whose subtype matches are kept; entities that are not roles are
            // skipped.
            List<Guid> pluginInfos = new List<Guid>();

            // grab a list of all the roles in the sdk
            foreach (Entity entity in m_engine.GetEntities(EntityType.Role))
            {
                // cast the entity to a role
                Role role = entity as Role;

                // skip invalid roles
                if (role != null && role.Type == RoleType.Plugin)
                {
                    // if the role subtype is our plugin
                    if (role.SubType == subType)
                    {
                        m_logger.TraceDebug($"{entity.Name} - {entity.Guid}:{role.SubType}");
                        // save the id
                        pluginInfos.Add(entity.Guid);
                    }
                }
            }

            return pluginInfos;
        }
    }
}
