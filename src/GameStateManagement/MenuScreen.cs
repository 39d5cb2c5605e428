using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameStateManagement
{
    /// <summary>
    /// A titled list of entries: up and down move the highlight, select raises the highlighted
    /// entry's Selected event and cancel calls OnCancel.
    /// </summary>
    public abstract class MenuScreen : GameScreen
    {
        string menuTitle;
        protected List<MenuEntry> menuEntries = new List<MenuEntry>();
        public int selectedEntry;

        protected MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// The current entry list (subclasses may replace menuEntries).
        /// </summary>
        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }

        /// <summary>
        /// Up and down wrap around the list; select is checked before cancel.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input.IsMenuUp(ControllingPlayer))
                selectedEntry = (selectedEntry + menuEntries.Count - 1) % menuEntries.Count;

            if (input.IsMenuDown(ControllingPlayer))
                selectedEntry = (selectedEntry + 1) % menuEntries.Count;

            PlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
                OnSelectEntry(selectedEntry, playerIndex);
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
                OnCancel(playerIndex);
        }

        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            menuEntries[entryIndex].OnSelectEntry(playerIndex);
        }

        /// <summary>
        /// Cancelling a menu closes it.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }

        /// <summary>
        /// Lets an entry's Selected event cancel the menu (e.g. a Back entry).
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }

        /// <summary>
        /// Draws the title and the entries centred, the highlighted one in yellow; they slide in
        /// from below and fade with the transition.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            float shown = TransitionAlpha / 255f;
            float slide = (1 - shown) * (1 - shown) * 200;

            spriteBatch.Begin();

            Vector2 titleSize = font.MeasureString(menuTitle);
            Vector2 position = new Vector2((viewport.Width - titleSize.X) / 2, viewport.Height / 4 + slide);
            spriteBatch.DrawString(font, menuTitle, position, Color.Orange * shown);
            position.Y += titleSize.Y * 2;

            for (int i = 0; i < menuEntries.Count; i++)
            {
                string text = menuEntries[i].Text;
                Color color = IsActive && i == selectedEntry ? Color.Yellow : Color.White;
                Vector2 size = font.MeasureString(text);
                position.X = (viewport.Width - size.X) / 2;
                spriteBatch.DrawString(font, text, position, color * shown);
                position.Y += size.Y * 1.2f;
            }

            spriteBatch.End();
        }
    }
}
