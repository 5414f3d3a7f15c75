using BraleLin.GPIEvents.Interfaces;
using TitlePluginsInterfaces;

namespace BraleLin.GPIEvents.Implementations
{
    /// <summary>
    /// One of a plug-in's own GPI actions: the GPI event that fired is handed to the plug-in.
    /// </summary>
    internal class GPIEventWrapper : IGPIEventSource
    {
        private readonly ITitlePluginWithGPIEvents _plugin;

        public GPIEventWrapper(string name, string gpiEventName, ITitlePluginWithGPIEvents plugin)
        {
            Name = name;
            GPIEventName = gpiEventName;
            _plugin = plugin;
        }

        public string Name { get; }

        public string GPIEventName { get; }

        public void ProcessGPIEvent()
        {
            _plugin.ProcessGPIEvent(GPIEventName);
        }
    }
}
