/*
 * Turns the main window's shortcuts into global hot keys. RegisterHotKeys gathers the shortcuts
 * stored on buttons and special buttons, asks each button or canvas plug-in that supports
 * shortcuts to add its own, and hands one HotKey per distinct key to a ShortCutManager in global
 * mode. ButtonsDict, SpecButtonsLst and Canvases must be set before that call, since they are read
 * without a null check. A hot key passes only its Key to the window's OnKeyDownInternal, not its
 * modifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraleLin.ShortCuts.Implementations;
using BraleLin.ShortCuts.Interfaces;
using TitlePluginsInterfaces;

namespace BraleLin
{
    /// <summary>
    /// The main window's global shortcuts: every shortcut of its buttons, special buttons and
    /// plug-ins becomes a system-wide hot key that runs the window's own key handling.
    /// </summary>
    internal class KeyboardHandler : IDisposable
    {
        private readonly MainWindow _window;
        private readonly ShortCutManager _shortCutManager;

        public KeyboardHandler(MainWindow window)
        {
            _window = window ?? throw new ArgumentNullException(nameof(window));
            _shortCutManager = new ShortCutManager(window);
        }

        public Dictionary<ButtonInfo, TitlePluginRegion> ButtonsDict { get; set; }

        public List<SpecialButtonDesc> SpecButtonsLst { get; set; }

        public List<CanvasInfo> Canvases { get; set; }

        public void RegisterHotKeys()
        {
            var pluginShortCuts = new List<Tuple<string, ShortCutKey>>();
            foreach (var plugin in ButtonsDict.Keys.Select(b => (object)b.TitlePlugin)
                .Concat(Canvases.Select(c => c.TitlePlugin))
                .OfType<ITitlePluginWithShortCut>())
            {
                // Plug-ins append to the shared list. Only the keys in Item2 are used; the names
                // in Item1 are not.
                plugin.GetSupportedShortCuts(pluginShortCuts);
            }

            // Distinct uses ShortCutKey's own equality, so keys it counts equal are registered
            // once.
            var keys = ButtonsDict.Keys.Select(b => b.ShortCut)
                .Concat(SpecButtonsLst.Select(s => s.ShortCut))
                .Concat(pluginShortCuts.Select(s => s.Item2))
                .Where(k => k != null)
                .Distinct();
            _shortCutManager.InitializeGlobal(keys.Select(k => new HotKey(k, _window)).ToList());
        }

        public void UnregisterHotKeys()
        {
            _shortCutManager.Deinitialize();
        }

        public void Dispose()
        {
            UnregisterHotKeys();
        }

        private class HotKey : IShortCutSource
        {
            private readonly MainWindow _window;

            public HotKey(ShortCutKey shortCut, MainWindow window)
            {
                ShortCut = shortCut;
                _window = window;
            }

            public ShortCutKey ShortCut { get; }

            public void ProcessShortCut()
            {
                _window.OnKeyDownInternal(ShortCut.Key);
            }
        }
    }
}
