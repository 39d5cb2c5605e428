/*
 * Tracks this frame's and the previous frame's keyboard and gamepad states for four players, so a
 * press counts as new only on the frame it starts. Update must run once per frame, before any
 * query, because it moves the current states into the last ones before reading the devices again.
 * Every query method goes through IsNewPress with its own key and button lists. The player filter
 * is a nullable index, where null lets any of the four players count.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GameStateManagement
{
    /// <summary>
    /// Keyboard and gamepad states of this frame and the last one, for four players. The keyboard
    /// belongs to PlayerIndex.One; the other players only have their gamepads.
    /// </summary>
    public class InputState
    {
        public const int MaxInputs = 4;

        /// <summary>
        /// All four arrays are indexed by (int)PlayerIndex, from 0 to MaxInputs - 1.
        /// </summary>
        public readonly KeyboardState[] CurrentKeyboardStates = new KeyboardState[MaxInputs];
        public readonly GamePadState[] CurrentGamePadStates = new GamePadState[MaxInputs];
        public readonly KeyboardState[] LastKeyboardStates = new KeyboardState[MaxInputs];
        public readonly GamePadState[] LastGamePadStates = new GamePadState[MaxInputs];

        /// <summary>
        /// Set once a pad has been seen connected, so unplugging it can pause the game.
        /// </summary>
        public readonly bool[] GamePadWasConnected = new bool[MaxInputs];

        /// <summary>
        /// Some inputs sit in more than one list: Escape means both cancel and pause, Start both
        /// select and pause, and Back both cancel and pause. Which of these applies is up to the
        /// calling screen.
        /// </summary>
        static readonly Keys[] selectKeys = { Keys.Enter, Keys.Space };
        static readonly Buttons[] selectButtons = { Buttons.A, Buttons.Start };
        static readonly Keys[] cancelKeys = { Keys.Escape };
        static readonly Buttons[] cancelButtons = { Buttons.B, Buttons.Back };
        static readonly Keys[] upKeys = { Keys.Up };
        static readonly Buttons[] upButtons = { Buttons.DPadUp, Buttons.LeftThumbstickUp };
        static readonly Keys[] downKeys = { Keys.Down };
        static readonly Buttons[] downButtons = { Buttons.DPadDown, Buttons.LeftThumbstickDown };
        static readonly Keys[] leftKeys = { Keys.Left };
        static readonly Buttons[] leftButtons = { Buttons.DPadLeft, Buttons.LeftThumbstickLeft };
        static readonly Keys[] rightKeys = { Keys.Right };
        static readonly Buttons[] rightButtons = { Buttons.DPadRight, Buttons.LeftThumbstickRight };
        static readonly Keys[] pauseKeys = { Keys.Escape };
        static readonly Buttons[] pauseButtons = { Buttons.Start, Buttons.Back };

        /// <summary>
        /// Reads the devices, keeping the previous frame's states.
        /// </summary>
        public void Update()
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                // Copying before reading is what makes a press new. A key held over two frames
                // gives down/up on the first frame and down/down on the second, so it reports true
                // only once.
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];

                // Only index 0 reads the keyboard. The others get an empty state with no keys
                // down, so their key checks never match.
                CurrentKeyboardStates[i] = i == 0 ? Keyboard.GetState() : new KeyboardState();
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);

                // This flag is set here and never cleared, so it stays true after the pad is
                // unplugged.
                if (CurrentGamePadStates[i].IsConnected)
                    GamePadWasConnected[i] = true;
            }
        }

        /// <summary>
        /// A button pressed this frame and not the last, by the given player or (null) by anyone.
        /// </summary>
        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // The empty key list limits the check to the one gamepad button.
            return IsNewPress(new Keys[0], new[] { button }, controllingPlayer, out playerIndex);
        }

        public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewPress(selectKeys, selectButtons, controllingPlayer, out playerIndex);
        }

        public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewPress(cancelKeys, cancelButtons, controllingPlayer, out playerIndex);
        }

        public bool IsMenuUp(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            // The direction queries drop the player index; only select and cancel report whose
            // press it was.
            return IsNewPress(upKeys, upButtons, controllingPlayer, out playerIndex);
        }

        public bool IsMenuDown(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewPress(downKeys, downButtons, controllingPlayer, out playerIndex);
        }

        public bool IsMenuLeft(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewPress(leftKeys, leftButtons, controllingPlayer, out playerIndex);
        }

        public bool IsMenuRight(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewPress(rightKeys, rightButtons, controllingPlayer, out playerIndex);
        }

        public bool IsPauseGame(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewPress(pauseKeys, pauseButtons, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Any of the keys or buttons newly pressed; playerIndex tells whose.
        /// </summary>
        bool IsNewPress(Keys[] keys, Buttons[] buttons, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // Players are checked in order from One to Four, and the first match returns. With a
            // null filter, the lowest-numbered player pressing wins.
            for (int i = 0; i < MaxInputs; i++)
            {
                playerIndex = (PlayerIndex)i;
                if (controllingPlayer.HasValue && controllingPlayer.Value != playerIndex)
                    continue;

                foreach (Keys key in keys)
                    if (CurrentKeyboardStates[i].IsKeyDown(key) && LastKeyboardStates[i].IsKeyUp(key))
                        return true;

                foreach (Buttons button in buttons)
                    if (CurrentGamePadStates[i].IsButtonDown(button) && LastGamePadStates[i].IsButtonUp(button))
                        return true;
            }

            // The out parameter must still be set when nothing was pressed, so it falls back to
            // the filter player, or to One.
            playerIndex = controllingPlayer ?? PlayerIndex.One;
            return false;
        }
    }
}
