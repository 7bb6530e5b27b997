/*
 * Polls the game's local REST interface once per second and republishes session settings, track
 * grip, pit stop time estimates, tyre stock, gaps and corner count as plugin properties. Init
 * creates one shared HttpClient, attaches a read delegate per property name that goes through
 * GetSessionData, and starts a one-second timer whose Elapsed handler runs FetchData. DataUpdate,
 * called by the host with each game data frame, copies the running, menu, paused and replay flags
 * and the game name into fields that FetchData reads as its gate, and starts or stops the timer.
 * FetchData fills the private string fields and pushes them with SetPropertyValue, while the
 * delegates read the same fields. End stops and disposes the timer and the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins;
using GameReaderCommon;

namespace LMU_SessionDataPlugin
{
    /// <summary>
    /// Implements IPlugin for Init and End, IDataPlugin for the per-frame DataUpdate call, and
    /// IWPFSettings for the settings control.
    /// </summary>
    [PluginDescription("LMU Session Data")]
    [PluginAuthor("Quavono")]
    [PluginName("LMU_SessionDataPlugin")]
    public class LMU_SessionDataPlugin : IPlugin, IDataPlugin, IWPFSettings
    {
        private const string PluginVersion = "1.4.0.4";
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so FetchData runs off the
        /// host's DataUpdate thread. The handler returns at its first await, so a fetch that takes
        /// longer than a second can overlap the next tick.
        /// </summary>
        private Timer _timer;
        private HttpClient _httpClient;
        private PluginManager _pluginManager;
        /// <summary>
        /// Read from the assembly metadata in Init, with "Unknown" as the fallback when the
        /// assembly carries no version.
        /// </summary>
        private string _version;

        // Session Data
        private string _realRoadPract1;
        /// <summary>
        /// Like every cached field below, this stays null until a fetch reaches its assignment.
        /// GetSessionData turns null into "No Data".
        /// </summary>
        private string _realRoadQual1;
        private string _realRoadRace;
        private string _raceTimeScale;
        private string _tireWarmers;
        private string _tireWear;
        private string _fuelUsage;
        private string _cutsAllowed;
        private string _damagemulti;
        private string _mechfailures;
        private string _cutrules;
        private string _flagrules;
        private string _weatherTimeScale;
        private string _weather;
        private string _realRoadPractTimeScale;
        private string _realRoadQualiTimeScale;
        private string _realRoadRaceTimeScale;

        // Pit Stop Estimates
        private string _pitDamage;
        private string _pitDriverSwap;
        private string _pitFuel;
        private string _pitPenalties;
        private string _pitTires;
        private string _pitTotal;
        private string _pitVE;

        // Tire Data
        private string _maxAvailableTires;
        private string _newTires;

        // Race Data
        private string _gapToFirstInClassTime;
        private string _timeBehindLeader;
        private string _timeBehindNext;

        // Track Data
        private string _corners;

        // Game running state
        private bool GameInMenu = true;
        /// <summary>
        /// These start in the closed state (in menu, paused, replay, not running), so FetchData's
        /// gate rejects every tick until DataUpdate first copies the host's flags.
        /// </summary>
        private bool GameRunning = false;
        private bool GamePaused = true;
        private bool GameReplay = true;
        /// <summary>
        /// When true, DataUpdate skips its timer start and stop logic entirely.
        /// </summary>
        public bool StopUpdate = false;
        /// <summary>
        /// Set on every frame by DataUpdate. FetchData compares it case-sensitively against the
        /// expected game name.
        /// </summary>
        private string curGame;

        public PluginManager PluginManager
        {
            get => _pluginManager;
            set => _pluginManager = value;
        }

        /// <summary>
        /// The HttpClient is created before the timer starts, so the first tick can already use it.
        /// The timer starts unconditionally here, and ticks before any live session return at
        /// FetchData's gate without a request.
        /// </summary>
        public void Init(PluginManager pluginManager)
        {
            _pluginManager = pluginManager;
            _version = typeof(LMU_SessionDataPlugin).Assembly.GetName().Version?.ToString() ?? "Unknown";
            _pluginManager.SetPropertyValue<string>("Version", _version);
            // The host evaluates each delegate when it reads the property. The delegate returns
            // the cached field through GetSessionData, so reading a property never triggers
            // network traffic.
            this.AttachDelegate("Plugin.Version", () => this.GetSessionData("Plugin.Version"));

            _httpClient = new HttpClient();
            _httpClient.DefaultRequestHeaders.Accept.Clear();
            // Every request from this client asks for JSON.
            _httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            // Attach all delegates
            this.AttachDelegate("Session.TrackSurface.Practice", () => this.GetSessionData("Session.TrackSurface.Practice"));
            // Each name passed here must match a case label in GetSessionData exactly, or the
            // delegate always yields the default "No Data".
            this.AttachDelegate("Session.TrackSurface.Quali", () => this.GetSessionData("Session.TrackSurface.Quali"));
            this.AttachDelegate("Session.TrackSurface.Race", () => this.GetSessionData("Session.TrackSurface.Race"));
            this.AttachDelegate("Session.TimeScale", () => this.GetSessionData("Session.TimeScale"));
            this.AttachDelegate("Session.TireWarmers", () => this.GetSessionData("Session.TireWarmers"));
            this.AttachDelegate("Session.TireWear", () => this.GetSessionData("Session.TireWear"));
            this.AttachDelegate("Session.FuelUsage", () => this.GetSessionData("Session.FuelUsage"));
            this.AttachDelegate("Session.TrackLimits.PointsAllowed", () => this.GetSessionData("Session.TrackLimits.PointsAllowed"));
            this.AttachDelegate("Session.DamageSimulation", () => this.GetSessionData("Session.DamageSimulation"));
            this.AttachDelegate("Session.MechanicalFailures", () => this.GetSessionData("Session.MechanicalFailures"));
            this.AttachDelegate("Session.TrackLimits.Rules", () => this.GetSessionData("Session.TrackLimits.Rules"));
            this.AttachDelegate("Session.FlagRules", () => this.GetSessionData("Session.FlagRules"));
            this.AttachDelegate("Session.Weather.TimeScale", () => this.GetSessionData("Session.Weather.TimeScale"));
            this.AttachDelegate("Session.Weather", () => this.GetSessionData("Session.Weather"));
            this.AttachDelegate("Session.TrackSurface.Practice.TimeScale", () => this.GetSessionData("Session.TrackSurface.Practice.TimeScale"));
            this.AttachDelegate("Session.TrackSurface.Quali.TimeScale", () => this.GetSessionData("Session.TrackSurface.Quali.TimeScale"));
            this.AttachDelegate("Session.TrackSurface.Race.TimeScale", () => this.GetSessionData("Session.TrackSurface.Race.TimeScale"));
            this.AttachDelegate("PitStopEstimate.Damage", () => this.GetSessionData("PitStopEstimate.Damage"));
            this.AttachDelegate("PitStopEstimate.DriverSwap", () => this.GetSessionData("PitStopEstimate.DriverSwap"));
            this.AttachDelegate("PitStopEstimate.Fuel", () => this.GetSessionData("PitStopEstimate.Fuel"));
            this.AttachDelegate("PitStopEstimate.Penalties", () => this.GetSessionData("PitStopEstimate.Penalties"));
            this.AttachDelegate("PitStopEstimate.Tires", () => this.GetSessionData("PitStopEstimate.Tires"));
            this.AttachDelegate("PitStopEstimate.Total", () => this.GetSessionData("PitStopEstimate.Total"));
            this.AttachDelegate("PitStopEstimate.VE", () => this.GetSessionData("PitStopEstimate.VE"));
            this.AttachDelegate("Tires.MaxTiresAvailable", () => this.GetSessionData("Tires.MaxTiresAvailable"));
            this.AttachDelegate("Tires.NewTiresAvailable", () => this.GetSessionData("Tires.NewTiresAvailable"));
            this.AttachDelegate("Race.GapToClassLeader", () => this.GetSessionData("Race.GapToClassLeader"));
            this.AttachDelegate("Race.GapToOverallLeader", () => this.GetSessionData("Race.GapToOverallLeader"));
            this.AttachDelegate("Race.GapToNextDriver", () => this.GetSessionData("Race.GapToNextDriver"));
            this.AttachDelegate("Track.Corners", () => this.GetSessionData("Track.Corners"));

            _timer = new Timer(1000); // Poll every second
            // Exceptions inside FetchData are caught there. ConfigureAwait(false) keeps the
            // continuations on the thread pool.
            _timer.Elapsed += async (s, e) => await this.FetchData().ConfigureAwait(false);
            _timer.Start();

            SimHub.Logging.Current.Info($"[LMU SessionDataPlugin] Initialized successfully. Version: {_version}");
        }

        /// <summary>
        /// Calls six endpoints one after another inside a single try: sessions, pit stop estimate,
        /// tyre management, repair and refuel, standings and session setup. If any call throws, the
        /// rest are skipped for that tick, and properties not yet reached keep their previous
        /// values.
        /// </summary>
        private async Task FetchData()
        {
            // Sends no request unless the last frame showed the game running, out of the menu,
            // unpaused and not in replay, and curGame equals "LMU" exactly. For example, pausing
            // the game makes every tick return here.
            if (!(GameRunning && !GameInMenu && !GamePaused && !GameReplay) || curGame != "LMU") return;
            try
            {
                string url = "http://localhost:6397/rest/sessions";
                HttpResponseMessage response = await _httpClient.GetAsync(url).ConfigureAwait(false);
                // A non-2xx status throws here. Control jumps to the catch before any field of
                // this tick is written.
                response.EnsureSuccessStatusCode();
                string raw = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                JObject sessionData = JObject.Parse(raw);

                // A missing setting, or a missing "stringValue", yields the JToken "Unknown". A
                // present but JSON-null value casts to C# null, which the delegates then report as
                // "No Data".
                _realRoadPract1 = (string)(sessionData["SESSSET_pract1_realroad_init"]?["stringValue"] ?? "Unknown");
                _realRoadQual1 = (string)(sessionData["SESSSET_qual1_realroad_init"]?["stringValue"] ?? "Unknown");
                _realRoadRace = (string)(sessionData["SESSSET_race_realroad_init"]?["stringValue"] ?? "Unknown");
                _raceTimeScale = (string)(sessionData["SESSSET_race_timescale"]?["stringValue"] ?? "Unknown");
                _tireWarmers = (string)(sessionData["SESSSET_tire_warmers"]?["stringValue"] ?? "Unknown");
                _tireWear = (string)(sessionData["SESSSET_Tire_Wear"]?["stringValue"] ?? "Unknown");
                _fuelUsage = (string)(sessionData["SESSSET_Fuel_Usage"]?["stringValue"] ?? "Unknown");
                // This value is read from "currentValue" via ToString rather than from
                // "stringValue", so a numeric value becomes its text, for example 5 becomes "5".
                _cutsAllowed = sessionData["SESSSET_cuts_allowed"]?["currentValue"]?.ToString() ?? "Unknown";
                _damagemulti = (string)(sessionData["SESSSET_Damage_Multi"]?["stringValue"] ?? "Unknown");
                _mechfailures = (string)(sessionData["SESSSET_Mech_Failures"]?["stringValue"] ?? "Unknown");
                _cutrules = (string)(sessionData["SESSSET_cut_rules"]?["stringValue"] ?? "Unknown");
                _flagrules = (string)(sessionData["SESSSET_flag_rules"]?["stringValue"] ?? "Unknown");
                _weatherTimeScale = (string)(sessionData["SESSSET_timescaled_weather"]?["stringValue"] ?? "Unknown");
                _weather = (string)(sessionData["SESSSET_weather"]?["stringValue"] ?? "Unknown");
                _realRoadPractTimeScale = (string)(sessionData["SESSSET_realroad_timescale_practice"]?["stringValue"] ?? "Unknown");
                _realRoadQualiTimeScale = (string)(sessionData["SESSSET_realroad_timescale_qualify"]?["stringValue"] ?? "Unknown");
                _realRoadRaceTimeScale = (string)(sessionData["SESSSET_realroad_timescale_race"]?["stringValue"] ?? "Unknown");

                // Map realroad preset values to human-readable strings
                _realRoadPract1 = this.MapRealroadPreset(_realRoadPract1);
                // Mapping runs after the "Unknown" substitution. "Unknown" has no table entry, so
                // it passes through unchanged.
                _realRoadQual1 = this.MapRealroadPreset(_realRoadQual1);
                _realRoadRace = this.MapRealroadPreset(_realRoadRace);

                // Map damage_multis preset values to human-readable strings
                _damagemulti = this.MapDamageMultiPreset(_damagemulti);

                PluginManager.SetPropertyValue<string>("Session.TrackSurface.Practice", _realRoadPract1);
                PluginManager.SetPropertyValue<string>("Session.TrackSurface.Quali", _realRoadQual1);
                PluginManager.SetPropertyValue<string>("Session.TrackSurface.Race", _realRoadRace);
                PluginManager.SetPropertyValue<string>("Session.TimeScale", _raceTimeScale);
                PluginManager.SetPropertyValue<string>("Session.TireWarmers", _tireWarmers);
                PluginManager.SetPropertyValue<string>("Session.TireWear", _tireWear);
                PluginManager.SetPropertyValue<string>("Session.FuelUsage", _fuelUsage);
                PluginManager.SetPropertyValue<string>("Session.TrackLimits.PointsAllowed", _cutsAllowed);
                PluginManager.SetPropertyValue<string>("Session.DamageSimulation", _damagemulti);
                PluginManager.SetPropertyValue<string>("Session.MechanicalFailures", _mechfailures);
                PluginManager.SetPropertyValue<string>("Session.TrackLimits.Rules", _cutrules);
                PluginManager.SetPropertyValue<string>("Session.FlagRules", _flagrules);
                PluginManager.SetPropertyValue<string>("Session.Weather.TimeScale", _weatherTimeScale);
                PluginManager.SetPropertyValue<string>("Session.Weather", _weather);
                PluginManager.SetPropertyValue<string>("Session.TrackSurface.Practice.TimeScale", _realRoadPractTimeScale);
                PluginManager.SetPropertyValue<string>("Session.TrackSurface.Quali.TimeScale", _realRoadQualiTimeScale);
                PluginManager.SetPropertyValue<string>("Session.TrackSurface.Race.TimeScale", _realRoadRaceTimeScale);
                // The version is republished on every successful tick, alongside the session
                // settings.
                PluginManager.SetPropertyValue<string>("Plugin.Version", _version);

                // Fetch Pit Stop Estimates
                string pitUrl = "http://localhost:6397/rest/strategy/pitstop-estimate";
                string pitResponse = await _httpClient.GetStringAsync(pitUrl).ConfigureAwait(false);
                // Every value in this response must be convertible to double. Otherwise
                // deserialization throws, and tyres, gaps and corners are skipped for this tick.
                var pitStopEstimate = JsonConvert.DeserializeObject<Dictionary<string, double>>(pitResponse);

                // A missing key counts as 0. The value is formatted with one decimal in the
                // current culture, so 12.345 becomes "12.3" and the decimal separator follows the
                // machine's locale.
                _pitDamage = (pitStopEstimate.TryGetValue("damage", out double damageValue) ? damageValue : 0d).ToString("F1");
                _pitDriverSwap = (pitStopEstimate.TryGetValue("driverSwap", out double driverSwapValue) ? driverSwapValue : 0d).ToString("F1");
                _pitFuel = (pitStopEstimate.TryGetValue("fuel", out double fuelValue) ? fuelValue : 0d).ToString("F1");
                _pitPenalties = (pitStopEstimate.TryGetValue("penalties", out double penaltiesValue) ? penaltiesValue : 0d).ToString("F1");
                _pitTires = (pitStopEstimate.TryGetValue("tires", out double tiresValue) ? tiresValue : 0d).ToString("F1");
                _pitTotal = (pitStopEstimate.TryGetValue("total", out double totalValue) ? totalValue : 0d).ToString("F1");
                // VE alone uses three decimals, so 0.4567 becomes "0.457".
                _pitVE = (pitStopEstimate.TryGetValue("ve", out double veValue) ? veValue : 0d).ToString("F3");

                PluginManager.SetPropertyValue<string>("PitStopEstimate.Damage", _pitDamage);
                PluginManager.SetPropertyValue<string>("PitStopEstimate.DriverSwap", _pitDriverSwap);
                PluginManager.SetPropertyValue<string>("PitStopEstimate.Fuel", _pitFuel);
                PluginManager.SetPropertyValue<string>("PitStopEstimate.Penalties", _pitPenalties);
                PluginManager.SetPropertyValue<string>("PitStopEstimate.Tires", _pitTires);
                PluginManager.SetPropertyValue<string>("PitStopEstimate.Total", _pitTotal);
                PluginManager.SetPropertyValue<string>("PitStopEstimate.VE", _pitVE);

                // Fetch Tire Data
                string tireUrl = "http://localhost:6397/rest/garage/UIScreen/TireManagement";
                string tireResponse = await _httpClient.GetStringAsync(tireUrl).ConfigureAwait(false);
                JObject tireJson = JObject.Parse(tireResponse);
                var tireInventory = tireJson["tireInventory"];
                // A missing "tireInventory" object or key falls back to "0". Numeric JSON values
                // become their text.
                _maxAvailableTires = tireInventory?["maxAvailableTires"]?.ToString() ?? "0";
                _newTires = tireInventory?["newTires"]?.ToString() ?? "0";
                PluginManager.SetPropertyValue<string>("Tires.MaxTiresAvailable", _maxAvailableTires);
                PluginManager.SetPropertyValue<string>("Tires.NewTiresAvailable", _newTires);

                // Fetch Race Data
                string rpUrl = "http://localhost:6397/rest/garage/UIScreen/RepairAndRefuel";
                string rpResponse = await _httpClient.GetStringAsync(rpUrl).ConfigureAwait(false);
                JObject rpJson = JObject.Parse(rpResponse);
                var racePosition = rpJson["racePosition"];
                // This falls back to "0" when "racePosition" or the gap key is absent.
                _gapToFirstInClassTime = racePosition?["gapToFirstInClassTime"]?.ToString() ?? "0";
                PluginManager.SetPropertyValue<string>("Race.GapToClassLeader", _gapToFirstInClassTime);

                // Fetch Standings Data
                string stUrl = "http://localhost:6397/rest/watch/standings";
                string stResponse = await _httpClient.GetStringAsync(stUrl).ConfigureAwait(false);
                // This throws if the standings response is not a JSON array, which ends the tick
                // before the corner count is fetched.
                JArray stArray = JArray.Parse(stResponse);
                if (stArray.Count > 0)
                {
                    // Picks the first car whose "player" flag is true, or falls back to the first
                    // entry. With three cars and the flag on the second, the second car's gaps are
                    // published.
                    var playerCar = stArray.FirstOrDefault(car => car["player"]?.ToObject<bool>() == true) ?? stArray[0];
                    _timeBehindLeader = playerCar["timeBehindLeader"]?.ToString() ?? "0";
                    _timeBehindNext = playerCar["timeBehindNext"]?.ToString() ?? "0";
                }
                else
                {
                    // An empty standings array publishes "0" for both gaps.
                    _timeBehindLeader = "0";
                    _timeBehindNext = "0";
                }
                PluginManager.SetPropertyValue<string>("Race.GapToOverallLeader", _timeBehindLeader);
                PluginManager.SetPropertyValue<string>("Race.GapToNextDriver", _timeBehindNext);

                // Fetch Track Data
                string trkUrl = "http://localhost:6397/rest/garage/UIScreen/SessionSetup";
                string trkResponse = await _httpClient.GetStringAsync(trkUrl).ConfigureAwait(false);
                JObject trkJson = JObject.Parse(trkResponse);
                var trackInfo = trkJson["trackInfo"];
                // Unlike the other race and tyre values, a missing corner count falls back to "No
                // Data" rather than "0".
                _corners = trackInfo?["corners"]?.ToString() ?? "No Data";
                PluginManager.SetPropertyValue<string>("Track.Corners", _corners);
            }
            catch (Exception ex)
            {
                // Only the message is logged. Because fields update in order, the published
                // properties can mix values from different ticks after a partial failure.
                SimHub.Logging.Current.Error($"[LMU SessionDataPlugin] Failed to fetch session data: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns the cached string for a property name without any I/O. Unknown names and fields
        /// still null both give "No Data".
        /// </summary>
        public object GetSessionData(string name)
        {
            switch (name)
            {
                case "Plugin.Version":
                    return _version ?? "No Data";
                case "Session.TrackSurface.Practice":
                    return _realRoadPract1 ?? "No Data";
                case "Session.TrackSurface.Quali":
                    return _realRoadQual1 ?? "No Data";
                case "Session.TrackSurface.Race":
                    return _realRoadRace ?? "No Data";
                case "Session.TimeScale":
                    return _raceTimeScale ?? "No Data";
                case "Session.TireWarmers":
                    return _tireWarmers ?? "No Data";
                case "Session.TireWear":
                    return _tireWear ?? "No Data";
                case "Session.FuelUsage":
                    return _fuelUsage ?? "No Data";
                case "Session.TrackLimits.PointsAllowed":
                    return _cutsAllowed ?? "No Data";
                case "Session.DamageSimulation":
                    return _damagemulti ?? "No Data";
                case "Session.MechanicalFailures":
                    return _mechfailures ?? "No Data";
                case "Session.TrackLimits.Rules":
                    return _cutrules ?? "No Data";
                case "Session.FlagRules":
                    return _flagrules ?? "No Data";
                case "Session.Weather.TimeScale":
                    return _weatherTimeScale ?? "No Data";
                case "Session.Weather":
                    return _weather ?? "No Data";
                case "Session.TrackSurface.Practice.TimeScale":
                    return _realRoadPractTimeScale ?? "No Data";
                case "Session.TrackSurface.Quali.TimeScale":
                    return _realRoadQualiTimeScale ?? "No Data";
                case "Session.TrackSurface.Race.TimeScale":
                    return _realRoadRaceTimeScale ?? "No Data";
                case "PitStopEstimate.Damage":
                    return _pitDamage ?? "No Data";
                case "PitStopEstimate.DriverSwap":
                    return _pitDriverSwap ?? "No Data";
                case "PitStopEstimate.Fuel":
                    return _pitFuel ?? "No Data";
                case "PitStopEstimate.Penalties":
                    return _pitPenalties ?? "No Data";
                case "PitStopEstimate.Tires":
                    return _pitTires ?? "No Data";
                case "PitStopEstimate.Total":
                    return _pitTotal ?? "No Data";
                case "PitStopEstimate.VE":
                    return _pitVE ?? "No Data";
                case "Tires.MaxTiresAvailable":
                    return _maxAvailableTires ?? "No Data";
                case "Tires.NewTiresAvailable":
                    return _newTires ?? "No Data";
                case "Race.GapToClassLeader":
                    return _gapToFirstInClassTime ?? "No Data";
                case "Race.GapToOverallLeader":
                    return _timeBehindLeader ?? "No Data";
                case "Race.GapToNextDriver":
                    return _timeBehindNext ?? "No Data";
                case "Track.Corners":
                    return _corners ?? "No Data";
                // Reached by any name without a case label above.
                default:
                    return "No Data";
            }
        }

        /// <summary>
        /// Looks up the exact, case-sensitive preset text and returns it unchanged when there is no
        /// entry. For example, "Preset: Heavy" becomes "High Grip". The "User: " key matches only
        /// that exact text with its trailing space, not longer names that start with it. The table
        /// is rebuilt on each call.
        /// </summary>
        private string MapRealroadPreset(string preset)
        {
            var preset_map = new Dictionary<string, string>
            {
                { "Preset: Heavy", "High Grip" },
                { "Preset: Medium", "Medium Grip" },
                { "Preset: Light", "Low Grip" },
                { "Preset: Saturated", "Saturated Grip" },
                { "Green", "Green" },
                { "Preset: Naturally Progressing", "Dry" },
                { "User: ", "Dry" },
                { "User: AutoSave", "Dry" }
            };

            return preset != null && preset_map.TryGetValue(preset, out string mapped) ? mapped : preset;
        }

        /// <summary>
        /// Uses the same exact-match-or-passthrough rule as MapRealroadPreset. For example, "100%"
        /// becomes "Realistic", while "60%" is returned as "60%".
        /// </summary>
        private string MapDamageMultiPreset(string preset)
        {
            var preset_map = new Dictionary<string, string>
            {
                { "0%", "None" },
                { "25%", "Low" },
                { "50%", "Medium" },
                { "75%", "High" },
                { "100%", "Realistic" }
            };

            return preset != null && preset_map.TryGetValue(preset, out string mapped) ? mapped : preset;
        }

        /// <summary>
        /// The host calls this on every frame. The flags are copied before the check below, so
        /// FetchData's gate reflects the latest frame even when the timer logic is skipped. The
        /// timer is touched only when the frame is live, StopUpdate is false and OldData exists. A
        /// pause therefore leaves the timer running, and FetchData's own gate skips the requests.
        /// </summary>
        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            bool isRunning = false;
            bool shouldRun = false;

            curGame = data.GameName;
            GameInMenu = data.GameInMenu;
            GameRunning = data.GameRunning;
            GamePaused = data.GamePaused;
            GameReplay = data.GameReplay;

            if (data.GameRunning && !data.GameInMenu && !data.GamePaused && !data.GameReplay && !StopUpdate && data.OldData != null)
            {
                try
                {
                    // This comparison ignores case, so a name such as "lmu" also counts here.
                    isRunning = (data.GameName?.ToUpperInvariant() == "LMU");
                    // Inside this block the running, menu and paused conditions already hold, so
                    // shouldRun equals isRunning. The timer is stopped here only when the game
                    // name differs.
                    shouldRun = data.GameRunning && !data.GameInMenu && !data.GamePaused && isRunning;
                }
                catch (Exception ex)
                {
                    SimHub.Logging.Current.Warn($"[LMU SessionDataPlugin] DataUpdate check failed: {ex.Message}");
                }

                if (shouldRun && !_timer.Enabled)
                {
                    _timer.Start();
                    SimHub.Logging.Current.Info("[LMU SessionDataPlugin] Game running (LMU) — started data updates.");
                }
                else if (!shouldRun && _timer.Enabled)
                {
                    _timer.Stop();
                    SimHub.Logging.Current.Info("[LMU SessionDataPlugin] Game not running or not LMU — stopped data updates.");
                }
            }
        }

        /// <summary>
        /// The timer is stopped before it is disposed so that no further Elapsed events start new
        /// fetches. The null-conditionals cover the case where Init never ran.
        /// </summary>
        public void End(PluginManager pluginManager)
        {
            _timer?.Stop();
            _timer?.Dispose();
            _httpClient?.Dispose();
            SimHub.Logging.Current.Info("[LMU SessionDataPlugin] Plugin has been stopped.");
        }

        /// <summary>
        /// Returning null gives the plugin no settings panel in the host.
        /// </summary>
        public System.Windows.Controls.Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            return null;
        }
    }
}
