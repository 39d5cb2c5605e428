using System;
using Microsoft.Xna.Framework;

namespace GameStateManagement
{
    /// <summary>
    /// Says which player chose a menu entry or answered a message box.
    /// </summary>
    public class PlayerIndexEventArgs : EventArgs
    {
        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; private set; }
    }
}
