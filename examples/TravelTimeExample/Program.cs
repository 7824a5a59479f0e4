// Example for 003: configures the TravelTimeEngine against a travel-time service, waits for one discovery and
// one status update, and prints each route with its travel time and state.
using System;
using System.Linq;
using System.Threading;
using Lantedor.ITS.Common.TravelTimeEngine;

namespace TravelTimeExample
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: TravelTimeExample SERVICE_URL CLIENT_ID TOKEN [token|sharedsecret]");
                return 1;
            }

            // The engine's event handlers set these and the code below waits on them. Each stays
            // set once signaled, so an update raised before its wait starts is not missed.
            var inventoryUpdated = new ManualResetEventSlim();
            var statusUpdated = new ManualResetEventSlim();
            using (var engine = new TravelTimeEngine())
            {
                engine.InventoryUpdated += (s, e) => inventoryUpdated.Set();
                engine.StatusUpdated += (s, e) => statusUpdated.Set();

                var config = TravelTimeEngineConfiguration.GetDefaultConfiguration();
                // Trailing slashes are trimmed, so a URL ending in /api/ is stored ending in /api.
                config.ServiceUrl = args[0].TrimEnd('/');
                config.ClientId = args[1];
                config.Token = args[2];
                // Any fourth argument other than sharedsecret, in any letter case, keeps the
                // default authentication method.
                if (args.Length > 3 && args[3].Equals("sharedsecret", StringComparison.OrdinalIgnoreCase))
                {
                    config.AuthMethod = TravelTimeEngineConfiguration.AuthenticationMethod.SharedSecret;
                }
                engine.UpdateConfig(config);

                // The engine's own timers run discovery after 2 seconds and the first status update after 30.
                Console.WriteLine("Waiting for discovery and the first status update (about 30 seconds)...");
                // The waits run in order: discovery gets 20 seconds, then the status update up to
                // 60 more. If discovery times out, the status wait is skipped by short-circuit.
                // Either failure returns 2, and the using block still disposes the engine.
                if (!inventoryUpdated.Wait(TimeSpan.FromSeconds(20)) || !statusUpdated.Wait(TimeSpan.FromSeconds(60)))
                {
                    Console.WriteLine("The engine did not update in time.");
                    return 2;
                }

                Console.WriteLine($"{engine.GetNetworks().Count} network(s), {engine.GetOrganizations().Count} organization(s), " +
                    $"{engine.GetNodes().Count} node(s), {engine.GetLinks().Count} link(s), {engine.GetRoutes().Count} route(s)");
                foreach (var route in engine.GetRoutes().OrderBy(r => r.RouteName))
                {
                    // The 0.## format prints at most two decimals, e.g. 3.456 as 3.46 and 2 as 2.
                    Console.WriteLine($"{route.RouteName} ({route.GetShortName()}, {route.LengthMiles:0.##} mi): {route.TravelTimeDesc}, " +
                        $"{route.SpeedMphDesc} mph, state {route.GetTravelTimeState()}, historical {route.GetHistoricalVarianceState()}, " +
                        $"updated {route.LastUpdateDesc}");
                    foreach (var link in route.Links)
                    {
                        // A link with no start or end node prints an empty name there instead of
                        // throwing.
                        Console.WriteLine($"  {link.LinkName} ({link.StartNode?.NodeName} to {link.EndNode?.NodeName}): " +
                            $"{link.TravelTimeDesc}, state {link.GetTravelTimeState()}");
                    }
                }
            }

            return 0;
        }
    }
}
