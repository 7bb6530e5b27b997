/*
 * Checks a remote manifest for newer plugin and dashboard files, downloads them and installs them
 * into the SimHub folders. The constructor reads the local version sidecar, drops entries for
 * dashboards whose folders are gone, and builds one ComponentState per KnownComponents entry.
 * FetchManifestAsync then fills in remote versions and URLs by matching names.
 * DownloadComponentAsync extracts dashboards at once but puts plugins in a staging folder, and
 * ApplyStagedUpdates later moves staged files into place. Apart from loading, local versions
 * change only through CommitInstalledVersion or the dashboard check, and each change is written
 * straight to the JSON sidecar.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SimHub.Logging;

namespace VroomDash
{
    // ============================================================
    // MODÈLES - Mapping JSON
    // ============================================================

    public class UpdateManifest
    {
        [JsonProperty("manifestVersion")]
        public int ManifestVersion { get; set; }

        [JsonProperty("components")]
        public List<ComponentInfo> Components { get; set; } = new List<ComponentInfo>();
    }

    public class ComponentInfo
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("bundled")]
        public List<BundledFileInfo> Bundled { get; set; }
    }

    public class BundledFileInfo
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }

    // ============================================================
    // ETAT - Pour le UI
    // ============================================================

    public class ComponentState
    {
        public string Name { get; set; }
        public string Type { get; set; }          // "plugin" ou "dashboard"
        public string LocalVersion { get; set; }
        public string RemoteVersion { get; set; }
        public string DownloadUrl { get; set; }
        public List<BundledFileInfo> BundledFiles { get; set; }
        /// <summary>
        /// Any mismatch counts as an update, not only a newer remote: local "1.3" against remote
        /// "1.2" gives true, and so does a never-installed component (local null) that has a remote
        /// version.
        /// </summary>
        public bool HasUpdate => !string.IsNullOrEmpty(RemoteVersion) && RemoteVersion != LocalVersion;
    }

    // ============================================================
    // PATCH NOTES - Updates.json
    // ============================================================

    public class PatchNotesFile
    {
        [JsonProperty("updates")]
        public List<PatchNote> Updates { get; set; } = new List<PatchNote>();
    }

    public class PatchNote
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }
    }

    // ============================================================
    // MANAGER PRINCIPAL
    // ============================================================

    public class UpdateManager
    {
        // Base address of the update server; the environment variable VROOMDASH_UPDATE_SERVER replaces it
        private static readonly string UpdateServer = (Environment.GetEnvironmentVariable("VROOMDASH_UPDATE_SERVER") ?? "https://dash-updates.example/files/").TrimEnd('/');
        /// <summary>
        /// Both URLs are fixed when the class is first used, so changing the environment variable
        /// later has no effect; the trailing-slash trim above keeps the joined paths from getting a
        /// double slash.
        /// </summary>
        private static readonly string ManifestUrl    = UpdateServer + "/manifest.json";
        private static readonly string PatchNotesUrl  = UpdateServer + "/updates.json";
        private const string VersionsFileName = "VroomDashVersions.json";
        private const string LmuPluginName    = "LMU_SharedMemoryMapPlugin64.dll";
        private const string LmuSteamAppId    = "2399420";

        /// <summary>
        /// One client is shared by all instances, and its timeout is set in the constructor.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient();

        // Catalogue connu : nom du fichier -> type.
        // Quand tu ajoutes un dashboard, ajoute une entree ici.
        private static readonly ComponentInfo[] KnownComponents = new[]
        {
            new ComponentInfo { Name = "VroomDash.dll",                Type = "plugin"    },
            new ComponentInfo { Name = "NeoRed.lmuDataPlugin.dll",     Type = "plugin"    },
            new ComponentInfo { Name = "LMU_SharedMemoryMapPlugin64.dll", Type = "plugin" },
            new ComponentInfo { Name = "LMU_SessionDataPlugin.dll",    Type = "plugin"    },
            new ComponentInfo { Name = "LMU_WeatherPlugin.dll",        Type = "plugin"    },
            new ComponentInfo { Name = "Vroom Dash.simhubdash",               Type = "dashboard" },
            new ComponentInfo { Name = "Vroom Fuel Energy.simhubdash",        Type = "dashboard" },
            new ComponentInfo { Name = "Vroom Inputs.simhubdash",             Type = "dashboard" },
            new ComponentInfo { Name = "Vroom Weather.simhubdash",            Type = "dashboard" },
        };

        public UpdateManifest Manifest { get; private set; }
        public bool ManifestLoaded { get; private set; }
        public bool HasPendingPluginUpdates { get; private set; }
        public string LastError { get; private set; }

        // Chemins - pointent vers les dossiers de l'app SimHub
        private readonly string _simHubRoot;
        private readonly string _dashTemplatesPath;
        private readonly string _stagingPath;
        private readonly string _versionsFilePath;
        private readonly string _lmuPluginsPath;

        private Dictionary<string, string> _localVersions = new Dictionary<string, string>();

        public List<ComponentState> Components { get; private set; } = new List<ComponentState>();
        public List<PatchNote> PatchNotes { get; private set; } = new List<PatchNote>();

        public UpdateManager()
        {
            // The code treats the running app's base directory as the SimHub root, and every other
            // path except the LMU one is built from it.
            _simHubRoot        = AppDomain.CurrentDomain.BaseDirectory;
            _dashTemplatesPath = Path.Combine(_simHubRoot, "DashTemplates");
            _stagingPath       = Path.Combine(_simHubRoot, "VroomDashUpdates");
            _versionsFilePath  = Path.Combine(_simHubRoot, "JavascriptExtensions", VersionsFileName);
            // Null when the LMU install cannot be found; the LMU plugin is then handled like any
            // other plugin.
            _lmuPluginsPath    = FindLmuPluginsPath();

            _http.Timeout = TimeSpan.FromSeconds(15);
            // LoadLocalVersions has to run first because both following steps read _localVersions.
            // While ValidateInstalledDashboards runs here Components is still empty, so only the
            // stored versions are cleaned, and InitializeComponents then builds states from the
            // cleaned table.
            LoadLocalVersions();
            ValidateInstalledDashboards();
            InitializeComponents();
        }

        /// <summary>
        /// Checks that dashboards with a known version actually exist on disk.
        /// If the folder has been deleted, the version entry is removed
        /// so the update button shows again.
        /// </summary>
        public void ValidateInstalledDashboards()
        {
            // Names are collected so the sidecar is written once, and only when something was
            // actually removed.
            var toRemove = new List<string>();

            foreach (var known in KnownComponents)
            {
                if (known.Type != "dashboard") continue;
                if (!_localVersions.ContainsKey(known.Name)) continue;

                // "Vroom Dash.simhubdash" -> folder "Vroom Dash", without the archive extension
                var folderName = Path.GetFileNameWithoutExtension(known.Name);
                // Example: "Vroom Weather.simhubdash" maps to DashTemplates\Vroom Weather; only
                // known dashboards that already hold a stored version are checked.
                var dashFolder = Path.Combine(_dashTemplatesPath, folderName);

                if (!Directory.Exists(dashFolder))
                {
                    toRemove.Add(known.Name);
                    Current.Info("[VroomDash] Dashboard removed from disk: " + known.Name);
                }
            }

            if (toRemove.Count > 0)
            {
                foreach (var name in toRemove)
                    _localVersions.Remove(name);

                SaveLocalVersions();

                // Also reset in-memory components
                foreach (var c in Components.Where(c => toRemove.Contains(c.Name)))
                    c.LocalVersion = null;
            }
        }

        private void InitializeComponents()
        {
            // Clear keeps the same list instance. RemoteVersion and DownloadUrl start null, so
            // HasUpdate stays false until a manifest is merged.
            Components.Clear();
            foreach (var known in KnownComponents)
            {
                Components.Add(new ComponentState
                {
                    Name = known.Name,
                    Type = known.Type,
                    LocalVersion = GetLocalVersion(known.Name),
                    RemoteVersion = null,
                    DownloadUrl = null
                });
            }
        }

        // --- Stockage version locale (JSON sidecar) ---

        private void LoadLocalVersions()
        {
            try
            {
                if (File.Exists(_versionsFilePath))
                {
                    var json = File.ReadAllText(_versionsFilePath);
                    // A file holding the JSON literal null gives null, which is replaced by an
                    // empty table; an unreadable or malformed file is logged and also leaves an
                    // empty table, and the next save overwrites it.
                    _localVersions = JsonConvert.DeserializeObject<Dictionary<string, string>>(json)
                                   ?? new Dictionary<string, string>();
                }
            }
            catch (Exception ex)
            {
                Current.Info("[VroomDash] Cannot read versions file: " + ex.Message);
                _localVersions = new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Failures here are only logged, so the in-memory table can differ from the file on disk
        /// until the next save succeeds.
        /// </summary>
        private void SaveLocalVersions()
        {
            try
            {
                var dir = Path.GetDirectoryName(_versionsFilePath);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                var json = JsonConvert.SerializeObject(_localVersions, Formatting.Indented);
                File.WriteAllText(_versionsFilePath, json);
            }
            catch (Exception ex)
            {
                Current.Info("[VroomDash] Cannot write versions file: " + ex.Message);
            }
        }

        private string GetLocalVersion(string name)
        {
            // Returns null for a name that was never recorded.
            _localVersions.TryGetValue(name, out var v);
            return v;
        }

        private void SetLocalVersion(string name, string version)
        {
            _localVersions[name] = version;
            SaveLocalVersions();
        }

        /// <summary>
        /// DownloadComponentAsync never records versions itself, so the caller commits here after a
        /// successful download; the value is written to the sidecar at once.
        /// </summary>
        public void CommitInstalledVersion(ComponentState component)
        {
            component.LocalVersion = component.RemoteVersion;
            SetLocalVersion(component.Name, component.RemoteVersion);
        }

        // --- Apply staged plugin updates ---

        public void ApplyStagedUpdates()
        {
            if (!Directory.Exists(_stagingPath))
                return;

            // Staged files carry the same names they will have at their destination.
            var files = Directory.GetFiles(_stagingPath);
            if (files.Length == 0)
                return;

            foreach (var file in files)
            {
                var name = Path.GetFileName(file);
                string dest;

                // The LMU plugin goes to the game's Plugins folder when that folder was found;
                // every other file, and the LMU plugin when no such folder exists, lands in the
                // SimHub root.
                if (name == LmuPluginName && _lmuPluginsPath != null)
                    dest = Path.Combine(_lmuPluginsPath, name);
                else
                    dest = Path.Combine(_simHubRoot, name);

                try
                {
                    // Copy comes before delete: if the copy fails, for example because the target
                    // is locked, the staged file stays for a later attempt; if only the delete
                    // fails, the same file is applied again next time.
                    File.Copy(file, dest, overwrite: true);
                    File.Delete(file);
                    Current.Info("[VroomDash] Staged update applied: " + name);
                }
                catch (Exception ex)
                {
                    Current.Info("[VroomDash] Cannot apply staged update " + name + ": " + ex.Message);
                }
            }

            // Cleanup empty staging dir
            try
            {
                // Errors here are swallowed, and the flag below is worked out from the folder as
                // it actually is.
                if (Directory.GetFiles(_stagingPath).Length == 0)
                    Directory.Delete(_stagingPath);
            }
            catch { }

            // True only when files are still staged, so a partly failed apply keeps the pending
            // flag set.
            HasPendingPluginUpdates = Directory.Exists(_stagingPath) && Directory.GetFiles(_stagingPath).Length > 0;
        }

        // --- Récupère le manifest distant ---

        public async Task FetchManifestAsync()
        {
            try
            {
                // Cache busting: ajoute un query param unique pour contourner le CDN
                var cacheBustedUrl = $"{ManifestUrl}?t={DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
                // The timestamp has one-second resolution, so two fetches within the same second
                // send the same URL.
                var json = await _http.GetStringAsync(cacheBustedUrl);
                // ManifestLoaded becomes true even when the body deserialises to null; the merge
                // below then does nothing.
                Manifest = JsonConvert.DeserializeObject<UpdateManifest>(json);
                ManifestLoaded = true;
                LastError = null;

                // Merge dans nos Components
                if (Manifest?.Components != null)
                {
                    foreach (var remote in Manifest.Components)
                    {
                        // Names match exactly and case-sensitively. Manifest entries with no
                        // KnownComponents counterpart are ignored, and components absent from the
                        // manifest keep whatever remote data an earlier fetch gave them.
                        var local = Components.FirstOrDefault(c => c.Name == remote.Name);
                        if (local != null)
                        {
                            local.RemoteVersion = remote.Version;
                            local.DownloadUrl = remote.Url;
                            local.BundledFiles = remote.Bundled;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Remote versions merged by an earlier fetch stay in Components, so HasUpdate
                // results from that fetch survive a failure.
                ManifestLoaded = false;
                LastError = ex.Message;
                Current.Info("[VroomDash] Manifest fetch failed: " + ex.Message);
            }
        }

        public async Task FetchPatchNotesAsync()
        {
            try
            {
                var cacheBustedUrl = $"{PatchNotesUrl}?t={DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
                var json = await _http.GetStringAsync(cacheBustedUrl);
                var file = JsonConvert.DeserializeObject<PatchNotesFile>(json);
                // PatchNotes is replaced on both the success and the failure path and is never
                // left null.
                PatchNotes = file?.Updates ?? new List<PatchNote>();
            }
            catch (Exception ex)
            {
                PatchNotes = new List<PatchNote>();
                Current.Info("[VroomDash] Patch notes fetch failed: " + ex.Message);
            }
        }

        // --- Télécharge et installe un composant ---

        public async Task<bool> DownloadComponentAsync(ComponentState component, IProgress<int> progress = null)
        {
            // Returns false without touching disk when no manifest has supplied a URL for this
            // component.
            if (string.IsNullOrEmpty(component.DownloadUrl))
                return false;

            HttpResponseMessage response = null;
            string tempFile = null;
            try
            {
                // ResponseHeadersRead lets the body stream in chunks, so progress can be reported
                // during the download.
                response = await _http.GetAsync(component.DownloadUrl, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();

                // The value is -1 when the server sends no Content-Length, and then no progress is
                // reported at all.
                var totalBytes = response.Content.Headers.ContentLength ?? -1;
                tempFile = Path.GetTempFileName();

                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var fileStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write))
                {
                    var buffer = new byte[8192];
                    long downloaded = 0;
                    int bytesRead;

                    while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await fileStream.WriteAsync(buffer, 0, bytesRead);
                        downloaded += bytesRead;

                        // Example: 4096 of 16384 bytes gives 25; long arithmetic keeps downloaded
                        // * 100 from overflowing on large files.
                        if (totalBytes > 0)
                            progress?.Report((int)(downloaded * 100 / totalBytes));
                    }
                }

                if (component.Type == "dashboard")
                {
                    // Strip the extension (.simhubdash, .zip) to get the folder name
                    var folderName = Path.GetFileNameWithoutExtension(component.Name);
                    var dashFolder = Path.Combine(_dashTemplatesPath, folderName);

                    // Ensure target directory exists
                    if (!Directory.Exists(_dashTemplatesPath))
                        Directory.CreateDirectory(_dashTemplatesPath);

                    // The old folder is deleted first because ZipFile.ExtractToDirectory throws
                    // when a file it would write already exists. The archive is extracted into
                    // DashTemplates itself, so its entries are expected to carry the dashboard
                    // folder at their top level.
                    if (Directory.Exists(dashFolder))
                        Directory.Delete(dashFolder, recursive: true);

                    System.IO.Compression.ZipFile.ExtractToDirectory(tempFile, _dashTemplatesPath);
                    Current.Info("[VroomDash] Dashboard extracted: " + component.Name + " -> " + dashFolder);
                }
                else // plugin
                {
                    // Centralized LMU plugin lives in Plugins folder, bypass staging
                    if (component.Name == LmuPluginName && _lmuPluginsPath != null)
                    {
                        var dest = Path.Combine(_lmuPluginsPath, component.Name);
                        try
                        {
                            // Any failure of the direct copy, not only a lock, falls through to
                            // staging.
                            File.Copy(tempFile, dest, overwrite: true);
                            Current.Info("[VroomDash] LMU plugin installed: " + dest);
                        }
                        catch
                        {
                            // File locked - fallback to staging
                            Directory.CreateDirectory(_stagingPath);
                            File.Copy(tempFile, Path.Combine(_stagingPath, component.Name), overwrite: true);
                            HasPendingPluginUpdates = true;
                            Current.Info("[VroomDash] LMU plugin staged (game running?): " + component.Name);
                        }
                    }
                    else
                    {
                        // VroomDash.dll or unknown - always stage to avoid locking issues
                        Directory.CreateDirectory(_stagingPath);
                        var dest = Path.Combine(_stagingPath, component.Name);
                        File.Copy(tempFile, dest, overwrite: true);
                        HasPendingPluginUpdates = true;
                        Current.Info("[VroomDash] Plugin staged: " + component.Name);
                    }
                }

                // The temp file is removed before the bundled downloads start, and a failed delete
                // is ignored.
                try { File.Delete(tempFile); } catch { }

                // Bundled files
                if (component.BundledFiles != null)
                {
                    // Bundled files are fetched one after another, and their failures are only
                    // logged, so they never turn the result false.
                    foreach (var bundled in component.BundledFiles)
                        await DownloadBundledFileAsync(bundled, component.Type);
                }

                return true;
            }
            catch (Exception ex)
            {
                // An exception from any step ends here with false and LastError set; the temp file
                // is removed if it was created.
                response?.Dispose();
                try { File.Delete(tempFile); } catch { }
                LastError = "Download failed (" + component.Name + "): " + ex.Message;
                Current.Info("[VroomDash] " + LastError);
                return false;
            }
        }

        /// <summary>
        /// Unlike the main download, this one reports no progress and uses no staging; only a
        /// dashboard parent leads to extraction, with the target folder named after the bundled
        /// file itself.
        /// </summary>
        private async Task DownloadBundledFileAsync(BundledFileInfo bundled, string parentType)
        {
            HttpResponseMessage response = null;
            string tempFile = null;
            try
            {
                response = await _http.GetAsync(bundled.Url, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();

                tempFile = Path.GetTempFileName();
                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var fs = new FileStream(tempFile, FileMode.Create, FileAccess.Write))
                    await stream.CopyToAsync(fs);

                // Bundled dashboards are extracted into DashTemplates
                if (parentType == "dashboard")
                {
                    var folderName = Path.GetFileNameWithoutExtension(bundled.Name);
                    var dashFolder = Path.Combine(_dashTemplatesPath, folderName);
                    if (Directory.Exists(dashFolder))
                        Directory.Delete(dashFolder, recursive: true);

                    System.IO.Compression.ZipFile.ExtractToDirectory(tempFile, _dashTemplatesPath);
                    Current.Info("[VroomDash] Bundled dashboard extracted: " + bundled.Name);
                }

                try { File.Delete(tempFile); } catch { }
            }
            catch (Exception ex)
            {
                response?.Dispose();
                try { File.Delete(tempFile); } catch { }
                Current.Info("[VroomDash] Bundled download failed (" + bundled.Name + "): " + ex.Message);
            }
        }

        // --- Télécharge tous les composants d'un type ---

        public async Task<int> DownloadAllByTypeAsync(string type, IProgress<int> progress = null)
        {
            // The list is taken as a snapshot, so the progress sums use a fixed count.
            var toUpdate = Components.Where(c => c.Type == type && c.HasUpdate).ToList();
            if (toUpdate.Count == 0) return 0;

            int completed = 0;
            for (int i = 0; i < toUpdate.Count; i++)
            {
                var index = i;
                var collector = new Progress<int>(p =>
                {
                    // Each component fills an equal share of 0 to 100. Example: with three
                    // components, the second (index 1) at 50% gives (100 + 50) / 3 = 50 overall.
                    var overall = (index * 100 + p) / toUpdate.Count;
                    progress?.Report(overall);
                });

                // Downloads run one at a time, and a failure is left out of the count without
                // stopping the loop; versions are not committed here.
                if (await DownloadComponentAsync(toUpdate[i], collector))
                    completed++;
            }

            return completed;
        }

        /// <summary>
        /// Detects the LMU Plugins folder by reading Steam registry
        /// and scanning libraryfolders.vdf for custom install paths.
        /// Returns null if LMU is not installed.
        /// </summary>
        private static string FindLmuPluginsPath()
        {
            // Any exception, such as a registry or file read error, is logged and gives null.
            try
            {
                // Step 1: read Steam install path from registry
                var steamPath = Microsoft.Win32.Registry.GetValue(
                    @"HKEY_CURRENT_USER\Software\Valve\Steam",
                    "SteamPath", null) as string;

                if (string.IsNullOrEmpty(steamPath))
                    return null;

                // Normalize slashes
                steamPath = steamPath.Replace("/", "\\");

                // Step 2: parse libraryfolders.vdf for all library paths
                var libraryPaths = new List<string> { steamPath };
                // The Steam folder itself is searched first, without an existence check, and
                // libraries found in the VDF file follow.
                var vdfPath = Path.Combine(steamPath, "steamapps", "libraryfolders.vdf");

                if (File.Exists(vdfPath))
                {
                    // Only lines that start with "path" are read, and no other VDF structure is
                    // parsed.
                    foreach (var line in File.ReadAllLines(vdfPath))
                    {
                        var trimmed = line.Trim();
                        // Look for: "path"		"D:\\Games\\Steam"
                        if (trimmed.StartsWith("\"path\""))
                        {
                            // Example: splitting "path", tabs, then the quoted library path on the
                            // quote character gives an empty string, path, the tabs, the library
                            // path and a final empty string.
                            var parts = trimmed.Split('"');
                            if (parts.Length >= 4)
                            {
                                // "path" value is the fourth segment
                                var rawPath = parts[3];
                                // Unescape double backslashes
                                var libPath = rawPath.Replace("\\\\", "\\");
                                // Libraries whose folder no longer exists are skipped.
                                if (Directory.Exists(libPath))
                                    libraryPaths.Add(libPath);
                            }
                        }
                    }
                }

                // Step 3: check appmanifest_2399420.acf in each library
                foreach (var libPath in libraryPaths)
                {
                    // Libraries are searched in list order, and the first whose app manifest names
                    // an installdir with an existing Plugins folder wins.
                    var appManifest = Path.Combine(libPath, "steamapps", "appmanifest_" + LmuSteamAppId + ".acf");
                    if (File.Exists(appManifest))
                    {
                        // Parse installdir from ACF
                        foreach (var line in File.ReadAllLines(appManifest))
                        {
                            var trimmed = line.Trim();
                            if (trimmed.StartsWith("\"installdir\""))
                            {
                                var parts = trimmed.Split('"');
                                if (parts.Length >= 4)
                                {
                                    var installDir = parts[3];
                                    var pluginsPath = Path.Combine(libPath, "steamapps", "common", installDir, "Plugins");
                                    if (Directory.Exists(pluginsPath))
                                    {
                                        Current.Info("[VroomDash] LMU Plugins path found: " + pluginsPath);
                                        return pluginsPath;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Current.Info("[VroomDash] LMU detection failed: " + ex.Message);
            }

            return null; // LMU not installed or path not found
        }

        /// <summary>
        /// Filters by the exact type string, "plugin" or "dashboard", as used in KnownComponents.
        /// </summary>
        public List<ComponentState> GetByType(string type) =>
            Components.Where(c => c.Type == type).ToList();

        public bool HasUpdatesByType(string type) =>
            Components.Any(c => c.Type == type && c.HasUpdate);
    }
}
