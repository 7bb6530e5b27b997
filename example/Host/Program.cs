/*
 * The start: does the host's part for the two plug-ins and no more. It creates the plug-in
 * manager and both plug-ins, hands each the manager and calls Init, then reads standard input
 * line by line:
 *   {...}            one game frame as JSON, handed to each plug-in's DataUpdate; its OldData is
 *                    the NewData of the frame before
 *   action NAME      runs the action registered under NAME
 *   wait SECONDS     sleeps, so that the plug-ins' timers tick
 *   props [PREFIX]   prints "name = value" for each property whose name starts with PREFIX
 * Each event prints a line as it fires. At the end of input, End is called on each plug-in.
 * This program's own folder stands for the host's install folder.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins;

namespace Host
{
    public static class Program
    {
        public static int Main()
        {
            var pluginManager = new PluginManager();
            pluginManager.EventTriggered += name => Console.WriteLine("event " + name);

            var plugins = new IDataPlugin[] { new LMU_SessionDataPlugin.LMU_SessionDataPlugin(), new VroomDash.VroomDash() };
            foreach (var plugin in plugins)
            {
                plugin.PluginManager = pluginManager;
                plugin.Init(pluginManager);
            }

            StatusData previous = null;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                string[] words = line.Split(new[] { ' ' }, 2);
                string argument = words.Length > 1 ? words[1].Trim() : "";

                if (line.StartsWith("{"))
                {
                    var data = JsonConvert.DeserializeObject<GameData>(line);
                    data.OldData = previous;
                    previous = data.NewData;
                    foreach (var plugin in plugins)
                        plugin.DataUpdate(pluginManager, ref data);
                }
                else if (words[0] == "action")
                {
                    if (!pluginManager.TriggerAction(argument))
                        Console.Error.WriteLine("No action named " + argument);
                }
                else if (words[0] == "wait")
                {
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(argument, CultureInfo.InvariantCulture)));
                }
                else if (words[0] == "props")
                {
                    foreach (var name in pluginManager.PropertyNames.Where(n => n.StartsWith(argument, StringComparison.Ordinal)))
                        Console.WriteLine(name + " = " + pluginManager.GetPropertyValue(name));
                }
                else if (line.Length > 0)
                {
                    Console.Error.WriteLine("Unknown line: " + line);
                }
            }

            foreach (var plugin in plugins)
                plugin.End(pluginManager);
            return 0;
        }
    }
}
