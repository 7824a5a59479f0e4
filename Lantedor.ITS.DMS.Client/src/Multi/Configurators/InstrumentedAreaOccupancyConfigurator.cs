using System;
using Lantedor.ITS.DMS.Common.Multi;
using Lantedor.ITS.DMS.Client.Multi.Properties;

namespace Lantedor.ITS.DMS.Client.Multi.Configurators
{
	public class InstrumentedAreaOccupancyConfigurator : TagConfigurator<InstrumentedAreaOccupancyTag>
	{
		private const string InstrumentedAreaProperty = "InstrumentedArea";

		public override string Name => Lantedor.ITS.DMS.Client.Properties.Resources.STE_LABEL_INSTRUMENTED_AREA_OCCUPANCY;

		public InstrumentedAreaOccupancyConfigurator(InstrumentedAreaOccupancyTag tag) : base(tag)
		{
		}

		/// <summary>
		/// Offers a single required instrumented area choice filled from the known areas.
		/// </summary>
		public override TagConfiguration GetConfiguration()
		{
			var instrumentedArea = new EntityTagProperty
			{
				Name = Lantedor.ITS.DMS.Client.Properties.Resources.STE_LABEL_INSTRUMENTED_AREA,
				IsRequired = true
			};
			instrumentedArea.SetItems(EntityItemHelper.GetInstrumentedAreas());

			return new TagConfiguration
			{
				Properties =
				{
					{InstrumentedAreaProperty, instrumentedArea}
				}
			};
		}

		public override string GenerateTag(TagConfiguration tagConfiguration)
		{
			if (tagConfiguration == null)
			{
				throw new ArgumentNullException(nameof(tagConfiguration));
			}

			// The occupancy tag carries only the area guid, e.g. "[<tag>:<guid>]"; with no area
			// chosen no tag is generated.
			if (tagConfiguration.GetSelectedValueFromProperty(InstrumentedAreaProperty, out EntityTagProperty prop))
			{
				return $"[{Tag}:{prop.EntityGuid}]";
			}

			return null;
		}
	}
}
