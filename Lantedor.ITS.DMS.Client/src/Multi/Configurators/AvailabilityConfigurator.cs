using System;
using System.Collections.Generic;
using System.Linq;
using DMSComms.Graphics;
using Lantedor.ITS.DMS.Client.Multi.Properties;
using Lantedor.ITS.DMS.Common.Multi;
using Lantedor.ITS.DMS.Common.Multi.Util;

namespace Lantedor.ITS.DMS.Client.Multi.Configurators
{
	/// <summary>
	/// Base of the availability configurators. A subclass adds the entity (and any description);
	/// this class adds the options the availability tags share, each written as a part marked by
	/// the indicator <see cref="AvailabilityTagHelper"/> reads: the default colour, the message and
	/// colour when nothing is available, the message and colour when all is available, and the
	/// thresholds. The tag is "[name&lt;P&gt;entity&lt;P&gt;option...]".
	/// </summary>
	public abstract class AvailabilityConfigurator<T> : TagConfigurator<T> where T : CustomTag
	{
		/// <summary>
		/// Separator between the parts of an availability tag.
		/// </summary>
		protected static readonly string ParseSeparator = Client.Properties.Resources.STE_PARSE_SEPARATOR;

		private const string DefaultColorProperty = "DefaultColor";
		private const string MaxMessageProperty = "MaxMessage";
		private const string MaxColorProperty = "MaxColor";
		private const string EmptyMessageProperty = "EmptyMessage";
		private const string EmptyColorProperty = "EmptyColor";
		private const string ThresholdsProperty = "Thresholds";

		/// <summary>
		/// The options in the order they are written after the unique properties.
		/// </summary>
		private static readonly string[] OptionProperties =
		{
			DefaultColorProperty, MaxMessageProperty, MaxColorProperty, EmptyMessageProperty, EmptyColorProperty, ThresholdsProperty
		};

		protected AvailabilityConfigurator(T tag) : base(tag)
		{ }

		/// <summary>
		/// Adds the properties proper to the tag: its entity first.
		/// </summary>
		protected abstract void GetUniqueProperties(TagConfiguration tagConfiguration);

		/// <summary>
		/// Writes the parts of the unique properties (without the tag name); false when a required
		/// one is missing.
		/// </summary>
		protected abstract bool GenerateTagFromUniqueProperties(TagConfiguration tagConfiguration, out string generated);

		/// <inheritdoc />
		public override TagConfiguration GetConfiguration()
		{
			var tagConfiguration = new TagConfiguration();
			GetUniqueProperties(tagConfiguration);

			tagConfiguration.Properties[DefaultColorProperty] = CreateColorProperty(Client.Properties.Resources.STE_LABEL_DISPLAY_TAG_COLOR,
				Client.Properties.Resources.STE_DEFAULT_CAPACITY_COLOR, AvailabilityTagHelper.DefaultMessageColorIndicator);
			tagConfiguration.Properties[MaxMessageProperty] = new TextTagProperty
			{
				Name = Client.Properties.Resources.STE_LABEL_MAX_CAPACITY,
				PrependTag = AvailabilityTagHelper.MaxMessageIndicator
			};
			tagConfiguration.Properties[MaxColorProperty] = CreateColorProperty(Client.Properties.Resources.STE_LABEL_COLOR,
				Client.Properties.Resources.STE_MAX_CAPACITY_COLOR, AvailabilityTagHelper.MaxColorIndicator);
			tagConfiguration.Properties[EmptyMessageProperty] = new TextTagProperty
			{
				Name = Client.Properties.Resources.STE_LABEL_EMPTY_MESSAGE,
				PrependTag = AvailabilityTagHelper.EmptyMessageIndicator
			};
			tagConfiguration.Properties[EmptyColorProperty] = CreateColorProperty(Client.Properties.Resources.STE_LABEL_EMPTY_MESSAGE_COLOR,
				Client.Properties.Resources.STE_MAX_CAPACITY_COLOR, AvailabilityTagHelper.EmptyMessageColorIndicator);
			tagConfiguration.Properties[ThresholdsProperty] = new ThresholdTagProperty
			{
				Name = Client.Properties.Resources.STE_LABEL_AVAILABLE_SPACES_BELOW,
				PrependTag = AvailabilityTagHelper.ThresholdIndicator
			};

			return tagConfiguration;
		}

		/// <inheritdoc />
		public override string GenerateTag(TagConfiguration tagConfiguration)
		{
			if (tagConfiguration == null)
			{
				throw new ArgumentNullException(nameof(tagConfiguration));
			}

			string generated;
			if (!GenerateTagFromUniqueProperties(tagConfiguration, out generated))
			{
				return null;
			}

			var tag = $"[{Tag}{ParseSeparator}{generated}";
			// Options left empty are not written, so the helper falls back to the plain number.
			foreach (var key in OptionProperties)
			{
				TagProperty property;
				if (!tagConfiguration.GetSelectedValueFromProperty(key, out property))
				{
					continue;
				}

				foreach (var part in GetOptionParts(property))
				{
					tag += ParseSeparator + property.PrependTag + part;
				}
			}

			return tag + "]";
		}

		/// <summary>
		/// Gives the Guid of the entity selected in an entity property; false when the property is
		/// missing or nothing is selected.
		/// </summary>
		protected bool GetEntityGuidFromProperty(TagConfiguration tagConfiguration, string key, out string generated)
		{
			EntityTagProperty entityProperty;
			if (!tagConfiguration.GetSelectedValueFromProperty(key, out entityProperty))
			{
				generated = null;
				return false;
			}

			generated = entityProperty.EntityGuid.ToString();
			return true;
		}

		/// <summary>
		/// A threshold is written "limit&amp;colour" with its message after one more "&amp;".
		/// </summary>
		private static IEnumerable<string> GetOptionParts(TagProperty property)
		{
			if (property is TextTagProperty text)
			{
				return new[] { text.Value };
			}

			if (property is ListTagProperty list)
			{
				return new[] { Convert.ToInt32(list.Value).ToString() };
			}

			var thresholds = (ThresholdTagProperty)property;
			return thresholds.Thresholds.Select(threshold => $"{threshold.Availability}{AvailabilityTagHelper.ThresholdIndicator}{(int)threshold.Color}" +
				(string.IsNullOrEmpty(threshold.CustomMessage) ? string.Empty : AvailabilityTagHelper.ThresholdIndicator + threshold.CustomMessage));
		}

		/// <summary>
		/// A colour among the sign colours, or none (the first item).
		/// </summary>
		private static ListTagProperty CreateColorProperty(string name, string noColorName, string indicator)
		{
			var property = new ListTagProperty { Name = name, PrependTag = indicator };
			property.Items.Add(new ListItem { Name = noColorName });
			property.Items.AddRange(Enum.GetValues(typeof(DMSColor)).Cast<DMSColor>().Select(color => new ListItem { Value = color, Name = color.ToString() }));
			return property;
		}
	}
}
