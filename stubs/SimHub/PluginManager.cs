// Stand-in for the host's plug-in manager: it keeps the properties, actions, events and input
// mappings that the plug-ins register, and gives the host's side a way to read, list and run
// them. The real host program is not rebuilt here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins
{
    public class PluginManager
    {
        // A property is read through its getter: an attached delegate runs at each read, a set
        // value is returned as it was set.
        private readonly ConcurrentDictionary<string, Func<object>> _properties = new ConcurrentDictionary<string, Func<object>>();
        private readonly ConcurrentDictionary<string, Action<PluginManager, string>> _actions = new ConcurrentDictionary<string, Action<PluginManager, string>>();
        private readonly ConcurrentDictionary<string, bool> _events = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, Action<PluginManager, string>[]> _inputMappings = new ConcurrentDictionary<string, Action<PluginManager, string>[]>();

        /// <summary>
        /// Raised with the event's name each time a plug-in triggers a registered event.
        /// </summary>
        public event Action<string> EventTriggered;

        public void SetPropertyValue<T>(string name, T value)
        {
            object boxed = value;
            _properties[name] = () => boxed;
        }

        internal void AttachDelegate(string name, Func<object> getter) => _properties[name] = getter;

        /// <summary>
        /// Gives the property's current value, or null for a name nothing has published.
        /// </summary>
        public object GetPropertyValue(string name) => _properties.TryGetValue(name, out var getter) ? getter() : null;

        public IEnumerable<string> PropertyNames => _properties.Keys.OrderBy(n => n, StringComparer.Ordinal);

        internal void AddAction(string name, Action<PluginManager, string> action) => _actions[name] = action;

        /// <summary>
        /// Runs the action registered under the name; false when there is none.
        /// </summary>
        public bool TriggerAction(string name)
        {
            if (!_actions.TryGetValue(name, out var action)) return false;
            action(this, name);
            return true;
        }

        internal void AddEvent(string name) => _events[name] = true;

        internal void TriggerEvent(string name)
        {
            if (_events.ContainsKey(name))
                EventTriggered?.Invoke(name);
            else
                SimHub.Logging.Current.Warn("Event not registered: " + name);
        }

        internal void AddInputMapping(string name, Action<PluginManager, string> pressed, Action<PluginManager, string> released)
            => _inputMappings[name] = new[] { pressed, released };

        public IEnumerable<string> InputMappingNames => _inputMappings.Keys;
    }
}
