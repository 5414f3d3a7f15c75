/*
 * Sets up the COM title target that all region players share and then creates those players.
 * Initialize creates the target by its class ID, connects it to a board through SLBoardsManager,
 * stores the fade timeout and reports the output frame rate. CreateSLRegionPlayer works only
 * between Initialize and Deinitialize, and every player it creates gets the same target and fade
 * timeout.
 */
using BraleLin.Players;
using SLTitleHelperLib;
using System;
using System.Runtime.InteropServices;
using TitlePluginsInterfaces.Interfaces;

namespace BraleLin.Models
{
    /// <summary>
    /// This is an implementation of boards players builder
    /// </summary>
    internal class PlayersBuilder
    {
        /// <summary>
        /// SL boards manager
        /// </summary>
        SLBoardsManager _slBoardsManager;
        /// <summary>
        /// Title target used by players
        /// </summary>
        SLTitleTarget _titleTarget;
        /// <summary>
        /// Fade timeout passed to players
        /// </summary>
        int _fadeTimeout;
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="slBoardsMgr">SL boards manager class instance</param>
        public PlayersBuilder(SLBoardsManager slBoardsMgr)
        {
            if (slBoardsMgr == null)
            {
                throw new ArgumentNullException("slBoardsMgr");
            }
            _slBoardsManager = slBoardsMgr;
        }
        /// <summary>
        /// Initializes players set
        /// </summary>
        /// <param name="boardType">Board type</param>
        /// <param name="titleTargetName">Title target name</param>
        /// <param name="fadeTimeout">Fade timeout</param>
        /// <param name="frameRate">Resulting frame rate</param>
        public void Initialize(SLBoardsManager.enumBoardType boardType, string titleTargetName, int fadeTimeout, out double frameRate)
        {            
            // The target is a COM object created from its class ID; the cast requires the object
            // to implement SLTitleTarget.
            _titleTarget = (SLTitleTarget)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("B0AA144D-1318-4227-8520-7A49A69AE082")));
            _slBoardsManager.ConnectTitleTarget(_titleTarget, boardType, titleTargetName);

            _fadeTimeout = fadeTimeout;

            CTargetParams targetParams = _titleTarget.GetTargetParams();
            frameRate = targetParams.m_FrameRate;
            // The rate is doubled when either field timer shift is above 0.001. For example,
            // m_FrameRate 25 with an upper shift of 0.02 gives 50, while both shifts at 0 keep 25.
            if (targetParams.m_LowerFieldTimerShift > 0.001 || targetParams.m_UpperFieldTimerShift > 0.001)
                frameRate *= 2;
        }
        /// <summary>
        /// Deinitializes players set
        /// </summary>
        public void Deinitialize()
        {
            // The manager keeps the connection; only the reference is dropped, so
            // CreateSLRegionPlayer throws until Initialize is called again.
            _titleTarget = null;
        }
        /// <summary>
        /// Creates SL Board overlay player
        /// </summary>
        /// <returns></returns>
        public IPlayer CreateSLRegionPlayer()
        {
            if (_titleTarget == null)
            {
                throw new InvalidOperationException("Players factory has not been initialized");
            }
            SLRegionPlayer player = new SLRegionPlayer();
            // Each call creates a separate player, but all of them share the title target and fade
            // timeout from the last Initialize.
            player.Initialize(_titleTarget, _fadeTimeout);
            return player;
        }
    }
}
