// Plain stand-in for the SL board title helper type library (SLTitleHelperLib). The program
// reaches the real device by COM class id; this class only lets the code build and run where no
// board is installed, and every device call reports that there is none.
using System;

namespace SLTitleHelperLib
{
    public class SLTitleTarget
    {
        public virtual void ConnectPearTarget(object pearTarget)
        {
            throw SLBoardStandIn.NoDevice();
        }

        public virtual CTargetParams GetTargetParams()
        {
            throw SLBoardStandIn.NoDevice();
        }
    }

    internal static class SLBoardStandIn
    {
        public static Exception NoDevice()
        {
            return new NotSupportedException("No SL board is installed.");
        }
    }
}

namespace SLTOOLKITLib
{
    /// <summary>
    /// Plain stand-in for the SL toolkit's resource holder, handed to the board when a region is
    /// created.
    /// </summary>
    public class SLResourceHolder
    {
    }
}

namespace SLGetVHLInfoNS
{
    /// <summary>
    /// Plain stand-in for the SL timing service handed to plug-ins as their timer object.
    /// </summary>
    public class SLGetVHLInfo
    {
        public void InitService()
        {
            throw SLTitleHelperLib.SLBoardStandIn.NoDevice();
        }

        public void ReleaseService()
        {
        }
    }
}
