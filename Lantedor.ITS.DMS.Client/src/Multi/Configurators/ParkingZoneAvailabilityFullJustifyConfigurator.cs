/*
 * Contributes the parking-zone-specific entries to a TagConfiguration for the full-justify
 * availability tag and builds its tag fragment from them. GetUniqueProperties adds a required
 * parking-zone picker and a description prefixed with "?". GenerateTagFromUniqueProperties reads
 * both back by the same keys and reports through its return value whether a fragment could be
 * built.
 */
using System.Collections.Generic;
using Lantedor.ITS.DMS.Client.Multi.Properties;
using Lantedor.ITS.DMS.Common.Multi;

namespace Lantedor.ITS.DMS.Client.Multi.Configurators
{
	/// <summary>
	/// <see cref="TagConfigurator{T}"/> whose <see cref="ParkingZoneAvailabilityFullJustifyTag"/> has been specialized.
	/// </summary>
	public class ParkingZoneAvailabilityFullJustifyConfigurator : AvailabilityConfigurator<ParkingZoneAvailabilityFullJustifyTag>
	{
		/// <summary>
		/// Dictionary keys written by GetUniqueProperties and read by
		/// GenerateTagFromUniqueProperties.
		/// </summary>
		public const string ParkingZoneProperty = "ParkingZone";
		public const string ParkingDescription = "ParkingDescription";

		/// <summary>
		/// Initializes a new instance of the <see cref="ParkingZoneAvailabilityFullJustifyConfigurator"/> class.
		/// </summary>
		/// <param name="tag">The tag to use to generate the parking zones availability tag.</param>
		public ParkingZoneAvailabilityFullJustifyConfigurator(ParkingZoneAvailabilityFullJustifyTag tag) : base(tag)
		{ }

		/// <inheritdoc/>
		public override string Name => Client.Properties.Resources.STE_LABEL_PARKING_ZONE_AVAILABILITY_FULL_JUSTIFY;

		/// <inheritdoc />
		protected override void GetUniqueProperties(TagConfiguration tagConfiguration)
		{
			var parkingZone = new EntityTagProperty
			{
				Name = Client.Properties.Resources.STE_LABEL_PARKING_ZONE,
				IsRequired = true
			};

			IEnumerable<EntityItem> entityItems = EntityItemHelper.GetParkingZones();
			parkingZone.SetItems(entityItems);

			tagConfiguration.Properties[ParkingZoneProperty] = parkingZone;
			// The "?" PrependTag is later placed between the separator and the description text.
			tagConfiguration.Properties[ParkingDescription] = new TextTagProperty
			{
				Name = Client.Properties.Resources.STE_LABEL_DESCRIPTION,
				Value = string.Empty,
				PrependTag = "?"
			};
		}

		/// <inheritdoc />
		protected override bool GenerateTagFromUniqueProperties(TagConfiguration tagConfiguration, out string generated)
		{
			// Failure to obtain a parking-zone GUID stops generation, and no description is added.
			if (!GetEntityGuidFromProperty(tagConfiguration, ParkingZoneProperty, out generated))
			{
				return false;
			}

			TextTagProperty parkingDescriptionProperty;
			// IsNullOrEmpty lets whitespace-only text through. For example, fragment F with "Lot
			// A" becomes F + ParseSeparator + "?Lot A".
			if (tagConfiguration.GetSelectedValueFromProperty(ParkingDescription, out parkingDescriptionProperty) &&
				!string.IsNullOrEmpty(parkingDescriptionProperty.Value))
			{
				generated += ParseSeparator + parkingDescriptionProperty.PrependTag + parkingDescriptionProperty.Value;
			}

			// Success is reported whether or not a description was appended.
			return true;
		}
	}
}
