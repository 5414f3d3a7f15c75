/*
 * Builds a new playback controller and registers a fresh region player from the shared
 * PlayersBuilder. The players builder must already be initialized, or CreateSLRegionPlayer throws.
 */
using System;
using System.Linq;
using TitlePluginsInterfaces.Interfaces;

namespace BraleLin.Models
{
    /// <summary>
    /// This is an implementation of SL board playback controller builder
    /// </summary>
    internal class PlaybackControllerBuilder
    {
        PlayersBuilder _playersBuilder;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="playersBuilder">Players builder instance</param>
        public PlaybackControllerBuilder(PlayersBuilder playersBuilder)
        {
            // Fails early so that CreatePlaybackController never runs without a players builder.
            if (playersBuilder == null)
            {
                throw new ArgumentNullException("playersBuilder");
            }
            _playersBuilder = playersBuilder;
        }

        
        /// <summary>
        /// Constructs playback controller using boards and regions players from players builder instance
        /// </summary>
        /// <returns></returns>
        public PlaybackController CreatePlaybackController()
        {
            PlaybackController playbackController = new PlaybackController();
            // A new controller is in the Stop state, so AddPlayer's stopped-state check always
            // passes here.
            playbackController.AddPlayer(_playersBuilder.CreateSLRegionPlayer());
            return playbackController;
        }
    }
}
