/*
 * Builds the full-justify parking permit availability tag on top of the shared availability
 * options. GetUniqueProperties offers a required permit, listed from the parking zone manager, and
 * an optional description. GenerateTagFromUniqueProperties writes the permit Guid and, when a
 * description was typed, one more part marked with the description indicator. The base GenerateTag
 * puts that text after the tag name and then adds the option parts.
 */
using System.Collections.Generic;
using Lantedor.ITS.DMS.Client.Multi.Properties;
using Lantedor.ITS.DMS.Common.Multi;
using Lantedor.ITS.DMS.Common.Multi.Util;

namespace Lantedor.ITS.DMS.Client.Multi.Configurators
{
	/// <summary>
	/// <see cref="TagConfigurator{T}"/> whose <see cref="ParkingPermitAvailabilityFullJustifyTag"/> has been specialized.
	/// </summary>
	public class ParkingPermitAvailabilityFullJustifyConfigurator : AvailabilityConfigurator<ParkingPermitAvailabilityFullJustifyTag>
	{
		public const string ParkingPermitProperty = "ParkingPermit";
		/// <summary>
		/// The key the description is stored under here and read back with in
		/// GenerateTagFromUniqueProperties, so both uses must stay the same.
		/// </summary>
		public const string ParkingDescription = "ParkingDescription";

		/// <summary>
		/// Initializes a new instance of the <see cref="ParkingPermitAvailabilityFullJustifyConfigurator"/> class.
		/// </summary>
		/// <param name="tag">The tag to use to generate the parking permit availability tag.</param>
		public ParkingPermitAvailabilityFullJustifyConfigurator(ParkingPermitAvailabilityFullJustifyTag tag) : base(tag)
		{ }

		/// <inheritdoc/>
		public override string Name => Client.Properties.Resources.STE_LABEL_PARKING_PERMIT_AVAILABILITY_FULL_JUSTIFY;

		/// <inheritdoc />
		protected override void GetUniqueProperties(TagConfiguration tagConfiguration)
		{
			var parkingPermit = new EntityTagProperty
			{
				Name = Client.Properties.Resources.STE_LABEL_LOT_PERMIT,
				IsRequired = true
			};

			IEnumerable<EntityItem> entityItems = EntityItemHelper.GetParkingPermits();
			parkingPermit.SetItems(entityItems);

			tagConfiguration.Properties[ParkingPermitProperty] = parkingPermit;
			tagConfiguration.Properties[ParkingDescription] = new TextTagProperty
			{
				Name = Client.Properties.Resources.STE_LABEL_DESCRIPTION,
				Value = string.Empty,
				PrependTag = AvailabilityTagHelper.DescriptionIndicator
			};
		}

		/// <inheritdoc />
		protected override bool GenerateTagFromUniqueProperties(TagConfiguration tagConfiguration, out string generated)
		{
			// With no permit chosen this returns false, and the base GenerateTag then returns
			// null, so no tag is made.
			if (!GetEntityGuidFromProperty(tagConfiguration, ParkingPermitProperty, out generated))
			{
				return false;
			}

			TextTagProperty parkingDescriptionProperty;
			// The description starts empty, and empty text has no value, so nothing is written
			// unless one is typed. With permit G and description "Lot A", the text becomes G, then
			// the separator, the indicator and Lot A.
			if (tagConfiguration.GetSelectedValueFromProperty(ParkingDescription, out parkingDescriptionProperty))
			{
				generated += ParseSeparator + parkingDescriptionProperty.PrependTag + parkingDescriptionProperty.Value;
			}

			return true;
		}
	}
}
