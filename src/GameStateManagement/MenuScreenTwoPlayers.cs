using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GameStateManagement
{
    /// <summary>
    /// A menu that two local players use at once, each with a highlight of his own. The first is
    /// the controlling player; a second joins by pressing Start on another pad. A player's
    /// highlight stays put while his selection stands.
    /// </summary>
    public abstract class MenuScreenTwoPlayers : GameScreen
    {
        /// <summary>
        /// True once a second player has joined.
        /// </summary>
        public static bool twoPlayers;
        /// <summary>
        /// While true, no second player joins or moves.
        /// </summary>
        protected static bool player2Block;

        protected List<MenuEntry> menuEntries = new List<MenuEntry>();
        public int selectedEntry;
        public int selectedEntryPlayer2;
        /// <summary>
        /// [0] first player, [1] second player has chosen.
        /// </summary>
        public bool[] selectionMade = new bool[2];
        protected PlayerIndex secondPlayer;

        /// <summary>
        /// The screen draws its own background, so the title is not shown.
        /// </summary>
        protected MenuScreenTwoPlayers(string menuTitle)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            if (!selectionMade[0])
                selectedEntry = Move(input, ControllingPlayer, selectedEntry);

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                if (!selectionMade[0])
                    menuEntries[selectedEntry].OnSelectEntry(playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
                OnCancel(playerIndex);

            if (player2Block)
                return;

            if (!twoPlayers)
            {
                for (PlayerIndex p = PlayerIndex.One; p <= PlayerIndex.Four; p++)
                    if (p != ControllingPlayer && input.IsNewButtonPress(Buttons.Start, p, out playerIndex))
                    {
                        secondPlayer = p;
                        selectedEntryPlayer2 = 0;
                        selectionMade[1] = false;
                        twoPlayers = true;
                        return;
                    }
                return;
            }

            if (!selectionMade[1])
                selectedEntryPlayer2 = Move(input, secondPlayer, selectedEntryPlayer2);

            if (input.IsMenuSelect(secondPlayer, out playerIndex))
            {
                if (!selectionMade[1])
                    menuEntries[selectedEntryPlayer2].OnSelectEntry(playerIndex);
            }
            else if (input.IsMenuCancel(secondPlayer, out playerIndex))
                OnCancel(playerIndex);
        }

        /// <summary>
        /// The player's highlight after his up/down presses, wrapping around the list.
        /// </summary>
        int Move(InputState input, PlayerIndex? player, int entry)
        {
            if (input.IsMenuUp(player))
                entry = (entry + menuEntries.Count - 1) % menuEntries.Count;
            if (input.IsMenuDown(player))
                entry = (entry + 1) % menuEntries.Count;
            return entry;
        }

        /// <summary>
        /// Cancelling closes the screen.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }
    }
}
