/*
 * Keeps the working-mode GPI watch running. Initialize drops any earlier watch, keeps the sources
 * that name a GPI input, opens the GPI manager and starts a background thread. That thread works
 * on one descriptor per distinct input name, each read once for its starting counters. Every 100
 * ms the thread reads each input, and when an input's up or down count has changed it queues the
 * sources with that input name onto the window's dispatcher. Deinitialize signals the stop event,
 * waits for the thread and clears the sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using BraleLin.GPIEvents.Interfaces;
using SLGPISERVERDLib;

namespace BraleLin.GPIEvents.Implementations
{
    /// <summary>
    /// In working mode, polls the GPI inputs the sources are assigned to on a background thread and
    /// fires the sources of an input whose counters change, on the UI thread.
    /// </summary>
    internal class GPIEventManager
    {
        private static readonly int s_pollInterval = 100; // in ms

        private readonly Window _window;
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        private Thread _gpiThread;
        private List<IGPIEventSource> _sources = new List<IGPIEventSource>();

        public GPIEventManager(Window window)
        {
            _window = window ?? throw new ArgumentNullException(nameof(window));
        }

        /// <returns>Why the GPI server the sources need can't be reached, or null.</returns>
        public string Initialize(IEnumerable<IGPIEventSource> sources)
        {
            Deinitialize();
            _sources = sources.Where(s => !string.IsNullOrEmpty(s.GPIEventName)).ToList();
            string error = null;
            // With no sources the manager is not opened, so gpiMgr is null, error stays null,
            // Initialize returns null and no thread starts.
            var gpiMgr = _sources.Count > 0 ? GPIEventHandler.CreateGPIManager(out error) : null;
            if (gpiMgr == null)
            {
                return error;
            }

            // Names are compared ignoring case, so sources naming 'In1' and 'IN1' share one input
            // and both fire.
            var inputs = CreateInputs(gpiMgr, _sources.Select(s => s.GPIEventName).Distinct(StringComparer.OrdinalIgnoreCase));
            // Reset after Deinitialize has set it; otherwise the new thread's first WaitOne would
            // return true and the loop would end at once.
            _stopEvent.Reset();
            _gpiThread = new Thread(() => Poll(inputs)) { Name = "GPIThread", IsBackground = true };
            _gpiThread.Start();
            return null;
        }

        public void Deinitialize()
        {
            // Join blocks until the poll loop sees the event, which takes up to one poll interval
            // plus one pass over the inputs.
            _stopEvent.Set();
            _gpiThread?.Join();
            _gpiThread = null;
            _sources = new List<IGPIEventSource>();
        }

        private static List<InputGPIDesc> CreateInputs(SLGPIMgr gpiMgr, IEnumerable<string> gpiNames)
        {
            var inputs = new List<InputGPIDesc>();
            foreach (string gpiName in gpiNames)
            {
                try
                {
                    // An input that can't be created, or is not an input GPI, is left out, so its
                    // sources never fire.
                    gpiMgr.CreateGPIByName(gpiName, out object gpi);
                    if (gpi is ISLInputGPI inputGPI)
                    {
                        var desc = new InputGPIDesc { InputGPI = inputGPI, GpiName = gpiName };
                        // Starting counters are read here, so counts made before Initialize fire
                        // nothing.
                        inputGPI.GetStats(out desc.CountUp, out desc.CountDown, out desc.StateUp);
                        inputs.Add(desc);
                    }
                }
                catch
                {
                }
            }
            return inputs;
        }

        private void Poll(List<InputGPIDesc> inputs)
        {
            // Read once, so the thread keeps working on the list it started with. Initialize and
            // Deinitialize give _sources a new list rather than changing the old one.
            var sources = _sources;
            while (!_stopEvent.WaitOne(s_pollInterval))
            {
                foreach (var desc in inputs)
                {
                    try
                    {
                        // Only changed counts fire. With a stored up count of 3 and down count of
                        // 2, reading 4 and 2 updates the desc and fires once, however many edges
                        // happened in those 100 ms. A read that throws skips the input for this
                        // pass.
                        desc.InputGPI.GetStats(out int countUp, out int countDown, out desc.StateUp);
                        if (countUp == desc.CountUp && countDown == desc.CountDown)
                        {
                            continue;
                        }
                        desc.CountUp = countUp;
                        desc.CountDown = countDown;
                    }
                    catch
                    {
                        continue;
                    }

                    var fired = sources.Where(s => string.Equals(s.GPIEventName, desc.GpiName, StringComparison.OrdinalIgnoreCase)).ToList();
                    // BeginInvoke returns at once, so the thread keeps polling while the UI thread
                    // runs the sources.
                    _window.Dispatcher.BeginInvoke(new Action(() => fired.ForEach(s => s.ProcessGPIEvent())));
                }
            }
        }
    }
}
