/*
 * Checks the game's state just after start: the background screen under the main menu, music
 * playing, and the graphics, particle and network singletons tied to the fixture's own game.
 */
using System.Linq;
using GameStateManagement;
using Particle3DSample;
using Particle3DSample.Network;
using SkinningSample.Graphics;
using SkinningSample.Network;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit never runs tests in the same collection in parallel, which matters here because they
    /// all share these singletons.
    /// </summary>
    [Collection("Game")]
    public class StartTests
    {
        readonly GameFixture game;

        public StartTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// The game as Main starts it: what the fixture saw after its first frame, and the
        /// singletons that loading created.
        /// </summary>
        [Fact]
        public void StartShowsMainMenuOverBackgroundWithMusicAndTheSharedManagers()
        {
            game.Run(() =>
            {
                GameScreen[] screens = game.StartScreens;
                Assert.Equal(2, screens.Length);
                Assert.IsType<BackgroundScreen>(screens[0]);
                Assert.IsType<MainMenuScreen>(screens[1]);
                Assert.True(game.StartMusicPlaying);
                // Assert.Same compares references, so the managers must hold the game's own device
                // and content manager, not equal copies.
                Assert.Same(game.Game.GraphicsDevice, GraphicsManager.Instance.device);
                Assert.Same(game.Game.Content, ParticleManager.instance.Content);
                Assert.NotNull(NetworkGameStarter.instance);
                Assert.NotNull(NetworkManager.instance);
            });
        }
    }
}
