/*
 * Loads a pay-by-plate provider through MEF from DLLs in the executable's folder, then creates its
 * engine and runs one command against it. If the engine is a PayServiceEngine, it first gets a new
 * instance id and the service name. The log handler is attached before configuration and
 * initialization so that their messages print. Configure fills the settings by reflection from the
 * command-line values, then InitializeEngine and ValidateVersion run. Run then loads the zones and
 * dispatches on the command. Returning from inside the usings disposes the engine, then the
 * container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Configuration;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Data;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Interfaces;

namespace PayServiceHost
{
    /// <summary>
    /// Does the platform's part for a pay-by-plate provider: finds the descriptor through MEF, creates and
    /// configures the engine, runs one call and prints what it returns and the engine's log messages.
    /// </summary>
    internal static class Program
    {
        private const string Usage = "Usage: PayServiceHost BASE_URI USERNAME PASSWORD ZONES_FILE (zones | plates ZONE_ID | expired PLATE [ZONE_ID...])";

        private static int Main(string[] args)
        {
            // "zones" needs five arguments, while "plates" and "expired" need a sixth: "expired
            // ABC123" gives six. An unknown command with six arguments passes this check and is
            // rejected by Run's default case.
            if (args.Length < 5 || (args[4] != "zones" && args.Length < 6))
            {
                Console.WriteLine(Usage);
                return 1;
            }

            var catalog = new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "Lantedor.Plugins.Pbp.*.dll");
            using (var container = new CompositionContainer(catalog))
            {
                // MEF's GetExportedValue throws unless exactly one matching descriptor is
                // exported.
                var descriptor = container.GetExportedValue<IPayServiceEngineDescriptor>();
                // When the attribute is absent, capabilities is null and the line prints empty
                // parentheses.
                var capabilities = descriptor.GetType().GetCustomAttribute<SupportedCapabilitiesAttribute>()?.Capabilities;
                Console.WriteLine($"Provider {descriptor.ServiceName} {descriptor.Id} ({capabilities})");

                using (var engine = descriptor.CreateEngine())
                {
                    // Other engine types keep their own id and name, and the id is a new GUID on
                    // each run.
                    if (engine is PayServiceEngine payServiceEngine)
                    {
                        payServiceEngine.InstanceId = Guid.NewGuid();
                        payServiceEngine.InstanceName = descriptor.ServiceName;
                    }

                    // GetBaseException shows the innermost exception's message instead of a
                    // wrapper's.
                    engine.LogMessage += (s, e) => Console.WriteLine($"  [{e.Severity}] {e.ServiceName}: {e.Message}"
                        + (e.Exception != null ? $" ({e.Exception.GetBaseException().Message})" : string.Empty));

                    // The keys must equal the settings property names, because Configure matches
                    // them by property.Name.
                    Configure(engine, new Dictionary<string, string>
                    {
                        ["BaseUri"] = args[0],
                        ["Username"] = args[1],
                        ["Password"] = args[2],
                        ["PermitTypesFilePath"] = args[3]
                    });
                    engine.InitializeEngine();
                    Console.WriteLine($"Version valid: {engine.ValidateVersion()}");

                    return Run(engine, args[4], args.Skip(5).ToArray());
                }
            }
        }

        /// <summary>
        /// Fills the engine's settings object by its labelled properties, printing each localized label.
        /// </summary>
        private static void Configure(IPayServiceEngine engine, IDictionary<string, string> values)
        {
            // Values are set on the object the getter returned, and that object is assigned back
            // through the setter once, after the loop.
            var settings = engine.Configuration;
            foreach (var property in settings.GetType().GetProperties())
            {
                var label = property.GetCustomAttribute<LabelAttribute>();
                // Properties without a Label, or with no value in the dictionary, are left as they
                // are, and SetValue throws if the property cannot take a string.
                if (label == null || !values.TryGetValue(property.Name, out var value))
                {
                    continue;
                }

                property.SetValue(settings, value);
                // Only the printed value is masked; the real password has already been set.
                var isPassword = property.GetCustomAttribute<SettingTypeAttribute>()?.Type == SettingType.Password;
                Console.WriteLine($"{engine.GetLocalizedString(label.Key, CultureInfo.CurrentUICulture)}: {(isPassword ? "****" : value)}");
            }

            engine.Configuration = settings;
        }

        private static int Run(IPayServiceEngine engine, string command, string[] arguments)
        {
            // The zones are loaded for every command, and a null result counts as an empty list.
            var zones = engine.GetPayServiceZones()?.ToList() ?? new List<PayServiceZone>();
            switch (command)
            {
                case "zones":
                    Console.WriteLine($"{zones.Count} zones:");
                    zones.ForEach(zone => Console.WriteLine($"  {zone.Id}  {zone.Name}"));
                    return 0;

                case "plates":
                    // The zone id must match exactly, since the string comparison is
                    // case-sensitive.
                    var zoneToList = zones.FirstOrDefault(zone => zone.Id == arguments[0]);
                    if (zoneToList == null)
                    {
                        Console.WriteLine($"No zone {arguments[0]} in the zones file.");
                        return 1;
                    }

                    // Only the first batch is printed, and the continuation token is shown but not
                    // followed.
                    var plates = engine.GetFullPlateInfoForZone(zoneToList, out var continuationToken).ToList();
                    Console.WriteLine($"{plates.Count} plates paid today in {zoneToList.Id} {zoneToList.Name} (token {continuationToken}):");
                    plates.ForEach(plate => Console.WriteLine(
                        $"  {plate.PlateNumber}  permit {plate.PermitId}  {plate.EffectiveDate:u} to {plate.ExpiryDate:u}"));
                    return 0;

                case "expired":
                    // Extra arguments narrow the zones, and ids not in the list are silently
                    // dropped: for "expired ABC Z1 Z9" with zones Z1 and Z2, only Z1 is checked.
                    var zonesToCheck = arguments.Length > 1 ? zones.Where(zone => arguments.Skip(1).Contains(zone.Id)).ToList() : zones;
                    var isExpired = engine.IsPlateExpired(zonesToCheck, arguments[0]);
                    Console.WriteLine($"Plate {arguments[0]} expired in {string.Join(", ", zonesToCheck.Select(zone => zone.Id))}: {isExpired}");
                    return 0;

                default:
                    Console.WriteLine(Usage);
                    return 1;
            }
        }
    }
}
