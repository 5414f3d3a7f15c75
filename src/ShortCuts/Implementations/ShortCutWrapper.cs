using BraleLin.ShortCuts.Interfaces;
using TitlePluginsInterfaces;

namespace BraleLin.ShortCuts.Implementations
{
    /// <summary>
    /// One of a plug-in's own shortcut actions: the pressed shortcut is handed to the plug-in.
    /// </summary>
    internal class ShortCutWrapper : IShortCutSource
    {
        private readonly ITitlePluginWithShortCut _plugin;

        public ShortCutWrapper(string name, ShortCutKey shortCut, ITitlePluginWithShortCut plugin)
        {
            Name = name;
            ShortCut = shortCut;
            _plugin = plugin;
        }

        public string Name { get; }

        public ShortCutKey ShortCut { get; }

        public void ProcessShortCut()
        {
            _plugin.ProcessShortCut(ShortCut);
        }
    }
}
