using Microsoft.Xna.Framework;

namespace GameStateManagement.Screens
{
    /// <summary>
    /// A popup telling the player that the online opponent has gone; its one entry (or cancel)
    /// leads back to the main menu.
    /// </summary>
    public class ConnectionLostScreen : MenuScreen
    {
        public ConnectionLostScreen()
            : base("Connection lost: your online opponent is gone")
        {
            IsPopup = true;

            MenuEntry backMenuEntry = new MenuEntry("Back to Main Menu");
            backMenuEntry.Selected += OnCancel;
            MenuEntries.Add(backMenuEntry);
        }

        /// <summary>
        /// Leaves for the main menu, which any player may drive.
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
