#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Particle3DSample;
using Particle3DSample.Network;
using Particle3DSample.Screens;
using GameStateManagement.Screens;

#endregion

namespace GameStateManagement
{
    /// <summary>
    /// This screen implements the actual game logic.
    /// </summary>
    internal class GameplayScreen : GameScreen
    {
        #region Fields

        ContentManager content;
        SpriteFont gameFont;

        Vector2 playerPosition = new Vector2(100, 100);
        Vector2 enemyPosition = new Vector2(100, 100);

        Random random = new Random();
        public static GameplayScreen instance;


        SkinningSample.SkinningSampleGame sk;

        #endregion

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public GameplayScreen(bool online)
        {
            // Fades in over 1.5 s and out over 0.5 s.
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            sk = SkinningSample.SkinningSampleGame.Instance;
            // For an online game, the network game starts before the screen loads. It is told
            // whether this machine is the server.
            if(online)
                SkinningSample.GameManager.Instance.startNetworkGame(NetworkGameStarter.instance.isNetworkServer);
            // The static instance is set here and again in LoadContent. It always points at the
            // screen most recently built or loaded.
            instance = this;
        }

        /// <summary>
        /// Load graphics content for the gameplay.
        /// </summary>
        public override void LoadContent()
        {
            instance = this;
            // The local content manager is kept if LoadContent runs again. Everything loaded
            // through it is released together in UnloadContent.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            sk.LoadContent(content);

            gameFont = content.Load<SpriteFont>("gamefont");

            // once the load has finished, we use ResetElapsedTime to tell the game's
            // timing mechanism that we have just finished a very long frame, and that
            // it should not try to catch up.
            ScreenManager.Game.ResetElapsedTime();

        }


        /// <summary>
        /// Unloads the content for the game.
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
        }


        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the state of the game. This method checks the GameScreen.IsActive
        /// property, so the game will stop updating when the pause menu is active,
        /// or if you tab away to a different application.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            //check if we are online and the gamer has stoped to be signed in live -> end network session
            if(CharacterSelectionScreen.OnlineGame == true)
            {
                // The checks are ordered so each guards the next. A null ControllingPlayer would
                // make the cast throw, and a missing SignedInGamers entry would make the property
                // reads throw.
                if(
                    CharacterSelectionScreen.instance.ControllingPlayer == null ||            
                    Gamer.SignedInGamers[(PlayerIndex)CharacterSelectionScreen.instance.ControllingPlayer] == null  ||
                    Gamer.SignedInGamers[(PlayerIndex)CharacterSelectionScreen.instance.ControllingPlayer].IsSignedInToLive == false ||
                    Gamer.SignedInGamers[(PlayerIndex)CharacterSelectionScreen.instance.ControllingPlayer].Privileges.AllowOnlineSessions == false
                    )
                {
                    // Uses the same handler as a real session-ended event, so leaving Live ends
                    // the game the same way. Sender and args are null.
                    NetworkGameStarter.instance.SessionEndedEventHandler(null, null);
                }
            }

            // This branch runs once, because the state is moved to Finished straight away.
            if (SkinningSample.GameManager.Instance.currentState == SkinningSample.GameState.leavingGameScreen)
            {
                // Read before endNetworkGame, so the end menu gets the value from while the game
                // was still running.
                bool wasOnline = SkinningSample.GameManager.Instance.WASonlinegame;
                SkinningSample.GameManager.Instance.currentState = SkinningSample.GameState.Finished;
                SkinningSample.GameManager.Instance.endNetworkGame();
                ScreenManager.AddScreen(new EndGameMenuScreen(wasOnline), ControllingPlayer);
            }

            // A network game keeps updating while a pause menu covers the screen, so the local
            // simulation does not stop.
            if (IsActive || SkinningSample.GameManager.Instance.isNetworkGame)
            {
                // Moves up to ±5 per axis each frame, then pulls 5% of the way toward (200, 200).
                enemyPosition.X+=(float)(random.NextDouble()-0.5) *10;
                enemyPosition.Y+=(float)(random.NextDouble()-0.5) *10;
                enemyPosition = Vector2.Lerp(enemyPosition, new Vector2(200, 200), 0.05f);
                sk.Update(gameTime);
            }
        }


        /// <summary>
        /// Lets the game respond to player input. Unlike the Update method,
        /// this will only be called when the gameplay screen is active.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // Look up inputs for the active player profile.
            int playerIndex = (int)ControllingPlayer.Value;

            KeyboardState keyboardState = input.CurrentKeyboardStates[playerIndex];
            GamePadState gamePadState = input.CurrentGamePadStates[playerIndex];

            // The game pauses either if the user presses the pause button, or if
            // they unplug the active gamepad. This requires us to keep track of
            // whether a gamepad was ever plugged in, because we don't want to pause
            // on PC if they are playing with a keyboard and have no gamepad at all!
            bool gamePadDisconnected = !gamePadState.IsConnected &&
                                       input.GamePadWasConnected[playerIndex];

            if (input.IsPauseGame(ControllingPlayer) || gamePadDisconnected)
            {
                ScreenManager.AddScreen(new PauseMenuScreen(), ControllingPlayer);
            }
            else
            {
                // Otherwise move the player position.
                Vector2 movement = Vector2.Zero;

                if (keyboardState.IsKeyDown(Keys.Left))
                    movement.X--;

                if (keyboardState.IsKeyDown(Keys.Right))
                    movement.X++;

                if (keyboardState.IsKeyDown(Keys.Up))
                    movement.Y--;

                if (keyboardState.IsKeyDown(Keys.Down))
                    movement.Y++;

                Vector2 thumbstick = gamePadState.ThumbSticks.Left;

                movement.X += thumbstick.X;
                // The thumbstick's Y axis points up and the screen's Y axis points down, so Y is
                // subtracted.
                movement.Y -= thumbstick.Y;

                // Keeps diagonals from being faster. For example, keys Right+Down give (1, 1),
                // length 1.41, which becomes (0.707, 0.707).
                if (movement.Length() > 1)
                    movement.Normalize();

                // Moves at most 2 units per call.
                playerPosition += movement * 2;
            }
        }

        /// <summary>
        /// Draws the gameplay screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            sk.Draw(gameTime);
        }


        #endregion
    }
}
