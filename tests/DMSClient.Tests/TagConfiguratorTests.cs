using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DMSComms.Graphics;
using ITSCommon.Serialization;
using Lantedor.ITS.Common.TravelTimeEngine;
using Lantedor.ITS.Common.TravelTimeEngine.Public.RequestModels;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.Multi;
using Lantedor.ITS.DMS.Client.Multi.Properties;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Communication;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Common.Managers;
using Lantedor.ITS.DMS.Common.Models;
using Lantedor.ITS.DMS.Common.Multi;
using Lantedor.ITS.DMS.Common.Multi.Util;
using Lantedor.LicensePlateManagement.Plugins.FreeFlow.Common.DataContract;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Workspace;
using Xunit;
using Resources = Lantedor.ITS.DMS.Client.Properties.Resources;

namespace DMSClient.Tests
{
    /// <summary>
    /// The platform as the client sees it: a travel-time plug-in with a route, parking zones, a
    /// Free Flow plug-in with a permit, an instrumented area and a sign whose DMS plug-in serves a
    /// simple text; the client's services joined as the module joins them, and the managers
    /// holding what they gathered.
    /// </summary>
    public sealed class ClientPlatform
    {
        public readonly Engine Engine = new Engine();

        public readonly CustomEntity Sign;

        public ClientPlatform()
        {
            var travelTimes = new Role("Travel times", RoleType.Plugin, Constants.TravelTimePluginIdentifier);
            Engine.AddEntity(travelTimes);
            var now = DateTime.UtcNow;
            // The travel time is 1030 s, which the tags show as 17, or as the range 15-20. The
            // delay is 720 s, shown as 12, and as "12 MINS" by the BWT tags.
            var route = new Route
            {
                RouteId = "north-to-lane-4",
                RouteName = "North",
                Status = new RouteStatus
                {
                    TravelTime = 17 * 60 + 10,
                    Any = new RouteStatusExt { RouteTravelTimeScore = new RouteTravelTimeScore { Score = 80 }, RouteDelay = new RouteDelay { Current = 12 * 60 } },
                    LastUpdateTime = new TmddTime { Date = now.ToString("yyyyMMdd"), Time = now.ToString("HHmmss") }
                }
            };
            // This handler answers every entity request with the one route, whatever the request
            // asks for.
            Engine.RequestManager.AddRequestHandler<GetTtEntities.Request, GetTtEntities.Response>(travelTimes.Guid,
                request => new GetTtEntities.Response { Success = true, Routes = new List<Route> { route } });

            // Free places: A 5 of 50, B none, C all 20, D 30 of 50.
            Engine.AddEntity(new ParkingZone("Lot A") { Capacity = 50, Occupancy = new ParkingZoneOccupancy(50, 45) });
            // Lot B, with no free place, and Lot C, with every place free, are the edge cases the
            // availability-options test uses for its FULL and EMPTY texts.
            Engine.AddEntity(new ParkingZone("Lot B") { Capacity = 50, Occupancy = new ParkingZoneOccupancy(50, 50) });
            Engine.AddEntity(new ParkingZone("Lot C") { Capacity = 20, Occupancy = new ParkingZoneOccupancy(20, 0) });
            Engine.AddEntity(new ParkingZone("Lot D") { Capacity = 50, Occupancy = new ParkingZoneOccupancy(50, 20) });

            // This fixed identifier marks the Free Flow plug-in role, and the occupancy handler
            // below is registered under the role's guid.
            var freeFlow = new Role("Free Flow", RoleType.Plugin, new Guid("1FE781D0-C262-4477-815A-F0D1BE60DD06"));
            Engine.AddEntity(freeFlow);
            Engine.RequestManager.AddRequestHandler<TenantOccupancyRequest, TenantOccupancyResponse>(freeFlow.Guid, request => new TenantOccupancyResponse
            {
                Successful = true,
                ParkingLotOccupancies = new List<ParkingLotOccupancy>
                {
                    new ParkingLotOccupancy
                    {
                        // The permit's tags use Allocated less Usage, 40 - 30 = 10, and list it as
                        // "Garage/Staff", the lot name and permit name joined by a slash.
                        ParkingLotId = Guid.NewGuid(), ParkingLotName = "Garage", Capacity = 100, Occupancy = 30,
                        PermitUsages = new List<PermitUsage> { new PermitUsage { PermitId = Guid.NewGuid(), PermitName = "Staff", Allocated = 40, Usage = 30 } }
                    }
                }
            });

            // The area's state is serialized XML: availability is Capacity less CurrentCount, 80 -
            // 37 = 43.
            Engine.AddEntity(new CustomEntity("Tunnel", Constants.InstrumentedAreaEntity)
            {
                State = SerializationHelper.Serialize(new InstrumentedAreaStatus { Capacity = 80, CurrentCount = 37 })
            });

            var dms = new Role("DMS", RoleType.Plugin, Constants.PluginIdentifier);
            Engine.AddEntity(dms);
            Sign = new CustomEntity("DMS-1", Constants.DmsEntityTypeIdentifier)
            {
                Xml = SerializationHelper.Serialize(new DMSConfiguration { PluginGuid = dms.Guid })
            };
            Engine.AddEntity(Sign);
            var configuration = new PluginConfiguration();
            var text = new SimpleText { Name = "Incident", MaxContentLength = 20 };
            configuration.AddSimpleText(text);
            // "CRASH AHEAD" has 11 characters, within the MaxContentLength of 20.
            configuration.EditSimpleText(text.Guid, "CRASH AHEAD");
            var simpleTexts = new SimpleTextManager();
            simpleTexts.UpdateConfiguration(configuration);
            // The manager answers placeholder requests from the configuration it was given, so the
            // simple-text tag resolves to the text set above.
            Engine.RequestManager.AddRequestHandler<GetSimpleTextPlaceholdersRequest, GetSimpleTextPlaceholdersResponse>(dms.Guid, simpleTexts.OnGetSimpleTextRequest);

            // As DMSClientModule.Load joins the services; the managers are created with the tags.
            IoC.InitializeWithWorkspace(new Workspace(Engine));
            // The travel-time manager is started explicitly; the wait loop below depends on its
            // routes appearing.
            IoC.GetInstance<ITravelTimesManager>().Initialize();
            Configurators = IoC.GetInstance<ITagConfiguratorManager>();
            // Rather than wait for their timers.
            IoC.GetInstance<IParkingZoneManager>().FetchParkingZonesAndPermits();
            IoC.GetInstance<IInstrumentedAreaManager>().FetchInstrumentedAreas();

            // The loop polls every 200 ms until one route, all four zones, a permit and an area
            // are listed. A failed assertion here fails the fixture, and with it every test in the
            // class.
            var watch = Stopwatch.StartNew();
            while (!(EntityItemHelper.GetRoutes().Any() && EntityItemHelper.GetParkingZones().Count() == 4 &&
                     EntityItemHelper.GetParkingPermits().Any() && EntityItemHelper.GetInstrumentedAreas().Any()))
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(40), "the managers gathered nothing");
                Thread.Sleep(200);
            }
        }

        public ITagConfiguratorManager Configurators { get; }

        /// <summary>
        /// The configurator of a tag type as the message editor lists it, working for the sign.
        /// </summary>
        public ITagConfigurator Configurator(Type tagType)
        {
            // Single throws unless exactly one configurator has this tag type. The sign's guid is
            // set before each use because configuration and tag generation work for that sign.
            var configurator = Configurators.TagConfigurators.Single(c => c.CustomTagType == tagType);
            configurator.EntityGuid = Sign.Guid;
            return configurator;
        }

        /// <summary>
        /// The message as the server plug-in sends it to a sign, with the tags the client holds.
        /// </summary>
        public static string Replace(string multi)
        {
            // Every CustomTag in the container takes part. Amber is the default colour: the
            // availability test shows coloured counts followed by a colour tag that returns to it.
            return new CustomTagsReplacementListener(IoC.GetInstance<IEnumerable<CustomTag>>()).ReplaceCustomTags(multi, DMSColor.Amber);
        }
    }

    public class TagConfiguratorTests : IClassFixture<ClientPlatform>
    {
        private readonly ClientPlatform m_platform;

        public TagConfiguratorTests(ClientPlatform platform)
        {
            m_platform = platform;
        }

        /// <summary>
        /// Single requires exactly one entity property and exactly one item with the name, so a
        /// name the managers never gathered fails here.
        /// </summary>
        private static void Select(TagConfiguration configuration, string entityName)
        {
            var entity = configuration.Properties.Values.OfType<EntityTagProperty>().Single();
            entity.EntityGuid = entity.Items.Single(item => item.Name == entityName).Guid;
        }

        [Theory]
        [InlineData(typeof(UnformattedTravelTimeTag), "North", "17")]
        [InlineData(typeof(TravelTimeFullJustifyTag), "North", "[jl2]DOWNTOWN[jl4]17")]
        [InlineData(typeof(TravelTimeRangeFullJustifyTag), "North", "[jl2]DOWNTOWN[jl4]15-20")]
        [InlineData(typeof(BwtUnformattedTag), "North", "12 MINS")]
        [InlineData(typeof(BwtFullJustifyTag), "North", "[jl2]DOWNTOWN[jl4]12 MINS")]
        [InlineData(typeof(CurrentDelayUnformattedTag), "North", "12")]
        [InlineData(typeof(CurrentDelayFullJustifyTag), "North", "[jl2]DOWNTOWN[jl4]12")]
        [InlineData(typeof(ParkingZoneCapacityTag), "Lot A", "50")]
        [InlineData(typeof(ParkingZoneOccupancyTag), "Lot A", "45")]
        [InlineData(typeof(ParkingZoneAvailabilityUnformattedTag), "Lot A", "5")]
        [InlineData(typeof(ParkingZoneAvailabilityFullJustifyTag), "Lot A", "[jl2]DOWNTOWN[jl4]5")]
        [InlineData(typeof(ParkingPermitAvailabilityUnformattedTag), "Garage/Staff", "10")]
        [InlineData(typeof(ParkingPermitAvailabilityFullJustifyTag), "Garage/Staff", "[jl2]DOWNTOWN[jl4]10")]
        [InlineData(typeof(InstrumentedAreaCapacityTag), "Tunnel", "80")]
        [InlineData(typeof(InstrumentedAreaOccupancyTag), "Tunnel", "37")]
        [InlineData(typeof(InstrumentedAreaAvailabilityTag), "Tunnel", "43")]
        [InlineData(typeof(SimpleTextTag), "Incident", "CRASH AHEAD")]
        public void A_tag_built_from_its_configuration_shows_the_value_of_the_chosen_entity(Type tagType, string entityName, string expected)
        {
            var configurator = m_platform.Configurator(tagType);
            var configuration = configurator.GetConfiguration();
            Select(configuration, entityName);
            // Full-justify tags then show the description left-justified and the value
            // right-justified, as in [jl2]DOWNTOWN[jl4]17.
            foreach (var description in configuration.Properties.Values.OfType<TextTagProperty>().Where(p => p.Name == Resources.STE_LABEL_DESCRIPTION))
            {
                description.Value = "DOWNTOWN";
            }

            Assert.Equal(expected, ClientPlatform.Replace(configurator.GenerateTag(configuration)));
        }

        [Fact]
        public void A_travel_time_range_tag_with_the_default_empty_description_keeps_its_range()
        {
            var configurator = m_platform.Configurator(typeof(TravelTimeRangeFullJustifyTag));
            var configuration = configurator.GetConfiguration();
            Select(configuration, "North");

            // With the description left empty, the two justification tags sit side by side and the
            // range stays 15-20.
            Assert.Equal("[jl2][jl4]15-20", ClientPlatform.Replace(configurator.GenerateTag(configuration)));
        }

        [Fact]
        public void Availability_options_colour_the_count_or_replace_it_when_full_or_empty()
        {
            var configurator = m_platform.Configurator(typeof(ParkingZoneAvailabilityUnformattedTag));
            var configuration = configurator.GetConfiguration();
            var options = configuration.Properties.Values;
            options.OfType<ListTagProperty>().Single(p => p.PrependTag == AvailabilityTagHelper.DefaultMessageColorIndicator).Value = DMSColor.Green;
            options.OfType<TextTagProperty>().Single(p => p.PrependTag == AvailabilityTagHelper.MaxMessageIndicator).Value = "FULL";
            options.OfType<ListTagProperty>().Single(p => p.PrependTag == AvailabilityTagHelper.MaxColorIndicator).Value = DMSColor.Magenta;
            options.OfType<TextTagProperty>().Single(p => p.PrependTag == AvailabilityTagHelper.EmptyMessageIndicator).Value = "EMPTY";
            // The threshold of 10 with Yellow colours Lot A's 5 free places. Lot D's 30 is above
            // it and takes the Green default, Lot B with none free shows FULL in magenta, and Lot
            // C with all free shows EMPTY with no colour tags.
            options.OfType<ThresholdTagProperty>().Single().Thresholds.Add(new ThresholdTagHolder(10, DMSColor.Yellow, ""));

            // The projection runs lazily while Assert.Equal enumerates it. Each item selects its
            // zone in the shared configuration just before generating, so items must be built in
            // order.
            var shown = new[] { "Lot A", "Lot B", "Lot C", "Lot D" }.Select(zone =>
            {
                Select(configuration, zone);
                return ClientPlatform.Replace(configurator.GenerateTag(configuration));
            });

            Assert.Equal(new[] { "[cf2]5[cf9]", "[cf6]FULL[cf9]", "EMPTY", "[cf3]30[cf9]" }, shown);
        }

        [Fact]
        public void A_configuration_without_its_required_entity_gives_no_tag()
        {
            foreach (var configurator in m_platform.Configurators.TagConfigurators)
            {
                configurator.EntityGuid = m_platform.Sign.Guid;
                var configuration = configurator.GetConfiguration();
                // Every configurator has exactly one entity property, and it must be marked
                // required.
                var entity = configuration.Properties.Single(p => p.Value is EntityTagProperty);
                Assert.True(entity.Value.IsRequired);
                configuration.Properties.Remove(entity.Key);

                // With the required entity property removed, GenerateTag returns null instead of a
                // tag.
                Assert.Null(configurator.GenerateTag(configuration));
            }
        }
    }
}
