/*
 * Runs the VroomDash plug-in inside a minimal host and checks what it publishes as properties,
 * raises as events and writes to disk. The xUnit collection fixture builds one VroomDashHost for
 * every test in the "VroomDash" collection: its constructor clears and rewrites the files the
 * plug-in reads, fills a local TestServer with a manifest, patch notes and downloads, points the
 * plug-in at that server and calls Init once. Tests then drive the plug-in through Frame, actions
 * and the UpdateManager. Because the plug-in, its settings and its files are shared, tests change
 * state that others see, and the ones that depend on a starting value set it themselves.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using GameReaderCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The name must match the [Collection("VroomDash")] attribute on the test class; this class
    /// only carries the fixture interface.
    /// </summary>
    [CollectionDefinition("VroomDash")]
    public class VroomDashCollection : ICollectionFixture<VroomDashHost>
    {
    }

    /// <summary>
    /// One plug-in per test process, as in the host: the files it reads are written under the
    /// host's folder (the test's base directory) before Init, and the update server is a local
    /// listener that VROOMDASH_UPDATE_SERVER points at.
    /// </summary>
    public sealed class VroomDashHost : IDisposable
    {
        public const string ServerUrl = "http://127.0.0.1:8766/";
        public static readonly string Root = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string SettingsFile = Path.Combine(Root, "PluginsData", "Common", "VroomDash.GeneralSettings.json");
        public static readonly string VersionsFile = Path.Combine(Root, "JavascriptExtensions", "VroomDashVersions.json");
        /// <summary>
        /// Each table has 17 entries: the tests expect index 0 as the redline value and indexes 1
        /// to 16 as LEDs 1 to 16, so gear 1 gives a redline of 5000 and LED rpms of 5100 up to
        /// 6600.
        /// </summary>
        public static readonly int[] RpmGear1 = Enumerable.Range(0, 17).Select(i => 5000 + i * 100).ToArray();
        public static readonly int[] RpmGear2 = Enumerable.Range(0, 17).Select(i => 6000 + i * 100).ToArray();
        public static readonly int[] RpmReverse = Enumerable.Range(0, 17).Select(i => 3000 + i * 10).ToArray();
        /// <summary>
        /// Same layout as the rpm tables: index 0 is the redline colour and 1 to 16 the LED
        /// colours; i is written as two hex digits, so index 16 gives "#FF000010".
        /// </summary>
        public static readonly string[] Colors = Enumerable.Range(0, 17).Select(i => $"#FF0000{i:X2}").ToArray();

        public TestServer Server { get; } = new TestServer(ServerUrl);
        public PluginManager Manager { get; } = new PluginManager();
        public VroomDash.VroomDash Plugin { get; } = new VroomDash.VroomDash();
        public ConcurrentQueue<string> Events { get; } = new ConcurrentQueue<string>();

        public VroomDashHost()
        {
            // The base directory survives between runs, so files left by an earlier run are
            // removed before the plug-in reads them.
            foreach (var folder in new[] { "DashTemplates", "VroomDashUpdates", "JavascriptExtensions", "PluginsData" })
                if (Directory.Exists(Path.Combine(Root, folder)))
                    Directory.Delete(Path.Combine(Root, folder), true);
            // File.Delete does nothing when the file is absent; removing it here means the copy
            // found after Init can only come from the staged file written below.
            File.Delete(Path.Combine(Root, "LMU_WeatherPlugin.dll"));

            // Only three settings are written; anything else the tests read, such as
            // BackgroundNightCustom being "#FFFFFF", must come from the plug-in's defaults.
            Write(SettingsFile, JsonConvert.SerializeObject(new { SpeedWarningLevel = 200, IsIdleScreenActivated = true, BackgroundDayCustom = "#123456" }));
            Write(Path.Combine(Root, "VroomDashUpdates", "LMU_WeatherPlugin.dll"), "staged");
            // ledRpm holds one object keyed by gear text, with "R" as the entry the tests expect
            // for gears the object lacks.
            Write(Path.Combine(Root, "DashTemplates", "Vroom Dash", "JavascriptExtensions", "lmu", "car_a.json"), JsonConvert.SerializeObject(new
            {
                carId = "car_a", ledNumber = 12, redlineBlinkInterval = 150, ledColor = Colors,
                ledRpm = new[] { new JObject { ["1"] = new JArray(RpmGear1), ["2"] = new JArray(RpmGear2), ["R"] = new JArray(RpmReverse) } }
            }));
            // Empty folders count as installed dashboards; one test deletes the Vroom Weather
            // folder to check that validation drops its recorded version.
            Directory.CreateDirectory(Path.Combine(Root, "DashTemplates", "Vroom Inputs"));
            Directory.CreateDirectory(Path.Combine(Root, "DashTemplates", "Vroom Weather"));
            // Compared with the manifest below, Vroom Dash (1.0.0 against 1.1.0) and Vroom Inputs
            // (0.9.0 against 1.0.0) are older, while VroomDash.dll and Vroom Weather match; the
            // two LMU data plug-ins have no local entry at all.
            Write(VersionsFile, JsonConvert.SerializeObject(new JObject
            {
                ["Vroom Dash.simhubdash"] = "1.0.0", ["VroomDash.dll"] = "3.0.0",
                ["Vroom Inputs.simhubdash"] = "0.9.0", ["Vroom Weather.simhubdash"] = "1.0.0"
            }));

            // LMU_WeatherPlugin.dll points at "missing.dll", which nothing sets, so the server
            // answers 404 and its download fails.
            Server.Set("/manifest.json", JsonConvert.SerializeObject(new
            {
                manifestVersion = 1,
                components = new object[]
                {
                    new { name = "Vroom Dash.simhubdash", version = "1.1.0", type = "dashboard", url = ServerUrl + "dash.zip" },
                    new { name = "VroomDash.dll", version = "3.0.0", type = "plugin", url = ServerUrl + "VroomDash.dll" },
                    new
                    {
                        name = "Vroom Inputs.simhubdash", version = "1.0.0", type = "dashboard", url = ServerUrl + "inputs.zip",
                        bundled = new[] { new { name = "Vroom Inputs Overlay.simhubdash", url = ServerUrl + "overlay.zip" } }
                    },
                    new { name = "LMU_SessionDataPlugin.dll", version = "1.4.0.5", type = "plugin", url = ServerUrl + "LMU_SessionDataPlugin.dll" },
                    new { name = "NeoRed.lmuDataPlugin.dll", version = "1.0.0", type = "plugin", url = ServerUrl + "NeoRed.lmuDataPlugin.dll" },
                    new { name = "LMU_WeatherPlugin.dll", version = "1.0.0", type = "plugin", url = ServerUrl + "missing.dll" }
                }
            }));
            Server.Set("/updates.json", JsonConvert.SerializeObject(new
            {
                updates = new[]
                {
                    new { version = "1.1.0", date = "2026-11-01", text = "## Fixes\n- Faster start" },
                    new { version = "1.0.0", date = "2026-10-01", text = "## First release" }
                }
            }));
            // Each zip entry starts with its dashboard's folder name, and the install test expects
            // that folder to appear under DashTemplates.
            Server.Set("/inputs.zip", Zip("Vroom Inputs/inputs.djson"));
            Server.Set("/overlay.zip", Zip("Vroom Inputs Overlay/overlay.djson"));
            Server.Set("/LMU_SessionDataPlugin.dll", "session plug-in build");
            Server.Set("/NeoRed.lmuDataPlugin.dll", "data plug-in build");

            // The update server has to be set before Init, since Init starts the manifest fetch.
            Environment.SetEnvironmentVariable("VROOMDASH_UPDATE_SERVER", ServerUrl);
            // Subscribed before Init so that events raised during start-up are also recorded.
            Manager.EventTriggered += Events.Enqueue;
            Plugin.PluginManager = Manager;
            Plugin.Init(Manager);
        }

        private static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private static byte[] Zip(string entryName)
        {
            // ToArray is called after the archive is disposed, because disposing is what writes
            // the zip's central directory; MemoryStream.ToArray still works once the stream is
            // closed.
            var buffer = new MemoryStream();
            using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry(entryName).Open()))
                writer.Write("{}");
            return buffer.ToArray();
        }

        /// <summary>
        /// withOldData false leaves OldData null, standing for a frame with no previous sample;
        /// speeds are in km/h.
        /// </summary>
        public void Frame(double oldSpeed, double newSpeed, string carId = null, string gear = null, bool withOldData = true)
        {
            var data = new GameData
            {
                GameRunning = true,
                OldData = withOldData ? new StatusData { SpeedKmh = oldSpeed } : null,
                NewData = new StatusData { SpeedKmh = newSpeed, CarId = carId, Gear = gear }
            };
            Plugin.DataUpdate(Manager, ref data);
        }

        public object Property(string name) => Manager.GetPropertyValue(name);

        /// <summary>
        /// Waits for Init's manifest fetch to have merged the last component it lists.
        /// </summary>
        public bool WaitForManifest()
            => TestServer.WaitFor(() => Plugin.UpdateManager.Components.Single(c => c.Name == "LMU_WeatherPlugin.dll").RemoteVersion != null);

        public void Dispose()
        {
            // End runs before the server is closed, so anything it does against the plug-in's
            // state happens while the host is still whole.
            Plugin.End(Manager);
            Server.Dispose();
        }
    }

    [Collection("VroomDash")]
    public class VroomDashTests
    {
        private readonly VroomDashHost _host;

        public VroomDashTests(VroomDashHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Reads the file fresh on every call, so it shows what the plug-in last wrote, not a
        /// cached copy.
        /// </summary>
        private static JObject Saved(string path) => JObject.Parse(File.ReadAllText(path));

        /// <summary>
        /// Builds the names CarLed01Rpm to CarLed16Rpm; the int cast throws if a property is unset.
        /// </summary>
        private int[] LedRpms() => Enumerable.Range(1, 16).Select(i => (int)_host.Property($"CarLed{i:D2}Rpm")).ToArray();

        [Fact]
        public void Init_PublishesTheSavedSettings()
        {
            Assert.Equal(true, _host.Property("IsIdleScreenActivated"));
            Assert.Equal("#123456", _host.Property("BackgroundDayCustom"));
            Assert.Equal("#FFFFFF", _host.Property("BackgroundNightCustom"));
            Assert.Equal("#FF454545", _host.Property("BackgroundDay"));
        }

        [Fact]
        public void LedProperties_FollowTheCarAndGear()
        {
            _host.Frame(0, 0, "car_a", "1");
            Assert.Equal(12, _host.Property("CarLedCount"));
            Assert.Equal(150, _host.Property("CarRedlineBlinkInterval"));
            Assert.Equal(VroomDashHost.Colors[0], _host.Property("CarRedlineColor"));
            Assert.Equal(VroomDashHost.Colors[1], _host.Property("CarLed01Color"));
            Assert.Equal(VroomDashHost.Colors[16], _host.Property("CarLed16Color"));
            // Index 0 of the gear table is the redline, so the LEDs take the remaining 16 values.
            Assert.Equal(VroomDashHost.RpmGear1[0], _host.Property("CarRedlineRpm"));
            Assert.Equal(VroomDashHost.RpmGear1.Skip(1), LedRpms());

            // Spaces around the gear still select the "2" entry.
            _host.Frame(0, 0, "car_a", " 2 ");
            Assert.Equal(VroomDashHost.RpmGear2[0], _host.Property("CarRedlineRpm"));
            Assert.Equal(VroomDashHost.RpmGear2.Skip(1), LedRpms());

            // A gear the config lacks takes the "R" entry.
            _host.Frame(0, 0, "car_a", "5");
            Assert.Equal(VroomDashHost.RpmReverse.Skip(1), LedRpms());

            // An unknown car resets the LED properties to zero counts, zero rpms and a transparent
            // colour.
            _host.Frame(0, 0, "unknown_car", "5");
            Assert.Equal(0, _host.Property("CarLedCount"));
            Assert.Equal("#00000000", _host.Property("CarLed01Color"));
            Assert.Equal(0, _host.Property("CarRedlineRpm"));
            Assert.All(LedRpms(), rpm => Assert.Equal(0, rpm));
        }

        [Fact]
        public void SpeedWarning_FiresOnceWhenSpeedCrossesTheLevelUpward()
        {
            // The level is reset, and the event queue cleared, because other tests in the shared
            // fixture may have changed the level through actions.
            _host.Plugin.Settings.SpeedWarningLevel = 200;
            _host.Events.Clear();

            // Traced against level 200: 199.5 stays below, 200.1 crosses upward and fires, 230 was
            // already above, the frame without old data gives no crossing, and the drop to 180
            // goes downward, leaving one event.
            _host.Frame(150, 199.5);
            _host.Frame(199.5, 200.1);
            _host.Frame(200.1, 230);
            _host.Frame(0, 250, withOldData: false);
            _host.Frame(230, 180);
            Assert.Equal(new[] { "SpeedWarning" }, _host.Events);

            // After one increment, 200.5 is expected to stay under the new level; after two
            // decrements, 199.5 is expected to be above it, giving the second event.
            Assert.True(_host.Manager.TriggerAction("IncrementSpeedWarning"));
            _host.Frame(190, 200.5);
            Assert.Single(_host.Events);
            Assert.True(_host.Manager.TriggerAction("DecrementSpeedWarning"));
            Assert.True(_host.Manager.TriggerAction("DecrementSpeedWarning"));
            _host.Frame(190, 199.5);
            Assert.Equal(2, _host.Events.Count);
        }

        [Fact]
        public void Settings_AreSavedByTheToggleActionEndAndRevLightsVersion()
        {
            // The current value is read first, because the shared fixture may have toggled it
            // already.
            bool before = _host.Plugin.Settings.IsNightModeManuallyActivated;
            Assert.True(_host.Manager.TriggerAction("ToggleNightModeManually"));
            Assert.Equal(!before, _host.Property("IsNightModeManuallyActivated"));
            Assert.Equal(!before, (bool)Saved(VroomDashHost.SettingsFile)["IsNightModeManuallyActivated"]);

            _host.Plugin.Settings.InputTraceSize = 7;
            // End is called mid-test to check it saves; the fixture calls End again on disposal.
            _host.Plugin.End(_host.Manager);
            Assert.Equal(7, (int)Saved(VroomDashHost.SettingsFile)["InputTraceSize"]);

            // The assertions expect 2 to be kept after the calls with 3 and 0, both in memory and
            // in the saved settings.
            _host.Plugin.SetRevLightsVersion(2);
            _host.Plugin.SetRevLightsVersion(3);
            _host.Plugin.SetRevLightsVersion(0);
            Assert.Equal(2, _host.Plugin.GetCurrentRevLightsVersion());
            Assert.Equal(2, _host.Property("SelectedRevLights"));
            Assert.Equal(2, (int)Saved(VroomDashHost.SettingsFile)["SelectedRevLights"]);

            Assert.Contains("InputPressed", _host.Manager.InputMappingNames);
        }

        [Fact]
        public void Init_AppliesStagedFilesAndFlagsComponentsWithAKnownOlderVersion()
        {
            // Init is expected to have moved the staged file from VroomDashUpdates into the base
            // directory, leaving no copy behind.
            Assert.Equal("staged", File.ReadAllText(Path.Combine(VroomDashHost.Root, "LMU_WeatherPlugin.dll")));
            Assert.False(File.Exists(Path.Combine(VroomDashHost.Root, "VroomDashUpdates", "LMU_WeatherPlugin.dll")));

            var updates = _host.Plugin.UpdateManager;
            // The manifest is fetched in the background, so the test waits until the last listed
            // component has its remote version.
            Assert.True(_host.WaitForManifest());
            Assert.True(updates.ManifestLoaded);
            Assert.Equal("1.1.0", updates.Components.Single(c => c.Name == "Vroom Dash.simhubdash").RemoteVersion);
            // Each component gets an Update.* property; only Vroom Dash has a local version older
            // than the remote one.
            Assert.Equal(true, _host.Property("Update.VroomDash"));
            Assert.Equal(false, _host.Property("Update.VroomDash_dll"));
            // A remote version with no local one is an install, not an update.
            Assert.Equal(false, _host.Property("Update.LMU_SessionDataPlugin_dll"));
        }

        [Fact]
        public async Task UpdateManager_InstallsStagesAndTracksComponents()
        {
            var updates = _host.Plugin.UpdateManager;
            Assert.True(_host.WaitForManifest());

            var inputs = updates.Components.Single(c => c.Name == "Vroom Inputs.simhubdash");
            // Installing Vroom Inputs is expected to unpack both its own zip and the bundled
            // overlay zip.
            Assert.True(await updates.DownloadComponentAsync(inputs));
            Assert.True(File.Exists(Path.Combine(VroomDashHost.Root, "DashTemplates", "Vroom Inputs", "inputs.djson")));
            Assert.True(File.Exists(Path.Combine(VroomDashHost.Root, "DashTemplates", "Vroom Inputs Overlay", "overlay.djson")));
            // Committing writes the remote version into the versions file, after which the
            // component no longer reports an update.
            updates.CommitInstalledVersion(inputs);
            Assert.Equal("1.0.0", (string)Saved(VroomDashHost.VersionsFile)["Vroom Inputs.simhubdash"]);
            Assert.False(inputs.HasUpdate);

            // Each plug-in with an update is staged; the missing one fails with LastError.
            Assert.Equal(2, await updates.DownloadAllByTypeAsync("plugin"));
            Assert.Equal("session plug-in build", File.ReadAllText(Path.Combine(VroomDashHost.Root, "VroomDashUpdates", "LMU_SessionDataPlugin.dll")));
            Assert.True(File.Exists(Path.Combine(VroomDashHost.Root, "VroomDashUpdates", "NeoRed.lmuDataPlugin.dll")));
            Assert.True(updates.HasPendingPluginUpdates);
            Assert.Contains("LMU_WeatherPlugin.dll", updates.LastError);

            await updates.FetchPatchNotesAsync();
            Assert.Equal(new[] { "1.1.0", "1.0.0" }, updates.PatchNotes.Select(n => n.Version));
            Assert.Equal("## Fixes\n- Faster start", updates.PatchNotes[0].Text);

            // Directory.Delete without the recursive flag only works because the folder was
            // created empty.
            Directory.Delete(Path.Combine(VroomDashHost.Root, "DashTemplates", "Vroom Weather"));
            updates.ValidateInstalledDashboards();
            Assert.Null(updates.Components.Single(c => c.Name == "Vroom Weather.simhubdash").LocalVersion);
            Assert.Null(Saved(VroomDashHost.VersionsFile)["Vroom Weather.simhubdash"]);
        }
    }
}
