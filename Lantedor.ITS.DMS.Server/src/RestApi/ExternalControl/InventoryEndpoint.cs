/*
 * Answers a GET with a JSON array of the external control configuration of each entity eligible
 * for the external API, whatever its control mode.
 */
using Lantedor.ITS.DMS.Server.Composition;
using Lantedor.ITS.DMS.Server.Contracts;
using Lantedor.ITS.DMS.Server.ExternalControl;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Events;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Lantedor.ITS.DMS.Server.RestApi.ExternalControl
{
    public class InventoryEndpoint : RestApiEndpoint
    {
        private readonly IEntityManager _entityManager;

        public override string RelativePath => @"ExternalControl/Inventory";

        public InventoryEndpoint()
        {
            // The entity manager is resolved once at construction, so it must be registered in the
            // container first.
            _entityManager = IoC.GetInstance<IEntityManager>();
        }

        public override void HandleGet(object sender, GetEventArgs e)
        {
            List<ExternalControlConfig> configs = new List<ExternalControlConfig>();

            foreach (var dms in _entityManager.EntityDictionary.Values)
            {
                if (!dms.ExternalApiEligible) continue;
                var config = dms.GetExternalControlConfig();
                // Eligible entities whose configuration comes back null are left out rather than
                // written as null entries.
                if (config != null)
                    configs.Add(config);
            }

            e.ResponseData = JsonConvert.SerializeObject(configs);
            e.ResponseDataMimeType = "application/json";
        }
    }
}
