/*
 * Works in one of two modes at a time. InitializeLocal listens to the window's PreviewKeyDown.
 * InitializeGlobal hooks the window's message loop and registers each distinct shortcut as a
 * system hot key under ids 1, 2, 3 and so on. Both call Deinitialize first, which removes the key
 * handler, unregisters every hot key and drops the sources, so switching modes never leaves the
 * other mode active. Either way a key press goes to Process, which fires every source whose
 * shortcut equals the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using BraleLin.ShortCuts.Interfaces;
using TitlePluginsInterfaces;

namespace BraleLin.ShortCuts.Implementations
{
    /// <summary>
    /// Fires the sources whose shortcut is pressed: locally through the window's key presses, or
    /// globally through system-wide hot keys registered on the window's handle.
    /// </summary>
    internal class ShortCutManager
    {
        private const int WM_HOTKEY = 0x0312;
        /// <summary>
        /// Added to every hot key's modifiers so that holding a key sends one WM_HOTKEY, matching
        /// the local path, which skips repeats.
        /// </summary>
        private const uint MOD_NOREPEAT = 0x4000;

        private readonly Window _window;
        private List<IShortCutSource> _sources = new List<IShortCutSource>();
        /// <summary>
        /// Maps hot key ids to shortcuts, holding only the keys Windows accepted. WndProc looks
        /// pressed ids up here.
        /// </summary>
        private readonly Dictionary<int, ShortCutKey> _hotKeys = new Dictionary<int, ShortCutKey>();
        private HwndSource _hwndSource;
        /// <summary>
        /// Tells Deinitialize whether the key handler is attached, so it is removed only once.
        /// </summary>
        private bool _local;

        public ShortCutManager(Window window)
        {
            _window = window ?? throw new ArgumentNullException(nameof(window));
        }

        public void InitializeLocal(IEnumerable<IShortCutSource> sources)
        {
            Deinitialize();
            _sources = sources.ToList();
            _window.PreviewKeyDown += Window_PreviewKeyDown;
            _local = true;
        }

        public void InitializeGlobal(IEnumerable<IShortCutSource> sources)
        {
            Deinitialize();
            _sources = sources.ToList();
            // EnsureHandle creates the window's handle if it does not exist yet, so hot keys can
            // be registered before the window is shown.
            _hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(_window).EnsureHandle());
            _hwndSource.AddHook(WndProc);
            foreach (var key in _sources.Select(s => s.ShortCut).Where(k => k != null && k.Key != Key.None).Distinct())
            {
                // Ids come from the count of registered keys, so a refused key's id goes to the
                // next key. With keys A, B and C and B refused, A gets 1 and C gets 2.
                int id = _hotKeys.Count + 1;
                // A key another program holds cannot be registered; it stays local to that program.
                if (RegisterHotKey(_hwndSource.Handle, id, (uint)key.Modifier | MOD_NOREPEAT, (uint)KeyInterop.VirtualKeyFromKey(key.Key)))
                {
                    _hotKeys.Add(id, key);
                }
            }
        }

        public void Deinitialize()
        {
            if (_local)
            {
                _window.PreviewKeyDown -= Window_PreviewKeyDown;
                _local = false;
            }
            if (_hwndSource != null)
            {
                foreach (int id in _hotKeys.Keys)
                {
                    UnregisterHotKey(_hwndSource.Handle, id);
                }
                _hotKeys.Clear();
                _hwndSource.RemoveHook(WndProc);
                _hwndSource = null;
            }
            _sources = new List<IShortCutSource>();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Repeats are skipped, so holding a key fires once.
            if (!e.IsRepeat)
            {
                // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so Alt
                // combinations match too. The key is marked handled only when some source took it.
                e.Handled = Process(new ShortCutKey(e.Key == Key.System ? e.SystemKey : e.Key, Keyboard.Modifiers));
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // wParam carries the id given to RegisterHotKey; ids not in the table are ignored.
            if (msg == WM_HOTKEY && _hotKeys.TryGetValue(wParam.ToInt32(), out var key))
            {
                handled = Process(key);
            }
            return IntPtr.Zero;
        }

        private bool Process(ShortCutKey key)
        {
            // Every source with an equal shortcut fires, in list order.
            var sources = _sources.Where(s => s.ShortCut == key).ToList();
            sources.ForEach(s => s.ProcessShortCut());
            return sources.Count > 0;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
