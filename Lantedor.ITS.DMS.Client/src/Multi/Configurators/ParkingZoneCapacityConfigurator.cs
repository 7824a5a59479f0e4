/*
 * Offers a choice of parking zone and turns it into MULTI tag text for parking zone capacity.
 * GetConfiguration supplies a required entity property under the ParkingZone key, filled with the
 * parking zones from EntityItemHelper, and GenerateTag reads that same key back.
 */
using System;
using Lantedor.ITS.DMS.Common.Multi;
using Lantedor.ITS.DMS.Client.Multi.Properties;

namespace Lantedor.ITS.DMS.Client.Multi.Configurators
{
	public class ParkingZoneCapacityConfigurator : TagConfigurator<ParkingZoneCapacityTag>
	{
		private const string ParkingZoneProperty = "ParkingZone";

		public override string Name => Lantedor.ITS.DMS.Client.Properties.Resources.STE_LABEL_PARKING_ZONE_CAPACITY;

		public ParkingZoneCapacityConfigurator(ParkingZoneCapacityTag tag) : base(tag)
		{
		}
		public override TagConfiguration GetConfiguration()
		{
			var parkingZone = new EntityTagProperty
			{
				Name = Lantedor.ITS.DMS.Client.Properties.Resources.STE_LABEL_PARKING_ZONE,
				IsRequired = true
			};
			var entities = EntityItemHelper.GetParkingZones();
			parkingZone.SetItems(entities);


			var configuration = new TagConfiguration
			{
				Properties =
				{
					{ParkingZoneProperty, parkingZone}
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

			if (tagConfiguration.Properties.TryGetValue(ParkingZoneProperty, out TagProperty property) &&
				property is EntityTagProperty prop)
			{
				// The result has the form "[<Tag>:<zone guid>]"; a missing or differently typed
				// property yields null instead.
				return $"[{Tag}:{prop.EntityGuid}]";
			}
			return null;
		}
	}
}
