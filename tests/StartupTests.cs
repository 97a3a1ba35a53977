using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Startup scene as the host builds it: the menu is drawn and the lobby loop plays.
    /// </summary>
    public class StartupTests
    {
        [Fact]
        public void StartupShowsTheMenuAndPlaysTheLobbyLoop()
        {
            Harness.Start();
            Harness.Wait(1);

            Assert.True(GUIHost.Drew("OBVATO's Unity Multiplayer TRaceON"));
            Assert.Contains("[button] [C]onfigure", GUIHost.LastFrame);
            Assert.Contains("[button] Quit", GUIHost.LastFrame);
            Assert.True(GUIHost.Drew("Use left ctrl/strg + [c]"));
            Assert.True(SoundManager.Instance.lobbyLoop.isPlaying);
            Assert.False(SoundManager.Instance.lobbyLoopWhilePlaying.isPlaying);
            Assert.Empty(Engine.Errors);
        }
    }
}
