/*
 * Pins the current thread to chosen CPUs by building a bit mask from CPU indexes and passing it to
 * the Win32 SetThreadAffinityMask. BeginAffinity returns a disposable helper holding the previous
 * mask, and disposing it puts that mask back.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace BraleLin
{
    public static class ProcessorAffinity 
    {
        /// <summary>
        /// A struct, so each copy keeps its own saved mask: disposing one copy restores the mask
        /// but does not clear the other copies' saved value.
        /// </summary>
        public struct ProcessorAffinityHelper : IDisposable
        {
            private UIntPtr lastaffinity;
            internal ProcessorAffinityHelper(UIntPtr lastaffinity)
            {
                this.lastaffinity = lastaffinity;
            }
            public void Dispose()
            {
                // A zero mask means nothing is saved, so a second Dispose does nothing.
                if (lastaffinity != UIntPtr.Zero)
                {
                    Win32Native.SetThreadAffinityMask(Win32Native.GetCurrentThread(), lastaffinity);
                    lastaffinity = UIntPtr.Zero;
                }
            }
        }
        private static class Win32Native
        {
            [DllImport("kernel32.dll")]
            public static extern IntPtr GetCurrentThread();
            [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            [HostProtection(SecurityAction.LinkDemand, SelfAffectingThreading = true)]
            public static extern UIntPtr SetThreadAffinityMask(IntPtr handle, UIntPtr mask);
        }


        /// <summary>
        /// Sets one bit per CPU index; for example, ids 0 and 2 give 1 | 4 = 5. An index below 0 or
        /// at or above ProcessorCount throws.
        /// </summary>
        private static ulong maskfromids(params int[] ids)
        {
            ulong mask = 0;
            foreach (var i in ids)
            {
                if (i < 0 || i >= Environment.ProcessorCount)
                {
                    throw new ArgumentOutOfRangeException("CPUId", i.ToString());
                }
                mask = mask | (((ulong)1) << i);
            }
            return mask;
        }

        public static UIntPtr SetThreadAffinityMask(UIntPtr mask)
        {
 	        UIntPtr oldmask = Win32Native.SetThreadAffinityMask(Win32Native.GetCurrentThread(), mask);
            // The Win32 call returns the previous mask, or zero on failure; SetLastError lets the
            // error code be read here.
            if (oldmask == UIntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return oldmask;
        }

        public static UIntPtr SetThreadAffinity(params int[] CPUIds)
        {
            return SetThreadAffinityMask((UIntPtr)maskfromids(CPUIds));
        }

        public static ProcessorAffinityHelper BeginAffinity(params int[] CPUIds)
        {
            return new ProcessorAffinityHelper(SetThreadAffinityMask((UIntPtr)maskfromids(CPUIds)));
        }

    }

}
