using System;
using Microsoft.Xna.Framework;

namespace GameStateManagement
{
    /// <summary>
    /// One line of a menu; raises Selected when a player chooses it.
    /// </summary>
    public class MenuEntry
    {
        public MenuEntry(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public event EventHandler<PlayerIndexEventArgs> Selected;

        /// <summary>
        /// Raises Selected for the player who chose the entry.
        /// </summary>
        internal void OnSelectEntry(PlayerIndex playerIndex)
        {
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }
    }
}
