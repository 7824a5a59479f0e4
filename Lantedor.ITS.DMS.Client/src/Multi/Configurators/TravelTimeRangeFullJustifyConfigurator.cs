/*
 * Configures a full-justify travel time range tag from a required route, an optional description
 * and a range in minutes from 0 to 1000 that defaults to 5. GenerateTag appends the parts in that
 * fixed order, separated by colons, and returns null when no route is set.
 */
using System;
using Lantedor.ITS.DMS.Common.Multi;
using Lantedor.ITS.DMS.Client.Multi.Properties;

namespace Lantedor.ITS.DMS.Client.Multi.Configurators
{
	public class TravelTimeRangeFullJustifyConfigurator : TagConfigurator<TravelTimeRangeFullJustifyTag>
	{
		private const string RouteId = "RouteId";
		private const string RouteDescription = "RouteDescription";
		private const string RouteRange = "RouteRange";

		public TravelTimeRangeFullJustifyConfigurator(TravelTimeRangeFullJustifyTag tag) : base(tag)
		{
		}

		public override string Name => Lantedor.ITS.DMS.Client.Properties.Resources.STE_LABEL_TRAVEL_TIME_FULL_JUSTIFY_RANGE;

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

			// The bounds and the default live on the property; GenerateTag copies whatever Value
			// it holds without checking them again.
			var range = new IntegerTagProperty
			{
				Maximum = 1000,
				Minimum = 0,
				Name = Lantedor.ITS.DMS.Client.Properties.Resources.STE_LABEL_TRAVEL_TIME_RANGE_MINS,
				Value = 5
			};

			var configuration = new TagConfiguration
			{
				Properties =
				{
					{RouteId, routes},
					{RouteDescription, description},
					{RouteRange, range}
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

			string tag;

			if (tagConfiguration.Properties.TryGetValue(RouteId, out TagProperty routesProperty) &&
			    routesProperty is EntityTagProperty routes)
			{
				tag = $"[{Tag}:{routes.EntityGuid}";
			}
			else
			{
				return null;
			}

			// If the description property is absent altogether, no field is added, so a range of 5
			// gives "[<Tag>:<guid>:5]".
			if (tagConfiguration.Properties.TryGetValue(RouteDescription, out TagProperty descriptionProperty) &&
			    descriptionProperty is TextTagProperty description)
			{
				// Unlike the plain full-justify tag, a blank description still adds an empty
				// field, which keeps the range in the same position; "North" with 10 gives
				// "[<Tag>:<guid>:North:10]".
				if (!string.IsNullOrWhiteSpace(description.Value))
				{
					tag += ":" + description.Value;
				}
				else
				{
					tag += ":";
				}
			}

			if (tagConfiguration.Properties.TryGetValue(RouteRange, out TagProperty rangeProperty) &&
			    rangeProperty is IntegerTagProperty range)
			{
				// The range is always appended when present, so 5 minutes with no description
				// yields "[<tag>:<guid>::5]".
				tag += $":{range.Value}";
			}

			return tag + "]";
		}
	}
}
