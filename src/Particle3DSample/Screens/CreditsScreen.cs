/*
 * Shows a full-screen credits image as a menu screen with a single "Press Start" entry, and either
 * selecting that entry or cancelling closes it. LoadContent loads the texture through the screen's
 * own ContentManager. Draw then stretches the texture over the whole viewport, tinted by the
 * transition alpha so that it fades in and out with screen transitions.
 */
#region Using Statements

using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework.Graphics;


#endregion

using GameStateManagement;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Particle3DSample.Screens
{
    class CreditsScreen : MenuScreen
    {
        #region Fields

        private ContentManager content;
        private Texture2D TitleBackground;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public CreditsScreen() : base("Main Menu")
		{
            // A fresh list is assigned before the single entry is added.
            menuEntries = new List<MenuEntry>();

                        // Create our menu entries.
            MenuEntry StartGameMenuEntry = new MenuEntry("Press Start");
            
            // Hook up menu event handlers.
            StartGameMenuEntry.Selected += StartGameEntrySelected;
                        // Add entries to the menu.
            MenuEntries.Add(StartGameMenuEntry);
   		}


        #endregion

        /// <summary>
        /// Load graphics content for the credits screen.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
            // The manager is created only on the first load, so later calls to LoadContent reuse
            // it instead of allocating another.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            TitleBackground = content.Load<Texture2D>("creditsScreen");

        }

        /// <summary>
        /// Draws the credits screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);


            // TransitionAlpha is a byte from 0 to 255. Putting it into all three colour channels
            // of an opaque colour darkens the image toward black rather than making it
            // see-through. For example, a fade of 128 draws the image at about half brightness.
            byte fade = TransitionAlpha;

            spriteBatch.Begin();

            spriteBatch.Draw(TitleBackground, fullscreen,
                             new Color(fade, fade, fade));
            
            spriteBatch.End();


        }

        #region Handle Input


		/// <summary>
		/// Selecting the only entry ends the screen in the same way as cancelling does.
		/// </summary>
		void StartGameEntrySelected(object sender, PlayerIndexEventArgs e)
		{
            ExitScreen();
		}


        /// <summary>
        /// When the user cancels, the credits screen is closed.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
			ExitScreen();
        }


        #endregion
    }
}
