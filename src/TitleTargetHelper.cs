/*
 * Creates the three COM target managers by class ID once per process. One of them, chosen by the
 * board type in the options, is then used to find a named output target and connect a title target
 * object to it. CheckDeviceSecurity reports whether that target is licensed and turns any failure
 * into false. ConnectTitleTarget turns failures into InvalidOperationException with a resource
 * message. Instance is created lazily, but all manager state is static.
 */
using System;
using System.Runtime.InteropServices;

namespace BraleLin
{
    internal class TitleTargetHelper
    {
        /// <summary>
        /// Set even when some managers could not be created, so a failed creation is not retried.
        /// </summary>
        private static bool _bInitialized = false;
        private static SLTitleHelperLib.ISLTitleServerTargetMgrExt _fdExtTitleTargetMgr = null;
        private static SLTitleHelperLib.ISLTitleServerTargetMgrExt _vpTitleTargetMgr = null;
        private static SLTitleHelperLib.ISLTitleServerTargetMgrExt _dvmTitleTargetMgr = null;
        private static TitleTargetHelper _instance = null;
        public static SLTitleHelperLib.ISLTitleServerTargetMgrExt FdExtTitleTargetMgr => _fdExtTitleTargetMgr;
        public static SLTitleHelperLib.ISLTitleServerTargetMgrExt VpTitleTargetMgr => _vpTitleTargetMgr;
        public static SLTitleHelperLib.ISLTitleServerTargetMgrExt DvmTitleTargetMgr => _dvmTitleTargetMgr;

        public static TitleTargetHelper Instance
        {
            get
            {
                return _instance ?? (_instance = new TitleTargetHelper());
            }
        }

        private TitleTargetHelper()
        {
        }

        /// <summary>
        /// Each creation has its own try block, so a failing COM class leaves only that manager
        /// null. Callers check for null before using a manager.
        /// </summary>
        public void InitializeTitleTargets()
        {
            if (_bInitialized)
            {
                return;
            }

            try
            {
                if (_dvmTitleTargetMgr == null)
                {
                    _dvmTitleTargetMgr = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("CA5260BE-10C2-438A-B5A5-94237C058317"))) as SLTitleHelperLib.ISLTitleServerTargetMgrExt;
                }
            }
            catch { }

            try
            {
                if (_vpTitleTargetMgr == null)
                {
                    _vpTitleTargetMgr = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("73DA552F-4946-4670-8484-958F97A223F2"))) as SLTitleHelperLib.ISLTitleServerTargetMgrExt;
                }
            }
            catch { }


            try
            {
                if (_fdExtTitleTargetMgr == null)
                {
                    _fdExtTitleTargetMgr = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("BAFE501E-4874-4EF9-8EF3-22D8F397DC82"))) as SLTitleHelperLib.ISLTitleServerTargetMgrExt;
                }
            }
            catch { }

            _bInitialized = true;
        }

        /// <summary>
        /// The board type named by Options.VideoprocessorName passes without any check. Otherwise
        /// the result is false for an empty target name, a missing manager, an unknown target, a
        /// zero licence result or any exception.
        /// </summary>
        public bool CheckDeviceSecurity(Options options)
        {
            InitializeTitleTargets();
            //do not check viedeoprocessor
            if (string.Compare(options.BoardType, Options.VideoprocessorName) == 0)
            {
                return true;
            }

            try
            {
                if (string.IsNullOrEmpty(options.TitleTargetName))
                {
                    return false;
                }

                SLTitleHelperLib.SLTitleTarget titleTarget;
                titleTarget = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("B0AA144D-1318-4227-8520-7A49A69AE082"))) as SLTitleHelperLib.SLTitleTarget;

                SLTitleHelperLib.ISLTitleServerTargetMgrExt pTitleTargetMgr = null;
                // Every board type other than FDExtName uses _dvmTitleTargetMgr here.
                // _vpTitleTargetMgr is never needed because the video-processor board returned
                // earlier.
                if (string.Compare(options.BoardType, Options.FDExtName) == 0)
                {
                    pTitleTargetMgr = _fdExtTitleTargetMgr;
                }
                else
                {
                    pTitleTargetMgr = _dvmTitleTargetMgr;
                }
                if (pTitleTargetMgr == null)
                {
                    return false;
                }

                // The name is resolved to an index and then the index to a target. An unknown name
                // ends either in the null check below or in the catch.
                pTitleTargetMgr.get_TargetIndexByName(0, options.TitleTargetName, out int nIndex);
                object pDispTarget = null;
                pTitleTargetMgr.get_TargetByIndex(nIndex, out pDispTarget);

                if (pDispTarget == null)
                {
                    return false;
                }
                titleTarget.ConnectPearTarget(pDispTarget);
                SLTitleHelperLib.CTargetParams pTargetParams;
                pTargetParams = titleTarget.GetTargetParams();

                // The licence check needs the title target to implement ISLTitleSecurity; the
                // catch turns the InvalidCastException into false.
                ISLTitleSecurity pTitleSecrue = titleTarget as ISLTitleSecurity;
                if (pTitleSecrue == null)
                {
                    throw new InvalidCastException();
                }
                int nSofewareLicensed;
                // A target whose m_DX exceeds 720 is checked against one software ID and any other
                // against a second; a nonzero result means licensed.
                if (pTargetParams.m_DX > 720)
                {
                    pTitleSecrue.CheckSoftwareID(0x3036, out nSofewareLicensed);
                }
                else
                {
                    pTitleSecrue.CheckSoftwareID(0x3006, out nSofewareLicensed);
                }
                if (nSofewareLicensed == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the arguments and the target name before any COM work. It then picks the manager
        /// for the board type, including the video-processor one, and connects titleTarget to the
        /// named target. Every failure in the lookup, including the not-found exception thrown
        /// inside it, is rethrown with the same not-found message.
        /// </summary>
        public void ConnectTitleTarget(SLTitleHelperLib.SLTitleTarget titleTarget, Options options)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            if (titleTarget == null)
            {
                throw new ArgumentNullException("titleTarget");
            }

            if (string.IsNullOrEmpty(options.TitleTargetName))
            {
                throw new InvalidOperationException(StringResources.Error_NoTitleTarget);
            }
            InitializeTitleTargets();

            SLTitleHelperLib.ISLTitleServerTargetMgrExt pTitleTargetMgr = null;
            if (string.Compare(options.BoardType, Options.FDExtName) == 0)
            {
                pTitleTargetMgr = _fdExtTitleTargetMgr;
            }
            else if (string.Compare(options.BoardType, Options.VideoprocessorName) == 0)
            {
                pTitleTargetMgr = _vpTitleTargetMgr;
            }
            else
            {
                pTitleTargetMgr = _dvmTitleTargetMgr;
            }
            if (pTitleTargetMgr == null)
            {
                throw new InvalidOperationException(StringResources.Error_NoTitleTargetMgr);
            }
            try
            {
                pTitleTargetMgr.get_TargetIndexByName(0, options.TitleTargetName, out int nIndex);
                object pDispTarget;
                pTitleTargetMgr.get_TargetByIndex(nIndex, out pDispTarget);

                if (pDispTarget == null)
                {
                    throw new InvalidOperationException(String.Format(StringResources.Error_NoTitleTargetName, options.TitleTargetName));
                }

                titleTarget.ConnectPearTarget(pDispTarget);
            }
            catch
            {
                throw new InvalidOperationException(String.Format(StringResources.Error_NoTitleTargetName, options.TitleTargetName));
            }
        }
    }
}
