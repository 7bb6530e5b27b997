/*
 * Turns per-car shift-light settings and the user's saved display settings into properties a
 * dashboard reads. Init reads Settings, applies staged component updates, starts a background
 * manifest fetch, loads every car LED config and attaches delegates that read plugin state on
 * demand. DataUpdate then runs per frame. It raises SpeedWarning when speed crosses the threshold,
 * reloads the LED config when the car id changes, and refills the cached RPMs for the redline and
 * sixteen lights when the gear changes. Published RPM properties only read that cache. Actions and
 * the settings panel edit Settings, which is saved under one key.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins;
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VroomDash
{
    /// <summary>
    /// The three interfaces split the work: IPlugin gives the Init/End lifecycle and PluginManager,
    /// IDataPlugin the per-frame DataUpdate, and IWPFSettingsV2 the settings panel, menu icon and
    /// menu title.
    /// </summary>
    [PluginDescription("Vroom Dash Manager")]
    [PluginAuthor("Selritia")]
    [PluginName("Vroom Dash")]
    public class VroomDash : IPlugin, IDataPlugin, IWPFSettingsV2
    {
        /// <summary>
        /// Null until Init reads it from the common settings store. The published delegates guard
        /// it with ?. and fall back to defaults, but DataUpdate and the actions read it directly,
        /// so they rely on Init having run first.
        /// </summary>
        public DataPluginDemoSettings Settings { get; set; }
        /// <summary>
        /// Created in Init; its Components list decides which Update.* flags Init attaches, one per
        /// component.
        /// </summary>
        public UpdateManager UpdateManager { get; private set; }

        // ── Car LED Config ────────────────────────────────────────────────────

        private CarLedConfig _currentLedConfig;
        /// <summary>
        /// Id of the car whose config is loaded. Starting empty matches the fallback Init loads
        /// under the empty id, so a game that reports no car id keeps that fallback without a
        /// reload.
        /// </summary>
        private string _currentCarId = "";

        // Per-gear RPM cache — updated on car change or gear change
        private string _currentGear = "N";
        /// <summary>
        /// Redline RPM for the current gear, taken from config slot 0; stays 0 until a gear has
        /// been computed with a config present.
        /// </summary>
        private int _redlineRpm;
        /// <summary>
        /// Slot 0 is left unused so that index n holds light n's RPM, matching both the CarLedNNRpm
        /// property numbers and the config slots, where slot 0 is the redline.
        /// </summary>
        private int[] _ledRpms = new int[17]; // index 1-16

        public PluginManager PluginManager { get; set; }

        /// <summary>
        /// Builds a new image from the assembly's embedded resource on every read.
        /// </summary>
        public ImageSource PictureIcon =>
            new BitmapImage(new Uri("pack://application:,,,/VroomDash;component/duck64.png"));

        public string LeftMenuTitle => "Vroom Dash Manager";

        /// <summary>
        /// All setup is in Init, so until then only the field initializers above have run.
        /// </summary>
        public VroomDash() { }

        /// <summary>
        /// Runs once per telemetry frame. All work is skipped while no game is running or no new
        /// sample exists, so the loaded config and cached RPMs keep their last values between
        /// sessions.
        /// </summary>
        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            if (data.GameRunning && data.NewData != null)
            {
                // Speed warning event
                if (data.OldData != null && data.OldData.SpeedKmh < Settings.SpeedWarningLevel
                    && data.NewData.SpeedKmh >= Settings.SpeedWarningLevel)
                {
                    // Fires only on the frame where speed crosses the level upward. With a level
                    // of 200, old 199.5 and new 200.1 fire once; on the next frame old 200.1 is no
                    // longer below, so holding speed does not repeat it. Dropping below and
                    // crossing again fires anew, and a frame with no old sample never fires.
                    this.TriggerEvent("SpeedWarning");
                }

                // Check for car change
                string carId = data.NewData.CarId ?? "";
                // A null id is treated as empty, so it compares equal to the initial id and to the
                // key of the fallback loaded in Init.
                if (carId != _currentCarId)
                {
                    _currentCarId = carId;
                    // Replaces the config for the new car. If the lookup gives null, the gear
                    // check below skips the recompute and the cached RPMs keep their previous
                    // values.
                    _currentLedConfig = CarLedConfigLoader.Get(carId);
                    // The empty string can never equal a NormalizeGear result, which is always R,
                    // N or 1 to 8. The gear check below therefore recomputes in this same frame,
                    // even when the gear itself did not change.
                    _currentGear = ""; // force recompute
                }

                // Check for gear change — gear is in data.NewData, not data.OldData
                string normalizedGear = NormalizeGear(data.NewData.Gear);
                // Recomputes only when the normalised gear differs from the cached one and a
                // config exists. While the config is null, _currentGear is not updated, so the
                // first frame that has a config recomputes.
                if (normalizedGear != _currentGear && _currentLedConfig != null)
                {
                    _currentGear = normalizedGear;
                    // Slot 0 gives the redline and slots 1 to 16 fill _ledRpms in the same order.
                    // GetRpm is thus called 17 times per gear or car change, and never on a
                    // property read.
                    _redlineRpm = _currentLedConfig.GetRpm(0, normalizedGear);
                    for (int led = 1; led <= CarLedConfig.MaxLeds; led++)
                        _ledRpms[led] = _currentLedConfig.GetRpm(led, normalizedGear);
                }
            }
        }

        /// <summary>
        /// Maps the game's gear string to R, N or 1 to 8, so the cache key and GetRpm see a small
        /// fixed set. Null or empty gives N, " r " trims and upper-cases to R, and "3" gives 3.
        /// "0", "9" or any non-number gives N, so out-of-range gears share neutral's RPMs.
        /// </summary>
        private static string NormalizeGear(string gear)
        {
            if (string.IsNullOrEmpty(gear)) return "N";
            gear = gear.Trim().ToUpper();
            if (gear == "R" || gear == "N") return gear;
            // Parsing and reformatting turns a padded number such as "03" into "3", keeping
            // exactly one key per gear.
            if (int.TryParse(gear, out int g) && g >= 1 && g <= 8) return g.ToString();
            return "N";
        }

        /// <summary>
        /// Persists Settings under the same key Init reads. Speed-level changes from the increment
        /// and decrement actions are written here or by any other save of Settings, because those
        /// actions do not save on their own.
        /// </summary>
        public void End(PluginManager pluginManager)
        {
            this.SaveCommonSettings("GeneralSettings", Settings);
        }

        /// <summary>
        /// Returns a new panel on each call and hands it this plugin instance.
        /// </summary>
        public System.Windows.Controls.Control GetWPFSettingsControl(PluginManager pluginManager)
            => new SettingsControlDemo(this);

        /// <summary>
        /// Order matters. Settings must be read before the actions and the first DataUpdate use it,
        /// and the config folder must be loaded before the fallback lookup. Each AttachDelegate
        /// publishes a property whose lambda runs when the property is read, so values follow later
        /// changes to Settings and the cached fields without being attached again.
        /// </summary>
        public void Init(PluginManager pluginManager)
        {
            // ── Settings & Update Manager ─────────────────────────────────────
            Settings = this.ReadCommonSettings("GeneralSettings", () => new DataPluginDemoSettings());
            UpdateManager = new UpdateManager();
            // Runs synchronously, before the manifest fetch below is started.
            UpdateManager.ApplyStagedUpdates();
            // Started on the thread pool and not awaited, so Init continues at once and the task's
            // result is discarded.
            _ = Task.Run(() => UpdateManager.FetchManifestAsync());

            // Individual update flags per component
            foreach (var component in UpdateManager.Components)
            {
                // Builds the property name from the component name: ".simhubdash" is removed,
                // spaces are dropped and the remaining dots become underscores. For example, "My
                // Dash.simhubdash" gives Update.MyDash and "ext.js" gives Update.ext_js.
                string key = "Update." + component.Name.Replace(".simhubdash", "").Replace(" ", "").Replace(".", "_");
                // True only when a local version is known and HasUpdate is set, so a component
                // with no local version never reports an update. Each delegate closes over its
                // own component, so every flag reports on the component it was made for.
                this.AttachDelegate(key, () =>
                    !string.IsNullOrEmpty(component.LocalVersion) && component.HasUpdate);
            }

            // Gives the local time at each read.
            this.AttachDelegate(@"CurrentDateTime", () => DateTime.Now);
            // ── Car LED Config ────────────────────────────────────────────────
            string configDir = System.IO.Path.Combine(
                System.AppDomain.CurrentDomain.BaseDirectory,
                "DashTemplates", "Vroom Dash", "JavascriptExtensions", "lmu");
            // Loads every config under DashTemplates/Vroom Dash/JavascriptExtensions/lmu in the
            // application base directory, before the first lookup.
            CarLedConfigLoader.LoadAll(configDir);
            // Gives the LED properties a config before the first telemetry frame. Because it is
            // keyed by the same empty id that _currentCarId starts with, DataUpdate keeps it until
            // a non-empty car id arrives.
            _currentLedConfig = CarLedConfigLoader.Get(""); // fallback

            // Each config-backed value falls back when no config is loaded: 0 for counts and
            // intervals, and #00000000 for colours.
            this.AttachDelegate("CarLedCount", () => _currentLedConfig?.LedCount ?? 0);
            this.AttachDelegate("CarRedlineBlinkInterval", () => _currentLedConfig?.RedlineBlinkInterval ?? 0);
            // Colour slot 0 is the redline colour and slots 1 to 16 are the lights, the same
            // numbering as the RPM cache.
            this.AttachDelegate("CarRedlineColor", () => _currentLedConfig?.Colors[0] ?? "#00000000");
            // Reads the cached value, which is 0 until DataUpdate has computed a gear with a
            // config present.
            this.AttachDelegate("CarRedlineRpm", () => _redlineRpm);

            // Per-LED color and RPM delegates
            this.AttachDelegate("CarLed01Color", () => _currentLedConfig?.Colors[1] ?? "#00000000");
            this.AttachDelegate("CarLed02Color", () => _currentLedConfig?.Colors[2] ?? "#00000000");
            this.AttachDelegate("CarLed03Color", () => _currentLedConfig?.Colors[3] ?? "#00000000");
            this.AttachDelegate("CarLed04Color", () => _currentLedConfig?.Colors[4] ?? "#00000000");
            this.AttachDelegate("CarLed05Color", () => _currentLedConfig?.Colors[5] ?? "#00000000");
            this.AttachDelegate("CarLed06Color", () => _currentLedConfig?.Colors[6] ?? "#00000000");
            this.AttachDelegate("CarLed07Color", () => _currentLedConfig?.Colors[7] ?? "#00000000");
            this.AttachDelegate("CarLed08Color", () => _currentLedConfig?.Colors[8] ?? "#00000000");
            this.AttachDelegate("CarLed09Color", () => _currentLedConfig?.Colors[9] ?? "#00000000");
            this.AttachDelegate("CarLed10Color", () => _currentLedConfig?.Colors[10] ?? "#00000000");
            this.AttachDelegate("CarLed11Color", () => _currentLedConfig?.Colors[11] ?? "#00000000");
            this.AttachDelegate("CarLed12Color", () => _currentLedConfig?.Colors[12] ?? "#00000000");
            this.AttachDelegate("CarLed13Color", () => _currentLedConfig?.Colors[13] ?? "#00000000");
            this.AttachDelegate("CarLed14Color", () => _currentLedConfig?.Colors[14] ?? "#00000000");
            this.AttachDelegate("CarLed15Color", () => _currentLedConfig?.Colors[15] ?? "#00000000");
            this.AttachDelegate("CarLed16Color", () => _currentLedConfig?.Colors[16] ?? "#00000000");

            // Each reads a fixed index of the cache that DataUpdate fills on a car or gear change,
            // so reads never touch the config.
            this.AttachDelegate("CarLed01Rpm", () => _ledRpms[1]);
            this.AttachDelegate("CarLed02Rpm", () => _ledRpms[2]);
            this.AttachDelegate("CarLed03Rpm", () => _ledRpms[3]);
            this.AttachDelegate("CarLed04Rpm", () => _ledRpms[4]);
            this.AttachDelegate("CarLed05Rpm", () => _ledRpms[5]);
            this.AttachDelegate("CarLed06Rpm", () => _ledRpms[6]);
            this.AttachDelegate("CarLed07Rpm", () => _ledRpms[7]);
            this.AttachDelegate("CarLed08Rpm", () => _ledRpms[8]);
            this.AttachDelegate("CarLed09Rpm", () => _ledRpms[9]);
            this.AttachDelegate("CarLed10Rpm", () => _ledRpms[10]);
            this.AttachDelegate("CarLed11Rpm", () => _ledRpms[11]);
            this.AttachDelegate("CarLed12Rpm", () => _ledRpms[12]);
            this.AttachDelegate("CarLed13Rpm", () => _ledRpms[13]);
            this.AttachDelegate("CarLed14Rpm", () => _ledRpms[14]);
            this.AttachDelegate("CarLed15Rpm", () => _ledRpms[15]);
            this.AttachDelegate("CarLed16Rpm", () => _ledRpms[16]);

            // ── Rev Lights Version ────────────────────────────────────────────
            this.AttachDelegate("SelectedRevLights", () => Settings?.SelectedRevLights ?? 1);
            // Gives the current tick count, so its value differs on every read, independent of
            // SelectedRevLights.
            this.AttachDelegate("RevLightsChanged", () => DateTime.Now.Ticks);

            // ── Other Settings ────────────────────────────────────────────────
            this.AttachDelegate("IsRpmDisplayEnabled", () => Settings?.IsRpmDisplayEnabled ?? true);
            // Each setting falls back to a fixed default when Settings is null. Most default to
            // false; RPM display, warm night mode, manual night mode and lift LEDs default to
            // true. The input trace defaults are 3 and 150, and the ambient light threshold
            // defaults to 35.
            this.AttachDelegate("IsOfficialLedsStyleDimmed", () => Settings?.IsOfficialLedsStyleDimmed ?? false);
            this.AttachDelegate("IsOfficialLedsStyleTraditionnal", () => Settings?.IsOfficialLedsStyleTraditionnal ?? false);
            this.AttachDelegate("IsIdleScreenActivated", () => Settings?.IsIdleScreenActivated ?? false);
            this.AttachDelegate("IsDeltaPredActivated", () => Settings?.IsDeltaPredActivated ?? false);
            this.AttachDelegate("IsCustomDayColorsActivated", () => Settings?.IsCustomDayColorsActivated ?? false);
            this.AttachDelegate("InputTraceSize", () => Settings?.InputTraceSize ?? 3);
            this.AttachDelegate("InputTracePointsCount", () => Settings?.InputTracePointsCount ?? 150);
            this.AttachDelegate("InputSteeringDisplay", () => Settings?.InputSteeringDisplay ?? false);
            this.AttachDelegate("IsNightModeEnabled", () => Settings?.IsNightModeEnabled ?? false);
            this.AttachDelegate("IsNightModeWarmActivated", () => Settings?.IsNightModeWarmActivated ?? true);
            this.AttachDelegate("IsNightModeColdActivated", () => Settings?.IsNightModeColdActivated ?? false);
            this.AttachDelegate("IsNightModeCustomColorsActivated", () => Settings?.IsNightModeCustomColorsActivated ?? false);
            this.AttachDelegate("IsNightModeAutomatic", () => Settings?.IsNightModeAutomatic ?? false);
            this.AttachDelegate("AmbiantLightLevelThreshold", () => Settings?.AmbiantLightLevelThreshold ?? 35);
            this.AttachDelegate("IsNightModeManualEnabled", () => Settings?.IsNightModeManualEnabled ?? true);
            this.AttachDelegate("IsNightModeManuallyActivated", () => Settings?.IsNightModeManuallyActivated ?? false);
            this.AttachDelegate("isSterringDisplayActivated", () => Settings?.isSterringDisplayActivated ?? false);
            this.AttachDelegate("isLiftLedsEnabled", () => Settings?.isLiftLedsEnabled ?? true);


            // ── Color Palettes ────────────────────────────────────────────────
            this.AttachDelegate("BackgroundDay", () => "#FF454545");
            // Each element publishes five variants. Day, NightWarm and NightCold are fixed values.
            // DayCustom and NightCustom come from Settings and fall back to #FFFFFF only when
            // Settings is null.
            this.AttachDelegate("BackgroundDayCustom", () => Settings?.BackgroundDayCustom ?? "#FFFFFF");
            this.AttachDelegate("BackgroundNightWarm", () => "#793D00");
            this.AttachDelegate("BackgroundNightCold", () => "#00233C");
            this.AttachDelegate("BackgroundNightCustom", () => Settings?.BackgroundNightCustom ?? "#FFFFFF");
            this.AttachDelegate("BackgroundAltDay", () => "#FF161616");
            this.AttachDelegate("BackgroundAltDayCustom", () => Settings?.BackgroundAltDayCustom ?? "#FFFFFF");
            this.AttachDelegate("BackgroundAltNightWarm", () => "#0F0F0F");
            this.AttachDelegate("BackgroundAltNightCold", () => "#0F0F0F");
            this.AttachDelegate("BackgroundAltNightCustom", () => Settings?.BackgroundAltNightCustom ?? "#FFFFFF");
            this.AttachDelegate("BackgroundAlt2Day", () => "#FF121428");
            this.AttachDelegate("BackgroundAlt2DayCustom", () => Settings?.BackgroundAlt2DayCustom ?? "#FFFFFF");
            this.AttachDelegate("BackgroundAlt2NightWarm", () => "#FFFFFF");
            this.AttachDelegate("BackgroundAlt2NightCold", () => "#FFFFFF");
            this.AttachDelegate("BackgroundAlt2NightCustom", () => Settings?.BackgroundAlt2NightCustom ?? "#FFFFFF");
            // Named colours such as Gray are published as the name string, not converted to hex.
            this.AttachDelegate("BorderDay", () => "Gray");
            this.AttachDelegate("BorderDayCustom", () => Settings?.BorderDayCustom ?? "#FFFFFF");
            this.AttachDelegate("BorderNightWarm", () => "#824100");
            this.AttachDelegate("BorderNightCold", () => "#00518C");
            this.AttachDelegate("BorderNightCustom", () => Settings?.BorderNightCustom ?? "#FFFFFF");
            this.AttachDelegate("BorderAltDay", () => "#FF161616");
            this.AttachDelegate("BorderAltDayCustom", () => Settings?.BorderAltDayCustom ?? "#FFFFFF");
            this.AttachDelegate("BorderAltNightWarm", () => "#D94044");
            this.AttachDelegate("BorderAltNightCold", () => "#007CA6");
            this.AttachDelegate("BorderAltNightCustom", () => Settings?.BorderAltNightCustom ?? "#FFFFFF");
            this.AttachDelegate("BorderAlt2Day", () => "#FFFFFF");
            this.AttachDelegate("BorderAlt2DayCustom", () => Settings?.BorderAlt2DayCustom ?? "#FFFFFF");
            this.AttachDelegate("BorderAlt2NightWarm", () => "#FFFFFF");
            this.AttachDelegate("BorderAlt2NightCold", () => "#FFFFFF");
            this.AttachDelegate("BorderAlt2NightCustom", () => Settings?.BorderAlt2NightCustom ?? "#FFFFFF");
            this.AttachDelegate("DataDay", () => "#FFFFFF");
            this.AttachDelegate("DataDayCustom", () => Settings?.DataDayCustom ?? "#FFFFFF");
            this.AttachDelegate("DataNightWarm", () => "#FF9428");
            this.AttachDelegate("DataNightCold", () => "#53E6FF");
            this.AttachDelegate("DataNightCustom", () => Settings?.DataNightCustom ?? "#FFFFFF");
            this.AttachDelegate("DataAltDay", () => "DarkGray");
            this.AttachDelegate("DataAltDayCustom", () => Settings?.DataAltDayCustom ?? "#FFFFFF");
            this.AttachDelegate("DataAltNightWarm", () => "#C16100");
            this.AttachDelegate("DataAltNightCold", () => "#007CA6");
            this.AttachDelegate("DataAltNightCustom", () => Settings?.DataAltNightCustom ?? "#FFFFFF");
            this.AttachDelegate("DataAlt2Day", () => "Black");
            this.AttachDelegate("DataAlt2DayCustom", () => Settings?.DataAlt2DayCustom ?? "#FFFFFF");
            this.AttachDelegate("DataAlt2NightWarm", () => "#000000");
            this.AttachDelegate("DataAlt2NightCold", () => "#FFFFFF");
            this.AttachDelegate("DataAlt2NightCustom", () => Settings?.DataAlt2NightCustom ?? "#FFFFFF");
            this.AttachDelegate("BrakesDay", () => "Turquoise");
            this.AttachDelegate("BrakesDayCustom", () => Settings?.BrakesDayCustom ?? "#FFFFFF");
            this.AttachDelegate("BrakesNightWarm", () => "#FF9428");
            this.AttachDelegate("BrakesNightCold", () => "#53E6FF");
            this.AttachDelegate("BrakesNightCustom", () => Settings?.BrakesNightCustom ?? "#FFFFFF");
            this.AttachDelegate("ElectronicsDay", () => "LightGreen");
            this.AttachDelegate("ElectronicsDayCustom", () => Settings?.ElectronicsDayCustom ?? "#FFFFFF");
            this.AttachDelegate("ElectronicsNightWarm", () => "#FF9428");
            this.AttachDelegate("ElectronicsNightCold", () => "#53E6FF");
            this.AttachDelegate("ElectronicsNightCustom", () => Settings?.ElectronicsNightCustom ?? "#FFFFFF");
            this.AttachDelegate("EnergyDay", () => "DarkOrange");
            this.AttachDelegate("EnergyDayCustom", () => Settings?.EnergyDayCustom ?? "#FFFFFF");
            this.AttachDelegate("EnergyNightWarm", () => "#C16100");
            this.AttachDelegate("EnergyNightCold", () => "#007CA6");
            this.AttachDelegate("EnergyNightCustom", () => Settings?.EnergyNightCustom ?? "#FFFFFF");
            this.AttachDelegate("FuelDay", () => "Firebrick");
            this.AttachDelegate("FuelDayCustom", () => Settings?.FuelDayCustom ?? "#FFFFFF");
            this.AttachDelegate("FuelNightWarm", () => "#C16100");
            this.AttachDelegate("FuelNightCold", () => "#007CA6");
            this.AttachDelegate("FuelNightCustom", () => Settings?.FuelNightCustom ?? "#FFFFFF");
            this.AttachDelegate("HybridDay", () => "#FF006BA2");
            this.AttachDelegate("HybridDayCustom", () => Settings?.HybridDayCustom ?? "#FFFFFF");
            this.AttachDelegate("HybridNightWarm", () => "#C16100");
            this.AttachDelegate("HybridNightCold", () => "#007CA6");
            this.AttachDelegate("HybridNightCustom", () => Settings?.HybridNightCustom ?? "#FFFFFF");
            this.AttachDelegate("FuelBackgroundDay", () => "#FF360000");
            this.AttachDelegate("FuelBackgroundDayCustom", () => Settings?.FuelBackgroundDayCustom ?? "#FFFFFF");
            this.AttachDelegate("FuelBackgroundNightWarm", () => "#462300");
            this.AttachDelegate("FuelBackgroundNightCold", () => "#00233C");
            this.AttachDelegate("FuelBackgroundNightCustom", () => Settings?.FuelBackgroundNightCustom ?? "#FFFFFF");
            this.AttachDelegate("EnergyBackgroundDay", () => "#FF362100");
            this.AttachDelegate("EnergyBackgroundDayCustom", () => Settings?.EnergyBackgroundDayCustom ?? "#FFFFFF");
            this.AttachDelegate("EnergyBackgroundNightWarm", () => "#462300");
            this.AttachDelegate("EnergyBackgroundNightCold", () => "#00233C");
            this.AttachDelegate("EnergyBackgroundNightCustom", () => Settings?.EnergyBackgroundNightCustom ?? "#FFFFFF");
            this.AttachDelegate("HybridBackgroundDay", () => "#FF002335");
            this.AttachDelegate("HybridBackgroundDayCustom", () => Settings?.HybridBackgroundDayCustom ?? "#FFFFFF");
            this.AttachDelegate("HybridBackgroundNightWarm", () => "#462300");
            this.AttachDelegate("HybridBackgroundNightCold", () => "#00233C");
            this.AttachDelegate("HybridBackgroundNightCustom", () => Settings?.HybridBackgroundNightCustom ?? "#FFFFFF");
            this.AttachDelegate("TyreBackgroundDay", () => "#FF121428");
            this.AttachDelegate("TyreBackgroundDayCustom", () => Settings?.TyreBackgroundDayCustom ?? "#FFFFFF");
            this.AttachDelegate("TyreBackgroundNightWarm", () => "#0F0F0F");
            this.AttachDelegate("TyreBackgroundNightCold", () => "#000C17");
            this.AttachDelegate("TyreBackgroundNightCustom", () => Settings?.TyreBackgroundNightCustom ?? "#FFFFFF");
            this.AttachDelegate("DataTextHeaderDay", () => "#FFFFFF");
            this.AttachDelegate("DataTextHeaderDayCustom", () => Settings?.DataTextHeaderDayCustom ?? "#FFFFFF");
            this.AttachDelegate("DataTextHeaderNightWarm", () => "#FF9428");
            this.AttachDelegate("DataTextHeaderNightCold", () => "#53E6FF");
            this.AttachDelegate("DataTextHeaderNightCustom", () => Settings?.DataTextHeaderNightCustom ?? "#FFFFFF");
            this.AttachDelegate("EnergyTextHeaderDay", () => "#FFFFFF");
            this.AttachDelegate("EnergyTextHeaderDayCustom", () => Settings?.EnergyTextHeaderDayCustom ?? "#FFFFFF");
            this.AttachDelegate("EnergyTextHeaderNightWarm", () => "#FFCA95");
            this.AttachDelegate("EnergyTextHeaderNightCold", () => "#53E6FF");
            this.AttachDelegate("EnergyTextHeaderNightCustom", () => Settings?.EnergyTextHeaderNightCustom ?? "#FFFFFF");
            this.AttachDelegate("FuelTextHeaderDay", () => "#FFFFFF");
            this.AttachDelegate("FuelTextHeaderDayCustom", () => Settings?.FuelTextHeaderDayCustom ?? "#FFFFFF");
            this.AttachDelegate("FuelTextHeaderNightWarm", () => "#FFCA95");
            this.AttachDelegate("FuelTextHeaderNightCold", () => "#53E6FF");
            this.AttachDelegate("FuelTextHeaderNightCustom", () => Settings?.FuelTextHeaderNightCustom ?? "#FFFFFF");
            this.AttachDelegate("HybridTextHeaderDay", () => "#FFFFFF");
            this.AttachDelegate("HybridTextHeaderDayCustom", () => Settings?.HybridTextHeaderDayCustom ?? "#FFFFFF");
            this.AttachDelegate("HybridTextHeaderNightWarm", () => "#FFCA95");
            this.AttachDelegate("HybridTextHeaderNightCold", () => "#53E6FF");
            this.AttachDelegate("HybridTextHeaderNightCustom", () => Settings?.HybridTextHeaderNightCustom ?? "#FFFFFF");
            this.AttachDelegate("HighlightDay", () => "MediumVioletRed");
            this.AttachDelegate("HighlightDayCustom", () => Settings?.HighlightDayCustom ?? "#FFFFFF");
            this.AttachDelegate("HighlightNightWarm", () => "#008691");
            this.AttachDelegate("HighlightNightCold", () => "#B01376");
            this.AttachDelegate("HighlightNightCustom", () => Settings?.HighlightNightCustom ?? "#FFFFFF");
            this.AttachDelegate("HighlightAltDay", () => "#FFFFFF");
            this.AttachDelegate("HighlightAltDayCustom", () => Settings?.HighlightAltDayCustom ?? "#FFFFFF");
            this.AttachDelegate("HighlightAltNightWarm", () => "#FFFFFF");
            this.AttachDelegate("HighlightAltNightCold", () => "#FFFFFF");
            this.AttachDelegate("HighlightAltNightCustom", () => Settings?.HighlightAltNightCustom ?? "#FFFFFF");
            this.AttachDelegate("HighlightAlt2Day", () => "#FFFFFF");
            this.AttachDelegate("HighlightAlt2DayCustom", () => Settings?.HighlightAlt2DayCustom ?? "#FFFFFF");
            this.AttachDelegate("HighlightAlt2NightWarm", () => "#FFFFFF");
            this.AttachDelegate("HighlightAlt2NightCold", () => "#FFFFFF");
            this.AttachDelegate("HighlightAlt2NightCustom", () => Settings?.HighlightAlt2NightCustom ?? "#FFFFFF");
            this.AttachDelegate("PitLimiterDay", () => "#FF32FF32");
            this.AttachDelegate("PitLimiterDayCustom", () => Settings?.PitLimiterDayCustom ?? "#FFFFFF");
            this.AttachDelegate("PitLimiterNightWarm", () => "#01DC11");
            this.AttachDelegate("PitLimiterNightCold", () => "#01DC11");
            this.AttachDelegate("PitLimiterNightCustom", () => Settings?.PitLimiterNightCustom ?? "#FFFFFF");
            this.AttachDelegate("PitRequestDay", () => "LimeGreen");
            this.AttachDelegate("PitRequestDayCustom", () => Settings?.PitRequestDayCustom ?? "#FFFFFF");
            this.AttachDelegate("PitRequestNightWarm", () => "#01DC11");
            this.AttachDelegate("PitRequestNightCold", () => "#01DC11");
            this.AttachDelegate("PitRequestNightCustom", () => Settings?.PitRequestNightCustom ?? "#FFFFFF");
            this.AttachDelegate("PopupBackgroundDay", () => "#FF1C1D26");
            this.AttachDelegate("PopupBackgroundDayCustom", () => Settings?.PopupBackgroundDayCustom ?? "#FFFFFF");
            this.AttachDelegate("PopupBackgroundNightWarm", () => "#0F0F0F");
            this.AttachDelegate("PopupBackgroundNightCold", () => "#0F0F0F");
            this.AttachDelegate("PopupBackgroundNightCustom", () => Settings?.PopupBackgroundNightCustom ?? "#FFFFFF");
            this.AttachDelegate("PopupDataDay", () => "MediumSpringGreen");
            this.AttachDelegate("PopupDataDayCustom", () => Settings?.PopupDataDayCustom ?? "#FFFFFF");
            this.AttachDelegate("PopupDataNightWarm", () => "#FFB76F");
            this.AttachDelegate("PopupDataNightCold", () => "#53E6FF");
            this.AttachDelegate("PopupDataNightCustom", () => Settings?.PopupDataNightCustom ?? "#FFFFFF");
            // The RPM bar has a default set (background, meter, limiter) and an official set
            // (background, three LED colours, limiter), each with the same five variants.
            this.AttachDelegate("RpmDefaultBackgroundDay", () => "DimGray");
            this.AttachDelegate("RpmDefaultBackgroundDayCustom", () => Settings?.RpmDefaultBackgroundDayCustom ?? "#FFFFFF");
            this.AttachDelegate("RpmDefaultBackgroundNightWarm", () => "#462300");
            this.AttachDelegate("RpmDefaultBackgroundNightCold", () => "#00233C");
            this.AttachDelegate("RpmDefaultBackgroundNightCustom", () => Settings?.RpmDefaultBackgroundNightCustom ?? "#FFFFFF");
            this.AttachDelegate("RpmDefaultMeterDay", () => "#FF8B8B8B");
            this.AttachDelegate("RpmDefaultMeterDayCustom", () => Settings?.RpmDefaultMeterDayCustom ?? "#FFFFFF");
            this.AttachDelegate("RpmDefaultMeterNightWarm", () => "#C16100");
            this.AttachDelegate("RpmDefaultMeterNightCold", () => "#00518C");
            this.AttachDelegate("RpmDefaultMeterNightCustom", () => Settings?.RpmDefaultMeterNightCustom ?? "#FFFFFF");
            this.AttachDelegate("RpmDefaultLimiterDay", () => "Magenta");
            this.AttachDelegate("RpmDefaultLimiterDayCustom", () => Settings?.RpmDefaultLimiterDayCustom ?? "#FFFFFF");
            this.AttachDelegate("RpmDefaultLimiterNightWarm", () => "#008691");
            this.AttachDelegate("RpmDefaultLimiterNightCold", () => "#B01376");
            this.AttachDelegate("RpmDefaultLimiterNightCustom", () => Settings?.RpmDefaultLimiterNightCustom ?? "#FFFFFF");
            this.AttachDelegate("RpmOfficialBackgroundDay", () => "#FFFFFF");
            this.AttachDelegate("RpmOfficialBackgroundDayCustom", () => Settings?.RpmOfficialBackgroundDayCustom ?? "#FFFFFF");
            this.AttachDelegate("RpmOfficialBackgroundNightWarm", () => "#FFFFFF");
            this.AttachDelegate("RpmOfficialBackgroundNightCold", () => "#FFFFFF");
            this.AttachDelegate("RpmOfficialBackgroundNightCustom", () => Settings?.RpmOfficialBackgroundNightCustom ?? "#FFFFFF");
            this.AttachDelegate("RpmOfficialLed1Day", () => "#FFFFFF");
            this.AttachDelegate("RpmOfficialLed1DayCustom", () => Settings?.RpmOfficialLed1DayCustom ?? "#FFFFFF");
            this.AttachDelegate("RpmOfficialLed1NightWarm", () => "#FFFFFF");
            this.AttachDelegate("RpmOfficialLed1NightCold", () => "#FFFFFF");
            this.AttachDelegate("RpmOfficialLed1NightCustom", () => Settings?.RpmOfficialLed1NightCustom ?? "#FFFFFF");
            this.AttachDelegate("RpmOfficialLed2Day", () => "#FFFFFF");
            this.AttachDelegate("RpmOfficialLed2DayCustom", () => Settings?.RpmOfficialLed2DayCustom ?? "#FFFFFF");
            this.AttachDelegate("RpmOfficialLed2NightWarm", () => "#FFFFFF");
            this.AttachDelegate("RpmOfficialLed2NightCold", () => "#FFFFFF");
            this.AttachDelegate("RpmOfficialLed2NightCustom", () => Settings?.RpmOfficialLed2NightCustom ?? "#FFFFFF");
            this.AttachDelegate("RpmOfficialLed3Day", () => "#FFFFFF");
            this.AttachDelegate("RpmOfficialLed3DayCustom", () => Settings?.RpmOfficialLed3DayCustom ?? "#FFFFFF");
            this.AttachDelegate("RpmOfficialLed3NightWarm", () => "#FFFFFF");
            this.AttachDelegate("RpmOfficialLed3NightCold", () => "#FFFFFF");
            this.AttachDelegate("RpmOfficialLed3NightCustom", () => Settings?.RpmOfficialLed3NightCustom ?? "#FFFFFF");
            this.AttachDelegate("RpmOfficialLimiterDay", () => "#FFFFFF");
            this.AttachDelegate("RpmOfficialLimiterDayCustom", () => Settings?.RpmOfficialLimiterDayCustom ?? "#FFFFFF");
            this.AttachDelegate("RpmOfficialLimiterNightWarm", () => "#FFFFFF");
            this.AttachDelegate("RpmOfficialLimiterNightCold", () => "#FFFFFF");
            this.AttachDelegate("RpmOfficialLimiterNightCustom", () => Settings?.RpmOfficialLimiterNightCustom ?? "#FFFFFF");
            this.AttachDelegate("WarningDay", () => "Brown");
            this.AttachDelegate("WarningDayCustom", () => Settings?.WarningDayCustom ?? "#FFFFFF");
            this.AttachDelegate("WarningNightWarm", () => "#FF9428");
            this.AttachDelegate("WarningNightCold", () => "#53E6FF");
            this.AttachDelegate("WarningNightCustom", () => Settings?.WarningNightCustom ?? "#FFFFFF");
            this.AttachDelegate("WarningAltDay", () => "#FFFFFF");
            this.AttachDelegate("WarningAltDayCustom", () => Settings?.WarningAltDayCustom ?? "#FFFFFF");
            this.AttachDelegate("WarningAltNightWarm", () => "#FFFFFF");
            this.AttachDelegate("WarningAltNightCold", () => "#FFFFFF");
            this.AttachDelegate("WarningAltNightCustom", () => Settings?.WarningAltNightCustom ?? "#FFFFFF");
            this.AttachDelegate("WarningAlt2Day", () => "#FFFFFF");
            this.AttachDelegate("WarningAlt2DayCustom", () => Settings?.WarningAlt2DayCustom ?? "#FFFFFF");
            this.AttachDelegate("WarningAlt2NightWarm", () => "#FFFFFF");
            this.AttachDelegate("WarningAlt2NightCold", () => "#FFFFFF");
            this.AttachDelegate("WarningAlt2NightCustom", () => Settings?.WarningAlt2NightCustom ?? "#FFFFFF");

            // ── Actions & Events ──────────────────────────────────────────────
            this.AddAction("ToggleNightModeManually", (a, b) =>
            {
                // Flips the manual night-mode flag and saves at once, so the choice is stored even
                // if End is never reached.
                Settings.IsNightModeManuallyActivated = !Settings.IsNightModeManuallyActivated;
                this.SaveCommonSettings("GeneralSettings", Settings);
            });

            // Registers the event that DataUpdate raises when speed crosses SpeedWarningLevel; the
            // name must match the TriggerEvent call exactly.
            this.AddEvent("SpeedWarning");

            // Steps the threshold by one in memory; the next frame compares against the new value.
            // Lowering it below the current speed does not fire, because the old sample is also
            // above. For example, at 150 km/h with the level moved from 160 to 149, old 150 is not
            // below 149.
            this.AddAction("IncrementSpeedWarning", (a, b) => { Settings.SpeedWarningLevel++; });
            this.AddAction("DecrementSpeedWarning", (a, b) => { Settings.SpeedWarningLevel--; });

            this.AddInputMapping("InputPressed", (a, b) => { }, (a, b) => { });
        }

        /// <summary>
        /// Accepts only 1 or 2. Any other value, or a call before Init has set Settings, changes
        /// nothing, saves nothing and logs nothing. A valid value is saved first and then logged.
        /// </summary>
        public void SetRevLightsVersion(int version)
        {
            if (version >= 1 && version <= 2 && Settings != null)
            {
                Settings.SelectedRevLights = version;
                this.SaveCommonSettings("GeneralSettings", Settings);
                SimHub.Logging.Current.Info($"Rev Lights changed to version {version}");
            }
        }

        /// <summary>
        /// Uses the same fallback of 1 as the SelectedRevLights property, so both report alike
        /// before Init.
        /// </summary>
        public int GetCurrentRevLightsVersion() => Settings?.SelectedRevLights ?? 1;

        /// <summary>
        /// Writes the whole Settings object under the key Init reads, including in-memory changes
        /// such as the speed warning level.
        /// </summary>
        public void SaveSettings() => this.SaveCommonSettings("GeneralSettings", Settings);
    }
}
