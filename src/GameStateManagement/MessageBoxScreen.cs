/*
 * Shows a popup message with usage lines appended, dims the screens below it, and closes on select
 * or cancel. Only select raises Accepted, with the player who pressed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameStateManagement
{
    /// <summary>
    /// A popup question: select accepts (raising Accepted), cancel just closes it.
    /// </summary>
    public class MessageBoxScreen : GameScreen
    {
        const string usageText = "\nA button, Space, Enter = ok" +
                                 "\nB button, Esc = cancel";
        string message;
        Texture2D gradientTexture;

        public event EventHandler<PlayerIndexEventArgs> Accepted;

        public MessageBoxScreen(string message)
        {
            // The usage lines are part of the message, so they are measured and boxed along with
            // it.
            this.message = message + usageText;
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        public override void LoadContent()
        {
            // This runs each time the box is added to a manager whose content is already loaded.
            gradientTexture = ScreenManager.Game.Content.Load<Texture2D>("gradient");
        }

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Exiting first means any screen the Accepted handler adds goes on top of a box
                // that is already transitioning off.
                ExitScreen();
                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ExitScreen();
            }
        }

        /// <summary>
        /// Darkens the screens below, then draws the text centred on its background.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            float shown = TransitionAlpha / 255f;

            // Integer arithmetic caps the darkening at 255 * 2 / 3 = 170, so the screens below
            // stay faintly visible.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            Vector2 textSize = font.MeasureString(message);
            Vector2 textPosition = (new Vector2(viewport.Width, viewport.Height) - textSize) / 2;
            // The background pads the text by 32 on each side and 16 above and below. For example,
            // 400x100 text on a 1280x720 viewport sits at (440, 310), so the rectangle is (408,
            // 294, 464, 132).
            Rectangle background = new Rectangle((int)textPosition.X - 32, (int)textPosition.Y - 16,
                                                 (int)textSize.X + 64, (int)textSize.Y + 32);

            spriteBatch.Begin();
            spriteBatch.Draw(gradientTexture, background, Color.White * shown);
            spriteBatch.DrawString(font, message, textPosition, Color.White * shown);
            spriteBatch.End();
        }
    }
}
