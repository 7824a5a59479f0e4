/*
 * Configures a full-justify travel time tag: a required route is picked and a description may be
 * typed, and GenerateTag joins them into MULTI tag text. Both properties are keyed by the RouteId
 * and RouteDescription constants, which the two methods share.
 */
using System;
using Lantedor.ITS.DMS.Common.Multi;
using Lantedor.ITS.DMS.Client.Multi.Properties;

namespace Lantedor.ITS.DMS.Client.Multi.Configurators
{
	public class TravelTimeFullJustifyConfigurator : TagConfigurator<TravelTimeFullJustifyTag>
	{
		private const string RouteId = "RouteId";
		private const string RouteDescription = "RouteDescription";

		public TravelTimeFullJustifyConfigurator(TravelTimeFullJustifyTag tag) : base(tag)
		{
		}

		public override string Name => Lantedor.ITS.DMS.Client.Properties.Resources.STE_LABEL_TRAVEL_TIME_FULL_JUSTIFY;

		public override TagConfiguration GetConfiguration()
		{
			var routes = new EntityTagProperty
			{
				Name = Lantedor.ITS.DMS.Client.Properties.Resources.STE_LABEL_ROUTE,
				IsRequired = true
			};
			var entities = EntityItemHelper.GetRoutes();
			routes.SetItems(entities);

			var description = new TextTagProperty
			{
				Name = Lantedor.ITS.DMS.Client.Properties.Resources.STE_LABEL_DESCRIPTION,
				Value = string.Empty
			};

			var configuration = new TagConfiguration
			{
				Properties =
				{
					{RouteId, routes},
					{RouteDescription, description}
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

			// The tag is built open-ended and closed with "]" only at the end, so the optional
			// description can be inserted before it.
			string tag;

			if (tagConfiguration.Properties.TryGetValue(RouteId, out TagProperty routesProperty) &&
			    routesProperty is EntityTagProperty routes)
			{
				tag = $"[{Tag}:{routes.EntityGuid}";
			}
			else
			{
				// Without a route no tag is produced, whatever the description holds.
				return null;
			}

			if(tagConfiguration.Properties.TryGetValue(RouteDescription, out TagProperty descriptionProperty) &&
			    descriptionProperty is TextTagProperty description)
			{
				// A blank or whitespace-only description adds nothing: "North" gives
				// "[<Tag>:<guid>:North]", while an empty one gives "[<Tag>:<guid>]".
				if (!string.IsNullOrWhiteSpace(description.Value))
				{
					tag += ":" + description.Value;
				}
			}

			return tag + "]";
		}
	}
}
