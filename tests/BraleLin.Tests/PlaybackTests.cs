/*
 * Tests two refusals in playback setup. A new SLBoardsManager with no board registered must fail
 * CheckDeviceSecurity for both FDExt and DVM6. A PlaybackControllerBuilder must throw
 * InvalidOperationException when asked for a controller before its PlayersBuilder has initialized
 * players.
 */
using System;
using BraleLin.Models;
using Xunit;

namespace BraleLin.Tests
{
    public class PlaybackTests
    {
        [Fact]
        public void Licence_IsRefusedWithoutARegisteredBoard()
        {
            var boards = new SLBoardsManager();

            Assert.False(boards.CheckDeviceSecurity(SLBoardsManager.enumBoardType.FDExt, "Output 1"));
            Assert.False(boards.CheckDeviceSecurity(SLBoardsManager.enumBoardType.DVM6, string.Empty));
        }

        [Fact]
        public void PlaybackController_CannotBeBuiltBeforeThePlayersAreInitialized()
        {
            var builder = new PlaybackControllerBuilder(new PlayersBuilder(new SLBoardsManager()));

            Assert.Throws<InvalidOperationException>(() => builder.CreatePlaybackController());
        }
    }
}
