/*
 * Creates player objects that share one title target, a COM object created from a fixed CLSID and
 * connected to the supplied options. Initialize must run before CreateSLRegionPlayer; Deinitialize
 * drops the stored references, after which creation throws again until the factory is
 * re-initialized.
 */
using System;
using System.Runtime.InteropServices;
using BraleLin.Players;
using SLTitleHelperLib;
using TitlePluginsInterfaces.Interfaces;

namespace BraleLin
{
    internal class PlayersFactory
    {
        private Options _options;

        private SLTitleTarget _titleTarget;

        public void Initialize(Options options)
        {
            if(options == null)
            {
                throw new ArgumentNullException("options");
            }

            _options = options;
            // Resolves the COM class by its CLSID and instantiates it through Activator; the cast
            // fails if the created object does not support SLTitleTarget.
            _titleTarget = (SLTitleTarget)Activator.CreateInstance(
				Marshal.GetTypeFromCLSID(new Guid("B0AA144D-1318-4227-8520-7A49A69AE082")));
			// The target is connected through the shared helper instance, so the connection uses
			// the same options that later players receive.
			TitleTargetHelper.Instance.ConnectTitleTarget(_titleTarget, _options);
        }

        public void Deinitialize()
        {
            _options = null;
            _titleTarget = null;
        }

        /// <summary>
        /// Every call returns a new SLRegionPlayer, but all of them receive the one title target
        /// from Initialize and the abort fade timeout from the stored options.
        /// </summary>
        public IPlayer CreateSLRegionPlayer()
        {
            if(_options == null || _titleTarget == null)
            {
                throw new InvalidOperationException("Players factory has not been initialized");
            }

            SLRegionPlayer slRegionPlayer = new SLRegionPlayer();
            slRegionPlayer.Initialize(_titleTarget, _options.AbortFadeTimeout);

            return slRegionPlayer;
        }
    }
}
