using System;

namespace BraleLin.Helpers
{
    internal static class SystemHelper
    {
        /// <summary>
        /// Processors this process may run on, the most a plug-in can be given.
        /// </summary>
        public static int GetProcessorsCount()
        {
            return Environment.ProcessorCount;
        }
    }
}
