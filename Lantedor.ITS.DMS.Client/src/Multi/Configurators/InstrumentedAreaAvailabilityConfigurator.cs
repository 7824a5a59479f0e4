using System.Collections.Generic;
using Lantedor.ITS.DMS.Client.Multi.Properties;
using Lantedor.ITS.DMS.Common.Multi;

namespace Lantedor.ITS.DMS.Client.Multi.Configurators
{
	/// <summary>
	/// <see cref="TagConfigurator{T}"/> whose <see cref="InstrumentedAreaAvailabilityTag"/> has been specialized.
	/// </summary>
	public class InstrumentedAreaAvailabilityConfigurator : AvailabilityConfigurator<InstrumentedAreaAvailabilityTag>
	{
		public const string InstrumentedAreaProperty = "InstrumentedArea";

		/// <summary>
		/// Initializes a new instance of the <see cref="InstrumentedAreaAvailabilityConfigurator"/> class.
		/// </summary>
		/// <param name="tag">The tag to use to generate the instrumented area availability tag.</param>
		public InstrumentedAreaAvailabilityConfigurator(InstrumentedAreaAvailabilityTag tag) : base(tag)
		{ }

		/// <inheritdoc/>
		public override string Name => Client.Properties.Resources.STE_LABEL_INSTRUMENTED_AREA_AVAILABILITY;

		/// <inheritdoc />
		protected override void GetUniqueProperties(TagConfiguration tagConfiguration)
		{
			var instrumentedArea = new EntityTagProperty
			{
				Name = Client.Properties.Resources.STE_LABEL_INSTRUMENTED_AREA,
				IsRequired = true
			};

			IEnumerable<EntityItem> entityItems = EntityItemHelper.GetInstrumentedAreas();
			instrumentedArea.SetItems(entityItems);

			tagConfiguration.Properties[InstrumentedAreaProperty] = instrumentedArea;
		}

		/// <inheritdoc />
		protected override bool GenerateTagFromUniqueProperties(TagConfiguration tagConfiguration, out string generated)
		{
			return GetEntityGuidFromProperty(tagConfiguration, InstrumentedAreaProperty, out generated);
		}
	}
}
