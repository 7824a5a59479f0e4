/*
 * Builds a configurator for a custom tag by looking up the tag's exact runtime type in a table of
 * factory delegates. The static TypeSwitch is filled once, with one Case per tag type.
 * GetConfigurator passes the tag to Switch, which calls the matching delegate, and casts the
 * result to ITagConfigurator.
 */
using System;
using Lantedor.ITS.DMS.Common.Multi;
using Lantedor.ITS.DMS.Client.Multi.Configurators;


namespace Lantedor.ITS.DMS.Client.Multi
{
    /// <summary>
    /// TagConfiguratorFactory class
    /// </summary>
    public static class TagConfiguratorFactory
    {
        /// <summary>
        /// Each Case registers one tag type. Registering the same type twice would make
        /// Dictionary.Add throw during type initialization. The order of Cases does not matter
        /// because lookup is by exact type.
        /// </summary>
        private static readonly TypeSwitch TypeSwitch = new TypeSwitch()
            .Case<ParkingZoneCapacityTag>(t => new ParkingZoneCapacityConfigurator(t))
            .Case<ParkingZoneOccupancyTag>(t => new ParkingZoneOccupancyConfigurator(t))
            .Case<ParkingZoneAvailabilityFullJustifyTag>(t => new ParkingZoneAvailabilityFullJustifyConfigurator(t))
            .Case<ParkingPermitAvailabilityFullJustifyTag>(t => new ParkingPermitAvailabilityFullJustifyConfigurator(t))
            .Case<ParkingZoneAvailabilityUnformattedTag>(t => new ParkingZoneAvailabilityUnformattedConfigurator(t))
            .Case<ParkingPermitAvailabilityUnformattedTag>(t => new ParkingPermitAvailabilityUnformattedConfigurator(t))
            .Case<BwtFullJustifyTag>(t => new BWTFullJustifyConfigurator(t))
            .Case<BwtUnformattedTag>(t => new BWTUnformattedConfigurator(t))
            .Case<CurrentDelayFullJustifyTag>(t => new CurrentDelayFullJustifyConfigurator(t))
            .Case<CurrentDelayUnformattedTag>(t => new CurrentDelayUnformattedConfigurator(t))
            .Case<TravelTimeFullJustifyTag>(t => new TravelTimeFullJustifyConfigurator(t))
            .Case<TravelTimeRangeFullJustifyTag>(t => new TravelTimeRangeFullJustifyConfigurator(t))
            .Case<UnformattedTravelTimeTag>(t => new TravelTimeUnformattedConfigurator(t))
            .Case<SimpleTextTag>(t => new SimpleTextConfigurator(t))
            .Case<InstrumentedAreaCapacityTag>(t => new InstrumentedAreaCapacityConfigurator(t))
            .Case<InstrumentedAreaAvailabilityTag>(t => new InstrumentedAreaAvailabilityConfigurator(t))
            .Case<InstrumentedAreaOccupancyTag>(t => new InstrumentedAreaOccupancyConfigurator(t));

        /// <summary>
        /// Gets the configurator.
        /// </summary>
        /// <param name="customTag">The custom tag.</param>
        /// <returns>ITagConfigurator.</returns>
        public static ITagConfigurator GetConfigurator<T>(T customTag) where T : CustomTag
        {
            // Returns null when the tag's type has no Case, or when the factory's result is not an
            // ITagConfigurator. A null tag throws ArgumentNullException from Switch.
            return TypeSwitch.Switch(customTag) as ITagConfigurator;
        }
    }

    public class TypeSwitch
    {
        readonly System.Collections.Generic.Dictionary<Type, Func<object, object>> m_matches = new System.Collections.Generic.Dictionary<Type, Func<object, object>>();
        public TypeSwitch Case<T>(Func<T, object> func) {
            // The cast cannot fail, because Switch only calls this delegate for objects whose
            // GetType() equals T.
            m_matches.Add(typeof(T), x => func((T)x)); 
            return this;
        }
        /// <summary>
        /// Matching uses the exact runtime type, not assignability, so an object of a subclass of
        /// SimpleTextTag finds no entry and yields null.
        /// </summary>
        public object Switch(object x) { if (x == null) throw new ArgumentNullException("x"); if (!m_matches.ContainsKey(x.GetType())) return null; return m_matches[x.GetType()](x); }
    }
}
