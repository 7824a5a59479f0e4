using System.Collections.Generic;
using Lantedor.ITS.DMS.Client.Multi.Properties;
using Lantedor.ITS.DMS.Common.Multi;

namespace Lantedor.ITS.DMS.Client.Multi.Configurators
{
	/// <summary>
	/// <see cref="TagConfigurator{T}"/> whose <see cref="ParkingPermitAvailabilityUnformattedTag"/> has been specialized.
	/// </summary>
	public class ParkingPermitAvailabilityUnformattedConfigurator : AvailabilityConfigurator<ParkingPermitAvailabilityUnformattedTag>
	{
		public const string ParkingPermitProperty = "ParkingPermit";

		/// <summary>
		/// Initializes a new instance of the <see cref="ParkingPermitAvailabilityUnformattedConfigurator"/> class.
		/// </summary>
		/// <param name="tag">The tag to use to generate the parking permit availability tag.</param>
		public ParkingPermitAvailabilityUnformattedConfigurator(ParkingPermitAvailabilityUnformattedTag tag) : base(tag)
		{ }

		/// <inheritdoc/>
		public override string Name => Client.Properties.Resources.STE_LABEL_PARKING_PERMIT_AVAILABILITY_UNFORMATTED;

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
		}

		/// <inheritdoc />
		protected override bool GenerateTagFromUniqueProperties(TagConfiguration tagConfiguration, out string generated)
		{
			return GetEntityGuidFromProperty(tagConfiguration, ParkingPermitProperty, out generated);
		}
	}
}
