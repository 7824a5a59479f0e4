/*
 * Answers a GET with a JSON array holding the id, current brightness status and MULTI message of
 * each entity that is eligible for the external API and set to external control mode.
 */
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Server.Composition;
using Lantedor.ITS.DMS.Server.Contracts;
using Lantedor.ITS.DMS.Server.ExternalControl;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Events;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Lantedor.ITS.DMS.Server.RestApi.ExternalControl
{
    internal class CurrentStateEndpoint : RestApiEndpoint
    {
        private readonly IEntityManager _entityManager;

        public override string RelativePath => @"ExternalControl/CurrentState";

        public CurrentStateEndpoint()
        {
            // The entity manager is resolved from the container once, when the endpoint is built,
            // so it must already be registered by then.
            _entityManager = IoC.GetInstance<IEntityManager>();
        }

        public override void HandleGet(object sender, GetEventArgs e)
        {
            List<ExternalControlState> states = new List<ExternalControlState>();

            foreach (var dms in _entityManager.EntityDictionary.Values)
            {
                // An entity is skipped if it fails either check; when none pass, the response is
                // an empty JSON array.
                if (!dms.ExternalApiEligible || dms.Configuration.ControlMode != ControlMode.External) continue;

                states.Add(new ExternalControlState()
                    {
                        Id = dms.Id,
                        Brightness = dms.Status.CurrentBrightnessStatus,
                        MsgMulti = dms.Status.Msg.Multi
                    }
                );
            }

            e.ResponseData = JsonConvert.SerializeObject(states);
            e.ResponseDataMimeType = "application/json";
        }
    }
}
