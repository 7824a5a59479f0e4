using System.Collections.Generic;
using Lantedor.ITS.DMS.Client.Multi.Properties;
using Lantedor.ITS.DMS.Common.Multi;

namespace Lantedor.ITS.DMS.Client.Multi.Configurators
{
	/// <summary>
	/// <see cref="TagConfigurator{T}"/> whose <see cref="ParkingZoneAvailabilityUnformattedTag"/> has been specialized.
	/// </summary>
	public class ParkingZoneAvailabilityUnformattedConfigurator : AvailabilityConfigurator<ParkingZoneAvailabilityUnformattedTag>
	{
		/// <summary>
		/// Property key written by GetUniqueProperties and read back by
		/// GenerateTagFromUniqueProperties; both must use the same string.
		/// </summary>
		public const string ParkingZoneProperty = "ParkingZone";

		/// <summary>
		/// Initializes a new instance of the <see cref="ParkingZoneAvailabilityUnformattedConfigurator"/> class.
		/// </summary>
		/// <param name="tag">The tag to use to generate the parking zones availability tag.</param>
		public ParkingZoneAvailabilityUnformattedConfigurator(ParkingZoneAvailabilityUnformattedTag tag) : base(tag)
		{ }

		/// <inheritdoc/>
		public override string Name => Client.Properties.Resources.STE_LABEL_PARKING_ZONE_AVAILABILITY_UNFORMATTED;

		/// <inheritdoc />
		protected override void GetUniqueProperties(TagConfiguration tagConfiguration)
		{
			var parkingZone = new EntityTagProperty
			{
				Name = Client.Properties.Resources.STE_LABEL_PARKING_ZONE,
				IsRequired = true
			};

			// The zone list is fetched each time properties are built, so it reflects zones
			// available at that moment.
			IEnumerable<EntityItem> entityItems = EntityItemHelper.GetParkingZones();
			parkingZone.SetItems(entityItems);

			tagConfiguration.Properties[ParkingZoneProperty] = parkingZone;
		}

		/// <inheritdoc />
		protected override bool GenerateTagFromUniqueProperties(TagConfiguration tagConfiguration, out string generated)
		{
			// The zone is the only unique property, so the result and success flag come straight
			// from the zone lookup.
			return GetEntityGuidFromProperty(tagConfiguration, ParkingZoneProperty, out generated);
		}
	}
}
