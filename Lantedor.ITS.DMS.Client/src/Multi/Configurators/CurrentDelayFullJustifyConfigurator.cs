/*
 * Provides the editing form for a current-delay full-justify tag and converts the completed form
 * into tag text. The form holds a required route picker under RouteId and a description under
 * RouteDescription, which starts empty. GenerateTag looks up these two entries and returns
 * "[Tag:routeGuid]", or "[Tag:routeGuid:description]" when text was entered.
 */
using System;
using System.Collections.Generic;
using Lantedor.ITS.DMS.Client.Multi.Properties;
using Lantedor.ITS.DMS.Common.Multi;

namespace Lantedor.ITS.DMS.Client.Multi.Configurators
{
	/// <summary>
	/// <see cref="TagConfigurator{T}"/> whose <see cref="CurrentDelayFullJustifyTag"/> has been specialized.
	/// </summary>
	public class CurrentDelayFullJustifyConfigurator : TagConfigurator<CurrentDelayFullJustifyTag>
	{
		/// <summary>
		/// Shared keys that tie what GetConfiguration stores to what GenerateTag looks up.
		/// </summary>
		private const string RouteId = "RouteId";
		private const string RouteDescription = "RouteDescription";

		/// <summary>
		/// Initializes a new instance of the <see cref="CurrentDelayFullJustifyConfigurator"/> class.
		/// </summary>
		/// <param name="tag">The tag to use to generate the route description.</param>
		public CurrentDelayFullJustifyConfigurator(CurrentDelayFullJustifyTag tag)
			: base(tag)
		{
		}

		/// <inheritdoc />
		public override string Name
		{
			get
			{
				return Client.Properties.Resources.STE_LABEL_CURRENT_DELAY_FULL_JUSTIFY;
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

			// Each call to GetConfiguration asks for the route list, and those routes fill the
			// picker.
			IEnumerable<EntityItem> entityItems = EntityItemHelper.GetRoutes();
			routes.SetItems(entityItems);

			var description = new TextTagProperty
			{
				Name = Client.Properties.Resources.STE_LABEL_DESCRIPTION,
				Value = string.Empty
			};

			return new TagConfiguration
			{
				Properties =
				{
					{ RouteId, routes },
					{ RouteDescription, description }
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

			string tag;

			TagProperty routeProperty;

			if (tagConfiguration.Properties.TryGetValue(RouteId, out routeProperty) && routeProperty is EntityTagProperty)
			{
				var tagProperty = (EntityTagProperty)routeProperty;
				// The closing bracket is deferred so that the description, when present, lands
				// inside the tag.
				tag = string.Format("[{0}:{1}", Tag, tagProperty.EntityGuid);
			}
			else
			{
				// A missing route entry, or one that is not an EntityTagProperty, makes the whole
				// result null.
				return null;
			}

			TagProperty descriptionProperty;

			// A missing or wrongly typed description entry is ignored, and the tag is still
			// closed.
			if (tagConfiguration.Properties.TryGetValue(RouteDescription, out descriptionProperty) && descriptionProperty is TextTagProperty)
			{
				var tagProperty = (TextTagProperty)descriptionProperty;

				// With route G and description "Exit 4", the result is "[Tag:G:Exit 4]", while
				// whitespace alone yields "[Tag:G]".
				if (!string.IsNullOrWhiteSpace(tagProperty.Value))
				{
					tag += ":" + tagProperty.Value;
				}
			}

			return tag + "]";
		}
	}
}
