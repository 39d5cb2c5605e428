using Microsoft.Xna.Framework;

namespace GameStateManagement
{
    /// <summary>
    /// A popup over a finished match; its one entry (or cancel) leads back to the main menu.
    /// </summary>
    public class EndGameMenuScreen : MenuScreen
    {
        /// <param name="wasOnline">true after an online match, which the title then names</param>
        public EndGameMenuScreen(bool wasOnline)
            : this(wasOnline ? "Online match over" : "Match over")
        {
        }

        protected EndGameMenuScreen(string title)
            : base(title)
        {
            IsPopup = true;

            MenuEntry backMenuEntry = new MenuEntry("Back to Main Menu");
            backMenuEntry.Selected += OnCancel;
            MenuEntries.Add(backMenuEntry);
        }

        /// <summary>
        /// Leaves the match for the main menu, which any player may drive.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new MainMenuScreen());
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            base.Draw(gameTime);
        }
    }
}
