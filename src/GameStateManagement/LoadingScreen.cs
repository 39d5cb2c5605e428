using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameStateManagement
{
    /// <summary>
    /// Goes between two sets of screens: the old ones transition off, and only when all of them
    /// have left are the new ones added. A slow load first shows a loading line, so the player
    /// sees it while the new screens load.
    /// </summary>
    public class LoadingScreen : GameScreen
    {
        const string loadingText = "Loading...";
        bool loadingIsSlow;
        bool oldScreensGone;
        bool loadingLineShown;
        GameScreen[] screensToReplace;
        GameScreen[] screensToLoad;

        LoadingScreen(bool loadingIsSlow, GameScreen[] screensToReplace, GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToReplace = screensToReplace;
            this.screensToLoad = screensToLoad;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Makes every current screen exit and, once they have gone, adds screensToLoad for the
        /// controlling player.
        /// </summary>
        public static void Load(ScreenManager screenManager, bool loadingIsSlow, PlayerIndex? controllingPlayer,
                                params GameScreen[] screensToLoad)
        {
            GameScreen[] current = screenManager.GetScreens();
            foreach (GameScreen screen in current)
                screen.ExitScreen();

            screenManager.AddScreen(new LoadingScreen(loadingIsSlow, current, screensToLoad), controllingPlayer);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            GameScreen[] onManager = ScreenManager.GetScreens();
            oldScreensGone = !screensToReplace.Any(screen => onManager.Contains(screen));

            if (oldScreensGone && (!loadingIsSlow || loadingLineShown))
            {
                ScreenManager.RemoveScreen(this);

                foreach (GameScreen screen in screensToLoad)
                    ScreenManager.AddScreen(screen, ControllingPlayer);

                // The load was one long frame; the game should not try to catch up on it.
                ScreenManager.Game.ResetElapsedTime();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (!loadingIsSlow)
                return;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 position = (new Vector2(viewport.Width, viewport.Height) - font.MeasureString(loadingText)) / 2;

            spriteBatch.Begin();
            spriteBatch.DrawString(font, loadingText, position, Color.White * (TransitionAlpha / 255f));
            spriteBatch.End();

            // The line has been drawn on its own, so the new screens may now load.
            loadingLineShown = oldScreensGone;
        }
    }
}
