using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins;
using Xunit;
using LmuPlugin = LMU_SessionDataPlugin.LMU_SessionDataPlugin;

namespace Tests
{
    /// <summary>
    /// The game's REST interface, as the plug-in reaches it.
    /// </summary>
    public sealed class LmuServer : IDisposable
    {
        public TestServer Server { get; } = new TestServer("http://localhost:6397/");

        public void Dispose() => Server.Dispose();
    }

    /// <summary>
    /// Runs the plug-in as the host does: Init, DataUpdate per frame, its own one-second timer, End.
    /// </summary>
    public class LmuSessionDataPluginTests : IClassFixture<LmuServer>, IDisposable
    {
        private const string Sessions = "/rest/sessions";
        private const string PitStop = "/rest/strategy/pitstop-estimate";
        private const string Tires = "/rest/garage/UIScreen/TireManagement";
        private const string RepairAndRefuel = "/rest/garage/UIScreen/RepairAndRefuel";
        private const string Standings = "/rest/watch/standings";
        private const string SessionSetup = "/rest/garage/UIScreen/SessionSetup";

        private static readonly string[] SessionProperties =
        {
            "Session.TrackSurface.Practice", "Session.TrackSurface.Quali", "Session.TrackSurface.Race", "Session.TimeScale",
            "Session.TireWarmers", "Session.TireWear", "Session.FuelUsage", "Session.TrackLimits.PointsAllowed",
            "Session.DamageSimulation", "Session.MechanicalFailures", "Session.TrackLimits.Rules", "Session.FlagRules",
            "Session.Weather.TimeScale", "Session.Weather", "Session.TrackSurface.Practice.TimeScale",
            "Session.TrackSurface.Quali.TimeScale", "Session.TrackSurface.Race.TimeScale",
            "PitStopEstimate.Damage", "PitStopEstimate.DriverSwap", "PitStopEstimate.Fuel", "PitStopEstimate.Penalties",
            "PitStopEstimate.Tires", "PitStopEstimate.Total", "PitStopEstimate.VE", "Tires.MaxTiresAvailable",
            "Tires.NewTiresAvailable", "Race.GapToClassLeader", "Race.GapToOverallLeader", "Race.GapToNextDriver", "Track.Corners"
        };

        private readonly TestServer _server;
        private readonly List<(LmuPlugin Plugin, PluginManager Manager)> _started = new List<(LmuPlugin, PluginManager)>();

        public LmuSessionDataPluginTests(LmuServer lmu)
        {
            _server = lmu.Server;
            ServeSessions("Preset: Heavy");
            _server.Set(PitStop, JsonConvert.SerializeObject(new { damage = 12.345, fuel = 18.64, penalties = 5, tires = 21.5, total = 29.871, ve = 0.4567 }));
            ServeTires(8);
            _server.Set(RepairAndRefuel, JsonConvert.SerializeObject(new { racePosition = new { gapToFirstInClassTime = 3.482 } }));
            _server.Set(Standings, JsonConvert.SerializeObject(new object[]
            {
                new { player = false, timeBehindLeader = 0, timeBehindNext = 0 },
                new { player = true, timeBehindLeader = 7.204, timeBehindNext = 1.25 },
                new { player = false, timeBehindLeader = 9.87, timeBehindNext = 2.666 }
            }));
            _server.Set(SessionSetup, JsonConvert.SerializeObject(new { trackInfo = new { corners = 17 } }));
            _server.Requests.Clear();
        }

        private void ServeSessions(string practiceGrip) => _server.Set(Sessions, JsonConvert.SerializeObject(new
        {
            SESSSET_pract1_realroad_init = new { stringValue = practiceGrip },
            SESSSET_qual1_realroad_init = new { stringValue = "User: AutoSave" },
            SESSSET_race_realroad_init = new { stringValue = "Preset: Wet" },
            SESSSET_Damage_Multi = new { stringValue = "100%" },
            SESSSET_cuts_allowed = new { stringValue = "5 points", currentValue = 5 },
            SESSSET_weather = new { stringValue = "Light Rain" }
        }));

        private void ServeTires(int newTires) => _server.Set(Tires, JsonConvert.SerializeObject(new { tireInventory = new { maxAvailableTires = 12, newTires } }));

        private (LmuPlugin Plugin, PluginManager Manager) Start()
        {
            var manager = new PluginManager();
            var plugin = new LmuPlugin { PluginManager = manager };
            plugin.Init(manager);
            _started.Add((plugin, manager));
            return (plugin, manager);
        }

        private static void Frame((LmuPlugin Plugin, PluginManager Manager) host, string game = "LMU", bool paused = false,
            bool menu = false, bool replay = false, bool withOldData = true)
        {
            var data = new GameData
            {
                GameName = game, GameRunning = true, GamePaused = paused, GameInMenu = menu, GameReplay = replay,
                NewData = new StatusData(), OldData = withOldData ? new StatusData() : null
            };
            host.Plugin.DataUpdate(host.Manager, ref data);
        }

        private static string F(double value, string format) => value.ToString(format);

        public void Dispose()
        {
            foreach (var (plugin, manager) in _started)
                plugin.End(manager);
        }

        [Fact]
        public void Init_PublishesVersionAndNoDataUntilFetched()
        {
            var host = Start();

            Assert.Equal("1.4.0.4", host.Manager.GetPropertyValue("Plugin.Version"));
            Assert.Equal("1.4.0.4", host.Manager.GetPropertyValue("Version"));
            Assert.All(SessionProperties, name => Assert.Equal("No Data", host.Manager.GetPropertyValue(name)));
            Assert.Equal("No Data", host.Plugin.GetSessionData("Session.Unknown"));
        }

        [Fact]
        public void Poll_PublishesTheSixEndpointsMappedAndFormatted()
        {
            var host = Start();
            Frame(host, withOldData: false);

            Assert.True(TestServer.WaitFor(() => "17".Equals(host.Manager.GetPropertyValue("Track.Corners"))));
            var values = SessionProperties.ToDictionary(n => n, n => host.Manager.GetPropertyValue(n));
            Assert.Equal("High Grip", values["Session.TrackSurface.Practice"]);
            Assert.Equal("Dry", values["Session.TrackSurface.Quali"]);
            Assert.Equal("Preset: Wet", values["Session.TrackSurface.Race"]);
            Assert.Equal("Realistic", values["Session.DamageSimulation"]);
            Assert.Equal("5", values["Session.TrackLimits.PointsAllowed"]);
            Assert.Equal("Light Rain", values["Session.Weather"]);
            Assert.Equal("Unknown", values["Session.FlagRules"]);
            Assert.Equal(F(12.3, "F1"), values["PitStopEstimate.Damage"]);
            Assert.Equal(F(0, "F1"), values["PitStopEstimate.DriverSwap"]);
            Assert.Equal(F(29.9, "F1"), values["PitStopEstimate.Total"]);
            Assert.Equal(F(0.457, "F3"), values["PitStopEstimate.VE"]);
            Assert.Equal("12", values["Tires.MaxTiresAvailable"]);
            Assert.Equal("8", values["Tires.NewTiresAvailable"]);
            Assert.Equal(F(3.482, "G"), values["Race.GapToClassLeader"]);
            Assert.Equal(F(7.204, "G"), values["Race.GapToOverallLeader"]);
            Assert.Equal(F(1.25, "G"), values["Race.GapToNextDriver"]);
            // Only the attached names, Plugin.Version and Version: no value under another name.
            Assert.Equal(SessionProperties.Length + 2, host.Manager.PropertyNames.Count());

            // A JSON-null grip preset reads as "No Data", and the rest of the tick goes on.
            ServeSessions(null);
            ServeTires(5);
            Assert.True(TestServer.WaitFor(() => "5".Equals(host.Manager.GetPropertyValue("Tires.NewTiresAvailable"))
                && "No Data".Equals(host.Plugin.GetSessionData("Session.TrackSurface.Practice"))));
        }

        [Fact]
        public void DataUpdate_StartsAndStopsThePollByGameName()
        {
            var host = Start();
            Frame(host, game: "AC");
            // A live LMU frame without an earlier sample leaves the stopped timer alone.
            Frame(host, withOldData: false);
            Thread.Sleep(1600);
            Assert.Empty(_server.Requests);

            Frame(host);
            Assert.True(TestServer.WaitFor(() => _server.Requests.Contains(Sessions)));
        }

        [Fact]
        public void NoRequest_WhilePausedInMenuInReplayOrForAnotherGame()
        {
            Frame(Start(), paused: true);
            Frame(Start(), menu: true);
            Frame(Start(), replay: true);
            Frame(Start(), game: "AC", withOldData: false);

            Thread.Sleep(1600);
            Assert.Empty(_server.Requests);
        }

        [Fact]
        public void FailingOrEmptyEndpoints_KeepEarlierValuesAndLogTheFailure()
        {
            var host = Start();
            Frame(host);
            Assert.True(TestServer.WaitFor(() => "17".Equals(host.Manager.GetPropertyValue("Track.Corners"))));

            var log = new StringWriter();
            var synced = TextWriter.Synchronized(log);
            int Failures()
            {
                lock (synced)
                    return Regex.Matches(log.ToString(), "Failed to fetch session data").Count;
            }
            var console = Console.Out;
            Console.SetOut(synced);
            try
            {
                _server.Set(PitStop, "{}", 500);
                ServeSessions("Preset: Light");
                Assert.True(TestServer.WaitFor(() => Failures() > 0));
                // One whole failing tick: sessions come before the failing endpoint, the rest is not read.
                _server.Requests.Clear();
                int seen = Failures();
                Assert.True(TestServer.WaitFor(() => Failures() > seen));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal("Low Grip", host.Manager.GetPropertyValue("Session.TrackSurface.Practice"));
            Assert.Equal(F(12.3, "F1"), host.Manager.GetPropertyValue("PitStopEstimate.Damage"));
            Assert.Contains(PitStop, _server.Requests);
            Assert.DoesNotContain(Tires, _server.Requests);

            ServeTires(3);
            _server.Set(PitStop, "{}");
            _server.Set(Standings, "[]");
            Assert.True(TestServer.WaitFor(() => "3".Equals(host.Manager.GetPropertyValue("Tires.NewTiresAvailable"))));
            Assert.True(TestServer.WaitFor(() => "0".Equals(host.Manager.GetPropertyValue("Race.GapToNextDriver"))));
            Assert.Equal("0", host.Manager.GetPropertyValue("Race.GapToOverallLeader"));
        }

        [Fact]
        public void End_StopsPolling()
        {
            var host = Start();
            Frame(host);
            Assert.True(TestServer.WaitFor(() => _server.Requests.Contains(SessionSetup)));

            host.Plugin.End(host.Manager);
            _started.Clear();
            _server.Requests.Clear();
            Thread.Sleep(1600);
            Assert.Empty(_server.Requests);
        }
    }
}
