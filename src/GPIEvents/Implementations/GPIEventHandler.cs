using System;
using System.Collections.Generic;
using SLGPISERVERDLib;

namespace BraleLin.GPIEvents.Implementations
{
    /// <summary>
    /// Reaches the GPI server device, as MainWindow does.
    /// </summary>
    internal static class GPIEventHandler
    {
        private static readonly Guid s_gpiManagerClsid = new Guid("01C24032-4ABD-4750-9507-C248814E6759");

        /// <summary>
        /// The GPI manager, or null, with the reason in error, where the GPI server can't be reached.
        /// </summary>
        public static SLGPIMgr CreateGPIManager(out string error)
        {
            error = null;
            try
            {
                var gpiMgr = (SLGPIMgr)Activator.CreateInstance(Type.GetTypeFromCLSID(s_gpiManagerClsid));
                gpiMgr.Rescan(1);
                return gpiMgr;
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// The names of the GPI inputs the GPI manager reports; empty where there is none.
        /// </summary>
        public static List<string> GPIEventNames()
        {
            var names = new List<string>();
            var gpiMgr = CreateGPIManager(out _);
            if (gpiMgr == null)
            {
                return names;
            }

            try
            {
                gpiMgr.GetCountOfGPIs(out int count);
                for (int i = 0; i < count; i++)
                {
                    gpiMgr.GetGPIInfoByIndex(i, out string name, out CGPITypes type, out int channel);
                    if (!string.IsNullOrEmpty(name))
                    {
                        names.Add(name);
                    }
                }
            }
            catch
            {
            }
            return names;
        }
    }
}
