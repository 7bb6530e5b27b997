/*
 * Loads per-car LED settings from JSON files in one folder and looks them up by car id. LoadAll
 * clears and refills a static, case-insensitive table, turning each file into a CarLedConfig
 * through ParseConfig. Get returns the stored entry, or else one shared blank config whose colours
 * are all transparent. GetRpm picks a threshold by LED and gear, and falls back to the "R" row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using SimHub.Logging;

namespace VroomDash
{
    // All LED parameters for one car.
    public class CarLedConfig
    {
        public const int MaxLeds = 16;

        public int LedCount { get; set; }
        /// <summary>
        /// The array is sized MaxLeds + 1, so indices 0 to 16 are valid, and ParseConfig and
        /// CreateEmptyConfig both fill at most that many slots.
        /// </summary>
        public string[] Colors { get; set; } = new string[MaxLeds + 1];

        public int RedlineBlinkInterval { get; set; }

        // Gear string key -> array of threshold RPMs, indexed by LED.
        public Dictionary<string, int[]> RpmByGear { get; set; } = new Dictionary<string, int[]>();

        // Returns the threshold RPM for the LED at the given gear,
        // falling back to the "R" entry, then to 0.
        public int GetRpm(int ledIndex, string gear)
        {
            // Example: with RpmByGear {"3": [5000, 6200]}, GetRpm(1, "3") returns 6200, while
            // GetRpm(2, "3") runs past that row and moves on to the "R" row, or returns 0 if that
            // row is also missing or too short.
            if (RpmByGear.TryGetValue(gear, out int[] thresholds) && ledIndex < thresholds.Length)
                return thresholds[ledIndex];

            // Fallback: the "R" gear entry
            if (RpmByGear.TryGetValue("R", out int[] fallback) && ledIndex < fallback.Length)
                return fallback[ledIndex];

            return 0;
        }
    }

    public static class CarLedConfigLoader
    {
        /// <summary>
        /// Keys compare case-insensitively, so "abc" and "ABC" address the same car, and the table
        /// is shared by every caller.
        /// </summary>
        private static readonly Dictionary<string, CarLedConfig> _configs
            = new Dictionary<string, CarLedConfig>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Built once and returned on every miss in Get, so any change a caller makes to it shows
        /// up in all later misses.
        /// </summary>
        private static readonly CarLedConfig _empty = CreateEmptyConfig();

        public static void LoadAll(string folderPath)
        {
            // Cleared first so that a reload drops cars whose files were removed, and a missing
            // folder leaves the table empty.
            _configs.Clear();

            if (!Directory.Exists(folderPath))
            {
                Current.Warn("[VroomDash] LED config folder not found: " + folderPath);
                return;
            }

            // Each file is parsed on its own, so a bad one is logged and skipped without stopping
            // the rest; when two files share a carId, the one enumerated later replaces the
            // earlier.
            foreach (var file in Directory.GetFiles(folderPath, "*.json"))
            {
                try
                {
                    var json = JObject.Parse(File.ReadAllText(file));
                    var config = ParseConfig(json);
                    var carId = json["carId"]?.ToString();

                    // A file without a carId is still parsed, but it is never stored.
                    if (!string.IsNullOrEmpty(carId))
                        _configs[carId] = config;
                }
                catch (Exception ex)
                {
                    Current.Warn("[VroomDash] Failed to load LED config: " + Path.GetFileName(file) + " - " + ex.Message);
                }
            }

            Current.Info($"[VroomDash] Loaded {_configs.Count} car LED configs");
        }

        // Returns the config for a given CarId, or a safe empty config if not found
        public static CarLedConfig Get(string carId)
        {
            if (!string.IsNullOrEmpty(carId) && _configs.TryGetValue(carId, out var config))
                return config;
            return _empty;
        }

        private static CarLedConfig ParseConfig(JObject json)
        {
            // Absent keys default to 0; a value that Newtonsoft cannot convert to int throws here,
            // and LoadAll then skips the whole file.
            var config = new CarLedConfig
            {
                LedCount = json["ledNumber"]?.Value<int>() ?? 0,
                RedlineBlinkInterval = json["redlineBlinkInterval"]?.Value<int>() ?? 0
            };

            // Colours
            if (json["ledColor"] is JArray colors)
            {
                // Colour entries past index MaxLeds are ignored, null entries become a transparent
                // colour string, and slots the file does not list stay null.
                for (int i = 0; i < colors.Count && i <= CarLedConfig.MaxLeds; i++)
                    config.Colors[i] = colors[i]?.ToString() ?? "#00000000";
            }

            // RPM thresholds - first element of ledRpm is the gear dictionary
            if (json["ledRpm"] is JArray rpmArray && rpmArray.Count > 0
                && rpmArray[0] is JObject gearDict)
            {
                // Only the first element of ledRpm is read; each property whose value is an array
                // becomes one gear row, any other property is skipped, and null thresholds become
                // 0.
                foreach (var prop in gearDict.Properties())
                {
                    if (prop.Value is JArray thresholds)
                    {
                        var arr = new int[thresholds.Count];
                        for (int i = 0; i < thresholds.Count; i++)
                            arr[i] = thresholds[i]?.Value<int>() ?? 0;
                        config.RpmByGear[prop.Name] = arr;
                    }
                }
            }

            return config;
        }

        private static CarLedConfig CreateEmptyConfig()
        {
            var config = new CarLedConfig();
            for (int i = 0; i <= CarLedConfig.MaxLeds; i++)
                config.Colors[i] = "#00000000";
            return config;
        }
    }
}
