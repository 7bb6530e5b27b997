// Stand-in for the host's plug-in API: the interfaces and attributes the plug-ins implement
// and carry, written from the plug-ins' own calls. The real host program is not rebuilt here.
using System;
using System.Windows.Media;

namespace SimHub.Plugins
{
    public interface IPlugin
    {
        PluginManager PluginManager { get; set; }

        void Init(PluginManager pluginManager);

        void End(PluginManager pluginManager);
    }

    public interface IDataPlugin : IPlugin
    {
        void DataUpdate(PluginManager pluginManager, ref GameReaderCommon.GameData data);
    }

    public interface IWPFSettings : IPlugin
    {
        System.Windows.Controls.Control GetWPFSettingsControl(PluginManager pluginManager);
    }

    public interface IWPFSettingsV2 : IWPFSettings
    {
        ImageSource PictureIcon { get; }

        string LeftMenuTitle { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginDescriptionAttribute : Attribute
    {
        public PluginDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAuthorAttribute : Attribute
    {
        public PluginAuthorAttribute(string author)
        {
            Author = author;
        }

        public string Author { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginNameAttribute : Attribute
    {
        public PluginNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
