using System.Linq;
using GameStateManagement;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class StartTests
    {
        readonly GameFixture game;

        public StartTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void StartShowsMainMenuOverBackground()
        {
            game.Run(() =>
            {
                game.Reset();
                GameScreen[] screens = game.Screens.GetScreens();
                Assert.IsType<BackgroundScreen>(screens[0]);
                Assert.IsType<MainMenuScreen>(screens.Last());
                Assert.True(screens.Last().IsActive);
            });
        }
    }
}
