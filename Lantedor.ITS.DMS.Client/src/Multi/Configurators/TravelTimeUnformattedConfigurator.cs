/*
 * Configures an unformatted travel time tag whose only setting is a required route, offered from
 * EntityItemHelper's routes under the RouteId key; GenerateTag reads that key back to build the
 * MULTI tag text.
 */
using System;
using Lantedor.ITS.DMS.Common.Multi;
using Lantedor.ITS.DMS.Client.Multi.Properties;

namespace Lantedor.ITS.DMS.Client.Multi.Configurators
{
	public class TravelTimeUnformattedConfigurator : TagConfigurator<UnformattedTravelTimeTag>
	{
		private const string RouteId = "RouteId";

		public TravelTimeUnformattedConfigurator(UnformattedTravelTimeTag tag) : base(tag)
		{
		}

		public override string Name => Lantedor.ITS.DMS.Client.Properties.Resources.STE_LABEL_TRAVEL_TIME_UNFORMATTED;

		public override TagConfiguration GetConfiguration()
		{
			var routes = new EntityTagProperty
			{
				Name = Lantedor.ITS.DMS.Client.Properties.Resources.STE_LABEL_ROUTE,
				IsRequired = true
			};
			var entities = EntityItemHelper.GetRoutes();
			routes.SetItems(entities);

			var configuration = new TagConfiguration
			{
				Properties =
				{
					{RouteId, routes}
				}
			};

			return configuration;
		}

		public override string GenerateTag(TagConfiguration tagConfiguration)
		{
			if (tagConfiguration == null)
			{
				throw new ArgumentNullException(nameof(tagConfiguration));
			}

			// A chosen route gives "[<Tag>:<route guid>]"; if the key is missing or holds another
			// property type, null is returned and no tag is made.
			if (tagConfiguration.Properties.TryGetValue(RouteId, out TagProperty property) &&
				property is EntityTagProperty prop)
			{
				return $"[{Tag}:{prop.EntityGuid}]";
			}

			return null;
		}
	}
}
