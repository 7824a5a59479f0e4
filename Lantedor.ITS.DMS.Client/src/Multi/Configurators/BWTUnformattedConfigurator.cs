using System;
using System.Collections.Generic;
using Lantedor.ITS.DMS.Client.Multi.Properties;
using Lantedor.ITS.DMS.Common.Multi;

namespace Lantedor.ITS.DMS.Client.Multi.Configurators
{
	/// <summary>
	/// <see cref="TagConfigurator{T}"/> whose <see cref="BwtUnformattedTag"/> has been specialized.
	/// </summary>
	public class BWTUnformattedConfigurator : TagConfigurator<BwtUnformattedTag>
	{
		/// <summary>
		/// Key shared by GetConfiguration and GenerateTag; both must use the same value for the
		/// route to be found.
		/// </summary>
		private const string RouteId = "RouteId";

		/// <summary>
		/// Initializes a new instance of the <see cref="BWTUnformattedConfigurator"/> class.
		/// </summary>
		/// <param name="tag">The tag to use to generate the route description.</param>
		public BWTUnformattedConfigurator(BwtUnformattedTag tag)
			: base(tag)
		{
		}

		/// <inheritdoc/>
		public override string Name
		{
			get
			{
				return Client.Properties.Resources.STE_LABEL_BORDER_WAIT_TIME_UNFORMATTED;
			}
		}

		/// <inheritdoc />
		public override TagConfiguration GetConfiguration()
		{
			var routes = new EntityTagProperty
			{
				Name = Client.Properties.Resources.STE_LABEL_ROUTE,
				IsRequired = true
			};

			// The route list is fetched each time a configuration is requested, so it reflects
			// routes available at that moment.
			IEnumerable<EntityItem> entityItems = EntityItemHelper.GetRoutes();
			routes.SetItems(entityItems);

			return new TagConfiguration
			{
				Properties =
				{
					{ RouteId, routes }
				}
			};
		}

		/// <inheritdoc />
		public override string GenerateTag(TagConfiguration tagConfiguration)
		{
			if (tagConfiguration == null)
			{
				throw new ArgumentNullException("tagConfiguration");
			}

			TagProperty routeProperty;

			// Only a route property of the entity type yields a tag; anything else returns null.
			if (tagConfiguration.Properties.TryGetValue(RouteId, out routeProperty) && routeProperty is EntityTagProperty)
			{
				var tagProperty = (EntityTagProperty)routeProperty;
				// Produces "[tag:guid]" with the selected route's Guid and no description part.
				return string.Format("[{0}:{1}]", Tag, tagProperty.EntityGuid);
			}

			return null;
		}
	}
}
