// Stand-in for the host's plug-in extension methods, called on the plug-in itself: they hand
// the call to the plug-in's PluginManager, and keep common settings as JSON files under the
// host's folder. The real host program is not rebuilt here.
using System;
using System.IO;
using Newtonsoft.Json;

namespace SimHub.Plugins
{
    public static class PluginExtensions
    {
        public static void AttachDelegate<T>(this IPlugin plugin, string name, Func<T> valueProvider)
            => plugin.PluginManager.AttachDelegate(name, () => valueProvider());

        public static void AddAction(this IPlugin plugin, string name, Action<PluginManager, string> action)
            => plugin.PluginManager.AddAction(name, action);

        public static void AddEvent(this IPlugin plugin, string name)
            => plugin.PluginManager.AddEvent(name);

        public static void TriggerEvent(this IPlugin plugin, string name)
            => plugin.PluginManager.TriggerEvent(name);

        public static void AddInputMapping(this IPlugin plugin, string name, Action<PluginManager, string> pressed, Action<PluginManager, string> released)
            => plugin.PluginManager.AddInputMapping(name, pressed, released);

        /// <summary>
        /// Reads the object saved under the key, or the default factory's object when nothing is
        /// saved yet.
        /// </summary>
        public static T ReadCommonSettings<T>(this IPlugin plugin, string key, Func<T> defaultFactory)
        {
            string path = CommonSettingsPath(plugin, key);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : defaultFactory();
        }

        public static void SaveCommonSettings<T>(this IPlugin plugin, string key, T settings)
        {
            string path = CommonSettingsPath(plugin, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }

        /// <summary>
        /// One file per plug-in class and key: PluginsData/Common/&lt;class&gt;.&lt;key&gt;.json in the
        /// host's folder.
        /// </summary>
        private static string CommonSettingsPath(IPlugin plugin, string key)
            => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PluginsData", "Common", plugin.GetType().Name + "." + key + ".json");
    }
}
