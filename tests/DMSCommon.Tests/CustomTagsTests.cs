/*
 * Checks that the product's custom MULTI tags are replaced with live values. Each test seeds the
 * in-process Engine with entities or request handlers, lets a manager gather them, and passes a
 * message through CustomTagsReplacementListener with the tag under test. Managers that fetch in
 * the background are polled with WaitUntil before the assertion. xUnit builds a new instance for
 * every test, so each test starts with its own empty Engine. The last test covers colour tags
 * being dropped when a library message is inherited by a monochrome sign.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DMSComms.Graphics;
using ITSCommon.Serialization;
using Lantedor.ITS.Common.TravelTimeEngine;
using Lantedor.ITS.Common.TravelTimeEngine.Public.RequestModels;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Common.Extensions;
using Lantedor.ITS.DMS.Common.Managers;
using Lantedor.ITS.DMS.Common.Models;
using Lantedor.ITS.DMS.Common.Multi;
using Lantedor.LicensePlateManagement.Plugins.FreeFlow.Common.DataContract;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Xunit;

namespace DMSCommon.Tests
{
    /// <summary>
    /// The product's own MULTI tags, replaced by the live values the managers gather from the
    /// platform (the stand-in engine), as the server plug-in joins them.
    /// </summary>
    public class CustomTagsTests
    {
        /// <summary>
        /// The Free Flow role is created with this plugin type, and the tenant occupancy handler is
        /// registered on that role's guid.
        /// </summary>
        private static readonly Guid FreeFlowPluginType = new Guid("1FE781D0-C262-4477-815A-F0D1BE60DD06");

        private readonly Engine m_engine = new Engine();

        /// <summary>
        /// The condition is checked before any wait, so one that already holds returns at once.
        /// Otherwise it is polled every 100 ms, and the test fails through the assertion once the
        /// elapsed time reaches the given number of seconds.
        /// </summary>
        internal static void WaitUntil(Func<bool> condition, int seconds)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(seconds), "timed out");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// A new listener is built over just the given tags, so any other custom tag in the text is
        /// not one it knows. DMSColor.Amber is passed as the colour argument.
        /// </summary>
        private static string Replace(string multi, params CustomTag[] tags)
        {
            return new CustomTagsReplacementListener(tags).ReplaceCustomTags(multi, DMSColor.Amber);
        }

        [Fact]
        public void TravelTimeTagShowsTheRouteFromATravelTimePlugin()
        {
            var role = new Role("Travel times", RoleType.Plugin, Constants.TravelTimePluginIdentifier);
            m_engine.AddEntity(role);
            var now = DateTime.UtcNow;
            // The status is stamped with the current UTC date and time in the yyyyMMdd and HHmmss
            // forms that TmddTime holds.
            var route = new Route
            {
                RouteId = "north-to-lane-4",
                RouteName = "North",
                Status = new RouteStatus
                {
                    TravelTime = 17 * 60 + 10,
                    Any = new RouteStatusExt { RouteTravelTimeScore = new RouteTravelTimeScore { Score = 80 }, RouteDelay = new RouteDelay() },
                    LastUpdateTime = new TmddTime { Date = now.ToString("yyyyMMdd"), Time = now.ToString("HHmmss") }
                }
            };
            // Every GetTtEntities request sent to the role is answered with this one route. The
            // manager's view therefore comes only from here.
            m_engine.RequestManager.AddRequestHandler<GetTtEntities.Request, GetTtEntities.Response>(role.Guid,
                request => new GetTtEntities.Response { Success = true, Routes = new List<Route> { route } });

            using (var travelTimes = new TravelTimesManager(m_engine))
            {
                travelTimes.Initialize();
                WaitUntil(() => travelTimes.GetRoute("north-to-lane-4") != null, 30);

                // 17 × 60 + 10 = 1030 seconds is expected as 17, so the extra 10 seconds do not
                // show. The tag names the route as "North-To-Lane-4", while its id is lower case,
                // yet the tag still resolves.
                Assert.Equal("[jl3]DOWNTOWN 17 MIN", Replace("[jl3]DOWNTOWN [tt1:North-To-Lane-4] MIN", new UnformattedTravelTimeTag(travelTimes)));
            }
        }

        [Fact]
        public void ParkingZoneTagShowsTheAvailabilityInItsThresholdColour()
        {
            var zone = new ParkingZone("Lot A") { Capacity = 50, Occupancy = new ParkingZoneOccupancy(50, 45) };
            m_engine.AddEntity(zone);

            using (var parking = new ParkingZoneManager(m_engine))
            {
                parking.FetchParkingZonesAndPermits();
                WaitUntil(() => parking.GetParkingZone(zone.Guid) != null, 10);

                // Of 50 places, 45 are taken, which leaves the 5 shown. 5 is below the first
                // threshold of 10, so it is coloured 3 rather than the 2 of the 30 threshold. The
                // expected text then closes with [cf9].
                Assert.Equal("FREE [cf3]5[cf9]", Replace($"FREE [pau<P>{zone.Guid}<P>&10&3<P>&30&2]", new ParkingZoneAvailabilityUnformattedTag(parking)));

                // The zones listed are those of the moment they were asked for.
                var zones = parking.GetParkingZones();
                var other = new ParkingZone("Lot B") { Capacity = 20, Occupancy = new ParkingZoneOccupancy(20, 5) };
                m_engine.AddEntity(other);
                WaitUntil(() => parking.GetParkingZone(other.Guid) != null, 10);
                Assert.DoesNotContain(zones, z => z.Guid == other.Guid);
            }
        }

        /// <summary>
        /// The lot's places not allocated to a permit (100 less 40) go to the unassigned row, whose
        /// 20 vehicles leave 40 free.
        /// </summary>
        [Fact]
        public void PermitTagShowsTheFreePlacesOfTheUnassignedRow()
        {
            var role = new Role("Free Flow", RoleType.Plugin, FreeFlowPluginType);
            m_engine.AddEntity(role);
            m_engine.RequestManager.AddRequestHandler<TenantOccupancyRequest, TenantOccupancyResponse>(role.Guid, request => new TenantOccupancyResponse
            {
                Successful = true,
                ParkingLotOccupancies = new List<ParkingLotOccupancy>
                {
                    new ParkingLotOccupancy
                    {
                        ParkingLotId = Guid.NewGuid(), ParkingLotName = "Garage", Capacity = 100, Occupancy = 50,
                        PermitUsages = new List<PermitUsage>
                        {
                            new PermitUsage { PermitId = Guid.NewGuid(), PermitName = "Staff", Allocated = 40, Usage = 30 },
                            new PermitUsage { PermitId = Guid.Empty, PermitName = "Visitors", Usage = 20 }
                        }
                    }
                }
            });

            using (var parking = new ParkingZoneManager(m_engine))
            {
                parking.FetchParkingZonesAndPermits();
                var permits = parking.GetParkingPermits().ToList();
                // A permit is listed under its lot's name and its own name, joined with a slash.
                var staff = permits.Single(p => p.PermitName == "Garage/Staff");
                var visitors = permits.Single(p => p.PermitName == "Garage/Visitors");

                var tag = new ParkingPermitAvailabilityUnformattedTag(parking);
                // Staff has 40 allocated and 30 used, which leaves 10. Visitors receive the lot's
                // 60 unallocated places, and its 20 used leave 40.
                Assert.Equal("10 STAFF 40 VISITORS", Replace($"[permitA<P>{staff.PermitId}] STAFF [permitA<P>{visitors.PermitId}] VISITORS", tag));
            }
        }

        [Fact]
        public void UnknownPermitIdFailsTheWholeMessage()
        {
            using (var parking = new ParkingZoneManager(m_engine))
            {
                // No handler is registered and the id is new, so the expected result is an empty
                // string for the whole message, not just a blank in place of the tag.
                Assert.Equal("", Replace($"STAFF [permitA<P>{Guid.NewGuid()}]", new ParkingPermitAvailabilityUnformattedTag(parking)));
            }
        }

        [Fact]
        public void InstrumentedAreaTagShowsItsOccupancy()
        {
            // The area's state is the serialized status. The tag is expected to show CurrentCount,
            // 37, not the capacity of 80.
            var area = new CustomEntity("Tunnel", Constants.InstrumentedAreaEntity)
            {
                State = SerializationHelper.Serialize(new InstrumentedAreaStatus { Capacity = 80, CurrentCount = 37 })
            };
            m_engine.AddEntity(area);

            using (var areas = new InstrumentedAreaManager(m_engine))
            {
                areas.FetchInstrumentedAreas();
                WaitUntil(() => areas.GetInstrumentedArea(area.Guid) != null, 10);

                Assert.Equal("IN TUNNEL: 37", Replace($"IN TUNNEL: [iaocc:{area.Guid}]", new InstrumentedAreaOccupancyTag(areas)));
            }
        }

        [Fact]
        public void SimpleTextTagShowsTheTextCutToItsLength()
        {
            var config = new PluginConfiguration();
            var text = new SimpleText { Name = "Incident", MaxContentLength = 8 };
            config.AddSimpleText(text);
            config.EditSimpleText(text.Guid, "CRASH AHEAD");
            var simpleTexts = new SimpleTextManager();
            // No engine is involved: the manager takes its texts from the configuration handed to
            // it, so no wait is needed before replacing.
            simpleTexts.UpdateConfiguration(config);

            // MaxContentLength 8 keeps the first eight characters of "CRASH AHEAD", which gives
            // "CRASH AH". The leading [jl3] passes through unchanged.
            Assert.Equal("[jl3]CRASH AH", Replace($"[jl3][mpu:{text.Guid}]", new SimpleTextTag(simpleTexts)));
        }

        [Fact]
        public void ColourTagIsRemovedForAMonochromeSign()
        {
            var shared = new DMSLibraryMsg(Guid.NewGuid(), "Shared") { Msg = new DMSComms.DMSMessage { Multi = "[cf3]SLOW[nl]DOWN" } };
            var config = new DMSConfiguration { ColorScheme = DmsGraphicType.monochome1bit };

            // Inheriting under the monochrome colour scheme is expected to drop the [cf3] colour
            // tag from the copied MULTI text while keeping the [nl] line break.
            var msg = new DMSLibraryMsg(Guid.NewGuid(), "Own").InheritFromMsg(shared, config);

            Assert.Equal("SLOW[nl]DOWN", msg.Msg.Multi);
        }
    }
}
