/*
 * Talks to title output boards through COM: one target manager object per board type is created on
 * first use, then used to list connected targets by name, connect a caller's title target object
 * to one of them, and run a software ID check on a board. The lookup methods call
 * InitializeTitleTargets first, which creates the managers once and leaves any that fail as null.
 * A null manager makes listing return nothing, checking return false and connecting throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace BraleLin.Models
{
    internal class SLBoardsManager
    {
        public enum enumBoardType { None = 0, FDExt = 1, Videoprocessor = 2, DVM6 = 3 };
        /// <summary>
        /// Set after the first initialization attempt, even if every manager failed, so creation is
        /// never retried.
        /// </summary>
        private bool _bInitialized = false;
      
        private SLTitleHelperLib.ISLTitleServerTargetMgrExt _fdExtTitleTargetMgr = null;
        private SLTitleHelperLib.ISLTitleServerTargetMgrExt _vpTitleTargetMgr = null;
        private SLTitleHelperLib.ISLTitleServerTargetMgrExt _dvmTitleTargetMgr = null;

        public SLTitleHelperLib.ISLTitleServerTargetMgrExt FdExtTitleTargetMgr => _fdExtTitleTargetMgr;

        public SLTitleHelperLib.ISLTitleServerTargetMgrExt VpTitleTargetMgr => _vpTitleTargetMgr;

        public SLTitleHelperLib.ISLTitleServerTargetMgrExt DvmTitleTargetMgr => _dvmTitleTargetMgr;

        public void InitializeTitleTargets()
        {
            if (_bInitialized == true)
            {
                return;
            }

            // Each manager is created in its own try block, so a board type whose COM class cannot
            // be created leaves only its field null.
            try
            {
                _dvmTitleTargetMgr = _dvmTitleTargetMgr ??
                    Activator.CreateInstance(Type.GetTypeFromCLSID(Guid.Parse("CA5260BE-10C2-438A-B5A5-94237C058317")))
                                 as SLTitleHelperLib.ISLTitleServerTargetMgrExt;
            }
            catch
            {
            }

            try
            {
                _vpTitleTargetMgr = _vpTitleTargetMgr ??
                    Activator.CreateInstance(Type.GetTypeFromCLSID(Guid.Parse("73DA552F-4946-4670-8484-958F97A223F2")))
                                 as SLTitleHelperLib.ISLTitleServerTargetMgrExt;
            }
            catch
            {
            }

            try
            {
                _fdExtTitleTargetMgr = _fdExtTitleTargetMgr ??
                    Activator.CreateInstance(Type.GetTypeFromCLSID(Guid.Parse("BAFE501E-4874-4EF9-8EF3-22D8F397DC82")))
                                 as SLTitleHelperLib.ISLTitleServerTargetMgrExt;
            }
            catch
            {
            }
            _bInitialized = true;
        }

        /// <summary>
        /// Returns true for the video processor board without any check, and false for an empty
        /// name, a missing manager or target, a zero result from the software check, or any
        /// exception.
        /// </summary>
        public bool CheckDeviceSecurity(enumBoardType boardType, string titleTargetName)
        {
            if (boardType == enumBoardType.Videoprocessor)
            {
                return true;
            }

            if (string.IsNullOrEmpty(titleTargetName))
            {
                return false;
            }

            InitializeTitleTargets();

            try
            {
                var slDevice = Activator.CreateInstance(
                    Type.GetTypeFromCLSID(Guid.Parse("B0AA144D-1318-4227-8520-7A49A69AE082")))
                    as SLTitleHelperLib.SLTitleTarget;

                var boardMgr = GetTitleTargetMgrByBoardType(boardType);
                if (boardMgr == null)
                {
                    return false;
                }

                // Looks up the target index by name, then fetches the object at that index; a null
                // target means no connection is possible.
                boardMgr.get_TargetIndexByName(0, titleTargetName, out int nIndex);
                boardMgr.get_TargetByIndex(nIndex, out object target);
                if (target == null)
                {
                    return false;
                }

                // A fresh SLTitleTarget is connected to the found target before its parameters are
                // read.
                slDevice.ConnectPearTarget(target);
                SLTitleHelperLib.CTargetParams cTargetParams = slDevice.GetTargetParams();

                var titleSecurity = slDevice as ISLTitleSecurity;
                if (titleSecurity == null)
                {
                    // This exception is caught by the catch below, so the method returns false
                    // rather than throwing.
                    throw new InvalidCastException("Unable to get ISLTitleSecurity interface"); 
                }

                int pbIsSoftStarted;
                // The software ID passed depends on whether the target's m_DX is above 720; a
                // value of exactly 720 takes the second branch.
                if (cTargetParams.m_DX > 720)
                {
                    titleSecurity.CheckSoftwareID(12342u, out pbIsSoftStarted);
                }
                else
                {
                    titleSecurity.CheckSoftwareID(12294u, out pbIsSoftStarted);
                }
                if (pbIsSoftStarted == 0)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Argument and manager errors are thrown before the try block and reach the caller
        /// unchanged; any failure inside it, including the null-target case, is rethrown as an
        /// InvalidOperationException naming the target, without the original exception.
        /// </summary>
        public void ConnectTitleTarget(SLTitleHelperLib.SLTitleTarget titleTarget,
            enumBoardType boardType, string titleTargetName)
        {
            if(titleTarget == null)
            {
                throw new ArgumentNullException("titleTarget");
            }

            if(string.IsNullOrEmpty(titleTargetName))
            {
                throw new InvalidOperationException("Title target name is empty");
            }

            InitializeTitleTargets();
            var boardMgr = GetTitleTargetMgrByBoardType(boardType);
            if (boardMgr == null)
            {
                throw new InvalidOperationException("There is no server title target manager to connect.");
            }

            try
            {
                boardMgr.get_TargetIndexByName(0, titleTargetName, out int nIndex);
                boardMgr.get_TargetByIndex(nIndex, out object target);
                if (target == null)
                {
                    throw new InvalidOperationException(string.Format("Unable to connect to title target '{0}'", titleTargetName));
                }

                titleTarget.ConnectPearTarget(target);
            }
            catch
            {
                throw new InvalidOperationException(string.Format("Unable to connect to title target '{0}'", titleTargetName));
            }
        }

        /// <summary>
        /// Returns board types in the fixed order video processor, FDExt, DVM6, including a type
        /// only when it has at least one connected target; each check queries COM again.
        /// </summary>
        public IEnumerable<enumBoardType> GetAvailableBoardTypes()
        {
            var res = new List<enumBoardType>();
            if(GetAvailableTitleTargetNames(enumBoardType.Videoprocessor).Count() > 0)
            {
                res.Add(enumBoardType.Videoprocessor);
            }

            if (GetAvailableTitleTargetNames(enumBoardType.FDExt).Count() > 0)
            {
                res.Add(enumBoardType.FDExt);
            }

            if (GetAvailableTitleTargetNames(enumBoardType.DVM6).Count() > 0)
            {
                res.Add(enumBoardType.DVM6);
            }

            return res;
        }

        /// <summary>
        /// Lists only targets whose connected flag is nonzero; an absent manager gives an empty
        /// list, while errors from the COM calls are not caught here.
        /// </summary>
        public IEnumerable<string> GetAvailableTitleTargetNames(enumBoardType boardType)
        {
            var res = new List<string>();
            InitializeTitleTargets();
            var boardMgr = GetTitleTargetMgrByBoardType(boardType);
            if (boardMgr == null)
            {
                return res;
            }

            boardMgr.get_TargetsCount(out int count);
            for (int i = 0; i < count; ++i)
            {
                boardMgr.get_TargetInfoByIndex(i, out string name, out sbyte nIsConnected);
                if (nIsConnected != 0)
                {
                    res.Add(name);
                }
            }

            return res;
        }

        /// <summary>
        /// None and any unknown value fall through to the video processor manager, so they are
        /// treated like that board type.
        /// </summary>
        private SLTitleHelperLib.ISLTitleServerTargetMgrExt GetTitleTargetMgrByBoardType(enumBoardType boardType)
        {
            switch (boardType)
            {
                case enumBoardType.FDExt:
                    return _fdExtTitleTargetMgr;
                case enumBoardType.DVM6:
                    return _dvmTitleTargetMgr;
                case enumBoardType.Videoprocessor:
                default:
                    return _vpTitleTargetMgr;
            }
        }
    }
}
