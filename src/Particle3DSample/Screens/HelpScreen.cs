/*
 * Shows one image stretched over the whole screen, loaded through this screen's own ContentManager
 * on LoadContent and released on UnloadContent; a menu select or cancel from the controlling
 * player closes it.
 */
using System;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Particle3DSample.Screens
{
    /// <summary>
    /// Shows the full-screen help image over the main menu; select or cancel goes back.
    /// </summary>
    class HelpScreen : GameScreen
    {
        ContentManager content;
        Texture2D helpTexture;

        public HelpScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            // The manager is made only on the first load and reused after that; UnloadContent
            // frees everything it loaded at once.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            helpTexture = content.Load<Texture2D>("helpScreen");
        }

        public override void UnloadContent()
        {
            content.Unload();
        }

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            // Either input closes the screen; the player index they report is not used.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex) ||
                input.IsMenuCancel(ControllingPlayer, out playerIndex))
                ExitScreen();
        }

        /// <summary>
        /// The image fades from and to black with the transition.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            byte fade = TransitionAlpha;

            spriteBatch.Begin();
            // The tint scales R, G and B by TransitionAlpha with full alpha, so 128 draws the
            // image at about half brightness.
            spriteBatch.Draw(helpTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), new Color(fade, fade, fade));
            spriteBatch.End();
        }
    }
}
